/*
 * Speaks in-game info panels: player money, boss introduction, the asset list and map details.
 * Harmony postfixes fill Loc templates with the text, mostly read from Text components found by
 * child path under the panel's AssetTransf; a missing node reads as an empty string. The player
 * panel remembers the last index it spoke, so a repeated SetSelect with the same index stays
 * silent. The asset panel keeps its own cursor, which is reset on open and moved by LEFT and RIGHT
 * input.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    class MessageHandler
    {
        public MessageHandler()
        {
            // Applies only the attributed methods of this class.
            new Harmony("Richman11Accessibility.MessageHandler").PatchAll(typeof(MessageHandler));
        }

        // ---- 角色信息面板 ----
        private static int _lastMessageSelect = -2;

        /// <summary>
        /// In boss games the staff array is offset by one, so panel index idx reads pStaff[idx +
        /// 1]; for example, idx 0 reads pStaff[1]. Out-of-range or null entries speak nothing.
        /// Total money from GetAllMoney and cash from iNowMoney are formatted with ',' grouping.
        /// </summary>
        static void AnnouncePlayer(int idx)
        {
            if (BattleMgr.Instance == null || BattleMgr.Instance.pStaff == null) return;
            int staffIdx = BattleMgr.Instance.IsBoss() ? idx + 1 : idx;
            if (staffIdx < 0 || staffIdx >= BattleMgr.Instance.pStaff.Length) return;
            BattleBaseInfo s = BattleMgr.Instance.pStaff[staffIdx];
            if (s == null) return;
            string name = s.GetName();
            string money = DataManager.Instance.GetNumberStr(BattleMgr.Base.GetAllMoney(staffIdx), ',');
            string cash = DataManager.Instance.GetNumberStr(s.iNowMoney, ',');
            Tolk.Output(Loc.Get("message_player", name, money, cash), true);
        }

        [HarmonyPatch(typeof(uMessage), "OnOpenInit")]
        [HarmonyPostfix]
        static void uMessage_OnOpenInit_Postfix(uMessage __instance)
        {
            // Resetting to -2, a value that neither a real index nor -1 can equal, makes the next
            // SetSelect count as a change.
            _lastMessageSelect = -2;
            Tolk.Output(Loc.Get("message_hint"), true);
            // Announce current player immediately
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect >= 0) AnnouncePlayer(iSelect);
        }

        [HarmonyPatch(typeof(uMessage), "SetSelect")]
        [HarmonyPostfix]
        static void uMessage_SetSelect_Postfix(uMessage __instance)
        {
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            // Only an index that differs from the last one is spoken. A negative index is still
            // stored, but not read out.
            if (iSelect == _lastMessageSelect) return;
            _lastMessageSelect = iSelect;
            if (iSelect >= 0) AnnouncePlayer(iSelect);
        }

        // ---- 领主介绍面板 ----
        [HarmonyPatch(typeof(uMessageBoss), "OnOpenInit")]
        [HarmonyPostfix]
        static void uMessageBoss_OnOpenInit_Postfix(uMessageBoss __instance)
        {
            // Read data directly from UI elements
            string name = __instance.AssetTransf?.Find("Di/Title/name")?.GetComponent<Text>()?.text ?? "";
            string title = __instance.AssetTransf?.Find("Di/Title/Text")?.GetComponent<Text>()?.text ?? "";

            // Only active skillunit rows with a non-empty "title" child count. With no skills the
            // segment is empty. Otherwise it is a prefix, then the titles joined by a full-width
            // comma, then a closing full stop; for example, titles "A" and "B" give prefix +
            // "A，B。".
            List<string> skills = new List<string>();
            if (__instance.skillunit != null)
            {
                for (int i = 0; i < __instance.skillunit.Length; i++)
                {
                    if (__instance.skillunit[i] != null && __instance.skillunit[i].gameObject.activeSelf)
                    {
                        Text titleText = __instance.skillunit[i].Find("title")?.GetComponent<Text>();
                        if (titleText != null && !string.IsNullOrEmpty(titleText.text))
                            skills.Add(titleText.text);
                    }
                }
            }

            string skillStr = skills.Count > 0 ? Loc.Get("message_boss_skill") + string.Join("，", skills.ToArray()) + "。" : "";
            Tolk.OutputHint(Loc.Get("message_boss_hint", name, title, skillStr), true);
        }

        // ---- 資產面板 ----
        static int _assetIndex = 0;
        static int _assetCount = 0;

        [HarmonyPatch(typeof(uMessageAssets), "OnOpenInit")]
        [HarmonyPostfix]
        static void uMessageAssets_OnOpenInit_Postfix(uMessageAssets __instance)
        {
            // The cursor restarts at row 0. The count comes from iShowNum, not from pDataList's
            // length, and it bounds later navigation.
            _assetIndex = 0;
            _assetCount = Traverse.Create(__instance).Field("iShowNum").GetValue<int>();
            Transform[] dataList = Traverse.Create(__instance).Field("pDataList").GetValue<Transform[]>();

            string title = (__instance.AssetTransf?.Find("Di/Title/place")?.GetComponent<Text>()?.text ?? "")
                         + Loc.Get("message_assets_count", _assetCount);
            // On open only the first row is read, and only if the count is positive and row 0
            // exists. Its fields are joined as name，build，number。
            if (_assetCount > 0 && dataList != null && dataList.Length > 0 && dataList[0] != null)
            {
                string name = dataList[0].Find("name")?.GetComponent<Text>()?.text ?? "";
                string build = dataList[0].Find("build")?.GetComponent<Text>()?.text ?? "";
                string number = dataList[0].Find("number")?.GetComponent<Text>()?.text ?? "";
                title += name + "，" + build + "，" + number + "。";
            }
            title += Loc.Get("message_assets_nav");
            Tolk.Output(title, true);
        }

        // ---- 地圖資訊面板（uMinimap）----
        [HarmonyPatch(typeof(uMinimap), "OnOpenInit")]
        [HarmonyPostfix]
        static void uMinimap_OnOpenInit_Postfix(uMinimap __instance)
        {
            // Boss games fill a template with model, gift, cash and condition, while other games
            // also pass deposit and price. A null BattleMgr speaks nothing.
            if (BattleMgr.Instance == null) return;

            string text;
            if (BattleMgr.Instance.IsBoss())
            {
                string model = __instance.AssetTransf?.Find("Message/model")?.GetComponent<Text>()?.text ?? "";
                string gift = __instance.AssetTransf?.Find("Message/gift")?.GetComponent<Text>()?.text ?? "";
                string cash = __instance.AssetTransf?.Find("Message/cash")?.GetComponent<Text>()?.text ?? "";
                string condition = __instance.AssetTransf?.Find("Message/condition")?.GetComponent<Text>()?.text ?? "";
                text = Loc.Get("minimap_boss_hint", model, gift, cash, condition);
            }
            else
            {
                string model = __instance.AssetTransf?.Find("Message/model")?.GetComponent<Text>()?.text ?? "";
                string gift = __instance.AssetTransf?.Find("Message/gift")?.GetComponent<Text>()?.text ?? "";
                string cash = __instance.AssetTransf?.Find("Message/cash")?.GetComponent<Text>()?.text ?? "";
                string deposit = __instance.AssetTransf?.Find("Message/deposit")?.GetComponent<Text>()?.text ?? "";
                string price = __instance.AssetTransf?.Find("Message/price")?.GetComponent<Text>()?.text ?? "";
                string condition = __instance.AssetTransf?.Find("Message/condition")?.GetComponent<Text>()?.text ?? "";
                text = Loc.Get("minimap_free_hint", model, gift, cash, deposit, price, condition);
            }
            DebugLogger.Log(LogCategory.Handler, "MessageHandler", "uMinimap朗读: " + text);
            Tolk.Output(text, true);
        }

        // ---- 資產面板（uMessageAssets）的左右方向鍵導航 ----
        [HarmonyPatch(typeof(uMessageAssets), "CheckTouchEvent")]
        [HarmonyPostfix]
        static void uMessageAssets_CheckTouchEvent_Postfix(uMessageAssets __instance, eJoyType state)
        {
            // This is a postfix, so the game handles the input first. The cursor is clamped: LEFT
            // at 0 stays 0, and RIGHT at the end stays put. For example, with count 3 and index 2,
            // RIGHT gives Min(2, 3) = 2, so the same row is spoken again.
            if (state != eJoyType.LEFT && state != eJoyType.RIGHT) return;
            if (_assetCount <= 0) return;

            if (state == eJoyType.LEFT)
                _assetIndex = Math.Max(0, _assetIndex - 1);
            else
                _assetIndex = Math.Min(_assetCount - 1, _assetIndex + 1);

            Transform[] dataList = Traverse.Create(__instance).Field("pDataList").GetValue<Transform[]>();
            // If the count exceeds the array, the cursor still moves, but a row past pDataList's
            // end is not spoken.
            if (dataList == null || _assetIndex >= dataList.Length || dataList[_assetIndex] == null) return;

            string name = dataList[_assetIndex].Find("name")?.GetComponent<Text>()?.text ?? "";
            string build = dataList[_assetIndex].Find("build")?.GetComponent<Text>()?.text ?? "";
            string number = dataList[_assetIndex].Find("number")?.GetComponent<Text>()?.text ?? "";
            Tolk.Output(Loc.Get("message_assets_item", name, build, number), true);
        }
    }
}
