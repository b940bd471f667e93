// Stand-in for the game's money screens and events that the mod's money files use: the magic popup
// (uMagic), the bank (uBank), the stock list and trade page (uStock, uStockTrade), the lucky wheel
// (uWheel), the news box (uNews), the month-end ranking (uMonthly), the deity manager (BattleNpcMgr,
// sNpcAddEff), the junction choice (BattleMgr.SelectOrt) and the stock list (BattleMgr.pStockList),
// plus the NPC and map texts of DataManager.
// Screens' own reactions to keys are not rebuilt: the host and the tests set the fields and call
// the methods (SetSelect, SetMoney, OnClickConfirm, ...), which do the plain version of what the game does.
// Only the stock list moves its highlight on Up/Down, as the mod reads it back after the key.
using System.Collections.Generic;
using UnityEngine;

/// <summary>The magic popup. iSelectType 0 is the row of magic buttons (showUnit); iShowStep 6
/// shows the magic found (iMagicFindType 1..3).</summary>
public partial class uMagic : BaseUIAction
{
    public static uMagic Instance;

    public int iShowStep;
    public int iMagicFindType;
    public int iSelect;
    public int iSelectType;
    public GameObject[] showUnit = new GameObject[0];

    private void OnOpenInit()
    {
        iShowStep = 0;
        iSelectType = 0;
    }

    /// <summary>Highlights button index.</summary>
    public void SetSelect(int index)
    {
        iSelect = index;
    }

    /// <summary>Picks the magic type of button userdata.</summary>
    public void OnClickTag(int userdata)
    {
        iSelect = userdata;
    }

    /// <summary>The popup's own reaction to keys (not rebuilt).</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }
}

/// <summary>The bank: a keypad (iSelectNum 0-9 digits, 10 delete, 11 all, 12 confirm, 13 "00"),
/// the amount typed (iNumber) and the mode (bQukuan 1 = withdraw, else deposit).</summary>
public partial class uBank : BaseUIAction
{
    /// <summary>The game keeps its bank screen from the start (debug keys open it without showing it first).</summary>
    public static uBank Instance = new uBank();

    public int iType;
    public BattleBaseInfo staffinfo;
    public int iSelectNum;
    public int iNumber;
    public int bQukuan = 1;

    /// <summary>The game opens the bank for a player.</summary>
    public void Open(int type, BattleBaseInfo staff)
    {
        iType = type;
        staffinfo = staff;
        Open((object)staff);
    }

    private void OnOpenInit()
    {
        if (UserData is BattleBaseInfo staff) staffinfo = staff;
        iSelectNum = 0;
        iNumber = 0;
        bQukuan = 1;
    }

    /// <summary>Moves the keypad focus to index.</summary>
    public void SetSelect(int index)
    {
        iSelectNum = index;
    }

    /// <summary>Switches mode: 1 withdraw, otherwise deposit.</summary>
    public void OnClickType(int data)
    {
        bQukuan = data;
        iNumber = 0;
    }

    /// <summary>Shows the amount typed.</summary>
    public void SetMoney(int money)
    {
        iNumber = money;
    }

    /// <summary>Moves iNumber between cash and savings.</summary>
    public void OnClickConfirm()
    {
        var staff = staffinfo ?? BattleMgr.Instance?.GetNowStaff();
        if (staff == null) return;
        if (bQukuan == 1)
        {
            if (iNumber > staff.iNowBank) return;
            staff.iNowBank -= iNumber;
            staff.iNowMoney += iNumber;
        }
        else
        {
            if (iNumber > staff.iNowMoney) return;
            staff.iNowMoney -= iNumber;
            staff.iNowBank += iNumber;
        }
    }

    /// <summary>The bank's own reaction to keys (not rebuilt).</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }
}

/// <summary>The stock list: iSelect is the highlighted row of BattleMgr.pStockList.</summary>
public partial class uStock : BaseUIAction
{
    public static uStock Instance;

    public int iSelect;

    private void OnOpenInit()
    {
        iSelect = 0;
    }

    /// <summary>Up and Down move the highlight one row, staying at the first and the last row
    /// (the list's other reactions to keys are not rebuilt).</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2)
    {
        int count = BattleMgr.Instance?.pStockList?.Length ?? 0;
        if (state == eJoyType.DpadUp && iSelect > 0) iSelect--;
        else if (state == eJoyType.DpadDown && iSelect < count - 1) iSelect++;
    }
}

/// <summary>The stock trade page for stock iSelectStock: iBuy 0 buy / 1 sell, bBuyEnable[iBuy]
/// whether that trade is allowed, a keypad (iSelectNum 0-9, 10 delete, 11 all, 12 confirm) and the
/// number of shares (iNumber, at most iMaxNumber).</summary>
public partial class uStockTrade : BaseUIAction
{
    public static uStockTrade Instance;

    public int iSelectStock;
    public int iMaxNumber;
    public bool[] bBuyEnable = new bool[] { true, true };
    public int iSelectNum;
    public bool bWaitMsg;
    public int iNumber;
    public int iBuy;

    /// <summary>UserData, when an int, is the stock index.</summary>
    private void OnOpenInit()
    {
        if (UserData is int stock) iSelectStock = stock;
        iSelectNum = 0;
        iNumber = 0;
        iBuy = 0;
        bWaitMsg = false;
    }

    /// <summary>Switches to buying (0) or selling (1).</summary>
    public void OnClickType(int userdata)
    {
        iBuy = userdata;
        iNumber = 0;
    }

    /// <summary>Moves the keypad focus to index.</summary>
    public void SetSelect(int index)
    {
        iSelectNum = index;
    }

    /// <summary>Shows the number of shares typed.</summary>
    public void SetMoney(int num)
    {
        iNumber = num;
    }

    /// <summary>Buys or sells iNumber shares (100 shares a lot is not modelled; price is per share,
    /// in hundredths) from the bank savings of the player on screen.</summary>
    public void OnClickConfirm()
    {
        if (bWaitMsg || iNumber == 0) return;
        var mgr = BattleMgr.Instance;
        var staff = mgr?.GetUIStaff();
        if (staff == null || mgr.pStockList == null || iSelectStock < 0 || iSelectStock >= mgr.pStockList.Length) return;
        if (bBuyEnable == null || iBuy >= bBuyEnable.Length || !bBuyEnable[iBuy]) return;
        if (staff.pStockNum == null || staff.pStockNum.Length <= iSelectStock)
            System.Array.Resize(ref staff.pStockNum, mgr.pStockList.Length);
        int cost = mgr.pStockList[iSelectStock].iNowPrice * iNumber / 100;
        if (iBuy == 0)
        {
            staff.iNowBank -= cost;
            staff.pStockNum[iSelectStock] += iNumber;
        }
        else if (staff.pStockNum[iSelectStock] >= iNumber)
        {
            staff.iNowBank += cost;
            staff.pStockNum[iSelectStock] -= iNumber;
        }
    }

    /// <summary>The page's own reaction to keys (not rebuilt).</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }
}

/// <summary>The wheel (lucky, month card or chest by buildtype, see eWheelType). From iShowStep 3
/// TalkText shows the result.</summary>
public partial class uWheel : BaseUIAction
{
    public static uWheel Instance;

    public int iShowStep;
    public int buildtype;
    public Transform TalkText;

    /// <summary>UserData, when an int, is the wheel type. TalkText is the child "Talk" (made when
    /// missing); the host fills its Text.</summary>
    private void OnOpenInit()
    {
        if (UserData is int type) buildtype = type;
        iShowStep = 0;
        if (TalkText == null) TalkText = AssetTransf.Find("Talk") ?? AssetTransf.Add("Talk");
        if (TalkText.GetComponent<UnityEngine.UI.Text>() == null) TalkText.gameObject.AddComponent<UnityEngine.UI.Text>();
    }

    /// <summary>The wheel has stopped: TalkText shows str (the result).</summary>
    public void SetTalk(string str)
    {
        TalkText.GetComponent<UnityEngine.UI.Text>().text = str;
        iShowStep = 3;
    }
}

/// <summary>The news box: the headline is the Text of child "New/Text".</summary>
public partial class uNews : BaseUIAction
{
    public static uNews Instance;

    /// <summary>UserData, when text, is the headline.</summary>
    private void OnOpenInit()
    {
        var t = AssetTransf.Find("New/Text") ?? AssetTransf.Add("New/Text");
        var text = t.GetComponent<UnityEngine.UI.Text>() ?? t.gameObject.AddComponent<UnityEngine.UI.Text>();
        if (UserData is string headline) text.text = headline;
    }
}

/// <summary>The month-end ranking: staff holds player indexes, richest first.</summary>
public partial class uMonthly : BaseUIAction
{
    public static uMonthly Instance;

    public int[] staff = new int[0];

    /// <summary>UserData, when an int[], is the ranking; otherwise the battle's players are ranked
    /// by cash plus savings.</summary>
    private void OnOpenInit()
    {
        if (UserData is int[] list) { staff = list; return; }
        var players = new List<int>();
        int count = BattleMgr.Instance?.pStaff?.Length ?? 0;
        for (int i = 0; i < count; i++) if (BattleMgr.Base?.GetStaffInfo(i) != null) players.Add(i);
        players.Sort((a, b) => BattleMgr.Base.GetAllMoney(b).CompareTo(BattleMgr.Base.GetAllMoney(a)));
        staff = players.ToArray();
    }
}

/// <summary>What a deity does to a player when met; money is the one-off amount (deities 2 and 4).</summary>
public struct sNpcAddEff
{
    public int money;
}

/// <summary>The deities on the board: one attaches to a player (AddNpcToStaff) and then acts (ActiveOver).</summary>
public partial class BattleNpcMgr
{
    public static BattleNpcMgr Instance;

    /// <summary>The deity at npcpos joins player staffpos.</summary>
    public void AddNpcToStaff(int npcpos, int gridpos, int staffpos, sNpcAddEff effvalue = default, int hatestaff = -1)
    {
        var staff = BattleMgr.Base?.GetStaffInfo(staffpos);
        if (staff != null) staff.iNpcPos = npcpos;
    }

    /// <summary>The deity's effect is over; true when it was applied.</summary>
    public bool ActiveOver(int npcpos, int gridpos, int staffpos, sNpcAddEff effvalue = default, int hatestaff = -1)
    {
        return true;
    }
}

/// <summary>One stock of the market: price in hundredths, change in hundredths of a percent
/// (+1000 / -1000 = the day's limit).</summary>
public class sStockInfo
{
    public string pName = "";
    public int iNowPrice;
    public int iNowAdd;
}

/// <summary>The deity standing on a board square.</summary>
public partial class BattleNpcInfo
{
    public int iNpcID;
    public int iStaffDiedPos = -1;
}

public partial class BattleMgr
{
    public int iPrice = 1;
    public sStockInfo[] pStockList = new sStockInfo[0];

    /// <summary>The junction the player stands on and the squares its directions lead to.</summary>
    public int iOrtStaff = -1;
    public int[] pOrtList = new int[0];

    /// <summary>Sets stock index (growing the list as needed).</summary>
    public void SetStock(int index, string name, int price, int add)
    {
        if (index >= pStockList.Length) System.Array.Resize(ref pStockList, index + 1);
        for (int i = 0; i < pStockList.Length; i++) if (pStockList[i] == null) pStockList[i] = new sStockInfo();
        pStockList[index].pName = name;
        pStockList[index].iNowPrice = price;
        pStockList[index].iNowAdd = add;
    }

    /// <summary>A player reaches a junction (and the game calls it again as the arrow moves): list
    /// holds the square each direction leads to; uGame.iNowSelectArrow is the highlighted one.</summary>
    public void SelectOrt(int staffpos, int[] list)
    {
        iOrtStaff = staffpos;
        pOrtList = list ?? new int[0];
    }
}

public partial class BattleBase
{
    /// <summary>For the host and tests: NPC slot npcpos of BattleMgr.pNpc is npc npcid.</summary>
    public void SetNpcInfo(int npcpos, int npcid, int diedpos = -1)
    {
        var npcs = BattleMgr.Instance.pNpc;
        if (!npcs.TryGetValue(npcpos, out var info) || info == null) npcs[npcpos] = info = new BattleNpcInfo();
        info.iNpcID = npcid;
        info.iStaffDiedPos = diedpos;
    }

    /// <summary>NPC slot npcpos of BattleMgr.pNpc, or null.</summary>
    public BattleNpcInfo GetNpcInfo(int npcpos)
    {
        var npcs = BattleMgr.Instance?.pNpc;
        return npcs != null && npcs.TryGetValue(npcpos, out var info) ? info : null;
    }

    /// <summary>Player staffpos of the battle (BattleMgr.Instance.pStaff), or null for a bad index.</summary>
    public BattleBaseInfo GetStaffInfo(int staffpos)
    {
        var staffs = BattleMgr.Instance?.pStaff;
        if (staffs == null || staffpos < 0 || staffpos >= staffs.Length) return null;
        return staffs[staffpos];
    }

    /// <summary>Indexes of the players in group; for a negative group, those not in group -group.</summary>
    public int[] GetStaffByGroup2(int group)
    {
        var list = new List<int>();
        var staffs = BattleMgr.Instance?.pStaff ?? new BattleBaseInfo[0];
        for (int i = 0; i < staffs.Length; i++)
        {
            if (staffs[i] == null) continue;
            if (group >= 0 ? staffs[i].iGroup == group : staffs[i].iGroup != -group) list.Add(i);
        }
        return list.ToArray();
    }

    /// <summary>Shares of stock stockIdx that player staff holds.</summary>
    public int GetStaffStockNum(int stockIdx, int staff)
    {
        var info = GetStaffInfo(staff);
        if (info?.pStockNum == null || stockIdx < 0 || stockIdx >= info.pStockNum.Length) return 0;
        return info.pStockNum[stockIdx];
    }

    /// <summary>Cash plus savings of player staff.</summary>
    public int GetAllMoney(int staff)
    {
        var info = GetStaffInfo(staff);
        return info == null ? 0 : info.iNowMoney + info.iNowBank;
    }
}

public partial class BattleData
{
    /// <summary>The percentage a deity's money is scaled by (skills); 100 = unchanged.</summary>
    public int iSkillHint = 100;

    public int GetSkillHint(int staffpos, int diedPos) => iSkillHint;
}

public partial class BattleBaseInfo
{
    public int iNowBank;
    public int iNpcPos = -1;
    public int iGroup;
    /// <summary>Shares held, by index of BattleMgr.pStockList.</summary>
    public int[] pStockNum = new int[0];
}

public partial class DataManager
{
    /// <summary>The table entry "Npc_GetNpcType:id" names the type (Good, Bomb, ...); none is Good.</summary>
    public BattleMgr.eNpcType Npc_GetNpcType(int id)
    {
        return System.Enum.TryParse(Lookup("Npc_GetNpcType", id), out BattleMgr.eNpcType type) ? type : BattleMgr.eNpcType.Good;
    }

    /// <summary>Money change of a deity, a number in the table entry "Npc_GetMoneyChange:id:modelType"; none is 0.</summary>
    public int Npc_GetMoneyChange(int id, int modelType) => Number(Lookup("Npc_GetMoneyChange", id, modelType));

    /// <summary>"true" in the table entry "Npc_IsAddHint:id" marks a deity whose money skills scale.</summary>
    public bool Npc_IsAddHint(int id) => Lookup("Npc_IsAddHint", id) == "true";

    public int Npc_GetHospitalDay(int id) => Number(Lookup("Npc_GetHospitalDay", id));
    public int Npc_GetPrisonDay(int id) => Number(Lookup("Npc_GetPrisonDay", id));

    public string Map_GetTipsName(int type) => Lookup("Map_GetTipsName", type);

    private static int Number(string entry) => int.TryParse(entry, out var n) ? n : 0;
}
