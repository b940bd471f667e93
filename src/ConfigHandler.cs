/*
 * Speaks the options of the uConfig settings panel as the player moves through them. Harmony
 * postfixes on opening, selection, base-text refresh and the three volume-change methods each
 * build one line of text and pass it to Tolk.Output. Selection and refresh read the private
 * iSelect and unitlist fields through Traverse and turn the selected row into "name：value" with
 * GetOptionLabel, while volume changes build the same form straight from the slider. All
 * announcers share _lastAnnounced, so identical text is spoken once, and opening the panel clears
 * it so the first option is heard again.
 */
using HarmonyLib;
using Tolk = Richman11Accessibility.Tolk;

namespace Richman11Accessibility
{
    public class ConfigHandler
    {
        /// <summary>
        /// Last text spoken by any announcer in this class, compared before speaking to drop
        /// repeats; null at start and after each panel open.
        /// </summary>
        private static string _lastAnnounced = null;

        public ConfigHandler()
        {
            // Patches are applied only when an instance is constructed; until then the static
            // methods below are never called by the game.
            new Harmony("Richman11Accessibility.ConfigHandler").PatchAll(typeof(ConfigHandler));
            DebugLogger.Log(LogCategory.Handler, "ConfigHandler", "initialized");
        }

        // ==================================================================
        // 打开面板时先清除缓存并给出操作提示
        // ==================================================================
        [HarmonyPatch(typeof(uConfig), nameof(uConfig.OnOpenInit))]
        [HarmonyPostfix]
        private static void uConfig_OnOpenInit_Postfix()
        {
            // Clearing the cache lets the first option after reopening be spoken even if it
            // matches the last text from the previous visit.
            _lastAnnounced = null;
            Tolk.OutputHint(Loc.Get("config_hint"), interrupt: true);
            DebugLogger.Log(LogCategory.Handler, "ConfigHandler", "uConfig 打开提示");
        }

        // ==================================================================
        // 使用 iSelect 索引显示当前选项：
        //   0-2: 音量滑块 -> "音乐：75%" / "音效：80%" / "语音：90%"
        //   7:   自动药剂开关 -> "自动药剂：开" / "自动药剂：关"
        //   8:   自动识破开关 -> "自动识破：开" / "自动识破：关"
        //   3-6: 文字选项 -> "项名：选中的选项文本"
        // 仅在播报文本实际改变时播报，避免重复
        // ==================================================================
        [HarmonyPatch(typeof(uConfig), nameof(uConfig.SetSelect))]
        [HarmonyPostfix]
        private static void uConfig_SetSelect_Postfix(uConfig __instance)
        {
            // iSelect is private, so it is read by reflection; a negative value is treated as no
            // selected row and nothing is spoken.
            int idx = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (idx < 0) return;

            string display = GetOptionLabel(__instance, idx);
            // Null or empty comes back when unitlist is missing, the index is past its end, or the
            // row has no usable text.
            if (string.IsNullOrEmpty(display)) return;

            // 文本没变就不重复播报
            if (display == _lastAnnounced) return;
            // For example, selecting "Music：75%" twice in a row speaks only once.
            _lastAnnounced = display;

            DebugLogger.Log(LogCategory.Handler, "ConfigHandler",
                $"SetSelect [{idx}]: {display}");
            Tolk.Output(display, interrupt: true);
        }

        // ==================================================================
        // SetBaseText — 补充播报
        // ==================================================================
        [HarmonyPatch(typeof(uConfig), nameof(uConfig.SetBaseText))]
        [HarmonyPostfix]
        private static void uConfig_SetBaseText_Postfix(uConfig __instance)
        {
            // Same path as the SetSelect postfix; since both share _lastAnnounced, a SetBaseText
            // call on an unchanged row right after SetSelect stays silent and only changed text is
            // spoken.
            int idx = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (idx < 0) return;

            string display = GetOptionLabel(__instance, idx);
            if (string.IsNullOrEmpty(display)) return;

            if (display == _lastAnnounced) return;
            _lastAnnounced = display;

            DebugLogger.Log(LogCategory.Handler, "ConfigHandler",
                $"SetBaseText [{idx}]: {display}");
            Tolk.Output(display, interrupt: true);
        }

        // ==================================================================
        // 音量变更通知 — 按项显示滑块当前数值
        // ==================================================================
        [HarmonyPatch(typeof(uConfig), nameof(uConfig.ChangeMusic))]
        [HarmonyPostfix]
        private static void uConfig_ChangeMusic_Postfix(uConfig __instance)
        {
            // Index 0 is the music row, matching the slider range 0-2 in GetOptionLabel.
            AnnounceVolume(__instance, 0);
        }

        [HarmonyPatch(typeof(uConfig), nameof(uConfig.ChangeSound))]
        [HarmonyPostfix]
        private static void uConfig_ChangeSound_Postfix(uConfig __instance)
        {
            AnnounceVolume(__instance, 1);
        }

        [HarmonyPatch(typeof(uConfig), nameof(uConfig.ChangeVoice))]
        [HarmonyPostfix]
        private static void uConfig_ChangeVoice_Postfix(uConfig __instance)
        {
            AnnounceVolume(__instance, 2);
        }

        /// <summary>
        /// Builds "label：percent%" from row idx of unitlist and slider idx, doing nothing while the
        /// panel is not open or when either array is missing or too short.
        /// </summary>
        private static void AnnounceVolume(uConfig instance, int idx)
        {
            if (!instance.IsOpen) return;

            var unitlist = Traverse.Create(instance).Field("unitlist")
                .GetValue<UnityEngine.Transform[]>();
            var sliders = Traverse.Create(instance).Field("VolumeSlider")
                .GetValue<UnityEngine.UI.Slider[]>();
            if (unitlist == null || sliders == null || idx >= unitlist.Length || idx >= sliders.Length)
                return;

            // A missing row or Text child gives an empty label, leaving only "：75%".
            string label = unitlist[idx]?.Find("Text")?.GetComponent<UnityEngine.UI.Text>()?.text ?? "";
            // The cast truncates: with a value of 0.756 this yields 75, not 76.
            int percent = (int)(sliders[idx].value * 100);
            string display = $"{label}：{percent}%";

            if (display == _lastAnnounced) return;
            _lastAnnounced = display;

            DebugLogger.Log(LogCategory.Handler, "ConfigHandler",
                $"Volume [{idx}]: {display}");
            Tolk.Output(display, interrupt: true);
        }

        /// <summary>
        /// 根据 iSelect 索引获取当前选项的显示文本。
        /// </summary>
        private static string GetOptionLabel(uConfig instance, int iSelect)
        {
            var unitlist = Traverse.Create(instance).Field("unitlist")
                .GetValue<UnityEngine.Transform[]>();
            // Returns null for a missing list or out-of-range index, which both callers treat as
            // nothing to say.
            if (unitlist == null || iSelect >= unitlist.Length) return null;

            UnityEngine.Transform unit = unitlist[iSelect];
            if (unit == null) return null;

            // 获取项名称 (如 "音乐", "自动药剂", "手动")
            string itemName = unit.Find("Text")?.GetComponent<UnityEngine.UI.Text>()?.text ?? "";

            // ---- 索引 0-2: 音量滑块 -> "音乐：75%" ----
            if (iSelect < 3)
            {
                // Rows 0-2 are volume sliders; without a matching slider only the bare name is
                // returned.
                var sliders = Traverse.Create(instance).Field("VolumeSlider")
                    .GetValue<UnityEngine.UI.Slider[]>();
                if (sliders != null && iSelect < sliders.Length)
                {
                    int percent = (int)(sliders[iSelect].value * 100);
                    return $"{itemName}：{percent}%";
                }
                return itemName;
            }

            // ---- 索引 7-8: Toggle 开关 -> "自动药剂：开" / "自动识破：关" ----
            if (iSelect == 7 || iSelect == 8)
            {
                string toggleName = iSelect == 7 ? "tog_open" : "tog_open";
                var toggle = unit.Find(toggleName)?.GetComponent<UnityEngine.UI.Toggle>();
                // When the toggle is found and on, the text under tog_open is used; otherwise,
                // including when no toggle is found, the text under tog_close.
                if (toggle != null && toggle.isOn)
                {
                    string onText = unit.Find("tog_open/Text")?.GetComponent<UnityEngine.UI.Text>()?.text ?? "";
                    return $"{itemName}：{onText}";
                }
                else
                {
                    string offText = unit.Find("tog_close/Text")?.GetComponent<UnityEngine.UI.Text>()?.text ?? "";
                    return $"{itemName}：{offText}";
                }
            }

            // ---- 索引 3-6: 文字选项 -> "项名：选中的选项文本" ----
            var options = unit.Find("Options");
            // The first active child of Options with non-empty text is taken as the chosen value.
            if (options != null)
            {
                for (int i = 0; i < options.childCount; i++)
                {
                    var child = options.GetChild(i);
                    if (child.gameObject.activeSelf)
                    {
                        string optionText = child.GetComponent<UnityEngine.UI.Text>()?.text;
                        if (!string.IsNullOrEmpty(optionText))
                            return $"{itemName}：{optionText}";
                    }
                }
            }

            // Rows without Options, or with no active non-empty child, are spoken by name alone.
            return itemName;
        }
    }
}
