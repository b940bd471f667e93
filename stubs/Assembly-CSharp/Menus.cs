// Stand-in for the game's menu-side screens (main menu, guide-mode popup, single mode, boss select,
// map select, game settings, online mode, local/online chooser, role select, room lobby, room-code
// entry, settings) and the room, text and player members they read. State is plain public fields the
// host and tests set; the game calls the methods (SetSelect, SetInfoData, ...) after changing it.
// Screens hold the children the mod reads: uConfig builds its nine units, and uNormalCreate.AddRow and
// uRole.AddUnit add a row. The screens' own reactions to keys (moving a cursor) are not rebuilt, but
// for what the mod reads back from a key: Left/Right change uNormalCreate's selected value and move
// the uRole highlight of the player the input is for.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public partial class DataManager
{
    public string Boss_GetMapName(int id) => Lookup("Boss_GetMapName", id);
    public string Online_GetMapName(int id) => Lookup("Online_GetMapName", id);
}

/// <summary>The room being set up or listed in the lobby.</summary>
public partial class cRoomInfo
{
    public int iBossID;
    public int iBattleType;
    public int iOnlineID;
    public int nowNum;
    public int maxNum;
    public bool bPassword;

    public int GetBossID() => iBossID;
    public int GetBattleType() => iBattleType;
    public int GetOnlineID() => iOnlineID;
    public bool UsePassword() => bPassword;
}

/// <summary>The main menu: a list of buttons and a settings strip.</summary>
public partial class uMain : BaseUIAction
{
    public static uMain instance;

    public Button[] pMenuList;
    public Button[] pSettingUnit;
    public int iSelect;
    public int iSelectSet;

    public void OnOpenInit() { }
    public void SetSelect() { }
    public void SetSelectSetting() { }

    /// <summary>A menu entry is clicked (9 is the settings panel). What it opens is not rebuilt.</summary>
    public void OnMenuClick(int type) { }
}

/// <summary>The guide-mode popup with two options.</summary>
public partial class uGuideModel : BaseUIAction
{
    public static uGuideModel Instance;

    public int iSelect;

    public void OnOpenInit() { }
    public void SetSelect() { }
}

/// <summary>The single-mode page; iState is the layer showing.</summary>
public partial class uSingle : BaseUIAction
{
    public static uSingle Instance;

    public int iSelect;
    public int iState;
    public Button[] pMenuList;

    public void OnOpenInit() { }

    /// <summary>Enter hands on to OnClickMenu with the selected entry.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f)
    {
        if (state == eJoyType.Enter) OnClickMenu(iSelect);
    }

    public void OnClickMenu(int type) { }
    public void SetSelect() { }
    public void SetTextInfo() { }
}

/// <summary>The boss-select page.</summary>
public partial class uBossCreateRole : BaseUIAction
{
    public static uBossCreateRole Instance;

    public int iSelectLevel;

    public void OnOpenInit() { }
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }
    public void SetInfoData() { }
}

/// <summary>The map-select page; opened with UserData an int (2 for the boss maps).</summary>
public partial class uMap : BaseUIAction
{
    public static uMap Instance;

    public int iSelect;
    public int[] pMapList;
    public int iSelectMode;

    public void OnOpenInit() { }
    public void SetSelect() { }
    public void SetModeInfo() { }
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }
}

/// <summary>The game-settings page: rows with a name and a number text or toggles.</summary>
public partial class uNormalCreate : BaseUIAction
{
    public static uNormalCreate Instance;

    public int iSelect;
    public Transform[] pInfo = new Transform[0];

    public void OnOpenInit() { }
    public void SetSelect() { }

    /// <summary>Left/Right change the selected row's value: its number by one, else which of its
    /// toggles is on (the one before or after, within the row).</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f)
    {
        if (state != eJoyType.LEFT && state != eJoyType.RIGHT || iSelect < 0 || iSelect >= pInfo.Length) return;
        int step = state == eJoyType.RIGHT ? 1 : -1;
        var number = pInfo[iSelect].Find("number")?.GetComponent<Text>();
        if (number != null)
        {
            number.text = (int.Parse(number.text) + step).ToString();
            return;
        }
        var toggles = pInfo[iSelect].GetComponentsInChildren<Toggle>();
        int on = System.Array.FindIndex(toggles, t => t.isOn);
        if (on < 0) return;
        toggles[on].isOn = false;
        toggles[Mathf.Clamp(on + step, 0, toggles.Length - 1)].isOn = true;
    }

    /// <summary>For the host and tests: adds a row showing name (child name). One value shows in its
    /// number text; more are a group of toggles (each with a Label), the first on.</summary>
    public void AddRow(string name, string[] values)
    {
        var row = AssetTransf.Add("Info" + pInfo.Length);
        AddText(row, "name").text = name;
        if (values.Length == 1) AddText(row, "number").text = values[0];
        else
            for (int i = 0; i < values.Length; i++)
            {
                row.Add("Toggle" + i).gameObject.AddComponent<Toggle>().isOn = i == 0;
                AddText(row, "Toggle" + i + "/Label").text = values[i];
            }
        pInfo = new List<Transform>(pInfo) { row }.ToArray();
    }
}

/// <summary>The online-mode page.</summary>
public partial class uServer : BaseUIAction
{
    public static uServer Instance;

    public int iSelect;
    public Button[] pMenuList;

    public void OnOpenInit() { }
    public void SetSelect() { }

    /// <summary>Enter hands on to OnClickMenu with the selected entry.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f)
    {
        if (state == eJoyType.Enter) OnClickMenu(iSelect);
    }

    public void OnClickMenu(int type) { }
}

/// <summary>The local/online chooser.</summary>
public partial class uNetSingle : BaseUIAction
{
    public static uNetSingle Instance;

    public int iSelect;
    public Button[] pMenuList;

    public void OnOpenInit() { }
    public void SetSelect() { }

    /// <summary>Enter hands on to OnClickMenu with the selected entry.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f)
    {
        if (state == eJoyType.JOY_OK) OnClickMenu(iSelect);
    }

    public void OnClickMenu(int type) { }
}

/// <summary>The role-select page: nowp lists the players, mousein each one's highlighted role;
/// canSelect[i] is false once role i is taken.</summary>
public partial class uRole : BaseUIAction
{
    public static uRole Instance;

    public int[] nowp = new int[0];
    public int[] mousein = new int[0];
    public Transform[] pUnit = new Transform[0];
    public bool[] canSelect = new bool[0];

    /// <summary>p is the player the input is for: Left/Right move that player's highlight one role,
    /// within the roles.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f)
    {
        int pos = System.Array.IndexOf(nowp, p);
        if (pos < 0 || state != eJoyType.LEFT && state != eJoyType.RIGHT) return;
        mousein[pos] = Mathf.Clamp(mousein[pos] + (state == eJoyType.RIGHT ? 1 : -1), 0, pUnit.Length - 1);
    }

    public void OnOpenInit() { }
    public void SetRoleData() { }

    /// <summary>For the host and tests: adds a role card showing name (child name/Text), free to pick.</summary>
    public void AddUnit(string name)
    {
        var unit = AssetTransf.Add("Unit" + pUnit.Length);
        AddText(unit, "name/Text").text = name;
        pUnit = new List<Transform>(pUnit) { unit }.ToArray();
        canSelect = new List<bool>(canSelect) { true }.ToArray();
    }
}

/// <summary>The online room lobby: one room list per mode (0 normal maps, 1 boss maps).</summary>
public partial class uInternet : BaseUIAction
{
    public static uInternet Instance;

    public int iSelect;
    public int iSelectMode;
    public List<cRoomInfo>[] pRoomList = { new List<cRoomInfo>(), new List<cRoomInfo>() };

    public void OnOpenInit() { }
    public void SetSelect() { }
}

/// <summary>The room-code keypad: buttons 0-9 are digits, 10 and 13 delete, 11 clears, 12 confirms.
/// Opened with UserData the use type (1 join, 2 set, else search).</summary>
public partial class uCode : BaseUIAction
{
    public static uCode Instance;

    public InputField Inputtext = new InputField();
    public int iUseType;
    public int iSelectNum;
    public Button[] pSelectBtn;

    public void OnOpenInit()
    {
        if (UserData is int useType) iUseType = useType;
    }

    public void SetSelect() { }

    /// <summary>Enter presses the selected keypad button.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f)
    {
        if (state == eJoyType.ENTER) OnClickBtn(iSelectNum);
    }

    /// <summary>The text changed.</summary>
    public void OnInput() { }

    public void OnClickBtn(int data)
    {
        if (data >= 0 && data <= 9)
            Inputtext.text += data.ToString();
        else if ((data == 10 || data == 13) && Inputtext.text.Length > 0)
            Inputtext.text = Inputtext.text.Substring(0, Inputtext.text.Length - 1);
        else if (data == 11)
            Inputtext.text = "";
        else if (data == 12)
        {
            OnClickConfirm();
            return;
        }
        OnInput();
    }

    public void OnClickConfirm() { }
}

/// <summary>The settings page: units 0-2 are volume sliders, 3-6 option lists, 7-8 on/off toggles.
/// Each unit (Unit0..Unit8) shows its name in Text; a slider unit holds its Slider, an option list
/// three option texts under Options (the chosen one shown, at first Opt0), an on/off unit the
/// toggles tog_open (on at first) and tog_close, each with a Text.</summary>
public partial class uConfig : BaseUIAction
{
    public static uConfig Instance;

    public int iSelect;
    public Transform[] unitlist = new Transform[9];
    public Slider[] VolumeSlider = new Slider[3];

    public uConfig()
    {
        for (int i = 0; i < unitlist.Length; i++)
        {
            var unit = unitlist[i] = AssetTransf.Add("Unit" + i);
            AddText(unit, "Text");
            if (i < 3) VolumeSlider[i] = unit.Add("Slider").gameObject.AddComponent<Slider>();
            else if (i < 7)
                for (int k = 0; k < 3; k++) AddText(unit, "Options/Opt" + k).gameObject.SetActive(k == 0);
            else
                foreach (var name in new[] { "tog_open", "tog_close" })
                {
                    unit.Add(name).gameObject.AddComponent<Toggle>().isOn = name == "tog_open";
                    AddText(unit, name + "/Text");
                }
        }
    }

    public void OnOpenInit() { }
    public void SetSelect() { }
    public void SetBaseText() { }
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    /// <summary>The volume sliders' callbacks: each sets its slider.</summary>
    public void ChangeMusic(float value) => SetVolume(0, value);
    public void ChangeSound(float value) => SetVolume(1, value);
    public void ChangeVoice(float value) => SetVolume(2, value);

    private void SetVolume(int index, float value)
    {
        if (VolumeSlider != null && index < VolumeSlider.Length && VolumeSlider[index] != null)
            VolumeSlider[index].value = value;
    }

    /// <summary>For the host and tests: on/off unit 7 or 8 is switched on (tog_open on) or off
    /// (tog_close on).</summary>
    public void SetSwitch(int unit, bool on)
    {
        Child(unitlist[unit], "tog_open").GetComponent<Toggle>().isOn = on;
        Child(unitlist[unit], "tog_close").GetComponent<Toggle>().isOn = !on;
    }
}
