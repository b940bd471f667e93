/*
 * Turns game events into spoken announcements and adds button navigation during a player's turn.
 * The constructor installs every Harmony patch declared in the class. Each patch reads game state
 * before or after a game method runs, builds a localized message with Loc.Get, logs it and sends
 * it to Tolk. The static fields are shared by all patches: markers that stop repeats (turn start,
 * dice count, landing, day, wave text, card cursor), the navigation cursor, and a trap snapshot.
 * ChangeTrap takes that snapshot and UpdateTrap compares against it. A turn start resets the
 * navigation cursor and the dice counter. The Transform prefix sets a flag that the next spoken
 * landing consumes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace Richman11Accessibility
{
    /// <summary>
    /// All state is static and shared by every patch. Constructing the class is what installs the
    /// patches.
    /// </summary>
    public class GameHandler
    {
        /// <summary>
        /// Index into the list BuildNavOptions returns; the list is rebuilt on every use, so this
        /// can point past its end if an option disappears. -1 until the first press of a turn.
        /// </summary>
        private static int _navIndex = -1;
        /// <summary>
        /// Set once NavigateButton has spoken an option. ExecuteButton acts only while this is set
        /// and clears it, so each navigation leads to at most one button press.
        /// </summary>
        private static bool _navActive = false;
        /// <summary>
        /// Turn-start repeat guard: a StepBegin for the same staff order within 2 seconds of
        /// Time.time is ignored.
        /// </summary>
        private static int _lastBeginOrder = -1;
        private static float _lastBeginTime = -999f;
        /// <summary>
        /// Wave repeat guard: the same banner text within 0.5 s of real time is ignored.
        /// </summary>
        private static string _lastWaveStr = null;
        private static float _lastWaveTime = -999f;
        /// <summary>
        /// Last multi-dice count spoken by SetDiceData. At -1 the next count is always spoken, and
        /// every turn start sets it back to -1.
        /// </summary>
        private static int _lastDiceNum = -1;
        /// <summary>
        /// Day last announced, so the day message is spoken once per day change and not on every
        /// SetBaseData call.
        /// </summary>
        private static int _lastDay = -1;
        /// <summary>
        /// Landing repeat guard. Nothing else resets this pair, so repeated CheckEndPos calls for
        /// the same player and cell give one announcement until a different landing replaces them.
        /// </summary>
        private static int _lastLandOrder = -1;
        private static int _lastLandPos = -1;
        /// <summary>
        /// Money, bank and position of the current staff, captured in ChangeTrap. The UpdateTrap
        /// postfix subtracts these to report what the trap changed.
        /// </summary>
        private static int _trapSnapshotMoney = -1;
        private static int _trapSnapshotBank = -1;
        private static int _trapSnapshotPos = -1;
        /// <summary>
        /// Armed in ChangeTrap and cleared once the trap result has been checked, so each trigger
        /// is reported at most once.
        /// </summary>
        private static bool _trapWasActive = false;
        /// <summary>
        /// Set by the Transform prefix for the current player. The next landing that produces a
        /// message adds the teleport prefix and clears it.
        /// </summary>
        private static bool _transformPending = false;
        /// <summary>
        /// Whether iTrapTime was -2 when UpdateTrap was entered. The postfix needs this
        /// before-and-after pair to spot the moment trap processing ends.
        /// </summary>
        private static bool _trapTimeWasProcessing = false;
        /// <summary>
        /// -2 means no card is being tracked. A valid cursor is always 0 or more, so the first real
        /// selection always differs and is spoken.
        /// </summary>
        private static int _lastSelectCard = -2;

        /// <summary>
        /// One navigable button: the text to speak and the joy action sent to uGame.CheckTouchEvent
        /// when it is executed.
        /// </summary>
        private struct NavOption
        {
            public string label;
            public eJoyType action;

            public NavOption(string l, eJoyType a)
            {
                label = l;
                action = a;
            }
        }

        public GameHandler()
        {
            // PatchAll(typeof(GameHandler)) applies only the patch methods declared in this class,
            // under this handler's own Harmony id.
            var harmony = new Harmony("Richman11Accessibility.GameHandler");
            harmony.PatchAll(typeof(GameHandler));
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "initialized");
        }

        // ==================== uGame 帮助面板输入 ====================
        [HarmonyPatch(typeof(uGame), "CheckTouchEvent")]
        [HarmonyPrefix]
        static bool uGame_CheckTouchEvent_Prefix(eTouchType type, eJoyType state, int p, float value1, float value2)
        {
            // The prefix returns true to let the game's CheckTouchEvent run. When the help panel
            // exists and its UI is open, it hands the event to uHelp and returns false, so the
            // game's own handler is skipped for that event.
            if (uHelp.Instance == null) return true;
            if (!GameEntry.UI.IsOpen(typeof(uHelp).Name)) return true;
            uHelp.Instance.CheckTouchEvent(type, state, p, value1, value2);
            return false;
        }

        // ==================== 回合信息 ====================
        [HarmonyPatch(typeof(BattleBaseInfo), "ChangeStep", new Type[] { typeof(BattleBaseInfo.eStepType), typeof(float) })]
        [HarmonyPostfix]
        static void BattleBaseInfo_ChangeStep_Postfix(BattleBaseInfo __instance, BattleBaseInfo.eStepType step)
        {
            // Only the change into StepBegin announces a turn; every other step is ignored.
            if (step != BattleBaseInfo.eStepType.StepBegin) return;

            int order = __instance.iOrder;
            float now = Time.time;
            // Example: a StepBegin for order 1 at 10.0 s, then another at 11.5 s, is dropped. One
            // at 12.1 s is announced again.
            if (order == _lastBeginOrder && now - _lastBeginTime < 2.0f)
                return;
            _lastBeginOrder = order;
            _lastBeginTime = now;

            // A new turn forgets the previous dice count and navigation, so the first arrow press
            // starts from the first or last button.
            _lastDiceNum = -1;
            ResetNav();

            // Consume stale SelectArrow touch events (e.g. timeout-triggered)
            // so they don't leak into the button come-back.
            if (uGame.Instance != null)
                uGame.Instance.iNowSelectArrow = -2;

            // The name from the staff table comes first. GetName is used only when that lookup
            // comes back null or empty.
            string staffName = DataManager.Instance.Staff_GetName(__instance.iStaffID);
            if (string.IsNullOrEmpty(staffName))
                staffName = __instance.GetName();
            // Self comes first. A human label is used only in a network game when the uid belongs
            // to a player; every other case counts as AI.
            string who;
            if (__instance.bSelf)
                who = Loc.Get("turn_self");
            else if (BattleMgr.Instance.IsNet() && PlayerManager.Instance.IsPlayer(__instance.iUid))
                who = Loc.Get("turn_human");
            else
                who = Loc.Get("turn_ai");

            string msg = Loc.Get("turn_begin", staffName, who);
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "回合开始: " + msg);
            Tolk.Output(msg, true);
        }

        // ==================== 按钮 ====================

        public static void NavigateButton(int dir)
        {
            // Options are rebuilt on each press, so the list reflects the current card bag and
            // stock state. Nothing happens without a UI staff.
            var staff = BattleMgr.Instance?.GetUIStaff();
            if (staff == null) return;
            var options = BuildNavOptions(staff);
            if (options.Count == 0) return;
            // Wraps in both directions; with 5 options, index 0 and dir -1 gives (0 - 1 + 5) % 5 =
            // 4. The first press after a reset (-1) goes to the first button, or Up to the last.
            _navIndex = _navIndex < 0 ? (dir > 0 ? 0 : options.Count - 1) : (_navIndex + dir + options.Count) % options.Count;
            // Arms ExecuteButton for the option just spoken.
            _navActive = true;
            string msg = options[_navIndex].label;
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "按钮导航: " + msg);
            Tolk.Output(msg, true);
        }

        /// <summary>
        /// Order: dice, card (only with a non-empty card bag), stock (only when StockOpen), info,
        /// system. This gives 3 to 5 entries, and positions shift with the optional ones. With
        /// cards and stock open, index 2 is stock. With neither, index 1 is info and index 2 is
        /// system.
        /// </summary>
        static List<NavOption> BuildNavOptions(BattleBaseInfo staff)
        {
            var list = new List<NavOption>();
            list.Add(new NavOption(Loc.Get("game.nav_dice"), eJoyType.Dice));
            if (staff.pNowCardBagList != null && staff.pNowCardBagList.Count > 0)
                list.Add(new NavOption(Loc.Get("game.nav_card"), eJoyType.PropCard));
            if (BattleMgr.Instance.StockOpen())
                list.Add(new NavOption(Loc.Get("game.nav_stock"), eJoyType.Stock));
            list.Add(new NavOption(Loc.Get("game.nav_info"), eJoyType.Info));
            list.Add(new NavOption(Loc.Get("game.nav_system"), eJoyType.Setting));
            return list;
        }

        /// <summary>
        /// Returns false without acting when no option is armed, uGame is missing or there is no UI
        /// staff. Returns true after sending the press.
        /// </summary>
        public static bool ExecuteButton()
        {
            if (!_navActive) return false;
            if (uGame.Instance == null) return false;
            var staff = BattleMgr.Instance?.GetUIStaff();
            if (staff == null) return false;

            // Cleared before the list is rebuilt. An out-of-range index still uses up the
            // selection, so another NavigateButton is needed before the next execute.
            _navActive = false;
            var options = BuildNavOptions(staff);
            // Guards against the option list shrinking between navigating and executing, for
            // example after the last card is used.
            if (_navIndex >= options.Count) return false;
            eJoyType joyType = options[_navIndex].action;

            // Sends a press through the game's own touch handler with p and both values set to
            // zero.
            uGame.Instance.CheckTouchEvent(eTouchType.ButtonPress, joyType, 0, 0, 0);
            return true;
        }

        /// <summary>
        /// A cursor of -1 makes the next NavigateButton pick the first option, or the last one when
        /// moving up.
        /// </summary>
        public static void ResetNav() { _navIndex = -1; _navActive = false; }
        public static bool IsNavActive { get { return _navActive; } }

        // ==================== 投骰子 ====================

        [HarmonyPatch(typeof(uGame), "OpenDice")]
        [HarmonyPostfix]
        static void uGame_OpenDice_Postfix()
        {
            // With more than one die (iDiceNum > 1), the prompt includes the current count
            // iNowDiceNum. Otherwise the single-die prompt is spoken.
            if (BattleMgr.Instance == null) return;
            var staff = BattleMgr.Instance.GetUIStaff();
            if (staff == null) return;

            string msg;
            if (staff.iDiceNum > 1)
                msg = Loc.Get("dice_open_multi", staff.iNowDiceNum);
            else
                msg = Loc.Get("dice_open_single");
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "OpenDice 提示: " + msg);
            Tolk.Output(msg, true);
        }

        [HarmonyPatch(typeof(uGame), "SetDiceData")]
        [HarmonyPostfix]
        static void uGame_SetDiceData_Postfix()
        {
            if (BattleMgr.Instance == null) return;
            var staff = BattleMgr.Instance.GetUIStaff();
            if (staff == null) return;
            // Speaks only during StepBegin with multiple dice. It is silent when the count has not
            // changed since the last announcement in this turn.
            if (staff.iStep != BattleBaseInfo.eStepType.StepBegin) return;
            if (staff.iDiceNum <= 1) return;

            int current = staff.iNowDiceNum;
            if (current == _lastDiceNum) return;
            _lastDiceNum = current;

            string msg = Loc.Get("dice_num", current);
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "骰子数量: " + msg);
            Tolk.Output(msg, true);
        }

        [HarmonyPatch(typeof(BattleMgr), "DiceOver")]
        [HarmonyPostfix]
        static void BattleMgr_DiceOver_Postfix(int staffpos)
        {
            if (BattleMgr.Instance == null) return;
            // A staffpos of -1 stands for the current staff, iNowStaff. The position is then
            // range-checked against pStaff before use.
            int pos = staffpos == -1 ? BattleMgr.Instance.iNowStaff : staffpos;
            if (pos < 0) return;
            var staffs = BattleMgr.Instance.pStaff;
            if (staffs == null || pos >= staffs.Length) return;
            var staff = staffs[pos];
            if (staff == null || staff.iDiceNumList == null || staff.iDiceNumList.Length == 0) return;

            // Sums the faces and joins them with "、". Example: faces [3, 5] give "3、5" with a
            // total of 8.
            int total = 0;
            var diceStr = new System.Text.StringBuilder();
            for (int i = 0; i < staff.iDiceNumList.Length; i++)
            {
                total += staff.iDiceNumList[i];
                if (i > 0) diceStr.Append("、");
                diceStr.Append(staff.iDiceNumList[i]);
            }

            string msg = Loc.Get("dice_result", diceStr, total);
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "骰子结果: " + msg);
            Tolk.Output(msg, true);
        }

        // ==================== 地格子 ====================

        [HarmonyPatch(typeof(BattleBaseInfo), "CheckEndPos")]
        [HarmonyPostfix]
        static void BattleBaseInfo_CheckEndPos_Postfix(BattleBaseInfo __instance)
        {
            if (BattleMgr.Instance == null) return;

            int order = __instance.iOrder;
            int pos = __instance.iPos;
            // Same order and position as the last landing: skipped.
            if (order == _lastLandOrder && pos == _lastLandPos)
                return;
            _lastLandOrder = order;
            _lastLandPos = pos;

            var gridType = BattleMgr.Base.GetGridType(pos, true);
            int gridTypeValue = BattleMgr.Base.GetGridTypeValue(pos, true);
            int mapId = BattleMgr.Instance.GetMapID();
            string msg;

            // Each handled grid type sets msg. Home and any other type return here without
            // speaking, and because they return before the teleport check, _transformPending stays
            // set for the next spoken landing.
            switch (gridType)
            {
                case BattleMgr.eGridType.CashPositive:
                    // The amount is the grid value times the price index. Example: a value of 2
                    // with iPrice 150 gives 300.
                    msg = Loc.Get("land_get_money", gridTypeValue * BattleMgr.Instance.iPrice);
                    break;
                case BattleMgr.eGridType.CashNegative:
                    msg = Loc.Get("land_lose_money", gridTypeValue * BattleMgr.Instance.iPrice);
                    break;
                case BattleMgr.eGridType.Ground:
                case BattleMgr.eGridType.Ground2:
                    string streetName = DataManager.Instance.Map_GetStreetName(mapId, pos);
                    var gridInfo = BattleMgr.Base.GetGridInfo(pos);
                    // A cell counts as owned only when its group is non-zero, and the owner is
                    // then its staff position; otherwise -1 means free. Comparing with iOrder
                    // splits the result into someone else's land, the player's own land, or free
                    // land.
                    int owner = gridInfo.GetGroup() != 0 ? gridInfo.GetStaffPos() : -1;
                    if (owner >= 0 && owner != order)
                    {
                        string ownerName = BattleMgr.Base.GetStaffInfo(owner).GetName();
                        msg = Loc.Get("land_ground_other", streetName, ownerName);
                    }
                    else if (owner == order)
                    {
                        msg = Loc.Get("land_ground_own", streetName);
                    }
                    else
                    {
                        msg = Loc.Get("land_ground_free", streetName);
                    }
                    break;
                case BattleMgr.eGridType.Bank:
                    msg = Loc.Get("land_bank");
                    break;
                case BattleMgr.eGridType.Building:
                    msg = Loc.Get("land_shop");
                    break;
                case BattleMgr.eGridType.GiveBonus:
                    msg = Loc.Get("land_letou");
                    break;
                // Stock and GiveCard cells share the card message.
                case BattleMgr.eGridType.Stock:
                case BattleMgr.eGridType.GiveCard:
                    msg = Loc.Get("land_card");
                    break;
                case BattleMgr.eGridType.Arrow:
                case BattleMgr.eGridType.Arrow2:
                    msg = Loc.Get("land_move");
                    break;
                case BattleMgr.eGridType.BackJail:
                    msg = Loc.Get("land_prison");
                    break;
                case BattleMgr.eGridType.GotoHospital:
                    msg = Loc.Get("land_hospital");
                    break;
                case BattleMgr.eGridType.Magic:
                    msg = Loc.Get("land_magic");
                    break;
                case BattleMgr.eGridType.News:
                    msg = Loc.Get("land_news");
                    break;
                case BattleMgr.eGridType.MiniGame:
                    msg = Loc.Get("land_minigame");
                    break;
                case BattleMgr.eGridType.ComeBackStart:
                case BattleMgr.eGridType.FortuneStart:
                    // The tips text is looked up by the numeric grid type, and a full stop is
                    // appended.
                    msg = DataManager.Instance.Map_GetTipsName((int)gridType) + "。";
                    break;
                case BattleMgr.eGridType.Home:
                    return;
                default:
                    return;
            }

            // Applied only when a message was produced. The flag is cleared, so the prefix marks
            // exactly one landing.
            if (_transformPending)
            {
                _transformPending = false;
                msg = Loc.Get("land_teleport_prefix") + msg;
            }

            DebugLogger.Log(LogCategory.Handler, "GameHandler", "落地格子: " + msg);
            Tolk.Output(msg, true);
        }

        // ==================== 陷阱 ====================

        [HarmonyPatch(typeof(BattleMgr), "ChangeTrap")]
        [HarmonyPostfix]
        static void BattleMgr_ChangeTrap_Postfix(int pos)
        {
            // Speaks the trap trigger, then snapshots the current staff's money, bank and position
            // and arms _trapWasActive for the UpdateTrap postfix. No snapshot is taken when the
            // map has no trap at this grid.
            DebugLogger.Log(LogCategory.Handler, "GameHandler", $"ChangeTrap postfix called: pos={pos}");
            if (BattleMgr.Instance == null)
            {
                DebugLogger.Log(LogCategory.Handler, "GameHandler", "ChangeTrap: BattleMgr.Instance is null");
                return;
            }
            int mapId = BattleMgr.Instance.GetMapID();
            var trap = DataManager.Instance.Map_GetTrapByGrid(mapId, pos);
            if (trap == null)
            {
                DebugLogger.Log(LogCategory.Handler, "GameHandler", $"ChangeTrap: trap is null for mapId={mapId} pos={pos}");
                return;
            }

            string trapName;
            switch ((BattleMgr.eTrapType)trap.type)
            {
                case BattleMgr.eTrapType.UpDown:
                    trapName = Loc.Get("trap_updown");
                    break;
                case BattleMgr.eTrapType.Rotate:
                    trapName = Loc.Get("trap_rotate");
                    break;
                case BattleMgr.eTrapType.Volcano:
                    trapName = Loc.Get("trap_volcano");
                    break;
                case BattleMgr.eTrapType.Cableway:
                    trapName = Loc.Get("trap_cableway");
                    break;
                case BattleMgr.eTrapType.DoubleRotate:
                    trapName = Loc.Get("trap_double_rotate");
                    break;
                case BattleMgr.eTrapType.Twister:
                    trapName = Loc.Get("trap_twister");
                    break;
                case BattleMgr.eTrapType.Pipe:
                    trapName = Loc.Get("trap_pipe");
                    break;
                case BattleMgr.eTrapType.RandomMove:
                    trapName = Loc.Get("trap_random_move");
                    break;
                case BattleMgr.eTrapType.OpenClose:
                    trapName = Loc.Get("trap_open_close");
                    break;
                default:
                    trapName = Loc.Get("trap_unknown");
                    break;
            }

            string msg = Loc.Get("trap_trigger", trapName);
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "陷阱触发: " + msg);
            Tolk.Output(msg, true);

            // The null-conditional gives null when pStaff is null, and the snapshot is then
            // skipped.
            var staff = BattleMgr.Instance.pStaff?[BattleMgr.Instance.iNowStaff];
            if (staff != null)
            {
                _trapSnapshotMoney = staff.iNowMoney;
                _trapSnapshotBank = staff.iNowBank;
                _trapSnapshotPos = staff.iPos;
                _trapWasActive = true;
            }
        }

        // ==================== 传送 ====================

        [HarmonyPatch(typeof(BattleBaseInfo), "Transform", new Type[] { typeof(bool), typeof(int), typeof(int), typeof(bool), typeof(bool) })]
        [HarmonyPrefix]
        static void BattleBaseInfo_Transform_Prefix(BattleBaseInfo __instance)
        {
            // Only the staff whose turn it is triggers the announcement. Running as a prefix
            // speaks the start before Transform runs and sets the flag before the next landing
            // message.
            if (BattleMgr.Instance == null) return;
            if (__instance.iOrder != BattleMgr.Instance.iNowStaff) return;

            _transformPending = true;
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "Transform prefix: 传送中");
            Tolk.Output(Loc.Get("teleport_start"), true);
        }

        // ==================== 陷阱结算 ====================

        [HarmonyPatch(typeof(BattleMgr), "UpdateTrap")]
        [HarmonyPrefix]
        static void BattleMgr_UpdateTrap_Prefix()
        {
            if (BattleMgr.Instance == null) return;
            // Only the value at entry matters: the postfix compares it with the value after
            // UpdateTrap has run.
            float trapTime = BattleMgr.Instance.iTrapTime;
            _trapTimeWasProcessing = trapTime == -2f;
            DebugLogger.Log(LogCategory.Handler, "GameHandler", $"UpdateTrap prefix: iTrapTime={trapTime} _trapWasActive={_trapWasActive} _trapTimeWasProcessing={_trapTimeWasProcessing}");
        }

        [HarmonyPatch(typeof(BattleMgr), "UpdateTrap")]
        [HarmonyPostfix]
        static void BattleMgr_UpdateTrap_Postfix()
        {
            if (BattleMgr.Instance != null)
                DebugLogger.Log(LogCategory.Handler, "GameHandler", $"UpdateTrap postfix: iTrapTime={BattleMgr.Instance.iTrapTime} _trapWasActive={_trapWasActive} _trapTimeWasProcessing={_trapTimeWasProcessing}");

            // Reports only when a trap snapshot is armed, iTrapTime was -2 on entry and is 0
            // afterwards. The flag is cleared before the staff check, so later UpdateTrap calls
            // stay silent until the next ChangeTrap.
            if (!_trapWasActive) return;
            if (!_trapTimeWasProcessing) return;
            if (BattleMgr.Instance == null) return;
            if (BattleMgr.Instance.iTrapTime != 0f) return;
            _trapWasActive = false;

            var staff = BattleMgr.Instance.pStaff?[BattleMgr.Instance.iNowStaff];
            if (staff == null) return;

            var sb = new System.Text.StringBuilder();

            // A position change is named by street for ground cells, and by the tips text of the
            // grid type for other cells.
            if (staff.iPos != _trapSnapshotPos)
            {
                int mapId = BattleMgr.Instance.GetMapID();
                var gridType = BattleMgr.Base.GetGridType(staff.iPos, true);
                string gridName = (gridType == BattleMgr.eGridType.Ground || gridType == BattleMgr.eGridType.Ground2)
                    ? DataManager.Instance.Map_GetStreetName(mapId, staff.iPos)
                    : DataManager.Instance.Map_GetTipsName((int)gridType);
                sb.Append(Loc.Get("trap_move_to", gridName));
            }

            // Example: 5000 before and 4200 after gives -800, which is spoken as a loss of 800.
            // When position, money and bank are all unchanged, nothing is spoken.
            int moneyDiff = staff.iNowMoney - _trapSnapshotMoney;
            int bankDiff = staff.iNowBank - _trapSnapshotBank;
            if (moneyDiff != 0)
                sb.Append(moneyDiff > 0 ? Loc.Get("trap_money_gain", moneyDiff) : Loc.Get("trap_money_loss", -moneyDiff));
            if (bankDiff != 0)
                sb.Append(bankDiff > 0 ? Loc.Get("trap_bank_gain", bankDiff) : Loc.Get("trap_bank_loss", -bankDiff));

            if (sb.Length > 0)
            {
                string msg = sb.ToString();
                DebugLogger.Log(LogCategory.Handler, "GameHandler", "陷阱结果: " + msg);
                Tolk.Output(msg, true);
            }
        }

        // ==================== Wave 横幅（新闻/小游戏事件）====================

        [HarmonyPatch(typeof(uWave), "AddWave")]
        [HarmonyPostfix]
        static void uWave_AddWave_Postfix(string str, int[] card)
        {
            // Empty or null banner text is ignored.
            if (string.IsNullOrEmpty(str)) return;

            // 去重：500ms 内相同文本 = 重复
            float now = Time.realtimeSinceStartup;
            // realtimeSinceStartup keeps counting when game time is scaled. Example: the same text
            // at 3.20 s and again at 3.55 s is dropped.
            if (str == _lastWaveStr && (now - _lastWaveTime) < 0.5f) return;
            _lastWaveStr = str;
            _lastWaveTime = now;

            string msg = str;
            // Card names are appended after the text. Ids with an empty name are skipped, and if
            // no id has a name the banner text is spoken alone.
            if (card != null && card.Length > 0)
            {
                var cards = new System.Text.StringBuilder();
                foreach (int c in card)
                {
                    string cardName = DataManager.Instance.Card_GetName(c);
                    if (!string.IsNullOrEmpty(cardName))
                    {
                        if (cards.Length > 0) cards.Append("、");
                        cards.Append(cardName);
                    }
                }
                if (cards.Length > 0)
                    msg += Loc.Get("wave_card_names", cards.ToString());
            }
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "Wave: " + msg);
            Tolk.Output(msg, true);
        }

        // ==================== 提示信息 ====================

        [HarmonyPatch(typeof(uGame), "SetMidPanel")]
        [HarmonyPostfix]
        static void uGame_SetMidPanel_Postfix(bool show, string str)
        {
            // Speaks the panel text only when the panel is being shown with text.
            if (!show || string.IsNullOrEmpty(str)) return;
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "MidPanel: " + str);
            Tolk.Output(str, true);
        }

        // ==================== 进程信息（天气）====================

        [HarmonyPatch(typeof(uGame), "SetBaseData")]
        [HarmonyPostfix]
        static void uGame_SetBaseData_Postfix()
        {
            if (BattleMgr.Instance == null) return;
            int day = BattleMgr.Instance.GetNowDay();
            // Fires once per day change, however often SetBaseData runs.
            if (day == _lastDay) return;
            _lastDay = day;

            // The weather text id cycles every 7 days: day 1 gives 51, day 7 gives 57 and day 8
            // gives 51 again.
            string weather = DataManager.Instance.GetText(51 + (day - 1) % 7);
            int priceIndex = BattleMgr.Instance.iPrice;
            string msg = string.Format("第{0}天，{1}，地价指数{2}。", day, weather, priceIndex);

            DebugLogger.Log(LogCategory.Handler, "GameHandler", "进程信息: " + msg);
            Tolk.Output(msg, true);
        }

        // ==================== 卡片选择 ====================

        [HarmonyPatch(typeof(uGame), "SetSelectCard")]
        [HarmonyPostfix]
        static void uGame_SetSelectCard_Postfix(uGame __instance)
        {
            // iSelectCard and bSelectCard are read through Traverse as field reads on the uGame
            // instance.
            int selCard = Traverse.Create(__instance).Field("iSelectCard").GetValue<int>();

            // 光标消失（取消选中）→ 重置去重追踪，以便下次回到相同位置时能重读
            bool blink = Traverse.Create(__instance).Field("bSelectCard").GetValue<bool>();
            // A hidden cursor or a negative index resets tracking to -2, so coming back to the
            // same card reads it again.
            if (!blink || selCard < 0)
            {
                _lastSelectCard = -2;
                return;
            }

            if (selCard == _lastSelectCard) return;
            _lastSelectCard = selCard;

            var staff = BattleMgr.Instance?.GetUIStaff();
            // Skips when there is no card bag or the cursor is past its end.
            if (staff?.pNowCardBagList == null || selCard >= staff.pNowCardBagList.Count) return;

            int cardID = staff.pNowCardBagList[selCard];
            // The name is looked up with the absolute card id. The description gets the raw,
            // possibly negative, id together with the battle model type.
            string name = DataManager.Instance.Card_GetName(Mathf.Abs(cardID));
            int modelType = BattleMgr.Instance.GetBattleModelType();
            string desc = DataManager.Instance.Card_GetCardDesc(cardID, modelType);

            string msg = name + "。" + desc;
            DebugLogger.Log(LogCategory.Handler, "GameHandler", "卡片选择: " + msg);
            Tolk.Output(msg, true);
        }
    }
}
