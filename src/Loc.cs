/*
 * Picks player-facing strings in English or Spanish from a flat key/English/Spanish table,
 * following the LanguageMode setting. In Auto mode it follows the game's selected language. The
 * language is checked on every call, so a change affects the next string built but not text
 * already placed on controls.
 */
namespace CraftQueue
{
    public enum LanguageMode
    {
        Auto,
        English,
        Spanish
    }

    /// <summary>Textos que ve el jugador, en inglés o en español.</summary>
    internal static class Loc
    {
        // Key, English, Spanish.
        private static readonly string[] Texts =
        {
            "cancel_by_key", "cancelled by key", "cancelada con la tecla",
            "missing_materials_msg", "Missing materials", "Faltan materiales",
            "stopped", "Queue stopped: {0}", "Cola detenida: {0}",
            "r_start_failed", "the craft did not start", "el crafteo no empezó",
            "r_no_player", "no player", "no hay jugador",
            "r_no_result", "the craft gave nothing", "el crafteo no dio nada",
            "r_done", "done", "terminada",
            "r_player_unavailable", "player dead or gone", "jugador muerto o ausente",
            "r_gui_closed", "crafting window closed", "ventana de crafteo cerrada",
            "r_moved", "you moved away", "te has alejado",
            "r_manual_cancel", "craft cancelled", "crafteo cancelado",
            "r_recipe_changed", "recipe changed", "la receta cambió",
            "r_no_materials", "out of materials", "sin materiales",
            "r_damage", "you took damage", "has recibido daño",
            "ui_max", "Max", "Máx",
            "ui_start", "Start", "Iniciar",
            "ui_status", "Queue: {0}  Remaining: {1}", "Cola: {0}  Restantes: {1}"
        };

        public static string T(string key, params object[] args)
        {
            LanguageMode mode = CraftQueuePlugin.Language.Value;
            // Auto follows the game's language.
            bool spanish = mode == LanguageMode.Spanish || mode == LanguageMode.Auto &&
                           Localization.instance != null && Localization.instance.GetSelectedLanguage() == "Spanish";
            // Column 1 holds English and column 2 Spanish; when the game has no Localization
            // instance, Auto falls back to English.
            int column = spanish ? 2 : 1;
            // The scan steps by 3, so the table length must stay a multiple of 3 for keys to line
            // up with their texts.
            for (int i = 0; i < Texts.Length; i += 3)
            {
                // The args must cover the text's placeholders; for example, in Spanish
                // T("stopped", T("r_done")) gives "Cola detenida: terminada".
                if (Texts[i] == key)
                    return string.Format(Texts[i + column], args);
            }
            // An unknown key is returned as it is, without formatting.
            return key;
        }
    }
}
