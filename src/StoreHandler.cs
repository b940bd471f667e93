/*
 * Speaks the card store page uStore. Opening announces the current staff's money plus the first
 * selected card. Selection changes read each card's name, supply count and description, and each
 * buy reports the card and how many purchases remain, or a lack of money. A prefix and postfix on
 * OnOpenInit bracket initialisation with a flag that mutes SetSelect. Purchases are detected by
 * comparing pSelectCard's count with the count remembered after the last successful buy.
 */
using HarmonyLib;
using System;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    // uStore (卡牌商店页面) 无障碍处理器
    // 页面类: uStore : BaseUIAction
    // iSelect: 卡牌列表索引 (0 ~ cardlist.Length-1)
    public class StoreHandler
    {
        private static int _lastSelect = -99;
        /// <summary>
        /// Count of pSelectCard after the last successful buy, reset to 0 each time the store
        /// opens.
        /// </summary>
        private static int _lastBoughtCount = -1;
        private static bool _inOpenInit = false;

        public StoreHandler()
        {
            new Harmony("Richman11Accessibility.StoreHandler").PatchAll(typeof(StoreHandler));
            DebugLogger.Log(LogCategory.Handler, "StoreHandler", "initialized");
        }

        [HarmonyPatch(typeof(uStore), "OnOpenInit")]
        [HarmonyPrefix]
        private static void uStore_OnOpenInit_Prefix()
        {
            _inOpenInit = true;
            _lastSelect = -99;
            _lastBoughtCount = 0;
        }

        [HarmonyPatch(typeof(uStore), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uStore_OnOpenInit_Postfix(uStore __instance)
        {
            _inOpenInit = false;

            var staffinfo = BattleMgr.Instance.GetNowStaff();
            string moneyStr = DataManager.Instance.GetNumberStr(staffinfo.iNowMoney, ',');
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            string cardLabel = iSelect >= 0 ? GetCardLabel(__instance, iSelect) : "";
            // Remembering the opening index stops SetSelect from repeating the card already spoken
            // in the hint.
            if (iSelect >= 0)
                _lastSelect = iSelect;

            string hint = Loc.Get("store_hint", moneyStr);
            if (!string.IsNullOrEmpty(cardLabel))
                hint += cardLabel;

            Tolk.Output(hint);
            DebugLogger.Log(LogCategory.Handler, "StoreHandler", "uStore 打开，现金：" + moneyStr + "，首选：" + cardLabel);
        }

        [HarmonyPatch(typeof(uStore), "SetSelect")]
        [HarmonyPostfix]
        private static void uStore_SetSelect_Postfix(uStore __instance)
        {
            if (_inOpenInit)
                return;

            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0 || iSelect == _lastSelect)
                return;

            _lastSelect = iSelect;

            string label = GetCardLabel(__instance, iSelect);
            if (string.IsNullOrEmpty(label))
                return;

            Tolk.Output(label);
            DebugLogger.Log(LogCategory.Handler, "StoreHandler", $"SetSelect [{iSelect}]: {label}");
        }

        [HarmonyPatch(typeof(uStore), "OnClickBuy")]
        [HarmonyPostfix]
        private static void uStore_OnClickBuy_Postfix(uStore __instance, int userdata)
        {
            int countAfter = __instance.pSelectCard.Count;
            // An unchanged count is treated as a failed buy and reported as lack of money.
            if (countAfter == _lastBoughtCount)
            {
                Tolk.Output(Loc.Get("store_no_money"));
                DebugLogger.Log(LogCategory.Handler, "StoreHandler", "购买失败：金钱不足");
                return;
            }

            _lastBoughtCount = countAfter;

            // The name is looked up by absolute value, so an entry of -12 names card 12. userdata
            // is used directly as the cardlist index.
            int iCardIndex = System.Math.Abs(__instance.cardlist[userdata][0]);
            string cardName = DataManager.Instance.Card_GetName(iCardIndex);
            // For example, an iMaxCard of 3 after 1 buy leaves 2. At 0 or below, the full message
            // is used instead.
            int remaining = __instance.iMaxCard - countAfter;

            if (remaining <= 0)
                Tolk.Output(Loc.Get("store_full", cardName));
            else
                Tolk.Output(Loc.Get("store_bought", cardName, remaining));

            DebugLogger.Log(LogCategory.Handler, "StoreHandler", $"购买：{cardName}，剩余可购：{remaining}");
        }

        // index 是 cardlist[] 的下标，与 iSelect 的语义一致
        private static string GetCardLabel(uStore instance, int index)
        {
            if (instance.cardlist == null || index >= instance.cardlist.Length)
                return "";

            // The signed first element goes to Card_GetCardDesc while the name uses its absolute
            // value. The second element is the supply count shown in the label.
            int iCardindex = instance.cardlist[index][0];
            int iShopStock = System.Math.Abs(iCardindex);
            string cardName = DataManager.Instance.Card_GetName(iShopStock);
            string cardDesc = DataManager.Instance.Card_GetCardDesc(iCardindex, BattleMgr.Instance.GetBattleModelType());

            int iSupplyStock = instance.cardlist[index][1];

            // 已购买的卡牌对应按钮被禁用
            var pCardBtn = Traverse.Create(instance).Field("pCardBtn").GetValue<Button[]>();
            // A bought card's label omits the supply count. A missing or too short pCardBtn array
            // falls back to the full label.
            if (pCardBtn != null && index < pCardBtn.Length && !pCardBtn[index].interactable)
                return Loc.Get("store_card_bought", cardName, cardDesc);

            return Loc.Get("store_card", cardName, DataManager.Instance.GetNumberStr(iSupplyStock, ','), cardDesc);
        }
    }
}
