/*
 * Repeats the crafting of the selected recipe a chosen number of times in a row. The plugin's
 * Update turns key presses into calls on the static CraftQueueState, which starts each craft by
 * invoking the crafting window's own craft button handler through reflection. Harmony postfixes
 * drive the rest. After DoCrafting the state checks that the result count rose and counts the
 * craft down, and after the window's Update it checks the stop conditions and launches the next
 * craft once the craft timer is idle. A damage postfix stops the queue, and all queue state is
 * static, so only one queue runs at a time.
 */
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;
using UnityEngine.UI;

namespace CraftQueue
{
    /// <summary>
    /// The Guid is also the Harmony id, so UnpatchSelf in OnDestroy removes only the patches made
    /// under it.
    /// </summary>
    [BepInPlugin(Guid, Name, Version)]
    // Dependencia opcional: si está instalado, BepInEx lo carga antes.
    [BepInDependency("toxo.craftfromchests", BepInDependency.DependencyFlags.SoftDependency)]
    public class CraftQueuePlugin : BaseUnityPlugin
    {
        public const string Guid = "com.zenletec.craftqueue";
        public const string Name = "CraftQueue";
        public const string Version = "0.1.1";

        /// <summary>
        /// Set in Awake and kept static so CraftQueueState and the patches can log without a plugin
        /// instance.
        /// </summary>
        internal static ManualLogSource Log;
        internal static ConfigEntry<KeyCode> QueueKey;
        internal static ConfigEntry<KeyCode> CancelKey;
        internal static ConfigEntry<int> QueueCount;
        internal static ConfigEntry<float> MaxMoveDistance;
        internal static ConfigEntry<int> ShiftStep;
        internal static ConfigEntry<LanguageMode> Language;

        /// <summary>
        /// Upper bound of the QueueCount range below.
        /// </summary>
        internal const int MaxQueue = 999;

        private Harmony _harmony;

        /// <summary>
        /// Config entries are bound before PatchAll so the static entries that Update and the
        /// postfixes read are already set when any patched method runs.
        /// </summary>
        private void Awake()
        {
            Log = Logger;
            QueueKey = Config.Bind("General", "QueueKey", KeyCode.F8,
                "Key that starts a queue with the selected recipe. The crafting window must be open.");
            CancelKey = Config.Bind("General", "CancelKey", KeyCode.F9,
                "Key that cancels the running queue and the current craft.");
            // BepInEx clamps values from the config file into 1..999, but StartFromUi passes its
            // count straight through without this range.
            QueueCount = Config.Bind("General", "QueueCount", 5,
                new ConfigDescription("Number of crafts in a row. The panel's slider also sets it.",
                    new AcceptableValueRange<int>(1, MaxQueue)));
            ShiftStep = Config.Bind("UI", "ShiftStep", 10,
                new ConfigDescription("How much -/+ add or remove while Shift is held.",
                    new AcceptableValueRange<int>(2, 100)));
            MaxMoveDistance = Config.Bind("General", "MaxMoveDistance", 3f,
                new ConfigDescription("Meters the player can walk away before the queue stops.",
                    new AcceptableValueRange<float>(0.5f, 20f)));
            Language = Config.Bind("UI", "Language", LanguageMode.Auto,
                "Language of the mod's texts. Auto follows the game's language (Spanish if the game is in Spanish, English otherwise).");
            _harmony = new Harmony(Guid);
            // Applies every [HarmonyPatch] class in this assembly, which here means the three
            // postfix classes at the end.
            _harmony.PatchAll(typeof(CraftQueuePlugin).Assembly);
            Log.LogInfo($"{Name} {Version} cargado. Tecla={QueueKey.Value}, cancelar={CancelKey.Value}, " +
                        $"cantidad={QueueCount.Value}, " +
                        $"CraftFromChests presente={HasCraftFromChests()}");
        }

        private void Update()
        {
            // The queue key is checked first and returns, so if both keys go down in the same
            // frame only the start happens.
            if (Input.GetKeyDown(QueueKey.Value))
            {
                CraftQueueState.StartFromKey();
                return;
            }
            if (Input.GetKeyDown(CancelKey.Value))
                CraftQueueState.CancelByUser(Loc.T("cancel_by_key"));
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
        }

        private static bool HasCraftFromChests()
        {
            // Only used for the startup log line; nothing else changes when the soft dependency is
            // present.
            return Chainloader.PluginInfos.ContainsKey("toxo.craftfromchests");
        }
    }

    /// <summary>Estado de la cola: arranca, encadena crafteos y se detiene.</summary>
    internal static class CraftQueueState
    {
        /// <summary>
        /// Reflection handles to private InventoryGui members, resolved once when the class is
        /// first used.
        /// </summary>
        private static readonly FieldInfo FTimer =
            AccessTools.Field(typeof(InventoryGui), "m_craftTimer");
        private static readonly FieldInfo FSelected =
            AccessTools.Field(typeof(InventoryGui), "m_selectedRecipe");
        private static readonly MethodInfo MOnCraftPressed =
            AccessTools.Method(typeof(InventoryGui), "OnCraftPressed");
        private static readonly MethodInfo MOnCraftCancel =
            AccessTools.Method(typeof(InventoryGui), "OnCraftCancelPressed");

        /// <summary>
        /// Gates every entry point: the postfixes and Stop do nothing while it is false.
        /// </summary>
        private static bool _active;
        private static bool _inFlight;   // el crafteo actual va en marcha
        private static bool _pending;    // el crafteo terminó, toca lanzar el siguiente
        private static int _remaining;   // crafteos por hacer, incluido el actual
        private static Recipe _recipe;
        /// <summary>
        /// Result item count taken just before each launch, compared after DoCrafting to prove the
        /// craft produced something.
        /// </summary>
        private static int _countBefore;
        /// <summary>
        /// Where the queue began; AfterGuiUpdate stops it once the player is farther than
        /// MaxMoveDistance from here.
        /// </summary>
        private static Vector3 _startPos;

        public static bool Active => _active;
        public static int Remaining => _remaining;

        /// <summary>La tecla de encolar con el número del config.</summary>
        public static void StartFromKey()
        {
            // Ignored while a queue runs, so a second press does not reset the count.
            if (!_active)
                TryStart(CraftQueuePlugin.QueueCount.Value);
        }

        /// <summary>Alto por orden manual del jugador: cancela también el crafteo en curso.</summary>
        public static void CancelByUser(string reason)
        {
            if (!_active)
                return;
            // Captured before Stop, because Stop clears _inFlight.
            bool wasInFlight = _inFlight;
            Stop(reason);
            InventoryGui gui = InventoryGui.instance;
            // A timer of 0 or more means a craft is counting down; the game's own cancel handler
            // is then called to abort it.
            if (wasInFlight && gui != null && GetTimer(gui) >= 0f)
                MOnCraftCancel.Invoke(gui, null);
        }

        /// <summary>Arranca desde el panel con la cantidad dada.</summary>
        public static void StartFromUi(int count)
        {
            if (!_active)
                TryStart(count);
        }

        /// <summary>
        /// Cuántos crafteos seguidos, hasta <paramref name="cap"/>, permiten los materiales
        /// y el espacio del inventario; se busca por bisección.
        /// </summary>
        public static int MaxCraftable(Player player, Recipe recipe, int cap)
        {
            // Binary search for the largest n in 0..cap that CanCraftAmount accepts, assuming that
            // if n fails every larger n fails too. Rounding mid up keeps the loop from sticking
            // when lo == mid. Example with cap 10 and a limit of 3: mid 5 fails, so hi is 4; mid 2
            // passes, so lo is 2; mid 3 passes, so lo is 3; mid 4 fails, so hi is 3; the result is
            // 3.
            int lo = 0, hi = cap;
            while (lo < hi)
            {
                int mid = (lo + hi + 1) / 2;
                if (CanCraftAmount(player, recipe, mid))
                    lo = mid;
                else
                    hi = mid - 1;
            }
            return lo;
        }

        private static bool CanCraftAmount(Player player, Recipe recipe, int n)
        {
            // The check covers materials for n crafts by passing n as the final argument.
            if (!player.HaveRequirements(recipe, false, 1, n))
                return false;
            int resultAmount = recipe.GetAmount(1, out _, out ItemDrop.ItemData requiredItem, n);
            // Single-ingredient recipes report the chosen ingredient in requiredItem; null means
            // none is available.
            if (recipe.m_requireOnlyOneIngredient && requiredItem == null)
                return false;
            // Space is checked for the whole resultAmount at once, not one craft at a time.
            return player.GetInventory().CanAddItem(recipe.m_item.gameObject, resultAmount);
        }

        private static void TryStart(int count)
        {
            InventoryGui gui = InventoryGui.instance;
            Player player = Player.m_localPlayer;
            if (gui == null || player == null || !InventoryGui.IsVisible())
            {
                CraftQueuePlugin.Log.LogInfo("Ventana de crafteo cerrada o sin jugador.");
                return;
            }
            if (Chat.instance != null && Chat.instance.HasFocus())
            {
                CraftQueuePlugin.Log.LogInfo("Está escribiendo en el chat; no se inicia la cola.");
                return;
            }

            // A non-negative timer means a craft the queue did not start is already running.
            if (GetTimer(gui) >= 0f)
            {
                CraftQueuePlugin.Log.LogInfo("Ya hay un crafteo en curso; no se inicia la cola.");
                return;
            }

            if (!TryGetSelected(gui, out Recipe recipe, out ItemDrop.ItemData itemData) || recipe == null)
            {
                CraftQueuePlugin.Log.LogInfo("No hay receta seleccionada.");
                return;
            }
            // A selection with item data is an upgrade of an existing item, so the result count
            // would not rise and the queue could not track it.
            if (itemData != null)
            {
                CraftQueuePlugin.Log.LogInfo("La cola no soporta mejoras de objetos.");
                return;
            }
            // Only one craft's worth is required to start; later shortages stop the queue in
            // AfterGuiUpdate.
            if (!player.HaveRequirements(recipe, false, 1, 1))
            {
                player.Message(MessageHud.MessageType.Center, Loc.T("missing_materials_msg"));
                CraftQueuePlugin.Log.LogInfo($"Faltan materiales para {recipe.name}.");
                return;
            }

            // State is set before StartOne because CountResult there reads _recipe.
            _recipe = recipe;
            _remaining = count;
            _startPos = player.transform.position;
            _pending = false;
            _inFlight = false;
            _active = true;
            CraftQueuePlugin.Log.LogInfo($"Cola iniciada: {recipe.name} x{_remaining}");
            StartOne(gui, player);
        }

        private static void StartOne(InventoryGui gui, Player player)
        {
            // Counted before pressing, so AfterDoCrafting sees the before value for this craft.
            _countBefore = CountResult(player);
            MOnCraftPressed.Invoke(gui, null);
            // If the timer is still idle after the press, the game refused to start the craft.
            if (GetTimer(gui) < 0f)
            {
                Stop(Loc.T("r_start_failed"));
                return;
            }
            _inFlight = true;
            CraftQueuePlugin.Log.LogInfo($"Crafteo lanzado. Restantes (incluido este): {_remaining}");
        }

        /// <summary>
        /// Postfix de DoCrafting: el crafteo terminó. Si no apareció el resultado,
        /// el crafteo no era válido; se detiene.
        /// </summary>
        public static void AfterDoCrafting()
        {
            // Ignores DoCrafting calls from crafts the queue did not launch.
            if (!_active || !_inFlight)
                return;
            _inFlight = false;
            Player player = Player.m_localPlayer;
            if (player == null)
            {
                Stop(Loc.T("r_no_player"));
                return;
            }
            int countNow = CountResult(player);
            // For example, a count that stays at 4 after a craft means nothing was made, and the
            // queue stops instead of counting that craft.
            if (countNow <= _countBefore)
            {
                Stop(Loc.T("r_no_result"));
                return;
            }
            _remaining--;
            CraftQueuePlugin.Log.LogInfo(
                $"Crafteo completado ({_countBefore} -> {countNow}). Quedan {_remaining}.");
            if (_remaining <= 0)
            {
                Stop(Loc.T("r_done"));
                return;
            }
            // The next craft is not launched here; AfterGuiUpdate waits for an idle timer first.
            _pending = true; // el siguiente se lanza en AfterGuiUpdate
        }

        /// <summary>
        /// Postfix de InventoryGui.Update: vigila que el usuario no cancele y lanza el
        /// siguiente crafteo cuando toca.
        /// </summary>
        public static void AfterGuiUpdate(InventoryGui gui)
        {
            if (!_active)
                return;
            Player player = Player.m_localPlayer;
            if (player == null || player.IsDead())
            {
                Stop(Loc.T("r_player_unavailable"));
                return;
            }
            if (!InventoryGui.IsVisible())
            {
                Stop(Loc.T("r_gui_closed"));
                return;
            }
            // Distance is measured from the start position, so small back-and-forth movement adds
            // nothing up.
            if (Vector3.Distance(player.transform.position, _startPos) > CraftQueuePlugin.MaxMoveDistance.Value)
            {
                Stop(Loc.T("r_moved"));
                return;
            }

            float timer = GetTimer(gui);
            // _inFlight still set while the timer is idle means the countdown ended without
            // DoCrafting's postfix clearing it.
            if (_inFlight && timer < 0f)
            {
                Stop(Loc.T("r_manual_cancel"));
                return;
            }

            if (_pending && timer < 0f)
            {
                // Cleared before the checks, so a failed check stops the queue instead of retrying
                // each frame.
                _pending = false;
                // Reference comparison against the recipe captured at start; selecting another
                // recipe in the panel stops the queue.
                if (!TryGetSelected(gui, out Recipe recipe, out _) || recipe != _recipe)
                {
                    Stop(Loc.T("r_recipe_changed"));
                    return;
                }
                if (!player.HaveRequirements(_recipe, false, 1, 1))
                {
                    Stop(Loc.T("r_no_materials"));
                    return;
                }
                StartOne(gui, player);
            }
        }

        public static void Stop(string reason)
        {
            // Repeated calls are harmless; _remaining is kept so the log and the Remaining
            // property still show the undone count.
            if (!_active)
                return;
            _active = false;
            _inFlight = false;
            _pending = false;
            CraftQueuePlugin.Log.LogInfo($"Cola detenida: {reason}. Restantes sin hacer: {_remaining}");
            Player.m_localPlayer?.Message(MessageHud.MessageType.Center, Loc.T("stopped", reason));
            _recipe = null;
        }

        private static float GetTimer(InventoryGui gui)
        {
            // Unboxes the private field; a negative value is treated as idle throughout this
            // class.
            return (float)FTimer.GetValue(gui);
        }

        private static int CountResult(Player player)
        {
            // Counts by the item's shared name, so any stack of that item counts; _recipe must be
            // non-null.
            return player.GetInventory().CountItems(_recipe.m_item.m_itemData.m_shared.m_name, -1, true);
        }

        /// <summary>Lee la receta y el objeto seleccionados en el panel de crafteo.</summary>
        internal static bool TryGetSelected(InventoryGui gui, out Recipe recipe, out ItemDrop.ItemData itemData)
        {
            recipe = null;
            itemData = null;
            // The selected entry is read through its Recipe and ItemData properties by reflection.
            // True is returned whenever something is selected, even if both outputs end up null.
            object selected = FSelected.GetValue(gui);
            if (selected == null)
                return false;
            Type t = selected.GetType();
            recipe = t.GetProperty("Recipe")?.GetValue(selected) as Recipe;
            itemData = t.GetProperty("ItemData")?.GetValue(selected) as ItemDrop.ItemData;
            return true;
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "DoCrafting")]
    internal static class DoCraftingPatch
    {
        private static void Postfix()
        {
            CraftQueueState.AfterDoCrafting();
        }
    }

    [HarmonyPatch(typeof(Character), "ApplyDamage")]
    internal static class ApplyDamagePatch
    {
        private static void Postfix(Character __instance, HitData hit)
        {
            if (!CraftQueueState.Active || __instance != Player.m_localPlayer)
                return;
            // Hits of 0.1 total damage or less do not stop the queue.
            if (hit.GetTotalDamage() <= 0.1f)
                return;
            CraftQueueState.Stop(Loc.T("r_damage"));
        }
    }

    [HarmonyPatch(typeof(InventoryGui), "Update")]
    internal static class GuiUpdatePatch
    {
        private static void Postfix(InventoryGui __instance)
        {
            // Queue state is updated before the panel refresh, so the panel shows this frame's
            // changes.
            CraftQueueState.AfterGuiUpdate(__instance);
            CraftQueueUi.Refresh(__instance);
        }
    }
}
