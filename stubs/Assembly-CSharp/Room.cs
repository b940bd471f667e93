// Stand-in for the game's room lobby (uRoomEdit), help screen (uHelp), popups (uPopup, uPopupGame),
// save/load screens (uLoad, uSave, LoadSaveComponent and its save data), and the members of the
// shared game classes the room, popup and message files read (room seats, text tables, money and
// map names). The room holds its four seat rows of option toggles and the help screen its six tab
// toggles, as the game lays them out; uRoomEdit.AddSetting adds a setting row. State is plain public
// fields the host and tests set; the screens' own reactions to keys are not rebuilt (the room's
// Space and Escape only enter and leave character selection): the host and the tests call those methods.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The game's callback type for popup buttons.</summary>
public delegate void GameVoidDelegate();

// ─── Room lobby ────────────────────────────────────────────────────────────────

/// <summary>The room lobby: four seats, their characters and the team settings.</summary>
public partial class uRoomEdit : BaseUIAction
{
    public static uRoomEdit Instance;

    public bool IsOwner = true;
    /// <summary>True while characters are chosen, false while seats/settings are chosen.</summary>
    public bool bSelectStaff;
    public bool bSettingFold = true;
    public int iPlayerSelect;
    public int iPlayerSelf;
    /// <summary>Per seat: the index into pStaffList of its character, -1 = none.</summary>
    public int[] pStaffSelect = { -1, -1, -1, -1 };
    /// <summary>Staff ids of the characters on offer.</summary>
    public int[] pStaffList = new int[0];
    /// <summary>Per seat: the hovered character slot, -1 = none.</summary>
    public int[] pStaffMouseIn = { -1, -1, -1, -1 };
    public int iSettingSelect;
    public int iTeamOptSelect;
    public int iSelectSet;
    public Button[] pSettingUnit = new Button[0];
    /// <summary>Per seat row: team colour toggles named "lan", "red", "yellow", "green".</summary>
    public Toggle[][] pTeam = new Toggle[4][];
    /// <summary>Per seat row: control type toggles named "player", "computer", "close".</summary>
    public Toggle[][] pSetting = new Toggle[4][];

    /// <summary>The four seat rows Seat1..Seat4, each with its colour and control type toggles (all off).</summary>
    public uRoomEdit()
    {
        for (int n = 0; n < 4; n++)
        {
            var seat = AssetTransf.Add("Seat" + (n + 1));
            Toggle[] Toggles(params string[] names) => names.Select(c => seat.Add(c).gameObject.AddComponent<Toggle>()).ToArray();
            pTeam[n] = Toggles("lan", "red", "yellow", "green");
            pSetting[n] = Toggles("player", "computer", "close");
        }
    }

    public void OnOpenInit() { }

    /// <summary>The close button: closes the screen.</summary>
    public void OnClose() => Close();

    /// <summary>Space on a seat enters character selection, Escape leaves it; other keys are the game's own.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f)
    {
        if (state == eJoyType.Space && !bSelectStaff) bSelectStaff = true;
        else if (state == eJoyType.Escape && bSelectStaff) bSelectStaff = false;
    }

    /// <summary>The pointer over a character: the screen redraws the character choice.</summary>
    public void OnStaffMouseIn() => SetSelectCharacter();

    public void SetPlayerData() { }
    public void SetSelectCharacter() { }
    public void SetSelectSetting() { }
    public void SetSelectTeamOpt() { }

    /// <summary>A seat row clicked: it becomes the selected seat (-1, the wallpaper: none).</summary>
    public void OnPlayerClick(int i) => iPlayerSelect = i;

    /// <summary>Character i picked for seat pos.</summary>
    public void OnStaffClickPos(int i, int pos)
    {
        if (pos >= 0 && pos < pStaffSelect.Length) pStaffSelect[pos] = i;
    }

    /// <summary>The settings fold button.</summary>
    public void OnClickSettingFold() => bSettingFold = !bSettingFold;

    /// <summary>A seat's control type toggle changed (the game calls this for each toggle whose isOn
    /// changes); i is seat*10 + option.</summary>
    public void OnChangeOpt(Toggle toggle, int i) { }

    /// <summary>For the host and tests: adds a setting row, a button showing label in its child Text.</summary>
    public void AddSetting(string label)
    {
        var row = AssetTransf.Add("Setting" + pSettingUnit.Length);
        AddText(row, "Text").text = label;
        pSettingUnit = pSettingUnit.Append(row.gameObject.AddComponent<Button>()).ToArray();
    }

    /// <summary>Removes the online player at seat pos: the seat becomes open.</summary>
    public void KickPlayer(int pos)
    {
        var room = PlayerManager.Instance.RoomInfo;
        if (room.player != null && pos >= 0 && pos < room.player.Length)
            room.player[pos] = new sNetStaffInfo { uid = PlayerManager.RoomOpen_UID, name = "" };
    }
}

/// <summary>One seat of an online room.</summary>
public struct sNetStaffInfo
{
    public int uid;
    public string name;
}

public partial class cRoomInfo
{
    public sNetStaffInfo[] player = new sNetStaffInfo[4];
}

public partial class PlayerManager
{
    public static int RoomClose_UID = -1;
    public static int RoomOpen_UID = 0;
    public static int RoomSelf_UID = -3;
}

// ─── Help screen ───────────────────────────────────────────────────────────────

/// <summary>The help screen. Tabs (iNowToggle): 0 events, 1 staff, 2 boss, 3 cards, 4 buildings, 5 gods.</summary>
public partial class uHelp : BaseUIAction
{
    public static uHelp Instance;

    public int iNowToggle;
    /// <summary>The six tab toggles Toggle0..Toggle5 (all off); the game calls OnClickTab for each one that changes.</summary>
    public Toggle[] pToggle;
    public int iStaffPage;
    public int iMaxStaffShowNum = 8;
    public int iSelectStaff;
    public int[] staffList = new int[0];
    public int iSelectBoss;
    public int iSelectBossLevel;
    public int[] bossList = new int[0];
    public int[] pCardIDList = new int[0];

    public uHelp()
    {
        pToggle = Enumerable.Range(0, 6).Select(i => AssetTransf.Add("Toggle" + i).gameObject.AddComponent<Toggle>()).ToArray();
    }

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    /// <summary>A tab toggle changed: the tab that turns on is shown.</summary>
    public void OnClickTab(Toggle toggle, int i)
    {
        if (toggle != null && toggle.isOn) iNowToggle = i;
    }

    public void SetStaffInfoData() { }
    public void SetBossInfoData() { }
    public void OnClickCard(int data) { }
    public void SetScrollShow(float add) { }
}

// ─── Popups ────────────────────────────────────────────────────────────────────

/// <summary>What a popup shows. btnflag: 0 no buttons, 1 confirm only, 2 confirm and cancel.</summary>
public class sPopupInfo
{
    public int btnflag;
    public string btnstrok = "";
    public string btnstrcancel = "";
    public string title = "";
    public string str = "";
    public GameVoidDelegate onSure;
}

/// <summary>The menu popup. Open(layer, info) shows info; the confirm button runs its callback.</summary>
public partial class uPopup : BaseUIAction
{
    /// <summary>The game keeps its popup from the start (the room opens it through Instance).</summary>
    public static uPopup Instance = new uPopup();

    public sPopupInfo pPopupInfo = new sPopupInfo();

    public sPopupInfo SetPopupInfo(int btnflag, string str, string title, GameVoidDelegate onSure)
    {
        return new sPopupInfo { btnflag = btnflag, str = str, title = title, onSure = onSure };
    }

    public void Open(int layerID, sPopupInfo info)
    {
        m_layerID = layerID;
        pPopupInfo = info;
        Open((object)info);
    }

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    public void OnClose() => Close();

    public void OnSureClick()
    {
        var onSure = pPopupInfo?.onSure;
        OnClose();
        onSure?.Invoke();
    }

    public void OnCancelClick() => OnClose();
}

/// <summary>The in-battle popup; the game fills pPopupInfo before opening it.</summary>
public partial class uPopupGame : BaseUIAction
{
    public static uPopupGame Instance;

    public sPopupInfo pPopupInfo = new sPopupInfo();

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    public void OnClose() => Close();

    public void OnSureClick()
    {
        var onSure = pPopupInfo?.onSure;
        OnClose();
        onSure?.Invoke();
    }

    public void OnCancelClick() => OnClose();
}

// ─── Save and load ─────────────────────────────────────────────────────────────

/// <summary>The load screen. iSelect: 0 is the auto slot, then the manual slots.</summary>
public partial class uLoad : BaseUIAction
{
    public static uLoad Instance;

    public int iSelect;

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    public void SetSelect() { }
}

/// <summary>The save screen.</summary>
public partial class uSave : BaseUIAction
{
    public static uSave Instance;

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    /// <summary>The save button: the game saves, then the screen closes.</summary>
    public void OnClickSave() => Close();

    /// <summary>The back button: closes the screen.</summary>
    public void OnCloseUIClickBack() => Close();
}

/// <summary>The saved games: one auto slot and the manual slots, null when empty.</summary>
public class LoadSaveComponent
{
    public enum eSaveType { Auto, Manual }

    public sSaveData AutoSave;
    public sSaveData[] ManualSaves = new sSaveData[10];

    public object Load(eSaveType type, int index, bool bShow)
    {
        if (type == eSaveType.Auto) return AutoSave;
        if (index < 0 || index >= ManualSaves.Length) return null;
        return ManualSaves[index];
    }
}

/// <summary>One saved game; date is milliseconds since the Unix epoch.</summary>
public class sSaveData
{
    public sSaveInfo info = new sSaveInfo();
    public long date;
}

/// <summary>The battle state in a save.</summary>
public class sSaveInfo
{
    public cRoomInfo roomInfo = new cRoomInfo();
    public int iNowDay;
}

public static partial class GameEntry
{
    public static LoadSaveComponent LoadSave = new LoadSaveComponent();
}

// ─── Shared game classes ───────────────────────────────────────────────────────

public partial class DataManager
{
    public string Staff_GetDesc(int id) => Lookup("Staff_GetDesc", id);
    public int[] Skill_GetSkillList(int id, int level) => LookupIds("Skill_GetSkillList", id, level);
    public string Skill_GetSkillName(int id) => Lookup("Skill_GetSkillName", id);
    public string Skill_GetSkillDesc(int id) => Lookup("Skill_GetSkillDesc", id);
    public int[] Help_GetList() => LookupIds("Help_GetList");
    public string Help_GetName(int id) => Lookup("Help_GetName", id);
    public string Help_GetNote(int id) => Lookup("Help_GetNote", id);
    public int[] Rule_GetShowHelpBuildB() => LookupIds("Rule_GetShowHelpBuildB");
    public string Rule_GetBuildBName(int id) => Lookup("Rule_GetBuildBName", id);
    public string Rule_GetBuildBNote(int id) => Lookup("Rule_GetBuildBNote", id);
    public int[] Npc_GetShowHelpGod() => LookupIds("Npc_GetShowHelpGod");
    public int Npc_GetNpcMode(int id) => int.TryParse(Lookup("Npc_GetNpcMode", id), out var mode) ? mode : 0;
    public string Npc_GetNote(int id, int index) => Lookup("Npc_GetNote", id, index);

    /// <summary>The number with sep between groups of three digits, e.g. 1,234,567.</summary>
    public string GetNumberStr(long value, char sep) => value.ToString("N0", System.Globalization.CultureInfo.InvariantCulture).Replace(',', sep);

    /// <summary>An id list from Table, written as "1,2,3" (e.g. key "Help_GetList"); empty if not filled.</summary>
    internal static int[] LookupIds(string method, params object[] args)
    {
        var key = method + string.Concat(args.Select(a => ":" + a));
        if (!Table.TryGetValue(key, out var value) || string.IsNullOrEmpty(value)) return new int[0];
        return value.Split(',').Select(s => int.Parse(s.Trim())).ToArray();
    }
}

public partial class BattleData
{
    public string sMapName = "";

    public string GetMapName() => sMapName;
}
