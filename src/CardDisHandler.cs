/*
 * Speaks the discard dialog at three points. On open it says how many cards must still be
 * discarded and names the current card; on a selection change it gives the position, name and
 * remaining count; and after a click it either reports completion or re-announces the selection.
 * The remaining count is computed the same way in all three patches from live fields: iNowCount
 * minus iDropCount minus staffinfo.iMaxCard. _lastSelect suppresses repeated selections, and it is
 * reset on open and after every click so that the next selection is spoken again.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;

namespace Richman11Accessibility
{
    public class CardDisHandler
    {
        public CardDisHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.CardDisHandler")
                .PatchAll(typeof(CardDisHandler));
            DebugLogger.Log(LogCategory.Handler, "CardDisHandler", "initialized");
        }

        /// <summary>
        /// -99 never matches a real index, so the first SetSelect after a reset always speaks.
        /// </summary>
        private static int _lastSelect = -99;

        [HarmonyPatch(typeof(uCardDis), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uCardDis_OnOpenInit_Postfix(uCardDis __instance)
        {
            _lastSelect = -99;
            int iNowCount = Traverse.Create(__instance).Field("iNowCount").GetValue<int>();
            int iDropCount = Traverse.Create(__instance).Field("iDropCount").GetValue<int>();
            var staffinfo = Traverse.Create(__instance).Field("staffinfo").GetValue<BattleBaseInfo>();
            // Example: 9 cards held, 1 already dropped and a maximum of 6 gives 9 − 1 − 6 = 2
            // still to discard.
            int needDrop = iNowCount - iDropCount - staffinfo.iMaxCard;
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            string cardName = GetCardName(__instance, iSelect);
            string msg = Loc.Get("card_dis_hint", needDrop, cardName);
            DebugLogger.Log(LogCategory.Handler, "CardDisHandler", $"打开: need={needDrop} select={iSelect} {cardName}");
            Tolk.Output(msg);
        }

        [HarmonyPatch(typeof(uCardDis), "SetSelect")]
        [HarmonyPostfix]
        private static void uCardDis_SetSelect_Postfix(uCardDis __instance)
        {
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0 || iSelect == _lastSelect) return;
            _lastSelect = iSelect;
            int iNowCount = Traverse.Create(__instance).Field("iNowCount").GetValue<int>();
            int iDropCount = Traverse.Create(__instance).Field("iDropCount").GetValue<int>();
            var staffinfo = Traverse.Create(__instance).Field("staffinfo").GetValue<BattleBaseInfo>();
            int needDrop = iNowCount - iDropCount - staffinfo.iMaxCard;
            string cardName = GetCardName(__instance, iSelect);
            // iSelect + 1 gives a 1-based position, so index 0 is read as card 1.
            string msg = Loc.Get("card_dis_select", iSelect + 1, cardName, needDrop);
            DebugLogger.Log(LogCategory.Handler, "CardDisHandler", $"选中: {msg}");
            Tolk.Output(msg);
        }

        [HarmonyPatch(typeof(uCardDis), "OnClickCard")]
        [HarmonyPostfix]
        private static void uCardDis_OnClickCard_Postfix(uCardDis __instance)
        {
            // If the dialog is no longer open after the click, nothing is spoken.
            if (!GameEntry.UI.IsOpen("uCardDis")) return;
            int iNowCount = Traverse.Create(__instance).Field("iNowCount").GetValue<int>();
            int iDropCount = Traverse.Create(__instance).Field("iDropCount").GetValue<int>();
            var staffinfo = Traverse.Create(__instance).Field("staffinfo").GetValue<BattleBaseInfo>();
            int needDrop = iNowCount - iDropCount - staffinfo.iMaxCard;
            // Zero or below means the hand is now within the limit.
            if (needDrop <= 0)
            {
                Tolk.Output(Loc.Get("card_dis_done"));
                DebugLogger.Log(LogCategory.Handler, "CardDisHandler", "弃牌完成");
            }
            else
            {
                int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
                string cardName = iSelect >= 0 ? GetCardName(__instance, iSelect) : "";
                string msg = Loc.Get("card_dis_select", iSelect + 1, cardName, needDrop);
                DebugLogger.Log(LogCategory.Handler, "CardDisHandler", $"弃牌后: {msg}");
                Tolk.Output(msg);
            }
            // Resetting after the announcement lets the following SetSelect speak even when the
            // index has not changed.
            _lastSelect = -99;
        }

        private static string GetCardName(uCardDis instance, int index)
        {
            if (index < 0) return "";
            var pSelectList = Traverse.Create(instance).Field("pSelectList").GetValue<List<int>>();
            if (pSelectList == null || index >= pSelectList.Count) return "";
            // Entries in pSelectList may be negative, so the absolute value is used as the card id
            // for the name lookup.
            int cardId = Mathf.Abs(pSelectList[index]);
            return DataManager.Instance.Card_GetName(cardId);
        }
    }
}
