/*
 * Gives spoken and positional audio feedback for MiniGame1 by attaching Harmony postfixes to its
 * game methods and to the game's SoundManager.Play. EnterInstructionPhase turns the handler on,
 * and number keys 1 to 3 then play a simulated falling item. BeginGame_Postfix switches to live
 * play. From then on, each spawned unit gets a looping fall sound that a timer coroutine swaps for
 * a ground loop, and collect, bomb and delete hooks stop that unit's sounds. Player moves re-pan
 * every live loop. All state is static and shared between the patches, the coroutines and the
 * public key handlers, and IsEnd_Postfix clears it when the game reports its end.
 */
using HarmonyLib;
using System;
using System.Reflection;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using MelonLoader;

namespace Richman11Accessibility
{
    public class MiniGame1Handler
    {
        /// <summary>
        /// Every patch and public handler checks these flags. _active must be set by
        /// EnterInstructionPhase, because BeginGame_Postfix only sets _gameRunning and leaves
        /// _active unchanged.
        /// </summary>
        private static bool _active;
        private static bool _instructionPhase;
        private static bool _gameRunning;

        /// <summary>
        /// Maps a unit slot key from MakeKey to the ModAudio id of that slot's looping fall sound.
        /// An entry exists only from spawn until landing or removal.
        /// </summary>
        private static readonly Dictionary<string, string> _fallSounds = new Dictionary<string, string>();
        /// <summary>
        /// Maps the slot key to the looping ground sound started by WaitForLanding. It plays until
        /// the unit is collected, bombed or deleted, or the game ends.
        /// </summary>
        private static readonly Dictionary<string, string> _groundSounds = new Dictionary<string, string>();
        private static readonly Dictionary<string, float> _spawnTimes = new Dictionary<string, float>();
        /// <summary>
        /// The grid cell of each tracked unit, read from the unit's iPos at spawn. Cells are laid
        /// out three per row, so column is pos % 3 and row is pos / 3.
        /// </summary>
        private static readonly Dictionary<string, int> _itemPositions = new Dictionary<string, int>();
        /// <summary>
        /// Player cell on the same grid. It keeps the value 4 until BeginGame, AddUnit or GodMove
        /// reads iNewPos.
        /// </summary>
        private static int _playerPos = 4;
        /// <summary>
        /// Seconds a spawned unit is treated as falling before its ground sound starts. It is taken
        /// from pData[7] in BeginGame_Postfix.
        /// </summary>
        private static float _fallDuration = 3.0f;

        // Reflection
        private static FieldInfo _fPData;
        /// <summary>
        /// Only pData, pBaseUnit, iNewPos and pUnit count toward _reflectionReady.
        /// </summary>
        private static FieldInfo _fPBaseUnit;
        private static FieldInfo _fINewPos;
        private static FieldInfo _fPUnit;
        private static FieldInfo _fINowTime;
        private static bool _reflectionReady;

        // Pending pan queues
        private static readonly Queue<float> _pendingPans171 = new Queue<float>();
        /// <summary>
        /// Each pan queue is filled and drained together with the volume queue of the same sound
        /// id, so the two queues of a pair keep the same length.
        /// </summary>
        private static readonly Queue<float> _pendingVols171 = new Queue<float>();
        private static readonly Queue<float> _pendingPans173 = new Queue<float>();
        private static readonly Queue<float> _pendingVols173 = new Queue<float>();

        // Simulation
        private static string _simFallSoundId;
        private static string _simGroundSoundId;
        /// <summary>
        /// Every simulation coroutine captures this value at start and exits at its next resume if
        /// the value has changed since.
        /// </summary>
        private static int _simGeneration;

        /// <summary>
        /// Constructing the handler installs all patches, resolves the reflected fields and
        /// preloads the mini-game clips, so it has to happen before any MiniGame1 method runs.
        /// </summary>
        public MiniGame1Handler()
        {
            var harmony = new Harmony("Richman11Accessibility.MiniGame1Handler");
            var NONPUBLIC = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            harmony.Patch(
                original: typeof(MiniGame1).GetMethod("BeginGame", BindingFlags.Instance | BindingFlags.Public),
                postfix: new HarmonyMethod(typeof(MiniGame1Handler), nameof(BeginGame_Postfix)));

            harmony.Patch(
                original: typeof(MiniGame1).GetMethod("IsEnd", BindingFlags.Instance | BindingFlags.Public),
                postfix: new HarmonyMethod(typeof(MiniGame1Handler), nameof(IsEnd_Postfix)));

            harmony.Patch(
                original: typeof(MiniGame1).GetMethod("AddUnit", NONPUBLIC),
                postfix: new HarmonyMethod(typeof(MiniGame1Handler), nameof(AddUnit_Postfix)));

            harmony.Patch(
                original: typeof(MiniGame1).GetMethod("GetUnit", NONPUBLIC),
                postfix: new HarmonyMethod(typeof(MiniGame1Handler), nameof(GetUnit_Postfix)));

            harmony.Patch(
                original: typeof(MiniGame1).GetMethod("BombUnit", NONPUBLIC),
                postfix: new HarmonyMethod(typeof(MiniGame1Handler), nameof(BombUnit_Postfix)));

            harmony.Patch(
                original: typeof(MiniGame1).GetMethod("DelUnit", NONPUBLIC),
                postfix: new HarmonyMethod(typeof(MiniGame1Handler), nameof(DelUnit_Postfix)));

            harmony.Patch(
                original: typeof(MiniGame1).GetMethod("GodMove", NONPUBLIC),
                postfix: new HarmonyMethod(typeof(MiniGame1Handler), nameof(GodMove_Postfix)));

            // Patch SoundManager.Play
            var soundMgrType = typeof(BattleMgr).Assembly.GetType("SoundManager");
            // SoundManager is looked up by name in BattleMgr's assembly. If the type or its Play
            // method is not found, native sounds are never re-panned, but the mod's own audio
            // still works.
            if (soundMgrType != null)
            {
                var playMethod = soundMgrType.GetMethod("Play", NONPUBLIC);
                if (playMethod != null)
                {
                    harmony.Patch(
                        original: playMethod,
                        postfix: new HarmonyMethod(typeof(MiniGame1Handler), nameof(SoundManager_Play_Postfix)));
                }
            }

            InitReflection();
            ModAudio.PreloadMiniGame1();

            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", "initialized");
        }

        private static void InitReflection()
        {
            var NONPUBLIC = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

            _fPData = typeof(MiniGame1).GetField("pData", NONPUBLIC);
            _fPBaseUnit = typeof(MiniGame1).GetField("pBaseUnit", NONPUBLIC);
            _fINewPos = typeof(MiniGame1).GetField("iNewPos", NONPUBLIC);
            _fPUnit = typeof(MiniGame1).GetField("pUnit", NONPUBLIC);
            _fINowTime = typeof(MiniGame1).GetField("iNowTime", NONPUBLIC);

            // If any of these four fields is missing, the simulation reads no pData and triggers
            // no game effect. The live patches check each field separately, or rely on the try
            // blocks around them.
            _reflectionReady = _fPData != null && _fPBaseUnit != null && _fINewPos != null && _fPUnit != null;

            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler",
                $"Reflection: ready={_reflectionReady} pData={_fPData != null} pUnit={_fPUnit != null} iNewPos={_fINewPos != null} iNowTime={_fINowTime != null}");
        }

        // ===== Public API =====

        public static void EnterInstructionPhase()
        {
            _active = true;
            _instructionPhase = true;
            _gameRunning = false;
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", "EnterInstructionPhase");
        }

        public static void Deactivate()
        {
            _active = false;
            _instructionPhase = false;
            _gameRunning = false;
            StopSimulation();
            StopAllGameSounds();
        }

        public static bool IsActive() { return _active; }

        public static bool IsGameRunning() { return _gameRunning; }

        /// <summary>
        /// Returns true only when the key was an arrow and was sent to the game during live play.
        /// The press is sent as a touch-down for the current player, with the player index passed
        /// as ScreenPos.
        /// </summary>
        public static bool HandleArrowKey(KeyCode key)
        {
            if (!_active || !_gameRunning) return false;

            eJoyType joyType;
            switch (key)
            {
                case KeyCode.LeftArrow: joyType = eJoyType.JoyType_LEFT; break;
                case KeyCode.RightArrow: joyType = eJoyType.JoyType_RIGHT; break;
                case KeyCode.UpArrow: joyType = eJoyType.JoyType_UP; break;
                case KeyCode.DownArrow: joyType = eJoyType.JoyType_DOWN; break;
                default: return false;
            }

            int playerIdx = GameManager.Instance.GetNowP();
            GameManager.Instance.Game_TouchEvent(
                Msg: eTouchType.eDown,
                pIsMobile: false,
                Sel: joyType,
                ScreenPos: playerIdx,
                x: 0,
                y: 0,
                cnt: 0
            );

            return true;
        }

        /// <summary>
        /// Speaks the cached player cell through the localized "mini1.pos" string. Passing true
        /// interrupts any speech already in progress.
        /// </summary>
        public static void AnnouncePosition()
        {
            if (!_active) return;
            Tolk.Output(Loc.Get("mini1.pos", _playerPos), true);
        }

        /// <summary>
        /// Keys 1, 2 and 3 select simulated item types 0, 1 and 2, and they work only during the
        /// instruction phase. Pressing a key while a simulation is playing cancels it first, so
        /// sounds never overlap.
        /// </summary>
        public static void HandleKey(KeyCode key)
        {
            if (!_active || !_instructionPhase) return;
            if (key != KeyCode.Alpha1 && key != KeyCode.Alpha2 && key != KeyCode.Alpha3) return;

            StopSimulation();
            // StopSimulation already increments the counter. The new coroutine gets the value
            // after this second increment, so any older coroutine sees a mismatch when it resumes.
            _simGeneration++;

            float fallTime = 3.0f;
            float groundTime = 2.0f;

            try
            {
                if (_reflectionReady && BattleMgr.MiniGame != null)
                {
                    var info = BattleMgr.MiniGame.GetInfo(1);
                    if (info != null)
                    {
                        int[] pData = (int[])_fPData.GetValue(info);
                        if (pData != null && pData.Length > 7)
                        {
                            // pData[7] is the fall time and pData[6] is the ground time, in whole
                            // seconds. The defaults of 3 and 2 stay in place when the array is
                            // shorter than eight entries or the read throws.
                            fallTime = pData[7];
                            groundTime = pData[6];
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"pData read error: {ex.Message}");
            }

            int itemType = 0;
            if (key == KeyCode.Alpha2) itemType = 1;
            else if (key == KeyCode.Alpha3) itemType = 2;

            // Type 2 always rings on the ground for 0.5 s, whatever pData[6] says.
            float simGroundTime = (itemType == 2) ? 0.5f : groundTime;
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"Simulate fall: type={itemType} fallTime={fallTime} groundTime={simGroundTime}");
            MelonCoroutines.Start(SimulateFall(itemType, fallTime, simGroundTime, _simGeneration));
        }

        /// <summary>
        /// Pan depends only on the column difference, scaled by 0.75 and clamped to [-1, 1].
        /// Example: item at cell 2 and player at cell 4 gives 2 - 1 = 1, so the pan is 0.75. Item
        /// at cell 0 and player at cell 5 gives 0 - 2 = -2, which is -1.5, clamped to -1.
        /// </summary>
        private static float CalcPan(int itemPos)
        {
            int dx = (itemPos % 3) - (_playerPos % 3);
            return Mathf.Clamp(dx * 0.75f, -1f, 1f);
        }

        /// <summary>
        /// Volume drops by 0.15 for each step of grid (Manhattan) distance. Example: item at cell 0
        /// and player at cell 4 differ by one column and one row, so the distance is 2 and the
        /// volume is 0.7. Callers halve this for the mod's loops, giving 0.35.
        /// </summary>
        private static float CalcVolume(int itemPos)
        {
            int srcCol = itemPos % 3;
            int srcRow = itemPos / 3;
            int dstCol = _playerPos % 3;
            int dstRow = _playerPos / 3;
            int dist = System.Math.Abs(srcCol - dstCol) + System.Math.Abs(srcRow - dstRow);
            return 1.0f - (dist * 0.15f);
        }

        /// <summary>
        /// Keys identify a slot (type and index), not an individual unit. Type 2 index 5 gives
        /// "2_5", and a later unit in the same slot reuses that key.
        /// </summary>
        private static string MakeKey(int type, int index)
        {
            return $"{type}_{index}";
        }

        /// <summary>
        /// Called after the player moves. Every tracked unit's fall and ground loops are re-panned
        /// and re-leveled against the new _playerPos, while their own cells stay as recorded at
        /// spawn.
        /// </summary>
        private static void UpdateAllSoundPositions()
        {
            int count = 0;
            foreach (var kvp in _itemPositions)
            {
                float pan = CalcPan(kvp.Value);
                float vol = CalcVolume(kvp.Value) * 0.5f;
                if (_fallSounds.TryGetValue(kvp.Key, out string falloc))
                {
                    ModAudio.UpdateSource(falloc, pan, null, vol);
                    count++;
                }
                if (_groundSounds.TryGetValue(kvp.Key, out string grndloc))
                {
                    ModAudio.UpdateSource(grndloc, pan, null, vol);
                    count++;
                }
            }
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"[UPDATE PAN] playerPos={_playerPos} items={_itemPositions.Count} updated={count} falls={_fallSounds.Count} grounds={_groundSounds.Count}");
        }

        /// <summary>
        /// The pending native-pan queues are cleared as well, so stale entries cannot pan native
        /// sounds in a later game.
        /// </summary>
        private static void StopAllGameSounds()
        {
            foreach (var kvp in _fallSounds)
                ModAudio.Stop(kvp.Value);
            _fallSounds.Clear();
            foreach (var kvp in _groundSounds)
                ModAudio.Stop(kvp.Value);
            _groundSounds.Clear();
            _spawnTimes.Clear();
            _itemPositions.Clear();
            _pendingPans171.Clear();
            _pendingVols171.Clear();
            _pendingPans173.Clear();
            _pendingVols173.Clear();
        }

        /// <summary>
        /// Safe to call for an unknown key: each lookup and removal just finds nothing.
        /// </summary>
        private static void StopItemSounds(string key)
        {
            if (_fallSounds.TryGetValue(key, out string falloc))
            {
                ModAudio.Stop(falloc);
                _fallSounds.Remove(key);
            }
            if (_groundSounds.TryGetValue(key, out string grndloc))
            {
                ModAudio.Stop(grndloc);
                _groundSounds.Remove(key);
            }
            _spawnTimes.Remove(key);
            _itemPositions.Remove(key);
        }

        /// <summary>
        /// Plays the same fall-then-ground sequence as live play, but centred. The fall loop uses
        /// pitch 0.45 for type 2, and it is followed by the game's own visual effect and then the
        /// ground loop.
        /// </summary>
        private static System.Collections.IEnumerator SimulateFall(int itemType, float fallTime, float groundTime, int gen)
        {
            // Play fall sound
            _simFallSoundId = ModAudio.Play("fall.ogg", 0f, itemType == 2 ? 0.45f : 1f, 0.5f, true);
            yield return new UnityEngine.WaitForSeconds(fallTime);
            // A new key press or StopSimulation changes _simGeneration during the wait. This check
            // then stops the sequence before it touches the newer simulation's sound ids.
            if (gen != _simGeneration) yield break;

            ModAudio.Stop(_simFallSoundId);
            _simFallSoundId = null;

            // Trigger the game's actual effect via reflection
            TriggerGameEffect(itemType);

            // Play ground sound
            if (groundTime > 0)
            {
                _simGroundSoundId = ModAudio.Play(itemType == 2 ? "bombmove.ogg" : "gold.ogg", 0f, 1f, 1f, true);
                yield return new UnityEngine.WaitForSeconds(groundTime);
                if (gen != _simGeneration) yield break;
                ModAudio.Stop(_simGroundSoundId);
                _simGroundSoundId = null;
            }
        }

        /// <summary>
        /// Item types 0 and 1 use their own base unit's "mini_104" child, and type 2 uses
        /// "mini_105". Any other type does nothing.
        /// </summary>
        private static void TriggerGameEffect(int itemType)
        {
            try
            {
                if (!_reflectionReady || BattleMgr.MiniGame == null) return;
                var info = BattleMgr.MiniGame.GetInfo(1);
                if (info == null) return;

                GameObject[] pBaseUnit = (GameObject[])_fPBaseUnit.GetValue(info);
                if (pBaseUnit == null) return;

                if (itemType == 0 || itemType == 1)
                {
                    if (pBaseUnit[itemType] != null)
                    {
                        Transform effect = pBaseUnit[itemType].transform.Find("mini_104");
                        if (effect != null)
                        {
                            // Turning the child off and then on re-enables it even when it is
                            // already active. Without the first call, a second simulation would
                            // not restart the effect.
                            effect.gameObject.SetActive(false);
                            effect.gameObject.SetActive(true);
                        }
                    }
                }
                else if (itemType == 2)
                {
                    if (pBaseUnit[2] != null)
                    {
                        Transform effect = pBaseUnit[2].transform.Find("mini_105");
                        if (effect != null)
                        {
                            effect.gameObject.SetActive(false);
                            effect.gameObject.SetActive(true);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"TriggerGameEffect error: {ex.Message}");
            }
        }

        /// <summary>
        /// Increments the generation before stopping the loops, so a coroutine that wakes later
        /// quits instead of stopping or starting sounds.
        /// </summary>
        private static void StopSimulation()
        {
            _simGeneration++;
            if (_simFallSoundId != null)
            {
                ModAudio.Stop(_simFallSoundId);
                _simFallSoundId = null;
            }
            if (_simGroundSoundId != null)
            {
                ModAudio.Stop(_simGroundSoundId);
                _simGroundSoundId = null;
            }
        }

        // ===== Landing Timer =====

        private static System.Collections.IEnumerator WaitForLanding(string key, int type, int itemPos, float fallTime, string fallId)
        {
            // The wait uses the fall duration captured at spawn, so a later change to
            // _fallDuration does not affect units already falling.
            yield return new WaitForSeconds(fallTime);
            if (!_active || !_gameRunning) yield break;
            // If the item was collected, bombed or deleted during the fall, its key is gone or
            // holds a newer item's fall loop in the reused slot, and no ground sound may start.
            if (!_fallSounds.TryGetValue(key, out string curFallId) || curFallId != fallId) yield break;

            ModAudio.Stop(_fallSounds[key]);
            _fallSounds.Remove(key);

            // The ground loop keeps the cell recorded at spawn, but it is leveled against the
            // current player position. Type 2 is pitched down to 0.8.
            string grndFile = (type == 2) ? "bombmove.ogg" : "gold.ogg";
            float pan = CalcPan(itemPos);
            float vol = CalcVolume(itemPos) * 0.5f;
            float pitch = (type == 2) ? 0.8f : 1f;
            string grndId = ModAudio.Play(grndFile, pan, pitch, vol, true);
            _groundSounds[key] = grndId;
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"[LAND] {key} pos={itemPos} -> {grndFile} pan={pan:F2} vol={vol:F2}");
        }

        // ===== Harmony Patches =====

        private static void BeginGame_Postfix(MiniGame1 __instance)
        {
            // Any instruction-phase simulation is cancelled before live play starts, so its loops
            // do not mix with spawned units.
            StopSimulation();
            _instructionPhase = false;
            _gameRunning = true;
            try
            {
                if (_fPData != null)
                {
                    int[] pData = (int[])_fPData.GetValue(__instance);
                    if (pData != null && pData.Length > 7)
                        _fallDuration = pData[7];
                }
                if (_fINewPos != null)
                    _playerPos = (int)_fINewPos.GetValue(__instance);
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"BeginGame read error: {ex.Message}");
            }
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"BeginGame - fallDuration={_fallDuration} playerPos={_playerPos}");
        }

        /// <summary>
        /// Runs after every IsEnd call. It acts only on the first true result while active, because
        /// Deactivate clears _active.
        /// </summary>
        private static void IsEnd_Postfix(bool __result)
        {
            if (__result && _active)
            {
                // Native pans must be reset before the state is cleared, because
                // SoundManager_Play_Postfix left panStereo changed on the game's sources.
                ResetNativeAudioPan();
                Deactivate();
                DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", "IsEnd - deactivated");
            }
        }

        /// <summary>
        /// Centres every source in entry 1 of pSoundList. Any missing member throws, and the
        /// exception is caught and only logged.
        /// </summary>
        private static void ResetNativeAudioPan()
        {
            try
            {
                var soundMgrType = typeof(BattleMgr).Assembly.GetType("SoundManager");
                var instanceProp = soundMgrType.GetProperty("Instance", BindingFlags.Public | BindingFlags.Static);
                var inst = instanceProp.GetValue(null);
                var soundListField = soundMgrType.GetField("pSoundList", BindingFlags.Public | BindingFlags.Instance);
                var soundList = soundListField.GetValue(inst) as System.Array;
                var soundClass = soundList.GetValue(1);
                var sourceField = soundClass.GetType().GetField("pSoundSource", BindingFlags.Public | BindingFlags.Instance);
                var sources = sourceField.GetValue(soundClass) as AudioSource[];
                if (sources != null)
                {
                    for (int i = 0; i < sources.Length; i++)
                    {
                        if (sources[i] != null)
                            sources[i].panStereo = 0f;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"ResetNativeAudioPan error: {ex.Message}");
            }
        }

        /// <summary>
        /// Applies queued pans to native sounds 171 and 173 in first-in, first-out order. Each Play
        /// of one of these ids takes the oldest entry that PrepareNativePan queued for it. When the
        /// queue is empty, the sound keeps its existing pan.
        /// </summary>
        private static void SoundManager_Play_Postfix(object __instance, object __0, int __1, int __2, bool __3)
        {
            if (!_active || !_gameRunning) return;
            if (__1 != 171 && __1 != 173) return;
            float pan = 0f, vol = 1f;
            if (__1 == 171 && _pendingPans171.Count > 0) {
                pan = _pendingPans171.Dequeue();
                // The volume is dequeued along with the pan only to keep the pair of queues
                // aligned. It is written to the log and not applied.
                vol = _pendingVols171.Dequeue();
            } else if (__1 == 173 && _pendingPans173.Count > 0) {
                pan = _pendingPans173.Dequeue();
                vol = _pendingVols173.Dequeue();
            } else {
                return;
            }
            try {
                var soundMgrType = __instance.GetType();
                var soundListField = soundMgrType.GetField("pSoundList", BindingFlags.Instance | BindingFlags.Public);
                var soundList = soundListField.GetValue(__instance) as Array;
                // __0 selects the sound-type entry in pSoundList. Within it, the playing source
                // with the highest index gets the pan.
                int typeIndex = (int)(ResType.eSoundType)__0;
                object soundClass = soundList.GetValue(typeIndex);
                var sourceField = soundClass.GetType().GetField("pSoundSource", BindingFlags.Instance | BindingFlags.Public);
                AudioSource[] sources = sourceField.GetValue(soundClass) as AudioSource[];
                if (sources != null) {
                    int lastIndex = -1;
                    for (int i = 0; i < sources.Length; i++) {
                        if (sources[i] != null && sources[i].isPlaying) {
                            lastIndex = i;
                        }
                    }
                    if (lastIndex >= 0) {
                        sources[lastIndex].panStereo = pan;
                    }
                }
                DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"[SOUND PAN] soundid={__1} pan={pan:F2} vol={vol:F2}");
            } catch (Exception ex) {
                DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"SoundManager_Play_Postfix error: {ex.Message}");
            }
        }

        /// <summary>
        /// Any id other than 171 goes into the 173 queues. Unlike the mod's loops, the volume here
        /// is not halved.
        /// </summary>
        private static void PrepareNativePan(int soundid, int itemPos)
        {
            float pan = CalcPan(itemPos);
            float vol = CalcVolume(itemPos);
            if (soundid == 171)
            {
                _pendingPans171.Enqueue(pan);
                _pendingVols171.Enqueue(vol);
                return;
            }
            _pendingPans173.Enqueue(pan);
            _pendingVols173.Enqueue(vol);
        }

        private static void AddUnit_Postfix(MiniGame1 __instance, int type, int pos)
        {
            if (!_active || !_gameRunning) return;

            // Read iPos from Unit instance
            int itemPos = -1;
            try
            {
                var NONPUBLIC = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
                var pUnit = _fPUnit.GetValue(__instance) as System.Array;
                if (pUnit != null)
                {
                    var unitGroup = pUnit.GetValue(type);
                    var pListField = unitGroup.GetType().GetField("pList", NONPUBLIC);
                    var pList = pListField.GetValue(unitGroup) as System.Array;
                    if (pList != null && pos < pList.Length)
                    {
                        var unitInst = pList.GetValue(pos);
                        var iPosField = unitInst.GetType().GetField("iPos", NONPUBLIC);
                        itemPos = (int)iPosField.GetValue(unitInst);
                    }
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"AddUnit read iPos error: {ex.Message}");
            }
            if (itemPos < 0) return;

            // Capture player position at spawn time
            if (_fINewPos != null) {
                try { _playerPos = (int)_fINewPos.GetValue(__instance); } catch { }
            }

            string key = MakeKey(type, pos);
            // The slot may still hold a ground loop from the unit that used it before, so that
            // loop is stopped before the new one is tracked.
            StopItemSounds(key);
            _itemPositions[key] = itemPos;

            float pan = CalcPan(itemPos);
            float vol = CalcVolume(itemPos) * 0.5f;
            // Type 2 falls at pitch 0.45, the same as the type-3 key in the simulation.
            float pitch = (type == 2) ? 0.45f : 1.0f;
            string file = "fall.ogg";
            string fallId = ModAudio.Play(file, pan, pitch, vol, true);
            _fallSounds[key] = fallId;
            _spawnTimes[key] = UnityEngine.Time.time;

            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"[SPAWN] {key} pos={itemPos} pan={pan:F2} vol={vol:F2} pitch={pitch:F1}");

            PrepareNativePan((type == 2) ? 173 : 171, itemPos);

            // fallId is passed so WaitForLanding can tell whether this exact loop is still the one
            // stored for the slot when the timer fires.
            MelonCoroutines.Start(WaitForLanding(key, type, itemPos, _fallDuration, fallId));
        }

        private static void GetUnit_Postfix(MiniGame1 __instance, int i, int j)
        {
            if (!_active || !_gameRunning) return;

            string key = MakeKey(i, j);
            // If the slot was never tracked, the native pan is taken from the player's own cell,
            // which gives pan 0 and volume 1.
            int grndPos = _itemPositions.ContainsKey(key) ? _itemPositions[key] : _playerPos;

            PrepareNativePan((i == 2) ? 173 : 171, grndPos);

            if (i == 2)
            {
                // Type 2 also plays a centred bang on collection, as well as the panned native
                // clip.
                ModAudio.Play("bang.ogg", 0f, 1f, 0.8f, false);
            }

            StopItemSounds(key);
            string typeName = i == 0 ? "coin" : i == 1 ? "ingot" : "mine";
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"[COLLECT] {typeName} index={j} -> sounds stopped, native clip played");
        }

        private static void BombUnit_Postfix(int i, int j)
        {
            if (!_active || !_gameRunning) return;

            string key = MakeKey(i, j);
            // An untracked slot falls back to cell 4 for both the bang and the native pan.
            int bombPos = _itemPositions.ContainsKey(key) ? _itemPositions[key] : 4;

            // Always queues for sound 173, whatever the unit's type.
            PrepareNativePan(173, bombPos);

            float pan = CalcPan(bombPos);
            // The bang uses 0.6 of the distance volume, where the loops use 0.5.
            float vol = CalcVolume(bombPos) * 0.6f;
            ModAudio.Play("bang.ogg", pan, 1f, vol, false);

            StopItemSounds(key);
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"[BOMB] type={i} index={j} pos={bombPos} -> bang + sounds stopped");
        }

        /// <summary>
        /// Only stops the slot's loops; no sound is played for a deletion.
        /// </summary>
        private static void DelUnit_Postfix(int i, int j)
        {
            if (!_active || !_gameRunning) return;
            StopItemSounds(MakeKey(i, j));
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"[DEL] type={i} index={j} -> sounds stopped");
        }

        private static void GodMove_Postfix(MiniGame1 __instance, int value)
        {
            if (!_active || !_gameRunning) return;
            // Negative values are ignored. If iNewPos cannot be read, nothing is played or
            // re-panned, so the loops stay matched to the last known player cell.
            if (value < 0) return;

            try { if (_fINewPos != null) _playerPos = (int)_fINewPos.GetValue(__instance); }
            catch { return; }

            // Play channel sound directly (no panning/pitch change)
            ModAudio.Play("channel.ogg", 0f, 1f, 0.8f, false);

            UpdateAllSoundPositions();
            DebugLogger.Log(LogCategory.Handler, "MiniGame1Handler", $"[MOVE] playerPos={_playerPos} direction={value}");
        }
    }
}
