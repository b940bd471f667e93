using System;
using System.Collections.Generic;
using System.Linq;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Richman11Accessibility.Tests
{
    /// <summary>Jobs G1-G6: the minigame test menu, minigame speech and the audio minigames.</summary>
    [Collection("Mod")]
    public class MiniGameTests : IDisposable
    {
        private readonly ModFixture _fx;
        private readonly BattleMgr _prevMgr = BattleMgr.Instance;
        private readonly BattleBase _prevBase = BattleMgr.Base;
        private readonly BattleScene _prevScene = BattleScene.Instance;
        private readonly bool _prevDebug = Main.DebugMode;

        /// <summary>Every ModAudio.Play since the last Clear: file, pan, pitch, volume, loop, id.</summary>
        private static readonly List<(string File, float Pan, float Pitch, float Vol, bool Loop, string Id)> Played =
            new List<(string, float, float, float, bool, string)>();
        private static bool _patched;

        private static MiniGameMgr Mgr => BattleMgr.MiniGame;
        private static DataManager Dm => DataManager.Instance;

        public MiniGameTests(ModFixture fx)
        {
            _fx = fx;
            if (!_patched)
            {
                _patched = true;
                new Harmony("Richman11Accessibility.Tests.MiniGame").Patch(AccessTools.Method(typeof(ModAudio), nameof(ModAudio.Play)),
                    postfix: new HarmonyMethod(typeof(MiniGameTests), nameof(Play_Postfix)));
            }
            // A battle of one player, as when the game runs a minigame.
            BattleMgr.Base = null;
            new BattleMgr { pStaff = new[] { new BattleBaseInfo() } };
            new BattleScene();
            _fx.Wait(0.5f);
            Clear();
        }

        private static void Play_Postfix(string filename, float pan, float pitch, float volume, bool loop, string __result)
            => Played.Add((filename, pan, pitch, volume, loop, __result));

        private void Clear() { _fx.Clear(); Played.Clear(); }

        private static List<string> Files => Played.Select(p => p.File).ToList();

        private static Dictionary<string, AudioSource> Sources =>
            Traverse.Create(typeof(ModAudio)).Field("_sources").GetValue<Dictionary<string, AudioSource>>();

        /// <summary>The game's clip source the mod pans: the highest-index playing one of pSoundList[1].</summary>
        private static AudioSource GameClipSource =>
            SoundManager.Instance.pSoundList[1].pSoundSource.LastOrDefault(s => s.isPlaying);

        /// <summary>The game ends whatever runs (IsEnd true), finishes the screen and restores the battle.</summary>
        public void Dispose()
        {
            if (MiniTestHandler.IsMenuOpen) MiniTestHandler.Instance.CloseMenu();
            Mgr.pMini1.bEnd = Mgr.pMini3.bEnd = Mgr.pMini4.bEnd = true;
            Mgr.pMini1.IsEnd(); Mgr.pMini3.IsEnd(); Mgr.pMini4.IsEnd();
            if (GameEntry.UI.IsOpen("uMinigame")) uMinigame.Instance.FinGame();
            Mgr.bUse = false;
            Mgr.pMini1.bEnd = Mgr.pMini3.bEnd = Mgr.pMini4.bEnd = false;
            Mgr.pMini4.SetDollCount(10);
            Mgr.pMini3.ResetGame();
            MiniGame3Handler.Deactivate();
            Main.DebugMode = _prevDebug;
            BattleMgr.Instance = _prevMgr;
            BattleMgr.Base = _prevBase;
            BattleScene.Instance = _prevScene;
        }

        [Fact]
        public void G1_TestMenuOpensNavigatesLaunchesAndCloses()
        {
            Main.DebugMode = true;
            _fx.Frame(KeyCode.N);
            Assert.Equal(new[] { Loc.Get("minitest.open"), Loc.Get("minitest.select", 1, Dm.Minigame_GetName(1)) }, _fx.Spoken);
            _fx.Frame(KeyCode.N);
            Assert.False(MiniTestHandler.IsMenuOpen);
            Assert.Equal(Loc.Get("minitest.close"), _fx.Spoken.Last());

            _fx.Frame(KeyCode.N);
            _fx.Frame(KeyCode.DownArrow);
            Assert.Equal(Loc.Get("minitest.select", 2, Dm.Minigame_GetName(2)), _fx.Spoken.Last());
            Clear();
            _fx.Frame(KeyCode.Return);
            Assert.False(MiniTestHandler.IsMenuOpen);
            Assert.Equal(Loc.Get("minitest.launch", Dm.Minigame_GetName(2)), _fx.Spoken[0]);
            Assert.True(GameEntry.UI.IsOpen("uMinigame"));
            Assert.Equal(2, Mgr.iType);

            // A minigame in use: N refuses the menu.
            _fx.Frame(KeyCode.N);
            Assert.Equal(Loc.Get("minitest.unavailable"), _fx.Spoken.Last());
            Assert.False(MiniTestHandler.IsMenuOpen);
        }

        [Fact]
        public void TestMenuWrapsAroundAndEscapeCloses()
        {
            Main.DebugMode = true;
            _fx.Frame(KeyCode.N);
            _fx.Frame(KeyCode.UpArrow);
            Assert.Equal(Loc.Get("minitest.select", 4, Dm.Minigame_GetName(4)), _fx.Spoken.Last());
            _fx.Frame(KeyCode.DownArrow);
            Assert.Equal(Loc.Get("minitest.select", 1, Dm.Minigame_GetName(1)), _fx.Spoken.Last());
            _fx.Frame(KeyCode.Escape);
            Assert.False(MiniTestHandler.IsMenuOpen);
            Assert.Equal(Loc.Get("minitest.close"), _fx.Spoken.Last());
        }

        [Fact]
        public void G2_RulesOnOpenLiveScoreAndFinalScore()
        {
            Mgr.Open(2, 0);
            Assert.Equal(Loc.Get("minigame.open", Dm.Minigame_GetName(2), Dm.Minigame_GetDesc(2, 0),
                Dm.Minigame_GetDesc(2, 1), Dm.Mini_GetKeyInfo(2, 5)), _fx.Said);
            Clear();
            uMinigame.Instance.SetScore(30);
            uMinigame.Instance.SetScore(30);
            Assert.Equal(new[] { Loc.Get("minigame.score", 30) }, _fx.Spoken);

            BattleMgr.Instance.pStaff[0].iMiniGameScore = 30;
            Mgr.ShowScore();
            Assert.Equal(Loc.Get("minigame.finish", 30), _fx.Spoken.Last());
            Assert.False(GameEntry.UI.IsOpen("uMinigame"));
        }

        [Fact]
        public void G3_MiniGame2CursorAndBomb()
        {
            var m2 = Mgr.pMini2;
            m2.iSelect = -1;
            Mgr.Open(2, 0);
            Clear();
            // Right selects the first cell and moves on, Left moves back (spoken 1-based).
            _fx.Frame(KeyCode.RightArrow);
            _fx.Frame(KeyCode.RightArrow);
            _fx.Frame(KeyCode.LeftArrow);
            // Enter confirms the cursor (act 3) and speaks it once more, even unmoved.
            _fx.Frame(KeyCode.Return);
            var cells = new[] { 1, 2, 1, 1 }.Select(n => Loc.Get("minigame2.cursor", n));
            Assert.Equal(cells, _fx.Spoken);
            Assert.Equal(3, m2.iBombAct);
            typeof(MiniGame2).GetMethod("ChangeBombAct", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic)
                .Invoke(m2, new object[] { 4 });
            Assert.Equal(Loc.Get("minigame2.bomb"), _fx.Spoken.Last());
            m2.iSelect = -1;
        }

        [Fact]
        public void G4_MiniGame1PreviewsMovesPositionFallingItemsAndGameClips()
        {
            var m1 = Mgr.pMini1;
            m1.pData[7] = 1;
            try
            {
                Mgr.Open(1, 0);
                Clear();
                // Practice preview of a coin: fall loop, then the landing effect and the gold loop.
                var effect = m1.pBaseUnit[0].transform.Find("mini_104").gameObject;
                effect.SetActive(false);
                _fx.Frame(KeyCode.Alpha1);
                Assert.Equal(("fall.ogg", true), (Played[0].File, Played[0].Loop));
                _fx.Wait(1.1f);
                Assert.True(effect.activeSelf);
                Assert.False(ModAudio.IsPlaying(Played[0].Id));
                Assert.Equal("gold.ogg", Played[1].File);
                _fx.Frame(KeyCode.Alpha3);
                Assert.Equal(0.45f, Played.Last().Pitch);

                m1.BeginGame();
                Clear();
                _fx.Frame(KeyCode.LeftArrow);
                Assert.Equal(3, m1.iNewPos);
                Assert.Equal(new[] { "channel.ogg" }, Files);
                _fx.Frame(KeyCode.C);
                Assert.Equal(Loc.Get("mini1.pos", 3), _fx.Spoken.Last());

                // A coin falls in lane 5, two columns right of the player: hard right, and the game's clip too.
                Clear();
                m1.Drop(0, 5);
                var fall = Played.Single();
                Assert.Equal(("fall.ogg", 1f, 0.35f, true), (fall.File, fall.Pan, fall.Vol, fall.Loop));
                Assert.Equal(1f, GameClipSource.panStereo);
                _fx.Frame(KeyCode.RightArrow);
                Assert.Equal(0.75f, Sources[fall.Id].panStereo);
                _fx.Wait(1.1f);
                Assert.False(ModAudio.IsPlaying(fall.Id));
                var ground = Played.Last();
                Assert.Equal(("gold.ogg", 0.75f, true), (ground.File, ground.Pan, ground.Loop));
                _fx.Wait(1f);
                m1.Collect(0, 5);
                Assert.False(ModAudio.IsPlaying(ground.Id));
                Assert.Equal(0.75f, GameClipSource.panStereo);

                // A coin collected mid-fall, a new one in its slot: the first one's landing time leaves the new fall alone.
                m1.Drop(0, 5);
                _fx.Wait(0.5f);
                m1.Collect(0, 5);
                m1.Drop(0, 5);
                var refill = Played.Last();
                _fx.Wait(0.6f);
                Assert.True(ModAudio.IsPlaying(refill.Id));

                // A mine in lane 3 explodes: a panned bang and the game's bomb clip, panned left.
                m1.pUnit[2].pList[3].iPos = 3;
                m1.Drop(2, 3);
                m1.Explode(2, 3);
                Assert.Equal(("bang.ogg", -0.75f), (Played.Last().File, Played.Last().Pan));
                Assert.Equal(-0.75f, GameClipSource.panStereo);

                // The end resets the game's pans and switches the handler off.
                m1.bEnd = true;
                Mgr.Update();
                Assert.All(SoundManager.Instance.pSoundList[1].pSoundSource, s => Assert.Equal(0f, s.panStereo));
                Assert.False(MiniGame1Handler.IsActive());
            }
            finally { m1.pData[7] = 3; m1.pUnit[2].pList[3].iPos = 3; m1.iNewPos = 4; }
        }

        [Fact]
        public void G5_MiniGame3LaneSpawnHeightRadarAndScore()
        {
            var m3 = Mgr.pMini3;
            Mgr.Open(3, 0);
            Mgr.Update();
            Clear();
            // A balloon appears in lane 2 at height 7: spawn cue and a height loop, panned by lane.
            m3.SetItem(0, 0, true, 2, 0f, 7f);
            Mgr.Update();
            Assert.Equal(new[] { "refresh.ogg", "balloon.ogg", "balloonmove.ogg" }, Files);
            Assert.All(Played, p => Assert.Equal(0.25f, p.Pan));
            Assert.Equal((2.5f, 1.1f, true), (Played[2].Vol, (float)Math.Round(Played[2].Pitch, 3), Played[2].Loop));
            Assert.Empty(_fx.Spoken);

            // Right: lane 2 with its balloon.
            Clear();
            _fx.Frame(KeyCode.RightArrow);
            Assert.Equal(2, m3.iNowPos);
            Assert.Equal(("channel.ogg", 0.25f), (Played[0].File, Played[0].Pan));
            Assert.Equal($"2 1{Loc.Get("mini3.balloon")}", _fx.Said);

            // The balloon in the player's lane in reach: the radar beeps every 0.1 s.
            Clear();
            for (int i = 0; i < 30; i++) { _fx.Frame(); Mgr.Update(); }
            Assert.InRange(Files.Count(f => f == "radar.ogg"), 4, 5);
            Assert.All(Played.Where(p => p.File == "radar.ogg"), p => Assert.Equal(1f, p.Pitch));

            // A bomb appears in the player's lane: spoken, and the radar goes high.
            Clear();
            m3.SetItem(2, 0, true, 2, 0f, 3f);
            for (int i = 0; i < 7; i++) { _fx.Frame(); Mgr.Update(); }
            Assert.Contains("bomb.ogg", Files);
            Assert.Equal($"2 {Loc.Get("mini3.bomb")}", _fx.Said);
            Assert.Equal(1.5f, Played.Last(p => p.File == "radar.ogg").Pitch);

            Clear();
            m3.iScore = 10;
            Mgr.Update();
            Assert.Equal(new[] { Loc.Get("mini3.gained", 10) }, _fx.Spoken);
            // The end stops the loops.
            var loops = Sources.Where(s => s.Key.StartsWith("balloonmove") || s.Key.StartsWith("bombmove")).ToList();
            m3.bEnd = true;
            Mgr.Update();
            Assert.All(loops, l => Assert.False(ModAudio.IsPlaying(l.Key)));
        }

        [Fact]
        public void MiniGame3LaneAndScoreSpeech()
        {
            var m3 = Mgr.pMini3;
            Mgr.Open(3, 0);
            m3.iScore = 5;
            Mgr.Update();
            // The first frame after the start only records the score.
            Assert.DoesNotContain(_fx.Spoken, s => s == Loc.Get("mini3.gained", 5));
            // An item still waiting to drop is not counted; an empty lane speaks its number alone.
            m3.SetItem(1, 0, true, 0, 2f, 0f);
            Clear();
            _fx.Frame(KeyCode.LeftArrow);
            Assert.Equal("0", _fx.Said);
            _fx.Frame(KeyCode.LeftArrow);
            Assert.Equal("0", _fx.Said);
            // Balloons of both types and a bomb in one lane.
            m3.SetItem(1, 0, true, 1, 0f, 0f);
            m3.SetItem(0, 1, true, 1, 0f, 0f);
            m3.SetItem(2, 1, true, 1, 0f, 0f);
            _fx.Frame(KeyCode.RightArrow);
            Assert.Equal($"1 2{Loc.Get("mini3.balloon")} 1{Loc.Get("mini3.bomb")}", _fx.Spoken.Last());
            // A score drop is silent; a rise speaks the gain only; SetScore stays silent in minigame 3.
            Mgr.Update();
            Clear();
            m3.iScore = 2;
            Mgr.Update();
            m3.iScore = 9;
            Mgr.Update();
            uMinigame.Instance.SetScore(9);
            Assert.Equal(new[] { Loc.Get("mini3.gained", 7) }, _fx.Spoken);
        }

        [Fact]
        public void G6_MiniGame4SamplesHelpCurrentDollThrowAndPreview()
        {
            var m4 = Mgr.pMini4;
            m4.SetDollCount(4);
            m4.SetDoll(0, 0, -1); m4.SetDoll(1, 1, -1); m4.SetDoll(2, 2, -1); m4.SetDoll(3, 0, -1);
            Mgr.Open(4, 0);
            Assert.Equal(Loc.Get("minigame.open", Dm.Minigame_GetName(4), Dm.Minigame_GetDesc(4, 0), Dm.Minigame_GetDesc(4, 1),
                Dm.Mini_GetKeyInfo(4, 5)) + " " + Loc.Get("mini4.hint"), _fx.Said);
            Clear();
            _fx.Frame(KeyCode.Alpha1); _fx.Frame(KeyCode.Alpha2); _fx.Frame(KeyCode.Alpha3); _fx.Frame(KeyCode.H);
            Assert.Equal(new[] { "boy.ogg", "girl.ogg", "BombDoll.ogg" }, Files);
            Assert.Equal(Loc.Get("mini4.help"), _fx.Said);

            // Play starts: the current doll (a girl) is cued.
            Clear();
            m4.BeginGame();
            Assert.Equal(new[] { "refresh.ogg", "girl.ogg" }, Files);
            // Space throws her into the girls' bucket: throw, cheer, then the next doll (a boy).
            Clear();
            _fx.Frame(KeyCode.Space);
            Assert.Equal(1, m4.iNowCount);
            Assert.Equal(new[] { "throw.ogg", "yea.ogg", "refresh.ogg", "boy.ogg" }, Files);
            Assert.Equal(1.5f, Played[0].Vol);
            // Enter throws the boy to the middle: no cheer.
            Clear();
            _fx.Frame(KeyCode.Return);
            Assert.Equal(new[] { "throw.ogg", "refresh.ogg", "BombDoll.ogg" }, Files);
            // 1 previews the doll after the current one.
            Clear();
            _fx.Frame(KeyCode.Alpha1);
            Assert.Equal(new[] { "girl.ogg" }, Files);
        }

        [Fact]
        public void MiniGame4PreviewPastTheLastDollSaysNoMore()
        {
            var m4 = Mgr.pMini4;
            m4.SetDollCount(3);
            m4.SetDoll(2, 1, -1);
            Mgr.Open(4, 0);
            m4.BeginGame();
            Clear();
            _fx.Frame(KeyCode.Alpha2);
            Assert.Equal(new[] { "boy.ogg" }, Files);
            _fx.Frame(KeyCode.Alpha3);
            Assert.Equal(new[] { Loc.Get("mini4.no_more") }, _fx.Spoken);
            Assert.Single(Played);
        }

        [Fact]
        public void ModAudioIdsLoopsCleanupMissingFileAndLanePans()
        {
            string a = ModAudio.Play("channel.ogg"), b = ModAudio.Play("channel.ogg");
            Assert.StartsWith("channel.ogg_", a);
            Assert.NotEqual(a, b);
            Assert.Null(ModAudio.Play("missing.ogg"));

            // A one-shot is cleaned up after its length, once coroutines step.
            var oneShot = Sources[a];
            string loop = ModAudio.Play("fall.ogg", 0.5f, 1f, 1f, true);
            Time.Advance(oneShot.clip.length + 0.2f);
            Assert.True(Sources.ContainsKey(a));
            _fx.Frame();
            Assert.False(Sources.ContainsKey(a));
            Assert.True(oneShot == null);
            // A loop plays on until Stop.
            Assert.True(ModAudio.IsPlaying(loop));
            var loopSource = Sources[loop];
            ModAudio.Stop(loop);
            Assert.False(ModAudio.IsPlaying(loop));
            Assert.True(loopSource == null);

            Assert.Equal(new[] { -0.75f, -0.25f, 0.25f, 0.75f, 0f, 0f },
                new[] { 0, 1, 2, 3, 4, -1 }.Select(ModAudio.GetLanePan).ToArray());
        }
    }
}
