// Stand-in for the game's menu-side screens (main menu, guide-mode popup, single mode, boss select,
// map select, game settings, online mode, local/online chooser, role select, room lobby, room-code
// entry, settings) and the room, text and player members they read. State is plain public fields the
// host and tests set; the game calls the methods (SetSelect, SetInfoData, ...) after changing it.
// The screens' own reactions to keys (moving a cursor, changing a value) are not rebuilt.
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
    public Transform[] pInfo;

    public void OnOpenInit() { }
    public void SetSelect() { }
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }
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

/// <summary>The role-select page: nowp lists the players, mousein each one's highlighted role.</summary>
public partial class uRole : BaseUIAction
{
    public static uRole Instance;

    public int[] nowp;
    public int[] mousein;
    public Transform[] pUnit;
    public bool[] canSelect;

    /// <summary>p is the player the input is for.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }
    public void OnOpenInit() { }
    public void SetRoleData() { }
}

/// <summary>The online room lobby: one room list per mode.</summary>
public partial class uInternet : BaseUIAction
{
    public static uInternet Instance;

    public int iSelect;
    public int iSelectMode;
    public List<cRoomInfo>[] pRoomList;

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

/// <summary>The settings page: units 0-2 are volume sliders, 3-6 option lists, 7-8 on/off toggles.</summary>
public partial class uConfig : BaseUIAction
{
    public static uConfig Instance;

    public int iSelect;
    public Transform[] unitlist;
    public Slider[] VolumeSlider;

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
}
