/*
 * Speaks the hint and the focused option on the single-player/online selection page, and ignores
 * Enter briefly after the page opens. The open postfix sets a shared timer to 0.4 s, and Update,
 * which must be called every frame for the block to end, counts it down by frame time. While the
 * timer is positive, the CheckTouchEvent prefix skips the original method for OK input.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    /// <summary>
    /// 单机/联机选择页处理器 - 播报提示与选中项，打开后短暂屏蔽回车
    /// </summary>
    public class NetSingleHandler
    {
        internal static float BlockEnterTimer = 0f;
        private const float BlockEnterDuration = 0.4f;

        public NetSingleHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.NetSingleHandler").PatchAll(typeof(NetSingleHandler));
            DebugLogger.Log(LogCategory.Handler, "NetSingleHandler", "initialized");
        }

        public void Update()
        {
            // The timer can end slightly below zero; only its sign is checked.
            if (BlockEnterTimer > 0f)
                BlockEnterTimer -= Time.deltaTime;
        }

        // === uNetSingle 单机/联机选择页 ===
        [HarmonyPatch(typeof(uNetSingle), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uNetSingle_OnOpenInit_Postfix()
        {
            BlockEnterTimer = BlockEnterDuration;
            Tolk.OutputHint(Loc.Get("net_single_hint"));
            DebugLogger.Log(LogCategory.Handler, "NetSingleHandler", "uNetSingle 打开提示");
        }

        // 播报选中项，并清除 EventSystem 的选中对象
        [HarmonyPatch(typeof(uNetSingle), "SetSelect")]
        [HarmonyPostfix]
        private static void uNetSingle_SetSelect_Postfix(uNetSingle __instance)
        {
            // The selection and the button list are read by reflection on every call. A negative
            // or out-of-range index, an inactive button or an empty label produces no speech.
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;
            var pMenuList = Traverse.Create(__instance).Field("pMenuList").GetValue<Button[]>();
            if (pMenuList == null || iSelect >= pMenuList.Length) return;
            if (!pMenuList[iSelect].gameObject.activeSelf) return;
            string name = MenuUtils.GetButtonLabel(pMenuList[iSelect].gameObject);
            if (string.IsNullOrEmpty(name)) return;
            DebugLogger.Log(LogCategory.Handler, "NetSingleHandler", $"选中 [{iSelect}]: {name}");
            Tolk.Output(name);
            // The EventSystem selection is cleared only after a label has been spoken.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        [HarmonyPatch(typeof(uNetSingle), "CheckTouchEvent")]
        [HarmonyPrefix]
        private static bool uNetSingle_CheckTouchEvent_Prefix(eJoyType state)
        {
            if (state == eJoyType.JOY_OK && BlockEnterTimer > 0f) {
                DebugLogger.Log(LogCategory.Handler, "NetSingleHandler", $"[DIAG] uNetSingle Enter blocked (timer={BlockEnterTimer:F3})");
                // Returning false skips the original handler, so this Enter press is dropped.
                // Other inputs, and Enter presses after the timer expires, run normally.
                return false;
            }
            return true;
        }
    }
}
