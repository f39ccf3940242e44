/*
 * xUnit tests that run the plugin on the stub engine. Each test builds a fresh scene with
 * Program.Setup (10 Wood) and Program.Load, then advances half-second frames with a key pressed.
 * The tests check the inventory, the settings, the panel controls and the console output captured
 * in _log. Dispose stops any queue and removes the plugin and window from the frame loop so that
 * later tests start clean.
 */
using System;
using System.IO;
using BepInEx.Bootstrap;
using CraftQueueExample;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace CraftQueue.Tests
{
    public class CraftQueueTests : IDisposable
    {
        private readonly StringWriter _log = new StringWriter();
        private readonly Recipe _recipe;
        private readonly InventoryGui _gui;
        private readonly CraftQueuePlugin _plugin;

        public CraftQueueTests()
        {
            // Output is redirected before Load so that the plugin's load log ends up in _log.
            Console.SetOut(_log);
            _recipe = Program.Setup(10);
            _gui = InventoryGui.instance;
            _plugin = Program.Load();
        }

        public void Dispose()
        {
            CraftQueueState.Stop("fin");
            UnityEngine.Object.Destroy(_plugin);
            UnityEngine.Object.Destroy(_gui);
            Localization.instance.m_language = "English";
        }

        private static void Frames(int count, KeyCode key)
        {
            Engine.Press(key);
            for (int i = 0; i < count; i++)
                Engine.Frame(0.5f);
        }

        private int Clubs()
        {
            return Player.m_localPlayer.GetInventory().CountItems("Club", -1, true);
        }

        private GameObject Control(string name)
        {
            // Depends on the child names given in CraftQueueUi.Build.
            return _gui.m_crafting.Find("CraftQueuePanel").Find(name).gameObject;
        }

        private void Click(string name)
        {
            Control(name).GetComponent<Button>().onClick.Invoke();
        }

        [Fact]
        public void LoadBindsSettingsAndLogs()
        {
            // The constructor's plugin found no entry for this GUID. Registering the GUID and
            // loading a second plugin gives the "presente=True" line, and that plugin is destroyed
            // at once.
            Chainloader.PluginInfos["toxo.craftfromchests"] = null;
            UnityEngine.Object.Destroy(Program.Load());
            Assert.Contains("Tecla=F8, cancelar=F9, cantidad=5, CraftFromChests presente=False", _log.ToString());
            Assert.Contains("presente=True", _log.ToString());
        }

        [Fact]
        public void QueueKeyStartsQueueCountCraftsThatChainUntilDone()
        {
            // Wood for 5 crafts: another QueueCount would not end as done.
            CraftQueuePlugin.Language.Value = LanguageMode.Spanish;
            // 20 half-second frames add up to 10 seconds, room for five crafts of 1 second each.
            Frames(20, KeyCode.F8);
            Assert.Equal(5, Clubs());
            Assert.Contains("Cola detenida: terminada", _log.ToString());
        }

        [Theory]
        [InlineData("closed", false, "cerrada")]
        [InlineData("chat", false, "chat")]
        [InlineData("crafting", false, "en curso")]
        [InlineData("no recipe", false, "receta")]
        [InlineData("upgrade", false, "mejoras")]
        [InlineData("taken", false, "[Center] Missing")]
        [InlineData("full", true, "did not start")]
        [InlineData("taken", true, "gave nothing")]
        [InlineData("no recipe", true, "recipe changed")]
        [InlineData("low", true, "out of materials")]
        [InlineData("dead", true, "dead or gone")]
        [InlineData("closed", true, "window closed")]
        [InlineData("moved", true, "moved away")]
        [InlineData("cancelled", true, "[Center] Queue stopped: craft cancelled")]
        [InlineData("hit", true, "took damage")]
        [InlineData("cancel key", true, "cancelled by key")]
        public void QueueIsRefusedOrStops(string cause, bool running, string message)
        {
            // Cases that are not running apply the cause and then press F8, so the queue is
            // refused. Running cases start the queue with one F8 frame, apply the cause, then run
            // two more frames.
            Player player = Player.m_localPlayer;
            if (running)
                Frames(1, KeyCode.F8);
            _gui.m_visible = cause != "closed";
            Chat.instance.m_typing = cause == "chat";
            if (cause == "crafting")
                _gui.OnCraftPressed();
            if (cause == "no recipe" || cause == "upgrade")
                _gui.Select(cause == "upgrade" ? _recipe : null, new ItemDrop.ItemData());
            // 10 - 9 leaves 1 Wood, below the 2 a craft needs; 10 - 7 leaves 3, which pays for one
            // more craft and then is too little.
            player.GetInventory().RemoveItem("Wood", cause == "low" ? 7 : cause == "taken" ? 9 : 0);
            // With 2 slots, Wood fills one and the first Club the other, so the next craft cannot
            // start.
            player.GetInventory().m_slots = cause == "full" ? 2 : 32;
            player.m_health = cause == "dead" ? 0f : 1f;
            // 3.0 away and hits of 0.1 must not stop the queue.
            player.transform.position = new Vector3(2f, 1f, cause == "moved" ? 2.2f : 2f);
            if (cause == "cancelled")
                _gui.OnCraftCancelPressed();
            player.Damage(new HitData { m_damage = cause == "hit" ? 0.11f : 0.1f });
            new GameObject("Wolf").AddComponent<Character>().Damage(new HitData { m_damage = 50f });
            Frames(2, cause == "cancel key" ? KeyCode.F9 : running ? KeyCode.None : KeyCode.F8);
            Assert.False(CraftQueueState.Active);
            Assert.Contains(message, _log.ToString());
            // Both cancel causes stop before the 1-second craft completes, so they must leave no
            // Club.
            Assert.True(Clubs() == 0 || !cause.StartsWith("cancel"));
        }

        [Fact]
        public void PanelSetsCountStartsAndShowsRemainingInTheChosenLanguage()
        {
            // Auto follows the game's Spanish; then the setting asks for English.
            Localization.instance.m_language = "Spanish";
            Frames(1, KeyCode.None);
            Engine.Held.Add(KeyCode.LeftShift);
            Click("Plus");
            Engine.Held.Clear();
            Click("Minus");
            // 14 is the starting count plus one shift step, minus one.
            Assert.Equal(14, CraftQueuePlugin.QueueCount.Value);
            Slider slider = Control("Slider").GetComponent<Slider>();
            slider.value = 42f;
            Assert.Equal(42, CraftQueuePlugin.QueueCount.Value);
            // 10 Wood at 2 per craft makes Max set 5, which Refresh later copies back into the
            // slider.
            Click("Max");
            Click("Start");
            // Two half-second frames complete one craft, so Remaining later reads 4.
            Frames(2, KeyCode.None);
            Player.m_localPlayer.transform.position = new Vector3(5f, 0f, 0f);
            CraftQueuePlugin.Language.Value = LanguageMode.English;
            Frames(1, KeyCode.None);
            Assert.Equal("Queue: 5  Remaining: 4", Control("Status").GetComponent<Text>().text);
            // Button labels are set only at Build time, so they keep the Spanish of that moment
            // while the status follows English.
            Assert.Equal("Iniciar", Control("Start").GetComponentInChildren<Text>().text);
            Assert.Equal(5f, slider.value);
            _gui.Select(_recipe, new ItemDrop.ItemData());
            Frames(1, KeyCode.None);
            Assert.False(_gui.m_crafting.Find("CraftQueuePanel").gameObject.activeSelf);
        }

        [Fact]
        public void MaxCraftableLimitsByMaterialsSpaceAndCap()
        {
            Player player = Player.m_localPlayer;
            Assert.Equal(0, CraftQueueState.MaxCraftable(player, _recipe, 0));
            player.GetInventory().m_slots = 2;
            // Wood fills one of the 2 slots and a Club the other, so only one craft fits despite
            // the Wood for five.
            Assert.Equal(1, CraftQueueState.MaxCraftable(player, _recipe, 999));
            _recipe.m_requireOnlyOneIngredient = true;
            player.GetInventory().RemoveItem("Wood", 10);
            Assert.Equal(0, CraftQueueState.MaxCraftable(player, _recipe, 999));
        }

        [Fact]
        public void DestroyRemovesOnlyOwnPatches()
        {
            // Another Harmony id patches IsDead with the plugin's own postfix method, so the
            // plugin must remove patches by owner id, not by method.
            Harmony other = new Harmony("other.mod");
            other.Patch(AccessTools.Method("Character:IsDead"), null,
                new HarmonyMethod(AccessTools.Method("CraftQueue.DoCraftingPatch:Postfix")));
            UnityEngine.Object.Destroy(_plugin);
            Assert.False(Harmony.HasAnyPatches(CraftQueuePlugin.Guid));
            Assert.True(Harmony.HasAnyPatches("other.mod"));
            other.UnpatchSelf();
        }
    }
}
