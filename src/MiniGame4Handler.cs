/*
 * Gives audio feedback for the MiniGame4 doll game by attaching Harmony postfixes to CheckTouch,
 * UpdateGame, ResetGame, BeginGame and IsEnd, and by handling keys passed to HandleKey. Private
 * fields are read through FieldInfo handles cached once at construction. An instruction phase,
 * entered through EnterInstructionPhase, lets keys 1 to 3 play sample doll sounds and H speak
 * help. BeginGame switches to gameplay, where each advance of iNowCount plays the throw cue and
 * then the next doll's sound, and keys 1 to 3 preview dolls further ahead. IsEnd returning true
 * clears the armed state and the saved instance.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Tolk = Richman11Accessibility.Tolk;

namespace Richman11Accessibility
{
    public class MiniGame4Handler
    {
        private static bool _active = false;
        /// <summary>
        /// While true, HandleKey only plays sample sounds and the help text.
        /// </summary>
        private static bool _instructionPhase = false;
        /// <summary>
        /// Last seen iNowCount. A value of -1 keeps the advance checks in CheckTouch and UpdateGame
        /// off until ResetGame or BeginGame sets it to 0. Whichever of those two methods sees an
        /// advance first records it, so each advance plays the next doll's sound once.
        /// </summary>
        private static int _lastNowCount = -1;
        /// <summary>
        /// Lets UpdateGame log only the frame where iShowStep leaves 0.
        /// </summary>
        private static int _lastShowStep = -1;

        // 反射缓存
        private static FieldInfo _fNowCount;
        private static FieldInfo _fShowStep;
        private static FieldInfo _fPUnit;
        private static FieldInfo _fPUnitList;
        private static FieldInfo _fInfoType;
        private static FieldInfo _fInfoEndPos;
        private static bool _reflectionReady = false;

        // 保存游戏实例
        private static object _instance;

        /// <summary>
        /// Installs five postfixes, caches the reflection handles and preloads this game's sounds.
        /// </summary>
        public MiniGame4Handler()
        {
            var harmony = new Harmony("Richman11Accessibility.MiniGame4Handler");
            harmony.Patch(typeof(MiniGame4).GetMethod("CheckTouch", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame4Handler), nameof(CheckTouch_Postfix)));
            harmony.Patch(typeof(MiniGame4).GetMethod("UpdateGame", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame4Handler), nameof(UpdateGame_Postfix)));
            harmony.Patch(typeof(MiniGame4).GetMethod("ResetGame", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame4Handler), nameof(ResetGame_Postfix)));
            harmony.Patch(typeof(MiniGame4).GetMethod("BeginGame", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame4Handler), nameof(BeginGame_Postfix)));
            harmony.Patch(typeof(MiniGame4).GetMethod("IsEnd", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame4Handler), nameof(IsEnd_Postfix)));

            InitReflection();
            ModAudio.PreloadMiniGame4();
            DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "initialized");
        }

        private static void InitReflection()
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
            var gameType = typeof(MiniGame4);

            _fNowCount = gameType.GetField("iNowCount", flags);
            _fShowStep = gameType.GetField("iShowStep", flags);
            _fPUnit = gameType.GetField("pUnit", flags);
            _fPUnitList = gameType.GetField("pUnitList", flags);

            // pUnit holds sMini4Info entries that are read by iType and iEndPos. If the nested
            // type is missing, both handles stay null and readiness is false.
            Type infoType = gameType.GetNestedType("sMini4Info", BindingFlags.NonPublic);
            if (infoType != null)
            {
                _fInfoType = infoType.GetField("iType", flags);
                _fInfoEndPos = infoType.GetField("iEndPos", flags);
            }

            _reflectionReady = _fNowCount != null && _fShowStep != null &&
                _fPUnit != null && _fInfoType != null && _fInfoEndPos != null;
            DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler",
                $"Reflection: ready={_reflectionReady} fNowCount={_fNowCount != null} " +
                $"fShowStep={_fShowStep != null} fPUnit={_fPUnit != null} " +
                $"fInfoType={_fInfoType != null} fInfoEndPos={_fInfoEndPos != null}");
        }

        /// <summary>
        /// Arms gameplay mode with both trackers at -1; BeginGame then sets _lastNowCount to 0.
        /// </summary>
        public static void Activate()
        {
            _active = true;
            _instructionPhase = false;
            _lastNowCount = -1;
            _lastShowStep = -1;
        }

        /// <summary>
        /// Dropping the saved instance makes the gameplay keys in HandleKey do nothing until a
        /// postfix stores an instance again.
        /// </summary>
        public static void Deactivate()
        {
            _active = false;
            _instructionPhase = false;
            _instance = null;
        }

        /// <summary>
        /// Arms the handler in instruction mode with an instance supplied by the caller, and leaves
        /// the count trackers as they are.
        /// </summary>
        public static void EnterInstructionPhase(object instance)
        {
            _active = true;
            _instructionPhase = true;
            _instance = instance;
            DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "EnterInstructionPhase");
        }

        /// <summary>
        /// Stores the instance and arms count tracking at 0, but does not set _active, so nothing
        /// plays until BeginGame or EnterInstructionPhase.
        /// </summary>
        private static void ResetGame_Postfix(MiniGame4 __instance)
        {
            _instance = __instance;
            _lastNowCount = 0;
            DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "ResetGame - activated");
        }

        /// <summary>
        /// Activate resets _lastNowCount to -1, so it is set back to 0 afterwards; the first doll's
        /// sound plays immediately.
        /// </summary>
        private static void BeginGame_Postfix(MiniGame4 __instance)
        {
            _instance = __instance;
            Activate();
            _lastNowCount = 0;
            PlayCurrentDollSound(__instance);
            DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "BeginGame - gameplay started");
        }

        private static void IsEnd_Postfix(bool __result)
        {
            if (__result && _active)
            {
                Deactivate();
                DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "IsEnd - deactivated");
            }
        }

        /// <summary>
        /// Only TOUCH_DOWN and TOUCH matter. When iNowCount has risen, e.g. from 3 to 4, doll 3 was
        /// just handled. The throw cue plays, and yea follows if that doll's iType is not 2 and
        /// equals its iEndPos. Then, if iShowStep is still 0, the sound for doll 4 plays.
        /// </summary>
        private static void CheckTouch_Postfix(MiniGame4 __instance, eTouchType type, eJoyType state)
        {
            if (!_active || !_reflectionReady)
                return;

            if (type != eTouchType.TOUCH_DOWN && type != eTouchType.TOUCH)
                return;

            try
            {
                int iNowCount = (int)_fNowCount.GetValue(__instance);
                if (iNowCount > _lastNowCount && _lastNowCount >= 0)
                {
                    int dollIndex = iNowCount - 1;
                    var pUnitArr = (Array)_fPUnit.GetValue(__instance);
                    if (pUnitArr != null && dollIndex < pUnitArr.Length)
                    {
                        object o = pUnitArr.GetValue(dollIndex);
                        int itemType = (int)_fInfoType.GetValue(o);
                        int iEndPos = (int)_fInfoEndPos.GetValue(o);

                        ModAudio.Play("throw.ogg", 0f, 1f, 1.5f, false);
                        if (itemType != 2 && iEndPos == itemType)
                            ModAudio.Play("yea.ogg", 0f, 1f, 0.5f, false);
                    }
                    _lastNowCount = iNowCount;

                    int iShowStep = (int)_fShowStep.GetValue(__instance);
                    if (iShowStep == 0)
                        PlayCurrentDollSound(__instance);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "CheckTouch error: " + ex.Message);
            }
        }

        /// <summary>
        /// Catches count advances that CheckTouch did not see and refreshes the saved instance;
        /// nothing runs once iShowStep is nonzero.
        /// </summary>
        private static void UpdateGame_Postfix(MiniGame4 __instance)
        {
            if (!_active || !_reflectionReady)
                return;

            try
            {
                int iShowStep = (int)_fShowStep.GetValue(__instance);
                if (iShowStep != 0 && _lastShowStep == 0)
                    DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", $"Game ended, showStep={iShowStep}");

                _lastShowStep = iShowStep;
                if (iShowStep != 0)
                    return;

                int iNowCount = (int)_fNowCount.GetValue(__instance);
                if (iNowCount > _lastNowCount && _lastNowCount >= 0)
                {
                    _lastNowCount = iNowCount;
                    PlayCurrentDollSound(__instance);
                }

                _instance = __instance;
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "UpdateGame error: " + ex.Message);
            }
        }

        /// <summary>
        /// In gameplay, keys 1 to 3 preview the doll that many places after the current one; e.g.
        /// with iNowCount 4, key 2 reads index 6. An index past the end speaks the no-more message.
        /// Other keys give targetIndex -1, which fails both branches.
        /// </summary>
        public static void HandleKey(KeyCode key)
        {
            if (!_active)
                return;

            if (_instructionPhase)
            {
                if (key == KeyCode.Alpha1)
                    ModAudio.Play("boy.ogg", 0f, 1f, 1f, false);
                else if (key == KeyCode.Alpha2)
                    ModAudio.Play("girl.ogg", 0f, 1f, 1f, false);
                else if (key == KeyCode.Alpha3)
                    ModAudio.Play("BombDoll.ogg", 0f, 1f, 1f, false);
                else if (key == KeyCode.H)
                    Tolk.Output(Loc.Get("mini4.help"), true);
                return;
            }

            if (!_reflectionReady || _instance == null)
                return;

            try
            {
                int iNowCount = (int)_fNowCount.GetValue(_instance);
                var pUnitArr = (Array)_fPUnit.GetValue(_instance);
                if (pUnitArr == null) return;

                int targetIndex = -1;
                if (key == KeyCode.Alpha1) targetIndex = iNowCount + 1;
                else if (key == KeyCode.Alpha2) targetIndex = iNowCount + 2;
                else if (key == KeyCode.Alpha3) targetIndex = iNowCount + 3;

                if (targetIndex >= 0 && targetIndex < pUnitArr.Length)
                {
                    object o = pUnitArr.GetValue(targetIndex);
                    int itemType = (int)_fInfoType.GetValue(o);
                    PlayTypeSound(itemType);
                }
                else if (targetIndex >= pUnitArr.Length)
                {
                    Tolk.Output(Loc.Get("mini4.no_more"), true);
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "HandleKey error: " + ex.Message);
            }
        }

        /// <summary>
        /// Plays a quieter refresh cue, then the sound for the doll at iNowCount; does nothing once
        /// the count reaches the array length.
        /// </summary>
        private static void PlayCurrentDollSound(object instance)
        {
            if (!_reflectionReady) return;
            try
            {
                int iNowCount = (int)_fNowCount.GetValue(instance);
                var pUnitArr = (Array)_fPUnit.GetValue(instance);
                if (pUnitArr == null || iNowCount >= pUnitArr.Length) return;

                object o = pUnitArr.GetValue(iNowCount);
                int itemType = (int)_fInfoType.GetValue(o);

                ModAudio.Play("refresh.ogg", 0f, 1f, 0.5f, false);
                PlayTypeSound(itemType);
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame4Handler", "PlayCurrentDollSound error: " + ex.Message);
            }
        }

        /// <summary>
        /// iType 0 plays the girl sound, 1 the boy sound and 2 the bomb doll sound; other values
        /// are silent.
        /// </summary>
        private static void PlayTypeSound(int itemType)
        {
            switch (itemType)
            {
                case 0: ModAudio.Play("girl.ogg", 0f, 1f, 1f, false); break;
                case 1: ModAudio.Play("boy.ogg", 0f, 1f, 1f, false); break;
                case 2: ModAudio.Play("BombDoll.ogg", 0f, 1f, 1f, false); break;
            }
        }
    }
}
