/*
 * Wraps the native Tolk screen reader library in static methods and keeps a rolling list of the
 * last 30 spoken strings that can be browsed. Initialize loads the library once and sets the
 * availability flag that every speaking method checks, and Shutdown unloads it and clears both
 * flags so Initialize can run again. Output records text into the history and leaves browsing mode
 * even when no screen reader is available. HistoryUp and HistoryDown move a shared index through
 * that list. OutputHint also stores its text so RepeatHint can speak it again.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Richman11Accessibility
{
    /// <summary>
    /// P/Invoke wrapper for Tolk screen reader SDK.
    /// Supports debug history (up/down browse last 30 spoken texts).
    /// </summary>
    public static class Tolk
    {
        [DllImport("Tolk.dll", EntryPoint = "Tolk_Load")]
        private static extern void Tolk_Load();

        [DllImport("Tolk.dll", EntryPoint = "Tolk_Unload")]
        private static extern void Tolk_Unload();

        [DllImport("Tolk.dll", EntryPoint = "Tolk_IsLoaded")]
        private static extern bool Tolk_IsLoaded();

        [DllImport("Tolk.dll", EntryPoint = "Tolk_HasSpeech")]
        private static extern bool Tolk_HasSpeech();

        [DllImport("Tolk.dll", EntryPoint = "Tolk_Output", CharSet = CharSet.Unicode)]
        private static extern bool Tolk_Output(string text, bool interrupt);

        [DllImport("Tolk.dll", EntryPoint = "Tolk_Silence")]
        private static extern bool Tolk_Silence();

        [DllImport("Tolk.dll", EntryPoint = "Tolk_DetectScreenReader", CharSet = CharSet.Unicode)]
        private static extern IntPtr Tolk_DetectScreenReader();

        private static bool _available = false;
        private static bool _initialized = false;

        private static List<string> _history = new List<string>();
        /// <summary>
        /// -1 means not browsing; otherwise an index into _history, where 0 is the oldest entry.
        /// </summary>
        private static int _historyIndex = -1;
        private const int MaxHistory = 30;

        public static bool IsBrowsingHistory => _historyIndex >= 0;

        /// <summary>Last hint spoken (for repeat).</summary>
        public static string LastHint { get; set; } = "";

        /// <summary>Speak hint text, store for repeat.</summary>
        public static void OutputHint(string text, bool interrupt = true)
        {
            // Null is stored as an empty string, which RepeatHint treats as nothing to repeat.
            LastHint = text ?? "";
            Output(text, interrupt);
        }

        /// <summary>Repeat last hint.</summary>
        public static void RepeatHint()
        {
            if (!string.IsNullOrEmpty(LastHint))
                Output(LastHint);
        }

        /// <summary>Go to previous history entry (older) and speak.</summary>
        public static void HistoryUp()
        {
            if (_history.Count == 0) return;
            // The first press starts at the newest entry instead of stepping, and later presses
            // stop at 0. With 3 entries the index goes -1, 2, 1, 0, 0.
            if (_historyIndex < 0)
                _historyIndex = _history.Count - 1;
            else if (_historyIndex > 0)
                _historyIndex--;
            var item = _history[_historyIndex];
            DebugLogger.Log(LogCategory.State, $"[Tolk] 历史[{_historyIndex}]: {item}");
            // Speaks through the native call rather than Output, so the entry is not added again
            // and the browse index is not reset to -1.
            if (_available) { try { Tolk_Output(item, true); } catch { } }
        }

        /// <summary>Go to next history entry (newer) and speak.</summary>
        public static void HistoryDown()
        {
            if (_history.Count == 0) return;
            // Down also starts at the newest entry when not browsing, then stops at the last
            // index.
            if (_historyIndex < 0)
                _historyIndex = _history.Count - 1;
            else if (_historyIndex < _history.Count - 1)
                _historyIndex++;
            var item = _history[_historyIndex];
            DebugLogger.Log(LogCategory.State, $"[Tolk] 历史[{_historyIndex}]: {item}");
            if (_available) { try { Tolk_Output(item, true); } catch { } }
        }

        /// <summary>Exit history browsing, return to normal mode.</summary>
        public static void HistoryExit()
        {
            _historyIndex = -1;
        }

        public static bool IsAvailable => _available;

        public static void Initialize()
        {
            if (_initialized) return;
            try
            {
                Tolk_Load();
                // Counts as available only when the library loaded and reports a speech-capable
                // output.
                _available = Tolk_IsLoaded() && Tolk_HasSpeech();
                if (_available)
                {
                    var ptr = Tolk_DetectScreenReader();
                    // A null pointer from detection is reported as "Unknown".
                    var reader = ptr != IntPtr.Zero ? Marshal.PtrToStringUni(ptr) : "Unknown";
                    MelonLoader.MelonLogger.Msg($"[Tolk] Screen reader detected: {reader}");
                }
                else
                {
                    MelonLoader.MelonLogger.Warning("[Tolk] No screen reader detected.");
                }
            }
            catch (DllNotFoundException)
            {
                MelonLoader.MelonLogger.Error("[Tolk] Tolk.dll not found!");
                _available = false;
            }
            catch (Exception ex)
            {
                MelonLoader.MelonLogger.Error($"[Tolk] Init failed: {ex.Message}");
                _available = false;
            }
            // Set even after a failed load, so later calls do not retry until Shutdown clears it.
            _initialized = true;
        }

        public static void Output(string text, bool interrupt = true)
        {
            // Null or empty text is neither logged, stored nor spoken.
            if (string.IsNullOrEmpty(text)) return;
            DebugLogger.Log(LogCategory.State, $"[Tolk] {text}");
            _history.Add(text);
            // Adding a 31st entry drops the oldest, keeping at most MaxHistory items.
            if (_history.Count > MaxHistory) _history.RemoveAt(0);
            _historyIndex = -1; // exit history browsing on new output
            // History is recorded before this check, so it fills even without a screen reader.
            if (!_available) return;
            try { Tolk_Output(text, interrupt); }
            catch (Exception ex) { MelonLoader.MelonLogger.Warning($"[Tolk] Output failed: {ex.Message}"); }
        }

        public static void Silence()
        {
            if (!_available) return;
            try { Tolk_Silence(); } catch { }
        }

        public static void Shutdown()
        {
            // Does nothing unless Initialize has run; afterwards every speaking method returns
            // early until Initialize is called again.
            if (!_initialized) return;
            try { Tolk_Unload(); } catch { }
            _initialized = false;
            _available = false;
        }
    }
}
