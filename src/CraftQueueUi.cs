/*
 * Builds and updates a control panel under the crafting window that sets how many crafts to queue
 * and starts the queue. Refresh must run before any handler, since Build creates the controls
 * there and stores them in the static fields. Every button and the slider write the one shared
 * QueueCount setting, and Refresh copies it back into the slider and the status line. Start hands
 * the current count to CraftQueueState.
 */
using UnityEngine;
using UnityEngine.UI;

namespace CraftQueue
{
    /// <summary>Panel de la cola en la ventana de crafteo.</summary>
    internal static class CraftQueueUi
    {
        private static GameObject _panel;
        private static Slider _slider;
        private static Text _status;

        public static void Refresh(InventoryGui gui)
        {
            // Built again for a new crafting panel.
            if (_panel == null || _panel.transform.parent != gui.m_crafting)
                Build(gui.m_crafting);
            // A null recipe or a selection with item data (an upgrade) hides the panel, and so
            // does a closed window.
            _panel.SetActive(InventoryGui.IsVisible() && CraftQueueState.TryGetSelected(gui, out Recipe recipe,
                out ItemDrop.ItemData itemData) && recipe != null && itemData == null);
            // When the value changes, setting the slider fires OnSlider, which writes the same
            // whole number back, so the slider and the setting stay equal.
            _slider.value = CraftQueuePlugin.QueueCount.Value;
            // The status is rebuilt on every refresh, so it follows a language change; button
            // labels set in Build do not.
            _status.text = Loc.T("ui_status", CraftQueuePlugin.QueueCount.Value, CraftQueueState.Remaining);
        }

        private static void Build(Transform parent)
        {
            // _panel must be assigned before the first Add, which parents each control to it.
            _panel = new GameObject("CraftQueuePanel");
            _panel.transform.SetParent(parent, false);
            AddButton("Minus", "-").onClick.AddListener(OnMinus);
            AddButton("Plus", "+").onClick.AddListener(OnPlus);
            _slider = Add(DefaultControls.CreateSlider(new DefaultControls.Resources()), "Slider").GetComponent<Slider>();
            _slider.minValue = 1;
            _slider.maxValue = CraftQueuePlugin.MaxQueue;
            _slider.wholeNumbers = true;
            _slider.onValueChanged.AddListener(OnSlider);
            AddButton("Max", Loc.T("ui_max")).onClick.AddListener(OnMax);
            AddButton("Start", Loc.T("ui_start")).onClick.AddListener(OnStart);
            _status = Add(DefaultControls.CreateText(new DefaultControls.Resources()), "Status").GetComponent<Text>();
        }

        private static GameObject Add(GameObject control, string name)
        {
            control.name = name;
            control.transform.SetParent(_panel.transform, false);
            return control;
        }

        private static Button AddButton(string name, string label)
        {
            GameObject button = Add(DefaultControls.CreateButton(new DefaultControls.Resources()), name);
            button.GetComponentInChildren<Text>().text = label;
            return button.GetComponent<Button>();
        }

        private static void OnMinus()
        {
            // BepInEx keeps QueueCount within 1..MaxQueue.
            CraftQueuePlugin.QueueCount.Value -= Step();
        }

        private static void OnPlus()
        {
            CraftQueuePlugin.QueueCount.Value += Step();
        }

        private static int Step()
        {
            return Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift) ? CraftQueuePlugin.ShiftStep.Value : 1;
        }

        private static void OnSlider(float value)
        {
            CraftQueuePlugin.QueueCount.Value = (int)value;
        }

        private static void OnMax()
        {
            // Shown only while a recipe is selected.
            CraftQueueState.TryGetSelected(InventoryGui.instance, out Recipe recipe, out _);
            // Returns the largest count that the materials and free space allow, capped at
            // MaxQueue; with 10 Wood at 2 per craft this gives 5.
            CraftQueuePlugin.QueueCount.Value = CraftQueueState.MaxCraftable(Player.m_localPlayer, recipe, CraftQueuePlugin.MaxQueue);
        }

        private static void OnStart()
        {
            CraftQueueState.StartFromUi(CraftQueuePlugin.QueueCount.Value);
        }
    }
}
