using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using MelonLoader;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Richman11Accessibility.Tests
{
    /// <summary>
    /// Starts the mod once for the whole run, as the example host does: the type named by the
    /// assembly's MelonInfo, OnInitializeMelon, the "main" scene, then a game scene. Records every
    /// console line, and every line given to Tolk.Output (handlers switch DebugLogger's verbose
    /// log on and off, so speech is read at Tolk itself).
    /// </summary>
    public sealed class ModFixture
    {
        private static readonly List<string> SpokenLines = new List<string>();
        private static readonly List<string> QueuedLines = new List<string>();
        private readonly Recorder _recorder = new Recorder();

        public MelonMod Mod { get; }

        public ModFixture()
        {
            Console.SetOut(_recorder);
            new Harmony("Richman11Accessibility.Tests").Patch(AccessTools.Method(typeof(Tolk), nameof(Tolk.Output)),
                postfix: new HarmonyMethod(typeof(ModFixture), nameof(Output_Postfix)));
            new GameManager();
            var info = typeof(Main).Assembly.GetCustomAttribute<MelonInfoAttribute>();
            Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            Mod.OnInitializeMelon();
            Mod.OnSceneWasLoaded(0, "main");
            Mod.OnSceneWasLoaded(1, "game");
        }

        /// <summary>Every console line since the last Clear.</summary>
        public List<string> Log => _recorder.Lines;

        /// <summary>What was spoken since the last Clear, in order.</summary>
        public List<string> Spoken => SpokenLines.ToList();

        /// <summary>What was spoken since the last Clear without cutting off the line before it.</summary>
        public List<string> Queued => QueuedLines.ToList();

        /// <summary>Everything spoken since the last Clear, one line each.</summary>
        public string Said => string.Join("\n", Spoken);

        public void Clear()
        {
            _recorder.Lines.Clear();
            SpokenLines.Clear();
            QueuedLines.Clear();
        }

        private static void Output_Postfix(string text, bool interrupt)
        {
            if (string.IsNullOrEmpty(text)) return;
            SpokenLines.Add(text);
            if (!interrupt) QueuedLines.Add(text);
        }

        /// <summary>One frame with these keys down: time moves on, coroutines step, the open screens'
        /// Update runs, then OnUpdate.</summary>
        public void Frame(params KeyCode[] keys)
        {
            Input.SetKeys(keys);
            Time.Advance(1f / 60f);
            MelonCoroutines.Step();
            foreach (var screen in GameEntry.UI.Opened) screen.Invoke("Update");
            Mod.OnUpdate();
            Input.SetKeys();
        }

        /// <summary>Frames with no key pass for this long.</summary>
        public void Wait(float seconds)
        {
            for (float t = 0f; t < seconds; t += 1f / 60f) Frame();
        }

        private sealed class Recorder : StringWriter
        {
            public readonly List<string> Lines = new List<string>();
            public override void WriteLine(string value) { lock (Lines) Lines.Add(value); }
        }
    }

    [CollectionDefinition("Mod")]
    public class ModCollection : ICollectionFixture<ModFixture> { }
}
