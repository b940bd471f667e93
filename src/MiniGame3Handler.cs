/*
 * Gives audio and speech feedback for the MiniGame3 lane game by attaching Harmony postfixes to
 * its CheckTouch, UpdateGame, ResetGame and IsEnd methods. Private game fields are read through
 * FieldInfo handles cached once at construction, so every postfix depends on InitReflection having
 * run. ResetGame arms the handler and IsEnd disarms it. While armed, CheckTouch announces lane
 * changes, and UpdateGame scans three unit lists each frame to fire spawn cues, keep one looping
 * movement sound per live item, pulse a radar cue when something in the player's lane is in range,
 * and speak score gains. All state is static and shared by whichever game instance calls in.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using Tolk = Richman11Accessibility.Tolk;

namespace Richman11Accessibility
{
    public class MiniGame3Handler
    {
        /// <summary>
        /// Gate for every postfix except ResetGame and IsEnd. It is also cleared when an update
        /// throws or finds no unit array, which silences the handler until the next Activate.
        /// </summary>
        private static bool _active = false;
        /// <summary>
        /// Accumulates Time.deltaTime while a target is in range; the radar cue fires each time it
        /// reaches RadarInterval, so at most about ten pulses per second.
        /// </summary>
        private static float _radarTimer = 0f;
        private const float RadarInterval = 0.1f;
        /// <summary>
        /// PitchMin and PitchMax bound the movement-sound pitch, which is interpolated over item
        /// height from 0 to BaseHigh; PitchMax also marks a radar pulse when a bomb is in range.
        /// </summary>
        private const float PitchMin = 0.7f;
        private const float PitchMax = 1.5f;
        private const float BaseHigh = 14f;
        private const float BalloonMoveVolume = 2.5f;
        private const float BombMoveVolume = 0.6f;
        private const float RadarVolume = 2.5f;

        // 反射缓存
        private static FieldInfo _fNowPos;
        private static FieldInfo _fShowStep;
        private static FieldInfo _fNowTime;
        private static FieldInfo _fScore;
        private static FieldInfo _fPUnit;
        private static FieldInfo _fInfoCount;
        private static FieldInfo _fInfoPList;
        private static FieldInfo _fItemBUse;
        private static FieldInfo _fItemIPos;
        private static FieldInfo _fItemBeginDown;
        private static FieldInfo _fItemPUnit;
        /// <summary>
        /// Set once in InitReflection from three of the handles; GetLaneContent and UpdateGame
        /// return early while it is false.
        /// </summary>
        private static bool _reflectionReady = false;

        /// <summary>
        /// Holds the last lane announced, with -1 meaning none yet; _lastScore is -1 until the
        /// first update records a score, so the opening score is never spoken as a gain.
        /// </summary>
        private static int _lastPos = -1;
        private static int _lastScore = -1;
        /// <summary>
        /// Keyed by "type_index", e.g. "2_3" for slot 3 of list 2; maps each live item to the
        /// handle of its looping movement sound.
        /// </summary>
        private static readonly Dictionary<string, string> _moveSounds = new Dictionary<string, string>();
        /// <summary>
        /// Keys of items already announced as spawned. A key leaves when its item goes unused or
        /// starts falling, so a reused slot is announced again.
        /// </summary>
        private static readonly HashSet<string> _spawnedSet = new HashSet<string>();

        // 诊断：日志只打印一次
        private static bool _loggedOnce = false;

        /// <summary>
        /// Constructing the handler installs all four postfixes, caches the reflection handles and
        /// preloads this game's sounds.
        /// </summary>
        public MiniGame3Handler()
        {
            var harmony = new Harmony("Richman11Accessibility.MiniGame3Handler");
            harmony.Patch(typeof(MiniGame3).GetMethod("CheckTouch", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame3Handler), nameof(CheckTouch_Postfix)));
            harmony.Patch(typeof(MiniGame3).GetMethod("UpdateGame", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame3Handler), nameof(UpdateGame_Postfix)));
            harmony.Patch(typeof(MiniGame3).GetMethod("ResetGame", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame3Handler), nameof(ResetGame_Postfix)));
            harmony.Patch(typeof(MiniGame3).GetMethod("IsEnd", BindingFlags.Public | BindingFlags.Instance),
                postfix: new HarmonyMethod(typeof(MiniGame3Handler), nameof(IsEnd_Postfix)));

            InitReflection();
            ModAudio.PreloadMiniGame3();
            DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler", "initialized");
        }

        /// <summary>
        /// Field lookups include public and non-public instance members. The nested info and item
        /// types are searched as non-public only; if either is missing, its handles stay null and
        /// readiness is false.
        /// </summary>
        private static void InitReflection()
        {
            var flags = BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public;
            var gameType = typeof(MiniGame3);

            _fNowPos = gameType.GetField("iNowPos", flags);
            _fShowStep = gameType.GetField("iShowStep", flags);
            _fNowTime = gameType.GetField("iNowTime", flags);
            _fScore = gameType.GetField("iScore", flags);
            _fPUnit = gameType.GetField("pUnit", flags);

            // pUnit holds sMini3Info entries, each with a count and a pList of sBaseMini3Info
            // items.
            Type infoType = gameType.GetNestedType("sMini3Info", BindingFlags.NonPublic);
            Type itemType = gameType.GetNestedType("sBaseMini3Info", BindingFlags.NonPublic);

            if (infoType != null)
            {
                _fInfoCount = infoType.GetField("iCount", flags);
                _fInfoPList = infoType.GetField("pList", flags);
            }

            if (itemType != null)
            {
                _fItemBUse = itemType.GetField("bUse", flags);
                _fItemIPos = itemType.GetField("iPos", flags);
                _fItemBeginDown = itemType.GetField("iBeginDownTime", flags);
                _fItemPUnit = itemType.GetField("pUnit", flags);
            }

            _reflectionReady = _fPUnit != null && _fInfoCount != null && _fItemBUse != null;
            DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler",
                $"Reflection: ready={_reflectionReady} " +
                $"fNowPos={_fNowPos != null} fShowStep={_fShowStep != null} " +
                $"fPUnit={_fPUnit != null} fInfoCount={_fInfoCount != null} " +
                $"fInfoPList={_fInfoPList != null} fItemBUse={_fItemBUse != null} " +
                $"fItemIPos={_fItemIPos != null} fItemBeginDown={_fItemBeginDown != null} " +
                $"fItemPUnit={_fItemPUnit != null}");
        }

        /// <summary>
        /// Resets lane, score and radar tracking and silences any leftover loops, so nothing
        /// carries over from an earlier round.
        /// </summary>
        public static void Activate()
        {
            _active = true;
            _lastPos = -1;
            _lastScore = -1;
            _radarTimer = 0f;
            _spawnedSet.Clear();
            StopAllMoveSounds();
        }

        /// <summary>
        /// Stops loops and, through StopAllMoveSounds, forgets spawned items; the tracked lane and
        /// score are left for Activate to reset.
        /// </summary>
        public static void Deactivate()
        {
            _active = false;
            StopAllMoveSounds();
        }

        /// <summary>
        /// Runs after each game reset. _lastPos is set to 1 after Activate, so a first CheckTouch
        /// that reports lane 1 is not announced, while spawns in lane 1 are spoken.
        /// </summary>
        private static void ResetGame_Postfix(MiniGame3 __instance)
        {
            Activate();
            _lastPos = 1;
            DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler", "ResetGame - activated");
        }

        /// <summary>
        /// Only a true result while armed disarms the handler, so repeated IsEnd polls after the
        /// end do nothing further.
        /// </summary>
        private static void IsEnd_Postfix(bool __result)
        {
            if (__result && _active)
            {
                Deactivate();
                DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler", "IsEnd - deactivated");
            }
        }

        /// <summary>
        /// Announces a lane only when iNowPos differs from the last one and is not negative. For
        /// example, moving from 2 to 3 plays the channel cue panned for lane 3 and speaks "3"
        /// followed by whatever GetLaneContent finds there.
        /// </summary>
        private static void CheckTouch_Postfix(MiniGame3 __instance)
        {
            if (!_active)
                return;

            try
            {
                int iNowPos = (int)_fNowPos.GetValue(__instance);
                DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler", $"CheckTouch: pos={iNowPos} lastPos={_lastPos}");
                if (iNowPos == _lastPos || iNowPos < 0)
                    return;

                // Recorded before speaking, so a failure further down still prevents the same lane
                // being repeated.
                _lastPos = iNowPos;
                float pan = ModAudio.GetLanePan(iNowPos);
                ModAudio.Play("channel.ogg", pan, 1f, 1f, false);

                string content = GetLaneContent(__instance, iNowPos);
                if (string.IsNullOrEmpty(content))
                    Tolk.Output(iNowPos.ToString(), true);
                else
                    Tolk.Output($"{iNowPos} {content}", true);
            }
            catch (Exception ex)
            {
                // Errors are logged and the handler stays armed, unlike in UpdateGame.
                DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler", $"CheckTouch error: {ex.Message}");
            }
        }

        /// <summary>
        /// Counts items in a lane across the three unit lists, with list 2 counted as bombs and the
        /// others as balloons. Only items in use whose iBeginDownTime is zero or less are counted.
        /// For two balloons and one bomb it returns the count and localized balloon word, a space,
        /// then the bomb count and word. It returns an empty string when nothing matches or
        /// reflection is not ready.
        /// </summary>
        private static string GetLaneContent(MiniGame3 instance, int lane)
        {
            if (!_reflectionReady)
                return "";

            var pUnitArr = (Array)_fPUnit.GetValue(instance);
            if (pUnitArr == null)
                return "";

            int balloonCount = 0;
            int bombCount = 0;

            for (int type = 0; type < 3; type++)
            {
                var info = pUnitArr.GetValue(type);
                int count = (int)_fInfoCount.GetValue(info);
                var pList = (Array)_fInfoPList.GetValue(info);
                if (pList == null)
                    continue;

                // count is capped by pList.Length, so the loop never indexes past the array.
                for (int i = 0; i < count; i++)
                {
                    if (i >= pList.Length)
                        break;

                    object item = pList.GetValue(i);
                    bool bUse = (bool)_fItemBUse.GetValue(item);
                    int iPos = (int)_fItemIPos.GetValue(item);
                    float beginDown = (float)_fItemBeginDown.GetValue(item);

                    if (bUse && iPos == lane && beginDown <= 0)
                    {
                        if (type == 2) bombCount++;
                        else balloonCount++;
                    }
                }
            }

            string content = "";
            if (balloonCount > 0)
                content += $"{balloonCount}{Loc.Get("mini3.balloon")}";
            if (bombCount > 0)
            {
                if (content.Length > 0) content += " ";
                content += $"{bombCount}{Loc.Get("mini3.bomb")}";
            }
            return content;
        }

        /// <summary>
        /// Per-frame scan that runs only while iShowStep is 0. Any exception is logged and disarms
        /// the handler until the next Activate.
        /// </summary>
        private static void UpdateGame_Postfix(MiniGame3 __instance)
        {
            if (!_active || !_reflectionReady)
                return;

            try
            {
                if (!_loggedOnce)
                {
                    _loggedOnce = true;
                    DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler",
                        $"First Update: instance={__instance != null}, type={__instance?.GetType().Name}");

                    // 先打印一个基本值试试是否可读
                    var rawStep = _fShowStep.GetValue(__instance);
                    DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler",
                        $"iShowStep raw={rawStep}");

                    var rawPUnit = _fPUnit.GetValue(__instance);
                    DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler",
                        $"pUnit raw={rawPUnit}, isNull={rawPUnit == null}");
                }

                int iShowStep = (int)_fShowStep.GetValue(__instance);
                if (iShowStep != 0)
                    return;

                var pUnitArr = (Array)_fPUnit.GetValue(__instance);
                // A missing unit array disarms the handler instead of retrying each frame.
                if (pUnitArr == null)
                {
                    DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler", "pUnit is null");
                    _active = false;
                    return;
                }

                int iNowPos = (int)_fNowPos.GetValue(__instance);
                bool hasShootableBalloon = false;
                bool hasShootableBomb = false;

                // Lists 0 and 1 are treated as balloons and list 2 as bombs, matching
                // GetLaneContent.
                for (int type = 0; type < 3; type++)
                {
                    var info = pUnitArr.GetValue(type);
                    if (info == null) continue;

                    int count = (int)_fInfoCount.GetValue(info);
                    var pList = (Array)_fInfoPList.GetValue(info);
                    if (pList == null) continue;

                    for (int i = 0; i < count; i++)
                    {
                        if (i >= pList.Length) break;
                        object item = pList.GetValue(i);
                        if (item == null) continue;

                        bool bUse = (bool)_fItemBUse.GetValue(item);
                        float beginDown = (float)_fItemBeginDown.GetValue(item);
                        int iPos = (int)_fItemIPos.GetValue(item);
                        string key = $"{type}_{i}";

                        // Items that are unused or have a positive iBeginDownTime lose their loop
                        // and their spawn mark. They go silent and are announced again when they
                        // come back into play.
                        if (!bUse || beginDown > 0)
                        {
                            if (_moveSounds.ContainsKey(key))
                            {
                                ModAudio.Stop(_moveSounds[key]);
                                _moveSounds.Remove(key);
                            }
                            if (_spawnedSet.Contains(key))
                                _spawnedSet.Remove(key);
                            continue;
                        }

                        // The first frame an item counts as live plays its spawn cue once.
                        if (!_spawnedSet.Contains(key))
                        {
                            _spawnedSet.Add(key);
                            OnBalloonSpawn(type, iPos);
                        }

                        // Height comes from the object's local y. Items without a GameObject keep
                        // their spawn mark but get no movement sound and never count toward the
                        // radar.
                        var go = _fItemPUnit.GetValue(item) as GameObject;
                        if (go != null)
                        {
                            float y = go.transform.localPosition.y;
                            UpdateMoveSound(type, i, iPos, y);

                            // 气球高度范围判定 1~12.5
                            if (iPos == iNowPos && y > 1f && y < 12.5f)
                            {
                                if (type == 2) hasShootableBomb = true;
                                else hasShootableBalloon = true;
                            }
                        }
                    }
                }

                // Called on every scanned frame, so the radar timer also resets when nothing is in
                // range.
                UpdateRadar(hasShootableBalloon, hasShootableBomb, iNowPos);

                // Reads the public iScore directly. A rise, e.g. from 10 to 30, speaks the gain of
                // 20, while drops and the first recorded score (_lastScore -1) are silent.
                int iScore = __instance.iScore;
                if (iScore != _lastScore && _lastScore >= 0)
                {
                    int gained = iScore - _lastScore;
                    if (gained > 0)
                        Tolk.Output(Loc.Get("mini3.gained", gained), true);
                }
                _lastScore = iScore;
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame3Handler", "Update error: " + ex.ToString());
                _active = false;
            }
        }

        /// <summary>
        /// Plays a refresh cue plus a bomb or balloon cue panned to the lane. It speaks the lane
        /// and item word only if this is the lane the player last moved to.
        /// </summary>
        private static void OnBalloonSpawn(int type, int lane)
        {
            float pan = ModAudio.GetLanePan(lane);
            ModAudio.Play("refresh.ogg", pan, 1f, 1f, false);
            if (type == 2)
                ModAudio.Play("bomb.ogg", pan, 1f, 1f, false);
            else
                ModAudio.Play("balloon.ogg", pan, 1f, 1f, false);

            if (lane == _lastPos)
            {
                string msg = type == 2 ? Loc.Get("mini3.bomb") : Loc.Get("mini3.balloon");
                Tolk.Output($"{lane} {msg}", true);
            }
        }

        /// <summary>
        /// Maps height to pitch linearly: y 0 gives 0.7, y 7 is halfway and gives 1.1, and y 14 or
        /// more is clamped to 1.5. A loop is started when the key has none or its sound has
        /// stopped; otherwise the existing source is given the new pan and pitch.
        /// </summary>
        private static void UpdateMoveSound(int type, int index, int lane, float y)
        {
            string key = $"{type}_{index}";
            float pan = ModAudio.GetLanePan(lane);
            float ratio = Mathf.Clamp01(y / BaseHigh);
            float pitch = Mathf.Lerp(PitchMin, PitchMax, ratio);
            string soundFile = (type == 2) ? "bombmove.ogg" : "balloonmove.ogg";
            float volume = (type == 2) ? BombMoveVolume : BalloonMoveVolume;

            bool shouldUpdate = !_moveSounds.ContainsKey(key) || !ModAudio.IsPlaying(_moveSounds[key]);
            if (shouldUpdate)
            {
                string handle = ModAudio.Play(soundFile, pan, pitch, volume, true);
                _moveSounds[key] = handle;
            }
            else
            {
                ModAudio.UpdateSource(_moveSounds[key], pan, pitch, null);
            }
        }

        /// <summary>
        /// The radar is centered (pan 0) and pitched 1.0 for balloons, or 1.5 whenever a bomb is in
        /// range, even if a balloon is too. Several targets in range still give one pulse per
        /// interval.
        /// </summary>
        private static void UpdateRadar(bool hasShootableBalloon, bool hasShootableBomb, int lane)
        {
            if (hasShootableBalloon || hasShootableBomb)
            {
                _radarTimer += Time.deltaTime;
                if (_radarTimer >= RadarInterval)
                {
                    _radarTimer = 0f;
                    float pitch = hasShootableBomb ? PitchMax : 1f;
                    ModAudio.Play("radar.ogg", 0f, pitch, RadarVolume, false);
                }
            }
            else
            {
                _radarTimer = 0f;
            }
        }

        /// <summary>
        /// Also clears the spawned set, so items that are still live are treated as new spawns on
        /// the next update and replay their spawn cues.
        /// </summary>
        private static void StopAllMoveSounds()
        {
            foreach (var kvp in _moveSounds)
                ModAudio.Stop(kvp.Value);
            _moveSounds.Clear();
            _spawnedSet.Clear();
        }
    }
}
