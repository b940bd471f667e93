/*
 * Speaks main-menu UI through Tolk using Harmony postfixes. These cover a hover patch on every
 * Selectable, opening hints for uMain and uGuideModel, and keyboard-selection patches that read
 * the game's iSelect or iSelectSet fields by reflection. Labels come from
 * MenuUtils.GetButtonLabel, from fixed DataManager text ids, or from a Text child found by path.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    public class MainMenuHandler
    {
        /// <summary>
        /// The last hovered object is kept so that re-entering it is not spoken again; only
        /// hovering a different Selectable replaces it.
        /// </summary>
        private static GameObject _lastHoveredObject;

        public MainMenuHandler()
        {
            new Harmony("Richman11Accessibility.MainMenuHandler").PatchAll(typeof(MainMenuHandler));
            DebugLogger.Log(LogCategory.Handler, "MainMenuHandler", "initialized");
        }

        // ---- 主菜单/按钮悬停：鼠标直接进入按钮时播报 ----

        [HarmonyPatch(typeof(Selectable), "OnPointerEnter")]
        [HarmonyPostfix]
        private static void Selectable_OnPointerEnter_Postfix(Selectable __instance)
        {
            // Because the patch is on Selectable itself, it runs for any UI Selectable on any
            // screen, not only the main menu.
            if (__instance.gameObject == _lastHoveredObject) return;
            _lastHoveredObject = __instance.gameObject;
            string label = MenuUtils.GetButtonLabel(__instance.gameObject);
            // An object without a label is still recorded as last hovered, but it is only logged
            // and not spoken.
            if (string.IsNullOrEmpty(label))
            {
                DebugLogger.Log(LogCategory.Handler, "MainMenuHandler", "悬停无文字: " + __instance.gameObject.name);
                return;
            }
            DebugLogger.Log(LogCategory.Handler, "MainMenuHandler", "悬停: " + __instance.gameObject.name + " -> " + label);
            Tolk.Output(label);
        }

        // ---- 主菜单打开提示 ----

        [HarmonyPatch(typeof(uMain), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uMain_OnOpenInit_Postfix()
        {
            DebugLogger.Log(LogCategory.Handler, "MainMenuHandler", "主菜单打开提示");
            Tolk.OutputHint(Loc.Get("main_menu_hint"));
        }

        // ---- 游戏指南模式选择弹窗 ----

        [HarmonyPatch(typeof(uGuideModel), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uGuideModel_OnOpenInit_Postfix()
        {
            Tolk.OutputHint(Loc.Get("guide_model_hint"));
            DebugLogger.Log(LogCategory.Handler, "MainMenuHandler", "uGuideModel 打开提示");
        }

        [HarmonyPatch(typeof(uGuideModel), "SetSelect")]
        [HarmonyPostfix]
        private static void uGuideModel_SetSelect_Postfix(uGuideModel __instance)
        {
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;
            // An iSelect of 0 reads text 295, and any other non-negative value reads text 296.
            string label = iSelect == 0 ? DataManager.Instance.GetText(295) : DataManager.Instance.GetText(296);
            if (string.IsNullOrEmpty(label)) return;
            DebugLogger.Log(LogCategory.Handler, "MainMenuHandler", $"uGuideModel SetSelect [{iSelect}]: {label}");
            Tolk.Output(label);
        }

        // ---- 主菜单键盘4方向导航 ----

        [HarmonyPatch(typeof(uMain), "SetSelect")]
        [HarmonyPostfix]
        private static void uMain_SetSelect_Postfix(uMain __instance)
        {
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;

            Button[] pMenuList = __instance.pMenuList;
            // Out-of-range indices and inactive buttons are skipped, so hidden menu entries are
            // not announced.
            if (pMenuList == null || iSelect >= pMenuList.Length) return;
            if (!pMenuList[iSelect].gameObject.activeSelf) return;

            string label = MenuUtils.GetButtonLabel(pMenuList[iSelect].gameObject);
            if (string.IsNullOrEmpty(label)) return;

            DebugLogger.Log(LogCategory.Handler, "MainMenuHandler", $"主菜单键盘选中 [{iSelect}]: {label}");
            Tolk.Output(label);
            // After speaking, the EventSystem's selected object is cleared, so no Selectable is
            // left selected by the EventSystem after keyboard navigation.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        [HarmonyPatch(typeof(uMain), "SetSelectSetting")]
        [HarmonyPostfix]
        private static void uMain_SetSelectSetting_Postfix(uMain __instance)
        {
            // The settings row uses its own index field, iSelectSet, into pSettingUnit instead of
            // iSelect.
            int iSelect = Traverse.Create(__instance).Field("iSelectSet").GetValue<int>();
            if (iSelect < 0) return;

            Button[] settingUnit = __instance.pSettingUnit;
            if (settingUnit == null || iSelect >= settingUnit.Length) return;

            // The label is read from the Text at this child path under the highlighted state; if
            // any part of the path or the Text component is missing, nothing is spoken.
            var hintText = settingUnit[iSelect].transform.Find("tHighlighted/Hint/hint/Text");
            if (hintText == null) return;

            string label = hintText.GetComponent<Text>()?.text;
            if (string.IsNullOrEmpty(label)) return;

            DebugLogger.Log(LogCategory.Handler, "MainMenuHandler", $"设置菜单键盘选中 [{iSelect}]: {label}");
            Tolk.Output(label);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }
    }
}
