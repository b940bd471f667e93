/*
 * Speaks when a player meets an NPC of the Good type, and what that NPC's effect did once it
 * finishes. Both postfixes return early for a negative staff position and for NPCs of any other
 * type. The settlement postfix drops a second call for the same NPC and staff within half a
 * second. It reports immunity when the staff no longer points at this NPC's position. Otherwise it
 * builds one message from the money change, hospital days and prison days.
 */
using HarmonyLib;
using UnityEngine;

namespace Richman11Accessibility
{
    /// <summary>
    /// 神仙（NPC）播报处理器
    /// - 遇见神仙（AddNpcToStaff）
    /// - 神仙结算（ActiveOver，播报金钱增减 + 医院 + 监狱）
    /// </summary>
    public class NpcHandler
    {
        public NpcHandler()
        {
            new HarmonyLib.Harmony("Richman11Accessibility.NpcHandler").PatchAll(typeof(NpcHandler));
            DebugLogger.Log(LogCategory.Handler, "NpcHandler", "initialized");
        }

        // 神仙遇上
        [HarmonyPatch(typeof(BattleNpcMgr), "AddNpcToStaff")]
        [HarmonyPostfix]
        private static void BattleNpcMgr_AddNpcToStaff_Postfix(
            int npcpos, int gridpos, int staffpos,
            sNpcAddEff effvalue, int hatestaff)
        {
            if (staffpos < 0) return;

            // The NPC ID is looked up through the NPC's position index, not taken from a
            // parameter.
            int npcid = BattleMgr.Base.GetNpcInfo(npcpos).iNpcID;
            if (DataManager.Instance.Npc_GetNpcType(npcid) != BattleMgr.eNpcType.Good)
                return;

            string name = DataManager.Instance.Npc_GetName(npcid);
            Tolk.Output(Loc.Get("npc_meet", name));
            DebugLogger.Log(LogCategory.Handler, "NpcHandler",
                $"遇到神仙：{name}（ID={npcid}，staffpos={staffpos}）");
        }

        /// <summary>
        /// These hold the key and time of the last settlement that passed the check. A repeat of
        /// the same pair within 0.5 s is dropped, while a different pair, or the same pair later,
        /// is spoken.
        /// </summary>
        private static string _lastCheckKey = "";
        /// <summary>
        /// Starting at -99 lets the first settlement pass the time check.
        /// </summary>
        private static float _lastCheckTime = -99f;

        // 神仙结算
        [HarmonyPatch(typeof(BattleNpcMgr), "ActiveOver")]
        [HarmonyPostfix]
        private static void BattleNpcMgr_ActiveOver_Postfix(
            int npcpos, int gridpos, int staffpos,
            sNpcAddEff effvalue, int hatestaff, bool __result)
        {
            if (staffpos < 0) return;

            int npcid = BattleMgr.Base.GetNpcInfo(npcpos).iNpcID;
            if (DataManager.Instance.Npc_GetNpcType(npcid) != BattleMgr.eNpcType.Good)
                return;

            // 防重复播报
            string key = npcid + "_" + staffpos;
            // realtimeSinceStartup is used, so the window counts real seconds regardless of time
            // scale.
            float now = Time.realtimeSinceStartup;
            if (key == _lastCheckKey && (now - _lastCheckTime) < 0.5f)
                return;
            _lastCheckKey = key;
            _lastCheckTime = now;

            string name = DataManager.Instance.Npc_GetName(npcid);

            // 如果 staff 的 npcpos 不匹配，说明效果被免疫跳过了
            if (BattleMgr.Base.GetStaffInfo(staffpos).iNpcPos != npcpos)
            {
                // An immunity message ends the settlement; no money, hospital or prison text
                // follows it.
                Tolk.Output(Loc.Get("npc_immune", name));
                DebugLogger.Log(LogCategory.Handler, "NpcHandler",
                    $"神仙被免疫：{name}（ID={npcid}，staffpos={staffpos}）");
                return;
            }

            // 单次播报效果（含医院、监狱）
            string info = "";

            // —— 单次效果（npcid 2 加钱 / 4 扣钱）：只有 effvalue.money 非 0 时播报
            if (npcid == 2 && effvalue.money != 0)
            {
                // The effect money is multiplied by the number of staff returned for the negated
                // group, with a minimum of 1. For example, money 500 with 3 staff gives 1,500.
                int _k = BattleMgr.Base.GetStaffByGroup2(-BattleMgr.Base.GetStaffInfo(staffpos).iGroup).Length;
                int _m = effvalue.money * (_k > 0 ? _k : 1);
                info += Loc.Get("npc_money_gain", DataManager.Instance.GetNumberStr(_m, ','));
            }
            else if (npcid == 4 && effvalue.money != 0)
            {
                // This uses the same scaling as the branch above, spoken with the loss template.
                int _k2 = BattleMgr.Base.GetStaffByGroup2(-BattleMgr.Base.GetStaffInfo(staffpos).iGroup).Length;
                int _m = effvalue.money * (_k2 > 0 ? _k2 : 1);
                info += Loc.Get("npc_money_lose", DataManager.Instance.GetNumberStr(_m, ','));
            }
            else
            {
                // —— 其余神仙：按金额变化 × 物价播报收支
                int mdel = DataManager.Instance.Npc_GetMoneyChange(npcid, BattleMgr.Instance.GetBattleModelType());
                // This path covers all other NPCs, and also NPCs 2 and 4 when their effect money
                // is 0. It multiplies the table money change by the current price. For example, -3
                // at price 1000 gives -3000.
                int price = BattleMgr.Instance.iPrice;
                int appmoney = mdel * price;
                if (DataManager.Instance.Npc_IsAddHint(npcid))
                    appmoney = Mathf.FloorToInt((float)appmoney * BattleMgr.Data.GetSkillHint(staffpos, BattleMgr.Base.GetNpcInfo(npcpos).iStaffDiedPos) / 100f);
                // An amount of exactly 0 adds no money text. A loss is spoken as a positive number
                // through the loss template.
                if (appmoney > 0)
                    info += Loc.Get("npc_money_gain", DataManager.Instance.GetNumberStr(appmoney, ','));
                else if (appmoney < 0)
                    info += Loc.Get("npc_money_lose", DataManager.Instance.GetNumberStr(-appmoney, ','));
            }

            // Hospital and prison days are appended after the money text, in that order, and each
            // part is added only when it is above 0.
            int hospital = DataManager.Instance.Npc_GetHospitalDay(npcid);
            if (hospital > 0)
                info += Loc.Get("npc_hospital", hospital);

            int prison = DataManager.Instance.Npc_GetPrisonDay(npcid);
            if (prison > 0)
                info += Loc.Get("npc_prison", prison);

            // When all parts are empty, nothing is spoken or logged.
            if (!string.IsNullOrEmpty(info))
            {
                Tolk.Output(info);
                DebugLogger.Log(LogCategory.Handler, "NpcHandler",
                    $"ActiveOver 结算：{info}（npcid={npcid}，staffpos={staffpos}，effmoney={effvalue.money}）");
            }
        }
    }
}
