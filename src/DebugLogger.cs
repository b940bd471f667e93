/*
 * Gates MelonLoader console output behind flags: Log writes category-tagged lines, optionally with
 * a bracketed source, when Main.DebugMode or VerboseMode is on, while LogState and LogGameValue
 * write only in DebugMode.
 */
using MelonLoader;

namespace Richman11Accessibility
{
    public static class DebugLogger
    {
        /// <summary>详细日志开关：开启后即使未处于调试模式也会输出 Log 日志</summary>
        public static bool VerboseMode = false;

        public static void Log(LogCategory category, string message)
        {
            if (!Main.DebugMode && !VerboseMode) return;
            MelonLogger.Msg($"{GetPrefix(category)} {message}");
        }

        public static void Log(LogCategory category, string source, string message)
        {
            if (!Main.DebugMode && !VerboseMode) return;
            MelonLogger.Msg($"{GetPrefix(category)} [{source}] {message}");
        }

        /// <summary>
        /// Unlike Log, VerboseMode alone does not enable this output.
        /// </summary>
        public static void LogState(string description)
        {
            if (!Main.DebugMode) return;
            MelonLogger.Msg($"[STATE] {description}");
        }

        public static void LogGameValue(string name, object value)
        {
            if (!Main.DebugMode) return;
            MelonLogger.Msg($"[GAME] {name} = {value}");
        }

        /// <summary>
        /// Maps a category to its bracketed tag; any value other than the four listed falls back to
        /// "[DEBUG]".
        /// </summary>
        private static string GetPrefix(LogCategory category)
        {
            switch (category)
            {
                case LogCategory.Input:   return "[INPUT]";
                case LogCategory.State:   return "[STATE]";
                case LogCategory.Handler: return "[HANDLER]";
                case LogCategory.Game:    return "[GAME]";
                default:                  return "[DEBUG]";
            }
        }
    }
}
