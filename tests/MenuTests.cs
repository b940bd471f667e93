/*
 * Drives the game's menu, setup, room, help, load and save screens in-process through the shared
 * ModFixture, then compares the exact speech the fixture recorded. Each test seeds DataManager
 * text keys, reuses or builds a screen, clears the fixture's log, opens the screen, calls
 * selection methods or simulates key frames, and closes the screen in finally so the next test
 * starts with it closed. Shared state such as PlayerManager's room, GameManager's current player,
 * GameEntry.LoadSave and BattleMgr is swapped in and restored afterwards. A Harmony postfix on
 * CheckTouchEvent counts calls and records whether the game's body ran, so the rule tests can
 * check that Enter is held back right after a screen opens.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace Richman11Accessibility.Tests
{
    /// <summary>Jobs D1-D14: main menu, game setup screens, room, help, load and save.</summary>
    [Collection("Mod")]
    public class MenuTests
    {
        /// <summary>
        /// Fixture shared by the "Mod" collection; its Spoken and Queued lists keep growing until
        /// Clear is called, so each test clears them before the steps it checks.
        /// </summary>
        private readonly ModFixture _fx;

        /// <summary>
        /// xUnit hands the same collection fixture to every test class in the "Mod" collection, so
        /// speech state is shared between them.
        /// </summary>
        public MenuTests(ModFixture fx) { _fx = fx; }

        // ---- helpers ----

        private static T Screen<T>() where T : BaseUIAction, new()
        {
            // Reads the screen's static Instance field by reflection so a live singleton is
            // reused; a fresh instance is built with new T() only when that field is null.
            var s = Traverse.Create(typeof(T)).Field("Instance").GetValue<T>();
            return s != null ? s : new T();
        }

        private static Text TextAt(Transform root, string path)
        {
            // Reuses a Text already on the transform returned by root.Add(path), and adds one only
            // when GetComponent finds none, so a second call on the same path does not stack
            // components.
            var t = root.Add(path);
            return t.GetComponent<Text>() ?? t.gameObject.AddComponent<Text>();
        }

        /// <summary>
        /// Builds a GameObject named after the label, adds a T to it, and puts the label into a
        /// Text at path. Screen code that reads a control's child Text then finds the label. D1
        /// passes a deeper path for the settings strip.
        /// </summary>
        private static T Labelled<T>(string label, string path = "Text") where T : Component, new()
        {
            var go = new GameObject(label);
            var c = go.AddComponent<T>();
            TextAt(go.transform, path).text = label;
            return c;
        }

        private static Button Btn(string label) => Labelled<Button>(label);

        /// <summary>
        /// A toggle whose isOn is set up front, passed as the sender to uHelp.OnClickTab.
        /// </summary>
        private static Toggle Tog(string name, bool on)
        {
            var t = new GameObject(name).AddComponent<Toggle>();
            t.isOn = on;
            return t;
        }

        /// <summary>
        /// Seeds the test text table; the keys are a lookup name followed by its arguments joined
        /// with colons, matching how the tests below spell them.
        /// </summary>
        private static void Text(string key, string value) => DataManager.SetText(key, value);

        /// <summary>Runs body with PlayerManager's room replaced, then puts the old one back.</summary>
        private static void WithRoom(cRoomInfo room, Action body)
        {
            // Keeps the previous room so the finally can put it back even when an assertion inside
            // body throws.
            var old = PlayerManager.Instance.RoomInfo;
            PlayerManager.Instance.RoomInfo = room;
            try { body(); } finally { PlayerManager.Instance.RoomInfo = old; }
        }

        // Records whether the game's CheckTouchEvent ran (after the mod's prefixes) and the p it got.
        private static bool _seenPatched;
        /// <summary>
        /// Number of CheckTouchEvent postfix calls since a test last reset it to zero.
        /// </summary>
        private static int _calls;
        /// <summary>
        /// __runOriginal from the latest call: false when a prefix skipped the game's method body.
        /// </summary>
        private static bool _ran;

        /// <summary>
        /// Harmony still runs the postfix when a prefix returned false and passes that outcome in
        /// __runOriginal, so a dropped key is counted too.
        /// </summary>
        private static void Seen(bool __runOriginal) { _calls++; _ran = __runOriginal; }

        private static void WatchCheckTouchEvent()
        {
            // Patches only once per process; the theory runs once per InlineData row, and a second
            // Patch would add another postfix so each call would be counted twice.
            if (_seenPatched) return;
            _seenPatched = true;
            var h = new Harmony("MenuTests.Seen");
            // Every screen type used by the Enter-block theory is in this list, so _calls moves
            // for whichever one that row opens.
            foreach (var t in new[] { typeof(uSingle), typeof(uBossCreateRole), typeof(uMap), typeof(uNormalCreate),
                         typeof(uServer), typeof(uNetSingle), typeof(uRoomEdit), typeof(uRole) })
                h.Patch(AccessTools.Method(t, "CheckTouchEvent"), postfix: new HarmonyMethod(typeof(MenuTests), nameof(Seen)));
        }

        /// <summary>
        /// Prepares the uRoomEdit singleton in seat mode with staff ids 10, 11 and 12 named through
        /// Staff_GetName, so character index 0 is 阿土伯, 1 is 孙小美 and 2 is 钱夫人.
        /// </summary>
        private uRoomEdit NewRoom(bool owner, params int[] seats)
        {
            var r = Screen<uRoomEdit>();
            r.IsOwner = owner;
            r.bSelectStaff = true;
            r.bSettingFold = true;
            r.iPlayerSelect = 0;
            r.pStaffList = new[] { 10, 11, 12 };
            // Exactly four seat values become pStaffSelect; any other count, including none,
            // leaves every seat at -1 (empty). For example, NewRoom(true, -1, 2, -1, -1) puts 钱夫人
            // on the second seat.
            r.pStaffSelect = seats.Length == 4 ? seats : new[] { -1, -1, -1, -1 };
            r.pStaffMouseIn = new[] { -1, -1, -1, -1 };
            Text("Staff_GetName:10", "阿土伯");
            Text("Staff_GetName:11", "孙小美");
            Text("Staff_GetName:12", "钱夫人");
            return r;
        }

        /// <summary>
        /// Expected speech for seat n: the room_player text, then in full-width parentheses either
        /// room_player_none or room_player_selected with the character name, e.g. Seat(1, null) for
        /// an empty first seat.
        /// </summary>
        private static string Seat(int n, string charName) => Loc.Get("room_player", n) + "（" +
            (charName == null ? Loc.Get("room_player_none") : Loc.Get("room_player_selected", charName)) + "）";

        // ---- jobs ----

        [Fact]
        public void D1_MainMenuSpeaksHintSelectionAndSettingsStrip()
        {
            var m = Screen<uMain>();
            m.pMenuList = new[] { Btn("单人游戏"), Btn("联机游戏") };
            m.pSettingUnit = new[] { Labelled<Button>("音效", "tHighlighted/Hint/hint/Text") };
            // Cleared before Open so the opening hint is the first entry and nothing from an
            // earlier test leaks into the list.
            _fx.Clear();
            m.Open();
            try
            {
                m.iSelect = 1;
                m.SetSelect();
                m.iSelectSet = 0;
                m.SetSelectSetting();
                // Open speaks the hint, iSelect 1 speaks the second button's label, and the
                // settings strip is read from the label placed at the deep hint path.
                Assert.Equal(new[] { Loc.Get("main_menu_hint"), "联机游戏", "音效" }, _fx.Spoken);
            }
            finally { m.Close(); }
        }

        [Fact]
        public void D2_GuideModelSpeaksHintAndBothOptions()
        {
            Text("GetText:295", "新手指南");
            Text("GetText:296", "直接开始");
            var g = Screen<uGuideModel>();
            _fx.Clear();
            g.Open();
            try
            {
                g.iSelect = 0; g.SetSelect();
                g.iSelect = 1; g.SetSelect();
                // Both options come from the seeded GetText entries rather than from button
                // labels.
                Assert.Equal(new[] { Loc.Get("guide_model_hint"), "新手指南", "直接开始" }, _fx.Spoken);
            }
            finally { g.Close(); }
        }

        [Fact]
        public void D3_SingleModeSpeaksHintOptionAndLayerIntro()
        {
            Text("GetText:288", "普通模式介绍");
            var s = Screen<uSingle>();
            s.pMenuList = new[] { Btn("模式：普通"), Btn("模式：领主") };
            _fx.Clear();
            s.Open();
            try
            {
                s.iState = 0; s.iSelect = 1;
                s.SetSelect();
                // SetTextInfo speaks the seeded intro followed by a fixed key-help sentence.
                s.SetTextInfo();
                s.iState = 1; s.SetSelect();
                // With iState 0 only the text after "模式：" is expected ("领主"), while iState 1
                // expects the whole button label.
                Assert.Equal(new[] { Loc.Get("single_hint"), "领主",
                    "普通模式介绍。上下方向键：选择普通或领主模式。Enter：确认。Escape：返回。", "模式：领主" }, _fx.Spoken);
            }
            finally { s.Close(); }
        }

        [Fact]
        public void D4_BossSelectSpeaksHintBossAndDifficulty()
        {
            Text("Staff_GetName:50", "魔王");
            Text("GetText:208", "困难");
            // The boss name is looked up through the room's iBossID, so the room swap has to wrap
            // Open.
            WithRoom(new cRoomInfo { iBossID = 50 }, () =>
            {
                var b = Screen<uBossCreateRole>();
                _fx.Clear();
                b.Open();
                try
                {
                    b.iSelectLevel = 1;
                    b.SetInfoData();
                    // Boss name and the difficulty text for iSelectLevel 1 are joined as
                    // "name，难度：level" in a single utterance.
                    Assert.Equal(new[] { Loc.Get("boss_create_hint"), "魔王，难度：困难" }, _fx.Spoken);
                }
                finally { b.Close(); }
            });
        }

        [Fact]
        public void D5_MapSelectSpeaksHintMapNameByTableAndMapType()
        {
            Text("Boss_GetMapName:4", "火山岛");
            Text("Online_GetMapName:4", "台北");
            Text("GetText:175", "团队战");
            var m = Screen<uMap>();
            m.pMapList = new[] { 3, 4 };
            m.iSelect = 1;
            _fx.Clear();
            // With Open(2) the entry pMapList[1] = 4 is named from the Boss_GetMapName table;
            // after reopening with Open(0), the same id 4 is named from Online_GetMapName, and the
            // hint is spoken again.
            m.Open(2);
            try
            {
                m.SetSelect();
                m.iSelectMode = 1; m.SetModeInfo();
                m.Close();
                m.Open(0);
                m.SetSelect();
                Assert.Equal(new[] { Loc.Get("map_hint"), "火山岛", "团队战", Loc.Get("map_hint"), "台北" }, _fx.Spoken);
            }
            finally { m.Close(); }
        }

        [Fact]
        public void D6_GameSettingsSpeaksHintOptionAndValueChange()
        {
            Text("Boss_GetMapName:7", "领主岛");
            var n = new uNormalCreate();
            n.AddRow("回合", new[] { "30" });
            n.AddRow("起始资金", new[] { "1万", "2万" });
            // iBattleType 2 with iOnlineID 7 makes the hint carry the Boss map name 领主岛 seeded
            // above.
            WithRoom(new cRoomInfo { iBattleType = 2, iOnlineID = 7 }, () =>
            {
                _fx.Clear();
                n.Open();
                try
                {
                    n.iSelect = 0; n.SetSelect();
                    n.iSelect = 1;
                    // RightArrow on row 1 moves its value from 1万 to 2万, and the row label is
                    // spoken with normal_create_value instead of the "label：value" form used for
                    // row 0.
                    _fx.Frame(KeyCode.RightArrow);
                    Assert.Equal(new[] { Loc.Get("normal_create_hint", "领主岛"), "回合：30",
                        "起始资金" + Loc.Get("normal_create_value", "2万") }, _fx.Spoken);
                }
                finally { n.Close(); }
            });
        }

        [Fact]
        public void D7_OnlineModeSpeaksHintAndSelection()
        {
            var s = Screen<uServer>();
            s.pMenuList = new[] { Btn("快速匹配"), Btn("创建房间") };
            _fx.Clear();
            s.Open();
            try
            {
                s.iSelect = 1; s.SetSelect();
                Assert.Equal(new[] { Loc.Get("server_hint"), "创建房间" }, _fx.Spoken);
            }
            finally { s.Close(); }
        }

        [Fact]
        public void D8_ChooserSpeaksHintAndSelection()
        {
            var s = Screen<uNetSingle>();
            s.pMenuList = new[] { Btn("单机"), Btn("联机") };
            _fx.Clear();
            s.Open();
            try
            {
                s.iSelect = 0; s.SetSelect();
                Assert.Equal(new[] { Loc.Get("net_single_hint"), "单机" }, _fx.Spoken);
            }
            finally { s.Close(); }
        }

        [Fact]
        public void D9_RoleSelectSpeaksHighlightedRoleAndTakesInputForCurrentPlayer()
        {
            int oldP = GameManager.Instance.iNowP;
            // Makes player 2 the current player; the finally restores the old value so later tests
            // see the original current player.
            GameManager.Instance.iNowP = 2;
            // nowp[1] is 2, so the second highlight slot belongs to the current player; mousein
            // gives each slot's highlighted role index.
            var r = new uRole { nowp = new[] { 1, 2 }, mousein = new[] { 0, 0 } };
            r.AddUnit("阿土伯");
            r.AddUnit("孙小美");
            // Marks the second role as unavailable so its spoken name gains the role_unavailable
            // suffix.
            r.canSelect[1] = false;
            _fx.Clear();
            r.Open();
            try
            {
                _fx.Frame(KeyCode.RightArrow); // moves player 2's highlight, not player 0's
                r.SetRoleData();
                // Only the current player's slot moves (0 to 1); the other slot stays at 0.
                Assert.Equal(new[] { 0, 1 }, r.mousein);
                Assert.Equal(new[] { Loc.Get("role_hint"), "孙小美" + Loc.Get("role_unavailable") }, _fx.Spoken);
            }
            finally { r.Close(); GameManager.Instance.iNowP = oldP; }
        }

        [Fact]
        public void D10_LobbySpeaksHintAndRoom()
        {
            Text("Online_GetMapName:3", "上海");
            var l = new uInternet();
            // One room in the first list: the map name comes from Online_GetMapName by iOnlineID
            // 3, the count is spoken as "2/4", and bPassword adds the internet_locked text.
            l.pRoomList[0].Add(new cRoomInfo { iOnlineID = 3, nowNum = 2, maxNum = 4, bPassword = true });
            _fx.Clear();
            l.Open();
            try
            {
                l.SetSelect();
                Assert.Equal(new[] { Loc.Get("internet_hint"),
                    Loc.Get("internet_room", "上海", "2/4", Loc.Get("internet_locked")) }, _fx.Spoken);
            }
            finally { l.Close(); }
        }

        [Fact]
        public void D11_RoomSpeaksSeatsCharactersSettingsAndTeamOptions()
        {
            Text("GetText:169", "玩家");
            // Offline owner with 钱夫人 on the second seat; the seeded GetText:169 supplies the "玩家"
            // prefix of the navigation line.
            var r = NewRoom(true, -1, 2, -1, -1);
            r.AddSetting("队伍设置");
            r.pTeam[0][0].isOn = r.pSetting[0][0].isOn = r.pSetting[2][1].isOn = true;
            WithRoom(new cRoomInfo { net = 0 }, () =>
            {
                _fx.Clear();
                r.Open();
                try
                {
                    // NewRoom set bSelectStaff to true, so this checks that opening an offline
                    // owner's room switches it off.
                    Assert.False(r.bSelectStaff);
                    Assert.Equal(new[] { Loc.Get("room_edit_hint"), Seat(1, null) }, _fx.Spoken);

                    _fx.Clear();
                    r.OnPlayerClick(1);
                    // Waits past the 0.4 s input cooldown so the following key frame is not
                    // dropped.
                    _fx.Wait(0.45f);
                    _fx.Frame(KeyCode.C);              // Space: character selection
                    r.SetSelectCharacter();
                    r.pStaffMouseIn[1] = 2;
                    r.SetSelectCharacter();
                    Assert.Equal(new[] { Seat(2, "钱夫人"), "玩家2" + Loc.Get("room_player_nav"),
                        Loc.Get("room_char_select", 2, "阿土伯"), "钱夫人（" + Loc.Get("room_char_chosen") + "）" }, _fx.Spoken);
                    // The navigation line is queued behind the seat line instead of interrupting
                    // it.
                    Assert.Equal(new[] { "玩家2" + Loc.Get("room_player_nav") }, _fx.Queued); // the seat line is not cut off

                    _fx.Clear();
                    r.bSelectStaff = false;
                    r.iSelectSet = 0;
                    r.SetSelectSetting();
                    // The second call for the same setting index adds no speech, so "队伍设置" appears
                    // only once in the expected list.
                    r.SetSelectSetting();
                    r.OnClickSettingFold();
                    r.iSettingSelect = 0; r.iTeamOptSelect = 0;
                    r.SetSelectTeamOpt();
                    _fx.Frame(KeyCode.DownArrow);
                    // After the DownArrow frame and this change the option index is expected to be
                    // 4, and the last entries expected are the team-option line followed by the
                    // third seat.
                    r.OnChangeOpt(r.pSetting[2][1], 21);
                    Assert.Equal(4, r.iTeamOptSelect);
                    Assert.Equal(new[] { "队伍设置", Loc.Get("room_setting_unfold"),
                        Loc.Get("room_team_color", 1, Loc.Get("room_color_blue")) + " " + Loc.Get("room_selected"),
                        Loc.Get("room_team_opt", 1, Loc.Get("room_opt_player")) + " " + Loc.Get("room_selected"),
                        Seat(3, null) }, _fx.Spoken);
                }
                finally { r.Close(); }
            });
        }

        [Fact]
        public void D12_OnlineOwnerStepsThroughSeatsAndKicks()
        {
            var room = new cRoomInfo { net = 1 };
            // One seat each for self, the named player Bob (uid 55), AI and closed, so kicking can
            // target a real other player.
            room.player = new[]
            {
                new sNetStaffInfo { uid = PlayerManager.RoomSelf_UID },
                new sNetStaffInfo { uid = 55, name = "Bob" },
                new sNetStaffInfo { uid = PlayerManager.RoomAI_UID },
                new sNetStaffInfo { uid = PlayerManager.RoomClose_UID },
            };
            var r = NewRoom(true);
            WithRoom(room, () =>
            {
                _fx.Clear();
                r.Open();
                try
                {
                    // An online owner's opening hint has the kick hint appended in the same
                    // utterance.
                    Assert.Equal(Loc.Get("room_edit_hint") + Loc.Get("room_kick_hint"), _fx.Spoken[0]);
                    _fx.Clear();
                    _fx.Frame(KeyCode.RightArrow);
                    _fx.Frame(KeyCode.RightArrow);
                    // Delete on Bob's seat opens uPopup, and its confirmation text is spoken with
                    // the popup button list.
                    _fx.Frame(KeyCode.Delete);
                    string ask = Loc.Get("room_kick_confirm", "Bob");
                    Assert.Equal(new[] { Loc.Get("room_player", 1) + "（" + Loc.Get("room_opt_player") + "）",
                        Loc.Get("room_player", 2) + "（" + Loc.Get("room_online_player", "Bob") + "）",
                        ask + "。" + Loc.Get("popup_buttons", DataManager.Instance.GetText(171)) }, _fx.Spoken);
                    Assert.True(GameEntry.UI.IsOpen("uPopup"));
                    _fx.Wait(0.45f);
                    // Return is pressed only after the 0.45 s wait so the popup cooldown does not
                    // drop it; confirming frees Bob's seat to RoomOpen_UID.
                    _fx.Frame(KeyCode.Return);
                    Assert.False(GameEntry.UI.IsOpen("uPopup"));
                    Assert.Equal(PlayerManager.RoomOpen_UID, room.player[1].uid);
                }
                finally
                {
                    // Closes a popup left open by a failed assertion so later tests do not run
                    // with it on screen.
                    if (GameEntry.UI.IsOpen("uPopup")) uPopup.Instance.Close();
                    r.Close();
                }
            });
        }

        [Fact]
        public void D13_HelpSpeaksHintTabsPagesAndCard()
        {
            Text("GetText:299", "角色");
            Text("Staff_GetName:21", "孙小美"); Text("Staff_GetDesc:21", "活泼");
            // The talent list key ends in -1, while the boss skill list below is keyed by boss
            // level 2, matching iSelectBossLevel.
            Text("Skill_GetSkillList:21:-1", "5");
            Text("Skill_GetSkillName:5", "好运"); Text("Skill_GetSkillDesc:5", "多走一步");
            Text("Staff_GetName:30", "魔王"); Text("Staff_GetDesc:30", "强大");
            Text("Skill_GetSkillList:30:2", "6");
            Text("Skill_GetSkillName:6", "火球"); Text("Skill_GetSkillDesc:6", "烧毁房屋");
            Text("Card_GetName:40", "路障卡"); Text("Card_GetCardDesc:40:-1", "挡路"); Text("Card_GetCardDesc:40:-2", "商店");
            var h = Screen<uHelp>();
            // Page 0 with index 1 selects staff id 21, so 孙小美's card is spoken.
            h.staffList = new[] { 20, 21 }; h.iStaffPage = 0; h.iSelectStaff = 1;
            h.bossList = new[] { 30 }; h.iSelectBoss = 0; h.iSelectBossLevel = 2;
            h.pCardIDList = new[] { 40 };
            _fx.Clear();
            h.Open();
            try
            {
                h.pToggle[1].isOn = true;
                h.OnClickTab(h.pToggle[1], 1);
                h.SetStaffInfoData();
                h.SetBossInfoData();
                h.OnClickCard(0);
                // Each card is spoken as name, description and skill text joined by "。"; the
                // card's two description keys (-1 and -2) are both read, in that order.
                Assert.Equal(new[] { Loc.Get("help_hint"), "角色",
                    "孙小美。活泼。" + Loc.Get("help_talent") + "好运，多走一步",
                    "魔王。强大。" + Loc.Get("help_skill") + "火球，烧毁房屋",
                    "路障卡。挡路。商店" }, _fx.Spoken);
            }
            finally { h.Close(); }
        }

        [Fact]
        public void D14_LoadSlotsAndSaveDialogButtons()
        {
            var saves = GameEntry.LoadSave;
            GameEntry.LoadSave = new LoadSaveComponent();
            // Filling ManualSaves[1] is expected to be spoken as the second slot, and iBattleType
            // 2 names the map from the Boss table.
            GameEntry.LoadSave.ManualSaves[1] = new sSaveData
            {
                info = new sSaveInfo { roomInfo = new cRoomInfo { iBattleType = 2, iOnlineID = 9 }, iNowDay = 12 }
            };
            Text("Boss_GetMapName:9", "魔王城");
            Text("GetText:80", "存档");
            var load = Screen<uLoad>();
            // Keeps BattleMgr's static data, instance and base so the finally can restore them
            // after StartBattle replaces them.
            var (data, mgr, bbase) = (BattleMgr.Data, BattleMgr.Instance, BattleMgr.Base);
            var save = Screen<uSave>();
            try
            {
                _fx.Clear();
                load.Open();
                load.iSelect = 0; load.SetSelect();
                load.iSelect = 2; load.SetSelect();
                load.Close();
                // Index 0 is the automatic save slot and is spoken as empty; index 2 speaks the
                // manual save with its map and day.
                Assert.Equal(new[] { Loc.Get("load_hint"), "自动存档：空", "存档2。地图：魔王城。第12天" }, _fx.Spoken);

                BattleMgr.StartBattle(2);
                BattleMgr.Data.sMapName = "台北";
                _fx.Wait(0.35f);                         // the keyboard's own Enter cooldown
                _fx.Clear();
                save.Open();
                // An Enter in the same frame the dialog opens is ignored; only the cancel and
                // confirm lines appear before the confirmation.
                _fx.Frame(KeyCode.Return);                 // dropped: the dialog just opened
                _fx.Wait(0.45f);
                _fx.Frame(KeyCode.DownArrow);
                // Down then Up speaks cancel and then confirm, so the final Return confirms the
                // save and closes the dialog.
                _fx.Frame(KeyCode.UpArrow);
                _fx.Frame(KeyCode.Return);
                Assert.False(GameEntry.UI.IsOpen("uSave"));
                save.Open();
                // Escape on a freshly opened dialog closes it and speaks save_cancelled.
                _fx.Frame(KeyCode.Escape);
                Assert.False(GameEntry.UI.IsOpen("uSave"));
                Assert.Equal(new[] { Loc.Get("save_hint", "台北"), Loc.Get("save_btn_cancel"), Loc.Get("save_btn_confirm"),
                    Loc.Get("save_confirmed"), Loc.Get("save_hint", "台北"), Loc.Get("save_cancelled") }, _fx.Spoken);
            }
            finally
            {
                save.Close(); load.Close();
                GameEntry.LoadSave = saves;
                (BattleMgr.Data, BattleMgr.Instance, BattleMgr.Base) = (data, mgr, bbase);
                // Clears the scene singleton so later tests do not see a battle scene left over
                // from StartBattle.
                BattleScene.Instance = null;
            }
        }

        // ---- rules ----

        [Theory]
        [InlineData(typeof(uSingle), KeyCode.Return)]
        [InlineData(typeof(uBossCreateRole), KeyCode.Return)]
        [InlineData(typeof(uMap), KeyCode.Return)]
        [InlineData(typeof(uNormalCreate), KeyCode.Return)]
        [InlineData(typeof(uServer), KeyCode.Return)]
        [InlineData(typeof(uNetSingle), KeyCode.Return)]
        [InlineData(typeof(uRoomEdit), KeyCode.C)]
        public void EnterBlockAfterOpenDropsEnterThenLetsItThrough(Type type, KeyCode key)
        {
            // Installs the counting postfix before the screen is opened.
            WatchCheckTouchEvent();
            // Reuses the type's live Instance when there is one, otherwise creates it by
            // reflection, mirroring Screen<T>.
            var s = Traverse.Create(type).Field("Instance").GetValue<BaseUIAction>()
                    ?? (BaseUIAction)Activator.CreateInstance(type);
            // The room screen needs staff lists and seat arrays before it can open; other screens
            // need nothing extra.
            if (s is uRoomEdit) NewRoom(true);
            WithRoom(new cRoomInfo { net = 0 }, () =>
            {
                _fx.Wait(0.35f);                 // the keyboard's own Enter cooldown from earlier tests
                s.Open(0);
                try
                {
                    // Reset just before the key frame so only the calls made by this test are
                    // counted.
                    _calls = 0;
                    _fx.Frame(key);
                    Assert.Equal(1, _calls);
                    // The first key right after Open still reaches CheckTouchEvent, but a prefix
                    // skips the game's body.
                    Assert.False(_ran);
                    _fx.Wait(0.45f);
                    _fx.Frame(key);
                    Assert.Equal(2, _calls);
                    // After 0.45 s the same key runs the original, so the block only covers the
                    // moment after opening.
                    Assert.True(_ran);
                }
                finally { s.Close(); }
            });
        }

        [Fact]
        public void RoomCharacterPickGuard()
        {
            // The first seat already holds character 0 (阿土伯), and the second seat is empty.
            var r = NewRoom(true, 0, -1, -1, -1);
            WithRoom(new cRoomInfo { net = 0 }, () =>
            {
                r.Open();
                try
                {
                    _fx.Wait(0.45f);
                    r.iPlayerSelect = 1;
                    _fx.Frame(KeyCode.C);           // enters character selection
                    r.OnStaffClickPos(2, 1);        // the automatic pick right after is skipped
                    // The pick made in the same moment as entering character selection is skipped,
                    // so the second seat stays empty (-1).
                    Assert.Equal(-1, r.pStaffSelect[1]);
                    r.SetSelectCharacter();
                    _fx.Clear();
                    r.OnStaffClickPos(0, 1);        // seat 1 already holds character 0: spoken, still picked
                    Assert.Equal(new[] { "阿土伯已被选择，请选择其他角色。" }, _fx.Spoken);
                    // Picking a character that another seat holds speaks the taken message but
                    // still assigns it.
                    Assert.Equal(0, r.pStaffSelect[1]);
                    r.OnStaffClickPos(1, 1);        // within the 0.4 s cooldown: dropped
                    // A second pick inside the 0.4 s cooldown is dropped; after waiting 0.45 s the
                    // same pick takes effect.
                    Assert.Equal(0, r.pStaffSelect[1]);
                    _fx.Wait(0.45f);
                    r.OnStaffClickPos(1, 1);
                    Assert.Equal(1, r.pStaffSelect[1]);
                }
                finally { r.Close(); }
            });
        }

        [Fact]
        public void RoomOpenAnnouncesOnlineOwnerWithKickHintAndChosenSeat()
        {
            var r = NewRoom(true, 1, -1, -1, -1);
            WithRoom(new cRoomInfo { net = 1 }, () =>
            {
                _fx.Clear();
                r.Open();
                try
                {
                    // With net 1, bSelectStaff keeps the true value from NewRoom.
                    Assert.True(r.bSelectStaff);    // only an offline owner's room is forced to seat mode
                    // The first seat holds index 1, so 孙小美 is spoken after the combined hint.
                    Assert.Equal(new[] { Loc.Get("room_edit_hint") + Loc.Get("room_kick_hint"), Seat(1, "孙小美") }, _fx.Spoken);
                }
                finally { r.Close(); }
            });
        }

        [Theory]
        [InlineData(0, "Help_GetList", "Help_GetName", "Help_GetNote")]
        [InlineData(4, "Rule_GetShowHelpBuildB", "Rule_GetBuildBName", "Rule_GetBuildBNote")]
        [InlineData(5, "Npc_GetShowHelpGod", "Npc_GetName", "Npc_GetNote")]
        public void HelpListIndexPerTab(int tab, string list, string name, string note)
        {
            // The tab's list key returns the ids "1,2,3", which define the order the scroll steps
            // through.
            Text(list, "1,2,3");
            for (int id = 1; id <= 3; id++)
            {
                Text($"{name}:{id}", name + id);
                // Tab 5 reads notes with a ":0" suffix, and for every id other than 2 (whose
                // Npc_GetNpcMode is "1") it also appends the ":1" note.
                Text(tab == 5 ? $"{note}:{id}:0" : $"{note}:{id}", "说明" + id);
                Text($"{note}:{id}:1", "补充" + id);
                Text($"Npc_GetNpcMode:{id}", id == 2 ? "1" : "0");
            }
            // Builds the expected line: name and note joined by "。", plus the extra note for tab 5
            // when the id is not 2.
            string Item(int id) => name + id + "。说明" + id + (tab == 5 && id != 2 ? "。补充" + id : "");
            var h = Screen<uHelp>();
            h.Open();
            try
            {
                h.OnClickTab(Tog("t", true), tab);
                _fx.Clear();
                // -1 steps forward and +1 back, clamped at the ends: three forward steps give
                // items 1, 2, 3, three back steps give 2, 1, 1 (held at the first), and two
                // forward give 2, 3.
                foreach (float add in new[] { -1f, -1f, -1f, 1f, 1f, 1f, -1f, -1f }) h.SetScrollShow(add);
                Assert.Equal(new[] { Item(1), Item(2), Item(3), Item(2), Item(1), Item(1), Item(2), Item(3) }, _fx.Spoken);
                // Switching tabs resets the index, so after returning, one forward step speaks
                // item 1 again.
                h.OnClickTab(Tog("t", true), 2);    // another tab: its scroll is not read, the index starts over
                h.SetScrollShow(-1f);
                h.OnClickTab(Tog("t", true), tab);
                _fx.Clear();
                h.SetScrollShow(-1f);
                Assert.Equal(new[] { Item(1) }, _fx.Spoken);
            }
            finally { h.Close(); }
        }
    }
}
