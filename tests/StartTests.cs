/*
 * Checks that the mod starts up and takes keyboard input, through the shared ModFixture.
 * Reflection finds the handler fields on the mod's Main instance, and each must be set. A patched
 * UI method must exist and run its postfix when a screen opens and closes. Frames must run without
 * error, and Ctrl+D must toggle debug mode both ways.
 */
using System.Linq;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Xunit;

namespace Richman11Accessibility.Tests
{
    [Collection("Mod")]
    public class StartTests
    {
        private readonly ModFixture _fx;

        public StartTests(ModFixture fx) { _fx = fx; }

        [Fact]
        public void S1_ModLoadsBuildsEveryHandlerAndRunsFrames()
        {
            // Takes every field whose name ends in Handler, plus _uiTracker, so adding or removing
            // such a field changes the expected count of 38.
            var handlers = typeof(Main).GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(f => f.Name.EndsWith("Handler") || f.Name == "_uiTracker").ToList();
            Assert.Equal(38, handlers.Count);
            Assert.All(handlers, f => Assert.NotNull(f.GetValue(_fx.Mod)));
            Assert.Contains(Harmony.GetAllPatchedMethods(), m => m.DeclaringType == typeof(BaseUIAction) && m.Name == "OnOpen");

            // A patched game method, called, runs its postfix: UITracker logs the open in debug mode.
            Main.DebugMode = true;
            try
            {
                _fx.Clear();
                var screen = new uNews();
                screen.Open();
                screen.Close();
                Assert.Contains(_fx.Log, l => l.StartsWith("[UI OPEN]  uNews"));
                Assert.Contains(_fx.Log, l => l.StartsWith("[UI CLOSE] uNews"));
            }
            finally { Main.DebugMode = false; }

            // Thirty idle frames run every per-frame handler; any exception thrown here fails the
            // test.
            for (int i = 0; i < 30; i++) _fx.Frame();
        }

        [Fact]
        public void C1_CtrlDTogglesDebugModeAndSpeaksIt()
        {
            bool before = Main.DebugMode;
            _fx.Clear();
            _fx.Frame(KeyCode.LeftControl, KeyCode.D);
            Assert.Equal(!before, Main.DebugMode);
            _fx.Frame(KeyCode.RightControl, KeyCode.D);
            Assert.Equal(before, Main.DebugMode);
            // The order of speech depends on the starting state: if debug mode was already on, the
            // first press announces it turning off.
            Assert.Equal(before ? new[] { "调试模式已关闭", "调试模式已开启" } : new[] { "调试模式已开启", "调试模式已关闭" },
                _fx.Spoken.ToArray());
        }
    }
}
