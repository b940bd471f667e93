// Stand-in for the game's battle: the battle screen uGame (button bar, dice, menu panels, help
// panel), the battle manager's players and turn (BattleMgr), the board (BattleBase with its squares
// BattleGridInfo, streets BaseMapStreet and NPCs BattleNpcInfo), the player (BattleBaseInfo), the
// banner uWave, and the map, card and NPC texts of DataManager.
// Screens' own reactions to keys are not rebuilt (but for the auto button, which the mod reads back
// in the same call): the host and the tests set the fields and call the methods (SetSelectMenu,
// DiceOver, CheckEndPos, ...), which do the plain version of what the game does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The battle screen. pSetPlane[0] is the info menu panel, [1] the system menu panel;
/// HelpPanel (AssetTransf/Help) holds the help pages Txt1..Txt19.</summary>
public partial class uGame : BaseUIAction
{
    public static uGame Instance;

    /// <summary>The junction arrow being chosen; below -1 when no arrow is shown.</summary>
    public int iNowSelectArrow = -2;
    public int iSelectCard = -1;
    public bool bSelectCard;
    public Transform[] pSetPlane;
    public Transform HelpPanel;
    public int iSelectSet1 = -1;
    public int iSelectSet2 = -1;
    public Button[] pSetBtn1 = new Button[0];
    public Button[] pSetBtn2 = new Button[0];
    public Toggle tog_Auto;

    public uGame()
    {
        pSetPlane = new[] { AssetTransf.Add("SetPlane0"), AssetTransf.Add("SetPlane1") };
        pSetPlane[0].gameObject.SetActive(false);
        pSetPlane[1].gameObject.SetActive(false);
        HelpPanel = AssetTransf.Add("Help");
        for (int i = 1; i <= 19; i++) HelpPanel.Add("Txt" + i).gameObject.AddComponent<Text>();
        HelpPanel.gameObject.SetActive(false);
        tog_Auto = AssetTransf.Add("tog_Auto").gameObject.AddComponent<Toggle>();
    }

    /// <summary>The screen's key and touch input. Of its reactions only the auto button is rebuilt:
    /// Joy_Auto switches tog_Auto, which the mod reads back after the call.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f)
    {
        if (state == eJoyType.Joy_Auto) tog_Auto.isOn = !tog_Auto.isOn;
    }

    /// <summary>Highlights junction arrow value (-1: none chosen yet, -2: the arrows close).</summary>
    public void SetSelectArrow(int value)
    {
        iNowSelectArrow = value;
    }

    /// <summary>Shows the dice panel.</summary>
    public void OpenDice() { }

    /// <summary>Shows the dice count of the player the screen shows.</summary>
    public void SetDiceData() { }

    /// <summary>Shows or hides the tip in the middle of the screen.</summary>
    public void SetMidPanel(bool show, string str) { }

    /// <summary>Shows the day and the land price.</summary>
    public void SetBaseData() { }

    /// <summary>Shows the hand card at iSelectCard as chosen.</summary>
    public void SetSelectCard() { }

    /// <summary>Shows or hides menu panel i (0 info, 1 system).</summary>
    public void SetPanelShow(int i, bool show)
    {
        if (pSetPlane != null && i >= 0 && i < pSetPlane.Length) pSetPlane[i].gameObject.SetActive(show);
    }

    /// <summary>Opens the help panel.</summary>
    public void OnClickHelpShow()
    {
        HelpPanel.gameObject.SetActive(true);
    }

    /// <summary>Shows the menu button at iSelectSet1 / iSelectSet2 as highlighted.</summary>
    public void SetSelectMenu() { }

    /// <summary>For the host and tests: adds a button labelled label (in tHighlighted/Hint/hint/Text)
    /// to menu panel 0 or 1.</summary>
    public void AddMenuButton(int panel, string label)
    {
        var list = new List<Button>(panel == 0 ? pSetBtn1 : pSetBtn2);
        var t = pSetPlane[panel].Add("Btn" + list.Count);
        t.Add("tHighlighted/Hint/hint/Text").gameObject.AddComponent<Text>().text = label;
        list.Add(t.gameObject.AddComponent<Button>());
        if (panel == 0) pSetBtn1 = list.ToArray(); else pSetBtn2 = list.ToArray();
    }

    /// <summary>For the host and tests: sets the text of help page Txt{page} (1..19).</summary>
    public void SetHelpText(int page, string text)
    {
        HelpPanel.Find("Txt" + page).GetComponent<Text>().text = text;
    }
}

/// <summary>The battle: its players, whose turn it is, and the trap in progress.</summary>
public partial class BattleMgr
{
    public int iNowStaff;
    /// <summary>-2 while a trap runs, 0 when it has finished.</summary>
    public float iTrapTime;
    public Dictionary<int, BattleNpcInfo> pNpc = new Dictionary<int, BattleNpcInfo>();
    public bool bNet;
    public bool bStockOpen;
    public int iMapID;
    public int iNowDay = 1;
    public int iBattleModelType;
    /// <summary>A boss battle: the boss is pStaff[0], the players follow it.</summary>
    public bool bBoss;

    public BattleMgr()
    {
        Instance = this;
        if (Base == null) Base = new BattleBase();
    }

    /// <summary>For the host and tests: starts a battle of count players (groups 1..count) with an
    /// empty board, its rule data, its deity manager and the battle scene.</summary>
    public static BattleMgr StartBattle(int count)
    {
        Base = new BattleBase();
        Data = new BattleData();
        BattleNpcMgr.Instance = new BattleNpcMgr();
        var mgr = new BattleMgr();
        mgr.pStaff = new BattleBaseInfo[count];
        for (int i = 0; i < count; i++)
            mgr.pStaff[i] = new BattleBaseInfo { iOrder = i, iGroup = i + 1 };
        new BattleScene();
        return mgr;
    }

    /// <summary>The player whose turn it is, or null.</summary>
    public BattleBaseInfo GetNowStaff()
    {
        if (pStaff == null || iNowStaff < 0 || iNowStaff >= pStaff.Length) return null;
        return pStaff[iNowStaff];
    }

    public bool IsNet() => bNet;
    public bool StockOpen() => bStockOpen;
    public int GetMapID() => iMapID;
    public int GetNowDay() => iNowDay;
    public int GetBattleModelType() => iBattleModelType;
    public bool IsBoss() => bBoss;
    public BattleBaseInfo GetBossStaff() => bBoss && pStaff != null && pStaff.Length > 0 ? pStaff[0] : null;

    /// <summary>The dice of player staffpos (-1: the current one) have stopped; the host has set
    /// its iDiceNumList.</summary>
    public void DiceOver(int staffpos) { }

    /// <summary>The trap at square pos starts.</summary>
    public void ChangeTrap(int pos)
    {
        iTrapTime = -2f;
    }

    /// <summary>Called each frame: a running trap (-2) finishes (0); the host has moved the player
    /// and changed the money before.</summary>
    public void UpdateTrap()
    {
        if (iTrapTime == -2f) iTrapTime = 0f;
    }
}

/// <summary>The board. Row pos of the grid list is square pos (row 0 is no square): entries 1..4
/// are its neighbours, a non-zero entry 12 marks the start.</summary>
public partial class BattleBase
{
    /// <summary>The board of the battle, for the host's calls.</summary>
    public static BattleBase Instance => BattleMgr.Base;

    public int[][] pGridList = { new int[13] };
    public BattleGridInfo[] pGridInfo = { new BattleGridInfo() };
    public BaseMapStreet[] pStreetList = new BaseMapStreet[0];

    /// <summary>For the host and tests: makes square pos of type type (value: the street index or the
    /// cash amount) with neighbours exit1..exit4.</summary>
    public void SetGrid(int pos, BattleMgr.eGridType type, int value = 0, int exit1 = 0, int exit2 = 0, int exit3 = 0, int exit4 = 0, bool start = false)
    {
        if (pos >= pGridList.Length)
        {
            var rows = new List<int[]>(pGridList);
            var infos = new List<BattleGridInfo>(pGridInfo);
            while (rows.Count <= pos) { rows.Add(new int[13]); infos.Add(new BattleGridInfo()); }
            pGridList = rows.ToArray();
            pGridInfo = infos.ToArray();
        }
        pGridList[pos] = new[] { 0, exit1, exit2, exit3, exit4, 0, 0, 0, 0, 0, 0, 0, start ? 1 : 0 };
        pGridInfo[pos].eType = type;
        pGridInfo[pos].iValue = value;
    }

    /// <summary>For the host and tests: player staffpos owns square pos at level level.</summary>
    public void SetOwner(int pos, int staffpos, int level = 1)
    {
        var info = pGridInfo[pos];
        info.iStaffPos = staffpos;
        info.iGroup = GetStaffInfo(staffpos)?.iGroup ?? 0;
        info.iLevel = level;
    }

    /// <summary>For the host and tests: street index is named name.</summary>
    public void SetStreet(int index, string name)
    {
        if (index >= pStreetList.Length)
        {
            var list = new List<BaseMapStreet>(pStreetList);
            while (list.Count <= index) list.Add(new BaseMapStreet());
            pStreetList = list.ToArray();
        }
        pStreetList[index].sName = name;
    }

    public int[][] GetGridList() => pGridList;

    public BattleGridInfo GetGridInfo(int pos) => pos >= 0 && pos < pGridInfo.Length ? pGridInfo[pos] : null;

    public BattleMgr.eGridType GetGridType(int pos, bool bReal = false) => GetGridInfo(pos)?.eType ?? default;

    public int GetGridTypeValue(int pos, bool bReal = false) => GetGridInfo(pos)?.iValue ?? 0;

    public BaseMapStreet[] GetStreetList() => pStreetList;

    /// <summary>The indexes of the players of group.</summary>
    public int[] GetStaffByGroup(int group)
    {
        var list = new List<int>();
        var staffs = BattleMgr.Instance?.pStaff ?? new BattleBaseInfo[0];
        for (int i = 0; i < staffs.Length; i++)
            if (staffs[i] != null && staffs[i].iGroup == group) list.Add(i);
        return list.ToArray();
    }

    /// <summary>The squares onward from curPos, without going back to prevPos (0: way back unknown).</summary>
    public int[] GetTurnOrt(int prevPos, int curPos)
    {
        var list = new List<int>();
        if (curPos <= 0 || curPos >= pGridList.Length) return list.ToArray();
        for (int dir = 1; dir <= 4; dir++)
        {
            int next = pGridList[curPos][dir];
            if (next > 0 && next != prevPos && !list.Contains(next)) list.Add(next);
        }
        return list.ToArray();
    }
}

/// <summary>One square of the board: its type, value (street index or cash), owner and level.</summary>
public partial class BattleGridInfo
{
    public BattleMgr.eGridType eType;
    public int iValue;
    public int iGroup;
    public int iStaffPos = -1;
    public int iLevel;

    public int GetGroup() => iGroup;
    public int GetStaffPos() => iStaffPos;
    public int GetLevel() => iLevel;
}

/// <summary>A street of the map.</summary>
public partial class BaseMapStreet
{
    public string sName = "";

    public string GetName() => sName;
}

/// <summary>An NPC (bomb, mine, ...): the square it stands on (its id and the rest are in Money.cs).</summary>
public partial class BattleNpcInfo
{
    public int iGridPos;
}

/// <summary>One player in a battle: position, money, dice and hand.</summary>
public partial class BattleBaseInfo
{
    public bool bSelf;
    public List<int> pNowCardBagList = new List<int>();
    public int iDiceNum = 1;
    public int iNowDiceNum = 1;
    public int[] iDiceNumList = new int[0];
    public int iPos;
    public int iNowMoney;
    /// <summary>Direction of travel; a negative value is minus the previous square.</summary>
    public int iOrt;

    /// <summary>The player's turn moves on to step.</summary>
    public void ChangeStep(eStepType step, float fTime)
    {
        iStep = step;
    }

    /// <summary>The player has stopped on square iPos.</summary>
    public void CheckEndPos() { }

    /// <summary>The player is moved to square pos.</summary>
    public void Transform(bool bShow, int pos, int ort, bool bCheck, bool bSound)
    {
        iPos = pos;
        iOrt = ort;
    }
}

public partial class PlayerManager
{
    /// <summary>A human player's uid (not the room AI's).</summary>
    public bool IsPlayer(int uid) => uid != RoomAI_UID;
}

/// <summary>The banner of news and minigame events.</summary>
public partial class uWave : BaseUIAction
{
    public static uWave Instance;

    public void AddWave(string str, int[] card) { }
}

/// <summary>A trap of the map.</summary>
public class MapTrapInfo
{
    public int type;
}

public partial class DataManager
{
    /// <summary>Traps keyed "mapId:pos", which the host and tests fill through SetTrap.</summary>
    public Dictionary<string, MapTrapInfo> pTrapByGrid = new Dictionary<string, MapTrapInfo>();

    public void SetTrap(int mapId, int pos, BattleMgr.eTrapType type) => pTrapByGrid[mapId + ":" + pos] = new MapTrapInfo { type = (int)type };

    public MapTrapInfo Map_GetTrapByGrid(int mapId, int pos) => pTrapByGrid.TryGetValue(mapId + ":" + pos, out var t) ? t : null;
    public string Map_GetStreetName(int mapId, int pos) => Lookup("Map_GetStreetName", mapId, pos);
    public string Card_GetCardDesc(int cardId, int modelType) => Lookup("Card_GetCardDesc", cardId, modelType);
    public string Npc_GetName(int id) => Lookup("Npc_GetName", id);
}
