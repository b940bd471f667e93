/*
 * Plays mod sound effects from a sounds folder beside the mod assembly, separately from the game's
 * own audio. Initialize must run first: it fixes the folder path and creates a root object that
 * persists across scenes, and until then Play and PlayClip return null. Clips are loaded once by
 * Preload into a cache keyed by filename. Each playback adds a new AudioSource to the root, and
 * the returned id keys that source in a dictionary used by Stop, UpdateSource and IsPlaying.
 * One-shot sounds are removed by a coroutine after their length, while looping sounds stay until
 * Stop or StopAll.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using MelonLoader;
using UnityEngine;
using UnityEngine.Networking;

namespace Richman11Accessibility
{
    /// <summary>
    /// Mod 自定义音频引擎
    /// 在独立 GameObject 上用 UnityWebRequest 加载 .ogg，与游戏 Sound 系统完全解耦。
    /// </summary>
    public static class ModAudio
    {
        // 已加载的 AudioClip 缓存
        private static readonly Dictionary<string, AudioClip> _clips = new Dictionary<string, AudioClip>();
        // 当前正在播放的 AudioSource 池（按 identifier 索引，方便外部控制）
        private static readonly Dictionary<string, AudioSource> _sources = new Dictionary<string, AudioSource>();
        // 挂载 AudioSource 的载体对象
        private static GameObject _audioRoot;
        // sounds 文件夹路径
        private static string _soundsPath;
        // 初始化标记
        private static bool _initialized = false;
        // AudioSource 计数器（用于分配唯一 ID）
        private static int _sourceIdCounter = 0;

        /// <summary>
        /// 初始化音频引擎：计算 sounds 文件夹路径并创建载体对象。
        /// </summary>
        public static void Initialize()
        {
            // Repeat calls return here, so Initialize creates only one root object.
            if (_initialized) return;

            // The path is taken from the executing assembly's location, so sound files must sit in
            // a sounds folder next to the mod's assembly file.
            _soundsPath = Path.Combine(
                Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location),
                "sounds"
            );
            _audioRoot = new GameObject("ModAudio");
            // DontDestroyOnLoad keeps the root, and the AudioSources attached to it, across scene
            // loads.
            UnityEngine.Object.DontDestroyOnLoad(_audioRoot);
            _initialized = true;
            DebugLogger.Log(LogCategory.Handler, "ModAudio", $"Initialized. Path: {_soundsPath}");
        }

        /// <summary>
        /// 预加载音效文件。加载完成后存入缓存，Play 时才能即时播放。
        /// 同步阻塞直到加载完成（OGG 通常很小，影响可忽略）。
        /// </summary>
        public static void Preload(string filename)
        {
            // The cache key is the name exactly as passed, using the dictionary's default
            // case-sensitive comparison.
            if (_clips.ContainsKey(filename)) return;

            string path = Path.Combine(_soundsPath, filename);
            // A missing file is only logged and nothing is cached. Every later Play of that name
            // therefore checks the disk again.
            if (!File.Exists(path))
            {
                DebugLogger.Log(LogCategory.Handler, "ModAudio", $"File not found: {path}");
                return;
            }

            try
            {
                // Backslashes become forward slashes to form a file URI. The using declaration
                // disposes the request when the method exits.
                using var request = UnityWebRequestMultimedia.GetAudioClip(
                    "file:///" + path.Replace("\\", "/"),
                    AudioType.OGGVORBIS
                );
                request.SendWebRequest();
                // The loop spins without yielding until isDone is set, so the load finishes inside
                // this call. Play can then use the clip immediately afterwards.
                while (!request.isDone) { }

                // Any other result goes on to GetContent. An exception from it is caught below and
                // logged, and the name stays out of the cache.
                if (request.result == UnityWebRequest.Result.ConnectionError ||
                    request.result == UnityWebRequest.Result.ProtocolError)
                {
                    DebugLogger.Log(LogCategory.Handler, "ModAudio", $"Load error {filename}: {request.error}");
                    return;
                }

                AudioClip clip = DownloadHandlerAudioClip.GetContent(request);
                clip.name = filename;
                _clips[filename] = clip;
                DebugLogger.Log(LogCategory.Handler, "ModAudio", $"Loaded: {filename}");
            }
            catch (Exception e)
            {
                DebugLogger.Log(LogCategory.Handler, "ModAudio", $"Preload error {filename}: {e.Message}");
            }
        }

        /// <summary>
        /// 播放音效。文件不存在或加载失败时返回 null。
        /// 返回唯一的 soundId 供后续持续调整使用。
        ///
        /// pan 范围：-1（全左）到 1（全右），0 = 居中
        /// pitch 范围：0.5（低八度）到 2.0（高八度），1.0 = 原调
        /// volume 范围：0.0 到 1.0
        /// loop：是否循环播放
        /// </summary>
        public static string Play(string filename, float pan = 0f, float pitch = 1f, float volume = 1f, bool loop = false)
        {
            // Before Initialize, no sound plays, nothing is logged and null is returned.
            if (!_initialized) return null;

            // _audioRoot 可能因为场景切换被销毁，重连保护
            if (_audioRoot == null)
            {
                // The root is recreated when Unity reports it destroyed; sources on the old root
                // are not carried over.
                _audioRoot = new GameObject("ModAudio");
                UnityEngine.Object.DontDestroyOnLoad(_audioRoot);
                DebugLogger.Log(LogCategory.Handler, "ModAudio", "Recreated _audioRoot");
            }

            // A clip that is not cached yet is loaded synchronously here. If it is still missing
            // afterwards, null is returned and no source is created.
            if (!_clips.ContainsKey(filename))
            {
                Preload(filename);
                if (!_clips.ContainsKey(filename)) return null;
            }

            // The counter is incremented before use and shared across all files. For example, the
            // third sound played overall, if it is bomb.ogg, gets the id bomb.ogg_3.
            string id = $"{filename}_{(++_sourceIdCounter)}";
            // A new component is added for every call instead of reusing one, so overlapping
            // sounds play independently.
            var source = _audioRoot.AddComponent<AudioSource>();
            source.clip = _clips[filename];
            source.spatialBlend = 0f;   // 完全忽略 3D 定位，纯 2D
            source.panStereo = pan;
            source.pitch = pitch;
            source.volume = volume;
            source.loop = loop;
            source.Play();

            _sources[id] = source;

            // 非循环音效播完后自动清理
            if (!loop)
            {
                // Cleanup waits for the clip length divided by the absolute pitch, plus 0.1 s. For
                // example, a 2 s clip at pitch 2 is removed after 1.1 s. The delay uses the
                // starting pitch, and a pitch of 0 makes it infinite.
                MelonLoader.MelonCoroutines.Start(CleanupAfterPlay(id, source.clip.length / Mathf.Abs(pitch) + 0.1f));
            }

            return id;
        }

        /// <summary>
        /// 用已知 AudioClip 对象直接播放（绕过文件名缓存，用于动态注入的内存 AudioClip）
        /// </summary>
        public static string PlayClip(AudioClip clip, float pan = 0f, float pitch = 1f, float volume = 1f, bool loop = false)
        {
            // Unlike Play, this rejects a null clip and never touches the file cache. The id is
            // built from clip.name, so clips with the same name differ only by the counter.
            if (!_initialized || clip == null) return null;

            // The root is recreated here as in Play, but without the log line.
            if (_audioRoot == null)
            {
                _audioRoot = new GameObject("ModAudio");
                UnityEngine.Object.DontDestroyOnLoad(_audioRoot);
            }

            string id = $"{clip.name}_{(++_sourceIdCounter)}";
            var source = _audioRoot.AddComponent<AudioSource>();
            source.clip = clip;
            source.spatialBlend = 0f;
            source.panStereo = pan;
            source.pitch = pitch;
            source.volume = volume;
            source.loop = loop;
            source.Play();

            _sources[id] = source;

            if (!loop)
                MelonLoader.MelonCoroutines.Start(CleanupAfterPlay(id, clip.length / Mathf.Abs(pitch) + 0.1f));

            return id;
        }

        /// <summary>
        /// 停止并销毁指定 soundId 的 AudioSource（通常用于停止循环音效）。
        /// </summary>
        public static void Stop(string id)
        {
            if (id == null) return;
            // An unknown or already removed id does nothing. A source already destroyed elsewhere
            // is just removed from the dictionary.
            if (_sources.TryGetValue(id, out var source))
            {
                if (source != null)
                {
                    source.Stop();
                    // Only the AudioSource component is destroyed; the shared root object stays.
                    UnityEngine.Object.Destroy(source);
                }
                _sources.Remove(id);
            }
        }

        /// <summary>
        /// 更新正在播放的音效的实时参数（用于循环音效的动态调整）。
        /// </summary>
        /// <param name="id">Play() 返回的 soundId</param>
        /// <param name="pan">声像：null = 不修改，非 null = 新值</param>
        /// <param name="pitch">音调：null = 不修改，非 null = 新值</param>
        /// <param name="volume">音量：null = 不修改，非 null = 新值</param>
        public static void UpdateSource(string id, float? pan = null, float? pitch = null, float? volume = null)
        {
            if (id == null) return;
            // Arguments left null keep their current value. For example, UpdateSource(id, pan:
            // -0.5f) moves only the pan. A new pitch does not reschedule the cleanup delay already
            // set for a one-shot sound.
            if (_sources.TryGetValue(id, out var source) && source != null)
            {
                if (pan.HasValue) source.panStereo = pan.Value;
                if (pitch.HasValue) source.pitch = pitch.Value;
                if (volume.HasValue) source.volume = volume.Value;
            }
        }

        /// <summary>
        /// 检查指定 soundId 的音效是否仍在播放（用于循环音效的生命周期管理）。
        /// </summary>
        public static bool IsPlaying(string id)
        {
            if (id == null) return false;
            // Returns false for a null, unknown, destroyed or stopped source. A one-shot sound
            // that has ended is false even before its cleanup removes it.
            return _sources.TryGetValue(id, out var source)
                && source != null
                && source.isPlaying;
        }

        /// <summary>
        /// 停止所有正在播放的音效。
        /// </summary>
        public static void StopAll()
        {
            foreach (var kvp in _sources)
            {
                if (kvp.Value != null)
                {
                    kvp.Value.Stop();
                    UnityEngine.Object.Destroy(kvp.Value);
                }
            }
            // Any pending cleanup coroutines later find their ids gone and do nothing.
            _sources.Clear();
        }

        // =========================================================
        // 小游戏音效预加载快捷方法
        // =========================================================

        /// <summary>
        /// 预加载第3关所需的全部音效。
        /// </summary>
        public static void PreloadMiniGame3()
        {
            // Each Preload skips names already cached, so files shared between games, such as
            // channel.ogg, are loaded only once.
            Preload("channel.ogg");
            Preload("refresh.ogg");
            Preload("balloon.ogg");
            Preload("bomb.ogg");
            Preload("balloonmove.ogg");
            Preload("bombmove.ogg");
            Preload("radar.ogg");
        }

        /// <summary>
        /// 预加载第1关所需的全部音效。
        /// </summary>
        public static void PreloadMiniGame1()
        {
            Preload("fall.ogg");
            Preload("gold.ogg");
            Preload("bombmove.ogg");
            Preload("channel.ogg");
            Preload("bang.ogg");
        }

        /// <summary>
        /// 预加载第4关所需的全部音效。
        /// </summary>
        public static void PreloadMiniGame4()
        {
            Preload("refresh.ogg");
            Preload("boy.ogg");
            Preload("girl.ogg");
            Preload("BombDoll.ogg");
            Preload("throw.ogg");
            Preload("yea.ogg");
        }

        /// <summary>
        /// 将车道索引 (0-3) 映射到标准声像值
        /// 0: 左端 (-0.75), 1: 左中 (-0.25), 2: 右中 (0.25), 3: 右端 (0.75), 其他: 正中 (0)
        /// </summary>
        public static float GetLanePan(int lane)
        {
            // Lanes sit 0.5 apart, symmetric about the centre. Any other value, including a
            // negative one, falls back to centre.
            switch (lane)
            {
                case 0: return -0.75f; // 最左端
                case 1: return -0.25f; // 左中
                case 2: return 0.25f;  // 右中
                case 3: return 0.75f;  // 最右端
                default: return 0f;    // 正中
            }
        }

        // 播放结束后清理 AudioSource
        private static IEnumerator CleanupAfterPlay(string id, float delay)
        {
            yield return new WaitForSeconds(delay);
            // The id lookup after the wait means a source already removed by Stop or StopAll is
            // not destroyed a second time.
            if (_sources.TryGetValue(id, out var source))
            {
                if (source != null) UnityEngine.Object.Destroy(source);
                _sources.Remove(id);
            }
        }
    }
}
