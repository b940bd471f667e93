/*
 * Lets a screen-reader user walk the board grid by grid, apart from the game's own UI selection,
 * and speaks each grid through Tolk. Enter seeds the walk from the acting staff's position and
 * heading. MoveForward, MoveBack and JunctionNavigate then step through it, and JumpToStart and
 * JumpToStaff reposition it through JumpTo. All of them share _curPos and _prevPos, because
 * BattleMgr.Base.GetTurnOrt needs the grid you arrived from to list the grids you can go to next.
 * At a fork the candidates wait in _previewOptions until confirmed, and each public method returns
 * early unless Enter has switched IsBrowseMode on.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine.EventSystems;

namespace Richman11Accessibility
{
    /// <summary>
    /// 地图浏览模式：自由浏览游戏地图中的格子。
    ///
    /// 状态机：
    ///   NORMAL（非预览）：按前进 → 有唯一方向则直接走，同步广播下一格信息；
    ///                     多方向则进入预览态并播报路口数量及当前预览方向。
    ///   PREVIEWING：     按前进=确认走向预览格，按上下=在候选方向间切换，按后退=回到 NORMAL。
    ///
    /// 进入浏览时清空 EventSystem 的选中对象。
    /// </summary>
    public static class MapBrowseHandler
    {
        /// <summary>
        /// Checked first by every navigation method; set only by Enter once a valid starting grid
        /// exists, and cleared by Exit.
        /// </summary>
        public static bool IsBrowseMode { get; private set; } = false;

        private static int _curPos    = 0;  // 当前所在格子
        /// <summary>
        /// 0 means the incoming grid is unknown; GetTurnOrt is still called with 0 in that case,
        /// and MoveBack refuses to move.
        /// </summary>
        private static int _prevPos   = 0;  // 上一步所在格子（计算下一步时需要来路方向）
        private static bool _isPreviewing = false;
        /// <summary>
        /// Candidate next grids at a fork, copied from GetTurnOrt; filled only when there are two
        /// or more, and only while _isPreviewing is true, so indexing it under that flag never
        /// meets an empty list.
        /// </summary>
        private static readonly List<int> _previewOptions = new List<int>();
        /// <summary>
        /// Index into _previewOptions of the branch last spoken; reset to 0 each time a fork is
        /// entered.
        /// </summary>
        private static int _previewIndex = 0;

        // ─── 进入/退出 ────────────────────────────────────────────────────

        /// <summary>进入浏览模式。</summary>
        public static void Enter()
        {
            // Without a battle instance there is no board to browse, so the mode stays off and
            // nothing is spoken.
            if (BattleMgr.Instance == null) return;

            int myStaff = BattleMgr.Instance.iNowStaff;
            BattleBaseInfo info = BattleMgr.Base.GetStaffInfo(myStaff);

            // A missing info or a position of 0 or below means the staff is not on a grid; the
            // mode is not entered and no message is spoken.
            if (info == null || info.iPos <= 0)
            {
                return;
            }

            IsBrowseMode = true;

            // 将游戏原生选中状态清空，防止在浏览模式下残留焦点
            EventSystem.current?.SetSelectedGameObject(null);

            _curPos   = info.iPos;
            // iOrt < 0 的负值是"上一步的格子 ID"的编码，用于判断回头方向
            if (info.iOrt < 0)
            {
                // Example: iOrt = -37 gives _prevPos = 37.
                _prevPos = -info.iOrt; // 解码得到上一步格子
            }
            else if (info.iOrt > 0)
            {
                // 尝试通过分叉判断来路：只有唯一方向时采用该方向
                int[] ortCand = BattleMgr.Base.GetTurnOrt(info.iOrt, _curPos);
                // A positive iOrt is passed to GetTurnOrt with the current grid; only a single
                // result is taken as the incoming grid, and any other outcome leaves it unknown
                // (0).
                _prevPos = (ortCand != null && ortCand.Length == 1) ? ortCand[0] : 0;
            }
            else
            {
                _prevPos = 0;
            }
            // Any preview left from an earlier session is dropped, so the first forward press
            // starts in the normal state.
            _isPreviewing    = false;
            _previewOptions.Clear();

            DebugLogger.Log(LogCategory.Handler, "MapBrowseHandler",
                $"进入地图浏览，格子={_curPos} 来路={_prevPos}");

            // The announcement opens with the browse_enter text, followed by the grid details and
            // the hint about the way ahead.
            AnnounceGrid(_curPos, Loc.Get("browse_enter"));
        }

        /// <summary>查找起始格（第 12 项不为 0 的格子）；找不到时退回 1 号格。</summary>
        private static int FindStartGrid()
        {
            // Row 0 is skipped; grid IDs start at 1 here as in the other loops over the grid list.
            int[][] gridList = BattleMgr.Base.GetGridList();
            if (gridList == null) return 0;
            for (int i = 1; i < gridList.Length; i++)
            {
                if (gridList[i] != null && gridList[i].Length > 12 && gridList[i][12] != 0)
                    return i;
            }
            // Fallback is grid 1 when such a row exists, otherwise 0.
            if (gridList.Length <= 1 || gridList[1] == null) return 0;
            return 1;
        }

        /// <summary>求从 startPos 到 targetPos 的格子路径；正向找不到时按反向邻接关系搜索。</summary>
        private static List<int> BuildPathToPos(int startPos, int targetPos)
        {
            int[][] gridList = BattleMgr.Base.GetGridList();
            if (gridList == null) return null;

            // A forward breadth-first search over neighbour slots 1 to 4 gives a path with the
            // fewest steps whenever one exists.
            List<int> path = BfsPath(gridList, startPos, targetPos, true);
            if (path != null) return path;

            // 构建反向邻接表：目标格 → 能到达它的格子
            var reverseNeighbors = new Dictionary<int, List<int>>();
            // Builds incoming links: for each grid, the grids whose slots 1 to 4 point at it. A
            // grid linked twice from the same neighbour appears twice in its list, which the
            // parent check in the search tolerates.
            for (int from = 1; from < gridList.Length; from++)
            {
                if (gridList[from] == null) continue;
                for (int dir = 1; dir <= 4 && dir < gridList[from].Length; dir++)
                {
                    int to = gridList[from][dir];
                    if (to <= 0) continue;
                    if (!reverseNeighbors.ContainsKey(to))
                        reverseNeighbors[to] = new List<int>();
                    reverseNeighbors[to].Add(from);
                }
            }
            // Searching backward from targetPos over incoming links and reading parents from
            // startPos gives the path already in start-to-target order.
            return BfsPathReverse(reverseNeighbors, startPos, targetPos);
        }

        /// <summary>
        /// Breadth-first search from startPos over slots 1 to 4 of each row, where a positive value
        /// is a neighbouring grid ID. parent records the grid each one was first reached from, with
        /// -1 marking the start, and the loop stops once targetPos is dequeued. Returns null if
        /// targetPos was never reached, otherwise the grids from startPos to targetPos inclusive;
        /// when the two are equal the result is that one grid.
        /// </summary>
        private static List<int> BfsPath(int[][] gridList, int startPos, int targetPos, bool forward)
        {
            var parent = new Dictionary<int, int> { [startPos] = -1 };
            var queue = new Queue<int>();
            queue.Enqueue(startPos);

            while (queue.Count > 0)
            {
                int cur = queue.Dequeue();
                if (cur == targetPos) break;
                // IDs outside the list or with a null row are still recorded as reached but are
                // not expanded.
                if (cur <= 0 || cur >= gridList.Length || gridList[cur] == null) continue;

                for (int dir = 1; dir <= 4 && dir < gridList[cur].Length; dir++)
                {
                    int next = gridList[cur][dir];
                    // Checking parent before enqueueing keeps each grid queued at most once, so
                    // loops on the board cannot make the search run forever.
                    if (next > 0 && !parent.ContainsKey(next))
                    {
                        parent[next] = cur;
                        queue.Enqueue(next);
                    }
                }
            }

            if (!parent.ContainsKey(targetPos)) return null;

            var path = new List<int>();
            // Follows parents back from the target to the -1 sentinel, then reverses. Example:
            // parents 5→3, 3→1, 1→-1 collect 5,3,1, reversed to 1,3,5.
            for (int p = targetPos; p != -1; p = parent[p])
                path.Add(p);
            path.Reverse();
            return path;
        }

        /// <summary>
        /// Mirror of BfsPath over incoming links: the search starts at targetPos, so each parent
        /// entry points one step closer to the target. Returns null when startPos is never reached.
        /// </summary>
        private static List<int> BfsPathReverse(Dictionary<int, List<int>> reverseNeighbors, int startPos, int targetPos)
        {
            var parent = new Dictionary<int, int> { [targetPos] = -1 };
            var queue = new Queue<int>();
            queue.Enqueue(targetPos);

            while (queue.Count > 0)
            {
                int cur = queue.Dequeue();
                if (cur == startPos) break;
                if (!reverseNeighbors.ContainsKey(cur)) continue;

                foreach (int prev in reverseNeighbors[cur])
                {
                    if (!parent.ContainsKey(prev))
                    {
                        parent[prev] = cur;
                        queue.Enqueue(prev);
                    }
                }
            }

            if (!parent.ContainsKey(startPos)) return null;

            var path = new List<int>();
            // Example: parents 1→3, 3→5, 5→-1 yield 1,3,5 directly, with no reverse needed.
            for (int p = startPos; p != -1; p = parent[p])
                path.Add(p);
            return path;
        }

        /// <summary>退出浏览模式。</summary>
        public static void Exit()
        {
            // Preview state is reset here as well; the position fields are left alone because
            // Enter overwrites both.
            IsBrowseMode  = false;
            _isPreviewing = false;
            _previewOptions.Clear();
            Tolk.Output(Loc.Get("browse_exit"), true);
            DebugLogger.Log(LogCategory.Handler, "MapBrowseHandler", "退出地图浏览");
        }

        // ─── 前进 / 后退 ─────────────────────────────────────────────────

        /// <summary>前进键：若在预览态则确认走向预览格；否则有唯一方向直接走；多方向进入预览。</summary>
        public static void MoveForward()
        {
            if (!IsBrowseMode) return;

            if (_isPreviewing)
            {
                // 预览态下前进 = 确认走向当前预览格
                int confirmed = _previewOptions[_previewIndex];
                _isPreviewing = false;
                _previewOptions.Clear();

                // The junction grid becomes the incoming grid, so the next GetTurnOrt call is
                // evaluated from inside the chosen branch.
                _prevPos = _curPos;
                _curPos  = confirmed;
                DebugLogger.Log(LogCategory.Handler, "MapBrowseHandler",
                    $"路口确认，前进到格子{_curPos}");
                AnnounceGrid(_curPos, null);
                return;
            }

            // The length of the result picks the case below: null or empty is a dead end, one
            // entry is a straight step, and more is a fork.
            int[] ortInfo = BattleMgr.Base.GetTurnOrt(_prevPos, _curPos);

            if (ortInfo == null || ortInfo.Length == 0)
            {
                // At a dead end the position does not change; only the message is spoken.
                Tolk.Output(Loc.Get("browse_no_forward"), true);
                return;
            }

            if (ortInfo.Length == 1)
            {
                // 唯一前进方向：直接走
                _prevPos = _curPos;
                _curPos  = ortInfo[0];
                DebugLogger.Log(LogCategory.Handler, "MapBrowseHandler",
                    $"前进到格子{_curPos}");
                AnnounceGrid(_curPos, null);
            }
            else
            {
                // 多方向路口：进入预览态
                _isPreviewing = true;
                _previewOptions.Clear();
                // The fork's candidates are copied into the list, so later GetTurnOrt calls do not
                // affect the choice being previewed.
                _previewOptions.AddRange(ortInfo);
                _previewIndex = 0;
                DebugLogger.Log(LogCategory.Handler, "MapBrowseHandler",
                    $"路口，{ortInfo.Length}条路");

                // The fork announcement gives the branch count and the first candidate's details,
                // without AnnounceGrid's forward hint, and the position stays at the junction.
                var sb = new StringBuilder();
                sb.Append(Loc.Get("browse_junction", ortInfo.Length));
                AppendGridInfo(sb, _previewOptions[0]);
                Tolk.Output(sb.ToString(), true);
            }
        }

        /// <summary>后退键：取消预览态（若在预览态）；否则退回到上一格。</summary>
        public static void MoveBack()
        {
            if (!IsBrowseMode) return;

            // Back while previewing only ends the preview: the position stays at the junction.
            if (_isPreviewing)
            {
                _isPreviewing = false;
                _previewOptions.Clear();
                return;
            }

            // 0 marks an unknown incoming grid (after Enter, JumpTo or an earlier back step whose
            // result was ambiguous), so there is nowhere to step back to.
            if (_prevPos <= 0)
            {
                Tolk.Output(Loc.Get("browse_at_start"), true);
                return;
            }

            // The old incoming grid becomes the new current grid, after its own incoming grid has
            // been derived from it below.
            int tmp = _prevPos;

            // 从当前格反向计算上一格的来路：只有唯一方向时采用，否则来路未知
            int[] ortInfo = BattleMgr.Base.GetTurnOrt(_curPos, tmp);
            // Example: walking 4→5→6 and pressing back at 6 moves to 5. If GetTurnOrt(6, 5)
            // returns only 4, _prevPos becomes 4 and a second back press reaches 4; otherwise the
            // next back press reports the start message.
            _prevPos = (ortInfo != null && ortInfo.Length == 1) ? ortInfo[0] : 0;
            _curPos = tmp;
            DebugLogger.Log(LogCategory.Handler, "MapBrowseHandler",
                $"后退到格子{_curPos} 新来路={_prevPos}");
            AnnounceGrid(_curPos, null);
        }

        // ─── 路口方向跳转 ─────────────────────────────────────────────────

        /// <summary>上/下键：在多方向路口间切换预览目标。</summary>
        public static void JunctionNavigate(int delta)
        {
            if (!IsBrowseMode || !_isPreviewing) return;
            // Wraps both ways. With 3 options, index 0 and delta -1 give (0 - 1 + 3) % 3 = 2, and
            // index 2 and delta +1 give 0. Adding Count keeps the left operand non-negative for
            // any delta of at least minus Count.
            _previewIndex = (_previewIndex + delta + _previewOptions.Count) % _previewOptions.Count;

            var sb = new StringBuilder();
            // The option number is spoken 1-based; the browse position itself changes only when
            // MoveForward confirms.
            sb.Append(Loc.Get("browse_junction_opt", _previewIndex + 1, _previewOptions.Count));
            AppendGridInfo(sb, _previewOptions[_previewIndex]);
            Tolk.Output(sb.ToString(), true);
        }

        // ─── 跳转：起始格 / 自己 ─────────────────────────────────────────

        /// <summary>跳转到起始格（第 12 项不为 0 的格子）。</summary>
        public static void JumpToStart()
        {
            if (!IsBrowseMode) return;

            // Takes the first grid whose entry 12 is nonzero, the same test as FindStartGrid but
            // without its grid-1 fallback; the jump leaves the incoming grid unknown.
            int[][] gridList = BattleMgr.Base.GetGridList();
            for (int i = 1; i < gridList.Length; i++)
            {
                if (gridList[i] == null || gridList[i].Length <= 12) continue;
                if (gridList[i][12] != 0)
                {
                    JumpTo(i, "起始格。", 0);
                    return;
                }
            }
            Tolk.Output(Loc.Get("browse_no_start"), true);
        }

        /// <summary>跳转到指定玩家/NPC 所在格子。staffIndex=0 表示 Boss（仅 Boss 战）。</summary>
        public static void JumpToStaff(int staffIndex)
        {
            if (!IsBrowseMode) return;
            if (BattleMgr.Instance == null) return;

            BattleBaseInfo targetInfo = null;
            string description = "";

            if (staffIndex == 0)
            {
                // Boss 热键
                if (!BattleMgr.Instance.IsBoss())
                {
                    Tolk.Output(Loc.Get("browse_not_boss_mode"), true);
                    return;
                }
                targetInfo = BattleMgr.Instance.GetBossStaff();
                description = Loc.Get("browse_boss");
            }
            else
            {
                // 玩家/AI (0=Boss, 1=玩家1, 2=玩家2, ...)
                var players = BattleMgr.Instance.pStaff;
                // Hotkey numbers map to pStaff differently by mode. In a boss battle staffIndex is
                // used as the index directly; otherwise it is shifted down by one, so staffIndex 3
                // reads pStaff[2].
                int idx = BattleMgr.Instance.IsBoss() ? staffIndex : staffIndex - 1;
                // Out-of-range indices and empty slots both speak browse_no_player with the
                // requested number.
                if (idx < 0 || idx >= players.Length)
                {
                    Tolk.Output(Loc.Get("browse_no_player", staffIndex), true);
                    return;
                }
                targetInfo = players[idx];
                if (targetInfo == null)
                {
                    Tolk.Output(Loc.Get("browse_no_player", staffIndex), true);
                    return;
                }
                description = Loc.Get("browse_player", staffIndex);
            }

            // A position of 0 or below means the target is not on the board, so no jump happens.
            if (targetInfo.iPos <= 0)
            {
                Tolk.Output(Loc.Get("browse_pos_unknown", description), true);
                return;
            }

            // iOrt < 0 的负值即为上一步格子ID
            int prevFromOrt = targetInfo.iOrt < 0 ? -targetInfo.iOrt : 0;
            // Only a negative iOrt yields an incoming grid here; unlike Enter, a positive iOrt is
            // not resolved through GetTurnOrt and leaves it unknown.
            JumpTo(targetInfo.iPos, Loc.Get("browse_jump_to", description), prevFromOrt);
        }

        // ─── 内部辅助 ────────────────────────────────────────────────────

        private static void JumpTo(int pos, string prefix, int prevPos = 0)
        {
            // Shared by both jump hotkeys: it replaces both position fields and drops any pending
            // fork before speaking, so a jump made during a junction choice leaves no stale
            // options.
            _curPos       = pos;
            _prevPos      = prevPos;
            _isPreviewing = false;
            _previewOptions.Clear();
            DebugLogger.Log(LogCategory.Handler, "MapBrowseHandler",
                $"跳转到格子{pos}");
            AnnounceGrid(pos, prefix);
        }

        /// <summary>播报当前格子的完整信息。</summary>
        private static void AnnounceGrid(int pos, string prefix)
        {
            // Reads _prevPos for the forward hint, so callers set it before calling. A single way
            // ahead adds no hint; only a dead end or a fork is mentioned.
            var sb = new StringBuilder();
            if (prefix != null) sb.Append(prefix);
            AppendGridInfo(sb, pos);

            // 附带下一步方向提示
            int[] nextOrt = BattleMgr.Base.GetTurnOrt(_prevPos, pos);
            if (nextOrt == null || nextOrt.Length == 0)
                sb.Append(Loc.Get("browse_no_forward"));
            else if (nextOrt.Length > 1)
                sb.Append(Loc.Get("browse_fwd_junction", nextOrt.Length));

            Tolk.Output(sb.ToString(), true);
            DebugLogger.Log(LogCategory.Handler, "MapBrowseHandler",
                $"朗读格子{pos}: {sb}");
        }

        /// <summary>
        /// 将指定格子的信息追加到 StringBuilder 末尾（不播报）。
        /// 包含：格子类型、街道名称、占领方及地价、NPC 名称、玩家名称。
        /// </summary>
        private static void AppendGridInfo(StringBuilder sb, int pos)
        {
            if (BattleMgr.Instance == null) return;
            int[][] gridList = BattleMgr.Base.GetGridList();
            // Positions outside the grid list add nothing, not even the grid number.
            if (pos <= 0 || pos >= gridList.Length) return;

            sb.Append(Loc.Get("browse_grid_pos", pos));

            // 格子类型
            var gridType = BattleMgr.Base.GetGridType(pos);
            // Type values below 1 contribute no type name.
            if ((int)gridType >= 1)
                sb.Append(DataManager.Instance.Map_GetTipsName((int)gridType)).Append("。");

            // 街道 / 名胜：名称 + 占领信息
            if (gridType == BattleMgr.eGridType.Street || gridType == BattleMgr.eGridType.Ming)
            {
                // The grid's type value serves as an index into the street list; 0 and
                // out-of-range values add no name.
                int streetIndex = BattleMgr.Base.GetGridTypeValue(pos);
                BaseMapStreet[] streetList = BattleMgr.Base.GetStreetList();
                if (streetList != null && streetIndex > 0 && streetIndex < streetList.Length)
                    sb.Append(streetList[streetIndex].GetName()).Append("。");

                BattleGridInfo gridInfo = BattleMgr.Base.GetGridInfo(pos);
                if (gridInfo != null)
                {
                    int group = gridInfo.GetGroup();
                    // A group above 0 marks an owned grid: only the first staff in that group is
                    // named, then the level. If GetStaffByGroup returns nothing, the level is
                    // still spoken without a name.
                    if (group > 0)
                    {
                        int[] owners = BattleMgr.Base.GetStaffByGroup(group);
                        if (owners != null && owners.Length > 0)
                        {
                            var ownerInfo = BattleMgr.Base.GetStaffInfo(owners[0]);
                            sb.Append(MenuUtils.GetStaffRoleName(ownerInfo)).Append(Loc.Get("browse_all_owner"));
                        }
                        sb.Append(Loc.Get("browse_level", gridInfo.GetLevel()));
                    }
                    else
                    {
                        sb.Append(Loc.Get("browse_no_owner"));
                    }
                }
            }

            // NPC（炸弹、停留机等）
            if (BattleMgr.Instance.pNpc != null)
            {
                // Every NPC on this grid with an ID above 0 is listed, in the collection's
                // enumeration order.
                foreach (var pair in BattleMgr.Instance.pNpc)
                {
                    BattleNpcInfo npc = pair.Value;
                    if (npc == null || npc.iGridPos != pos || npc.iNpcID <= 0) continue;

                    string npcName = DataManager.Instance.Npc_GetName(npc.iNpcID);
                    if (!string.IsNullOrEmpty(npcName))
                        sb.Append(npcName).Append("。");
                    else
                    {
                        // When the data table gives no name, a generic label is chosen by NPC
                        // type; other types add nothing.
                        var npcType = DataManager.Instance.Npc_GetNpcType(npc.iNpcID);
                        if (npcType == BattleMgr.eNpcType.Bomb)        sb.Append(Loc.Get("npc_type_bomb"));
                        else if (npcType == BattleMgr.eNpcType.Mine)     sb.Append(Loc.Get("npc_type_mine"));
                        else if (npcType == BattleMgr.eNpcType.TimeBomb) sb.Append(Loc.Get("npc_type_timebomb"));
                        else if (npcType == BattleMgr.eNpcType.Stop)     sb.Append(Loc.Get("npc_type_stop"));
                        else if (npcType == BattleMgr.eNpcType.SuperStop) sb.Append(Loc.Get("npc_type_superstop"));
                    }
                }
            }

            // 玩家（站在此格）
            if (BattleMgr.Instance.pStaff != null)
            {
                // Every staff whose position equals this grid is named, so several staff sharing a
                // grid are all spoken.
                foreach (BattleBaseInfo staff in BattleMgr.Instance.pStaff)
                {
                    if (staff != null && staff.iPos == pos)
                        sb.Append(staff.GetName()).Append("。");
                }
            }
        }
    }
}
