// Stand-in for MelonLoader, the mod loader that hosts the mod in the game: the base class, the
// logger (to the console), coroutines stepped once a frame, the registration attributes, and
// HarmonyX's PatchAll(Type) overload that MelonLoader's Harmony has and Lib.Harmony lacks.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnSceneWasLoaded(int buildIndex, string sceneName) { }
        public virtual void OnApplicationQuit() { }
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine(text);
        public static void Warning(string text) => Console.WriteLine("[Warning] " + text);
        public static void Error(string text) => Console.WriteLine("[Error] " + text);
    }

    /// <summary>Coroutines the host steps once a frame (Step), after Time has moved on.</summary>
    public static class MelonCoroutines
    {
        private static readonly List<IEnumerator> Running = new List<IEnumerator>();
        private static readonly Dictionary<IEnumerator, float> WaitUntil = new Dictionary<IEnumerator, float>();

        public static object Start(IEnumerator routine)
        {
            Running.Add(routine);
            Advance(routine);
            return routine;
        }

        public static void Step()
        {
            foreach (var routine in Running.ToArray())
            {
                if (WaitUntil.TryGetValue(routine, out var until) && Time.time < until) continue;
                Advance(routine);
            }
        }

        private static void Advance(IEnumerator routine)
        {
            WaitUntil.Remove(routine);
            if (!routine.MoveNext()) { Running.Remove(routine); return; }
            if (routine.Current is WaitForSeconds wait) WaitUntil[routine] = Time.time + wait.Seconds;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type; Name = name; Version = version; Author = author;
        }
    }

    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public class MelonGameAttribute : Attribute
    {
        public MelonGameAttribute(string developer = null, string name = null) { }
    }
}

namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>HarmonyX's PatchAll(Type): applies the patches one class declares.</summary>
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
