using HarmonyLib;
using MelonLoader;
using UnityEngine;

namespace Richman11Accessibility
{
    /// <summary>
    /// Tracks all UI panels via BaseUIAction.OnOpen/Close hooks.
    /// Only logs when Main.DebugMode is true.
    /// OnSceneChanged is called from Main on scene load and logs the scene change.
    /// </summary>
    public class UITracker
    {
        /// <summary>
        /// Creating an instance applies the patches below; constructing it twice would register the
        /// postfixes under the same Harmony id again.
        /// </summary>
        public UITracker()
        {
            var harmony = new HarmonyLib.Harmony("Richman11Accessibility.UITracker");
            harmony.PatchAll(typeof(UITracker));
            DebugLogger.LogState("UITracker initialized");
        }

        /// <summary>No per-frame work; kept for API compat.</summary>
        public void Update() { }

        /// <summary>Called from Main.OnSceneWasLoaded; logs scene change.</summary>
        public void OnSceneChanged(string sceneName)
        {
            DebugLogger.LogState($"--- Scene changed: {sceneName} ---");
        }

        // --- Harmony Patches ---

        [HarmonyPatch(typeof(BaseUIAction), "OnOpen")]
        [HarmonyPostfix]
        private static void OnOpen_Postfix(BaseUIAction __instance)
        {
            if (!Main.DebugMode) return;
            // The postfix only logs when the panel actually ended up open after OnOpen ran.
            if (!__instance.IsOpen) return;
            string typeName = __instance.GetType().Name;
            int layerID = __instance.m_layerID;
            string extra = GetUIExtra(__instance);
            MelonLogger.Msg($"[UI OPEN]  {typeName}  layer={layerID}{extra}");
        }

        /// <summary>
        /// Close is logged without checking IsOpen, so repeated Close calls each log a line.
        /// </summary>
        [HarmonyPatch(typeof(BaseUIAction), "Close")]
        [HarmonyPostfix]
        private static void Close_Postfix(BaseUIAction __instance)
        {
            if (!Main.DebugMode) return;
            string typeName = __instance.GetType().Name;
            MelonLogger.Msg($"[UI CLOSE] {typeName}");
        }

        private static string GetUIExtra(BaseUIAction ui)
        {
            // Reading the transform may throw for a torn-down panel; any failure just drops the
            // extra text from the log.
            try
            {
                RectTransform rt = ui.AssetTransf;
                if (rt != null)
                    return $"  gameObject={rt.name}";
            }
            catch { }
            return "";
        }
    }
}
