/*
 * Announces a build menu through the screen reader by patching three of its methods. The
 * constructor installs the patches; the OnOpenInit prefix and postfix bracket the menu's own setup
 * and then speak one combined hint, and the SetSelect postfix speaks each later selection change.
 * Two static fields link the patches: _inOpenInit mutes SetSelect while setup runs, and
 * _lastSelect stops the same index from being spoken twice in a row. Button labels come from the
 * Text child of the selected button, read through Traverse.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    public class BuildHandler
    {
        public BuildHandler()
        {
            // PatchAll with this type applies only the attributed methods in this class, so
            // nothing is announced until the handler has been constructed.
            new HarmonyLib.Harmony("Richman11Accessibility.BuildHandler")
                .PatchAll(typeof(BuildHandler));
            DebugLogger.Log(LogCategory.Handler, "BuildHandler", "initialized");
        }

        /// <summary>
        /// OnOpenInit 期间 SetSelect 的播报被跳过，
        /// 设标志位由调用方精确控制播报。
        /// </summary>
        private static int _lastSelect = -99;
        /// <summary>
        /// True only between the OnOpenInit prefix and postfix.
        /// </summary>
        private static bool _inOpenInit = false;

        /// <summary>
        /// 打开期间跳过 SetSelect 的播报，改为在 Postfix 末尾统一播报。
        /// </summary>
        [HarmonyPatch(typeof(uBuild), "OnOpenInit")]
        [HarmonyPrefix]
        private static void uBuild_OnOpenInit_Prefix()
        {
            _inOpenInit = true;
            // -99 can never equal a selection index that SetSelect speaks, because those are zero
            // or more, so the first navigation after opening is spoken even if it lands on the
            // last-used index.
            _lastSelect = -99;
        }

        [HarmonyPatch(typeof(uBuild), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uBuild_OnOpenInit_Postfix(uBuild __instance)
        {
            _inOpenInit = false;
            // The postfix runs after the game's setup, so iSelect already holds the initial
            // selection.
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            bool[] pShow = Traverse.Create(__instance).Field("pShow").GetValue<bool[]>();

            // This counts the true entries, for example {true, false, true} gives 2; a null array
            // gives 0.
            int visibleCount = 0;
            if (pShow != null)
                foreach (bool show in pShow)
                    if (show) visibleCount++;

            string preferred = GetBtnLabel(__instance, iSelect);
            string msg = Loc.Get("build_hint", visibleCount);
            // The label is appended straight after the hint with no separator, and it is left out
            // when empty.
            if (!string.IsNullOrEmpty(preferred))
                msg += preferred;

            Tolk.Output(msg);
            DebugLogger.Log(LogCategory.Handler, "BuildHandler",
                $"uBuild 打开，选项数：{visibleCount}，首选：{preferred}");
        }

        /// <summary>
        /// 导航期间（↑/↓）播报当前选中按钮名称。
        /// OnOpenInit 期间的调用由 _inOpenInit 跳过，由 OnOpenInit Postfix 负责播报。
        /// </summary>
        [HarmonyPatch(typeof(uBuild), "SetSelect")]
        [HarmonyPostfix]
        private static void uBuild_SetSelect_Postfix(uBuild __instance)
        {
            if (_inOpenInit) return;
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            // A negative index means nothing is selected; an equal index means a repeated call
            // with no real change.
            if (iSelect < 0 || iSelect == _lastSelect) return;
            _lastSelect = iSelect;

            string label = GetBtnLabel(__instance, iSelect);
            if (string.IsNullOrEmpty(label)) return;

            Tolk.Output(label);
            DebugLogger.Log(LogCategory.Handler, "BuildHandler", $"SetSelect [{iSelect}]: {label}");
        }

        private static string GetBtnLabel(uBuild instance, int index)
        {
            // Every failure path returns "", and both callers treat "" as nothing to add or say.
            if (index < 0) return "";
            var btns = Traverse.Create(instance).Field("pUnitBtn").GetValue<Button[]>();
            if (btns == null || index >= btns.Length) return "";
            var txt = btns[index].GetComponentInChildren<Text>();
            return txt != null ? txt.text : "";
        }
    }
}
