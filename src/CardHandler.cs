/*
 * Provides a hand-browsing mode for the player's card phase and announces card-use results.
 * ToggleCardBrowse enters the mode only when the game screen is open, the UI staff is in the
 * UseCard step and the hand is not empty. NavigateCard moves a wrapping index, and UseSelectedCard
 * plays the chosen card through the game screen. Update drops the mode silently as soon as those
 * conditions no longer hold. _cardBrowseMode and _cardBrowseIndex are static and shared by all of
 * these methods. Separately, a Harmony postfix on UseCard speaks who used which card and skips a
 * message identical to the previous one.
 */
using System;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Richman11Accessibility
{
    /// <summary>
    /// 玩家出牌阶段手牌浏览模式。
    /// 仅在出牌阶段可切换进出；浏览模式通过 Update() 轮询守卫状态，条件不满足时自动退出。
    /// </summary>
    public class CardHandler
    {
        /// <summary>
        /// Read-only view of the browse flag for callers outside the class.
        /// </summary>
        public static bool IsCardBrowseMode => _cardBrowseMode;

        public CardHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.CardHandler")
                .PatchAll(typeof(CardHandler));
            DebugLogger.Log(LogCategory.Handler, "CardHandler", "initialized");
        }

        /// <summary>
        /// Each call re-checks the entry conditions while the mode is on. Exiting here is silent,
        /// unlike ExitCardBrowse, which speaks card_exit.
        /// </summary>
        public void Update()
        {
            if (!_cardBrowseMode) return;

            // 守卫：uGame 关闭 或 非玩家出牌阶段 → 自动退出
            if (uGame.Instance == null || !uGame.Instance.IsOpen)
            {
                _cardBrowseMode = false;
                return;
            }
            var staff = BattleMgr.Instance?.GetUIStaff();
            if (staff == null || staff.iStep != BattleBaseInfo.eStepType.UseCard)
                _cardBrowseMode = false;
        }

        public static void ToggleCardBrowse()
        {
            if (_cardBrowseMode)
            {
                ExitCardBrowse();
                return;
            }

            // 守卫：uGame 打开 && 处于出牌阶段
            if (uGame.Instance == null || !uGame.Instance.IsOpen) return;
            var staff = BattleMgr.Instance?.GetUIStaff();
            if (staff == null || staff.iStep != BattleBaseInfo.eStepType.UseCard) return;
            // With an empty hand it speaks card_empty and does not enter the mode.
            if (staff.pNowCardBagList == null || staff.pNowCardBagList.Count == 0)
            {
                Tolk.Output(Loc.Get("card_empty"));
                return;
            }

            _cardBrowseMode = true;
            // The index restarts at the first card on every entry.
            _cardBrowseIndex = 0;
            DebugLogger.Log(LogCategory.Handler, "CardHandler", "进入手牌浏览模式");
            AnnounceCard();
        }

        public static void ExitCardBrowse()
        {
            _cardBrowseMode = false;
            DebugLogger.Log(LogCategory.Handler, "CardHandler", "退出手牌浏览模式");
            Tolk.Output(Loc.Get("card_exit"));
        }

        public static void NavigateCard(int dir)
        {
            if (!_cardBrowseMode) return;
            var staff = BattleMgr.Instance?.GetUIStaff();
            if (staff?.pNowCardBagList == null) return;
            int count = staff.pNowCardBagList.Count;
            if (count == 0) return;
            // Adding count before the modulo keeps the result non-negative when moving back.
            // Example: index 0, count 5, dir −1 gives (0 − 1 + 5) % 5 = 4; index 4 with dir +1
            // gives 0.
            _cardBrowseIndex = (_cardBrowseIndex + dir + count) % count;
            AnnounceCard();
        }

        public static void UseSelectedCard()
        {
            if (!_cardBrowseMode) return;
            var staff = BattleMgr.Instance?.GetUIStaff();
            if (staff?.pNowCardBagList == null) return;
            // The hand may have shrunk since the last announcement, so an index past the end is
            // rejected.
            if (_cardBrowseIndex >= staff.pNowCardBagList.Count) return;

            int cardID = staff.pNowCardBagList[_cardBrowseIndex];
            // This is the same usability test AnnounceCard uses, so a card announced as unusable
            // is refused here with card_unusable.
            if (DataManager.Instance.Card_IsEvent(cardID) || !BattleCardMgr.Instance.CanUseCard(cardID, staff.iOrder))
            {
                Tolk.Output(Loc.Get("card_unusable"));
                return;
            }

            // The mode is cleared before the click is handed to the game screen, so browsing ends
            // once a card is played.
            _cardBrowseMode = false;
            DebugLogger.Log(LogCategory.Handler, "CardHandler",
                $"使用卡片[{_cardBrowseIndex}] id={cardID}");
            uGame.Instance.OnClickCard(_cardBrowseIndex);
        }

        private static void AnnounceCard()
        {
            var staff = BattleMgr.Instance?.GetUIStaff();
            if (staff?.pNowCardBagList == null) return;
            int count = staff.pNowCardBagList.Count;
            // This relies on the index being in range. Toggle sets it to 0 only with a non-empty
            // hand, and NavigateCard keeps it below count.
            int cardID = staff.pNowCardBagList[_cardBrowseIndex];
            // The name lookup uses the absolute id, while the description and usability checks use
            // the raw id.
            string cardName = DataManager.Instance.Card_GetName(Mathf.Abs(cardID));
            int modelType = BattleMgr.Instance.GetBattleModelType();
            string cardDesc = DataManager.Instance.Card_GetCardDesc(cardID, modelType);
            string unusable = (DataManager.Instance.Card_IsEvent(cardID) || !BattleCardMgr.Instance.CanUseCard(cardID, staff.iOrder))
                ? "（不可用）" : "";
            // The position is 1-based, so the third card of five is passed as 3 and 5.
            string msg = Loc.Get("card_info", _cardBrowseIndex + 1, count, cardName, unusable, cardDesc);
            DebugLogger.Log(LogCategory.Handler, "CardHandler", $"朗读手牌: {msg}");
            Tolk.Output(msg);
        }

        private static bool _cardBrowseMode = false;
        private static int _cardBrowseIndex = 0;

        // ===================================================================
        // 卡牌使用结果通知
        // ===================================================================

        /// <summary>
        /// BattleCardMgr.UseCard 之后，播报卡牌使用结果。
        /// 覆盖三种格式区分：本人使用 / 对目标使用 / 被防卡阻断。
        /// 与上一条相同的消息不再重复播报（多目标卡连续触发时防重复）。
        /// </summary>
        [HarmonyPatch(typeof(BattleCardMgr), "UseCard")]
        [HarmonyPostfix]
        private static void BattleCardMgr_UseCard_Postfix(int cardid, int usetype, int staff, sCardTarget info, bool checkspeech)
        {
            // Only calls with checkspeech set are announced.
            if (!checkspeech) return;
            string cardName = DataManager.Instance.Card_GetName(cardid);
            string userName = MenuUtils.FormatStaffName(BattleMgr.Instance?.pStaff[staff]);
            string msg;
            // Priority order: a non-zero iNoEff means blocked; otherwise a target other than the
            // user gives the target message; otherwise, including a negative target, the self
            // message is used.
            if (info.iNoEff != 0)
                msg = Loc.Get("card_blocked", userName, cardName);
            else if (info.iTargetStaff >= 0 && info.iTargetStaff != staff)
            {
                string targetName = MenuUtils.FormatStaffName(BattleMgr.Instance?.pStaff[info.iTargetStaff]);
                msg = Loc.Get("card_used_target", userName, targetName, cardName);
            }
            else
                msg = Loc.Get("card_used_self", userName, cardName);
            // Only the immediately previous message is compared, so two identical uses in a row
            // are spoken once, but the same text is spoken again after any different message.
            if (msg == _lastCardUsedAnnounce) return;
            _lastCardUsedAnnounce = msg;
            DebugLogger.Log(LogCategory.Handler, "CardHandler", $"卡牌使用: {msg}");
            Tolk.Output(msg);
        }

        /// <summary>
        /// 上一条已播报的卡牌使用消息，用于去重。
        /// </summary>
        private static string _lastCardUsedAnnounce = "";
    }
}
