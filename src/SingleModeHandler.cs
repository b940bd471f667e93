/*
 * Speaks the single-player menu uSingle and the lord-selection page uBossCreateRole through
 * Harmony patches. Each page has its own Enter-block timer. Opening the page sets it to 0.4 s, and
 * so does an OnClickMenu with type 0 or 1 on uSingle. The CheckTouchEvent prefixes drop Enter
 * while the timer is positive, and Update counts both timers down. Selection changes on uSingle
 * read button labels, trimmed to the text after a colon unless iState is 1. SetTextInfo reads a
 * page introduction, and uBossCreateRole reads the lord's name and difficulty each time its info
 * is set.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    // uSingle (单人模式页面) 无障碍处理器
    // CheckTouchEvent 中 Enter(state==20) 触发 OnClickMenu，打开页面时拦截
    public class SingleModeHandler
    {
        /// <summary>
        /// Separate timers let the two pages block Enter independently. Each is set only by its
        /// page's patches and decremented only by Update.
        /// </summary>
        internal static float BlockSingleEnterTimer;
        private const float BlockSingleEnterDuration = 0.4f;

        internal static float BlockBossEnterTimer;
        private const float BlockBossEnterDuration = 0.4f;

        public SingleModeHandler()
        {
            new Harmony("Richman11Accessibility.SingleModeHandler").PatchAll(typeof(SingleModeHandler));
            DebugLogger.Log(LogCategory.Handler, "SingleModeHandler", "initialized");
        }

        public void Update()
        {
            // Both timers count down in the same call. A timer already at or below zero is left
            // alone.
            if (BlockSingleEnterTimer > 0f)
                BlockSingleEnterTimer -= Time.deltaTime;
            if (BlockBossEnterTimer > 0f)
                BlockBossEnterTimer -= Time.deltaTime;
        }

        [HarmonyPatch(typeof(uSingle), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uSingle_OnOpenInit_Postfix()
        {
            BlockSingleEnterTimer = BlockSingleEnterDuration;
            DebugLogger.Log(LogCategory.Handler, "SingleModeHandler",
                $"[DIAG] uSingle opened, blocking Enter for {BlockSingleEnterDuration}s");
            Tolk.OutputHint(Loc.Get("single_hint"));
        }

        [HarmonyPatch(typeof(uSingle), "CheckTouchEvent")]
        [HarmonyPrefix]
        private static bool uSingle_CheckTouchEvent_Prefix(eJoyType state)
        {
            // Returning false skips the original CheckTouchEvent, so Enter does nothing until the
            // timer runs out, while other states pass through.
            if (state == eJoyType.Enter && BlockSingleEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "SingleModeHandler",
                    $"[DIAG] uSingle Enter blocked (timer={BlockSingleEnterTimer:F3})");
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(uSingle), "OnClickMenu")]
        [HarmonyPrefix]
        private static void uSingle_OnClickMenu_Prefix(int type)
        {
            // Types 0 and 1 are treated as a layer switch and re-arm the block, so an Enter within
            // 0.4 s after the switch is dropped on the new layer. Other types leave the timer
            // unchanged.
            if (type == 0 || type == 1)
            {
                BlockSingleEnterTimer = BlockSingleEnterDuration;
                DebugLogger.Log(LogCategory.Handler, "SingleModeHandler",
                    $"[DIAG] uSingle layer switch (type={type}), blocking Enter for {BlockSingleEnterDuration}s");
            }
        }

        // 键盘/手柄导航选中按钮时，朗读按钮标签
        [HarmonyPatch(typeof(uSingle), "SetSelect")]
        [HarmonyPostfix]
        private static void uSingle_SetSelect_Postfix(uSingle __instance)
        {
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;

            int iState = Traverse.Create(__instance).Field("iState").GetValue<int>();
            Button[] pMenuList = Traverse.Create(__instance).Field("pMenuList").GetValue<Button[]>();
            if (pMenuList == null || iSelect >= pMenuList.Length) return;
            if (!pMenuList[iSelect].gameObject.activeSelf) return;

            string label = MenuUtils.GetButtonLabel(pMenuList[iSelect].gameObject);
            if (string.IsNullOrEmpty(label)) return;

            // iState != 1 时去掉冒号前的前缀，只读冒号后的内容
            // iState == 1 时保留完整标签
            if (iState != 1)
            {
                // The full-width colon is searched first, then the ASCII one. For example,
                // "Mode：Normal" becomes "Normal". A colon in the last position leaves the label
                // whole, so an empty string is never spoken.
                int colon = label.IndexOf('：');
                if (colon < 0) colon = label.IndexOf(':');
                if (colon >= 0 && colon < label.Length - 1)
                    label = label.Substring(colon + 1);
            }

            DebugLogger.Log(LogCategory.Handler, "SingleModeHandler",
                $"单人模式键盘选中 [{iSelect}] iState={iState}: {label}");
            Tolk.Output(label);
        }

        // 领主选择：朗读领主名和难度
        [HarmonyPatch(typeof(uBossCreateRole), "SetInfoData")]
        [HarmonyPostfix]
        private static void uBossCreateRole_SetInfoData_Postfix(uBossCreateRole __instance)
        {
            // RoomInfo and GetBossID are used without null checks, so a room must exist whenever
            // SetInfoData runs.
            cRoomInfo roominfo = PlayerManager.Instance.RoomInfo;
            string bossName = DataManager.Instance.Staff_GetName(roominfo.GetBossID());
            int iSelectLevel = Traverse.Create(__instance).Field("iSelectLevel").GetValue<int>();
            // iSelectLevel 0 reads text 207, 1 reads text 208, and any other value reads text 209.
            // For example, level 2 or -1 both read text 209.
            int textId = iSelectLevel == 1 ? 208 : (iSelectLevel == 0 ? 207 : 209);
            string difficulty = DataManager.Instance.GetText(textId);
            string info = bossName + "，难度：" + difficulty;
            DebugLogger.Log(LogCategory.Handler, "SingleModeHandler", "领主选择: " + info);
            Tolk.Output(info);
        }

        [HarmonyPatch(typeof(uBossCreateRole), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uBossCreateRole_OnOpenInit_Postfix()
        {
            BlockBossEnterTimer = BlockBossEnterDuration;
            DebugLogger.Log(LogCategory.Handler, "SingleModeHandler",
                $"[DIAG] uBossCreateRole opened, blocking Enter for {BlockBossEnterDuration}s");
            Tolk.OutputHint(Loc.Get("boss_create_hint"));
        }

        [HarmonyPatch(typeof(uBossCreateRole), "CheckTouchEvent")]
        [HarmonyPrefix]
        private static bool uBossCreateRole_CheckTouchEvent_Prefix(eJoyType state)
        {
            if (state == eJoyType.Enter && BlockBossEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "SingleModeHandler",
                    $"[DIAG] uBossCreateRole Enter blocked (timer={BlockBossEnterTimer:F3})");
                return false;
            }
            return true;
        }

        // iState != 1 时朗读页面介绍和操作提示
        [HarmonyPatch(typeof(uSingle), "SetTextInfo")]
        [HarmonyPostfix]
        private static void uSingle_SetTextInfo_Postfix(uSingle __instance)
        {
            int iState = Traverse.Create(__instance).Field("iState").GetValue<int>();
            // iState 1 gets no introduction. State 0 reads text 288 and every other state reads
            // text 289, each followed by the fixed key instructions.
            if (iState == 1) return;

            string intro = (iState == 0 ? DataManager.Instance.GetText(288) : DataManager.Instance.GetText(289))
                + "。上下方向键：选择普通或领主模式。Enter：确认。Escape：返回。";
            DebugLogger.Log(LogCategory.Handler, "SingleModeHandler", "uSingle 第二层: " + intro);
            Tolk.Output(intro);
        }
    }
}
