/*
 * Announces mini-game events through speech output by attaching Harmony postfixes to the shared
 * mini-game base class and to the second mini-game's cursor and bomb methods. The constructor
 * applies the five patches once per instance, finding each target by reflection with the stated
 * binding flags. The open postfix records the current game type and resets the score and cursor
 * memories. The score and cursor postfixes use those memories to suppress repeats, and the score
 * postfix also skips games 3 and 4. The finish postfix clears the type so the next opening is
 * spoken again. Every postfix catches its own exceptions and only logs them, so a failed
 * announcement is not thrown back into the patched game method.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Richman11Accessibility
{
    /// <summary>
    /// 小游戏通用播报处理器
    /// </summary>
    public class MiniGameHandler
    {
        public MiniGameHandler()
        {
            // One Harmony instance with its own ID applies all five patches. Each reflection
            // lookup must use the exact visibility of its target: OnOpenInit and ChangeBombAct are
            // looked up as non-public, and SetScore, FinGame and CheckTouch as public.
            var harmony = new HarmonyLib.Harmony("Richman11Accessibility.MiniGameHandler");

            // uMinigame.OnOpenInit → 游戏开始播报
            harmony.Patch(
                typeof(uMinigame).GetMethod("OnOpenInit", 
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic),
                postfix: new HarmonyLib.HarmonyMethod(typeof(MiniGameHandler), 
                    nameof(uMinigame_OnOpenInit_Postfix)));

            // uMinigame.SetScore → 得分实时播报
            harmony.Patch(
                typeof(uMinigame).GetMethod("SetScore",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public),
                postfix: new HarmonyLib.HarmonyMethod(typeof(MiniGameHandler), 
                    nameof(uMinigame_SetScore_Postfix)));

            // uMinigame.FinGame → 游戏结束播报
            harmony.Patch(
                typeof(uMinigame).GetMethod("FinGame",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public),
                postfix: new HarmonyLib.HarmonyMethod(typeof(MiniGameHandler), 
                    nameof(uMinigame_FinGame_Postfix)));

            // === 第二关 "传话游戏" ===

            // MiniGame2.CheckTouch → 光标移动播报
            harmony.Patch(
                typeof(MiniGame2).GetMethod("CheckTouch",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public),
                postfix: new HarmonyLib.HarmonyMethod(typeof(MiniGameHandler), 
                    nameof(MiniGame2_CheckTouch_Postfix)));

            // MiniGame2.ChangeBombAct → 炸弹动画 + 回车确认
            harmony.Patch(
                typeof(MiniGame2).GetMethod("ChangeBombAct",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic),
                postfix: new HarmonyLib.HarmonyMethod(typeof(MiniGameHandler), 
                    nameof(MiniGame2_ChangeBombAct_Postfix)));

            DebugLogger.Log(LogCategory.Handler, "MiniGameHandler", "initialized");
        }

        // === 通用游戏事件播报 ===

        private static int _lastOpenType = -1;

        /// <summary>uMinigame.OnOpenInit：游戏开始播报</summary>
        private static void uMinigame_OnOpenInit_Postfix(uMinigame __instance)
        {
            try
            {
                int type = (int)__instance.UserData;
                // A repeat call for the same type returns here before any reset. The opening is
                // therefore spoken once, until FinGame sets the type back to -1.
                if (type == _lastOpenType) return; // 防重复
                _lastOpenType = type;
                // Both memories are reset so the new game's first score and first cursor position
                // are spoken, even when they equal the previous game's last values.
                _lastScore = -1;
                _lastMini2Select = -1;

                string name = DataManager.Instance.Minigame_GetName(type);
                string desc0 = DataManager.Instance.Minigame_GetDesc(type, 0);
                string desc1 = DataManager.Instance.Minigame_GetDesc(type, 1);
                string keyInfo = DataManager.Instance.Mini_GetKeyInfo(type, 5);

                // The name, the two description lines and the key info fill the placeholders of
                // the localized open template in this order.
                string msg = Loc.Get("minigame.open", name, desc0, desc1, keyInfo);

                // 第1关进入说明阶段；第4关在开局播报后追加房间指南提示
                if (type == 1)
                {
                    MiniGame1Handler.EnterInstructionPhase();
                }
                else if (type == 4)
                {
                    // The game 4 hint is appended before output, so it is read in the same
                    // utterance as the opening. That game's handler is then switched into its
                    // instruction phase with a null argument.
                    msg += " " + Loc.Get("mini4.hint");
                    MiniGame4Handler.EnterInstructionPhase(null);
                }

                Tolk.Output(msg, true);
                DebugLogger.Log(LogCategory.Handler, "MiniGameHandler", 
                    $"OnOpenInit type={type} name={name}");
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGameHandler", 
                    $"OnOpenInit error: {ex.Message}");
            }
        }

        /// <summary>
        /// Holds the last score passed to SetScore. It is shared with OnOpenInit, which resets it
        /// to -1, and it is compared before anything else so identical repeated calls are dropped.
        /// </summary>
        private static int _lastScore = -1;

        /// <summary>uMinigame.SetScore：得分实时播报（防重复 + 跳过有自定义播报的关卡）</summary>
        private static void uMinigame_SetScore_Postfix(int score)
        {
            try
            {
                // 防止 Open() 和 OnOpenInit() 的重复调用
                if (score == _lastScore) return;
                // The score is stored before the game-type checks, so in games 3 and 4 it is still
                // tracked even though it is never spoken.
                _lastScore = score;

                // 第3关和第4关自己处理得分播报，避免重复
                if (_lastOpenType == 3 || _lastOpenType == 4) return;
                // Games 3 and 4 are excluded twice: once by the type recorded at open, and once by
                // the live iType of the current mini-game. The skip therefore still holds after
                // _lastOpenType has been cleared or was never set for this game.
                if (BattleMgr.MiniGame != null)
                {
                    int type = BattleMgr.MiniGame.iType;
                    if (type == 3 || type == 4) return;
                }

                Tolk.Output(Loc.Get("minigame.score", score));
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGameHandler", 
                    $"SetScore error: {ex.Message}");
            }
        }

        /// <summary>uMinigame.FinGame：游戏结束播报</summary>
        private static void uMinigame_FinGame_Postfix()
        {
            try
            {
                // The final score is read from the staff record of iUIStaff, not from the last
                // SetScore value. It is therefore announced even for games 3 and 4, whose live
                // scores are suppressed here.
                int userid = BattleMgr.Instance.iUIStaff;
                int score = BattleMgr.Base.GetStaffInfo(userid).iMiniGameScore;
                Tolk.Output(Loc.Get("minigame.finish", score));

                // This is reached only after the output succeeded, so an exception above leaves
                // the recorded type unchanged.
                _lastOpenType = -1;
                DebugLogger.Log(LogCategory.Handler, "MiniGameHandler", 
                    $"FinGame score={score}");
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGameHandler", 
                    $"FinGame error: {ex.Message}");
            }
        }

        // === 第二关 "传话游戏" ===

        private static int _lastMini2Select = -1;

        /// <summary>MiniGame2.CheckTouch：光标移动播报</summary>
        private static void MiniGame2_CheckTouch_Postfix(MiniGame2 __instance)
        {
            try
            {
                // iSelect is a non-public field, read through Traverse. A negative value produces
                // no speech.
                var t = HarmonyLib.Traverse.Create(__instance);
                int iSelect = t.Field("iSelect").GetValue<int>();
                if (iSelect < 0 || iSelect == _lastMini2Select) return; // 防重复
                _lastMini2Select = iSelect;

                // The index is zero-based but spoken one-based. For example, iSelect 2 is read as
                // position 3.
                Tolk.Output(Loc.Get("minigame2.cursor", iSelect + 1));
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGameHandler", 
                    $"CheckTouch error: {ex.Message}");
            }
        }

        /// <summary>MiniGame2.ChangeBombAct：炸弹动画播报 + 回车确认光标</summary>
        private static void MiniGame2_ChangeBombAct_Postfix(MiniGame2 __instance, int act)
        {
            try
            {
                // Confirming speaks the cursor even when it equals _lastMini2Select. It also
                // stores the value, so a following CheckTouch on the same cell stays silent.
                if (act == 3) // 光标确认
                {
                    // 立即播报当前光标位置（回车确认时）
                    var t = HarmonyLib.Traverse.Create(__instance);
                    int iSelect = t.Field("iSelect").GetValue<int>();
                    if (iSelect >= 0)
                    {
                        _lastMini2Select = iSelect;
                        Tolk.Output(Loc.Get("minigame2.cursor", iSelect + 1));
                    }
                }
                else if (act == 4) // 炸弹
                {
                    // Only act values 3 and 4 are announced; any other act is ignored.
                    Tolk.Output(Loc.Get("minigame2.bomb"));
                }
            }
            catch (Exception ex)
            {
                DebugLogger.Log(LogCategory.Handler, "MiniGameHandler", 
                    $"ChangeBombAct error: {ex.Message}");
            }
        }
    }
}
