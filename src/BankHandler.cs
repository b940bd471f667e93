/*
 * Speaks the bank dialog (uBank) through postfixes on its methods. On open, it speaks a hint with
 * the current staff member's cash and bank balance. After that it reads keypad selections, mode
 * switches, amount changes and the confirmed transaction. Static fields remember the last spoken
 * selection and amount, so repeated calls stay silent. They also keep the last mode, which labels
 * amounts as withdrawal or deposit. OnOpenInit resets all three, so it must run before the other
 * patches give meaningful output.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Richman11Accessibility
{
    public class BankHandler
    {
        /// <summary>
        /// -1 means nothing spoken yet, so the first amount after opening or a mode switch is
        /// spoken even when it is 0.
        /// </summary>
        private static int _lastAnnouncedMoney = -1;
        private static int _lastMode = -1;
        /// <summary>
        /// -99 is not a keypad index, so the first selection after opening is always spoken.
        /// </summary>
        private static int _lastAnnouncedSelect = -99;

        public BankHandler()
        {
            var harmony = new HarmonyLib.Harmony("Richman11Accessibility.BankHandler");
            harmony.PatchAll(typeof(BankHandler));
            DebugLogger.Log(LogCategory.Handler, "BankHandler", "initialized");
        }

        [HarmonyLib.HarmonyPatch(typeof(uBank), "SetSelect")]
        [HarmonyLib.HarmonyPostfix]
        private static void uBank_SetSelect_Postfix(uBank __instance)
        {
            var traverse = Traverse.Create(__instance);
            int iSelectNum = traverse.Field<int>("iSelectNum").Value;

            // Only a change of selection is spoken. If SetSelect runs again with the same index,
            // it says nothing.
            if (iSelectNum == _lastAnnouncedSelect) return;
            _lastAnnouncedSelect = iSelectNum;

            string label = GetSelectLabel(iSelectNum);
            // Indices outside 0–13 speak nothing. They are still recorded, so returning to a key
            // that was just spoken announces it again.
            if (label == null) return;

            Tolk.Output(label, true);
            DebugLogger.Log(LogCategory.Handler, "BankHandler", $"SetSelect [{iSelectNum}]: {label}");
        }

        /// <summary>
        /// Keypad index to spoken label: 0–9 are digits, 10 is delete, 11 is all, 12 is confirm and
        /// 13 is double zero.
        /// </summary>
        private static string GetSelectLabel(int index)
        {
            switch (index)
            {
                case 0: return "0";
                case 1: return "1";
                case 2: return "2";
                case 3: return "3";
                case 4: return "4";
                case 5: return "5";
                case 6: return "6";
                case 7: return "7";
                case 8: return "8";
                case 9: return "9";
                case 10: return Loc.Get("bank_btn_delete");
                case 11: return Loc.Get("bank_btn_all");
                case 12: return Loc.Get("bank_btn_confirm");
                case 13: return "00";
                default: return null;
            }
        }

        [HarmonyLib.HarmonyPatch(typeof(uBank), "OnOpenInit")]
        [HarmonyLib.HarmonyPostfix]
        private static void uBank_OnOpenInit_Postfix()
        {
            _lastAnnouncedMoney = -1;
            _lastAnnouncedSelect = -99;
            // Mode 1 is assumed, which the labels treat as withdrawal, until OnClickType reports
            // another value.
            _lastMode = 1;

            var staff = BattleMgr.Instance.GetNowStaff();
            string money = DataManager.Instance.GetNumberStr(staff.iNowMoney, ',');
            string bank = DataManager.Instance.GetNumberStr(staff.iNowBank, ',');
            Tolk.OutputHint(Loc.Get("bank_hint", money, bank), true);
            DebugLogger.Log(LogCategory.Handler, "BankHandler", "uBank 打开");
        }

        [HarmonyLib.HarmonyPatch(typeof(uBank), "OnClickType")]
        [HarmonyLib.HarmonyPostfix]
        private static void uBank_OnClickType_Postfix(int data)
        {
            // Clearing the last amount makes the next SetMoney speak with the new mode label, even
            // if the amount is unchanged.
            _lastAnnouncedMoney = -1;
            _lastMode = data;

            // Only data 1 is spoken as withdrawal; any other value is spoken as deposit.
            string mode = data == 1 ? Loc.Get("bank_withdraw") : Loc.Get("bank_deposit");
            Tolk.Output(mode, true);
            DebugLogger.Log(LogCategory.Handler, "BankHandler", $"切换模式: {mode}");
        }

        [HarmonyLib.HarmonyPatch(typeof(uBank), "SetMoney")]
        [HarmonyLib.HarmonyPostfix]
        private static void uBank_SetMoney_Postfix(uBank __instance, int money)
        {
            if (money == _lastAnnouncedMoney) return;
            _lastAnnouncedMoney = money;

            // The label comes from the mode remembered by OnClickType or OnOpenInit, not from the
            // instance.
            string mode = _lastMode == 1 ? Loc.Get("bank_withdraw_short") : Loc.Get("bank_deposit_short");
            string formatted = DataManager.Instance.GetNumberStr(money, ',');
            Tolk.Output(Loc.Get("bank_amount", mode, formatted), true);
            DebugLogger.Log(LogCategory.Handler, "BankHandler", $"SetMoney: {money}");
        }

        [HarmonyLib.HarmonyPatch(typeof(uBank), "OnClickConfirm")]
        [HarmonyLib.HarmonyPostfix]
        private static void uBank_OnClickConfirm_Postfix(uBank __instance)
        {
            var traverse = Traverse.Create(__instance);
            int money = traverse.Field<int>("iNumber").Value;
            // Here the mode is read straight from the instance's bQukuan field. A value of 1 means
            // withdrawal, matching the convention used for _lastMode.
            int mode = traverse.Field<int>("bQukuan").Value;
            string type = mode == 1 ? Loc.Get("bank_withdraw_short") : Loc.Get("bank_deposit_short");
            string formatted = DataManager.Instance.GetNumberStr(money, ',');
            Tolk.Output(Loc.Get("bank_confirm", type, formatted), true);
            DebugLogger.Log(LogCategory.Handler, "BankHandler", $"确认 {type}: {money}");
        }
    }
}
