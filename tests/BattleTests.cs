/*
 * Runs the battle tests against the mod by driving the game's battle objects directly and checking
 * both what gets spoken and which touch events reach the screens. A static constructor adds a
 * Harmony postfix to CheckTouchEvent on five screen types, and the postfix appends to the static
 * Got list. Speech is read from the fixture's Spoken list. Both lists are cleared before the steps
 * under test. Tests that call Battle or Board end with End in a finally block, which closes the
 * screens and nulls the singletons so the next test starts fresh. Many tests repeat an action to
 * check that an unchanged state is not spoken twice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Step = BattleBaseInfo.eStepType;
using Grid = BattleMgr.eGridType;

namespace Richman11Accessibility.Tests
{
    /// <summary>Jobs E1-E23: the battle, its input routing, map browsing and the info screens.</summary>
    [Collection("Mod")]
    public class BattleTests
    {
        /// <summary>
        /// xUnit supplies this from the Mod collection. The tests read its Spoken list and call
        /// Clear, Frame and Wait on it.
        /// </summary>
        private readonly ModFixture _fx;

        /// <summary>Events that reached the screens' own CheckTouchEvent (after the mod's prefixes).</summary>
        private static readonly List<(string, eTouchType, eJoyType)> Got = new List<(string, eTouchType, eJoyType)>();

        /// <summary>
        /// This is static so the patches are applied once per process, however many instances of
        /// the class xUnit creates. Got is static too, which is why Battle clears it.
        /// </summary>
        static BattleTests()
        {
            var h = new Harmony("Richman11Accessibility.Tests.BattleTests");
            foreach (var t in new[] { typeof(uGame), typeof(uStock), typeof(uBank), typeof(uMessage), typeof(uFinish) })
                h.Patch(AccessTools.Method(t, "CheckTouchEvent"), postfix: new HarmonyMethod(typeof(BattleTests), nameof(Record)));
        }

        /// <summary>
        /// Harmony binds __instance, type and state by parameter name, so these names must match
        /// CheckTouchEvent's parameters. The screen is recorded by its type name, for example
        /// ("uGame", ButtonPress, PropCard).
        /// </summary>
        private static void Record(object __instance, eTouchType type, eJoyType state) => Got.Add((__instance.GetType().Name, type, state));

        public BattleTests(ModFixture fx) { _fx = fx; }

        /// <summary>A battle of count players P0.. (groups 1..count), player 0's turn, the battle screen made.</summary>
        private static BattleMgr Battle(int count)
        {
            // Traverse reaches GameHandler's private static fields. The remembered orders,
            // position, day and card are set to -1 and the pending flag to false, so each test
            // starts from the same values whichever test ran before it.
            var g = Traverse.Create(typeof(GameHandler));
            foreach (var f in new[] { "_lastBeginOrder", "_lastLandOrder", "_lastLandPos", "_lastDay", "_lastSelectCard" })
                g.Field(f).SetValue(-1);
            g.Field("_transformPending").SetValue(false);
            GameHandler.ResetNav();
            Traverse.Create(typeof(BattleMenuHandler)).Field("_browseIndex").SetValue(0);
            var mgr = BattleMgr.StartBattle(count);
            // Players are named P0, P1, … and given staff IDs from 900 up, and each name is also
            // registered under the Staff_GetName:<id> text key. With count 2 that gives P0 with
            // 900 and P1 with 901.
            for (int i = 0; i < count; i++)
            {
                mgr.pStaff[i].sName = "P" + i;
                mgr.pStaff[i].iStaffID = 900 + i;
                DataManager.SetText("Staff_GetName:" + (900 + i), "P" + i);
            }
            // Got is cleared only after the screen is opened and its arrow is set to -2, so the
            // tests see only events from their own steps.
            new uGame().Open();
            uGame.Instance.SetSelectArrow(-2);
            Got.Clear();
            return mgr;
        }

        private static void End(params BaseUIAction[] screens)
        {
            // Browsing is left first. Then the given screens and the battle screen are closed,
            // skipping any that are null or already closed, so a test that failed halfway still
            // tears down. Last, the singletons are nulled so the next Battle builds new ones.
            if (MapBrowseHandler.IsBrowseMode) MapBrowseHandler.Exit();
            foreach (var s in screens.Append(uGame.Instance)) if (s != null && s.IsOpen) s.Close();
            uGame.Instance = null;
            BattleScene.Instance = null;
            BattleMgr.Instance = null;
            BattleMgr.Base = null;
            Traverse.Create(typeof(BattleMenuHandler)).Field("_saveFocusOnCancel").SetValue(false);
        }

        /// <summary>
        /// Gives the square type name from the game data, used to build the expected lines.
        /// </summary>
        private static string Tips(Grid t) => DataManager.Instance.Map_GetTipsName((int)t);
        /// <summary>
        /// Weekday text for a day number: ids 51 to 57 repeat every seven days. Day 9 gives 51 + 8
        /// % 7 = 52, day 3 gives 53 and day 2 gives 52.
        /// </summary>
        private static string Day(int day) => DataManager.Instance.GetText(51 + (day - 1) % 7);

        // ---------------- E1-E7: GameHandler ----------------

        [Fact]
        public void E1_TurnStartSpeaksWhoseTurn()
        {
            var mgr = Battle(2);
            try
            {
                // Player 0 is marked as self, so its expected line uses turn_self. Player 1 is
                // not, so its line uses turn_ai.
                mgr.pStaff[0].bSelf = true;
                uGame.Instance.iNowSelectArrow = 0;
                _fx.Clear();
                mgr.pStaff[0].ChangeStep(Step.StepBegin, 0f);
                mgr.pStaff[0].ChangeStep(Step.StepBegin, 0f); // the same turn again: dropped
                mgr.pStaff[1].ChangeStep(Step.UseCard, 0f);   // not a turn start
                mgr.pStaff[1].ChangeStep(Step.StepBegin, 0f);
                Assert.Equal(new[] { Loc.Get("turn_begin", "P0", Loc.Get("turn_self")), Loc.Get("turn_begin", "P1", Loc.Get("turn_ai")) }, _fx.Spoken);
                // The turn start is expected to put the arrow back from 0 to -2.
                Assert.Equal(-2, uGame.Instance.iNowSelectArrow);
            }
            finally { End(); }
        }

        [Fact]
        public void E2_ButtonBarUpDownSpeaksButtonsAndEnterRunsIt()
        {
            var mgr = Battle(1);
            try
            {
                var s = mgr.pStaff[0];
                s.pNowCardBagList.Add(3);
                s.ChangeStep(Step.StepBegin, 0f);
                _fx.Wait(0.4f);
                _fx.Clear();
                // Down, Down, Down, Up walk from dice to card, to info, and back to card. Got
                // stays empty until Enter, which is expected to arrive as a ButtonPress for
                // PropCard.
                _fx.Frame(KeyCode.DownArrow);
                _fx.Frame(KeyCode.DownArrow);
                _fx.Frame(KeyCode.DownArrow);
                _fx.Frame(KeyCode.UpArrow);
                Assert.Equal(new[] { Loc.Get("game.nav_dice"), Loc.Get("game.nav_card"), Loc.Get("game.nav_info"), Loc.Get("game.nav_card") }, _fx.Spoken);
                Assert.Empty(Got);
                _fx.Frame(KeyCode.Return);
                Assert.Equal(new[] { ("uGame", eTouchType.ButtonPress, eJoyType.PropCard) }, Got);

                // Enter without a new navigation is the game's own key.
                _fx.Wait(0.4f);
                Got.Clear();
                _fx.Frame(KeyCode.Return);
                Assert.Equal(new[] { ("uGame", eTouchType.Back, eJoyType.Enter) }, Got);
            }
            finally { End(); }
        }

        [Fact]
        public void E3_DicePromptCountAndResult()
        {
            var mgr = Battle(1);
            try
            {
                var s = mgr.pStaff[0];
                s.iStep = Step.StepBegin;
                s.iDiceNum = 3;
                s.iNowDiceNum = 2;
                _fx.Clear();
                // With iNowDiceNum at 2, opening the dice and the first SetDiceData both speak 2.
                // The result line lists 3 and 5 and adds their sum, 8.
                uGame.Instance.OpenDice();
                uGame.Instance.SetDiceData();
                uGame.Instance.SetDiceData(); // unchanged: silent
                s.iNowDiceNum = 3;
                uGame.Instance.SetDiceData();
                s.iDiceNumList = new[] { 3, 5 };
                mgr.DiceOver(-1);
                Assert.Equal(new[] { Loc.Get("dice_open_multi", 2), Loc.Get("dice_num", 2), Loc.Get("dice_num", 3), Loc.Get("dice_result", "3、5", 8) }, _fx.Spoken);
            }
            finally { End(); }
        }

        [Fact]
        public void E4_LandingSquareAndTeleport()
        {
            var mgr = Battle(2);
            try
            {
                mgr.iMapID = 4;
                // The text key Map_GetStreetName:4:5 matches map 4 and square 5. So the landing on
                // square 5, which player 1 owns, is expected to name Elm and P1.
                BattleMgr.Base.SetGrid(5, Grid.Ground, 1);
                BattleMgr.Base.SetOwner(5, 1);
                BattleMgr.Base.SetGrid(6, Grid.Bank);
                DataManager.SetText("Map_GetStreetName:4:5", "Elm");
                _fx.Clear();
                var p0 = mgr.pStaff[0];
                p0.iPos = 5;
                p0.CheckEndPos();
                p0.CheckEndPos(); // the same landing again: dropped
                // The teleport to square 6 speaks teleport_start, and the next landing there, on
                // the bank, carries the teleport prefix.
                p0.Transform(true, 6, 0, true, true);
                p0.CheckEndPos();
                Assert.Equal(new[] { Loc.Get("land_ground_other", "Elm", "P1"), Loc.Get("teleport_start"), Loc.Get("land_teleport_prefix") + Loc.Get("land_bank") }, _fx.Spoken);
            }
            finally { End(); }
        }

        [Fact]
        public void E5_TrapTriggeredAndWhatItDid()
        {
            var mgr = Battle(1);
            try
            {
                mgr.iMapID = 77;
                DataManager.Instance.SetTrap(77, 8, BattleMgr.eTrapType.Volcano);
                BattleMgr.Base.SetGrid(8, Grid.sTrap);
                BattleMgr.Base.SetGrid(2, Grid.Ground, 1);
                DataManager.SetText("Map_GetStreetName:77:2", "Oak");
                var s = mgr.pStaff[0];
                s.iPos = 8; s.iNowMoney = 5000; s.iNowBank = 100;
                _fx.Clear();
                mgr.ChangeTrap(8);
                // Between ChangeTrap and UpdateTrap the player moves from 8 to 2, money goes from
                // 5000 to 4200 and bank from 100 to 300. The expected line therefore gives the
                // move to Oak, a loss of 800 and a gain of 200.
                s.iPos = 2; s.iNowMoney = 4200; s.iNowBank = 300;
                mgr.UpdateTrap();
                mgr.UpdateTrap(); // finished already: silent
                Assert.Equal(new[]
                {
                    Loc.Get("trap_trigger", Loc.Get("trap_volcano")),
                    Loc.Get("trap_move_to", "Oak") + Loc.Get("trap_money_loss", 800) + Loc.Get("trap_bank_gain", 200),
                }, _fx.Spoken);
            }
            finally { End(); }
        }

        [Fact]
        public void E6_WaveBannerMidTipAndNewDay()
        {
            var mgr = Battle(1);
            try
            {
                mgr.iNowDay = 9;
                mgr.iPrice = 120;
                var wave = new uWave();
                // This waits 0.6 s, longer than the 0.5 s window in which a repeated wave is
                // dropped, before the first AddWave.
                _fx.Wait(0.6f);
                _fx.Clear();
                wave.AddWave("Storm", new[] { 5, 6 });
                wave.AddWave("Storm", new[] { 5, 6 }); // within 0.5 s: dropped
                // The hidden mid panel is expected to stay silent; the shown one speaks its text,
                // Tip.
                uGame.Instance.SetMidPanel(false, "hidden");
                uGame.Instance.SetMidPanel(true, "Tip");
                uGame.Instance.SetBaseData();
                uGame.Instance.SetBaseData(); // same day: silent
                var cards = DataManager.Instance.Card_GetName(5) + "、" + DataManager.Instance.Card_GetName(6);
                // Day 9 with price 120 gives the day line, with text id 52 as the weekday.
                Assert.Equal(new[] { "Storm" + Loc.Get("wave_card_names", cards), "Tip", $"第9天，{Day(9)}，地价指数120。" }, _fx.Spoken);
            }
            finally { End(); }
        }

        [Fact]
        public void E7_CardChosenInHandSpeaksNameAndDescription()
        {
            var mgr = Battle(1);
            try
            {
                mgr.iBattleModelType = 1;
                mgr.pStaff[0].pNowCardBagList.AddRange(new[] { -12, 7 });
                var g = uGame.Instance;
                _fx.Clear();
                g.bSelectCard = true;
                g.iSelectCard = 0;
                // With model type 1 and card -12 first in the hand, the expected line is the name
                // of card 12 followed by the description looked up with -12 and model 1.
                g.SetSelectCard();
                g.SetSelectCard(); // same card: silent
                g.bSelectCard = false;
                g.SetSelectCard(); // cursor hidden: silent, and the card is read again next time
                g.bSelectCard = true;
                g.SetSelectCard();
                var line = DataManager.Instance.Card_GetName(12) + "。" + DataManager.Instance.Card_GetCardDesc(-12, 1);
                Assert.Equal(new[] { line, line }, _fx.Spoken);
            }
            finally { End(); }
        }

        // ---------------- E8-E11: BattleMenuHandler ----------------

        [Fact]
        public void E8_BattleInputGoesThroughClaimsToTheOverlayScreen()
        {
            Battle(1);
            var bank = new uBank();
            try
            {
                bank.Open();
                Got.Clear();
                _fx.Clear();
                // With the bank open, both arrows are expected to reach uBank's CheckTouchEvent as
                // the listed pairs, and nothing is spoken.
                _fx.Frame(KeyCode.DownArrow);
                _fx.Frame(KeyCode.LeftArrow); // to the bank, not to player browsing
                Assert.Equal(new[] { ("uBank", eTouchType.Up, eJoyType.Down), ("uBank", eTouchType.Down, eJoyType.Left) }, Got);
                Assert.Empty(_fx.Spoken);
            }
            finally { End(bank); }
        }

        [Fact]
        public void E9_InfoAndSystemMenusSpeakPanelAndItem()
        {
            Battle(1);
            try
            {
                var g = uGame.Instance;
                g.AddMenuButton(0, "Players");
                g.AddMenuButton(1, "Save");
                _fx.Clear();
                // Panel 0 with item 0 names the info menu and then Players. Later, panel 1 with
                // iSelectSet1 at -1 and iSelectSet2 at 0 names the system menu and then Save.
                g.SetPanelShow(0, true);
                g.iSelectSet1 = 0;
                g.SetSelectMenu();
                g.SetSelectMenu(); // unchanged: silent
                _fx.Frame(KeyCode.DownArrow); // reaches the panel (GameMenuPanels)
                g.SetPanelShow(0, false);
                g.SetPanelShow(1, true);
                g.iSelectSet1 = -1;
                g.iSelectSet2 = 0;
                g.SetSelectMenu();
                Assert.Equal(new[] { Loc.Get("battle_menu_info"), "Players", Loc.Get("battle_menu_system"), "Save" }, _fx.Spoken);
                // Only the Down key reaches uGame, as Up/Down.
                Assert.Equal(new[] { ("uGame", eTouchType.Up, eJoyType.Down) }, Got);
            }
            finally { End(); }
        }

        [Fact]
        public void E10_HelpPanelPagesWithLeftRightAndClosesWithEscape()
        {
            var mgr = Battle(1);
            try
            {
                mgr.iNowDay = 3;
                var g = uGame.Instance;
                // Page 1 holds a token that is expected to be replaced by the weekday of day 3
                // (text id 53), which gives first. Right, Left and Escape then read page two, read
                // page one again, and close the panel.
                g.SetHelpText(1, "Today 星期");
                g.SetHelpText(2, "Page two");
                _fx.Clear();
                g.OnClickHelpShow();
                _fx.Frame(KeyCode.RightArrow);
                _fx.Frame(KeyCode.LeftArrow);
                _fx.Frame(KeyCode.Escape);
                var first = "Today " + Day(3);
                Assert.Equal(new[] { Loc.Get("battle_help_panel", first), "Page two", first }, _fx.Spoken);
                Assert.False(g.HelpPanel.gameObject.activeSelf);
            }
            finally { End(); }
        }

        [Fact]
        public void E11_LeftRightBrowsePlayersAndDayEntry()
        {
            var mgr = Battle(2);
            try
            {
                mgr.iNowDay = 2;
                mgr.iPrice = 110;
                BattleMgr.Base.SetGrid(3, Grid.Bank);
                var p1 = mgr.pStaff[1];
                p1.iNowMoney = 5000; p1.iNowBank = 100; p1.iPos = 3; p1.pNowCardBagList.Add(4);
                _fx.Clear();
                // Browsing starts from _browseIndex 0, which Battle resets, and steps through P0,
                // P1 and the day entry. Right, Right, Right, Left give P1, the day, P0 after
                // wrapping round, and the day again. P1's line has 5000, 100, one card and square
                // 3 with its bank name; P0's line is all zeros on square 0.
                _fx.Frame(KeyCode.RightArrow);
                _fx.Frame(KeyCode.RightArrow);
                _fx.Frame(KeyCode.RightArrow);
                _fx.Frame(KeyCode.LeftArrow);
                var day = Loc.Get("battle_base_data", 2, Day(2), 110);
                Assert.Equal(new[]
                {
                    Loc.Get("battle_browse_player_team", "P1", 5000, 100, 1, 3, Loc.Get("grid_bank"), Loc.Get("team_red")),
                    day,
                    Loc.Get("battle_browse_player_team", "P0", 0, 0, 0, 0, BattleMenuHandler.GetGridNamePublic(0), Loc.Get("team_blue")),
                    day,
                }, _fx.Spoken);
            }
            finally { End(); }
        }

        // ---------------- E12: OrtHandler ----------------

        [Fact]
        public void E12_JunctionHintDirectionsAndArrowsReachTheGame()
        {
            var mgr = Battle(1);
            try
            {
                GameManager.Instance.iNowP = 0;
                BattleMgr.Base.SetGrid(5, Grid.Bank);
                BattleMgr.Base.SetGrid(6, Grid.Street, 1);
                BattleMgr.Base.SetStreet(1, "Elm");
                var list = new[] { 5, 6 };
                _fx.Clear();
                // With the arrow at -1, Down goes to the game as Up/Down. After SetSelectArrow(1),
                // SelectOrt speaks the hint for the two ways in list and then direction 2 of 2:
                // square 6, a street named Elm.
                uGame.Instance.SetSelectArrow(-1);
                mgr.SelectOrt(0, list);
                _fx.Frame(KeyCode.DownArrow);
                Assert.Equal(new[] { ("uGame", eTouchType.Up, eJoyType.Down) }, Got);
                uGame.Instance.SetSelectArrow(1); // the game moves the arrow and asks again
                mgr.SelectOrt(0, list);
                mgr.SelectOrt(0, list);           // same arrow: silent
                Assert.Equal(new[] { Loc.Get("ort_hint", 2), Loc.Get("ort_direction", 2, 2, Tips(Grid.Street) + "，Elm") }, _fx.Spoken);
            }
            finally { End(); }
        }

        // ---------------- E13: MapBrowseHandler ----------------

        /// <summary>1 (start) - 2 - 3, a junction to 4 (dead end) and 5 - 6 - 1. P0 stands on 2, come from 1; P1 on 5.</summary>
        private static BattleMgr Board(int players = 2)
        {
            var mgr = Battle(players);
            var b = BattleMgr.Base;
            b.SetGrid(1, Grid.Bank, 0, 2, 6, start: true);
            b.SetGrid(2, Grid.Street, 1, 1, 3);
            b.SetGrid(3, Grid.News, 0, 2, 4, 5);
            b.SetGrid(4, Grid.Magic, 0, 3);
            b.SetGrid(5, Grid.Bank, 0, 3, 6);
            b.SetGrid(6, Grid.Arrow, 0, 5, 1);
            b.SetStreet(1, "Elm");
            b.SetOwner(2, 1, 2);
            mgr.pStaff[0].iPos = 2; mgr.pStaff[0].iOrt = -1;
            mgr.pStaff[1].iPos = 5;
            return mgr;
        }

        /// <summary>
        /// Builds an expected square line: position, type name, a stop mark, then any rest. For
        /// example, Sq(5, Grid.Bank, "P1。") is square 5, a bank, with P1 standing on it.
        /// </summary>
        private static string Sq(int pos, Grid t, string rest = "") => Loc.Get("browse_grid_pos", pos) + Tips(t) + "。" + rest;

        [Fact]
        public void E13_MapBrowseWalksJunctionsJumpsAndExits()
        {
            var mgr = Board();
            try
            {
                _fx.Clear();
                // Left at the junction only ends the preview (silent); Right shows the junction again.
                foreach (var k in new[] { KeyCode.M, KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.RightArrow, KeyCode.DownArrow, KeyCode.RightArrow, KeyCode.H, KeyCode.S })
                    _fx.Frame(k);
                mgr.bBoss = true; // the boss is slot 0
                _fx.Frame(KeyCode.G);
                _fx.Frame(KeyCode.M);
                // Square 5 reached by walking from 3 has one way on, so no junction count. After
                // the jump, and at square 1 after H, the line adds a two-way junction count
                // because both neighbours count as forward.
                var fork2 = Loc.Get("browse_fwd_junction", 2);
                // Square 2 is Elm, owned by P1 at level 2, with P0 on it. It has no junction
                // count, since P0 came from square 1.
                var p0On2 = Sq(2, Grid.Street, "Elm。P1" + Loc.Get("browse_all_owner") + Loc.Get("browse_level", 2) + "P0。");
                Assert.Equal(new[]
                {
                    Loc.Get("browse_enter") + p0On2,
                    Sq(3, Grid.News, fork2),
                    Loc.Get("browse_junction", 2) + Sq(4, Grid.Magic),
                    Loc.Get("browse_junction", 2) + Sq(4, Grid.Magic),
                    Loc.Get("browse_junction_opt", 2, 2) + Sq(5, Grid.Bank, "P1。"),
                    Sq(5, Grid.Bank, "P1。"),
                    "起始格。" + Sq(1, Grid.Bank, fork2),
                    Loc.Get("browse_jump_to", Loc.Get("browse_player", 2)) + Sq(5, Grid.Bank, "P1。" + fork2),
                    Loc.Get("browse_jump_to", Loc.Get("browse_boss")) + p0On2,
                    Loc.Get("browse_exit"),
                }, _fx.Spoken);
                Assert.False(MapBrowseHandler.IsBrowseMode);
            }
            finally { End(); }
        }

        [Fact]
        public void MapBrowse_DeadEndBackToStartAndMissingPlayers()
        {
            var mgr = Board(3);
            try
            {
                // Player 2 at position 0 is expected to count as having no known square.
                mgr.pStaff[2].iPos = 0;
                // M, Right, Right enter browsing and preview the first junction option before
                // Clear. So the recorded keys start with a Right that confirms square 4.
                _fx.Frame(KeyCode.M);
                _fx.Frame(KeyCode.RightArrow);
                _fx.Frame(KeyCode.RightArrow);
                _fx.Clear();
                // F asks for player 4 of only 3, D for player 3, and G for the boss while bBoss is
                // false. Escape is expected to add no line.
                foreach (var k in new[] { KeyCode.RightArrow, KeyCode.RightArrow, KeyCode.LeftArrow, KeyCode.LeftArrow, KeyCode.F, KeyCode.D, KeyCode.G, KeyCode.Escape })
                    _fx.Frame(k);
                var none = Loc.Get("browse_no_forward");
                Assert.Equal(new[]
                {
                    Sq(4, Grid.Magic, none),                              // confirmed into the dead end
                    none,                                                 // no way on
                    Sq(3, Grid.News, Loc.Get("browse_fwd_junction", 3)),  // back to the junction: way back unknown
                    Loc.Get("browse_at_start"),
                    Loc.Get("browse_no_player", 4),
                    Loc.Get("browse_pos_unknown", Loc.Get("browse_player", 3)),
                    Loc.Get("browse_not_boss_mode"),
                }, _fx.Spoken);
                Assert.True(MapBrowseHandler.IsBrowseMode); // Escape does not leave
            }
            finally { End(); }
        }

        // ---------------- E14-E19: MessageHandler, GuideHandler, FinishHandler ----------------

        [Fact]
        public void E14_PlayerInfoPanelSpeaksHintAndPlayers()
        {
            var mgr = Battle(2);
            // The panel opens on row 1, which is P1.
            var msg = new uMessage { iSelect = 1 };
            try
            {
                mgr.pStaff[1].iNowMoney = 12000; mgr.pStaff[1].iNowBank = 3500;
                mgr.pStaff[0].iNowMoney = 800;
                _fx.Clear();
                msg.Open();
                msg.SetSelect(); // the open does not count as read: the row is read again
                msg.SetSelect(); // same row: silent
                msg.iSelect = 0;
                msg.SetSelect();
                // P1's total is 12,000 cash plus 3,500 bank, which is 15,500, written with
                // thousands separators. P0 has 800 and no bank, so both of its figures are 800.
                var p1 = Loc.Get("message_player", "P1", "15,500", "12,000");
                Assert.Equal(new[] { Loc.Get("message_hint"), p1, p1, Loc.Get("message_player", "P0", "800", "800") }, _fx.Spoken);
            }
            finally { End(msg); }
        }

        [Fact]
        public void E15_BossIntroSpeaksNameTitleAndActiveSkills()
        {
            var boss = new uMessageBoss();
            try
            {
                boss.SetText("Di/Title/name", "King");
                boss.SetText("Di/Title/Text", "Lord of coins");
                boss.AddUnit("Tax");
                boss.AddUnit("Hidden");
                // Skill1 is hidden, so the expected intro lists Tax as the only skill.
                boss.SetShown("Skill1", false);
                _fx.Clear();
                boss.Open();
                Assert.Equal(new[] { Loc.Get("message_boss_hint", "King", "Lord of coins", Loc.Get("message_boss_skill") + "Tax。") }, _fx.Spoken);
            }
            finally { boss.Close(); }
        }

        [Fact]
        public void E16_AssetsPanelSpeaksFirstRowAndBrowsesWithKeys()
        {
            Battle(1);
            var assets = new uMessageAssets();
            try
            {
                assets.SetText("Di/Title/place", "Assets");
                assets.AddUnit("Elm", "Hotel", "3");
                assets.AddUnit("Oak", "Shop", "1");
                _fx.Clear();
                assets.Open();
                // Opening reads the title, the row count 2, the first row and the key hint. Right
                // moves to Oak.
                _fx.Frame(KeyCode.RightArrow);
                _fx.Frame(KeyCode.RightArrow); // at the last row: read again
                var oak = Loc.Get("message_assets_item", "Oak", "Shop", "1");
                Assert.Equal(new[] { "Assets" + Loc.Get("message_assets_count", 2) + "Elm，Hotel，3。" + Loc.Get("message_assets_nav"), oak, oak }, _fx.Spoken);
            }
            finally { End(assets); }
        }

        [Fact]
        public void E17_MapOverviewSpeaksFreeAndBossHints()
        {
            var mgr = Battle(1);
            var map = new uMinimap();
            try
            {
                foreach (var f in new[] { "model", "gift", "cash", "deposit", "price", "condition" })
                    map.SetText("Message/" + f, f.ToUpper());
                // Closing and reopening with bBoss set gives a second line, the boss hint, which
                // leaves out DEPOSIT and PRICE.
                _fx.Clear();
                map.Open();
                map.Close();
                mgr.bBoss = true;
                map.Open();
                Assert.Equal(new[]
                {
                    Loc.Get("minimap_free_hint", "MODEL", "GIFT", "CASH", "DEPOSIT", "PRICE", "CONDITION"),
                    Loc.Get("minimap_boss_hint", "MODEL", "GIFT", "CASH", "CONDITION"),
                }, _fx.Spoken);
            }
            finally { End(map); }
        }

        [Fact]
        public void E18_TutorialStepsSpeakByInfoType()
        {
            var mgr = Battle(1);
            var guide = new uGuide();
            try
            {
                mgr.iBattleModelType = 2;
                guide.SetText("texInfo", "Welcome");
                // Steps 1 to 4 get info types 0 to 3 in data[2], each with effect -5. Type 0 reads
                // texInfo, types 1 and 2 read the next and confirm hints, and type 3 reads card
                // 5's name and its description for -5 under model type 2.
                for (int info = 0; info <= 3; info++)
                    guide.pStepList[info + 1] = new BaseGuideStep { data = new[] { 0, 0, info }, eft = new[] { -5 } };
                guide.pStepList[0] = guide.pStepList[1];
                _fx.Clear();
                for (int step = 0; step <= 4; step++) guide.SetStep(step); // step 0: silent, a text step though
                Assert.Equal(new[]
                {
                    "Welcome", Loc.Get("guide_enter_next"), Loc.Get("guide_enter_confirm"),
                    Loc.Get("guide_enter_card") + DataManager.Instance.Card_GetName(5) + "。" + DataManager.Instance.Card_GetCardDesc(-5, 2),
                }, _fx.Spoken);
            }
            finally { End(); }
        }

        [Fact]
        public void E19_ResultsSummaryBattleInfoAndEKeyRemap()
        {
            Battle(1);
            var fin = new uFinish();
            try
            {
                var names = new[] { "Title/Txt1", "Finish/Name/Text", "Finish/Cash/Title", "Finish/Deposit/Title", "Finish/Land/Title", "message/text" };
                foreach (var n in names) fin.SetText(n, n);
                _fx.Clear();
                fin.Open();
                // The first message click reads the battle info from message/text, and the second
                // reads the close line. The opening summary uses the first five texts.
                fin.OnMessageClick();
                fin.OnMessageClick();
                Assert.Equal(new[] { Loc.Get("finish_hint", names.Take(5).ToArray()), Loc.Get("finish_battle_info", names[5]), Loc.Get("finish_battle_close") }, _fx.Spoken);
                Got.Clear();
                // CheckTouchEvent is called directly here. Key_Down_E is expected to reach the
                // screen as Key_Down_R, and Left to pass unchanged.
                fin.CheckTouchEvent(eTouchType.Back, eJoyType.Key_Down_E, 0);
                fin.CheckTouchEvent(eTouchType.Back, eJoyType.Left, 0);
                Assert.Equal(new[] { ("uFinish", eTouchType.Back, eJoyType.Key_Down_R), ("uFinish", eTouchType.Back, eJoyType.Left) }, Got);
            }
            finally { End(fin); }
        }

        // ---------------- E20-E23: NpcHandler, NewsHandler ----------------

        [Fact]
        public void E20_DeityMetSettledAndImmune()
        {
            var mgr = Battle(2);
            try
            {
                // With price 100 and a money change of 3, the expected gain is 300. The two
                // hospital days come from Npc_GetHospitalDay:71.
                mgr.iPrice = 100;
                var npcs = new BattleNpcMgr();
                BattleMgr.Base.SetNpcInfo(0, 71);
                DataManager.SetText("Npc_GetName:71", "Fortune");
                DataManager.SetText("Npc_GetMoneyChange:71:0", "3");
                DataManager.SetText("Npc_GetHospitalDay:71", "2");
                _fx.Clear();
                npcs.AddNpcToStaff(0, 5, 0);
                npcs.ActiveOver(0, 5, 0);
                npcs.ActiveOver(0, 5, 1); // player 1 never got the deity: immune
                Assert.Equal(new[] { Loc.Get("npc_meet", "Fortune"), Loc.Get("npc_money_gain", "300") + Loc.Get("npc_hospital", 2), Loc.Get("npc_immune", "Fortune") }, _fx.Spoken);
            }
            finally { End(); }
        }

        [Fact]
        public void E21_NewsHeadline()
        {
            var news = new uNews();
            try
            {
                _fx.Clear();
                news.Open("Stocks soar");
                Assert.Equal(new[] { "Stocks soar" }, _fx.Spoken);
            }
            finally { news.Close(); }
        }

        [Fact]
        public void E22_WheelTypeAndResult()
        {
            var wheel = new uWheel();
            try
            {
                _fx.Clear();
                wheel.Open((int)eWheelType.MONTH);
                // The MONTH wheel hint is expected by the first frame after Open, and the SetTalk
                // text by the next frame.
                _fx.Frame();
                wheel.SetTalk("You won 500");
                _fx.Frame();
                _fx.Frame(); // spoken once
                Assert.Equal(new[] { Loc.Get("wheel_hint", Loc.Get("wheel_month")), "You won 500" }, _fx.Spoken);
            }
            finally { wheel.Close(); }
        }

        [Fact]
        public void E23_MonthEndRanking()
        {
            var mgr = Battle(2);
            var monthly = new uMonthly();
            try
            {
                mgr.pStaff[0].iNowMoney = 1000;
                mgr.pStaff[1].iNowMoney = 2000; mgr.pStaff[1].iNowBank = 500;
                _fx.Clear();
                // Players are ranked by cash plus bank: P1 with 2,000 + 500 = 2,500 is first, and
                // P0 with 1,000 is second.
                monthly.Open();
                Assert.Equal(new[] { Loc.Get("monthly_title") + Loc.Get("monthly_rank", 1, "P1", "2,500") + Loc.Get("monthly_rank", 2, "P0", "1,000") }, _fx.Spoken);
            }
            finally { End(monthly); }
        }

        // ---------------- Rules ----------------

        [Fact]
        public void Claims_HigherPriorityScreenTakesTheKeyAndPassOnClaimsLetOthersThrough()
        {
            Battle(1);
            var stock = new uStock();
            var bank = new uBank();
            var msg = new uMessage();
            try
            {
                // The stock screen is opened after the bank and takes the first Down; once it
                // closes, the bank gets the next Down.
                bank.Open();
                stock.Open();
                _fx.Frame(KeyCode.DownArrow);
                stock.Close();
                _fx.Frame(KeyCode.DownArrow);
                // With the help panel up, the bank (shop-style) swallows Escape...
                uGame.Instance.OnClickHelpShow();
                _fx.Frame(KeyCode.Escape);
                Assert.True(uGame.Instance.HelpPanel.gameObject.activeSelf);
                bank.Close();
                // ...while the message panel passes it on to the menu panels, which close help.
                msg.Open();
                _fx.Frame(KeyCode.Escape);
                Assert.False(uGame.Instance.HelpPanel.gameObject.activeSelf);
                // No uMessage pair is expected, so the Escape that closed help does not appear in
                // Got.
                Assert.Equal(new[] { ("uStock", eTouchType.Up, eJoyType.Down), ("uBank", eTouchType.Up, eJoyType.Down), ("uBank", eTouchType.Back, eJoyType.Escape) }, Got);
            }
            finally { End(stock, bank, msg); }
        }

        [Theory]
        [InlineData("uCardUse")] [InlineData("uGuide")] [InlineData("uPopupGame")] [InlineData("uPopup")]
        [InlineData("uMinimap")] [InlineData("uMinigame")] [InlineData("uStock")] [InlineData("uStockTrade")]
        [InlineData("uBank")] [InlineData("uStore")] [InlineData("uShopNpc")] [InlineData("uLotto")]
        [InlineData("uMagic")] [InlineData("uCardDis")] [InlineData("uBuild")] [InlineData("uMessage")]
        [InlineData("uMessageBoss")] [InlineData("uMessageAssets")] [InlineData("uFinish")] [InlineData("uConfig")]
        [InlineData("uHelp")] [InlineData("uSave")] [InlineData("uLoad")]
        public void ButtonNav_YieldsToEveryListedScreen(string name)
        {
            var mgr = Battle(1);
            mgr.pStaff[0].iStep = Step.sShowButton;
            // The screen is built from its type name in the Assembly-CSharp assembly. With the
            // step at sShowButton, the Down pressed while the screen is open must not reach the
            // bar. So exactly one nav_dice line is expected, and it is the last.
            var screen = (BaseUIAction)Activator.CreateInstance(Type.GetType(name + ", Assembly-CSharp"));
            try
            {
                screen.Open();
                _fx.Clear();
                _fx.Frame(KeyCode.DownArrow);
                screen.Close();
                _fx.Frame(KeyCode.DownArrow); // the screen closed: the bar takes it
                Assert.Single(_fx.Spoken, s => s == Loc.Get("game.nav_dice"));
                Assert.Equal(Loc.Get("game.nav_dice"), _fx.Spoken.Last());
            }
            finally { End(screen); }
        }

        [Fact]
        public void JunctionSelect_TakesArrowsFromMinusOneAndButtonNavBelow()
        {
            var mgr = Battle(1);
            try
            {
                mgr.pStaff[0].iStep = Step.sShowButton;
                uGame.Instance.iNowSelectArrow = -1;
                _fx.Wait(0.4f);
                _fx.Clear();
                // At arrow -1, Down and Enter go to uGame as touch events. Left gives one spoken
                // line. At -2, Down is button navigation and speaks the dice button.
                _fx.Frame(KeyCode.DownArrow);
                _fx.Frame(KeyCode.Return);
                _fx.Frame(KeyCode.LeftArrow); // not a junction key: DefaultBattle browses
                Assert.Equal(new[] { ("uGame", eTouchType.Up, eJoyType.Down), ("uGame", eTouchType.Back, eJoyType.Enter) }, Got);
                Assert.Single(_fx.Spoken); // only the browse line
                uGame.Instance.iNowSelectArrow = -2;
                _fx.Clear();
                _fx.Frame(KeyCode.DownArrow);
                Assert.Equal(new[] { Loc.Get("game.nav_dice") }, _fx.Spoken);
            }
            finally { End(); }
        }

        [Theory]
        [InlineData(Grid.CashPositive, "land_get_money")] [InlineData(Grid.CashNegative, "land_lose_money")]
        [InlineData(Grid.Bank, "land_bank")] [InlineData(Grid.Building, "land_shop")] [InlineData(Grid.GiveBonus, "land_letou")]
        [InlineData(Grid.Stock, "land_card")] [InlineData(Grid.Arrow, "land_move")]
        [InlineData(Grid.BackJail, "land_prison")] [InlineData(Grid.GotoHospital, "land_hospital")]
        [InlineData(Grid.Magic, "land_magic")] [InlineData(Grid.News, "land_news")] [InlineData(Grid.MiniGame, "land_minigame")]
        [InlineData(Grid.ComeBackStart, null)] [InlineData(Grid.Home, "")]
        [InlineData(Grid.Ground, "land_ground_own")] [InlineData(Grid.Ground2, "land_ground_free")]
        public void Landing_NamesTheSquareByGridType(Grid type, string key)
        {
            var mgr = Battle(1);
            try
            {
                mgr.iPrice = 150;
                mgr.iMapID = 3;
                BattleMgr.Base.SetGrid(7, type, 2);
                // Only land_ground_own needs player 0 to own square 7.
                if (key == "land_ground_own") BattleMgr.Base.SetOwner(7, 0);
                var s = mgr.pStaff[0];
                s.iPos = 7;
                _fx.Clear();
                s.CheckEndPos();
                var street = DataManager.Instance.Map_GetStreetName(3, 7);
                // A null key expects the type name and a stop mark, and an empty key expects
                // silence. Ground keys take the street name; the other keys take 300, twice the
                // price index of 150.
                var expected = key == null ? Tips(type) + "。" : key == "" ? null : Loc.Get(key, key.StartsWith("land_ground") ? (object)street : 300);
                Assert.Equal(expected == null ? new string[0] : new[] { expected }, _fx.Spoken);
            }
            finally { End(); }
        }

        [Fact]
        public void Teleport_PrefixOnlyForCurrentPlayerAndKeptPastSilentSquares()
        {
            var mgr = Battle(2);
            try
            {
                BattleMgr.Base.SetGrid(1, Grid.Home);
                BattleMgr.Base.SetGrid(2, Grid.Bank);
                BattleMgr.Base.SetGrid(3, Grid.Magic);
                var p0 = mgr.pStaff[0];
                _fx.Clear();
                // Expected order: Magic, then teleport_start, then the prefix joined to the bank
                // line (the Home landing between them is silent), then plain Magic once the prefix
                // is used.
                mgr.pStaff[1].Transform(true, 2, 0, true, true); // another player: silent, no prefix
                p0.iPos = 3;
                p0.CheckEndPos();
                p0.Transform(true, 1, 0, true, true);
                p0.CheckEndPos();                                 // Home: silent, the prefix waits
                p0.iPos = 2;
                p0.CheckEndPos();
                p0.iPos = 3;
                p0.CheckEndPos();                                 // used up
                Assert.Equal(new[] { Loc.Get("land_magic"), Loc.Get("teleport_start"), Loc.Get("land_teleport_prefix") + Loc.Get("land_bank"), Loc.Get("land_magic") }, _fx.Spoken);
            }
            finally { End(); }
        }
    }
}
