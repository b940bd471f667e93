/*
 * Speaks the stock page uStock and its trade sub-page uStockTrade. The constructor applies the
 * attribute patches, then attaches a CheckTouchEvent postfix by hand and logs whether the method
 * was found. On uStock, up/down navigation reads the selected stock's price, change and the UI
 * staff's holdings. On uStockTrade, opening reads the same details plus bank savings. Further
 * patches read mode switches, keypad buttons and the entered quantity, and before confirmation
 * they announce the expected outcome or the reason for failure. Static last-value fields suppress
 * repeated announcements and are reset when each page opens.
 */
using HarmonyLib;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    // uStock (股票买卖页面) 无障碍处理器
    // 页面类: uStock : BaseUIAction
    internal class StockHandler
    {
        /// <summary>
        /// Last announced values, used to skip repeats. -2 lies below any index that passes the
        /// iSelect checks. The mode and quantity fields restart at -1 each time the trade page
        /// opens.
        /// </summary>
        private static int _lastStockSelect = -2;
        private static int _lastTradeSelect = -2;
        private static int _lastBuyMode = -1;
        private static int _lastNumber = -1;
        public StockHandler()
        {
            var harmony = new Harmony("Richman11Accessibility.StockHandler");
            harmony.PatchAll(typeof(StockHandler));

            // CheckTouchEvent 的 Postfix 单独手动注入
            var checkTouchMethod = AccessTools.Method(typeof(uStock), "CheckTouchEvent");
            // A missing method is only logged; the attribute patches applied above stay in effect.
            if (checkTouchMethod != null)
            {
                // The postfix is looked up by name among static non-public methods, so renaming it
                // or changing its visibility stops this lookup from finding it.
                var postfix = new HarmonyMethod(typeof(StockHandler).GetMethod("uStock_CheckTouchEvent_Postfix", BindingFlags.Static | BindingFlags.NonPublic));
                harmony.Patch(checkTouchMethod, postfix: postfix);
                DebugLogger.Log(LogCategory.Handler, "StockHandler", "uStock.CheckTouchEvent 补丁已应用");
            }
            else
            {
                DebugLogger.Log(LogCategory.Handler, "StockHandler", "uStock.CheckTouchEvent 未找到");
            }

            DebugLogger.Log(LogCategory.Handler, "StockHandler", "initialized");
        }

        [HarmonyPatch(typeof(uStock), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uStock_OnOpenInit_Postfix(uStock __instance)
        {
            // Only the stock-row memory is reset here; trade-page memory is reset when uStockTrade
            // opens.
            _lastStockSelect = -2;
            DebugLogger.Log(LogCategory.Handler, "StockHandler",
                $"uStock OnOpenInit, IsOpen={__instance.IsOpen}");

            Tolk.OutputHint(Loc.Get("stock_hint"));
        }

        // 键盘上下键切换股票行时朗读
        private static void uStock_CheckTouchEvent_Postfix(uStock __instance,
            eTouchType type, eJoyType state, int p, float value1, float value2)
        {
            // Only Dpad up and down are handled. As a postfix, this reads iSelect after the
            // original has moved it, so it holds the new row.
            if (state != eJoyType.DpadUp && state != eJoyType.DpadDown)
                return;

            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;
            // An unchanged row stays silent.
            if (iSelect == _lastStockSelect) return;
            _lastStockSelect = iSelect;

            if (BattleMgr.Instance == null || BattleMgr.Instance.pStockList == null)
                return;

            if (iSelect >= BattleMgr.Instance.pStockList.Length)
                return;
            var stock = BattleMgr.Instance.pStockList[iSelect];

            // Prices are kept in hundredths: an iNowPrice of 1234 reads as "12.34".
            string priceStr = ((float)stock.iNowPrice / 100f).ToString("F2");

            string changeStr;
            // Exactly 1000 and -1000 get the limit-up and limit-down text. Any other value is
            // divided by 100 and shown as a percent, e.g. 250 reads "2.50%" and -75 reads
            // "-0.75%".
            if (stock.iNowAdd == 1000)
                changeStr = Loc.Get("stock_limit_up");
            else if (stock.iNowAdd == -1000)
                changeStr = Loc.Get("stock_limit_down");
            else
                changeStr = ((float)stock.iNowAdd / 100f).ToString("F2") + "%";

            // Holdings are for iUIStaff, the staff whose page is shown, which can differ from
            // iNowStaff, the staff whose turn it is.
            int holdings = BattleMgr.Base.GetStaffStockNum(iSelect, BattleMgr.Instance.iUIStaff);

            string msg = Loc.Get("stock_info", stock.pName, priceStr, changeStr, holdings);
            DebugLogger.Log(LogCategory.Handler, "StockHandler",
                $"uStock选中[{iSelect}]: {msg}");
            Tolk.Output(msg);
        }

        // 打开交易子页面（uStockTrade）时朗读股票信息和存款
        [HarmonyPatch(typeof(uStockTrade), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uStockTrade_OnOpenInit_Postfix(uStockTrade __instance)
        {
            // Reset so that the first mode, button and quantity on this page are all spoken.
            _lastTradeSelect = -2;
            _lastBuyMode = -1;
            _lastNumber = -1;

            int iSelectStock = Traverse.Create(__instance).Field("iSelectStock").GetValue<int>();

            if (BattleMgr.Instance == null || BattleMgr.Instance.pStockList == null)
                return;

            // Unlike the uStock row, the stored stock index is checked at both ends here.
            if (iSelectStock < 0 || iSelectStock >= BattleMgr.Instance.pStockList.Length)
                return;

            var stock = BattleMgr.Instance.pStockList[iSelectStock];

            string priceStr = ((float)stock.iNowPrice / 100f).ToString("F2");
            string changeStr;
            if (stock.iNowAdd == 1000)
                changeStr = Loc.Get("stock_limit_up");
            else if (stock.iNowAdd == -1000)
                changeStr = Loc.Get("stock_limit_down");
            else
                changeStr = ((float)stock.iNowAdd / 100f).ToString("F2") + "%";

            int holdings = BattleMgr.Base.GetStaffStockNum(iSelectStock, BattleMgr.Instance.iUIStaff);
            // This reports bank savings (iNowBank) of the UI staff, not cash in hand.
            string moneyStr = DataManager.Instance.GetNumberStr(
                BattleMgr.Instance.GetUIStaff().iNowBank, ',');

            string msg = Loc.Get("stock_trade_hint", stock.pName, priceStr, changeStr, holdings, moneyStr);
            DebugLogger.Log(LogCategory.Handler, "StockHandler",
                $"uStockTrade打开: {msg}");
            Tolk.Output(msg);
        }

        // 买入/卖出模式切换：朗读模式名，不可交易时补充说明
        [HarmonyPatch(typeof(uStockTrade), "OnClickType")]
        [HarmonyPostfix]
        private static void uStockTrade_OnClickType_Postfix(uStockTrade __instance, int userdata)
        {
            // A repeated click on the current mode stays silent. A real switch also forgets the
            // last keypad button, so that button is spoken again.
            if (userdata == _lastBuyMode)
                return;
            _lastBuyMode = userdata;
            _lastTradeSelect = -2;

            string modeStr = userdata == 0 ? Loc.Get("stock_buy_mode") : Loc.Get("stock_sell_mode");
            int maxNumber = Traverse.Create(__instance).Field("iMaxNumber").GetValue<int>();
            bool[] enableArr = Traverse.Create(__instance).Field("bBuyEnable").GetValue<bool[]>();
            // A missing or too short bBuyEnable array counts as not tradable.
            bool curEnabled = enableArr != null && enableArr.Length > userdata && enableArr[userdata];
            DebugLogger.Log(LogCategory.Handler, "StockHandler",
                $"切换模式: {modeStr}, iMaxNumber={maxNumber}, enabled={curEnabled}, iNowStaff={BattleMgr.Instance.iNowStaff}, iUIStaff={BattleMgr.Instance.iUIStaff}, iStep={BattleMgr.Instance.GetUIStaff()?.iStep}");

            if (!curEnabled)
                modeStr += "。当前不可交易";
            Tolk.Output(modeStr);
        }

        // 交易页面按钮选中时朗读按钮标签
        [HarmonyPatch(typeof(uStockTrade), "SetSelect")]
        [HarmonyPostfix]
        private static void uStockTrade_SetSelect_Postfix(uStockTrade __instance)
        {
            // The EventSystem selection is cleared on every call, before the repeat check.
            EventSystem.current?.SetSelectedGameObject(null);

            int iSelectNum = Traverse.Create(__instance).Field("iSelectNum").GetValue<int>();
            if (iSelectNum < 0) return;
            if (iSelectNum == _lastTradeSelect) return;
            _lastTradeSelect = iSelectNum;

            string label = GetTradeButtonLabel(iSelectNum);
            if (string.IsNullOrEmpty(label)) return;

            DebugLogger.Log(LogCategory.Handler, "StockHandler",
                $"uStockTrade按钮[{iSelectNum}]: {label}");
            Tolk.Output(label);
        }

        // 数量变化时朗读数量
        [HarmonyPatch(typeof(uStockTrade), "SetMoney")]
        [HarmonyPostfix]
        private static void uStockTrade_SetMoney_Postfix(uStockTrade __instance, int num)
        {
            // Repeated amounts are skipped, so only changes are spoken.
            if (num == _lastNumber) return;
            _lastNumber = num;
            DebugLogger.Log(LogCategory.Handler, "StockHandler", $"数量: {num}");
            Tolk.Output(Loc.Get("stock_amount", num));
        }

        // 确认交易前：朗读交易结果或失败原因
        [HarmonyPatch(typeof(uStockTrade), "OnClickConfirm")]
        [HarmonyPrefix]
        private static void uStockTrade_OnClickConfirm_Prefix(uStockTrade __instance)
        {
            // Running as a prefix, this reads the fields before OnClickConfirm acts, so each
            // message describes the requested trade and predicts the result rather than observing
            // it.
            bool waitMsg = Traverse.Create(__instance).Field("bWaitMsg").GetValue<bool>();
            int number = Traverse.Create(__instance).Field("iNumber").GetValue<int>();
            int iBuy = Traverse.Create(__instance).Field("iBuy").GetValue<int>();
            int iSelectStock = Traverse.Create(__instance).Field("iSelectStock").GetValue<int>();
            bool[] bBuyEnable = Traverse.Create(__instance).Field("bBuyEnable").GetValue<bool[]>();

            // While bWaitMsg is set, nothing is spoken.
            if (waitMsg)
                return;

            if (number == 0)
            {
                Tolk.Output(Loc.Get("stock_fail_zero"));
                return;
            }

            // A trade needs the viewed staff to be the one whose turn it is, and that staff to be
            // in the eStock step. For example, iNowStaff 0 with iUIStaff 2 reports not-your-turn.
            if (BattleMgr.Instance.iNowStaff != BattleMgr.Instance.iUIStaff ||
                BattleMgr.Instance.pStaff[BattleMgr.Instance.iUIStaff].iStep != BattleBaseInfo.eStepType.eStock)
            {
                Tolk.Output(Loc.Get("stock_fail_not_turn"));
                DebugLogger.Log(LogCategory.Handler, "StockHandler",
                    $"交易失败: iNowStaff={BattleMgr.Instance.iNowStaff} iUIStaff={BattleMgr.Instance.iUIStaff} iStep={BattleMgr.Instance.pStaff[BattleMgr.Instance.iUIStaff].iStep}");
                return;
            }

            // For a disabled mode, the reason is chosen in this order: limit-up on buy, limit-down
            // on sell, no shares held on sell, otherwise a generic message.
            if (!bBuyEnable[iBuy])
            {
                if (iBuy == 0 && BattleMgr.Instance.pStockList[iSelectStock].iNowAdd == 1000)
                {
                    Tolk.Output(Loc.Get("stock_fail_limit_up"));
                    return;
                }
                if (iBuy == 1 && BattleMgr.Instance.pStockList[iSelectStock].iNowAdd == -1000)
                {
                    Tolk.Output(Loc.Get("stock_fail_limit_down"));
                    return;
                }
                if (iBuy == 1 && BattleMgr.Base.GetStaffStockNum(iSelectStock, BattleMgr.Instance.iUIStaff) == 0)
                {
                    Tolk.Output(Loc.Get("stock_fail_no_stock"));
                    return;
                }
                Tolk.Output(Loc.Get("stock_fail_disabled"));
                return;
            }

            // iBuy 0 is announced as a buy and any other value as a sale, each with the entered
            // number.
            Tolk.Output(iBuy == 0 ? Loc.Get("stock_buy_success", number) : Loc.Get("stock_sell_success", number));
        }

        // 交易页面按钮标签：
        // 0-9数字 → "0"-"9"；10→删除；11→全部；12→确定
        private static string GetTradeButtonLabel(int index)
        {
            // Indices 0–9 read as the digit itself. Anything outside 0–12 gives an empty string,
            // which the SetSelect postfix treats as nothing to say.
            if (index >= 0 && index <= 9) return index.ToString();
            if (index == 10) return Loc.Get("stock_btn_delete");
            if (index == 11) return Loc.Get("stock_btn_all");
            if (index == 12) return Loc.Get("stock_btn_confirm");
            return "";
        }
    }
}
