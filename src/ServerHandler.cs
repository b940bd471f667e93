/*
 * Adds screen-reader speech to the online-mode page uServer through Harmony patches that the
 * constructor applies to this class. Opening the page speaks a hint and sets a short timer. While
 * that timer is positive, the Enter prefix cancels uServer's touch-event handling, and Update
 * counts the timer down by frame time. Keyboard or gamepad selection changes are spoken as the
 * selected button's label.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    // uServer (服务器/在线模式页面) 无障碍处理器
    public class ServerHandler
    {
        /// <summary>
        /// Seconds left during which Enter on uServer is dropped. It can end slightly below zero,
        /// because Update subtracts only while it is positive.
        /// </summary>
        internal static float BlockServerEnterTimer;
        private const float BlockServerEnterDuration = 0.4f;

        public ServerHandler()
        {
            new Harmony("Richman11Accessibility.ServerHandler").PatchAll(typeof(ServerHandler));
            DebugLogger.Log(LogCategory.Handler, "ServerHandler", "initialized");
        }

        public void Update()
        {
            // Frame time is subtracted only while the timer is positive, so it stops drifting once
            // it expires. For example, at 60 calls per second the 0.4 s block lasts about 24
            // calls.
            if (BlockServerEnterTimer > 0f)
                BlockServerEnterTimer -= Time.deltaTime;
        }

        [HarmonyPatch(typeof(uServer), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uServer_OnOpenInit_Postfix()
        {
            BlockServerEnterTimer = BlockServerEnterDuration;
            DebugLogger.Log(LogCategory.Handler, "ServerHandler", "uServer 打开提示");
            Tolk.OutputHint(Loc.Get("server_hint"));
        }

        // 键盘/手柄导航选中按钮时，朗读按钮标签
        [HarmonyPatch(typeof(uServer), "SetSelect")]
        [HarmonyPostfix]
        private static void uServer_SetSelect_Postfix(uServer __instance)
        {
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;

            Button[] pMenuList = Traverse.Create(__instance).Field("pMenuList").GetValue<Button[]>();
            if (pMenuList == null || iSelect >= pMenuList.Length) return;
            // A hidden button at the selected index is skipped, so no label from an inactive entry
            // is spoken.
            if (!pMenuList[iSelect].gameObject.activeSelf) return;

            string label = MenuUtils.GetButtonLabel(pMenuList[iSelect].gameObject);
            if (string.IsNullOrEmpty(label)) return;

            DebugLogger.Log(LogCategory.Handler, "ServerHandler", $"在线模式键盘选中 [{iSelect}]: {label}");
            Tolk.Output(label);

            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        // CheckTouchEvent 中 Enter(state==20) 触发 OnClickMenu，打开页面时拦截
        [HarmonyPatch(typeof(uServer), "CheckTouchEvent")]
        [HarmonyPrefix]
        private static bool uServer_CheckTouchEvent_Prefix(eJoyType state)
        {
            // Returning false makes Harmony skip the original CheckTouchEvent, so Enter never
            // reaches OnClickMenu within 0.4 s of opening. All other input states run normally.
            if (state == eJoyType.Enter && BlockServerEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "ServerHandler",
                    $"[DIAG] uServer Enter blocked (timer={BlockServerEnterTimer:F3})");
                return false;
            }
            return true;
        }
    }
}
