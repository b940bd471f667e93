/*
 * Makes the uFinish end-of-game screen audible. On open it reads the title, name, cash, deposit
 * and land texts from fixed paths under AssetTransf and speaks them through the finish_hint
 * template. A prefix on CheckTouchEvent turns an E key-down into R before the original runs. After
 * OnMessageClick it speaks the message text when the message panel is showing, or a close notice
 * when it is not.
 */
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;
using MelonLoader;
using Tolk = Richman11Accessibility.Tolk;

namespace Richman11Accessibility
{
    class FinishHandler
    {
        public FinishHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.FinishHandler").PatchAll(typeof(FinishHandler));
            DebugLogger.Log(LogCategory.Handler, "FinishHandler", "initialized");
        }

        [HarmonyPatch(typeof(uFinish), nameof(uFinish.OnOpenInit))]
        [HarmonyPostfix]
        static void uFinish_OnOpenInit_Postfix(uFinish __instance)
        {
            // Nothing is read or spoken when BattleMgr.Instance is null.
            if (BattleMgr.Instance is null) return;
            string strTitle = __instance.AssetTransf.Find("Title/Txt1").GetComponent<Text>().text;
            string strName = __instance.AssetTransf.Find("Finish/Name/Text").GetComponent<Text>().text;
            string strCash = __instance.AssetTransf.Find("Finish/Cash/Title").GetComponent<Text>().text;
            string strDeposit = __instance.AssetTransf.Find("Finish/Deposit/Title").GetComponent<Text>().text;
            string strLand = __instance.AssetTransf.Find("Finish/Land/Title").GetComponent<Text>().text;
            string outputStr = Loc.Get("finish_hint", strTitle, strName, strCash, strDeposit, strLand);
            DebugLogger.Log(LogCategory.Handler, "FinishHandler", $"结算: {outputStr}");
            Tolk.Output(outputStr, interrupt: true);
        }

        [HarmonyPatch(typeof(uFinish), nameof(uFinish.CheckTouchEvent))]
        [HarmonyPrefix]
        static bool uFinish_CheckTouchEvent_Prefix(ref eJoyType state)
        {
            // state is passed by ref, so the remap reaches the original method, and returning true
            // lets it run; Key_Down_E is therefore handled exactly as Key_Down_R.
            if (state == eJoyType.Key_Down_E)
                state = eJoyType.Key_Down_R;
            return true;
        }

        [HarmonyPatch(typeof(uFinish), nameof(uFinish.OnMessageClick))]
        [HarmonyPostfix]
        static void uFinish_OnMessageClick_Postfix(uFinish __instance)
        {
            // Checked after the original click handling, so it reflects whether that click left
            // the message panel shown or hidden.
            if (__instance.AssetTransf.Find("message").gameObject.activeSelf)
            {
                string outputStr = __instance.AssetTransf.Find("message/text").GetComponent<Text>().text;
                Tolk.Output(Loc.Get("finish_battle_info", outputStr), interrupt: true);
            }
            else
                Tolk.Output(Loc.Get("finish_battle_close"), interrupt: true);
        }
    }
}
