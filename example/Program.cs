/*
 * Builds a small crafting scene: a Club recipe that costs 2 Wood, a player holding the given Wood,
 * and an open crafting window with that recipe selected. It then adds the plugin and runs
 * half-second frames until the queue stops. The tests reuse Setup and Load in the same order, so
 * the scene exists before the plugin is created.
 */
using System;
using CraftQueue;
using UnityEngine;

namespace CraftQueueExample
{
    /// <summary>El arranque: hace la parte del juego y de BepInEx.</summary>
    public static class Program
    {
        public static Recipe Setup(int wood)
        {
            Recipe recipe = new Recipe();
            recipe.name = "Recipe_Club";
            // Club stacks to 1, so every Club takes its own inventory slot, while Wood stacks to
            // 50.
            recipe.m_item = MakeItem("Club", 1);
            Recipe.Requirement requirement = new Recipe.Requirement();
            requirement.m_item = MakeItem("Wood", 50);
            requirement.m_amount = 2;
            recipe.m_requirements = new Recipe.Requirement[] { requirement };
            Chat.instance = new Chat();
            Player.m_localPlayer = new GameObject("Player").AddComponent<Player>();
            Player.m_localPlayer.GetInventory().AddItem(requirement.m_item, wood);
            InventoryGui gui = new GameObject("InventoryGui").AddComponent<InventoryGui>();
            gui.m_visible = true;
            // A null upgrade item means a new item is being crafted, which is the only selection
            // for which the queue panel is shown.
            gui.Select(recipe, null);
            return recipe;
        }

        private static ItemDrop MakeItem(string name, int maxStack)
        {
            ItemDrop item = new GameObject(name).AddComponent<ItemDrop>();
            item.m_itemData.m_shared.m_name = name;
            item.m_itemData.m_shared.m_maxStackSize = maxStack;
            return item;
        }

        public static CraftQueuePlugin Load()
        {
            return new GameObject("BepInEx_Manager").AddComponent<CraftQueuePlugin>();
        }

        public static void Main()
        {
            Setup(10);
            Load();
            Engine.Press(KeyCode.F8);
            // The do-while runs at least one frame, because the F8 press is seen only inside a
            // frame and Active is still false before it.
            do
            {
                Engine.Frame(0.5f);
            }
            while (CraftQueueState.Active);
            Inventory inventory = Player.m_localPlayer.GetInventory();
            // 10 Wood at 2 per craft pays for at most 5 Clubs.
            Console.WriteLine($"Inventario: Club={inventory.CountItems("Club", -1, true)}, " +
                              $"Wood={inventory.CountItems("Wood", -1, true)}");
        }
    }
}
