/*
 * Speaks the role-selection screen: a hint when uRole opens and the highlighted character's name
 * after each SetRoleData. Before uRole.CheckTouchEvent runs, its p argument is replaced with the
 * game's current player. The SetRoleData postfix uses that same player to find a slot in nowp, a
 * card index in mousein and the pUnit card whose name/Text label is read. Private uRole fields,
 * read through Traverse, are logged as [DIAG] lines along the way.
 */
using HarmonyLib;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    // 角色选择界面（uRole）可访问性扩展
    // 选中角色数据刷新时播报角色名称
    public class RoleHandler
    {
        public RoleHandler()
        {
            // PatchAll with this type applies only the patch methods declared on RoleHandler.
            var harmony = new HarmonyLib.Harmony("Richman11Accessibility.RoleHandler");
            harmony.PatchAll(typeof(RoleHandler));
            DebugLogger.Log(LogCategory.Handler, "RoleHandler", "initialized");
        }

        [HarmonyPatch(typeof(uRole), "CheckTouchEvent")]
        [HarmonyPrefix]
        private static void uRole_CheckTouchEvent_Prefix(ref int p)
        {
            // A void prefix never skips the original; with no GameManager instance p keeps the
            // caller's value.
            if (GameManager.Instance != null)
            {
                p = GameManager.Instance.GetNowP();
            }
        }

        // 在 uRole 打开时播报操作提示
        [HarmonyPatch(typeof(uRole), "OnOpenInit")]
        [HarmonyPostfix]
        private static void uRole_OnOpenInit_Postfix(uRole __instance)
        {
            Tolk.OutputHint(Loc.Get("role_hint"), interrupt: true);
            DebugLogger.Log(LogCategory.Handler, "RoleHandler", "uRole 打开提示");

            // These reads only feed the diagnostic log below; nothing is announced from them on
            // open.
            int[] nowp = Traverse.Create(__instance).Field("nowp").GetValue<int[]>();
            int[] mousein = Traverse.Create(__instance).Field("mousein").GetValue<int[]>();
            int currentPlayer = GameManager.Instance?.GetNowP() ?? -1;
            DebugLogger.Log(LogCategory.Handler, "RoleHandler",
                $"[DIAG] OnOpenInit: GetNowP={currentPlayer}");
            if (nowp != null) DebugLogger.Log(LogCategory.Handler, "RoleHandler",
                $"[DIAG] nowp=[{string.Join(",", nowp)}]");
            if (mousein != null) DebugLogger.Log(LogCategory.Handler, "RoleHandler",
                $"[DIAG] mousein=[{string.Join(",", mousein)}]");
        }

        // 在 SetRoleData 后播报当前选中角色
        [HarmonyPatch(typeof(uRole), "SetRoleData")]
        [HarmonyPostfix]
        private static void uRole_SetRoleData_Postfix(uRole __instance)
        {
            if (GameManager.Instance == null)
            {
                DebugLogger.Log(LogCategory.Handler, "RoleHandler", "[DIAG] SetRoleData: GameManager.Instance == null");
                return;
            }

            // 诊断：读取 nowp 数据
            int[] nowp = Traverse.Create(__instance).Field("nowp").GetValue<int[]>();
            int[] mousein = Traverse.Create(__instance).Field("mousein").GetValue<int[]>();
            int currentPlayer = GameManager.Instance.GetNowP();
            DebugLogger.Log(LogCategory.Handler, "RoleHandler",
                $"[DIAG] SetRoleData: GetNowP={currentPlayer}");
            if (nowp != null) DebugLogger.Log(LogCategory.Handler, "RoleHandler",
                $"[DIAG] nowp=[{string.Join(",", nowp)}]");
            if (mousein != null) DebugLogger.Log(LogCategory.Handler, "RoleHandler",
                $"[DIAG] mousein=[{string.Join(",", mousein)}]");

            if (nowp == null || mousein == null) return;

            // 找到 pPos
            int pPos = -1;
            // pPos is the first slot in nowp holding the current player, e.g. nowp=[2,0,1] with
            // player 0 gives pPos 1, and mousein[1] then picks the card; no match ends without
            // speech.
            for (int i = 0; i < nowp.Length; i++)
            {
                if (nowp[i] == currentPlayer) { pPos = i; break; }
            }
            DebugLogger.Log(LogCategory.Handler, "RoleHandler",
                $"[DIAG] pPos={pPos}");
            if (pPos == -1) return;

            int idx = mousein[pPos];
            DebugLogger.Log(LogCategory.Handler, "RoleHandler",
                $"[DIAG] mousein[{pPos}]={idx}");
            // A negative idx, an idx past the end of pUnit or an inactive card all end without
            // speech.
            if (idx < 0) return;

            // 诊断：检查 pUnit
            var pUnit = Traverse.Create(__instance).Field("pUnit").GetValue<UnityEngine.Transform[]>();
            if (pUnit == null) { DebugLogger.Log(LogCategory.Handler, "RoleHandler", "[DIAG] pUnit == null"); return; }
            DebugLogger.Log(LogCategory.Handler, "RoleHandler", $"[DIAG] pUnit.Length={pUnit.Length}, idx={idx}");
            if (idx >= pUnit.Length) return;
            if (!pUnit[idx].gameObject.activeSelf) { DebugLogger.Log(LogCategory.Handler, "RoleHandler", $"[DIAG] pUnit[{idx}] not active"); return; }

            // The name comes from the card's name/Text child; a missing Text component or empty
            // text is logged and skipped.
            var nameObj = pUnit[idx].Find("name/Text");
            var nameText = nameObj?.GetComponent<Text>();
            if (nameText == null) { DebugLogger.Log(LogCategory.Handler, "RoleHandler", $"[DIAG] name/Text not found on pUnit[{idx}]"); return; }
            if (string.IsNullOrEmpty(nameText.text)) { DebugLogger.Log(LogCategory.Handler, "RoleHandler", "[DIAG] nameText.text is empty"); return; }

            bool[] canSelect = Traverse.Create(__instance).Field("canSelect").GetValue<bool[]>();
            string text = nameText.text;

            // The unavailable suffix is added only when canSelect exists, covers idx and holds
            // false there; a missing or shorter array speaks the bare name.
            if (canSelect != null && idx < canSelect.Length && !canSelect[idx])
                text += Loc.Get("role_unavailable");

            DebugLogger.Log(LogCategory.Handler, "RoleHandler", $"角色 [{idx}]: {text}");
            Tolk.Output(text, interrupt: true);
        }
    }
}
