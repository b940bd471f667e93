/*
 * Speaks the magic popup through Tolk. Harmony postfixes on uMagic report the opening hint,
 * keyboard highlights and the chosen type. OnUpdate is called every frame from Main and polls
 * iShowStep to announce the magic obtained. The OnOpenInit prefix and postfix bracket setup so
 * that SetSelect stays silent, and the postfix speaks the initial choice itself. Button labels
 * come from the Text component under each showUnit entry.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    public class MagicHandler
    {
        private static int _lastSelect = -99;
        private static bool _inOpenInit = false;
        /// <summary>
        /// Holds the step seen on the previous frame. A value of -1 means the popup was closed or
        /// has just reopened, so a stale step can never match the change from 5 to 6.
        /// </summary>
        private static int _lastShowStep = -1;

        public MagicHandler()
        {
            new Harmony("Richman11Accessibility.MagicHandler").PatchAll(typeof(MagicHandler));
            DebugLogger.Log(LogCategory.Handler, "MagicHandler", "initialized");
        }

        // ---- 每帧轮询：检测 iShowStep 从 5 变为 6 → 播报获得的魔法 ----
        public static void OnUpdate()
        {
            if (!GameEntry.UI.IsOpen("uMagic"))
            {
                _lastShowStep = -1;
                return;
            }

            int step = uMagic.Instance.iShowStep;
            // This fires once for each change from step 5 to 6. The text id is offset from
            // iMagicFindType, so type 1 reads text 85 and type 3 reads text 87. An empty name is
            // not spoken.
            if (_lastShowStep == 5 && step == 6)
            {
                int t = uMagic.Instance.iMagicFindType;
                string magicName = DataManager.Instance.GetText(85 + t - 1);
                if (!string.IsNullOrEmpty(magicName))
                {
                    Tolk.Output(Loc.Get("magic_got", magicName));
                    DebugLogger.Log(LogCategory.Handler, "MagicHandler", $"获得魔法：{magicName}");
                }
            }
            _lastShowStep = step;
        }

        /// <summary>OnOpenInit 期间抑制 SetSelect 播报</summary>
        [HarmonyPatch(typeof(uMagic), "OnOpenInit")]
        [HarmonyPrefix]
        private static void uMagic_OnOpenInit_Prefix()
        {
            _inOpenInit = true;
            _lastSelect = -99;
            _lastShowStep = -1;
        }

        /// <summary>OnOpenInit 完成后，直接读取 iSelect 首选项</summary>
        [HarmonyPatch(typeof(uMagic), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uMagic_OnOpenInit_Postfix(uMagic __instance)
        {
            _inOpenInit = false;
            int select = __instance.iSelect;
            // The first choice is spoken here because SetSelect is muted while OnOpenInit runs; a
            // negative iSelect leaves only the hint.
            string label = select >= 0 ? GetBtnLabel(__instance, select) : "";
            string hint = Loc.Get("magic_hint");
            if (!string.IsNullOrEmpty(label)) hint += label;
            Tolk.Output(hint);
            DebugLogger.Log(LogCategory.Handler, "MagicHandler", $"uMagic 打开，首选：{label}");
        }

        /// <summary>播报键盘高亮的魔法按钮</summary>
        [HarmonyPatch(typeof(uMagic), "SetSelect")]
        [HarmonyPostfix]
        private static void uMagic_SetSelect_Postfix(uMagic __instance)
        {
            if (_inOpenInit) return;

            int selectType = __instance.iSelectType;
            // Highlights are spoken only while iSelectType is 0, and the _lastSelect check drops
            // repeats of the same button.
            if (selectType != 0) return; // 只在魔法按钮区域播报

            int select = __instance.iSelect;
            if (select < 0 || select == _lastSelect) return;
            _lastSelect = select;

            string label = GetBtnLabel(__instance, select);
            if (string.IsNullOrEmpty(label)) return;

            Tolk.Output(label);
            DebugLogger.Log(LogCategory.Handler, "MagicHandler", $"SetSelect [{select}]: {label}");
        }

        /// <summary>播报选择的魔法类型（OnClickTag）</summary>
        [HarmonyPatch(typeof(uMagic), "OnClickTag")]
        [HarmonyPostfix]
        private static void uMagic_OnClickTag_Postfix(uMagic __instance, int userdata)
        {
            // userdata is used directly as the showUnit index, so the label spoken is the one on
            // that tag button.
            string label = GetBtnLabel(__instance, userdata);
            if (string.IsNullOrEmpty(label)) return;

            Tolk.Output(Loc.Get("magic_type_selected", label));
            DebugLogger.Log(LogCategory.Handler, "MagicHandler", $"选择类型[{userdata}]: {label}");
        }

        private static string GetBtnLabel(uMagic instance, int index)
        {
            // Returns an empty string when showUnit is null, when the index is past its end, or
            // when the entry has no Text child; every caller treats an empty string as nothing to
            // say.
            if (instance.showUnit == null || index >= instance.showUnit.Length) return "";
            var text = instance.showUnit[index].GetComponentInChildren<Text>();
            return text != null ? text.text : "";
        }
    }
}
