/*
 * Adds speech to the map-selection screen (uMap) and the game-settings screen (uNormalCreate) with
 * Harmony patches, which the constructor applies by patching the annotated methods of this class.
 * Postfixes on the screens' open, selection and input methods read private fields such as iSelect
 * through Traverse and speak the chosen map, mode or menu item with its value. Prefixes on
 * CheckTouchEvent drop Enter for a short time after each screen opens. They rely on two countdown
 * timers that the open postfixes set and Update lowers by Time.deltaTime, so a block ends only
 * while Update keeps being called.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    public class MapHandler
    {
        /// <summary>地图页面刚打开的间隔期标志，防止重复进入。</summary>
        internal static float BlockMapEnterTimer = 0f;
        /// <summary>
        /// Seconds copied into BlockMapEnterTimer each time uMap opens.
        /// </summary>
        private const float BlockMapEnterDuration = 0.4f;

        /// <summary>游戏设置页刚打开的间隔期标志，防止重复进入已播报的菜单项。</summary>
        internal static float BlockNormalCreateEnterTimer = 0f;
        /// <summary>
        /// Seconds copied into BlockNormalCreateEnterTimer each time uNormalCreate opens.
        /// </summary>
        private const float BlockNormalCreateEnterDuration = 0.4f;

        public MapHandler()
        {
            // PatchAll with this type applies the [HarmonyPatch] methods declared in MapHandler
            // under a fixed Harmony ID.
            new Harmony("Richman11Accessibility.MapHandler").PatchAll(typeof(MapHandler));
            DebugLogger.Log(LogCategory.Handler, "MapHandler", "initialized");
        }

        public void Update()
        {
            // Timers count down only while positive and may stop slightly below zero, which every
            // > 0f check treats as expired.
            if (BlockMapEnterTimer > 0f)
                BlockMapEnterTimer -= Time.deltaTime;
            if (BlockNormalCreateEnterTimer > 0f)
                BlockNormalCreateEnterTimer -= Time.deltaTime;
        }

        // ── uMap（地图选择页面）─────────────────────────────────────────────

        /// <summary>地图页面打开时，播报提示并设置 Enter 防重复屏蔽标志。</summary>
        [HarmonyPatch(typeof(uMap), nameof(uMap.OnOpenInit))]
        [HarmonyPostfix]
        private static void uMap_OnOpenInit_Postfix()
        {
            // The block is armed before the hint is spoken, so Enter reaching CheckTouchEvent in
            // the next 0.4 seconds is dropped.
            BlockMapEnterTimer = BlockMapEnterDuration;
            string msg = Loc.Get("map_hint");
            DebugLogger.Log(LogCategory.Handler, "MapHandler", "uMap 打开提示");
            Tolk.OutputHint(msg, true);
        }

        /// <summary>
        /// SetSelect 之后，用 Postfix 播报 iSelect 在合法范围内的地图名称。
        /// </summary>
        [HarmonyPatch(typeof(uMap), "SetSelect")]
        [HarmonyPostfix]
        private static void uMap_SetSelect_Postfix(uMap __instance)
        {
            // iSelect and pMapList are read by field name through Traverse; a negative index or
            // one past the list ends without speech.
            int selectIndex = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (selectIndex < 0) return;

            int[] mapList = Traverse.Create(__instance).Field("pMapList").GetValue<int[]>();
            if (mapList == null || selectIndex >= mapList.Length) return;

            int mapId = mapList[selectIndex];
            // UserData 2 takes the name from the boss map table, any other value from the online
            // table.
            string name = (int)__instance.UserData == 2 ? DataManager.Instance.Boss_GetMapName(mapId) : DataManager.Instance.Online_GetMapName(mapId);
            if (string.IsNullOrEmpty(name)) return;

            DebugLogger.Log(LogCategory.Handler, "MapHandler", $"地图选中 [{selectIndex}] id={mapId}: {name}");
            Tolk.Output(name, true);
            // 防止游戏内部用 EventSystem.current.SetSelectedGameObject 聚焦到 UI 按钮
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        /// <summary>
        /// SetModeInfo 之后，播报当前游戏类型名称。
        /// </summary>
        [HarmonyPatch(typeof(uMap), "SetModeInfo")]
        [HarmonyPostfix]
        private static void uMap_SetModeInfo_Postfix(uMap __instance)
        {
            int selectType = Traverse.Create(__instance).Field("iSelectMode").GetValue<int>();
            // Each of the three mode indices maps to a fixed text ID; any other index yields null
            // and nothing is spoken.
            string text = selectType switch
            {
                0 => DataManager.Instance.GetText(176),
                1 => DataManager.Instance.GetText(175),
                2 => DataManager.Instance.GetText(163),
                _ => null,
            };
            if (string.IsNullOrEmpty(text)) return;

            DebugLogger.Log(LogCategory.Handler, "MapHandler", "地图类型切换: " + text);
            Tolk.Output(text, true);
        }
        /// <summary>
        /// 地图页面打开初期，屏蔽 Enter 确认进入下一步，新页面内容完全加载后不再影响
        /// </summary>
        [HarmonyPatch(typeof(uMap), nameof(uMap.CheckTouchEvent))]
        [HarmonyPrefix]
        private static bool uMap_CheckTouchEvent_Prefix(eJoyType state)
        {
            // Returning false skips the original CheckTouchEvent for this Enter only; other
            // inputs, and Enter once the timer has run out, pass through.
            if (state == eJoyType.ENTER && BlockMapEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "MapHandler",
                    $"[DIAG] uMap Enter blocked (timer={BlockMapEnterTimer:F3})");
                return false;
            }
            return true;
        }

        // ── uNormalCreate（游戏设置页面）────────────────────────────────

        /// <summary>游戏设置页面打开时，播报提示并设置 Enter 防重复屏蔽标志。</summary>
        [HarmonyPatch(typeof(uNormalCreate), nameof(uNormalCreate.OnOpenInit))]
        [HarmonyPostfix]
        private static void uNormalCreate_OnOpenInit_Postfix()
        {
            BlockNormalCreateEnterTimer = BlockNormalCreateEnterDuration;
            cRoomInfo roomInfo = PlayerManager.Instance.RoomInfo;
            // Battle type 2 reads the boss map table, any other type the online one, both keyed by
            // the room's online ID; mapId holds the resulting name passed to normal_create_hint.
            string mapId = roomInfo.GetBattleType() == 2
                ? DataManager.Instance.Boss_GetMapName(roomInfo.GetOnlineID())
                : DataManager.Instance.Online_GetMapName(roomInfo.GetOnlineID());

            string msg = Loc.Get("normal_create_hint", mapId);
            DebugLogger.Log(LogCategory.Handler, "MapHandler", "uNormalCreate 打开提示");
            Tolk.OutputHint(msg, true);
        }

        /// <summary>
        /// uNormalCreate 选中菜单项时触发
        /// 播报提示信息
        /// </summary>
        [HarmonyPatch(typeof(uNormalCreate), "SetSelect")]
        [HarmonyPostfix]
        private static void uNormalCreate_SetSelect_Postfix(uNormalCreate __instance)
        {
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;

            Transform[] pInfo = Traverse.Create(__instance).Field("pInfo").GetValue<Transform[]>();
            if (pInfo == null || iSelect >= pInfo.Length) return;

            // Rows whose object is inactive are not spoken even when selected.
            if (!pInfo[iSelect].gameObject.activeSelf) return;

            Text nameText = pInfo[iSelect].Find("name")?.GetComponent<Text>();
            if (nameText == null || string.IsNullOrEmpty(nameText.text)) return;

            string text = nameText.text;
            // The spoken text is the row name, a full-width colon and the value; the left/right
            // postfix formats the value through normal_create_value instead.
            string value = GetNormalCreateValue(pInfo[iSelect]);
            if (!string.IsNullOrEmpty(value))
                text += "：" + value;

            DebugLogger.Log(LogCategory.Handler, "MapHandler", $"游戏设置键盘选中 [{iSelect}]: {text}");
            Tolk.Output(text, true);
            // 防止游戏内部用 EventSystem.current.SetSelectedGameObject 聚焦到 UI 按钮
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        [HarmonyPatch(typeof(uNormalCreate), nameof(uNormalCreate.CheckTouchEvent))]
        [HarmonyPrefix]
        private static bool uNormalCreate_CheckTouchEvent_Prefix(eJoyType state)
        {
            // Enter is also dropped while the uCode UI is open, independent of the timer and
            // without a log entry.
            if (state == eJoyType.ENTER && GameEntry.UI.IsOpen("uCode"))
            {
                return false;
            }
            if (state == eJoyType.ENTER && BlockNormalCreateEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "MapHandler",
                    $"[DIAG] uNormalCreate Enter blocked (timer={BlockNormalCreateEnterTimer:F3})");
                return false;
            }
            return true;
        }

        [HarmonyPatch(typeof(uNormalCreate), nameof(uNormalCreate.CheckTouchEvent))]
        [HarmonyPostfix]
        private static void uNormalCreate_CheckTouchEvent_Postfix(uNormalCreate __instance, eJoyType state)
        {
            // LEFT/RIGHT 修改了当前选中菜单项的值（滑动条、同组 Toggle），补报新的值。
            if (state != eJoyType.LEFT && state != eJoyType.RIGHT)
                return;

            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;

            Transform[] pInfo = Traverse.Create(__instance).Field("pInfo").GetValue<Transform[]>();
            if (pInfo == null || iSelect >= pInfo.Length) return;

            if (!pInfo[iSelect].gameObject.activeSelf) return;

            Text nameText = pInfo[iSelect].Find("name")?.GetComponent<Text>();
            // Unlike the SetSelect postfix, an empty name does not stop speech, so a value change
            // is still announced.
            if (nameText == null) return;

            string text = nameText.text;
            string value = GetNormalCreateValue(pInfo[iSelect]);
            if (!string.IsNullOrEmpty(value))
                text += Loc.Get("normal_create_value", value);

            DebugLogger.Log(LogCategory.Handler, "MapHandler", $"游戏设置左右调整 [{iSelect}]: {text}");
            Tolk.Output(text, true);
        }

        /// <summary>
        /// The row's value comes from a child Text named number when it is non-empty; otherwise
        /// from the label of the first switched-on Toggle among active children. Returns null when
        /// neither gives text, so callers speak the name alone.
        /// </summary>
        private static string GetNormalCreateValue(Transform item)
        {
            Text numberText = item.Find("number")?.GetComponent<Text>();
            if (numberText != null && !string.IsNullOrEmpty(numberText.text))
                return numberText.text;

            foreach (Toggle toggle in item.GetComponentsInChildren<Toggle>(false))
            {
                if (!toggle.isOn)
                    continue;

                Text toggleText = toggle.GetComponentInChildren<Text>();
                if (toggleText != null && !string.IsNullOrEmpty(toggleText.text))
                    return toggleText.text;
            }
            return null;
        }
    }
}
