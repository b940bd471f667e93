/*
 * Drives the mod's speech for card use and targeting, discard, the card and NPC shops, the build
 * menu, the lottery, magic, the bank and stocks. Each test builds a battle with Battle, opens the
 * game screen directly, then calls its select and click methods or feeds key frames through the
 * shared ModFixture. It compares the fixture's Spoken list with the expected Loc strings. Speech
 * is cleared just before the step under test, and each finally calls End to close the screens and
 * null the static battle singletons, so the next test in the "Mod" collection starts without a
 * battle.
 */
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Richman11Accessibility.Tests
{
    /// <summary>Jobs F1-F11: card use, card target, discard, shops, build, lottery, magic, bank, stocks.</summary>
    [Collection("Mod")]
    public class ShopTests
    {
        /// <summary>
        /// The shared fixture; its Clear empties the recorded speech for every test class in the
        /// collection, since the lists behind it are static.
        /// </summary>
        private readonly ModFixture _fx;

        public ShopTests(ModFixture fx) { _fx = fx; }

        /// <summary>A battle of count players named P0, P1, ...; player 0's turn.</summary>
        private static BattleMgr Battle(int count)
        {
            // StartBattle makes the manager; the loop then overwrites each player's name and id.
            var mgr = BattleMgr.StartBattle(count);
            for (int i = 0; i < count; i++)
            {
                mgr.pStaff[i].sName = "P" + i;
                mgr.pStaff[i].iStaffID = 900 + i;
                // The text registered under "Staff_GetName:" plus the id makes lookups by staff id
                // give the same name as sName; with count 2 that is P0 for 900 and P1 for 901.
                DataManager.SetText("Staff_GetName:" + (900 + i), "P" + i);
            }
            return mgr;
        }

        private static void End(params BaseUIAction[] screens)
        {
            // Null entries are skipped, so a finally can pass screens that were never created when
            // an earlier step threw.
            foreach (var s in screens) if (s != null && s.IsOpen) s.Close();
            BattleScene.Instance = null;
            BattleMgr.Instance = null;
            BattleMgr.Base = null;
        }

        private static string Card(int id) => DataManager.Instance.Card_GetName(id);
        private static string Desc(int id) => DataManager.Instance.Card_GetCardDesc(id, 0);
        /// <summary>
        /// Turns a value in hundredths into two decimals: 1234 gives "12.34" and 250 gives "2.50".
        /// </summary>
        private static string Pct(int v) => (v / 100f).ToString("F2");

        // ---------------- F1 ----------------

        [Fact]
        public void F1_CardUseResultSpeaksBlockedTargetAndSelf()
        {
            Battle(2);
            try
            {
                _fx.Clear();
                var mgr = BattleCardMgr.Instance;
                // The first call speaks player 0 using card 5 on player 1; the repeat of that
                // exact line on the next call adds nothing.
                mgr.UseCard(5, 0, 0, new sCardTarget { iTargetStaff = 1 }, true);
                mgr.UseCard(5, 0, 0, new sCardTarget { iTargetStaff = 1 }, true); // same line: dropped
                mgr.UseCard(5, 0, 0, new sCardTarget { iTargetStaff = 0 }, true);
                // With iNoEff set, this call gives the blocked line naming P1, and the call after
                // it, with card 6 and a false last argument, adds no line, so three lines are
                // expected from five calls.
                mgr.UseCard(5, 0, 1, new sCardTarget { iNoEff = 1, iTargetStaff = 0 }, true);
                mgr.UseCard(6, 0, 1, new sCardTarget(), false);
                Assert.Equal(new[]
                {
                    Loc.Get("card_used_target", "P0", "P1", Card(5)),
                    Loc.Get("card_used_self", "P0", Card(5)),
                    Loc.Get("card_blocked", "P1", Card(5)),
                }, _fx.Spoken);
            }
            finally
            {
                End();
                // The static last-announced line outlives the test; resetting it keeps a later
                // test that produces the same text from having it dropped as a repeat.
                Traverse.Create(typeof(CardHandler)).Field("_lastCardUsedAnnounce").SetValue("");
            }
        }

        // ---------------- F2 ----------------

        /// <summary>Squares 3 (street Elm, P1's, level 2, P0 on it), 7 (bank) and 9 (shop).</summary>
        private static BattleMgr GridBattle()
        {
            var mgr = Battle(2);
            BattleMgr.Base.SetGrid(3, BattleMgr.eGridType.Land, 0);
            BattleMgr.Base.SetStreet(0, "Elm");
            BattleMgr.Base.SetOwner(3, 1, 2);
            BattleMgr.Base.SetGrid(7, BattleMgr.eGridType.sBank);
            BattleMgr.Base.SetGrid(9, BattleMgr.eGridType.sShop);
            // Standing player 0 on square 3 is what adds the card_use_on_grid part to Square3Id.
            mgr.pStaff[0].iPos = 3;
            return mgr;
        }

        private static uCardUse OpenCardUse(int usetype, params int[] grids)
        {
            var ui = new uCardUse { iCardID = 5, usetype = usetype };
            // The order in which squares are added is the order the arrow keys walk them.
            foreach (int g in grids) ui.AddTargetGrid(g);
            ui.Open();
            return ui;
        }

        /// <summary>
        /// The default reading order, joined with a full-width comma: number with street, owner,
        /// level, then who stands there.
        /// </summary>
        private static string Square3Id() => string.Join("，", Loc.Get("card_grid_id_full", 3, "Elm"),
            Loc.Get("card_grid_owner", "P1"), Loc.Get("card_grid_lv2"), Loc.Get("card_use_on_grid", "P0"));

        /// <summary>
        /// A square with no owner or street speaks only its number and the name given by
        /// GetGridNamePublic.
        /// </summary>
        private static string Other(int pos) => Loc.Get("card_grid_id_full", pos, BattleMenuHandler.GetGridNamePublic(pos));

        [Fact]
        public void F2_CardTargetScreenHintSquaresPlayersAndGods()
        {
            GridBattle();
            uCardUse grid = null, player = null, god = null;
            try
            {
                _fx.Clear();
                grid = OpenCardUse(0, 3, 7);
                Assert.Empty(_fx.Spoken); // the hint waits a moment
                _fx.Wait(0.2f);
                _fx.Frame(KeyCode.RightArrow);
                // After the 0.2 s wait the hint gives the card and the count of 2 squares, and the
                // first Right press speaks square 3 and selects it.
                Assert.Equal(new[] { Loc.Get("card_use_grid", Card(5), 2), Square3Id() }, _fx.Spoken);
                Assert.Equal(3, grid.iSelectGrid);
                grid.Close();

                _fx.Clear();
                player = OpenCardUse(2);
                _fx.Wait(0.2f);
                player.SetPlayerSelect(1);
                player.Close();

                god = OpenCardUse(9);
                // Selecting a god speaks its name and note joined by "。", with note index -1.
                god.AddGod(4);
                _fx.Wait(0.2f);
                god.SetGodSelect(0);
                Assert.Equal(new[]
                {
                    Loc.Get("card_use_player", Card(5)), "P1", Loc.Get("card_use_god", Card(5)),
                    DataManager.Instance.Npc_GetName(4) + "。" + DataManager.Instance.Npc_GetNote(4, -1),
                }, _fx.Spoken);
            }
            finally { End(grid, player, god); }
        }

        [Fact]
        public void CardTargetGridWrapsBothWays()
        {
            GridBattle();
            var ui = OpenCardUse(7, 3, 7, 9);
            try
            {
                _fx.Wait(0.2f);
                _fx.Clear();
                // The squares are 3, 7, 9 in that order. Left, Left, Right, Down give 3, then 9,
                // then 3, then 7, so Down steps forward like Right and both ways wrap.
                _fx.Frame(KeyCode.LeftArrow);  // first press: first square, whatever the way
                _fx.Frame(KeyCode.LeftArrow);  // back from the first: the last
                _fx.Frame(KeyCode.RightArrow); // on from the last: the first
                _fx.Frame(KeyCode.DownArrow);
                Assert.Equal(new[] { Square3Id(), Other(9), Square3Id(), Other(7) }, _fx.Spoken);
                Assert.Equal(7, ui.iSelectGrid);
            }
            finally { End(ui); }
        }

        [Fact]
        public void CardTargetTabSwitchesReadOrder()
        {
            GridBattle();
            var ui = OpenCardUse(3, 3);
            try
            {
                _fx.Wait(0.2f);
                _fx.Clear();
                // Tab switches to the state order, which reverses the parts: level, owner, street,
                // the bare number, then the player on it; the second Tab switches back to the id
                // order.
                _fx.Frame(KeyCode.Tab);
                _fx.Frame(KeyCode.RightArrow);
                _fx.Frame(KeyCode.Tab);
                Assert.Equal(new[]
                {
                    Loc.Get("card_use_mode", Loc.Get("card_use_mode_state")),
                    string.Join("，", Loc.Get("card_grid_lv2"), Loc.Get("card_grid_owner", "P1"), "Elm",
                        Loc.Get("card_grid_id_only", 3), Loc.Get("card_use_on_grid", "P0")),
                    Loc.Get("card_use_mode", Loc.Get("card_use_mode_id")),
                }, _fx.Spoken);
            }
            finally { End(ui); Traverse.Create(typeof(CardUseHandler)).Field("_announceMode").SetValue(0); }
        }

        [Fact]
        public void CardTargetEmptyGridListAsksConfirmAndLeavesArrowsToGame()
        {
            GridBattle();
            _fx.Clear();
            var ui = OpenCardUse(0);
            try
            {
                _fx.Wait(0.2f);
                // With no target squares the arrow gives the confirm prompt instead, and
                // iSelectGrid stays -1.
                _fx.Frame(KeyCode.RightArrow);
                Assert.Equal(new[] { Loc.Get("card_use_confirm", Card(5)) }, _fx.Spoken);
                Assert.Equal(-1, ui.iSelectGrid);
            }
            finally { End(ui); }
        }

        // ---------------- F3 ----------------

        [Fact]
        public void F3_DiscardScreenSpeaksNeedSelectionAndDone()
        {
            var mgr = Battle(1);
            var staff = mgr.pStaff[0];
            // Three cards against a maximum of 2 means one must go, so the hint says 1 and names
            // the first card.
            staff.iMaxCard = 2;
            staff.pNowCardBagList = new List<int> { 11, 12, 13 };
            var ui = new uCardDis();
            try
            {
                _fx.Clear();
                ui.Open(staff);
                // Index 1 is spoken 1-based as card 2 (card 12), still with 1 to discard; clicking
                // it then gives the done line.
                ui.SetSelect(1);
                ui.OnClickCard(1);
                Assert.Equal(new[]
                {
                    Loc.Get("card_dis_hint", 1, Card(11)),
                    Loc.Get("card_dis_select", 2, Card(12), 1),
                    Loc.Get("card_dis_done"),
                }, _fx.Spoken);
            }
            finally { End(ui); }
        }

        // ---------------- F4 ----------------

        private static uStore OpenStore(int money)
        {
            var mgr = Battle(1);
            mgr.pStaff[0].iNowMoney = money;
            mgr.pStaff[0].iMaxCard = 2;
            var ui = new uStore();
            // Each pair is a card id and its price.
            ui.Open(3, new[] { new[] { 10, 300 }, new[] { 11, 900 }, new[] { 12, 200 } });
            return ui;
        }

        [Fact]
        public void F4_CardShopSpeaksCashAndCards()
        {
            _fx.Clear();
            var ui = OpenStore(1000);
            try
            {
                ui.SetSelect(1);
                // Cash is spoken with thousands grouping; the hint is joined to the first card,
                // and SetSelect(1) reads card 11 at 900.
                Assert.Equal(new[]
                {
                    Loc.Get("store_hint", "1,000") + Loc.Get("store_card", Card(10), "300", Desc(10)),
                    Loc.Get("store_card", Card(11), "900", Desc(11)),
                }, _fx.Spoken);
            }
            finally { End(ui); }
        }

        [Fact]
        public void CardShopPurchaseBoughtNoMoneyAndFull()
        {
            var ui = OpenStore(1000);
            try
            {
                _fx.Clear();
                // Trace with 1000 cash and room for 2 cards: buying card 12 for 200 leaves 800 and
                // one card held.
                ui.OnClickBuy(2);  // 200: bought, one more allowed
                // Reselecting the card just bought reads it with the bought wording.
                ui.SetSelect(2);
                ui.OnClickBuy(1);  // 900 > 800
                // The 300 card still fits the cash and fills the second slot, so the full line
                // names it and the screen closes, as the IsOpen check shows.
                ui.OnClickBuy(0);  // 300: the last one
                Assert.Equal(new[]
                {
                    Loc.Get("store_bought", Card(12), 1),
                    Loc.Get("store_card_bought", Card(12), Desc(12)),
                    Loc.Get("store_no_money"),
                    Loc.Get("store_full", Card(10)),
                }, _fx.Spoken);
                Assert.False(ui.IsOpen);
            }
            finally { End(ui); }
        }

        // ---------------- F5 ----------------

        [Fact]
        public void F5_BuildMenuSpeaksCountAndButtons()
        {
            var ui = new uBuild();
            ui.AddUnit("House");
            // The unit added with false is not counted, so the hint says 2; index 2 still reaches
            // the third unit and speaks Park.
            ui.AddUnit("Hotel", false);
            ui.AddUnit("Park");
            try
            {
                _fx.Clear();
                ui.Open();
                ui.SetSelect(2);
                Assert.Equal(new[] { Loc.Get("build_hint", 2) + "House", "Park" }, _fx.Spoken);
            }
            finally { End(ui); }
        }

        // ---------------- F6 ----------------

        private static uShopNpc OpenShopNpc(int money)
        {
            var mgr = Battle(1);
            mgr.pStaff[0].iNowMoney = money;
            // Every card costs the single iPrice of 1000.
            var ui = new uShopNpc { cardlist = new[] { 20, 21, 22 }, iPrice = 1000 };
            ui.Open(mgr.pStaff[0]);
            return ui;
        }

        [Fact]
        public void F6_NpcShopSpeaksPriceCashAndCards()
        {
            _fx.Clear();
            var ui = OpenShopNpc(2500);
            try
            {
                ui.SetSelect(1);
                // The hint carries both the price and the cash, each grouped, followed by the
                // first card.
                Assert.Equal(new[]
                {
                    Loc.Get("shopnpc_hint", "1,000", "2,500") + Loc.Get("shopnpc_card", Card(20), Desc(20)),
                    Loc.Get("shopnpc_card", Card(21), Desc(21)),
                }, _fx.Spoken);
            }
            finally { End(ui); }
        }

        [Fact]
        public void NpcShopPurchaseBoughtNoMoneyAndFull()
        {
            var ui = OpenShopNpc(1500);
            try
            {
                _fx.Clear();
                // Trace with 1500 cash: card 20 is bought for 1000, leaving 500.
                ui.OnClickBuy(0);
                ui.SetSelect(1);
                // Back on index 0, card 20 is read with the bought wording.
                ui.SetSelect(0);
                ui.OnClickBuy(1);                   // 500 left
                ui.staffinfo.iNowMoney = 1000;
                // With cash raised to 1000, this attempt gives buy_full, not a purchase, after the
                // one card already bought.
                ui.OnClickBuy(2);                   // second card
                Assert.Equal(new[]
                {
                    Loc.Get("shopnpc_buy_success", Card(20)),
                    Loc.Get("shopnpc_card", Card(21), Desc(21)),
                    Loc.Get("shopnpc_card_bought", Card(20), Desc(20)),
                    Loc.Get("shopnpc_no_money"),
                    Loc.Get("shopnpc_buy_full"),
                }, _fx.Spoken);
            }
            finally { End(ui); }
        }

        // ---------------- F7 ----------------

        [Fact]
        public void F7_LotteryVoteSpeaksPrizeNumbersAndResult()
        {
            var mgr = Battle(2);
            mgr.pStaff[0].iNowMoney = 500;
            // A vote screen with a 5000 prize and a price of 100; the data entry marks number 3 as
            // taken.
            var ui = new uLotto { iType = 1, iMoney = 5000, iPrice = 100, data = new Dictionary<int, int> { { 3, 1 } } };
            try
            {
                _fx.Clear();
                ui.Open();
                // Indexes are 0-based and numbers 1-based: index 2 is the taken number 3 and index
                // 3 is number 4.
                ui.SetSelect(2);
                ui.SetSelect(3);
                ui.OnClickNum(3);
                mgr.pStaff[0].iNowMoney = 0;
                // With cash at 0, the vote after the successful one on 4 gives the no-money line.
                ui.OnClickNum(4);
                Assert.Equal(new[]
                {
                    Loc.Get("lotto_vote_hint", "5,000"), Loc.Get("lotto_num_taken", 3), Loc.Get("lotto_num", 4),
                    Loc.Get("lotto_vote_success", 4), Loc.Get("lotto_vote_no_money"),
                }, _fx.Spoken);
            }
            finally { End(ui); }
        }

        [Theory]
        [InlineData(false, 2, "P1")]  // normal battle: WinStaff is one past the index
        [InlineData(true, 1, "P1")]   // boss battle: WinStaff is the index
        [InlineData(false, -1, null)] // nobody won
        [InlineData(false, 5, null)]  // an index the board does not hold
        public void LotteryDrawNamesWinner(bool boss, int winStaff, string winner)
        {
            var mgr = Battle(2);
            mgr.bBoss = boss;
            var ui = new uLotto { iType = 0, iNum = 7, iMoney = 3000, WinStaff = winStaff };
            try
            {
                _fx.Clear();
                ui.Open();
                // For -1 and for 5, which is past the two players, the no-winner text stands in
                // for the name.
                Assert.Equal(new[] { Loc.Get("lotto_win_hint", 7, "3,000", winner ?? Loc.Get("lotto_no_winner")) }, _fx.Spoken);
            }
            finally { End(ui); }
        }

        // ---------------- F8 ----------------

        [Fact]
        public void F8_MagicSpeaksButtonsPickAndGained()
        {
            var ui = new uMagic
            {
                showUnit = new[] { "Fire", "Ice", "Wind" }.Select(label =>
                {
                    var go = new GameObject(label);
                    // Each button gets a child called "Text" holding its label, which is what the
                    // handler reads.
                    go.transform.Add("Text").gameObject.AddComponent<Text>().text = label;
                    return go;
                }).ToArray()
            };
            // Registers the text that the gained-magic line is expected to read.
            DataManager.SetText("GetText:86", "Frost");
            try
            {
                _fx.Clear();
                ui.Open();
                ui.SetSelect(1);
                // Clicking tag 2 speaks the selected type, Wind.
                ui.OnClickTag(2);
                ui.iShowStep = 5;
                _fx.Frame();
                // Only after step 6 with a find type set, and two more frames, is the gained line
                // with Frost spoken.
                ui.iMagicFindType = 2;
                ui.iShowStep = 6;
                _fx.Frame();
                _fx.Frame();
                Assert.Equal(new[]
                {
                    Loc.Get("magic_hint") + "Fire", "Ice", Loc.Get("magic_type_selected", "Wind"), Loc.Get("magic_got", "Frost"),
                }, _fx.Spoken);
            }
            finally { End(ui); _fx.Frame(); }
        }

        // ---------------- F9 ----------------

        private static uBank OpenBank()
        {
            var mgr = Battle(1);
            mgr.pStaff[0].iNowMoney = 12000;
            mgr.pStaff[0].iNowBank = 3500;
            var ui = new uBank();
            // Open with mode 0 and this staff; after it the withdraw words are used.
            ui.Open(0, mgr.pStaff[0]);
            return ui;
        }

        [Fact]
        public void F9_BankSpeaksBalancesKeysAmountAndConfirm()
        {
            _fx.Clear();
            var ui = OpenBank();
            try
            {
                // Key 7 speaks "7"; the amount and the confirm both use the short withdraw word
                // and the grouped sum.
                ui.SetSelect(7);
                ui.SetMoney(500);
                ui.OnClickConfirm();
                Assert.Equal(new[]
                {
                    Loc.Get("bank_hint", "12,000", "3,500"), "7",
                    Loc.Get("bank_amount", Loc.Get("bank_withdraw_short"), "500"),
                    Loc.Get("bank_confirm", Loc.Get("bank_withdraw_short"), "500"),
                }, _fx.Spoken);
                // LastHint keeps the opening hint, with the balances 12,000 and 3,500.
                Assert.Equal(Loc.Get("bank_hint", "12,000", "3,500"), Tolk.LastHint);
            }
            finally { End(ui); }
        }

        [Fact]
        public void BankAndStockKeypadLabels()
        {
            var bank = OpenBank();
            BattleMgr.Instance.SetStock(0, "Alpha", 100, 0);
            var trade = new uStockTrade();
            trade.Open(0);
            try
            {
                _fx.Clear();
                // Fifteen selections give fourteen lines: digits 0-9, then delete, all, confirm
                // and "00".
                for (int i = 0; i <= 14; i++) bank.SetSelect(i);
                var digits = Enumerable.Range(0, 10).Select(i => i.ToString());
                Assert.Equal(digits.Concat(new[]
                    { Loc.Get("bank_btn_delete"), Loc.Get("bank_btn_all"), Loc.Get("bank_btn_confirm"), "00" }), _fx.Spoken);

                _fx.Clear();
                // Fourteen selections give the ten digits and delete, all and confirm, thirteen
                // lines; the stock keypad has no "00".
                for (int i = 0; i <= 13; i++) trade.SetSelect(i);
                Assert.Equal(digits.Concat(new[]
                    { Loc.Get("stock_btn_delete"), Loc.Get("stock_btn_all"), Loc.Get("stock_btn_confirm") }), _fx.Spoken);
            }
            finally { End(bank, trade); }
        }

        [Fact]
        public void BankAndStockModeWords()
        {
            var bank = OpenBank();
            BattleMgr.Instance.SetStock(0, "Alpha", 100, 0);
            // The second flag is false, so the sell mode entered by OnClickType(1) gets the
            // not-tradable suffix seen in the expected list.
            var trade = new uStockTrade { bBuyEnable = new[] { true, false } };
            trade.Open(0);
            try
            {
                _fx.Clear();
                bank.OnClickType(0);
                // In deposit mode the amount and the confirm use the short deposit word.
                bank.SetMoney(20);
                bank.OnClickConfirm();
                bank.OnClickType(1);
                bank.SetMoney(20);
                trade.OnClickType(1);
                trade.OnClickType(0);
                string dep = Loc.Get("bank_deposit_short");
                Assert.Equal(new[]
                {
                    Loc.Get("bank_deposit"), Loc.Get("bank_amount", dep, "20"), Loc.Get("bank_confirm", dep, "20"),
                    Loc.Get("bank_withdraw"), Loc.Get("bank_amount", Loc.Get("bank_withdraw_short"), "20"),
                    Loc.Get("stock_sell_mode") + "。当前不可交易", Loc.Get("stock_buy_mode"),
                }, _fx.Spoken);
            }
            finally { End(bank, trade); }
        }

        // ---------------- F10 ----------------

        private static BattleMgr StockBattle()
        {
            var mgr = Battle(2);
            // Price and change are in hundredths. A change of 1000 is read as limit up and -1000
            // as limit down; any other change is read as a percentage, here "2.50%".
            mgr.SetStock(0, "Alpha", 1234, 250);
            mgr.SetStock(1, "Beta", 500, 1000);
            mgr.SetStock(2, "Gamma", 300, -1000);
            // Player 0 holds 20 Beta shares, the number read in Beta's row, and 8000 in the bank.
            mgr.pStaff[0].pStockNum = new[] { 0, 20, 0 };
            mgr.pStaff[0].iNowBank = 8000;
            mgr.pStaff[0].iStep = BattleBaseInfo.eStepType.eStock;
            return mgr;
        }

        [Fact]
        public void F10_StockListSpeaksHintAndRowOnArrows()
        {
            StockBattle();
            var ui = new uStock();
            try
            {
                _fx.Clear();
                // Open speaks only the hint. Down, Down, Down reads Beta, then Gamma, then nothing
                // at the bottom; Up, Up, Up reads Beta, then Alpha, then nothing at the top.
                ui.Open();
                // Down past the last row, then Up past the top: silent at either end.
                foreach (var key in new[] { KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.DownArrow, KeyCode.UpArrow, KeyCode.UpArrow, KeyCode.UpArrow })
                    _fx.Frame(key);
                string beta = Loc.Get("stock_info", "Beta", Pct(500), Loc.Get("stock_limit_up"), 20);
                Assert.Equal(new[]
                {
                    Loc.Get("stock_hint"), beta, Loc.Get("stock_info", "Gamma", Pct(300), Loc.Get("stock_limit_down"), 0),
                    beta, Loc.Get("stock_info", "Alpha", Pct(1234), Pct(250) + "%", 0),
                }, _fx.Spoken);
                Assert.Equal(Loc.Get("stock_hint"), Tolk.LastHint);
            }
            finally { End(ui); }
        }

        // ---------------- F11 ----------------

        [Fact]
        public void F11_StockTradeSpeaksHintModeKeysAmountAndResult()
        {
            StockBattle();
            var ui = new uStockTrade();
            try
            {
                _fx.Clear();
                // The trade hint for Beta carries its price, its limit-up word, the 20 held and
                // the bank sum of 8,000.
                ui.Open(1);
                ui.OnClickType(1);
                // Index 11 is the all button; the amount of 5 then sells, leaving 15 of the 20
                // shares.
                ui.SetSelect(11);
                ui.SetMoney(5);
                ui.OnClickConfirm();
                Assert.Equal(new[]
                {
                    Loc.Get("stock_trade_hint", "Beta", Pct(500), Loc.Get("stock_limit_up"), 20, "8,000"),
                    Loc.Get("stock_sell_mode"), Loc.Get("stock_btn_all"), Loc.Get("stock_amount", 5),
                    Loc.Get("stock_sell_success", 5),
                }, _fx.Spoken);
                Assert.Equal(15, BattleMgr.Instance.pStaff[0].pStockNum[1]);
            }
            finally { End(ui); }
        }

        [Theory]
        [InlineData(0, 0, true, 0, "stock_fail_zero")]
        [InlineData(5, 0, true, 0, "stock_fail_not_turn")]     // another player's turn (iNowStaff 1)
        [InlineData(5, 0, false, 1, "stock_fail_limit_up")]
        [InlineData(5, 1, false, 2, "stock_fail_limit_down")]
        [InlineData(5, 1, false, 0, "stock_fail_no_stock")]
        [InlineData(5, 0, false, 0, "stock_fail_disabled")]
        public void StockTradeFailures(int number, int buy, bool enabled, int stock, string key)
        {
            var mgr = StockBattle();
            // Only this row moves the turn to player 1.
            if (key == "stock_fail_not_turn") mgr.iNowStaff = 1;
            var ui = new uStockTrade();
            try
            {
                ui.Open(stock);
                ui.iBuy = buy;
                ui.bBuyEnable = new[] { enabled, enabled };
                ui.iNumber = number;
                // Speech is cleared after Open and the field changes, so only the confirm's one
                // line is compared.
                _fx.Clear();
                ui.OnClickConfirm();
                Assert.Equal(new[] { Loc.Get(key) }, _fx.Spoken);
            }
            finally { End(ui); }
        }
    }
}
