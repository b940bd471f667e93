/*
 * Speaks tutorial guide steps as uGuide advances. After SetStep it reads the current step through
 * Traverse and branches on data[2]. A value of 0 reads the text of the texInfo Text component.
 * Values 1 and 2 speak fixed enter prompts. A value of 3 speaks a card prompt with the name and
 * description of the card in eft[0]. Any other value, and step 0, say nothing.
 */
using System;
using HarmonyLib;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    internal class GuideHandler
    {
        public GuideHandler()
        {
            var harmony = new Harmony("Richman11Accessibility.GuideHandler");
            harmony.PatchAll(typeof(GuideHandler));
            DebugLogger.Log(LogCategory.Handler, "GuideHandler", "initialized");
        }

        [HarmonyPatch(typeof(uGuide), "SetStep")]
        [HarmonyPostfix]
        static void uGuide_SetStep_Postfix(uGuide __instance, int step)
        {
            if (step == 0) return;

            var pNowStep = Traverse.Create(__instance).Field("pNowStep").GetValue<BaseGuideStep>();
            if (pNowStep == null) return;

            // data[2] selects how the step is spoken.
            int infoType = pNowStep.data[2];

            if (infoType == 0)
            {
                // 文字说明步骤 — 读 texInfo 的 Text 组件
                var texInfo = Traverse.Create(__instance).Field("texInfo").GetValue<UnityEngine.Transform>();
                // Yields an empty string when the transform or its Text component is missing, and
                // the step is then skipped.
                string text = texInfo?.GetComponent<Text>()?.text ?? "";
                if (!string.IsNullOrEmpty(text))
                {
                    DebugLogger.Log(LogCategory.Handler, "GuideHandler", $"步骤{step} 说明: {text}");
                    Tolk.Output(text, true);
                }
            }
            else if (infoType == 1)
            {
                Tolk.Output(Loc.Get("guide_enter_next"), true);
            }
            else if (infoType == 2)
            {
                Tolk.Output(Loc.Get("guide_enter_confirm"), true);
            }
            else if (infoType == 3)
            {
                // The name uses the absolute id, while the description gets the raw id and the
                // battle model type, matching card selection in the game screen.
                int cardId = pNowStep.eft[0];
                string name = DataManager.Instance.Card_GetName(Math.Abs(cardId));
                int modelType = BattleMgr.Instance.GetBattleModelType();
                string desc = DataManager.Instance.Card_GetCardDesc(cardId, modelType);
                string msg = Loc.Get("guide_enter_card") + name + "。" + desc;
                DebugLogger.Log(LogCategory.Handler, "GuideHandler", $"步骤{step} 使用卡片: {name}");
                Tolk.Output(msg, true);
            }
        }
    }
}
