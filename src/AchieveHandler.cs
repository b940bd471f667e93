/*
 * Adds screen-reader speech to the uAchieve achievement list. When the list opens, a hint with the
 * number of shown items is spoken and the first item is read. Right-stick up and down, plus the
 * two scroll inputs mapped onto them, move one static index, scroll the view to it and read that
 * item. The index is shared by all instances and is reset each time the list opens, so navigation
 * depends on OnOpenInit having run first.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    public class AchieveHandler
    {
        // 当前焦点物体索引（0-based）
        private static int _currentIndex = 0;

        public AchieveHandler()
        {
            var harmony = new HarmonyLib.Harmony("Richman11Accessibility.AchieveHandler");
            harmony.PatchAll(typeof(AchieveHandler));
            DebugLogger.Log(LogCategory.Handler, "AchieveHandler", "initialized");
        }

        [HarmonyLib.HarmonyPatch(typeof(uAchieve), "OnOpenInit")]
        [HarmonyLib.HarmonyPostfix]
        private static void uAchieve_OnOpenInit_Postfix(uAchieve __instance)
        {
            // Reset so that a reopened list starts again at the first item rather than where the
            // last visit ended.
            _currentIndex = 0;
            var traverse = Traverse.Create(__instance);
            int iShowNum = traverse.Field<int>("iShowNum").Value;
            Tolk.OutputHint(Loc.Get("achieve_hint", iShowNum), true);

            if (iShowNum > 0)
            {
                AnnounceItem(__instance, 0);
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(uAchieve), "CheckTouchEvent")]
        [HarmonyLib.HarmonyPrefix]
        private static bool uAchieve_CheckTouchEvent_Prefix(
            uAchieve __instance,
            eJoyType state)
        {
            // The Up/Down keys the hint names browse like the right stick's down/up.
            if (state == eJoyType.Joy_ScrollTop) state = eJoyType.RIGHT_THUMB_DOWN;
            else if (state == eJoyType.Joy_ScrollBottom) state = eJoyType.RIGHT_THUMB_UP;
            // Returning true lets the original CheckTouchEvent handle every other input unchanged.
            if (state != eJoyType.RIGHT_THUMB_DOWN && state != eJoyType.RIGHT_THUMB_UP)
                return true;

            var traverse = Traverse.Create(__instance);
            int iShowNum = traverse.Field<int>("iShowNum").Value;
            // With an empty list there is nothing to browse, so the game keeps its own behaviour.
            if (iShowNum == 0) return true;

            // The index is clamped to 0..iShowNum-1. Down (or Joy_ScrollTop) moves toward item 0
            // and stops there. Up (or Joy_ScrollBottom) moves toward the last item.
            if (state == eJoyType.RIGHT_THUMB_DOWN)
            {
                // 右摇杆向下 = 向前
                if (_currentIndex > 0)
                    _currentIndex--;
            }
            else if (state == eJoyType.RIGHT_THUMB_UP)
            {
                // 右摇杆向上 = 向后
                if (_currentIndex < iShowNum - 1)
                    _currentIndex++;
            }

            ScrollToIndex(__instance, _currentIndex, iShowNum);
            AnnounceItem(__instance, _currentIndex);
            // These two inputs are fully handled here, so the original CheckTouchEvent does not
            // run for them.
            return false; // 阻止原版逻辑
        }

        private static void AnnounceItem(uAchieve instance, int index)
        {
            var traverse = Traverse.Create(instance);
            var achieveUnit = traverse.Field<Transform[]>("achieveUnit").Value;

            if (achieveUnit == null || index >= achieveUnit.Length) return;

            var unit = achieveUnit[index];
            var title = unit.Find("Title").GetComponent<Text>().text;
            var lvText = unit.Find("Icon/blueDi/Text").GetComponent<Text>().text;
            // An item counts as complete when its "kuang/On" child is active. Complete items speak
            // the "complete" text instead of the level text, and index+1 gives a 1-based position.
            bool isComplete = unit.Find("kuang/On").gameObject.activeSelf;

            if (isComplete)
            {
                var completeText = unit.Find("complete").GetComponent<Text>().text;
                Tolk.Output(Loc.Get("achieve_item_done", index + 1, title, completeText), true);
            }
            else
            {
                Tolk.Output(Loc.Get("achieve_item", index + 1, title, lvText), true);
            }

            DebugLogger.Log(LogCategory.Handler, "AchieveHandler",
                $"[{index}] {title} completed={isComplete}");
        }

        private static void ScrollToIndex(uAchieve instance, int index, int iShowNum)
        {
            // With zero or one item the divisor iShowNum-1 would be zero or negative, and there is
            // nothing to scroll.
            if (iShowNum <= 1) return;

            var traverse = Traverse.Create(instance);
            var pScrollRect = traverse.Field<ScrollRect>("pScrollRect").Value;
            if (pScrollRect == null) return;

            // ScrollRect: verticalNormalizedPosition 1.0=顶部, 0.0=底部
            // _currentIndex 0 = 第一个 = 顶部 = 1.0
            // _currentIndex = iShowNum-1 = 最后一个 = 底部 = 0.0
            float targetPos = 1f - ((float)index / (iShowNum - 1));
            // Example: with iShowNum 5 and index 1, targetPos = 1 - 1/4 = 0.75, a quarter of the
            // way down from the top.
            pScrollRect.verticalNormalizedPosition = Mathf.Clamp01(targetPos);
        }
    }
}
