/*
 * Makes the game's menu screens speak through Tolk by hooking game UI classes with Harmony. Each
 * screen's OnOpenInit postfix speaks a fixed key hint, and each SetSelect postfix reads the
 * selection index through Traverse, speaks that entry's text, then clears the EventSystem
 * selection. Screens that start on Enter arm their own cooldown timer on open. Update counts the
 * timers down, and CheckTouchEvent prefixes drop the A input while a timer is positive, so an
 * Enter press carried over from the previous screen is ignored. Update must run every frame,
 * otherwise the timers never expire and Enter stays blocked.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using MelonLoader;

namespace Richman11Accessibility
{
    /// <summary>
    /// The instance only applies the patches and drives the countdown; all hooks and timer state
    /// are static, so they are shared by every caller.
    /// </summary>
    public class MenuHandler
    {
        public MenuHandler()
        {
            // PatchAll with this type applies only the attributed methods declared in MenuHandler,
            // under this handler's own Harmony id.
            new Harmony("Richman11Accessibility.MenuHandler").PatchAll(typeof(MenuHandler));
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "initialized");
        }

        // ---- Update loop for cooldown timers ----
        public void Update()
        {
            // Each timer only decreases while positive, so it ends at or just below zero, and the
            // prefixes test > 0f, so that counts as expired. For example, 0.4 s at 60 fps expires
            // after about 24 frames. Time.deltaTime is scaled by Time.timeScale, so a paused
            // timescale freezes the cooldowns.
            if (BlockSingleEnterTimer > 0f) BlockSingleEnterTimer -= Time.deltaTime;
            if (BlockBossEnterTimer > 0f) BlockBossEnterTimer -= Time.deltaTime;
            if (BlockMapEnterTimer > 0f) BlockMapEnterTimer -= Time.deltaTime;
            if (BlockServerEnterTimer > 0f) BlockServerEnterTimer -= Time.deltaTime;
            if (BlockNormalCreateEnterTimer > 0f) BlockNormalCreateEnterTimer -= Time.deltaTime;
        }

        // ---- Mouse hover: any Selectable announces its visible text ----
        [HarmonyPatch(typeof(Selectable), "OnPointerEnter")]
        [HarmonyPostfix]
        static void Selectable_OnPointerEnter_Postfix(Selectable __instance)
        {
            // The postfix runs after Unity's own hover handling for every Selectable type, so
            // mouse hover speaks on every screen. An empty label is only logged with the object
            // name, so the cause can be found.
            string label = GetButtonLabel(__instance.gameObject);
            if (string.IsNullOrEmpty(label))
            {
                DebugLogger.Log(LogCategory.Handler, "MenuHandler", "悬停无文字: " + __instance.gameObject.name);
                return;
            }
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "悬停: " + __instance.gameObject.name + " -> " + label);
            Tolk.Output(label, true);
        }

        // ---- Main Menu opened: announce hint ----
        [HarmonyPatch(typeof(uMain), "OnOpenInit")]
        [HarmonyPostfix]
        static void uMain_OnOpenInit_Postfix()
        {
            // Spoken on every open of the main menu, replacing whatever is being read.
            string text = "主菜单。上下方向键：本地游戏、在线游戏。左右方向键：说明、帮助。Tab键：设置。";
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "主菜单打开提示");
            Tolk.Output(text, true);
        }

        // ---- Main Menu keyboard navigation ----
        [HarmonyPatch(typeof(uMain), "SetSelect")]
        [HarmonyPostfix]
        static void uMain_SetSelect_Postfix(uMain __instance)
        {
            // The index comes from a field read by name through Traverse. A negative value means
            // no entry is selected, and nothing is spoken.
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;
            Button[] pMenuList = __instance.pMenuList;
            if (pMenuList == null || iSelect >= pMenuList.Length) return;
            // A deactivated button at a valid index is skipped, so hidden entries are never read
            // out.
            if (!pMenuList[iSelect].gameObject.activeSelf) return;

            string label = GetButtonLabel(pMenuList[iSelect].gameObject);
            if (string.IsNullOrEmpty(label)) return;

            DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("主菜单键盘选中 [{0}]: {1}", iSelect, label));
            Tolk.Output(label, true);
            // Clearing the selection leaves no UI object selected, so Unity's navigation does not
            // act on a button while the game's own index cursor drives the menu. This step runs
            // only after a label was spoken.
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        // ---- Single Player keyboard navigation ----
        [HarmonyPatch(typeof(uSingle), "SetSelect")]
        [HarmonyPostfix]
        static void uSingle_SetSelect_Postfix(uSingle __instance)
        {
            // Unlike uMain, the button list here is read through Traverse as well. iState picks
            // whether the spoken label gets the mode-selection prefix.
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;
            int iState = Traverse.Create(__instance).Field("iState").GetValue<int>();
            Button[] pMenuList = Traverse.Create(__instance).Field("pMenuList").GetValue<Button[]>();
            if (pMenuList == null || iSelect >= pMenuList.Length) return;
            if (!pMenuList[iSelect].gameObject.activeSelf) return;

            string label = GetButtonLabel(pMenuList[iSelect].gameObject);
            if (string.IsNullOrEmpty(label)) return;

            // Add mode-selection context for every state except 1
            if (iState != 1)
                label = "游戏模式选择：" + label;

            // For example, iState 0 with label "X" speaks "游戏模式选择：X", while iState 1 speaks just
            // "X".
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("单人模式键盘选中 [{0}] iState={1}: {2}", iSelect, iState, label));
            Tolk.Output(label, true);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        // ---- Map List keyboard navigation ----
        [HarmonyPatch(typeof(uMap), "SetSelect")]
        [HarmonyPostfix]
        static void uMap_SetSelect_Postfix(uMap __instance)
        {
            // Here the index points into pMapList, which holds map ids, not buttons. The spoken
            // text is looked up by id rather than read from the UI.
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;

            int[] pMapList = Traverse.Create(__instance).Field("pMapList").GetValue<int[]>();
            if (pMapList == null || iSelect >= pMapList.Length) return;

            int mapId = pMapList[iSelect];
            string mapName;

            // A UserData value of 2 reads the name from the boss map table, and any other value
            // from the online table. For example, UserData 2 with id 5 speaks Boss_GetMapName(5).
            if ((int)__instance.UserData == 2)
                mapName = DataManager.Instance.Boss_GetMapName(mapId);
            else
                mapName = DataManager.Instance.Online_GetMapName(mapId);

            if (string.IsNullOrEmpty(mapName)) return;

            DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("地图选中 [{0}] id={1}: {2}", iSelect, mapId, mapName));
            Tolk.Output(mapName, true);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        // ---- Settings Menu keyboard navigation ----
        [HarmonyPatch(typeof(uMain), "SetSelectSetting")]
        [HarmonyPostfix]
        static void uMain_SetSelectSetting_Postfix(uMain __instance)
        {
            // Settings entries have their own index, iSelectSet. What is spoken is the hint text
            // under tHighlighted/Hint/hint/Text, not the button caption. A missing hint node or an
            // empty text ends silently.
            int iSelectSet = Traverse.Create(__instance).Field("iSelectSet").GetValue<int>();
            if (iSelectSet < 0) return;

            Button[] pSettingUnit = __instance.pSettingUnit;
            if (pSettingUnit == null || iSelectSet >= pSettingUnit.Length) return;

            Transform hintTransform = pSettingUnit[iSelectSet].transform.Find("tHighlighted/Hint/hint/Text");
            if (hintTransform == null) return;

            Text textComponent = hintTransform.GetComponent<Text>();
            string label = textComponent?.text;
            if (string.IsNullOrEmpty(label)) return;

            DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("设置菜单键盘选中 [{0}]: {1}", iSelectSet, label));
            Tolk.Output(label, true);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        // ---- Single Player opened: announce hint ----
        [HarmonyPatch(typeof(uSingle), "OnOpenInit")]
        [HarmonyPostfix]
        static void uSingle_OnOpenInit_Postfix()
        {
            // Opening the local-play screen arms the Enter cooldown before the hint is spoken.
            BlockSingleEnterTimer = BlockSingleEnterDuration;
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("[DIAG] uSingle opened, blocking Enter for {0}s", BlockSingleEnterDuration));
            string text = "本地模式。上下方向键：选择。Enter：确认。Escape：返回。";
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "uSingle 打开提示");
            Tolk.Output(text, true);
        }

        // ---- Single Player: block Enter during cooldown (prevents Enter leak after layer switch) ----
        [HarmonyPatch(typeof(uSingle), "CheckTouchEvent")]
        [HarmonyPrefix]
        static bool uSingle_CheckTouchEvent_Prefix(eJoyType state)
        {
            // Returning false skips the game's CheckTouchEvent for this input. Only A is dropped,
            // so arrow keys and back still work during the cooldown.
            if (state == eJoyType.A && BlockSingleEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("[DIAG] uSingle Enter blocked (timer={0:F3})", BlockSingleEnterTimer));
                return false;
            }
            return true;
        }

        // ---- Single Player: block Enter on layer switch ----
        [HarmonyPatch(typeof(uSingle), "OnClickMenu")]
        [HarmonyPrefix]
        static void uSingle_OnClickMenu_Prefix(int type)
        {
            // Menu types 0 and 1 switch layers, so they re-arm the cooldown; other types leave the
            // timer alone. The prefix returns void, so the original always runs.
            if (type == 0 || type == 1)
            {
                BlockSingleEnterTimer = BlockSingleEnterDuration;
                DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("[DIAG] uSingle layer switch (type={0}), blocking Enter for {1}s", type, BlockSingleEnterDuration));
            }
        }

        // ---- Single Player: Level 2 game mode description ----
        [HarmonyPatch(typeof(uSingle), "SetTextInfo")]
        [HarmonyPostfix]
        static void uSingle_SetTextInfo_Postfix(uSingle __instance)
        {
            // State 1 speaks nothing. State 0 takes the name from text id 288, and any other state
            // from 289, and the name is followed by the fixed key hint.
            int iState = Traverse.Create(__instance).Field("iState").GetValue<int>();
            if (iState == 1) return; // nothing to announce in state 1
            string name = iState == 0 ? DataManager.Instance.GetText(288) : DataManager.Instance.GetText(289);
            string text = name + "。上下方向键：选择普通或领主模式。Enter：确认。Escape：返回。";
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "uSingle 第二层: " + text);
            Tolk.Output(text, true);
        }

        // ---- Boss Select opened: announce hint ----
        [HarmonyPatch(typeof(uBossCreateRole), "OnOpenInit")]
        [HarmonyPostfix]
        static void uBossCreateRole_OnOpenInit_Postfix()
        {
            // Opening boss selection arms its own cooldown, which is independent of the local-play
            // one.
            BlockBossEnterTimer = BlockBossEnterDuration;
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("[DIAG] uBossCreateRole opened, blocking Enter for {0}s", BlockBossEnterDuration));
            string text = "选择领主。上下方向键：切换领主。空格键：切换难度。Enter：确认。Escape：返回。";
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "领主选择界面打开提示");
            Tolk.Output(text, true);
        }

        // ---- Boss Select: block Enter during cooldown ----
        [HarmonyPatch(typeof(uBossCreateRole), "CheckTouchEvent")]
        [HarmonyPrefix]
        static bool uBossCreateRole_CheckTouchEvent_Prefix(eJoyType state)
        {
            // This has the same A-only block as the other screens and is driven by the boss timer
            // alone.
            if (state == eJoyType.A && BlockBossEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("[DIAG] uBossCreateRole Enter blocked (timer={0:F3})", BlockBossEnterTimer));
                return false;
            }
            return true;
        }

        // ---- Boss Select: announce boss name + difficulty on change ----
        [HarmonyPatch(typeof(uBossCreateRole), "SetInfoData")]
        [HarmonyPostfix]
        static void uBossCreateRole_SetInfoData_Postfix(uBossCreateRole __instance)
        {
            // The boss name comes from the room's boss id, not from the UI, so it follows the room
            // state after SetInfoData runs. The room is used without a null check.
            cRoomInfo room = PlayerManager.Instance.RoomInfo;
            string bossName = DataManager.Instance.Staff_GetName(room.GetBossID());

            int iSelectLevel = Traverse.Create(__instance).Field("iSelectLevel").GetValue<int>();
            // iSelectLevel 0 maps to text id 207, 1 to 208, and any other value to 209. For
            // example, iSelectLevel 2 looks up 209.
            int diffTextId = iSelectLevel == 1 ? 208 : (iSelectLevel == 0 ? 207 : 209);
            string diffText = DataManager.Instance.GetText(diffTextId);

            string text = bossName + "，难度：" + diffText;
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "领主选择: " + text);
            Tolk.Output(text, true);
        }

        // ---- Online Menu opened: announce hint ----
        [HarmonyPatch(typeof(uServer), "OnOpenInit")]
        [HarmonyPostfix]
        static void uServer_OnOpenInit_Postfix()
        {
            // Online mode arms its cooldown on open, just like the other screens.
            BlockServerEnterTimer = BlockServerEnterDuration;
            string text = "在线模式。上下方向键：选择。Enter：确认。Escape：返回。";
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "uServer 打开提示");
            Tolk.Output(text, true);
        }

        // ---- Online Menu keyboard navigation ----
        [HarmonyPatch(typeof(uServer), "SetSelect")]
        [HarmonyPostfix]
        static void uServer_SetSelect_Postfix(uServer __instance)
        {
            // This is the same flow as local play, but with no prefix added to the spoken label.
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;

            Button[] pMenuList = Traverse.Create(__instance).Field("pMenuList").GetValue<Button[]>();
            if (pMenuList == null || iSelect >= pMenuList.Length) return;
            if (!pMenuList[iSelect].gameObject.activeSelf) return;

            string label = GetButtonLabel(pMenuList[iSelect].gameObject);
            if (string.IsNullOrEmpty(label)) return;

            DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("在线模式键盘选中 [{0}]: {1}", iSelect, label));
            Tolk.Output(label, true);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        // ---- Online Menu: block Enter during cooldown ----
        [HarmonyPatch(typeof(uServer), "CheckTouchEvent")]
        [HarmonyPrefix]
        static bool uServer_CheckTouchEvent_Prefix(eJoyType state)
        {
            if (state == eJoyType.A && BlockServerEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("[DIAG] uServer Enter blocked (timer={0:F3})", BlockServerEnterTimer));
                return false;
            }
            return true;
        }

        // ---- Map List opened: announce hint ----
        [HarmonyPatch(typeof(uMap), "OnOpenInit")]
        [HarmonyPostfix]
        static void uMap_OnOpenInit_Postfix()
        {
            // The map list arms its cooldown on open, so Enter from the previous screen is not
            // taken as a map choice.
            BlockMapEnterTimer = BlockMapEnterDuration;
            string text = "选择地图。上下方向键：切换地图。Enter：确认。Escape：返回。";
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "uMap 打开提示");
            Tolk.Output(text, true);
        }

        // ---- Map List: block Enter during cooldown ----
        [HarmonyPatch(typeof(uMap), "CheckTouchEvent")]
        [HarmonyPrefix]
        static bool uMap_CheckTouchEvent_Prefix(eJoyType state)
        {
            if (state == eJoyType.A && BlockMapEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("[DIAG] uMap Enter blocked (timer={0:F3})", BlockMapEnterTimer));
                return false;
            }
            return true;
        }

        // ---- Normal Create opened: announce hint with current map ----
        [HarmonyPatch(typeof(uNormalCreate), "OnOpenInit")]
        [HarmonyPostfix]
        static void uNormalCreate_OnOpenInit_Postfix(uNormalCreate __instance)
        {
            // The map comes from room state: battle type 2 reads the boss table, and anything else
            // the online table, both keyed by GetOnlineID. A null name concatenates as empty text,
            // so the hint is still spoken.
            BlockNormalCreateEnterTimer = BlockNormalCreateEnterDuration;
            cRoomInfo room = PlayerManager.Instance.RoomInfo;
            string mapName;

            if (room.GetBattleType() == 2)
                mapName = DataManager.Instance.Boss_GetMapName(room.GetOnlineID());
            else
                mapName = DataManager.Instance.Online_GetMapName(room.GetOnlineID());

            string text = "游戏设置。地图：" + mapName + "。上下方向键：切换选项。左右方向键：调整数值。Enter：开始游戏。Escape：返回。";
            DebugLogger.Log(LogCategory.Handler, "MenuHandler", "uNormalCreate 打开提示");
            Tolk.Output(text, true);
        }

        // ---- Normal Create keyboard navigation ----
        [HarmonyPatch(typeof(uNormalCreate), "SetSelect")]
        [HarmonyPostfix]
        static void uNormalCreate_SetSelect_Postfix(uNormalCreate __instance)
        {
            // pInfo holds one row per option, each with a "name" child and an optional "number"
            // child.
            int iSelect = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            if (iSelect < 0) return;

            Transform[] pInfo = Traverse.Create(__instance).Field("pInfo").GetValue<Transform[]>();
            if (pInfo == null || iSelect >= pInfo.Length) return;
            if (!pInfo[iSelect].gameObject.activeSelf) return;

            // Read option name
            Text nameText = pInfo[iSelect].Find("name")?.GetComponent<Text>();
            // Without a readable name, the row is not spoken at all, even if it has a value.
            if (nameText == null || string.IsNullOrEmpty(nameText.text)) return;
            string label = nameText.text;

            // Append current value
            Text numberText = pInfo[iSelect].Find("number")?.GetComponent<Text>();
            // The value is appended after a full-width colon only when present. For example, name
            // "A" with number "3" speaks "A：3", and without a number just "A".
            if (numberText != null && !string.IsNullOrEmpty(numberText.text))
                label += "：" + numberText.text;

            DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("游戏设置键盘选中 [{0}]: {1}", iSelect, label));
            Tolk.Output(label, true);
            if (EventSystem.current != null)
                EventSystem.current.SetSelectedGameObject(null);
        }

        // ---- Normal Create: block Enter during cooldown ----
        [HarmonyPatch(typeof(uNormalCreate), "CheckTouchEvent")]
        [HarmonyPrefix]
        static bool uNormalCreate_CheckTouchEvent_Prefix(eJoyType state)
        {
            // Game setup uses the same A-only block, here on its own timer.
            if (state == eJoyType.A && BlockNormalCreateEnterTimer > 0f)
            {
                DebugLogger.Log(LogCategory.Handler, "MenuHandler", string.Format("[DIAG] uNormalCreate Enter blocked (timer={0:F3})", BlockNormalCreateEnterTimer));
                return false;
            }
            return true;
        }

        // ---- Helper: extract text from a UI button GameObject ----
        static string GetButtonLabel(GameObject go)
        {
            // Two object names map directly to fixed text ids, 20 and 205. Otherwise the four
            // child paths are tried in order, and the first non-empty Text wins; for example, an
            // empty tNormal/Text but a filled tHighlighted/Text returns the highlighted text. The
            // last fallback is the first Text from GetComponentInChildren, which may be null or
            // empty, so every caller checks the result.
            if (go.name == "btn_Conten") return DataManager.Instance.GetText(20);
            if (go.name == "Close") return DataManager.Instance.GetText(205);
            string[] childPaths = { "tNormal/Text", "No/Text", "tHighlighted/Text", "Text" };
            foreach (string path in childPaths)
            {
                Transform child = go.transform.Find(path);
                if (child != null)
                {
                    string text = child.GetComponent<Text>()?.text;
                    if (!string.IsNullOrEmpty(text))
                        return text;
                }
            }
            var childText = go.GetComponentInChildren<Text>()?.text;
            return childText;
        }

        // ---- 单人模式 ----
        internal static float BlockSingleEnterTimer = 0f;
        /// <summary>
        /// Each screen has its own timer, so arming one screen never blocks Enter on another. The
        /// timers are internal so other classes in the assembly can read or reset them. Durations
        /// are in seconds of scaled game time.
        /// </summary>
        private const float BlockSingleEnterDuration = 0.4f;

        // ---- 领主选择 ----
        internal static float BlockBossEnterTimer = 0f;
        /// <summary>
        /// The boss selection cooldown lasts 0.4 s.
        /// </summary>
        private const float BlockBossEnterDuration = 0.4f;

        // ---- 地图选择 ----
        internal static float BlockMapEnterTimer = 0f;
        /// <summary>
        /// The map list cooldown lasts 0.4 s.
        /// </summary>
        private const float BlockMapEnterDuration = 0.4f;

        // ---- 在线模式 ----
        internal static float BlockServerEnterTimer = 0f;
        /// <summary>
        /// The online menu cooldown lasts 0.4 s.
        /// </summary>
        private const float BlockServerEnterDuration = 0.4f;

        // ---- 游戏设置 ----
        internal static float BlockNormalCreateEnterTimer = 0f;
        /// <summary>
        /// The game setup cooldown lasts 0.4 s.
        /// </summary>
        private const float BlockNormalCreateEnterDuration = 0.4f;
    }
}
