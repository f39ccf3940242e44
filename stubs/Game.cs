// Stand-in for the game: a plain model of its crafting, inventory and damage.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

public class InventoryGui : MonoBehaviour
{
    public static InventoryGui instance;

    public Transform m_crafting;
    private float m_craftTimer = -1f;
    private Selection m_selectedRecipe;
    private Recipe m_craftRecipe;
    public bool m_visible;

    private class Selection
    {
        public Recipe Recipe { get; set; }
        public ItemDrop.ItemData ItemData { get; set; }
    }

    public static bool IsVisible()
    {
        return instance.m_visible;
    }

    public void Select(Recipe recipe, ItemDrop.ItemData upgrade)
    {
        m_selectedRecipe = new Selection { Recipe = recipe, ItemData = upgrade };
    }

    public void OnCraftPressed()
    {
        Recipe recipe = m_selectedRecipe.Recipe;
        Player player = Player.m_localPlayer;
        if (!player.HaveRequirements(recipe, false, 1, 1) ||
            !player.GetInventory().CanAddItem(recipe.m_item.gameObject, recipe.m_amount))
            return;
        m_craftRecipe = recipe;
        m_craftTimer = 0f;
    }

    public void OnCraftCancelPressed()
    {
        m_craftTimer = -1f;
    }

    private void Awake()
    {
        instance = this;
        m_crafting = new GameObject("Crafting").transform;
    }

    private void Update()
    {
        if (m_craftTimer < 0f)
            return;
        m_craftTimer += Time.deltaTime;
        if (m_craftTimer < 1f)
            return;
        DoCrafting(Player.m_localPlayer);
        m_craftTimer = -1f;
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    private void DoCrafting(Player player)
    {
        if (player == null || !player.HaveRequirements(m_craftRecipe, false, 1, 1))
            return;
        Inventory inventory = player.GetInventory();
        foreach (Recipe.Requirement requirement in m_craftRecipe.m_requirements)
        {
            if (!requirement.HeldBy(inventory, 1))
                continue;
            inventory.RemoveItem(requirement.m_item.m_itemData.m_shared.m_name, requirement.m_amount);
            if (m_craftRecipe.m_requireOnlyOneIngredient)
                break;
        }
        inventory.AddItem(m_craftRecipe.m_item, m_craftRecipe.m_amount);
    }
}

public class Character : MonoBehaviour
{
    public float m_health = 100f;

    public bool IsDead()
    {
        return m_health <= 0f;
    }

    public void Damage(HitData hit)
    {
        ApplyDamage(hit);
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    protected void ApplyDamage(HitData hit)
    {
        m_health -= hit.GetTotalDamage();
    }
}

public class Player : Character
{
    public static Player m_localPlayer;

    private readonly Inventory m_inventory = new Inventory();

    public Inventory GetInventory()
    {
        return m_inventory;
    }

    /// <summary>
    /// This stub ignores discover and qualityLevel, which the game uses when it checks
    /// requirements.
    /// </summary>
    public bool HaveRequirements(Recipe recipe, bool discover, int qualityLevel, int amount)
    {
        int held = 0;
        foreach (Recipe.Requirement requirement in recipe.m_requirements)
            held += requirement.HeldBy(m_inventory, amount) ? 1 : 0;
        return recipe.m_requireOnlyOneIngredient ? held > 0 : held == recipe.m_requirements.Length;
    }

    public void Message(MessageHud.MessageType type, string msg)
    {
        Console.WriteLine("[" + type + "] " + msg);
    }
}

public class HitData
{
    public float m_damage;

    public float GetTotalDamage()
    {
        return m_damage;
    }
}

public class Recipe : ScriptableObject
{
    public ItemDrop m_item;
    public int m_amount = 1;
    public bool m_requireOnlyOneIngredient;
    public Requirement[] m_requirements;

    public class Requirement
    {
        public ItemDrop m_item;
        public int m_amount;

        public bool HeldBy(Inventory inventory, int crafts)
        {
            return inventory.CountItems(m_item.m_itemData.m_shared.m_name, -1, true) >= m_amount * crafts;
        }
    }

    /// <summary>
    /// This stub ignores quality and always returns need as 0, unlike the game, which works out
    /// both from the recipe's quality levels.
    /// </summary>
    public int GetAmount(int quality, out int need, out ItemDrop.ItemData singleReqItem, int craftMultiplier)
    {
        need = 0;
        singleReqItem = null;
        foreach (Requirement requirement in m_requirements)
        {
            if (m_requireOnlyOneIngredient && singleReqItem == null &&
                requirement.HeldBy(Player.m_localPlayer.GetInventory(), craftMultiplier))
                singleReqItem = requirement.m_item.m_itemData;
        }
        return m_amount * craftMultiplier;
    }
}

public class ItemDrop : MonoBehaviour
{
    public ItemData m_itemData = new ItemData();

    public class ItemData
    {
        public SharedData m_shared = new SharedData();
        public int m_stack;
    }

    public class SharedData
    {
        public string m_name;
        public int m_maxStackSize = 1;
    }
}

public class Inventory
{
    public int m_slots = 32;
    private readonly Dictionary<string, ItemDrop.ItemData> m_items = new Dictionary<string, ItemDrop.ItemData>();

    public int CountItems(string name, int quality, bool matchWorldLevel)
    {
        return m_items.TryGetValue(name, out ItemDrop.ItemData item) ? item.m_stack : 0;
    }

    /// <summary>
    /// In this stub, free space is a plain slot count in which each item takes ceil(stack / max
    /// stack) slots; the game checks its inventory grid instead.
    /// </summary>
    public bool CanAddItem(GameObject prefab, int stack)
    {
        ItemDrop drop = prefab.GetComponent<ItemDrop>();
        AddItem(drop, stack);
        int slots = 0;
        foreach (ItemDrop.ItemData item in m_items.Values)
            slots += (item.m_stack + item.m_shared.m_maxStackSize - 1) / item.m_shared.m_maxStackSize;
        RemoveItem(drop.m_itemData.m_shared.m_name, stack);
        return slots <= m_slots;
    }

    public void AddItem(ItemDrop prefab, int amount)
    {
        string name = prefab.m_itemData.m_shared.m_name;
        if (!m_items.ContainsKey(name))
            m_items[name] = new ItemDrop.ItemData { m_shared = prefab.m_itemData.m_shared };
        m_items[name].m_stack += amount;
    }

    public void RemoveItem(string name, int amount)
    {
        m_items[name].m_stack -= amount;
    }
}

public class Chat
{
    public static Chat instance;

    public bool m_typing;

    public bool HasFocus()
    {
        return m_typing;
    }
}

public class MessageHud
{
    public enum MessageType
    {
        Center
    }
}

public class Localization
{
    public static Localization instance = new Localization();

    public string m_language = "English";

    public string GetSelectedLanguage()
    {
        return m_language;
    }
}
