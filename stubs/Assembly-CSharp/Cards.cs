// Stand-in for the game's card and shop screens that the mod's card and shop files use: the card
// target screen (uCardUse) and its target list (sCardTarget), the card manager (BattleCardMgr),
// the discard screen (uCardDis), the card shop (uStore), the build menu (uBuild), the deity card
// shop (uShopNpc) and the lottery (uLotto), plus the card texts of DataManager and the few board
// members only these files read (a square's ground type, the players on a square).
// Screens' own reactions to keys are not rebuilt: the host and the tests set the fields and call
// the methods (SetSelect, OnClickBuy, ...), which do the plain version of what the game does.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>What a card is used on: the target squares, the target player, and whether it was blocked.</summary>
public class sCardTarget
{
    public int iNoEff;
    public int iTargetStaff = -1;
    public int[] pTargetGrid = new int[0];
}

/// <summary>The card manager: uses a card from a player's hand.</summary>
public partial class BattleCardMgr
{
    public static BattleCardMgr Instance = new BattleCardMgr();

    /// <summary>Event cards cannot be used; every other card can.</summary>
    public bool CanUseCard(int cardId, int order)
    {
        return !DataManager.Instance.Card_IsEvent(cardId);
    }

    /// <summary>Takes the card out of the user's hand.</summary>
    public void UseCard(int cardid, int usetype, int staff, sCardTarget info, bool checkspeech)
    {
        var staffs = BattleMgr.Instance?.pStaff;
        if (staffs != null && staff >= 0 && staff < staffs.Length)
            staffs[staff]?.pNowCardBagList?.Remove(cardid);
    }
}

public partial class uGame : BaseUIAction
{
    /// <summary>The game opens the card target screen for the hand card at index (not rebuilt).</summary>
    public void OnClickCard(int index) { }
}

/// <summary>The card target screen: a player, a god or a square. The child "Map" shows while a
/// square is chosen.</summary>
public partial class uCardUse : BaseUIAction
{
    public static uCardUse Instance;

    public int iCardID;
    public int usetype;
    public sCardTarget SelectList = new sCardTarget();
    public int iSelectGrid = -1;
    public int iPlayerSelect = -1;
    public Transform[] pPlayerUnit;
    public bool[] pPlayerShow;
    public int iGodSelect = -1;
    public int[] godList = new int[0];
    public bool[] pGodShow = new bool[0];

    /// <summary>UserData, when given, is the sCardTarget. The map shows for square cards (usetype
    /// 0, 3, 7), and the player slots show the battle's players.</summary>
    private void OnOpenInit()
    {
        if (UserData is sCardTarget target) SelectList = target;
        iSelectGrid = -1;
        var map = AssetTransf.Find("Map") ?? AssetTransf.Add("Map");
        map.gameObject.SetActive(usetype == 0 || usetype == 3 || usetype == 7);
        if (pPlayerUnit == null)
        {
            var staffs = BattleMgr.Instance?.pStaff ?? new BattleBaseInfo[0];
            pPlayerUnit = new Transform[staffs.Length];
            pPlayerShow = new bool[staffs.Length];
            for (int i = 0; i < staffs.Length; i++)
            {
                pPlayerUnit[i] = AssetTransf.Add("Player" + i);
                var text = pPlayerUnit[i].Add("Name/Name").gameObject.AddComponent<Text>();
                text.text = staffs[i]?.GetName() ?? "";
                pPlayerShow[i] = staffs[i] != null;
            }
        }
    }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }

    public void SetPlayerSelect(int index) { iPlayerSelect = index; }

    public void SetGodSelect(int index) { iGodSelect = index; }

    public void GridMove(int pos) { iSelectGrid = pos; }

    /// <summary>For the host and tests: adds a target square.</summary>
    public void AddTargetGrid(int pos)
    {
        var list = new List<int>(SelectList.pTargetGrid ?? new int[0]) { pos };
        SelectList.pTargetGrid = list.ToArray();
    }

    /// <summary>For the host and tests: adds a god to choose.</summary>
    public void AddGod(int npcId)
    {
        var ids = new List<int>(godList ?? new int[0]) { npcId };
        var shows = new List<bool>(pGodShow ?? new bool[0]) { true };
        godList = ids.ToArray();
        pGodShow = shows.ToArray();
    }
}

/// <summary>The discard screen: the player holds more cards than iMaxCard and drops some.
/// pSelectList holds the hand's card ids; a dropped card's id is made negative.</summary>
public partial class uCardDis : BaseUIAction
{
    public static uCardDis Instance;

    public int iNowCount;
    public int iDropCount;
    public BattleBaseInfo staffinfo;
    public int iSelect;
    public List<int> pSelectList = new List<int>();

    /// <summary>Reads the player (UserData, else the one the screen shows); the first card is selected.</summary>
    private void OnOpenInit()
    {
        staffinfo = UserData as BattleBaseInfo ?? staffinfo ?? BattleMgr.Instance?.GetUIStaff();
        if (staffinfo?.pNowCardBagList != null)
        {
            pSelectList = new List<int>(staffinfo.pNowCardBagList);
            iNowCount = pSelectList.Count;
            iDropCount = 0;
        }
        iSelect = 0;
    }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }

    public void SetSelect(int index) { iSelect = index; }

    /// <summary>Drops the card at index.</summary>
    public void OnClickCard(int index)
    {
        if (index < 0 || index >= pSelectList.Count || pSelectList[index] < 0) return;
        staffinfo?.pNowCardBagList?.Remove(pSelectList[index]);
        pSelectList[index] = -pSelectList[index];
        iDropCount++;
    }
}

/// <summary>The card shop. cardlist holds one row per card: [0] card id, [1] price. pSelectCard
/// holds the indexes bought this visit; a bought card's button is no longer interactable.</summary>
public partial class uStore : BaseUIAction
{
    /// <summary>The game keeps its shop screen from the start (debug keys open it without showing it first).</summary>
    public static uStore Instance = new uStore();

    public int[][] cardlist = new int[0][];
    public List<int> pSelectCard = new List<int>();
    public int iMaxCard;
    public int iSelect;
    public Button[] pCardBtn = new Button[0];

    /// <summary>The game's call: opens the shop on layer with these cards.</summary>
    public void Open(int layer, int[][] list)
    {
        m_layerID = layer;
        base.Open(list);
    }

    /// <summary>Takes the cards from UserData, makes one button per card, sets how many the
    /// player may buy (free hand slots) and selects the first card.</summary>
    private void OnOpenInit()
    {
        if (UserData is int[][] list) cardlist = list;
        pSelectCard = new List<int>();
        pCardBtn = new Button[cardlist.Length];
        for (int i = 0; i < cardlist.Length; i++) pCardBtn[i] = new Button();
        var staff = BattleMgr.Instance?.GetNowStaff();
        if (staff != null) iMaxCard = staff.iMaxCard - (staff.pNowCardBagList?.Count ?? 0);
        SetSelect(0);
    }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }

    public void SetSelect(int index) { iSelect = index; }

    /// <summary>Buys the card at userdata when it is not bought yet, the player has room and the
    /// cash; the shop closes once the player can buy no more.</summary>
    public void OnClickBuy(int userdata)
    {
        if (userdata < 0 || userdata >= cardlist.Length || pSelectCard.Contains(userdata)) return;
        var staff = BattleMgr.Instance?.GetNowStaff();
        if (staff == null || pSelectCard.Count >= iMaxCard || staff.iNowMoney < cardlist[userdata][1]) return;
        staff.iNowMoney -= cardlist[userdata][1];
        staff.pNowCardBagList?.Add(cardlist[userdata][0]);
        pSelectCard.Add(userdata);
        if (userdata < pCardBtn.Length) pCardBtn[userdata].interactable = false;
        if (pSelectCard.Count >= iMaxCard) Close();
    }
}

/// <summary>The build menu: one button per building, pShow tells which are offered.</summary>
public partial class uBuild : BaseUIAction
{
    public static uBuild Instance;

    public int iSelect;
    public bool[] pShow = new bool[0];
    public Button[] pUnitBtn = new Button[0];

    /// <summary>Selects the first offered building.</summary>
    private void OnOpenInit()
    {
        int first = 0;
        while (first < pShow.Length && !pShow[first]) first++;
        SetSelect(first < pShow.Length ? first : 0);
    }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }

    public void SetSelect(int index) { iSelect = index; }

    /// <summary>For the host and tests: adds a button with this label.</summary>
    public void AddUnit(string label, bool show = true)
    {
        var btn = new Button();
        btn.transform.Add("Text").gameObject.AddComponent<Text>().text = label;
        btn.gameObject.SetActive(show);
        var btns = new List<Button>(pUnitBtn) { btn };
        var shows = new List<bool>(pShow) { show };
        pUnitBtn = btns.ToArray();
        pShow = shows.ToArray();
    }
}

/// <summary>The deity's card shop: cardlist holds card ids at one price (iPrice); the player buys
/// at most two. pSelectCard holds the cardlist indexes bought; pShow[i] is false once bought.</summary>
public partial class uShopNpc : BaseUIAction
{
    public static uShopNpc Instance;

    public int[] cardlist = new int[0];
    public List<int> pSelectCard = new List<int>();
    public int iShowStep;
    public int iPrice;
    public BattleBaseInfo staffinfo;
    public int iSelect;
    public bool[] pShow = new bool[0];

    /// <summary>Reads the player (UserData, else the current one), shows every card and selects the first.</summary>
    private void OnOpenInit()
    {
        staffinfo = UserData as BattleBaseInfo ?? staffinfo ?? BattleMgr.Instance?.GetNowStaff();
        pSelectCard = new List<int>();
        iShowStep = 0;
        pShow = new bool[cardlist.Length];
        for (int i = 0; i < pShow.Length; i++) pShow[i] = true;
        SetSelect(0);
    }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }

    public void SetSelect(int index) { iSelect = index; }

    /// <summary>Buys the card at index if still offered and affordable; two bought is step 4.</summary>
    public void OnClickBuy(int index)
    {
        if (iShowStep == 4 || index < 0 || index >= cardlist.Length || !pShow[index]) return;
        if (staffinfo == null || staffinfo.iNowMoney < iPrice) return;
        staffinfo.iNowMoney -= iPrice;
        staffinfo.pNowCardBagList?.Add(cardlist[index]);
        pSelectCard.Add(index);
        pShow[index] = false;
        if (pSelectCard.Count >= 2) iShowStep = 4;
    }
}

/// <summary>The lottery. iType 1 is the vote on a number (1-based, data maps a taken number to
/// its player's order); otherwise it shows the draw: number iNum, prize iMoney, winner WinStaff.
/// A vote costs iPrice: step 4 is a vote refused for cash, step 5 a vote taken.</summary>
public partial class uLotto : BaseUIAction
{
    public static uLotto Instance;

    public int WinStaff = -1;
    public Dictionary<int, int> data = new Dictionary<int, int>();
    public int iType;
    public int iMoney;
    public int iNum;
    public int iPrice;
    public int iShowStep;
    public int iSelectNum = -1;
    public int iSelect;

    private void OnOpenInit()
    {
        iShowStep = 0;
        SetSelect(0);
    }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2) { }

    public void SetSelect(int index) { iSelect = index; }

    /// <summary>Votes for the number at index (number index+1) for the current player.</summary>
    public void OnClickNum(int index)
    {
        if (iType != 1 || index < 0 || (data != null && data.ContainsKey(index + 1))) return;
        var staff = BattleMgr.Instance?.GetNowStaff();
        if (staff == null) return;
        if (staff.iNowMoney < iPrice) { iShowStep = 4; return; }
        staff.iNowMoney -= iPrice;
        if (data == null) data = new Dictionary<int, int>();
        data[index + 1] = staff.iOrder;
        iSelectNum = index;
        iShowStep = 5;
    }
}

public partial class DataManager
{
    /// <summary>"true" in the table entry "Card_IsEvent:id" marks an event card.</summary>
    public bool Card_IsEvent(int id) => Lookup("Card_IsEvent", id) == "true";
    public string Card_GetName(int id) => Lookup("Card_GetName", id);
}

// Members of the shared battle classes that only the card and shop files read (the others they
// read are in Battle.cs and Room.cs).
public partial class BattleBaseInfo
{
    /// <summary>How many cards the player may hold.</summary>
    public int iMaxCard;
}

public partial class BattleGridInfo
{
    /// <summary>What stands on a land square (None for nothing special).</summary>
    public BattleMgr.eGroundType eGround;

    public BattleMgr.eGroundType GetGroundType() => eGround;
}

public partial class BattleBase
{
    /// <summary>The indexes of the players standing on square pos.</summary>
    public int[] GridHaveStaffList(int pos)
    {
        var list = new List<int>();
        var staffs = BattleMgr.Instance?.pStaff ?? new BattleBaseInfo[0];
        for (int i = 0; i < staffs.Length; i++)
            if (staffs[i] != null && staffs[i].iPos == pos) list.Add(i);
        return list.ToArray();
    }
}
