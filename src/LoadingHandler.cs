/*
 * Speaks the loading flow: a notice when a loading screen opens, each new tip, the progress value
 * at most every five seconds, the health notice screen's text, and the start of a scene movie. The
 * constructor attaches postfixes by reflection to both OnOpenInit methods and to uLoading.Update.
 * These share static fields, and the open postfix resets tip and progress state for the update
 * postfix. Update, called each frame, finds the movie object through ScenesManager and announces
 * when it turns active.
 */
using System;
using System.Reflection;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
	public class LoadingHandler
	{
		private const float ProgressInterval = 5f;

		private static string _lastTip = "";

		private static bool _movieAnnounced = false;

		private static bool _movieWasActive = false;

		private static float _progressTimer = 0f;

		private static int _lastProgressAnnounced = -1;

		private static GameObject _movieObj = null;

		public LoadingHandler()
		{
			Harmony harmony = new Harmony("Richman11Accessibility.LoadingHandler");
			harmony.Patch(typeof(uLoading).GetMethod("OnOpenInit", BindingFlags.Instance | BindingFlags.NonPublic), null, new HarmonyMethod(typeof(LoadingHandler), "uLoading_OnOpenInit_Postfix"));
			harmony.Patch(typeof(uLoading).GetMethod("Update", BindingFlags.Instance | BindingFlags.Public), null, new HarmonyMethod(typeof(LoadingHandler), "uLoading_Update_Postfix"));
			harmony.Patch(typeof(uHealth).GetMethod("OnOpenInit", BindingFlags.Instance | BindingFlags.NonPublic), null, new HarmonyMethod(typeof(LoadingHandler), "uHealth_OnOpenInit_Postfix"));
			DebugLogger.Log(LogCategory.Handler, "LoadingHandler", "initialized");
		}

		public void Update()
		{
			try
			{
				// The lookup repeats each frame until the movie object is found. Unity's null
				// check also becomes true once the cached object is destroyed, which triggers a
				// new lookup.
				if (_movieObj == null)
				{
					Type type = Type.GetType("ScenesManager, Assembly-CSharp");
					if (type == null)
					{
						return;
					}
					PropertyInfo property = type.GetProperty("Instance", BindingFlags.Static | BindingFlags.Public);
					if (property == null)
					{
						return;
					}
					object value = property.GetValue(null);
					if (value == null)
					{
						return;
					}
					FieldInfo field = type.GetField("pSceneMovie", BindingFlags.Instance | BindingFlags.Public);
					if (field == null)
					{
						return;
					}
					_movieObj = field.GetValue(value) as GameObject;
					if (_movieObj == null)
					{
						return;
					}
				}
				bool activeSelf = _movieObj.activeSelf;
				// Announces only on the frame the movie turns active. _movieAnnounced stays set
				// until the movie goes inactive, so each showing is spoken once.
				if (activeSelf && !_movieWasActive && !_movieAnnounced)
				{
					_movieAnnounced = true;
					Tolk.OutputHint(Loc.Get("loading.movie"));
					DebugLogger.Log(LogCategory.Handler, "LoadingHandler", "Movie started");
				}
				else if (!activeSelf && _movieWasActive)
				{
					_movieAnnounced = false;
				}
				_movieWasActive = activeSelf;
			}
			catch
			{
			}
		}

		private static void uLoading_OnOpenInit_Postfix(uLoading __instance)
		{
			try
			{
				_lastTip = "";
				_progressTimer = 0f;
				_lastProgressAnnounced = -1;
				int iOpenType = __instance.iOpenType;
				// Open types whose last digit is 1 are not announced, so 11 is silent and 12 is
				// spoken. The resets above apply to every type.
				if (iOpenType % 10 != 1)
				{
					Tolk.OutputHint(Loc.Get("loading.open"));
					DebugLogger.Log(LogCategory.Handler, "LoadingHandler", $"OnOpenInit type={iOpenType}");
				}
			}
			catch (Exception ex)
			{
				DebugLogger.Log(LogCategory.Handler, "LoadingHandler", "OnOpenInit error: " + ex.Message);
			}
		}

		private static void uHealth_OnOpenInit_Postfix(uHealth __instance)
		{
			try
			{
				Transform assetTransf = __instance.AssetTransf;
				// A missing child or component counts as an empty string, and the three parts are
				// still joined with separators; separators alone are not spoken.
				string text = assetTransf.Find("Title")?.GetComponent<Text>()?.text ?? "";
				string text2 = assetTransf.Find("Text")?.GetComponent<Text>()?.text ?? "";
				string text3 = assetTransf.Find("Tips")?.GetComponent<Text>()?.text ?? "";
				string text4 = (text + "。" + text2 + "。" + text3).Trim();
				if (!string.IsNullOrEmpty(text4.Trim('。')))
				{
					Tolk.Output(text4);
				}
				// Logged even when nothing was spoken.
				DebugLogger.Log(LogCategory.Handler, "LoadingHandler", "uHealth: " + text4);
			}
			catch (Exception ex)
			{
				DebugLogger.Log(LogCategory.Handler, "LoadingHandler", "uHealth error: " + ex.Message);
			}
		}

		private static void uLoading_Update_Postfix(uLoading __instance)
		{
			try
			{
				string text = Traverse.Create(__instance).Field("pText").GetValue<string>();
				// A tip is spoken only when its text differs from the last spoken one.
				if (!string.IsNullOrEmpty(text) && text != _lastTip)
				{
					_lastTip = text;
					Tolk.Output(text);
					DebugLogger.Log(LogCategory.Handler, "LoadingHandler", "Tip: " + text);
				}
				int iShowStep = __instance.iShowStep;
				// Progress outside 1 to 100 is ignored and does not advance the timer.
				if (iShowStep <= 0 || iShowStep > 100)
				{
					return;
				}
				_progressTimer += Time.deltaTime;
				// The timer is not reset while the value is unchanged, so once five seconds pass
				// the next new value is spoken at once. For example, 40 is spoken at 5.1 s, 40 at
				// 7 s stays silent, and 45 at 8 s is spoken and restarts the timer.
				if (_progressTimer >= 5f && iShowStep != _lastProgressAnnounced)
				{
					_progressTimer = 0f;
					_lastProgressAnnounced = iShowStep;
					Tolk.Output(Loc.Get("loading.progress", new object[1] { iShowStep }));
				}
			}
			catch
			{
			}
		}
	}
}
