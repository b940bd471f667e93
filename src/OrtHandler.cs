/*
 * Speaks junction choices when the player must pick a direction. The SelectOrt postfix reads the
 * arrow currently highlighted in uGame. An arrow of -1 gives a hint with the number of directions,
 * and a valid index speaks that direction's position and the target grid's name. A shared
 * last-arrow value suppresses repeats, and the SetSelectArrow postfix resets it when the selector
 * closes with -2.
 */
using System.Text;
using HarmonyLib;
using UnityEngine;

namespace Richman11Accessibility
{
    /// <summary>
    /// 路口选择方向播报处理器
    /// 当角色走到路口时，Tolk 播报可选方向。
    /// 玩家用上下键选择后，光标指向的方向会被播报。
    /// </summary>
    public class OrtHandler
    {
        private static int _lastAnnouncedArrow = -99;

        public OrtHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.OrtHandler").PatchAll(typeof(OrtHandler));
            DebugLogger.Log(LogCategory.Handler, "OrtHandler", "initialized");
        }

        [HarmonyPatch(typeof(BattleMgr), "SelectOrt")]
        [HarmonyPostfix]
        private static void BattleMgr_SelectOrt_Postfix(int staffpos, int[] list)
        {
            if (GameManager.Instance == null || uGame.Instance == null) return;
            // Speech happens only when GetNowP returns 0. Any other value returns before the
            // repeat memory changes.
            if (GameManager.Instance.GetNowP() != 0) return;
            if (list == null || list.Length == 0) return;

            int currentArrow = uGame.Instance.iNowSelectArrow;

            // 去重：同一光标位置只播报一次
            if (currentArrow == _lastAnnouncedArrow) return;
            _lastAnnouncedArrow = currentArrow;

            // An arrow that is neither -1 nor a valid index is still stored as last announced, but
            // nothing is spoken for it.
            if (currentArrow == -1)
            {
                Tolk.OutputHint(Loc.Get("ort_hint", list.Length));
                DebugLogger.Log(LogCategory.Handler, "OrtHandler", $"路口出现，{list.Length}个方向");
            }
            else if (currentArrow >= 0 && currentArrow < list.Length)
            {
                int target = list[currentArrow];
                string name = GetGridInfo(target);
                // Positions are spoken one-based together with the total. For example, arrow 1 of
                // 3 is read as 2 of 3.
                Tolk.Output(Loc.Get("ort_direction", currentArrow + 1, list.Length, name));
                DebugLogger.Log(LogCategory.Handler, "OrtHandler",
                    $"方向{currentArrow+1}/{list.Length}：格子{target} {name}");
            }
        }

        [HarmonyPatch(typeof(uGame), "SetSelectArrow")]
        [HarmonyPostfix]
        private static void uGame_SetSelectArrow_Postfix(int value)
        {
            // 关闭路口选择框 (-2) 时重置 _lastAnnouncedArrow，确保下次路口 -1 能正确播报
            if (value == -2)
            {
                // -99 matches no arrow value, so after closing, even an arrow equal to the
                // previous one is spoken.
                _lastAnnouncedArrow = -99;
            }
        }

        /// <summary>获取格子类型名称 + 街道名称</summary>
        private static string GetGridInfo(int pos)
        {
            // Without battle data, the grid number itself is returned.
            if (BattleMgr.Base == null) return pos.ToString();

            var sb = new StringBuilder();
            var type = BattleMgr.Base.GetGridType(pos);
            int t = (int)type;

            // 格子类型名称
            if (t >= (int)BattleMgr.eGridType.MIN_STREET)
                sb.Append(DataManager.Instance.Map_GetTipsName(t));

            // 街道格子追加具体街道名称
            if (type == BattleMgr.eGridType.Street || type == BattleMgr.eGridType.BStreet)
            {
                int val = BattleMgr.Base.GetGridTypeValue(pos);
                var streetList = BattleMgr.Base.GetStreetList();
                // Index 0 and values past the end of the list add no street name.
                if (streetList != null && val > 0 && val < streetList.Length)
                    sb.Append("，").Append(streetList[val].GetName());
            }

            // If neither a type name nor a street name was added, the grid position number is
            // spoken instead.
            return sb.Length > 0 ? sb.ToString() : pos.ToString();
        }
    }
}
