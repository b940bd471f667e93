/*
 * Speaks the news box text, the spin wheel's type and result, and the monthly money ranking. Three
 * Harmony postfixes announce each window as it opens. The wheel result comes from OnUpdate, which
 * must be called regularly: it watches uWheel's iShowStep and speaks the talk text once when the
 * step first reaches 3.
 */
using System.Text;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    /// <summary>
    /// 新闻播报处理器
    /// 拦截 uNews 打开动画、幸运轮盘结果、月卡排名，统一用 Tolk 播报。
    /// </summary>
    public class NewsHandler
    {
        public NewsHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.NewsHandler").PatchAll(typeof(NewsHandler));
            DebugLogger.Log(LogCategory.Handler, "NewsHandler", "initialized");
        }

        private static int _wheelLastStep = -1;

        public static void OnUpdate()
        {
            if (!GameEntry.UI.IsOpen(nameof(uWheel)))
            {
                // While the wheel is closed, the step memory is reset to -1 so the next opening
                // can speak its result again.
                _wheelLastStep = -1;
                return;
            }

            int curStep = uWheel.Instance.iShowStep;
            // Speech happens only on the crossing from below 3 to 3 or more. For example, steps 2
            // then 3 speak once, and later frames at 3 or above stay silent.
            if (_wheelLastStep < 3 && curStep >= 3)
            {
                // TalkText is read by reflection. A missing field value, component or text yields
                // an empty string, and nothing is spoken.
                string txt = Traverse.Create(uWheel.Instance).Field("TalkText").GetValue<Transform>()?.GetComponent<Text>()?.text ?? "";
                if (!string.IsNullOrEmpty(txt))
                {
                    Tolk.Output(txt);
                    DebugLogger.Log(LogCategory.Handler, "NewsHandler", $"uWheel 结果：{txt}");
                }
            }
            _wheelLastStep = curStep;
        }

        // === uNews 新闻框：OnOpenInit 后读 "New/Text" 显示新闻标题 ===
        [HarmonyPatch(typeof(uNews), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uNews_OnOpenInit_Postfix(uNews __instance)
        {
            // AssetTransf is read as a property. The news text sits at the child path New/Text
            // under it.
            var af = Traverse.Create(__instance).Property("AssetTransf").GetValue<Transform>();
            if (af == null) return;
            string txt = af.Find("New/Text")?.GetComponent<Text>()?.text ?? "";
            if (string.IsNullOrEmpty(txt)) return;
            Tolk.Output(txt);
            DebugLogger.Log(LogCategory.Handler, "NewsHandler", $"uNews: {txt}");
        }

        // === uWheel 幸运/月卡/宝箱轮盘：OnOpenInit 读说明 + 倒计时完成后读 talk 结果 ===
        [HarmonyPatch(typeof(uWheel), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uWheel_OnOpenInit_Postfix(uWheel __instance)
        {
            int bt = __instance.buildtype;
            string type;
            switch (bt)
            {
                case (int)eWheelType.LUCK: type = Loc.Get("wheel_lucky"); break;
                case (int)eWheelType.MONTH: type = Loc.Get("wheel_month"); break;
                case (int)eWheelType.CHEST: type = Loc.Get("wheel_chest"); break;
                // Unknown build types are announced as the luck wheel.
                default: type = Loc.Get("wheel_lucky"); break;
            }

            string text = Loc.Get("wheel_hint", type);
            Tolk.Output(text);
            DebugLogger.Log(LogCategory.Handler, "NewsHandler", $"uWheel buildtype={bt}: {text}");
        }

        // === uMonthly 月卡排名：OnOpenInit 后拼接玩家信息 ===
        [HarmonyPatch(typeof(uMonthly), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uMonthly_OnOpenInit_Postfix(uMonthly __instance)
        {
            int[] staffs = __instance.staff;
            // A null or empty staff list speaks nothing, not even the title.
            if (staffs == null || staffs.Length == 0) return;

            var sb = new StringBuilder();
            sb.Append(Loc.Get("monthly_title"));
            for (int i = 0; i < staffs.Length; i++)
            {
                var info = BattleMgr.Base.GetStaffInfo(staffs[i]);
                // Staff without info are skipped, but their rank number is still used up, so later
                // entries keep their array position plus one.
                if (info == null) continue;
                // The total money is formatted with comma digit grouping before it fills the rank
                // template.
                string money = DataManager.Instance.GetNumberStr(BattleMgr.Base.GetAllMoney(staffs[i]), ',');
                sb.Append(Loc.Get("monthly_rank", i + 1, info.GetName(), money));
            }

            string txt = sb.ToString();
            Tolk.Output(txt);
            DebugLogger.Log(LogCategory.Handler, "NewsHandler", $"uMonthly: {txt}");
        }
    }
}
