/*
 * Speaks the lottery popup through Tolk by patching uLotto with Harmony. The constructor applies
 * every patch method in the class. A prefix and a postfix on OnOpenInit bracket the popup's setup,
 * and postfixes on OnClickNum and SetSelect report voting steps. Two static fields are shared
 * across the patches: _inOpenInit silences selection reports while setup runs, and _lastSelect
 * stops the same number from being spoken twice in a row. Private game fields are read by
 * reflection through Traverse.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Richman11Accessibility
{
    public class LottoHandler
    {
        /// <summary>
        /// Sentinel below any real selection, so the first non-negative iSelect after a reset is
        /// always spoken.
        /// </summary>
        private static int _lastSelect = -99;
        private static bool _inOpenInit = false;

        public LottoHandler()
        {
            new Harmony("Richman11Accessibility.LottoHandler").PatchAll(typeof(LottoHandler));
            DebugLogger.Log(LogCategory.Handler, "LottoHandler", "initialized");
        }

        /// <summary>OnOpenInit 期间抑制 SetSelect 播报</summary>
        [HarmonyPatch(typeof(uLotto), "OnOpenInit")]
        [HarmonyPrefix]
        private static void uLotto_OnOpenInit_Prefix()
        {
            // This runs before the game's own OnOpenInit, so any SetSelect calls made during setup
            // are ignored by the SetSelect postfix. Resetting _lastSelect lets the first
            // highlighted number be spoken each time the popup opens.
            _inOpenInit = true;
            _lastSelect = -99;
        }

        /// <summary>播报彩票弹窗标题和模式（OnOpenInit 后触发）</summary>
        [HarmonyPatch(typeof(uLotto), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uLotto_OnOpenInit_Postfix(uLotto __instance)
        {
            _inOpenInit = false;
            int iType = Traverse.Create(__instance).Field("iType").GetValue<int>();
            int iMoney = Traverse.Create(__instance).Field("iMoney").GetValue<int>();
            int iNum = Traverse.Create(__instance).Field("iNum").GetValue<int>();

            string moneyStr = DataManager.Instance.GetNumberStr(iMoney, ',');

            // An iType of 1 is handled as the voting popup, and any other value is reported as a
            // draw result.
            if (iType == 1)
            {
                // 投票模式
                Tolk.Output(Loc.Get("lotto_vote_hint", moneyStr));
                DebugLogger.Log(LogCategory.Handler, "LottoHandler", "乐透投票，奖金：" + moneyStr);
            }
            else
            {
                // 开奖模式
                int winStaff = __instance.WinStaff;
                string winnerName;
                if (winStaff >= 0 && BattleMgr.Instance != null)
                {
                    // Outside a boss game the winning staff value is shifted down by one before
                    // the lookup, so WinStaff 2 reads GetStaffInfo(1); in a boss game it is used
                    // as is. A negative WinStaff, a missing BattleMgr or a null staff info is
                    // spoken as no winner.
                    int staffIdx = BattleMgr.Instance.IsBoss() ? winStaff : winStaff - 1;
                    var winInfo = BattleMgr.Base.GetStaffInfo(staffIdx);
                    winnerName = winInfo != null ? MenuUtils.GetStaffRoleName(winInfo) : Loc.Get("lotto_no_winner");
                }
                else
                {
                    winnerName = Loc.Get("lotto_no_winner");
                }

                Tolk.Output(Loc.Get("lotto_win_hint", iNum, moneyStr, winnerName));
                DebugLogger.Log(LogCategory.Handler, "LottoHandler", $"乐透开奖，号码：{iNum}，奖金：{moneyStr}，中奖者：{winnerName}");
            }
        }

        /// <summary>播报投票结果（金钱不足 vs 投票成功）</summary>
        [HarmonyPatch(typeof(uLotto), "OnClickNum")]
        [HarmonyPostfix]
        private static void uLotto_OnClickNum_Postfix(uLotto __instance)
        {
            int iShowStep = Traverse.Create(__instance).Field("iShowStep").GetValue<int>();
            // After a click, iShowStep 4 is reported as not enough money and 5 as a successful
            // vote; any other step says nothing.
            if (iShowStep == 4)
            {
                Tolk.Output(Loc.Get("lotto_vote_no_money"));
                DebugLogger.Log(LogCategory.Handler, "LottoHandler", "投票失败：金钱不足");
            }
            else if (iShowStep == 5)
            {
                int iSelectNum = Traverse.Create(__instance).Field("iSelectNum").GetValue<int>();
                Tolk.Output(Loc.Get("lotto_vote_success", iSelectNum + 1));
                DebugLogger.Log(LogCategory.Handler, "LottoHandler", $"投票成功：号码{iSelectNum + 1}");
            }
        }

        [HarmonyPatch(typeof(uLotto), "SetSelect")]
        [HarmonyPostfix]
        private static void uLotto_SetSelect_Postfix(uLotto __instance)
        {
            if (_inOpenInit) return;

            int iType = Traverse.Create(__instance).Field("iType").GetValue<int>();
            if (iType != 1) return; // 只在投票模式下播报

            int select = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            // Negative selections and repeats of the last spoken number are dropped.
            if (select < 0 || select == _lastSelect) return;
            _lastSelect = select;

            // iSelect is zero-based while data is keyed by the shown number, so iSelect 6 is
            // spoken as 7 and counts as taken when data holds key 7.
            int num = select + 1;
            var data = __instance.data;
            bool isTaken = data != null && data.ContainsKey(num);

            Tolk.Output(isTaken ? Loc.Get("lotto_num_taken", num) : Loc.Get("lotto_num", num));
            DebugLogger.Log(LogCategory.Handler, "LottoHandler", $"SetSelect 号码：{num}，已投：{isTaken}");
        }
    }
}
