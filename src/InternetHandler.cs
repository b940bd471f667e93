/*
 * Announces the online lobby: a hint when the uInternet screen opens, and the selected room after
 * each SetSelect. The selection index and mode are read from private fields, and the mode picks
 * one of the room lists in pRoomList. Mode 0 names the map from online map data; any other mode
 * uses boss map data. The message carries the map, current and maximum players, and a lock marker
 * for password rooms.
 */
using System;
using HarmonyLib;

namespace Richman11Accessibility
{
    public class InternetHandler
    {
        public InternetHandler()
        {
            var harmony = new Harmony("Richman11Accessibility.InternetHandler");
            harmony.PatchAll(typeof(InternetHandler));
            DebugLogger.Log(LogCategory.Handler, "InternetHandler", "initialized");
        }

        [HarmonyPatch(typeof(uInternet), "OnOpenInit")]
        [HarmonyPostfix]
        static void uInternet_OnOpenInit_Postfix()
        {
            Tolk.OutputHint(Loc.Get("internet_hint"), true);
            DebugLogger.Log(LogCategory.Handler, "InternetHandler", "uInternet 打开提示");
        }

        [HarmonyPatch(typeof(uInternet), "SetSelect")]
        [HarmonyPostfix]
        static void uInternet_SetSelect_Postfix(uInternet __instance)
        {
            int selectPos = Traverse.Create(__instance).Field("iSelect").GetValue<int>();
            int selectMode = Traverse.Create(__instance).Field("iSelectMode").GetValue<int>();

            // A negative index or out-of-range mode or position leaves the selection unspoken.
            if (selectPos < 0) return;

            var roomLists = Traverse.Create(__instance).Field("pRoomList").GetValue<System.Collections.Generic.List<cRoomInfo>[]>();
            if (roomLists == null || selectMode >= roomLists.Length) return;

            var roomList = roomLists[selectMode];
            if (roomList == null || selectPos >= roomList.Count) return;

            cRoomInfo room = roomList[selectPos];

            string mapName;
            if (selectMode == 0)
                mapName = DataManager.Instance.Online_GetMapName(room.GetOnlineID());
            else
                mapName = DataManager.Instance.Boss_GetMapName(room.GetOnlineID());

            // Example: 3 players in a room for 4 gives "3/4". A room without a password gets an
            // empty lock marker.
            string players = room.nowNum.ToString() + "/" + room.maxNum.ToString();
            string locked = room.UsePassword() ? Loc.Get("internet_locked") : "";

            string msg = Loc.Get("internet_room", mapName, players, locked);
            DebugLogger.Log(LogCategory.Handler, "InternetHandler", $"房间 [{selectPos}]: {msg}");
            Tolk.Output(msg, true);
        }
    }
}
