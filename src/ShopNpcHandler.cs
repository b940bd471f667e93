/*
 * Speaks the NPC card shop uShopNpc. On opening it announces the price, the staff's money and the
 * first selected card; afterwards it reads each newly selected card and the outcome of each buy
 * attempt. A prefix/postfix pair around OnOpenInit sets a flag that mutes the SetSelect postfix
 * during initialisation, so the opening card is spoken only once, as part of the hint. A
 * prefix/postfix pair around OnClickBuy compares the pSelectCard count before and after the call
 * to tell success from failure. All state lives in static fields.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    // uShopNpc 商店NPC无障碍处理器
    // iShowStep: 4=已购满2张
    // pShow[i]: true=可购买 false=已购买
    public class ShopNpcHandler
    {
        /// <summary>
        /// -99 lies below any index that passes the iSelect checks, so the first real selection
        /// after opening is never taken for a repeat.
        /// </summary>
        private static int _lastSelect = -99;
        private static bool _inOpenInit = false;
        /// <summary>
        /// pSelectCard count captured just before OnClickBuy runs; it is -1 until the first buy.
        /// </summary>
        private static int _selectCountBefore = -1;

        public ShopNpcHandler()
        {
            new Harmony("Richman11Accessibility.ShopNpcHandler").PatchAll(typeof(ShopNpcHandler));
            DebugLogger.Log(LogCategory.Handler, "ShopNpcHandler", "initialized");
        }

        [HarmonyPatch(typeof(uShopNpc), "OnOpenInit")]
        [HarmonyPrefix]
        private static void uShopNpc_OnOpenInit_Prefix()
        {
            _inOpenInit = true;
            // Cleared here, before the original OnOpenInit runs, so any SetSelect it triggers sees
            // a fresh state and the mute flag together.
            _lastSelect = -99;
        }

        [HarmonyPatch(typeof(uShopNpc), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uShopNpc_OnOpenInit_Postfix(uShopNpc __instance)
        {
            _inOpenInit = false;

            int iPrice = Traverse.Create(__instance).Field("iPrice").GetValue<int>();
            BattleBaseInfo staffinfo = Traverse.Create(__instance).Field("staffinfo").GetValue<BattleBaseInfo>();
            // A null staffinfo gives "?" instead of a formatted amount, so the hint is still
            // spoken.
            string moneyStr = staffinfo != null ? DataManager.Instance.GetNumberStr(staffinfo.iNowMoney, ',') : "?";
            string priceStr = DataManager.Instance.GetNumberStr(iPrice, ',');

            // 读取首选卡牌信息
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            // The first card's label is appended to the hint, which is why SetSelect stays muted
            // while OnOpenInit runs.
            string cardLabel = iSelect >= 0 ? GetCardLabel(__instance, iSelect) : "";

            string hint = Loc.Get("shopnpc_hint", priceStr, moneyStr);
            if (!string.IsNullOrEmpty(cardLabel))
                hint += cardLabel;

            Tolk.Output(hint);
            DebugLogger.Log(LogCategory.Handler, "ShopNpcHandler", "uShopNpc 打开，价格：" + priceStr + "，现金：" + moneyStr + "，首选：" + cardLabel);
        }

        [HarmonyPatch(typeof(uShopNpc), "OnClickBuy")]
        [HarmonyPrefix]
        private static void uShopNpc_OnClickBuy_Prefix(uShopNpc __instance)
        {
            // A null list counts as zero, the same as in the postfix, so a list that is null both
            // before and after reads as a failed buy.
            _selectCountBefore = __instance.pSelectCard != null ? __instance.pSelectCard.Count : 0;
        }

        [HarmonyPatch(typeof(uShopNpc), "OnClickBuy")]
        [HarmonyPostfix]
        private static void uShopNpc_OnClickBuy_Postfix(uShopNpc __instance)
        {
            int countAfter = __instance.pSelectCard != null ? __instance.pSelectCard.Count : 0;

            // A grown count means the buy went through. An unchanged count is reported as lack of
            // money, the only failure reason this handler names.
            if (countAfter > _selectCountBefore)
            {
                // When iShowStep is 4, the full message replaces the bought card's name.
                if (__instance.iShowStep == 4)
                {
                    Tolk.Output(Loc.Get("shopnpc_buy_full"));
                    DebugLogger.Log(LogCategory.Handler, "ShopNpcHandler", "购买完成：已购满2张");
                    return;
                }

                // The last entry of pSelectCard is taken as the cardlist index just bought. If it
                // falls outside cardlist, nothing is spoken.
                int lastIndex = __instance.pSelectCard[countAfter - 1];
                if (__instance.cardlist != null && lastIndex < __instance.cardlist.Length)
                {
                    string cardName = DataManager.Instance.Card_GetName(__instance.cardlist[lastIndex]);
                    Tolk.Output(Loc.Get("shopnpc_buy_success", cardName));
                    DebugLogger.Log(LogCategory.Handler, "ShopNpcHandler", "购买成功：" + cardName);
                    return;
                }
            }
            else
            {
                Tolk.Output(Loc.Get("shopnpc_no_money"));
                DebugLogger.Log(LogCategory.Handler, "ShopNpcHandler", "购买失败：金钱不足");
            }
        }

        [HarmonyPatch(typeof(uShopNpc), "SetSelect")]
        [HarmonyPostfix]
        private static void uShopNpc_SetSelect_Postfix(uShopNpc __instance)
        {
            if (_inOpenInit)
                return;

            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            // An index equal to the last one spoken is skipped, so SetSelect calls without
            // movement stay silent.
            if (iSelect < 0 || iSelect == _lastSelect)
                return;

            _lastSelect = iSelect;

            string label = GetCardLabel(__instance, iSelect);
            if (string.IsNullOrEmpty(label))
                return;

            Tolk.Output(label);
            DebugLogger.Log(LogCategory.Handler, "ShopNpcHandler", $"SetSelect [{iSelect}]: {label}");
        }

        // index 是 cardlist[] 的下标，与 iSelect 的语义一致
        private static string GetCardLabel(uShopNpc instance, int index)
        {
            // Only the upper bound is checked, because both callers pass only non-negative
            // indices.
            if (instance.cardlist == null || index >= instance.cardlist.Length)
                return "";

            int iCardindex = instance.cardlist[index];
            string cardName = DataManager.Instance.Card_GetName(iCardindex);
            string cardDesc = DataManager.Instance.Card_GetCardDesc(iCardindex, BattleMgr.Instance.GetBattleModelType());

            bool[] pShow = Traverse.Create(instance).Field("pShow").GetValue<bool[]>();
            // A false pShow entry marks the card as bought. A missing or too short pShow falls
            // back to the plain label.
            if (pShow != null && index < pShow.Length && !pShow[index])
                return Loc.Get("shopnpc_card_bought", cardName, cardDesc);

            return Loc.Get("shopnpc_card", cardName, cardDesc);
        }
    }
}
