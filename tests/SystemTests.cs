/*
 * Tests key mapping, speech, hover, loading, popups, settings and code entry through ModFixture,
 * which drives frames with keys, advances time and captures spoken text and log lines. The static
 * constructor patches GameManager.Game_TouchEvent and uGame.CheckTouchEvent so that every touch
 * the mod sends is appended to a static list. Each test clears the list before acting and compares
 * it afterwards. Tests in the Mod collection run one at a time under xUnit, which keeps these
 * lists and the shared static state in order. That state includes Main.DebugMode,
 * DebugLogger.VerboseMode, the Tolk history and DataManager.CurLang, and tests restore it in
 * finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Richman11Accessibility.Tests
{
    /// <summary>Jobs C2-C15 (speech keys, keyboard, hover, loading, achievements, popups, settings,
    /// code entry) and the rules they rest on.</summary>
    [Collection("Mod")]
    public class SystemTests
    {
        /// <summary>
        /// Fixture shared across the Mod collection; its captured speech and log persist between
        /// tests until Clear is called.
        /// </summary>
        private readonly ModFixture _fx;

        /// <summary>Every Game_TouchEvent (type, key) and uGame.CheckTouchEvent the mod sends.</summary>
        private static readonly List<(eTouchType, eJoyType)> Touches = new List<(eTouchType, eJoyType)>();
        /// <summary>
        /// Calls reaching uGame.CheckTouchEvent are kept apart from Touches, so battle tests can
        /// tell what arrived at the battle screen.
        /// </summary>
        private static readonly List<(eTouchType, eJoyType)> GameTouches = new List<(eTouchType, eJoyType)>();

        /// <summary>
        /// Runs once for the type, and the patches stay in place for the rest of the run.
        /// </summary>
        static SystemTests()
        {
            var h = new Harmony("Richman11Accessibility.Tests.System");
            h.Patch(AccessTools.Method(typeof(GameManager), nameof(GameManager.Game_TouchEvent)),
                prefix: new HarmonyMethod(typeof(SystemTests), nameof(Touch_Prefix)));
            h.Patch(AccessTools.Method(typeof(uGame), nameof(uGame.CheckTouchEvent)),
                postfix: new HarmonyMethod(typeof(SystemTests), nameof(GameTouch_Postfix)));
        }

        /// <summary>
        /// Harmony binds patch arguments by parameter name, so Msg/Sel here and type/state below
        /// must match the names on the patched methods.
        /// </summary>
        private static void Touch_Prefix(eTouchType Msg, eJoyType Sel) => Touches.Add((Msg, Sel));
        private static void GameTouch_Postfix(eTouchType type, eJoyType state) => GameTouches.Add((type, state));

        public SystemTests(ModFixture fx) { _fx = fx; }

        /// <summary>
        /// Returns the text after the first "]: " in the newest log line that holds a history
        /// marker; the count of 2 keeps any later "]: " in the text. Last throws if no such line
        /// exists, so the caller must enable VerboseMode first.
        /// </summary>
        private string Replayed() => _fx.Log.Last(l => l.Contains("历史[")).Split("]: ", 2)[1];

        /// <summary>A two-player battle with the battle screen open; cleared afterwards.</summary>
        private void InBattle(Action<BattleMgr, uGame> body)
        {
            var prevGame = uGame.Instance;
            var prevBase = BattleMgr.Base;
            var mgr = BattleMgr.StartBattle(2);
            var game = new uGame();
            game.Open();
            try { body(mgr, game); }
            finally
            {
                game.Close();
                uGame.Instance = prevGame;
                BattleScene.Instance = null;
                BattleMgr.Instance = null;
                BattleMgr.Base = prevBase;
            }
        }

        [Fact]
        public void C2_F1RepeatsHintPageKeysBrowseHistory()
        {
            // A hint followed by an ordinary line: F1 must repeat the hint, not the latest line
            // spoken.
            Tolk.OutputHint("测试提示");
            Tolk.Output("别的话");
            _fx.Clear();
            _fx.Frame(KeyCode.F1);
            Assert.Equal(new[] { "测试提示" }, _fx.Spoken);

            // The first PageUp replays the newest entry and the second steps back one to 别的话.
            // PageDown moves forward again, and none of these replays reaches the Spoken capture.
            DebugLogger.VerboseMode = true;
            try
            {
                _fx.Frame(KeyCode.PageUp);
                Assert.Equal("测试提示", Replayed());
                _fx.Frame(KeyCode.PageUp);
                Assert.Equal("别的话", Replayed());
                _fx.Frame(KeyCode.PageDown);
                Assert.Equal("测试提示", Replayed());
                Assert.Equal(new[] { "测试提示" }, _fx.Spoken); // replays are not spoken anew through Output
            }
            finally { DebugLogger.VerboseMode = false; Tolk.HistoryExit(); }
        }

        [Fact]
        public void C3_KeysBecomeTouchEventsAndEscapeCancelsBankPopup()
        {
            // Expected touch for each key. Up and Down differ in touch type (BEGIN against END),
            // and G and E both map to Joy_R.
            var expected = new (KeyCode, eTouchType, eJoyType)[]
            {
                (KeyCode.UpArrow, eTouchType.BEGIN, eJoyType.Joy_ScrollTop),
                (KeyCode.DownArrow, eTouchType.END, eJoyType.Joy_ScrollBottom),
                (KeyCode.LeftArrow, eTouchType.BEGIN, eJoyType.Joy_ScrollLeft),
                (KeyCode.RightArrow, eTouchType.BEGIN, eJoyType.Joy_ScrollRight),
                (KeyCode.Return, eTouchType.CLICK, eJoyType.Joy_Enter),
                (KeyCode.Escape, eTouchType.CLICK, eJoyType.Joy_Fail),
                (KeyCode.F, eTouchType.CLICK, eJoyType.Joy_Menu),
                (KeyCode.G, eTouchType.CLICK, eJoyType.Joy_R),
                (KeyCode.E, eTouchType.CLICK, eJoyType.Joy_R),
                (KeyCode.X, eTouchType.CLICK, eJoyType.Joy_X),
                (KeyCode.Q, eTouchType.CLICK, eJoyType.Joy_L),
                (KeyCode.C, eTouchType.CLICK, eJoyType.Space),
            };
            // The 0.4 s wait clears the 0.3 s Enter cooldown left by earlier Return presses, so
            // the Return row is not dropped.
            _fx.Wait(0.4f);
            foreach (var (key, type, joy) in expected)
            {
                Touches.Clear();
                _fx.Frame(key);
                Assert.Equal(new[] { (type, joy) }, Touches);
            }

            InBattle((mgr, game) =>
            {
                var bank = new uBank();
                var pop = new uPopup();
                bank.Open(3, mgr.pStaff[0]);
                // With a popup over the bank, Escape must close only the popup and send no touch
                // event at all.
                pop.Open(5, pop.SetPopupInfo(2, "存入？", "", null));
                try
                {
                    Touches.Clear();
                    _fx.Frame(KeyCode.Escape);
                    Assert.False(pop.IsOpen);
                    Assert.True(bank.IsOpen);
                    Assert.Empty(Touches);
                }
                finally { pop.Close(); bank.Close(); }
            });
        }

        [Fact]
        public void C4_EnterGuardRefusesUiSubmits()
        {
            int presses = 0;
            var button = new Button();
            button.onClick += () => presses++;
            var toggle = new Toggle();
            // Past the 0.5 s submit guard, both UI submits act: presses becomes 1 and the toggle
            // ends on.
            _fx.Wait(0.6f);
            button.OnSubmit(null);
            toggle.OnSubmit(null);
            Assert.Equal(1, presses);
            Assert.True(toggle.isOn);

            // Right after a Return frame, both submits are refused, so presses stays 1 and the
            // toggle keeps its state.
            _fx.Frame(KeyCode.Return);
            button.OnSubmit(null);
            toggle.OnSubmit(null);
            Assert.Equal(1, presses);
            Assert.True(toggle.isOn);

            var code = new uCode();
            code.Open(1);
            try
            {
                // Even past the guard, an open uCode refuses Button submits yet lets the Toggle
                // submit through, flipping isOn to false.
                _fx.Wait(0.6f);
                button.OnSubmit(null);
                Assert.Equal(1, presses); // Button submits are refused while uCode is open
                toggle.OnSubmit(null);
                Assert.False(toggle.isOn);
            }
            finally { code.Close(); }
        }

        [Fact]
        public void C5_SpaceSendsSpaceInMinigameAndRollsDiceAtHandDiceStep()
        {
            var mini = new uMinigame();
            mini.Open();
            try
            {
                Touches.Clear();
                _fx.Frame(KeyCode.Space);
                Assert.Equal(new[] { (eTouchType.CLICK, eJoyType.Space) }, Touches);
            }
            finally { mini.Close(); }

            InBattle((mgr, game) =>
            {
                GameTouches.Clear();
                // In battle, Space does nothing until the step of pStaff[0] is the hand-dice step;
                // then uGame receives a CLICK Joy_Enter.
                _fx.Frame(KeyCode.Space); // not at the hand-dice step: ignored
                Assert.Empty(GameTouches);
                mgr.pStaff[0].iStep = BattleBaseInfo.eStepType.eStep_TurnHandDice;
                _fx.Frame(KeyCode.Space);
                Assert.Equal(new[] { (eTouchType.CLICK, eJoyType.Joy_Enter) }, GameTouches);
            });
        }

        [Fact]
        public void C6_TabCyclesGridModeOpensMinimapOrMainMenuSettings()
        {
            var card = new uCardUse { usetype = 0 };
            card.Open();
            try
            {
                _fx.Clear();
                // Two presses cycle the grid through both modes. Contains ignores order, so only
                // the announcement of each mode is checked.
                _fx.Frame(KeyCode.Tab);
                _fx.Frame(KeyCode.Tab);
                Assert.Contains(Loc.Get("card_use_mode", Loc.Get("card_use_mode_state")), _fx.Spoken);
                Assert.Contains(Loc.Get("card_use_mode", Loc.Get("card_use_mode_id")), _fx.Spoken);
            }
            finally { card.Close(); }

            InBattle((mgr, game) =>
            {
                Touches.Clear();
                // During a battle, Tab is passed on as Joy_Tab instead of cycling modes.
                _fx.Frame(KeyCode.Tab);
                Assert.Equal(new[] { (eTouchType.CLICK, eJoyType.Joy_Tab) }, Touches);
            });

            var menu = new uMain();
            menu.Open();
            try
            {
                _fx.Clear();
                _fx.Frame(KeyCode.Tab);
                Assert.Equal(new[] { Loc.Get("main_menu_tab") }, _fx.Spoken);
            }
            finally { menu.Close(); }
        }

        [Fact]
        public void C7_VTogglesAutoModeAndSpeaksIt()
        {
            InBattle((mgr, game) =>
            {
                _fx.Clear();
                GameTouches.Clear();
                _fx.Frame(KeyCode.V);
                _fx.Frame(KeyCode.V);
                // Each V sends END Joy_Auto, and the announcement alternates on then off across
                // the two presses.
                Assert.Equal(new[] { (eTouchType.END, eJoyType.Joy_Auto), (eTouchType.END, eJoyType.Joy_Auto) }, GameTouches);
                Assert.Equal(new[] { Loc.Get("auto_on"), Loc.Get("auto_off") }, _fx.Spoken);
            });
        }

        [Fact]
        public void C8_F10F11OpenBankAndShopInDebugMode()
        {
            var bank = new uBank();
            var store = new uStore();
            InBattle((mgr, game) =>
            {
                // Two shop entries, each a pair of ints, so the opened store's card list must have
                // length 2.
                BattleMgr.Base.ShopCards = new[] { new[] { 1, 500 }, new[] { 2, 800 } };
                _fx.Frame(KeyCode.F10);
                Assert.False(bank.IsOpen); // debug mode off
                Main.DebugMode = true;
                try
                {
                    _fx.Frame(KeyCode.F10);
                    Assert.True(bank.IsOpen);
                    Assert.Same(mgr.pStaff[0], bank.staffinfo);
                    bank.Close();
                    _fx.Frame(KeyCode.F11);
                    Assert.True(store.IsOpen);
                    Assert.Equal(2, store.cardlist.Length);
                    store.Close();

                    // An iUIStaff of -1 means no current player: F10 and F11 then speak a refusal
                    // each instead of opening a screen.
                    mgr.iUIStaff = -1;
                    _fx.Clear();
                    _fx.Frame(KeyCode.F10);
                    _fx.Frame(KeyCode.F11);
                    Assert.Equal(new[] { "无法打开银行：无当前玩家", "无法打开商店：无当前玩家" }, _fx.Spoken);
                }
                finally { Main.DebugMode = false; bank.Close(); store.Close(); }
            });
        }

        [Fact]
        public void C9_DebugModeLogsUiAndScenes()
        {
            var screen = new uLoading { iOpenType = 1 };
            _fx.Clear();
            screen.Open();
            screen.Close();
            // With debug mode off, opening and closing a screen writes no UI log lines.
            Assert.DoesNotContain(_fx.Log, l => l.Contains("[UI OPEN]") || l.Contains("[UI CLOSE]"));

            Main.DebugMode = true;
            try
            {
                _fx.Mod.OnSceneWasLoaded(2, "c9scene");
                screen.Open();
                screen.Close();
                Assert.Contains("[STATE] --- Scene changed: c9scene ---", _fx.Log);
                // The open line also carries the layer, so only its start is compared; the close
                // line must match exactly.
                Assert.Contains(_fx.Log, l => l.StartsWith("[UI OPEN]  uLoading  layer=0"));
                Assert.Contains("[UI CLOSE] uLoading", _fx.Log);
            }
            finally { Main.DebugMode = false; }
        }

        [Fact]
        public void C10_PointerOverSelectableSpeaksItsLabel()
        {
            var start = new GameObject("btnStart").AddComponent<Button>();
            // The button's label comes from its tNormal/Text child. The toggle named Close has no
            // text, so its label comes from DataManager text 205.
            start.transform.Add("tNormal/Text").gameObject.AddComponent<Text>().text = "开始游戏";
            var close = new GameObject("Close").AddComponent<Toggle>();
            DataManager.SetText("GetText:205", "关闭");
            _fx.Clear();
            start.OnPointerEnter(null);
            start.OnPointerEnter(null); // same object again: silent
            close.OnPointerEnter(null);
            Assert.Equal(new[] { "开始游戏", "关闭" }, _fx.Spoken);
        }

        [Fact]
        public void C11_LoadingSpeaksHintTipsProgressMovieAndHealth()
        {
            var load = new uLoading { iOpenType = 11 };
            _fx.Clear();
            // Open types whose value ends in 1, as 11 does here, are silent; type 2 announces the
            // screen opening.
            load.Open(); // open type ending in 1: silent
            load.Close();
            load.iOpenType = 2;
            load.Open();
            try
            {
                load.pText = "小贴士：按F1重复提示";
                // The tip is spoken once the open screen's Update sees it. After iShowStep reaches
                // 40, the 5.1 s wait yields exactly one progress announcement.
                _fx.Wait(0.05f); // the open screen's Update runs each frame
                load.iShowStep = 40;
                _fx.Wait(5.1f);
            }
            finally { load.Close(); }
            Assert.Equal(new[] { Loc.Get("loading.open"), "小贴士：按F1重复提示", Loc.Get("loading.progress", 40) }, _fx.Spoken);

            _fx.Clear();
            try
            {
                // A movie is announced once while it keeps playing across frames. After a stop,
                // playing again announces it again, giving two announcements in all.
                ScenesManager.Instance.PlayMovie();
                _fx.Frame();
                _fx.Frame();
                ScenesManager.Instance.StopMovie();
                _fx.Frame();
                ScenesManager.Instance.PlayMovie();
                _fx.Frame();
            }
            finally { ScenesManager.Instance.StopMovie(); _fx.Frame(); }
            Assert.Equal(new[] { Loc.Get("loading.movie"), Loc.Get("loading.movie") }, _fx.Spoken);

            var health = new uHealth();
            // Title, text and tips are joined with 。 into one utterance when the health screen
            // opens.
            health.SetText("Title", "健康游戏忠告");
            health.SetText("Text", "抵制不良游戏");
            health.SetText("Tips", "适度游戏益脑");
            _fx.Clear();
            health.Open();
            health.Close();
            Assert.Equal(new[] { "健康游戏忠告。抵制不良游戏。适度游戏益脑" }, _fx.Spoken);
        }

        [Fact]
        public void C12_AchievementsSpeakCountAndItems()
        {
            var ach = new uAchieve();
            ach.AddUnit("初出茅庐", "1/1", true, "2024年完成");
            ach.AddUnit("富甲一方", "3/10", false, "");
            ach.AddUnit("地产大亨", "0/5", false, "");
            _fx.Clear();
            // Opening speaks the count hint and then the first entry in its completed form, which
            // includes the extra text.
            ach.Open();
            try
            {
                _fx.Frame(KeyCode.DownArrow);
                // The second of three entries maps to scroll position 1/(3-1) = 0.5.
                Assert.Equal(0.5f, ach.pScrollRect.verticalNormalizedPosition);
                _fx.Frame(KeyCode.DownArrow);
                // Down on the last entry does not wrap; it speaks the third entry again, and Up
                // then returns to the second.
                _fx.Frame(KeyCode.DownArrow); // at the end: the same entry again
                _fx.Frame(KeyCode.UpArrow);
            }
            finally { ach.Close(); }
            string second = Loc.Get("achieve_item", 2, "富甲一方", "3/10"), third = Loc.Get("achieve_item", 3, "地产大亨", "0/5");
            Assert.Equal(new[]
            {
                Loc.Get("achieve_hint", 3), Loc.Get("achieve_item_done", 1, "初出茅庐", "2024年完成"),
                second, third, third, second,
            }, _fx.Spoken);
        }

        [Fact]
        public void C13_PopupsReadTextAndActOnKeysAfterTheGuard()
        {
            DataManager.SetText("GetText:171", "确定");
            DataManager.SetText("GetText:172", "取消");
            bool sure = false;
            var pop = new uPopup();
            var pg = new uPopupGame();
            try
            {
                _fx.Clear();
                pop.Open(5, pop.SetPopupInfo(2, "确定要退出吗", "退出", () => sure = true));
                // Opening speaks title, text and buttons as one utterance; Said holds it, which is
                // why Spoken.Skip(1) below leaves only the arrow announcements.
                Assert.Equal("退出。确定要退出吗。" + Loc.Get("popup_buttons", "确定"), _fx.Said);
                // Return within the 0.4 s popup guard is dropped, so the popup must still be open.
                _fx.Frame(KeyCode.Return); // inside the 0.4 s guard: dropped
                Assert.True(pop.IsOpen);
                _fx.Frame(KeyCode.RightArrow);
                _fx.Frame(KeyCode.LeftArrow);
                _fx.Frame(KeyCode.RightArrow);
                Assert.Equal(new[] { "取消", "确定", "取消" }, _fx.Spoken.Skip(1));
                _fx.Wait(0.5f);
                _fx.Frame(KeyCode.Return);
                Assert.False(pop.IsOpen);
                // Return after the guard, with selection left on 取消, closes the popup without
                // calling onSure.
                Assert.False(sure);

                // A btnflag of 1 gives a single-button popup, announced with the confirm-only
                // phrase; Return then runs onSure and closes it.
                pg.pPopupInfo = new sPopupInfo { btnflag = 1, str = "获得奖励", onSure = () => sure = true };
                _fx.Clear();
                pg.Open();
                Assert.Equal("获得奖励。" + Loc.Get("popup_confirm_only"), _fx.Said);
                _fx.Wait(0.5f);
                _fx.Frame(KeyCode.Return);
                Assert.True(sure);
                Assert.False(pg.IsOpen);
            }
            finally { pop.Close(); pg.Close(); }
        }

        [Fact]
        public void C14_SettingsSpeakHintOptionsAndVolume()
        {
            var cfg = new uConfig();
            string[] names = { "音乐", "音效", "语音", "语言", "画质", "速度", "视角", "自动药剂", "自动识破" };
            for (int i = 0; i < names.Length; i++) cfg.SetText($"Unit{i}/Text", names[i]);
            // 0.75 is spoken as 75%. Unit3 reads whichever option is shown, Opt1 here, and Unit8's
            // switch set off makes it read tog_close.
            cfg.VolumeSlider[0].value = 0.75f;
            cfg.SetText("Unit3/Options/Opt0", "中文");
            cfg.SetText("Unit3/Options/Opt1", "English");
            cfg.SetShown("Unit3/Options/Opt0", false);
            cfg.SetShown("Unit3/Options/Opt1", true);
            cfg.SetText("Unit7/tog_open/Text", "开");
            cfg.SetText("Unit8/tog_close/Text", "关");
            cfg.SetSwitch(8, false);

            _fx.Clear();
            cfg.Open();
            try
            {
                cfg.iSelect = 0;
                cfg.SetSelect();
                // SetBaseText with unchanged text must not speak again, so the first three
                // announcements stay distinct.
                cfg.SetBaseText(); // same text: not repeated
                foreach (int i in new[] { 3, 7, 8 }) { cfg.iSelect = i; cfg.SetSelect(); }
                cfg.ChangeMusic(0.5f);
            }
            finally { cfg.Close(); }
            // After Close, volume changes are silent, so only the 50% change made while open is
            // heard.
            cfg.ChangeMusic(0.6f); // closed: silent
            Assert.Equal(new[] { Loc.Get("config_hint"), "音乐：75%", "语言：English", "自动药剂：开", "自动识破：关", "音乐：50%" }, _fx.Spoken);
        }

        [Fact]
        public void C15_CodeEntrySpeaksHintKeysInputAndConfirm()
        {
            // Fourteen buttons back the selection indexes used below: 3 speaks its digit and 11
            // speaks code_btn_all.
            var code = new uCode { pSelectBtn = Enumerable.Range(0, 14).Select(_ => new Button()).ToArray() };
            _fx.Clear();
            code.Open(1);
            try
            {
                code.iSelectNum = 3;
                code.SetSelect();
                code.iSelectNum = 11;
                code.SetSelect();
                // Index 5 is set without SetSelect, so it is not announced; the Return key then
                // enters "5".
                code.iSelectNum = 5;
                _fx.Wait(0.4f);
                _fx.Frame(KeyCode.Return);
                // A touch Enter in the same frame as the Return key is ignored; the next frame's
                // Enter appends another 5, giving "55".
                code.CheckTouchEvent(eTouchType.CLICK, eJoyType.ENTER, 0); // same frame: ignored
                _fx.Frame();
                code.CheckTouchEvent(eTouchType.CLICK, eJoyType.ENTER, 0);
                // Index 12 with Enter confirms the current input, announcing code_confirm with
                // "55".
                code.iSelectNum = 12;
                _fx.Frame();
                code.CheckTouchEvent(eTouchType.CLICK, eJoyType.ENTER, 0);
            }
            finally { code.Close(); }
            Assert.Equal(new[]
            {
                Loc.Get("code_join_hint"), "3", Loc.Get("code_btn_all"),
                Loc.Get("code_input", "5"), Loc.Get("code_input", "55"), Loc.Get("code_confirm", "55"),
            }, _fx.Spoken);
        }

        [Fact]
        public void InputFocus_PriorityOrderRegistrationOrderAndDecline()
        {
            var got = new List<string>();
            Func<eTouchType, eJoyType, int, float, float, bool> take(string n, bool takes) =>
                (t, s, p, a, b) => { got.Add(n); return takes; };
            // D has the top priority but its active check returns false, so A at 99001 is the
            // active claim. A declines, and dispatch falls to the 99000 claims. B and C share that
            // priority and B was registered first, so B takes the event and C is never asked.
            var claims = new[]
            {
                InputFocusManager.Register("tB", 99000, () => true, take("B", true)),
                InputFocusManager.Register("tA", 99001, () => true, take("A", false)),
                InputFocusManager.Register("tC", 99000, () => true, take("C", true)),
                InputFocusManager.Register("tD", 99002, () => false, take("D", true)),
            };
            try
            {
                Assert.Same(claims[1], InputFocusManager.GetActiveClaim());
                Assert.True(InputFocusManager.Dispatch(eTouchType.CLICK, eJoyType.Joy_Enter, 0, 0f, 0f));
                Assert.Equal(new[] { "A", "B" }, got);
            }
            finally { foreach (var c in claims) InputFocusManager.Unregister(c); }
        }

        [Fact]
        public void TolkHistory_Keeps30LinesNoWrapNewLineEndsBrowsing()
        {
            // Thirty-five lines against a 30-line history leave 行6 to 行35.
            for (int i = 1; i <= 35; i++) Tolk.Output("行" + i);
            DebugLogger.VerboseMode = true;
            try
            {
                // Browsing starts at the newest line, and PageDown at the newest does not wrap, so
                // 行35 is replayed twice.
                _fx.Frame(KeyCode.PageDown);
                Assert.Equal("行35", Replayed());
                _fx.Frame(KeyCode.PageDown);
                Assert.Equal("行35", Replayed());
                // Thirty-one PageUps would go past the oldest entry; browsing stops at 行6 instead
                // of wrapping.
                for (int i = 0; i < 31; i++) _fx.Frame(KeyCode.PageUp);
                Assert.Equal("行6", Replayed());
                Assert.True(Tolk.IsBrowsingHistory);
                // Any new output ends browsing, so the next PageUp starts again from the newest
                // line.
                Tolk.Output("新的一行");
                Assert.False(Tolk.IsBrowsingHistory);
                _fx.Frame(KeyCode.PageUp);
                Assert.Equal("新的一行", Replayed());
            }
            finally { DebugLogger.VerboseMode = false; Tolk.HistoryExit(); }
        }

        [Fact]
        public void Loc_LanguageFallbackUnknownKeyAndBadFormat()
        {
            int prev = DataManager.CurLang;
            var flags = BindingFlags.NonPublic | BindingFlags.Static;
            // The private _big5 and _jp tables are reached by reflection, given a test key, and
            // cleaned up in finally.
            var big5 = (Dictionary<string, string>)typeof(Loc).GetField("_big5", flags).GetValue(null);
            var jp = (Dictionary<string, string>)typeof(Loc).GetField("_jp", flags).GetValue(null);
            big5["main_menu_tab"] = "換一批";
            jp["main_menu_tab"] = "次へ";
            try
            {
                // CurLang 1 gives the built-in English, 2 and 3 read the two injected tables, and
                // 0, 4 and -1 all give the default text.
                var got = new[] { 1, 2, 3, 0, 4, -1 }.Select(l => { DataManager.CurLang = l; return Loc.Get("main_menu_tab"); });
                Assert.Equal(new[] { "Next", "換一批", "次へ", "换一批", "换一批", "换一批" }, got.ToArray());
                DataManager.CurLang = 3;
                Assert.Equal("当前输入：{0}", Loc.Get("code_input")); // no Japanese text: Chinese
                // An unknown key comes back as the key itself. A template given too few arguments
                // comes back unformatted, without an exception reaching the caller.
                Assert.Equal("no_such_key", Loc.Get("no_such_key"));
                Assert.Equal("{1}。进度：{2}。", Loc.Get("achieve_item", 1)); // too few arguments: the template
            }
            finally { DataManager.CurLang = prev; big5.Remove("main_menu_tab"); jp.Remove("main_menu_tab"); }
        }

        [Fact]
        public void Enter_CooldownDropsRepeatsAndSubmitGuardLastsHalfSecond()
        {
            int presses = 0;
            var button = new Button();
            button.onClick += () => presses++;
            _fx.Wait(0.6f);
            Touches.Clear();
            // Trace: Return at t sends a touch, a second at t+0.2 falls inside the 0.3 s cooldown,
            // and a third at t+0.35 sends the second touch.
            _fx.Frame(KeyCode.Return);
            _fx.Wait(0.2f);
            _fx.Frame(KeyCode.Return); // within 0.3 s: dropped
            Assert.Single(Touches);
            _fx.Wait(0.15f);
            _fx.Frame(KeyCode.Return);
            Assert.Equal(2, Touches.Count);

            // The submit guard runs 0.5 s from the last Return. A submit at +0.4 s is refused and
            // one at +0.55 s is accepted.
            _fx.Wait(0.4f);
            button.OnSubmit(null);
            Assert.Equal(0, presses);
            _fx.Wait(0.15f);
            button.OnSubmit(null);
            Assert.Equal(1, presses);
        }
    }
}
