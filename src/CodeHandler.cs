/*
 * Voices a code-entry screen. Opening speaks a hint chosen by iUseType, each selection change
 * speaks the button's label, every input change speaks the current text, and confirming repeats
 * the final text. A prefix on CheckTouchEvent filters Enter: it is ignored on a frame where the
 * popup handler has already taken it, while a popup is open, and for any second Enter in the same
 * frame. _lastEnterFrame and _lastAnnouncedInput are the shared state; the second is cleared on
 * open, so the first OnInput after opening always speaks. OnClickBtn also gets a diagnostic log of
 * its two calling frames.
 */
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    public class CodeHandler
    {
        public CodeHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.CodeHandler")
                .PatchAll(typeof(CodeHandler));
            DebugLogger.Log(LogCategory.Handler, "CodeHandler", "initialized");
        }

        /// <summary>
        /// -1 never equals a real frame count, so the first Enter is always let through.
        /// </summary>
        private static int _lastEnterFrame = -1;
        private static string _lastAnnouncedInput = null;

        // -----------------------------------------------------------------------
        // 打开时播报入口提示
        // -----------------------------------------------------------------------

        [HarmonyPatch(typeof(uCode), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uCode_OnOpenInit_Postfix(uCode __instance)
        {
            _lastAnnouncedInput = null;
            int uiUseType = Traverse.Create(__instance).Field("iUseType").GetValue<int>();
            string hint;
            // iUseType 1 and 2 pick their own hints; every other value falls back to
            // code_search_hint.
            if (uiUseType == 1)
                hint = Loc.Get("code_join_hint");
            else if (uiUseType == 2)
                hint = Loc.Get("code_set_hint");
            else
                hint = Loc.Get("code_search_hint");
            Tolk.OutputHint(hint);
            DebugLogger.Log(LogCategory.Handler, "CodeHandler", $"uCode 打开提示 type={uiUseType}");
        }

        // -----------------------------------------------------------------------
        // 方向键选中具体按鈕时播报按鈕名称
        // -----------------------------------------------------------------------

        [HarmonyPatch(typeof(uCode), "SetSelect")]
        [HarmonyPostfix]
        private static void uCode_SetSelect_Postfix(uCode __instance)
        {
            int idx = Traverse.Create(__instance).Field("iSelectNum").GetValue<int>();
            // A negative index means no button is selected, so nothing is spoken.
            if (idx < 0) return;
            var btns = Traverse.Create(__instance).Field("pSelectBtn").GetValue<Button[]>();
            if (btns == null || idx >= btns.Length) return;
            // Digits are spoken directly; other buttons go through text or localized fallbacks.
            string label = GetButtonLabel(idx, btns[idx]);
            DebugLogger.Log(LogCategory.Handler, "CodeHandler", $"按钮 [{idx}]: {label}");
            Tolk.Output(label);
        }

        // -----------------------------------------------------------------------
        // Enter 事件：弹窗打开或同帧重复时拦截
        // -----------------------------------------------------------------------

        [HarmonyPatch(typeof(uCode), "CheckTouchEvent")]
        [HarmonyPrefix]
        private static bool uCode_CheckTouchEvent_Prefix(eJoyType state)
        {
            // Only ENTER is filtered; every other input reaches the original method.
            if (state == eJoyType.ENTER)
            {
                // 弹窗已在本帧处理此 Enter，跳过房间逻辑
                if (PopupHandler.LastEnterHandledFrame == Time.frameCount)
                    return false;

                // uPopup / uPopupGame 已打开，只允许弹窗处理 Enter
                if (GameEntry.UI.IsOpen("uPopup") || GameEntry.UI.IsOpen("uPopupGame"))
                    return false;

                // 同一帧内只处理一次 Enter
                int frame = Time.frameCount;
                // Example: two Enter calls in frame 500 — the first records 500 and proceeds, the
                // second returns false.
                if (_lastEnterFrame == frame)
                    return false;
                // The frame is recorded only after the popup checks pass, so an Enter blocked by a
                // popup does not use up this frame's slot.
                _lastEnterFrame = frame;
            }
            return true;
        }

        // -----------------------------------------------------------------------
        // 输入变化时播报：OnInput 单一 patch 点
        //
        // 使用文本对比，相同内容不重复朗读。
        // -----------------------------------------------------------------------

        [HarmonyPatch(typeof(uCode), "OnInput")]
        [HarmonyPostfix]
        private static void uCode_OnInput_Postfix(uCode __instance)
        {
            // A null input field is treated as empty text.
            string text = __instance.Inputtext?.text ?? "";

            // 读到相同文本 → 静默
            if (text == _lastAnnouncedInput)
                return;

            // The text is stored before speaking; empty text is spoken as code_input_empty rather
            // than as silence.
            _lastAnnouncedInput = text;

            string display = string.IsNullOrEmpty(text) ? Loc.Get("code_input_empty") : text;
            Tolk.Output(Loc.Get("code_input", display));
        }

        // -----------------------------------------------------------------------
        // 诊断日志与确认播报
        // -----------------------------------------------------------------------

        [HarmonyPatch(typeof(uCode), "OnClickBtn")]
        [HarmonyPrefix]
        private static void uCode_OnClickBtn_Prefix(int data)
        {
            // 保留诊断日志，便于对比回归
            var st = new System.Diagnostics.StackTrace(true);
            // Frames 1 and 2 are the two stack frames above this prefix; a missing frame or method
            // is logged as "unknown".
            string caller1 = st.GetFrame(1)?.GetMethod()?.Name ?? "unknown";
            string caller2 = st.GetFrame(2)?.GetMethod()?.Name ?? "unknown";
            MelonLogger.Msg($"[CodeHandler] OnClickBtn({data}) caller={caller1} <- {caller2}");
        }

        [HarmonyPatch(typeof(uCode), "OnClickConfirm")]
        [HarmonyPostfix]
        private static void uCode_OnClickConfirm_Postfix(uCode __instance)
        {
            // Confirming with empty input speaks nothing.
            string current = __instance.Inputtext?.text ?? "";
            // 兜底播报，让玩家确认最终输入内容
            if (!string.IsNullOrEmpty(current))
                Tolk.Output(Loc.Get("code_confirm", current));
        }

        // -----------------------------------------------------------------------
        // 辅助：数字键直接返回序号；其余优先取按鈕子节点文本，否则用本地化名称
        // -----------------------------------------------------------------------

        private static string GetButtonLabel(int idx, Button btn)
        {
            // Indices 0–9 are spoken as the digit itself without reading any button text.
            if (idx <= 9)
                return idx.ToString();
            var txt = btn?.GetComponentInChildren<Text>();
            if (txt != null && !string.IsNullOrEmpty(txt.text))
                return txt.text;
            // This fallback is used only when there is no non-empty Text child. Indices 10 and 13
            // share the delete label, and unknown indices are read as numbers.
            switch (idx)
            {
                case 10: return Loc.Get("code_btn_delete");
                case 11: return Loc.Get("code_btn_all");
                case 12: return Loc.Get("code_btn_confirm");
                case 13: return Loc.Get("code_btn_delete");
                default: return idx.ToString();
            }
        }
    }
}
