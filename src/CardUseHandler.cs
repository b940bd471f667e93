/*
 * Voices the card-targeting dialog. On open it stores a prompt that Update speaks after a short
 * delay. Arrow keys on the visible map are rerouted to step through the list of legal target grids
 * in order, and player or god selection changes speak the chosen name. Static state links the
 * patches: _gridNavIndex is the position in pTargetGrid and is reset to -1 on open,
 * _isGridSelectMode marks grid-targeting use types, _announceMode picks one of two orderings for
 * grid descriptions, and the pending-hint pair holds the deferred prompt until it is spoken or
 * cleared on close. BuildGridAnnouncement assembles the grid's ID, name, owner, building level and
 * occupants from battle data.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    public class CardUseHandler
    {
        /// <summary>
        /// True only when the last open set grid mode and the dialog is still open.
        /// </summary>
        public static bool IsGridSelectActive => _isGridSelectMode && GameEntry.UI.IsOpen("uCardUse");

        /// <summary>每帧调用，到时间后播报缓存的提示（避免 OnClose 中断打开提示）。</summary>
        public void Update()
        {
            if (_pendingHint == null) return;
            // It waits 0.1 s of real time after the open, so the wait does not depend on
            // Time.timeScale.
            if (Time.realtimeSinceStartup - _pendingHintTime < 0.1f) return;
            string hint = _pendingHint;
            _pendingHint = null;
            // The hint is consumed before the open check, so a hint for a closed dialog is dropped
            // rather than retried.
            if (!GameEntry.UI.IsOpen("uCardUse")) return;
            Tolk.Output(hint);
        }

        public static void CycleAnnounceMode()
        {
            // This toggles between 0 and 1. OnOpenInit does not reset it, so the choice carries
            // over to later dialogs.
            _announceMode = (_announceMode + 1) % 2;
            string label = _announceMode == 0 ? Loc.Get("card_use_mode_id") : Loc.Get("card_use_mode_state");
            DebugLogger.Log(LogCategory.Handler, "CardUseHandler", "朗读模式: " + label);
            Tolk.Output(Loc.Get("card_use_mode", label));
        }

        public CardUseHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.CardUseHandler")
                .PatchAll(typeof(CardUseHandler));
            DebugLogger.Log(LogCategory.Handler, "CardUseHandler", "initialized");
        }

        /// <summary>
        /// 覆盖 uCardUse 方向键逻辑，按读取顺序导航（不依赖 2D 网格几何）。
        /// 地图不可见时回退原版。
        /// </summary>
        [HarmonyPatch(typeof(uCardUse), "CheckTouchEvent")]
        [HarmonyPrefix]
        private static bool uCardUse_CheckTouchEvent_Prefix(
            uCardUse __instance, eTouchType type, eJoyType state, int p, float value1, float value2)
        {
            GameObject map = __instance.AssetTransf?.Find("Map")?.gameObject;
            // Returning true lets the original method run; this happens when the Map child is
            // missing or inactive.
            if (map == null || !map.activeSelf) return true;

            // Only the four directions are intercepted; confirm and all other inputs pass through
            // unchanged.
            if (state != eJoyType.RIGHT && state != eJoyType.DOWN
                && state != eJoyType.LEFT && state != eJoyType.UP)
                return true;

            var sList = Traverse.Create(__instance).Field("SelectList").GetValue<sCardTarget>();
            if (sList == null || sList.pTargetGrid == null || sList.pTargetGrid.Length == 0)
                return true; // 无合法格子，交给原版处理

            int len = sList.pTargetGrid.Length;
            // The first arrow press after opening selects grid 0 whatever the direction. After
            // that, RIGHT/DOWN advance and LEFT/UP step back, wrapping around; with length 4,
            // index 0 and LEFT the result is 3.
            if (_gridNavIndex < 0)
            {
                _gridNavIndex = 0;
            }
            else if (state == eJoyType.RIGHT || state == eJoyType.DOWN)
            {
                _gridNavIndex = (_gridNavIndex + 1) % len;
            }
            else
            {
                _gridNavIndex = (_gridNavIndex - 1 + len) % len;
            }

            int gridPos = sList.pTargetGrid[_gridNavIndex];
            // Setting iSelectGrid and calling GridMove makes the game's own selection field and
            // view match the grid being spoken.
            Traverse.Create(__instance).Field("iSelectGrid").SetValue(gridPos);
            __instance.GridMove(gridPos);

            string announcement = BuildGridAnnouncement(gridPos, _announceMode);
            DebugLogger.Log(LogCategory.Handler, "CardUseHandler", "格子导航: " + announcement);
            Tolk.Output(announcement);

            // Returning false skips the original CheckTouchEvent for this input.
            return false;
        }

        [HarmonyPatch(typeof(uCardUse), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uCardUse_OnOpenInit_Postfix(uCardUse __instance)
        {
            if (!GameEntry.UI.IsOpen("uCardUse")) return;
            // Reset on every open so that navigation starts from the first legal grid.
            _gridNavIndex = -1;
            _isGridSelectMode = false;

            int iCardID  = Traverse.Create(__instance).Field("iCardID").GetValue<int>();
            int usetype  = Traverse.Create(__instance).Field("usetype").GetValue<int>();
            string cardName = DataManager.Instance.Card_GetName(Mathf.Abs(iCardID));

            string msg;
            // Any usetype not listed returns early: no prompt is stored and _isGridSelectMode
            // stays false.
            switch (usetype)
            {
                case 2:
                case 8:
                    msg = Loc.Get("card_use_player", cardName);
                    break;
                case 9:
                    msg = Loc.Get("card_use_god", cardName);
                    break;
                case 0:
                case 3:
                case 7:
                    _isGridSelectMode = true;
                    {
                        // When SelectList or its array is null, the count is 0 and the confirm
                        // prompt is used instead of the grid count.
                        int count = Traverse.Create(__instance).Field("SelectList").GetValue<sCardTarget>()?.pTargetGrid?.Length ?? 0;
                        msg = count == 0
                            ? Loc.Get("card_use_confirm", cardName)
                            : Loc.Get("card_use_grid", cardName, count);
                    }
                    break;
                default:
                    return;
            }

            DebugLogger.Log(LogCategory.Handler, "CardUseHandler", $"打开: usetype={usetype} {msg}");
            // The prompt is deferred rather than spoken here; Update outputs it about 0.1 s later.
            _pendingHint     = msg;
            _pendingHintTime = Time.realtimeSinceStartup;
        }

        /// <summary>uCardUse 关闭时取消待播提示，防止选择操作后提示延迟播出；
        /// 同时清除 EventSystem 焦点，阻止 Submit 重复触发确认。</summary>
        [HarmonyPatch(typeof(BaseUIAction), "Close")]
        [HarmonyPostfix]
        private static void BaseUIAction_Close_Postfix(BaseUIAction __instance)
        {
            // The patch is on the shared base Close, so only objects whose name starts with
            // uCardUse are handled.
            if (__instance.name.StartsWith("uCardUse"))
            {
                _pendingHint = null;
                var es = EventSystem.current;
                if (es != null) es.SetSelectedGameObject(null);
            }
        }

        [HarmonyPatch(typeof(uCardUse), "SetPlayerSelect")]
        [HarmonyPostfix]
        private static void uCardUse_SetPlayerSelect_Postfix(uCardUse __instance)
        {
            int idx = Traverse.Create(__instance).Field("iPlayerSelect").GetValue<int>();
            if (idx < 0) return;

            var playerUnits = Traverse.Create(__instance).Field("pPlayerUnit").GetValue<Transform[]>();
            bool[] pPlayerShow = Traverse.Create(__instance).Field("pPlayerShow").GetValue<bool[]>();
            if (playerUnits == null || idx >= playerUnits.Length) return;
            if (!pPlayerShow[idx]) return; // 空槽位不播报

            // The name comes from the Text on the Name/Name child. A missing object or Text yields
            // "", and nothing is spoken.
            string name = playerUnits[idx].Find("Name/Name")?.GetComponent<Text>()?.text ?? "";
            if (string.IsNullOrEmpty(name)) return;

            DebugLogger.Log(LogCategory.Handler, "CardUseHandler", $"选玩家[{idx}]: {name}");
            Tolk.Output(name);
        }

        [HarmonyPatch(typeof(uCardUse), "SetGodSelect")]
        [HarmonyPostfix]
        private static void uCardUse_SetGodSelect_Postfix(uCardUse __instance)
        {
            int idx = Traverse.Create(__instance).Field("iGodSelect").GetValue<int>();
            if (idx < 0) return;

            int[] godList = Traverse.Create(__instance).Field("godList").GetValue<int[]>();
            bool[] pGodShow = Traverse.Create(__instance).Field("pGodShow").GetValue<bool[]>();
            if (godList == null || idx >= godList.Length) return;
            if (!pGodShow[idx]) return; // 空槽位不播报

            string name = DataManager.Instance.Npc_GetName(godList[idx]);
            // The note lookup takes the battle model type minus one, while card descriptions in
            // CardHandler use it unshifted.
            string desc = DataManager.Instance.Npc_GetNote(godList[idx], BattleMgr.Instance.GetBattleModelType() - 1);
            string announcement = name + "。" + desc;
            DebugLogger.Log(LogCategory.Handler, "CardUseHandler", $"选神仙[{idx}]: {announcement}");
            Tolk.Output(announcement);
        }

        // -----------------------------------------------------------------------
        // 格子公告构建
        // -----------------------------------------------------------------------

        /// <summary>
        /// 构建格子公告字符串。
        /// mode 0（格子ID）：ID 与格子名在前，地主，地价，人物。
        /// mode 1（格子状态）：地价在前，地主，格子名，ID，人物。
        /// </summary>
        private static string BuildGridAnnouncement(int pos, int mode)
        {
            string gridName = BattleMenuHandler.GetGridNamePublic(pos);

            BattleMgr.eGridType gridType = BattleMgr.Base.GetGridType(pos, true);
            // Only Land and StopCunt grids get owner and price parts.
            bool isLand = gridType == BattleMgr.eGridType.Land || gridType == BattleMgr.eGridType.StopCunt;

            string ownerPart = "";
            string pricePart = "";

            if (isLand)
            {
                var gind        = BattleMgr.Base.GetGridInfo(pos);
                int ownerIdx    = gind.GetStaffPos();
                // A negative staff position means the grid has no owner.
                string ownerName = ownerIdx < 0 ? "" : BattleMgr.Instance.pStaff[ownerIdx].GetName();
                ownerPart = ownerIdx < 0
                    ? Loc.Get("card_grid_no_owner")
                    : Loc.Get("card_grid_owner", ownerName);

                // The Hotel check takes precedence over the level. A level outside 0–3 leaves
                // pricePart empty, so it is omitted.
                if (gind.GetGroundType() == BattleMgr.eGroundType.Hotel)
                {
                    pricePart = Loc.Get("card_grid_hotel");
                }
                else
                {
                    int lv = gind.GetLevel();
                    switch (lv)
                    {
                        case 0:
                            pricePart = Loc.Get("card_grid_empty");
                            break;
                        case 1:
                            pricePart = Loc.Get("card_grid_lv1");
                            break;
                        case 2:
                            pricePart = Loc.Get("card_grid_lv2");
                            break;
                        case 3:
                            pricePart = Loc.Get("card_grid_lv3");
                            break;
                    }
                }
            }

            // Each staff member standing on the grid adds one part, which goes at the end in both
            // modes.
            int[] staffList = BattleMgr.Base.GridHaveStaffList(pos);
            var staffParts = new List<string>();
            foreach (int si in staffList)
                staffParts.Add(Loc.Get("card_use_on_grid", BattleMgr.Instance.pStaff[si].GetName()));

            var parts = new List<string>();
            // Empty owner and price parts are skipped in both modes, so a non-land grid reads only
            // its ID, name and occupants.
            if (mode == 0)
            {
                parts.Add(Loc.Get("card_grid_id_full", pos, gridName));
                if (!string.IsNullOrEmpty(ownerPart)) parts.Add(ownerPart);
                if (!string.IsNullOrEmpty(pricePart)) parts.Add(pricePart);
            }
            else
            {
                if (!string.IsNullOrEmpty(pricePart)) parts.Add(pricePart);
                if (!string.IsNullOrEmpty(ownerPart)) parts.Add(ownerPart);
                parts.Add(gridName);
                parts.Add(Loc.Get("card_grid_id_only", pos));
            }
            parts.AddRange(staffParts);

            // Parts are joined with a full-width comma.
            return string.Join("，", parts);
        }

        // -----------------------------------------------------------------------
        // 静态状态
        // -----------------------------------------------------------------------

        private static int    _gridNavIndex  = -1;
        private static int    _announceMode  = 0;   // 0=格子ID优先，1=格子状态优先
        private static bool   _isGridSelectMode = false;

        // 延迟播报
        private static string _pendingHint       = null;
        /// <summary>
        /// Starts at -1, before any open; it is only read while _pendingHint is set.
        /// </summary>
        private static float  _pendingHintTime   = -1f;
    }
}
