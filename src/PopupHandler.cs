/*
 * Gives screen-reader access to the game's two popup types and to the load and save slot screens
 * by pairing Harmony hooks with a per-frame Update. Each OnOpenInit postfix arms a 0.4-second
 * Enter block and speaks a prompt. The popup ones also reset focus to confirm and announce title,
 * body and buttons. The CheckTouchEvent prefixes drop the A state while the block lasts, and
 * Update counts it down. Update reads the open popup's button mode, lets Left/Right toggle focus
 * and runs the focused button on Enter, while the uLoad SetSelect postfix speaks the highlighted
 * slot.
 */
using System;
using HarmonyLib;
using UnityEngine;

namespace Richman11Accessibility
{
    // 处理游戏弹窗（uPopup / uPopupGame）：
    //   - 弹窗打开时读标题 + 正文
    //   - Enter 执行按钮
    //   - Left/Right 切换按钮焦点
    //   - 在弹窗打开的短暂窗口期阻断 Enter 穿透到底层菜单
    public class PopupHandler
    {
            // ─── 初始化 Harmony 补丁 ──────────────────────────────────────────────────
            public PopupHandler()
            {
                // Each handler uses its own Harmony id, and PatchAll with this type applies only
                // the [HarmonyPatch] methods declared on PopupHandler.
                var harmony = new HarmonyLib.Harmony("Richman11Accessibility.PopupHandler");
                harmony.PatchAll(typeof(PopupHandler));
                DebugLogger.Log(LogCategory.Handler, "PopupHandler", "initialized");
            }

            // ─── 状态 ───
            private static int _focus = 0;          // 0 = 确认，1 = 取消
            /// <summary>
            /// Holds the text AnnouncePopup last spoke, so an identical announcement stays silent
            /// until an OnClose postfix clears it.
            /// </summary>
            private static string _lastAnnounce = "";
            private static bool _hasTwoButtons = false;

            public static bool IsPopupOpen =>
                GameEntry.UI.IsOpen("uPopupGame") ||
                GameEntry.UI.IsOpen("uPopup");

            // Enter 阻断计时器（弹窗打开后的 0.4s 内阻断，防止穿透）
            internal static float BlockEnterTimer = 0f;
            /// <summary>
            /// Every open hook sets the timer to this full value, so an opening during an earlier
            /// block restarts the 0.4 s rather than adding to it; at 60 fps Update's deltaTime
            /// subtraction ends it after about 24 frames.
            /// </summary>
            private const float BlockDuration = 0.4f;
            public static bool IsBlockingEnter => BlockEnterTimer > 0f;

            // 上一次处理 Enter 的帧号
            internal static int LastEnterHandledFrame = -1;

            // ─── Update：处理聚焦切换和 Enter 确认 ───────────────────────────────────
            public void Update()
            {
                // 阻断计时器衰减
                if (BlockEnterTimer > 0f)
                    BlockEnterTimer -= Time.deltaTime;

                // The countdown above runs before this early return, so blocks armed by the uLoad
                // and uSave hooks, which are not popups, still expire.
                if (!GameEntry.UI.IsOpen("uPopupGame") && !GameEntry.UI.IsOpen("uPopup"))
                    return;

                sPopupInfo info = null;
                Action onSure = null;
                Action onCancel = null;

                // uPopupGame is checked first, so if both are open its buttons win; an open UI
                // whose Instance is null leaves info null and the frame does nothing.
                if (GameEntry.UI.IsOpen("uPopupGame") && uPopupGame.Instance != null)
                {
                    info = uPopupGame.Instance.pPopupInfo;
                    // The lambdas read Instance when they are invoked, not when they are built.
                    onSure = () => uPopupGame.Instance.OnSureClick();
                    onCancel = () => uPopupGame.Instance.OnCancelClick();
                }
                else if (GameEntry.UI.IsOpen("uPopup") && uPopup.Instance != null)
                {
                    info = uPopup.Instance.pPopupInfo;
                    onSure = () => uPopup.Instance.OnSureClick();
                    onCancel = () => uPopup.Instance.OnCancelClick();
                }

                // btnflag 0 gets no key handling; 1 takes the single-button path and any other
                // value falls through to the two-button path.
                if (info == null || info.btnflag == 0)
                    return;

                // ── 1按钮弹窗：只有确认按钮，Enter 直接触发 ──
                if (info.btnflag == 1)
                {
                    if ((Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)))
                    {
                        // 如果在阻断窗口内，跳过（防止穿透）
                        if (BlockEnterTimer > 0f)
                            return;

                        DebugLogger.Log(LogCategory.Handler, "PopupHandler", "Enter -> 单按钮确认");
                        // Marks Enter as taken for this frame and records the frame number, for
                        // code that reads these fields to see the key was already handled.
                        KeyboardHandler.EnterConsumedThisFrame = true;
                        LastEnterHandledFrame = Time.frameCount;
                        onSure?.Invoke();
                    }
                    // Returning here keeps the arrow keys from toggling a focus that has no second
                    // button.
                    return;
                }

                // ── 2按钮弹窗 ──
                string sureText = !string.IsNullOrEmpty(info.btnstrok) ? info.btnstrok : DataManager.Instance.GetText(171);
                string cancelText = !string.IsNullOrEmpty(info.btnstrcancel) ? info.btnstrcancel : DataManager.Instance.GetText(172);

                // Left/Right 切换焦点
                if (Input.GetKeyDown(KeyCode.LeftArrow) || Input.GetKeyDown(KeyCode.RightArrow))
                {
                    // Left and Right both just flip between the two buttons, so either key moves
                    // confirm to cancel and back.
                    _focus = _focus == 0 ? 1 : 0;
                    string announce = _focus == 0 ? sureText : cancelText;
                    DebugLogger.Log(LogCategory.Handler, "PopupHandler", "焦点切换: " + announce);
                    Tolk.Output(announce, interrupt: true);
                    // Returning means an arrow and Enter pressed in the same frame never also fire
                    // a button.
                    return;
                }

                // Enter 确认当前焦点按钮
                if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter))
                {
                    // Inside the block window Enter is ignored both here and in the game's
                    // CheckTouchEvent through the prefixes below.
                    if (BlockEnterTimer > 0f)
                        return;

                    KeyboardHandler.EnterConsumedThisFrame = true;
                    LastEnterHandledFrame = Time.frameCount;

                    // _focus is reset to 0 on every popup open, so Enter without an arrow press
                    // runs confirm.
                    if (_focus == 1)
                    {
                        DebugLogger.Log(LogCategory.Handler, "PopupHandler", "Enter -> 取消按钮: " + cancelText);
                        onCancel?.Invoke();
                    }
                    else
                    {
                        DebugLogger.Log(LogCategory.Handler, "PopupHandler", "Enter -> 确定按钮: " + sureText);
                        onSure?.Invoke();
                    }
                }
            }

            // ─── Harmony Patch：读取弹窗内容 ──────────────────────────────────────────

            // uPopup 被关闭
            [HarmonyPatch(typeof(uPopup), "OnClose")]
            [HarmonyPostfix]
            private static void uPopup_OnClose_Postfix()
            {
                // Clearing lets the next popup be spoken even when its text equals the one just
                // closed.
                _lastAnnounce = "";
            }

            // uPopup 打开
            [HarmonyPatch(typeof(uPopup), "OnOpenInit")]
            [HarmonyPostfix]
            private static void uPopup_OnOpenInit_Postfix(uPopup __instance)
            {
                // Reset so a new popup starts on confirm even if the previous one was left on
                // cancel.
                _focus = 0;
                BlockEnterTimer = BlockDuration;
                DebugLogger.Log(LogCategory.Handler, "PopupHandler", "uPopup 打开，阻断 Enter");
                AnnouncePopup(__instance.pPopupInfo, "uPopup");
            }

            // uPopup 阻断 Enter 传播（原始 CheckTouchEvent 无返回值，Prefix 跳过）
            [HarmonyPatch(typeof(uPopup), "CheckTouchEvent")]
            [HarmonyPrefix]
            private static bool uPopup_CheckTouchEvent_Prefix(eJoyType state)
            {
                // A Harmony prefix returning false skips the original CheckTouchEvent, so the A
                // state is dropped while the timer is positive; every other state, and A once the
                // timer runs out, passes through.
                if (state == eJoyType.A && BlockEnterTimer > 0f)
                {
                    DebugLogger.Log(LogCategory.Handler, "PopupHandler", $"uPopup Enter 被阻断 (timer={BlockEnterTimer:F3})");
                    return false;
                }
                return true;
            }

            // uPopupGame 被关闭
            [HarmonyPatch(typeof(uPopupGame), "OnClose")]
            [HarmonyPostfix]
            private static void uPopupGame_OnClose_Postfix()
            {
                _lastAnnounce = "";
            }

            // uPopupGame 打开
            [HarmonyPatch(typeof(uPopupGame), "OnOpenInit")]
            [HarmonyPostfix]
            private static void uPopupGame_OnOpenInit_Postfix(uPopupGame __instance)
            {
                _focus = 0;
                BlockEnterTimer = BlockDuration;
                DebugLogger.Log(LogCategory.Handler, "PopupHandler", "uPopupGame 打开，阻断 Enter");
                AnnouncePopup(__instance.pPopupInfo, "uPopupGame");
            }

            // uPopupGame 阻断 Enter 传播
            [HarmonyPatch(typeof(uPopupGame), "CheckTouchEvent")]
            [HarmonyPrefix]
            private static bool uPopupGame_CheckTouchEvent_Prefix(eJoyType state)
            {
                if (state == eJoyType.A && BlockEnterTimer > 0f)
                {
                    DebugLogger.Log(LogCategory.Handler, "PopupHandler", $"uPopupGame Enter 被阻断 (timer={BlockEnterTimer:F3})");
                    return false;
                }
                return true;
            }

            // uLoad 存档槽弹窗打开
            [HarmonyPatch(typeof(uLoad), "OnOpenInit")]
            [HarmonyPostfix]
            private static void uLoad_OnOpenInit_Postfix()
            {
                // Arms the same block but leaves _focus untouched; slot choices on this screen are
                // spoken through the SetSelect postfix instead.
                BlockEnterTimer = BlockDuration;
                BattleMenuHandler._saveFocusOnCancel = false;
                DebugLogger.Log(LogCategory.Handler, "PopupHandler", "uLoad 打开，阻断 Enter");
                Tolk.OutputHint(Loc.Get("load_hint"), interrupt: true);
            }

            [HarmonyPatch(typeof(uLoad), "CheckTouchEvent")]
            [HarmonyPrefix]
            private static bool uLoad_CheckTouchEvent_Prefix(eJoyType state)
            {
                // 确认键阻断：弹窗刚打开 0.4s 内，丢弃按键
                if (state == eJoyType.A && BlockEnterTimer > 0f)
                {
                    DebugLogger.Log(LogCategory.Handler, "PopupHandler", $"uLoad Enter 被阻断 (timer={BlockEnterTimer:F3})");
                    return false;
                }
                return true;
            }

            // uLoad SetSelect 后读取存档槽状态
            [HarmonyPatch(typeof(uLoad), "SetSelect")]
            [HarmonyPostfix]
            private static void uLoad_SetSelect_Postfix(uLoad __instance)
            {
                var traverse = Traverse.Create(__instance);
                // iSelect is private and read through Traverse; a negative value is not announced.
                int iSel = traverse.Field("iSelect").GetValue<int>();
                if (iSel < 0) return;

                string announce = null;
                // Index 0 is the auto slot and index n above 0 maps to manual index n-1, e.g.
                // iSelect 3 loads manual index 2 and is spoken as slot 3.
                if (iSel == 0)
                {
                    announce = AnnounceLoadSlot(__instance, isAuto: true, index: -1);
                }
                else
                {
                    int index = iSel - 1;
                    announce = AnnounceLoadSlot(__instance, isAuto: false, index: index);
                }

                if (!string.IsNullOrEmpty(announce))
                {
                    DebugLogger.Log(LogCategory.Handler, "PopupHandler", $"uLoad SetSelect [{iSel}]: {announce}");
                    Tolk.Output(announce, interrupt: true);
                }
            }

            private static string AnnounceLoadSlot(uLoad instance, bool isAuto, int index)
            {
                try
                {
                    // Both branches call Load with the same third argument; only the save type and
                    // index differ, the auto slot always using index 0.
                    object slotObj = isAuto 
                        ? GameEntry.LoadSave.Load(LoadSaveComponent.eSaveType.Auto, 0, false) 
                        : GameEntry.LoadSave.Load(LoadSaveComponent.eSaveType.Manual, index, false);

                    // A null result is spoken as an empty slot with fixed Chinese labels instead
                    // of game text.
                    if (slotObj == null)
                    {
                        return isAuto ? "自动存档：空" : $"存档{index + 1}：空";
                    }

                    // A failed cast or any other exception lands in the catch below, which returns
                    // just the slot label.
                    sSaveData data = (sSaveData)slotObj;
                    string title = isAuto ? DataManager.Instance.GetText(77) : DataManager.Instance.GetText(80) + (index + 1);
                    string map = "";
                    if (data.info?.roomInfo != null)
                    {
                        int onlineId = data.info.roomInfo.GetOnlineID();
                        // Battle type 2 (boss) takes its map name from the boss table and all other types
                        // from the online table.
                        map = data.info.roomInfo.GetBattleType() == 2
                            ? DataManager.Instance.Boss_GetMapName(onlineId)
                            : DataManager.Instance.Online_GetMapName(onlineId);
                    }
                    // Missing info or day 0 leaves the day out of the announcement.
                    int day = data.info?.iNowDay ?? 0;
                    long date = data.date;
                    string dateStr = "";
                    if (date > 0)
                    {
                        // date holds milliseconds since the Unix epoch, converted to local time
                        // with the offset in force at that date.
                        DateTime dt = DateTimeOffset.FromUnixTimeMilliseconds(date).LocalDateTime;
                        dateStr = dt.ToShortDateString() + " " + dt.ToShortTimeString();
                    }

                    // Segments are joined with the Chinese full stop, e.g. title, then 地图：map,
                    // then 第5天, then the date, each skipped when empty.
                    string announce = title;
                    if (!string.IsNullOrEmpty(map))
                        announce += $"。地图：{map}";
                    if (day > 0)
                        announce += $"。第{day}天";
                    if (!string.IsNullOrEmpty(dateStr))
                        announce += $"。{dateStr}";

                    return announce;
                }
                catch { return isAuto ? "自动存档" : $"存档{index + 1}"; }
            }

            // uSave 存档弹窗打开
            [HarmonyPatch(typeof(uSave), "OnOpenInit")]
            [HarmonyPostfix]
            private static void uSave_OnOpenInit_Postfix()
            {
                // Arms the same block and clears the same focus flag as the load screen; the
                // prompt gets the current map name, or an empty string when BattleMgr.Data is
                // null.
                BlockEnterTimer = BlockDuration;
                BattleMenuHandler._saveFocusOnCancel = false;
                DebugLogger.Log(LogCategory.Handler, "PopupHandler", "uSave 打开，阻断 Enter");
                string mapName = BattleMgr.Data?.GetMapName() ?? "";
                Tolk.Output(Loc.Get("save_hint", mapName), interrupt: true);
            }

            [HarmonyPatch(typeof(uSave), "CheckTouchEvent")]
            [HarmonyPrefix]
            private static bool uSave_CheckTouchEvent_Prefix(eJoyType state)
            {
                if (state == eJoyType.A && BlockEnterTimer > 0f)
                {
                    DebugLogger.Log(LogCategory.Handler, "PopupHandler", $"uSave Enter 被阻断 (timer={BlockEnterTimer:F3})");
                    return false;
                }
                return true;
            }

            // ─── 播报辅助方法 ─────────────────────────────────────────────────────────

            private static void AnnouncePopup(sPopupInfo info, string context)
            {
                // Null info speaks nothing and leaves _lastAnnounce unchanged.
                if (info == null) return;

                _hasTwoButtons = (info.btnflag == 2);

                // Only the confirm label goes into the two-button prompt; the cancel label is
                // first heard when focus moves to it.
                string sureText = !string.IsNullOrEmpty(info.btnstrok) ? info.btnstrok : DataManager.Instance.GetText(171);

                string titlePart = !string.IsNullOrEmpty(info.title) ? info.title + "。" : "";
                string strPart = !string.IsNullOrEmpty(info.str) ? info.str + "。" : "";

                string announce;
                // Only btnflag 2 gets the two-button prompt; every other value, 0 and 1 included,
                // gets the confirm-only prompt.
                if (info.btnflag == 2)
                {
                    announce = titlePart + strPart + Loc.Get("popup_buttons", sureText);
                }
                else
                {
                    announce = titlePart + strPart + Loc.Get("popup_confirm_only");
                }

                // A repeat open with identical text stays silent until OnClose clears
                // _lastAnnounce.
                if (announce == _lastAnnounce)
                    return;

                _lastAnnounce = announce;
                DebugLogger.Log(LogCategory.Handler, "PopupHandler", context + " 弹窗: " + announce);
                Tolk.Output(announce, interrupt: true);
            }
    }
}
