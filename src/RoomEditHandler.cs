/*
 * Hooks the game's room preparation panel (uRoomEdit) and help panel (uHelp) with Harmony patches
 * and turns their state changes into Tolk speech. Most patches are postfixes that read private
 * fields through Traverse after the game's method has run, build a localized line and speak it.
 * Static fields shared across the patches suppress repeated lines, track the character-select
 * transition between the CheckTouchEvent prefix and postfix and the SetSelectCharacter postfix,
 * and hold a short window after opening in which Enter and the hover callback are swallowed.
 * AnnounceOnlinePlayer, TryKickCurrentPlayer and OnlineNavIndex are internal, so online keyboard
 * navigation is driven from outside these patches.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    /// <summary>
    /// Every patch is a static member, so all state is static and shared by any number of
    /// instances; only the constructor does work, and it must run once before any patch takes
    /// effect.
    /// </summary>
    public class RoomEditHandler
    {
        /// <summary>
        /// Last player or character line spoken; SetSelectCharacter compares against it to skip
        /// repeats, and clearing it to null forces the next line through.
        /// </summary>
        private static string _lastAnnounced = null;
        /// <summary>
        /// Last settings-row text spoken by the SetSelectSetting postfix, used only to drop repeats
        /// of the same row.
        /// </summary>
        private static string _lastSetting = null;
        /// <summary>
        /// Last team colour or seat-type line spoken; it is cleared on open and on every fold or
        /// unfold so the first line after either is always spoken.
        /// </summary>
        private static string _lastTeamOpt = null;
        /// <summary>
        /// Position in the current uHelp scroll list; -1 means before the first entry, so the first
        /// scroll in either direction lands on index 0.
        /// </summary>
        private static int _helpScrollIdx = -1;
        /// <summary>
        /// Minimum gap in seconds between two OnStaffClickPos calls that are allowed through;
        /// closer calls are skipped.
        /// </summary>
        private const float StaffClickCooldownDuration = 0.4f;
        // 进入角色选择模式后阻止自动 OnStaffClickPos，让初始 pStaffMouseIn 可见
        private static bool _justEnteredCharacterSelect = false;
        /// <summary>
        /// Real time of the last OnStaffClickPos allowed through; starting at -1 makes the first
        /// call's elapsed time at least one second, so it always passes the 0.4 second cooldown.
        /// </summary>
        private static float _lastStaffClickTime = -1f;
        /// <summary>
        /// Value BlockRoomEnterTimer is set to when an offline owner opens the room.
        /// </summary>
        private const float BlockRoomEnterDuration = 0.4f;
        internal static float BlockRoomEnterTimer = 0f; // 阻止 CheckTouchEvent 处理 Space(20)，防原版切换 bSelectStaff
        internal static int OnlineNavIndex = -1; // 联网模式当前选中位置（-1 未选中，0-3 对应 player 位置）

        /// <summary>
        /// Verbose logging stays on while the player is choosing a character or the settings panel
        /// is unfolded, and goes off only when both have ended.
        /// </summary>
        private static void UpdateVerboseMode(uRoomEdit instance)
        {
            bool SelectStaff2 = Traverse.Create(instance).Field("bSelectStaff").GetValue<bool>();
            bool SettingFold2 = Traverse.Create(instance).Field("bSettingFold").GetValue<bool>();
            DebugLogger.VerboseMode = SelectStaff2 || !SettingFold2;
        }

        /// <summary>
        /// Patches every Harmony-attributed method in this class under one id; constructing it
        /// twice would apply the patches a second time.
        /// </summary>
        public RoomEditHandler()
        {
            var harmony = new Harmony("Richman11Accessibility.RoomEditHandler");
            harmony.PatchAll(typeof(RoomEditHandler));
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler", "initialized");
        }

        // === uRoomEdit 房间准备面板 ===

        // OnStaffMouseIn: 角色选择模式中鼠标（或阻止检查）进入 CP 按钮时原版会调 SetSelectCharacter 覆盖 pStaffMouseIn，
        // 用此 prefix 在 BlockRoomEnterTimer 激活期间跳过这次调用。
        [HarmonyPatch(typeof(uRoomEdit), "OnStaffMouseIn")]
        [HarmonyPrefix]
        static bool uRoomEdit_OnStaffMouseIn_Prefix()
        {
            // While the timer is above zero, returning false skips the game's OnStaffMouseIn
            // entirely, so it cannot overwrite pStaffMouseIn during the opening window.
            if (BlockRoomEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "RoomEditHandler", "OnStaffMouseIn blocked (timer active)");
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(uRoomEdit), "OnClose")]
        [HarmonyPostfix]
        static void uRoomEdit_OnClose_Postfix()
        {
            // Closing the panel ends verbose logging whatever mode it was in.
            DebugLogger.VerboseMode = false;
        }

        [HarmonyPatch(typeof(uRoomEdit), "OnOpenInit")]
        [HarmonyPostfix]
        static void uRoomEdit_OnOpenInit_Postfix(uRoomEdit __instance)
        {
            // Resetting all three repeat guards means the first line of every kind is spoken after
            // each open, even if it matches what was said in the previous room.
            DebugLogger.VerboseMode = false;
            _lastAnnounced = null;
            _lastSetting = null;
            _lastTeamOpt = null;
            bool IsOwner = Traverse.Create(__instance).Field("IsOwner").GetValue<bool>();
            cRoomInfo RoomInfo = PlayerManager.Instance.RoomInfo;
            // No online slot is selected until online navigation picks one.
            OnlineNavIndex = -1;

            // 单机/未开网：原版可能保留 uHelp 返回时的 bSelectStaff=true，导致在「选人」模式下按 Enter 原版会
            // NowPlayer++ 切换坑位。进房间即强制为「选设置」模式，并用每帧 prefix 阻断 Space(20) 直至 OnStaffMouseIn
            // 完成 SetSelectCharacter（OnOpenInit 末尾才写角色选择 UI，过早则看不见角色列表）。
            if (RoomInfo.net <= 0 && IsOwner)
            {
                // The order matters: the mode flag is cleared first so SetPlayerData and
                // SetSelectCharacter rebuild the UI in settings mode, and the timer starts last so
                // Space pressed right after opening is swallowed by the CheckTouchEvent prefix.
                Traverse.Create(__instance).Field("bSelectStaff").SetValue(false);
                __instance.SetPlayerData();
                __instance.SetSelectCharacter();
                BlockRoomEnterTimer = BlockRoomEnterDuration;
                DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                    "uRoomEdit OnOpenInit: 强制 bSelectStaff=false，进入玩家选择模式，阻断Enter");
            }

            string hint = Loc.Get("room_edit_hint");
            // The kick hint is added only for the owner of an online room, matching the checks in
            // TryKickCurrentPlayer.
            if (RoomInfo.net > 0 && IsOwner)
                hint += Loc.Get("room_kick_hint");
            Tolk.OutputHint(hint, true);
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler", "uRoomEdit 打开提示");

            // A negative selection is read as player 1, so opening always speaks one player line.
            int playerIdx = Traverse.Create(__instance).Field("iPlayerSelect").GetValue<int>();
            if (playerIdx < 0) playerIdx = 0;
            AnnouncePlayer(__instance, playerIdx);
        }

        // 播报玩家N（已选择 角色）或 玩家N（未选择）。
        private static void AnnouncePlayer(uRoomEdit instance, int playerIdx)
        {
            // Builds "player N" plus a bracketed note: the chosen character's name when
            // pStaffSelect holds a valid index into pStaffList, otherwise the not-chosen text. For
            // example, pStaffSelect[1] = 3 speaks player 2 with the name of staff pStaffList[3].
            cRoomInfo RoomInfo = PlayerManager.Instance.RoomInfo;
            string text = Loc.Get("room_player", playerIdx + 1);
            int[] pStaffSelect = Traverse.Create(instance).Field("pStaffSelect").GetValue<int[]>();
            int[] pStaffList = Traverse.Create(instance).Field("pStaffList").GetValue<int[]>();
            // The two-step lookup needs both arrays; -1 or an index past pStaffList falls to the
            // not-chosen branch.
            if (pStaffSelect != null && pStaffList != null &&
                pStaffSelect[playerIdx] >= 0 && pStaffSelect[playerIdx] < pStaffList.Length)
            {
                string charName = DataManager.Instance.Staff_GetName(pStaffList[pStaffSelect[playerIdx]]);
                text += "（" + Loc.Get("room_player_selected", charName) + "）";
            }
            else
            {
                text += "（" + Loc.Get("room_player_none") + "）";
            }
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler", "AnnouncePlayer: " + text);
            // Storing the line lets a following SetSelectCharacter postfix skip a repeat of it.
            _lastAnnounced = text;
            Tolk.Output(text, true);
        }

        // bSelectStaff transition 由 prefix/postfix 完成：prefix 记录 __state，postfix 检测 false→true。

        [HarmonyPatch(typeof(uRoomEdit), "SetSelectCharacter")]
        [HarmonyPostfix]
        static void uRoomEdit_SetSelectCharacter_Postfix(uRoomEdit __instance)
        {
            // 仅在角色选择模式下播报角色名
            if (!Traverse.Create(__instance).Field("bSelectStaff").GetValue<bool>())
                return;

            // iPlayerSelect 无效时退回 iPlayerSelf。
            int selfIdx = Traverse.Create(__instance).Field("iPlayerSelf").GetValue<int>();
            // A negative iPlayerSelect falls back to iPlayerSelf; if both are negative there is no
            // row to describe and nothing is spoken.
            int sel = Traverse.Create(__instance).Field("iPlayerSelect").GetValue<int>();
            int playerIdx = sel >= 0 ? sel : selfIdx;
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"SetSelectCharacter: iPlayerSelf={selfIdx} iPlayerSelect={sel} playerIdx={playerIdx}");
            if (playerIdx < 0) return;

            int[] staffMouseIn = Traverse.Create(__instance).Field("pStaffMouseIn").GetValue<int[]>();
            int[] staffList = Traverse.Create(__instance).Field("pStaffList").GetValue<int[]>();
            if (staffMouseIn == null || staffList == null)
            {
                DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                    "SetSelectCharacter: pStaffMouseIn 或 pStaffList 为 null");
                return;
            }

            // -1 表示无悬停槽位，显示第 0 个角色
            int editedIn = staffMouseIn[playerIdx];
            // Clamping -1 to 0 makes the first character the one announced right after entering
            // selection, which the CheckTouchEvent prefix arranges by writing -1 there.
            if (editedIn < 0) editedIn = 0;
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"SetSelectCharacter: mousein[{playerIdx}]={editedIn}, pStaffList.Length={staffList.Length}");
            // An index past the roster says nothing rather than reading out of range.
            if (editedIn >= staffList.Length) return;

            string rawName = DataManager.Instance.Staff_GetName(staffList[editedIn]);
            int[] staffSelect = Traverse.Create(__instance).Field("pStaffSelect").GetValue<int[]>();
            // The hovered character is marked as chosen only when this player's saved choice is
            // that same roster index.
            bool isChosen = staffSelect != null && staffSelect[playerIdx] == editedIn;
            string text = rawName;
            if (isChosen) text += "（" + Loc.Get("room_char_chosen") + "）";
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"角色 [{editedIn}]: {text}");

            // The first call after entering character selection speaks a full line with the player
            // number and consumes the flag; later calls speak just the character name, and only
            // when it differs from the last line.
            if (_justEnteredCharacterSelect)
            {
                _justEnteredCharacterSelect = false;
                _lastAnnounced = text;
                Tolk.Output(Loc.Get("room_char_select", playerIdx + 1, text), true);
            }
            else if (text != _lastAnnounced)
            {
                _lastAnnounced = text;
                Tolk.Output(text, true);
            }
            // Runs on every call in selection mode, even when nothing was spoken.
            UpdateVerboseMode(__instance);
        }

        [HarmonyPatch(typeof(uRoomEdit), "OnPlayerClick")]
        [HarmonyPostfix]
        static void uRoomEdit_OnPlayerClick_Postfix(uRoomEdit __instance)
        {
            // OnPlayerClick 只在 bSelectStaff=false（选玩家设置模式）可用
            if (Traverse.Create(__instance).Field("bSelectStaff").GetValue<bool>())
                return;

            // Speaks the player row only for a real selection; this is a second postfix on the
            // same method, next to the one near the end of the class.
            int selIdx = Traverse.Create(__instance).Field("iPlayerSelect").GetValue<int>();
            if (selIdx < 0) return;

            AnnouncePlayer(__instance, selIdx);
        }

        // 阻止原版 CheckTouchEvent 在 BlockRoomEnterTimer 激活期间处理 Space(20)（tack 切换 bSelectStaff）。
        // prefix 阻断会保留 bSelectStaff=false 直到 timer 到期，否则 postfix 的 transition 检测会误触发。
        [HarmonyPatch(typeof(uRoomEdit), "CheckTouchEvent")]
        [HarmonyPrefix]
        static bool uRoomEdit_CheckTouchEvent_Prefix(uRoomEdit __instance, eJoyType state, out bool __state)
        {
            // The mode before the game's method runs is handed to the postfix through __state,
            // which lets the postfix detect the settings-to-character change.
            bool SelectStaff = Traverse.Create(__instance).Field("bSelectStaff").GetValue<bool>();
            __state = SelectStaff;

            if (state == eJoyType.Space && BlockRoomEnterTimer > 0)
            {
                DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                    $"CheckTouchEvent: Enter blocked (timer={BlockRoomEnterTimer:F3})");
                // Harmony still runs the postfix after a skipped original; bSelectStaff is
                // unchanged then, so no transition is reported.
                return false;
            }

            // 当进入角色选择模式（!SelectStaff → SelectStaff）：
            // 原版此时可能已将 pStaffMouseIn[iPlayerSelect] 设为非-1 值。
            // 若不重置，原版 SetSelectCharacter 随后显示该值，导致播报错乱。
            // 重置 pStaffMouseIn[iPlayerSelect]=-1 后，原版再调 SetSelectCharacter 将显示 0（默认）。
            if (!SelectStaff && state == eJoyType.Space)
            {
                int selIdx1 = Traverse.Create(__instance).Field("iPlayerSelect").GetValue<int>();
                if (selIdx1 < 0) selIdx1 = 0;
                int[] pin = Traverse.Create(__instance).Field("pStaffMouseIn").GetValue<int[]>();
                // The write lands in the game's own array, so the game's later SetSelectCharacter
                // reads the -1.
                if (pin != null && selIdx1 < pin.Length)
                {
                    pin[selIdx1] = -1;
                    DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                        $"CheckTouchEvent prefix: Enter进入角色选择，临时设 pStaffMouseIn[{selIdx1}]=-1");
                }
            }

            // 房主在设置未折叠时于玩家1队伍颜色行按下键（37），改为跳转至操作类型
            if (state == eJoyType.Down)
            {
                bool SettingFold = Traverse.Create(__instance).Field("bSettingFold").GetValue<bool>();
                bool IsOwner = Traverse.Create(__instance).Field("IsOwner").GetValue<bool>();
                if (IsOwner && !SettingFold)
                {
                    // Only the first settings row is redirected: from any of its four colour
                    // options (0-3), Down jumps to option 4, the first seat-type toggle, and skips
                    // the game's handling.
                    int iSettingSelect = Traverse.Create(__instance).Field("iSettingSelect").GetValue<int>();
                    int iTeamOptSelect = Traverse.Create(__instance).Field("iTeamOptSelect").GetValue<int>();
                    if (iSettingSelect == 0 && iTeamOptSelect >= 0 && iTeamOptSelect < 4)
                    {
                        // Calling SetSelectTeamOpt after writing the field makes the game refresh
                        // the UI and triggers this class's postfix to speak the new option.
                        Traverse.Create(__instance).Field("iTeamOptSelect").SetValue(4);
                        __instance.SetSelectTeamOpt();
                        DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                            "CheckTouchEvent: 玩家1下键→操作类型(4)");
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Compares the mode before and after the game's method; only a false-to-true change sets
        /// the flag that SetSelectCharacter and OnStaffClickPos consume.
        /// </summary>
        [HarmonyPatch(typeof(uRoomEdit), "CheckTouchEvent")]
        [HarmonyPostfix]
        static void uRoomEdit_CheckTouchEvent_Postfix(uRoomEdit __instance, bool __state)
        {
            bool SelectStaff = Traverse.Create(__instance).Field("bSelectStaff").GetValue<bool>();
            if (!__state && SelectStaff)
            {
                _justEnteredCharacterSelect = true;
                DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                    "CheckTouchEvent: bSelectStaff false→true");
            }
        }

        // === uRoomEdit 设置选项 ===

        [HarmonyPatch(typeof(uRoomEdit), "SetSelectSetting")]
        [HarmonyPostfix]
        static void uRoomEdit_SetSelectSetting_Postfix(uRoomEdit __instance)
        {
            // Speaks the text of the first Text component under the selected settings button; a
            // negative index, a missing button or an empty text speaks nothing.
            int sel = Traverse.Create(__instance).Field("iSelectSet").GetValue<int>();
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"SetSelectSetting: iSelectSet={sel}");
            if (sel < 0) return;

            // 使用 pSettingUnit[sel] 子级 Text 的文本
            Button[] Settings = Traverse.Create(__instance).Field("pSettingUnit").GetValue<Button[]>();
            if (Settings == null || sel >= Settings.Length) return;

            Text textItem = Settings[sel].GetComponentInChildren<Text>();
            if (textItem == null || string.IsNullOrEmpty(textItem.text)) return;

            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"设置选项 [{sel}]: {textItem.text}");
            // Moving onto a row with the same label as the last one spoken stays silent.
            if (textItem.text != _lastSetting)
            {
                _lastSetting = textItem.text;
                Tolk.Output(textItem.text, true);
            }
        }

        // === 角色选择（点击） ===
        // 角色选择用 OnStaffClickPos 处理（点击时）
        // 播报已选角色

        [HarmonyPatch(typeof(uRoomEdit), "OnStaffClickPos")]
        [HarmonyPrefix]
        static bool uRoomEdit_OnStaffClickPos_Prefix(uRoomEdit __instance, int i, int pos)
        {
            // 刚进入角色选择模式时阻止自动选中，保证 pStaffMouseIn 维持初始值（-1 → 显示 [0]）。
            if (_justEnteredCharacterSelect)
            {
                DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                    "OnStaffClickPos: 刚进入角色选择模式，阻止自动选中");
                return false;
            }

            // Real time is used so the cooldown does not depend on the game's time scale.
            float nowTime = Time.realtimeSinceStartup;
            // A skipped call does not update the stored time, so the window runs from the last
            // call let through: calls at 10.0 and 10.3 seconds give 0.3 s and the second is
            // skipped, while one at 10.45 gives 0.45 s and passes.
            if (nowTime - _lastStaffClickTime < StaffClickCooldownDuration)
            {
                DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                    $"OnStaffClickPos: 冷却中，阻止重复触发 (elapsed={nowTime - _lastStaffClickTime:F3}s)");
                return false;
            }
            _lastStaffClickTime = nowTime;

            // The cooldown time is recorded before this check, so even calls with a negative pos
            // restart the window.
            if (pos < 0) return true; // 不是手动选择（如AI打开）

            int[] psSel = Traverse.Create(__instance).Field("pStaffSelect").GetValue<int[]>();
            if (psSel == null) return true;

            // Looks for another player slot that already holds character index i; the slot equal
            // to pos is ignored so a player re-picking their own character is not warned.
            for (int o = 0; o < psSel.Length; o++)
            {
                if (pos != o && psSel[o] == i)
                {
                    int[] pStaffList = Traverse.Create(__instance).Field("pStaffList").GetValue<int[]>();
                    string name = (pStaffList != null && i < pStaffList.Length)
                        ? DataManager.Instance.Staff_GetName(pStaffList[i]) : i.ToString();
                    DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                        $"OnStaffClickPos: 角色 {name} 已被玩家{o + 1}选择");
                    // Speaks a fixed notice that the character is taken, then still lets the
                    // game's method run.
                    Tolk.Output($"{name}已被选择，请选择其他角色。", true);
                    return true;
                }
            }
            return true;
        }

        // === 设置折叠 ===

        [HarmonyPatch(typeof(uRoomEdit), "OnClickSettingFold")]
        [HarmonyPostfix]
        static void uRoomEdit_OnClickSettingFold_Postfix(uRoomEdit __instance)
        {
            // Reads the flag after the game's toggle has run, so true means the panel has just
            // been folded.
            bool fold = Traverse.Create(__instance).Field("bSettingFold").GetValue<bool>();
            if (fold)
            {
                // 折叠：清除 EventSystem 中当前选中的 UI 元素，防止焦点落到 transition 按钮
                // 导致屏幕阅读器继续朗读（如"准备就绪！"）
                UnityEngine.EventSystems.EventSystem.current
                    ?.SetSelectedGameObject(null);
                // 清除上次播报内容，确保之后能重新播报。
                _lastAnnounced = null;
                Tolk.Output(Loc.Get("room_setting_fold"), true);
            }
            else
            {
                Tolk.Output(Loc.Get("room_setting_unfold"), true);
            }
            // Cleared either way so the first team or seat line in the new state is always spoken.
            _lastTeamOpt = null;
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"OnClickSettingFold: bSettingFold={fold}");
            UpdateVerboseMode(__instance);
        }

        // === uHelp 帮助面板 — 专门 patch uHelp，避免 uRoomEdit 的其他调用干扰 ===

        // uHelp 角色信息
        [HarmonyPatch(typeof(uHelp), "SetStaffInfoData")]
        [HarmonyPostfix]
        static void uHelp_SetStaffInfoData_Postfix(uHelp __instance)
        {
            // Index into the full roster is page times page size plus the on-page selection; for
            // example page 2 with 6 per page and selection 1 gives 13.
            int sp = Traverse.Create(__instance).Field("iStaffPage").GetValue<int>();
            int mx = Traverse.Create(__instance).Field("iMaxStaffShowNum").GetValue<int>();
            int sel = Traverse.Create(__instance).Field("iSelectStaff").GetValue<int>();
            int[] sl = Traverse.Create(__instance).Field("staffList").GetValue<int[]>();
            if (sl == null) return;

            int idx = sp * mx + sel;
            if (idx < 0 || idx >= sl.Length) return;

            int charId = sl[idx];
            string name = DataManager.Instance.Staff_GetName(charId);
            string desc = DataManager.Instance.Staff_GetDesc(charId);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(name);
            if (!string.IsNullOrEmpty(desc)) { sb.Append("。"); sb.Append(desc); }

            // -1 is passed as the level argument here, while the boss handler passes the selected
            // boss level.
            int[] skillList = DataManager.Instance.Skill_GetSkillList(charId, -1);
            if (skillList != null)
            {
                foreach (int sid in skillList)
                {
                    string sn = DataManager.Instance.Skill_GetSkillName(sid);
                    string sd = DataManager.Instance.Skill_GetSkillDesc(sid);
                    // Each skill is appended as a prefix label, its name, and its description when
                    // present, so the speech reads name, description, then every skill in list
                    // order.
                    sb.Append("。" + Loc.Get("help_talent")); sb.Append(sn);
                    if (!string.IsNullOrEmpty(sd)) { sb.Append("，"); sb.Append(sd); }
                }
            }

            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"uHelp SetStaffInfoData: {name}");
            Tolk.Output(sb.ToString(), true);
        }

        // uHelp Boss 信息
        [HarmonyPatch(typeof(uHelp), "SetBossInfoData")]
        [HarmonyPostfix]
        static void uHelp_SetBossInfoData_Postfix(uHelp __instance)
        {
            int boss = Traverse.Create(__instance).Field("iSelectBoss").GetValue<int>();
            int lv = Traverse.Create(__instance).Field("iSelectBossLevel").GetValue<int>();
            int[] bl = Traverse.Create(__instance).Field("bossList").GetValue<int[]>();
            // Any missing list or out-of-range boss index speaks nothing.
            if (bl == null || boss < 0 || boss >= bl.Length) return;

            int charId = bl[boss];
            string name = DataManager.Instance.Staff_GetName(charId);
            string desc = DataManager.Instance.Staff_GetDesc(charId);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(name);
            if (!string.IsNullOrEmpty(desc)) { sb.Append("。"); sb.Append(desc); }

            int[] skillList = DataManager.Instance.Skill_GetSkillList(charId, lv);
            if (skillList != null)
            {
                foreach (int sid in skillList)
                {
                    string sn = DataManager.Instance.Skill_GetSkillName(sid);
                    string sd = DataManager.Instance.Skill_GetSkillDesc(sid);
                    sb.Append("。" + Loc.Get("help_skill")); sb.Append(sn);
                    if (!string.IsNullOrEmpty(sd)) { sb.Append("，"); sb.Append(sd); }
                }
            }

            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"uHelp SetBossInfoData: {name}");
            Tolk.Output(sb.ToString(), true);
        }

        // uHelp 卡牌点击详细描述
        [HarmonyPatch(typeof(uHelp), "OnClickCard")]
        [HarmonyPostfix]
        static void uHelp_OnClickCard_Postfix(uHelp __instance, int data)
        {
            int[] cardList = Traverse.Create(__instance).Field("pCardIDList").GetValue<int[]>();
            if (cardList == null || data < 0 || data >= cardList.Length) return;

            int cardId = cardList[data];
            string name = DataManager.Instance.Card_GetName(cardId);
            // The same call is made twice with -1 and -2 and the two results are spoken as
            // separate sentences after the name.
            string desc = DataManager.Instance.Card_GetCardDesc(cardId, -1);
            string source = DataManager.Instance.Card_GetCardDesc(cardId, -2);

            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.Append(name);
            if (!string.IsNullOrEmpty(desc)) { sb.Append("。"); sb.Append(desc); }
            if (!string.IsNullOrEmpty(source)) { sb.Append("。"); sb.Append(source); }

            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"uHelp OnClickCard: {name}");
            Tolk.Output(sb.ToString(), true);
        }

        [HarmonyPatch(typeof(uHelp), "OnOpenInit")]
        [HarmonyPostfix]
        static void uHelp_OnOpenInit_Postfix()
        {
            Tolk.OutputHint(Loc.Get("help_hint"), true);
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler", "uHelp 打开提示");
        }

        // uHelp 标签切换
        [HarmonyPatch(typeof(uHelp), "OnClickTab")]
        [HarmonyPostfix]
        static void uHelp_OnClickTab_Postfix(Toggle toggle, int i)
        {
            // Toggle groups also fire for the tab being switched off; only the tab being turned on
            // is spoken.
            if (!toggle.isOn) return;
            // Tab titles come from the game's text table in tab order, so i indexes them directly.
            string[] titles = new string[] {
                DataManager.Instance.GetText(59),
                DataManager.Instance.GetText(299),
                DataManager.Instance.GetText(72),
                DataManager.Instance.GetText(61),
                DataManager.Instance.GetText(62),
                DataManager.Instance.GetText(63)
            };
            if (i < 0 || i >= titles.Length) return;
            // One scroll index is shared by every tab, so it is reset here to before the first
            // entry, making each tab's first scroll read its first entry.
            _helpScrollIdx = -1;
            Tolk.Output(titles[i], true);
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"uHelp 标签切换: [{i}] {titles[i]}");
        }

        // uHelp 列表滚动浏览
        [HarmonyPatch(typeof(uHelp), "SetScrollShow")]
        [HarmonyPostfix]
        static void uHelp_SetScrollShow_Postfix(uHelp __instance, float add)
        {
            // Tabs 0, 4 and 5 are read from the game's data lists here; tabs 1 to 3 get nothing
            // from this postfix.
            int nowToggle = (int)Traverse.Create(__instance).Field("iNowToggle").GetValue();
            // 标签 1、2、3 不在此处理，跳过
            if (nowToggle == 1 || nowToggle == 2 || nowToggle == 3) return;

            string item = null;

            if (nowToggle == 0)
            {
                int[] evtList = DataManager.Instance.Help_GetList();
                if (evtList == null || evtList.Length == 0) return;
                // Positive add steps back and any other value steps forward, clamped to the list
                // with no wrap; with three entries and the index at 2, another forward scroll
                // stays at 2 and repeats the last entry.
                if (add > 0) _helpScrollIdx = Math.Max(0, _helpScrollIdx - 1);
                else         _helpScrollIdx = Math.Min(evtList.Length - 1, _helpScrollIdx + 1);
                int eid = evtList[_helpScrollIdx];
                string nm   = DataManager.Instance.Help_GetName(eid);
                string note = DataManager.Instance.Help_GetNote(eid);
                item = string.IsNullOrEmpty(note) ? nm : nm + "。" + note;
            }
            else if (nowToggle == 4)
            {
                int[] buildList = DataManager.Instance.Rule_GetShowHelpBuildB();
                if (buildList == null || buildList.Length == 0) return;
                if (add > 0) _helpScrollIdx = Math.Max(0, _helpScrollIdx - 1);
                else         _helpScrollIdx = Math.Min(buildList.Length - 1, _helpScrollIdx + 1);
                int bid  = buildList[_helpScrollIdx];
                string nm   = DataManager.Instance.Rule_GetBuildBName(bid);
                string note = DataManager.Instance.Rule_GetBuildBNote(bid);
                item = string.IsNullOrEmpty(note) ? nm : nm + "。" + note;
            }
            else if (nowToggle == 5)
            {
                int[] godList = DataManager.Instance.Npc_GetShowHelpGod();
                if (godList == null || godList.Length == 0) return;
                if (add > 0) _helpScrollIdx = Math.Max(0, _helpScrollIdx - 1);
                else         _helpScrollIdx = Math.Min(godList.Length - 1, _helpScrollIdx + 1);
                int gid  = godList[_helpScrollIdx];
                string nm    = DataManager.Instance.Npc_GetName(gid);
                int npcMode  = DataManager.Instance.Npc_GetNpcMode(gid);
                string note0 = DataManager.Instance.Npc_GetNote(gid, 0);
                string note1 = DataManager.Instance.Npc_GetNote(gid, 1);
                // Mode 1 speaks only the first note; any other mode speaks both notes, each added
                // only when non-empty.
                if (npcMode == 1)
                    item = string.IsNullOrEmpty(note0) ? nm : nm + "。" + note0;
                else
                    item = nm + (string.IsNullOrEmpty(note0) ? "" : "。" + note0) +
                              (string.IsNullOrEmpty(note1) ? "" : "。" + note1);
            }

            // Nothing is spoken for a skipped tab or an entry with no text.
            if (!string.IsNullOrEmpty(item))
            {
                DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                    $"uHelp SetScrollShow tab={nowToggle} idx={_helpScrollIdx}: {item}");
                Tolk.Output(item, true);
            }
        }

        // === 玩家行播报（OnPlayerClick 处理玩家切换） ===
        // OnPlayerClick 调用时 iPlayerSelect 已更新为新值。
        // i<0: 壁纸/空区点击，不播报；i>=0: 播报玩家行。

        [HarmonyPatch(typeof(uRoomEdit), "OnPlayerClick")]
        [HarmonyPostfix]
        static void uRoomEdit_OnPlayerClick_Postfix(uRoomEdit __instance, int i)
        {
            // Negative i is a click outside any player row and is ignored.
            if (i < 0) return; // 壁纸点击，不播报

            int newIdx = Traverse.Create(__instance).Field("iPlayerSelect").GetValue<int>();
            if (newIdx < 0) return;

            // Clearing the guard makes the next character or player line speak even if it equals
            // the last one.
            _lastAnnounced = null;
            string text = $"{DataManager.Instance.GetText(169)}{newIdx + 1}{Loc.Get("room_player_nav")}";
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"OnPlayerClick: iPlayerSelect={newIdx}");
            // Queued after the other OnPlayerClick postfix's seat line, which it must not cut off.
            Tolk.Output(text, false);
            UpdateVerboseMode(__instance);
        }

        // === 队伍/颜色切换 ===

        // 颜色对象名到无障碍名称的映射
        private static string GetColorName(string goName)
        {
            // Maps the colour toggles' GameObject names to localized colour names; any other name
            // is spoken unchanged.
            switch (goName)
            {
                case "lan":    return Loc.Get("room_color_blue");
                case "red":    return Loc.Get("room_color_red");
                case "yellow": return Loc.Get("room_color_yellow");
                case "green":  return Loc.Get("room_color_green");
                default:       return goName;
            }
        }

        // 操作类型对象名：player = 玩家，computer = 电脑人，close = 关闭
        private static string GetOptName(string goName)
        {
            // Maps seat-type toggle names to localized labels, falling back to the raw name.
            switch (goName)
            {
                case "player":   return Loc.Get("room_opt_player");
                case "computer": return Loc.Get("room_opt_cpu");
                case "close":    return Loc.Get("room_opt_off");
                default:         return goName;
            }
        }

        [HarmonyPatch(typeof(uRoomEdit), "SetSelectTeamOpt")]
        [HarmonyPostfix]
        static void uRoomEdit_SetSelectTeamOpt_Postfix(uRoomEdit __instance)
        {
            // iTeamOptSelect packs two groups into one index: 0 to 3 pick a colour in pTeam[row],
            // and 4 upward pick a seat type in pSetting[row] after subtracting 4.
            int sel = Traverse.Create(__instance).Field("iSettingSelect").GetValue<int>();
            int opt = Traverse.Create(__instance).Field("iTeamOptSelect").GetValue<int>();
            if (opt < 0) return;

            // pTeam / pSetting 是 Toggle[][]，通过 gameObject.name 区分
            Toggle[][] pTeam = Traverse.Create(__instance).Field("pTeam").GetValue<Toggle[][]>();
            Toggle[][] pSetting = Traverse.Create(__instance).Field("pSetting").GetValue<Toggle[][]>();
            if (pTeam == null || pSetting == null) return;

            if (sel < 0 || sel >= pTeam.Length) return;

            string text;
            // A missing toggle still speaks its index number, and the selected or not-selected
            // status comes from the toggle's isOn.
            if (opt < 4)
            {
                Toggle[] teamOpts = pTeam[sel];
                if (opt >= teamOpts.Length) return;
                Toggle toggle = teamOpts[opt];
                string optName = toggle != null
                    ? GetColorName(toggle.gameObject.name)
                    : opt.ToString();
                string status = toggle != null && toggle.isOn
                    ? Loc.Get("room_selected") : Loc.Get("room_not_selected");
                text = Loc.Get("room_team_color", sel + 1, optName) + " " + status;
            }
            else
            {
                // For example, opt 5 reads pSetting[sel][1].
                int stOpt = opt - 4;
                if (stOpt >= pSetting[sel].Length) return;
                Toggle toggle2 = pSetting[sel][stOpt];
                string optName2 = toggle2 != null
                    ? GetOptName(toggle2.gameObject.name)
                    : stOpt.ToString();
                string status2 = toggle2 != null && toggle2.isOn
                    ? Loc.Get("room_selected") : Loc.Get("room_not_selected");
                text = Loc.Get("room_team_opt", sel + 1, optName2) + " " + status2;
            }
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"SetSelectTeamOpt: {text}");
            // Only a changed line is spoken, and the EventSystem selection is cleared just before
            // it.
            if (text != _lastTeamOpt)
            {
                _lastTeamOpt = text;
                // 输出前清除 EventSystem 选中状态，参照 OnClickSettingFold 的处理方式。
                UnityEngine.EventSystems.EventSystem.current
                    ?.SetSelectedGameObject(null);
                Tolk.Output(text, true);
            }
        }

        // === 联网模式玩家切换 ===
        // 仅在切到未选角色的玩家时播报"玩家N（未选择）"。
        [HarmonyPatch(typeof(uRoomEdit), "OnChangeOpt")]
        [HarmonyPostfix]
        static void uRoomEdit_OnChangeOpt_Postfix(uRoomEdit __instance, Toggle toggle, int i)
        {
            // Only the toggle being switched on is handled, so each change is announced at most
            // once.
            if (!toggle.isOn) return;

            // The argument packs player and option as player times 10 plus option; for example i =
            // 21 gives option 1 on player index 2, spoken as player 3.
            int opt = i % 10;
            int playerIdx = (i - opt) / 10;

            int[] pStaffSelect = Traverse.Create(__instance).Field("pStaffSelect").GetValue<int[]>();
            if (pStaffSelect == null) return;
            // Speaks only when the player now shown has not chosen a character; players with a
            // choice are left to the other announcements.
            if (pStaffSelect[playerIdx] == -1)
            {
                AnnouncePlayer(__instance, playerIdx);
            }
        }

        // === 联网模式键盘导航 ===

        // 播报联网模式下指定位置的玩家槽位状态。
        internal static void AnnounceOnlinePlayer(int pos)
        {
            // Does nothing unless the room panel exists and pos is a valid slot in the room's
            // player array.
            if (uRoomEdit.Instance == null) return;
            cRoomInfo roomInfo = PlayerManager.Instance.RoomInfo;
            if (pos < 0 || pos >= roomInfo.player.Length) return;
            sNetStaffInfo staffInfo = roomInfo.player[pos];

            string opText = Loc.Get("room_player", pos + 1) ?? "";
            string typeText;
            // The uid is checked against the game's four seat constants; the open-seat and self
            // constants both read as the player option, and any other uid is a remote player,
            // named by name or by uid when the name is empty.
            if (staffInfo.uid == PlayerManager.RoomClose_UID)
                typeText = Loc.Get("room_opt_off");
            else if (staffInfo.uid == PlayerManager.RoomAI_UID)
                typeText = Loc.Get("room_opt_cpu");
            else if (staffInfo.uid == PlayerManager.RoomOpen_UID)
                typeText = Loc.Get("room_opt_player");
            else if (staffInfo.uid == PlayerManager.RoomSelf_UID)
                typeText = Loc.Get("room_opt_player");
            else
                typeText = Loc.Get("room_online_player", string.IsNullOrEmpty(staffInfo.name) ? staffInfo.uid.ToString() : staffInfo.name);

            // The spoken line is the player number followed by the bracketed seat type or player
            // name.
            string text = opText + "（" + typeText + "）";
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"AnnounceOnlinePlayer [{pos}]: {text}");
            Tolk.Output(text, true);
        }

        internal static void TryKickCurrentPlayer()
        {
            // Kicking needs an open room panel, room ownership, an online room and a selected slot
            // inside the player array.
            if (uRoomEdit.Instance == null) return;
            if (!Traverse.Create(uRoomEdit.Instance).Field("IsOwner").GetValue<bool>()) return;

            cRoomInfo roomInfo = PlayerManager.Instance.RoomInfo;
            if (roomInfo.net <= 0) return;

            int pos = OnlineNavIndex;
            if (pos < 0 || pos >= roomInfo.player.Length) return;

            sNetStaffInfo staffInfo = roomInfo.player[pos];
            // Only remote players can be kicked; closed, AI, open and own seats return without a
            // prompt.
            if (staffInfo.uid == PlayerManager.RoomClose_UID ||
                staffInfo.uid == PlayerManager.RoomAI_UID ||
                staffInfo.uid == PlayerManager.RoomOpen_UID ||
                staffInfo.uid == PlayerManager.RoomSelf_UID)
                return;

            // The confirm prompt names the player, or uses "player N" when the name is empty.
            string opName = string.IsNullOrEmpty(staffInfo.name) ? Loc.Get("room_player", pos + 1) : staffInfo.name;

            string confirmText = Loc.Get("room_kick_confirm", opName);
            DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                $"TryKickCurrentPlayer: 确认踢出 pos={pos} name={opName}");
            // Opens a confirmation popup and kicks only from its callback, so nothing happens
            // until the player confirms.
            uPopup.Instance.Open(3, uPopup.Instance.SetPopupInfo(2, confirmText, "",
                new GameVoidDelegate(() =>
                {
                    DebugLogger.Log(LogCategory.Handler, "RoomEditHandler",
                        $"KickPlayer confirmed: pos={pos}");
                    // pos is a local copied from OnlineNavIndex before the popup opened, so moving
                    // the navigation while the popup is up does not change who is kicked.
                    uRoomEdit.Instance.KickPlayer(pos);
                })));
        }
    }
}
