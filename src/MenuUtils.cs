/*
 * Static helpers shared by the handlers: display names for BattleBaseInfo staff entries, and the
 * visible caption of a UI button object.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    // ---- Shared helper methods used across handlers ----
    internal static class MenuUtils
    {
        internal static string GetStaffRoleName(BattleBaseInfo s)
        {
            // Room AI entries, whose iUid equals PlayerManager.RoomAI_UID, are named from the
            // staff table by iStaffID. Every other entry uses its own GetName.
            if (s == null) return "";
            if (s.iUid == PlayerManager.RoomAI_UID)
                return DataManager.Instance.Staff_GetName(s.iStaffID);
            return s.GetName();
        }

        internal static string FormatStaffName(BattleBaseInfo s)
        {
            if (s == null) return "";
            string playerName = s.GetName();
            string roleName = DataManager.Instance.Staff_GetName(s.iStaffID);
            // The role is added in full-width parentheses only when it exists and differs. For
            // example, player "A" with role "B" gives "A（B）", while role "A" gives "A".
            if (string.IsNullOrEmpty(roleName) || roleName == playerName)
                return playerName;
            return playerName + "（" + roleName + "）";
        }

        /// <summary>
        /// This follows the same lookup order as MenuHandler.GetButtonLabel and may also return
        /// null or empty.
        /// </summary>
        internal static string GetButtonLabel(GameObject go)
        {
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
    }
}
