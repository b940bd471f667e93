// Stand-in for the game's system screens and state that the mod's system files use: the loading
// screen (uLoading), the health notice (uHealth), the achievements list (uAchieve), the scene
// manager with its intro movie (ScenesManager), and the members of the shared game classes read by
// KeyboardHandler and MenuUtils (the current battle player, the room, the text tables).
// Screens' own reactions are not rebuilt: the host and the tests set the fields and call the methods.
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

/// <summary>The loading screen. The game writes the tip into pText and the progress into iShowStep.</summary>
public partial class uLoading : BaseUIAction
{
    public static uLoading Instance;

    public int iOpenType;
    public int iShowStep;
    public string pText = "";

    protected void OnOpenInit() { }

    /// <summary>Unity's per-frame call while the screen is shown.</summary>
    public void Update() { }
}

/// <summary>The health notice shown at start: texts in the children Title, Text and Tips.</summary>
public partial class uHealth : BaseUIAction
{
    public static uHealth Instance;

    public uHealth()
    {
        foreach (var path in new[] { "Title", "Text", "Tips" }) AddText(AssetTransf, path);
    }

    protected void OnOpenInit() { }
}

/// <summary>The achievements list: iShowNum entries, one unit Transform each, in a scroll view.</summary>
public partial class uAchieve : BaseUIAction
{
    public static uAchieve Instance;

    public int iShowNum;
    public Transform[] achieveUnit = new Transform[0];
    public ScrollRect pScrollRect = new ScrollRect();

    protected void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    /// <summary>For the host and tests: adds one entry with the children the screen shows
    /// (Title, Icon/blueDi/Text, kuang/On, complete) and counts it in iShowNum.</summary>
    public void AddUnit(string title, string level, bool done, string complete)
    {
        var unit = AssetTransf.Add("Unit" + achieveUnit.Length);
        AddText(unit, "Title").text = title;
        AddText(unit, "Icon/blueDi/Text").text = level;
        unit.Add("kuang/On").gameObject.SetActive(done);
        AddText(unit, "complete").text = complete;
        var units = new List<Transform>(achieveUnit) { unit };
        achieveUnit = units.ToArray();
        iShowNum = achieveUnit.Length;
    }
}

/// <summary>The scene manager; pSceneMovie is the intro movie object, active while it plays.</summary>
public class ScenesManager
{
    public static ScenesManager Instance { get; set; } = new ScenesManager();

    public GameObject pSceneMovie;

    public ScenesManager()
    {
        pSceneMovie = new GameObject("SceneMovie");
        pSceneMovie.SetActive(false);
    }

    public void PlayMovie() => pSceneMovie.SetActive(true);
    public void StopMovie() => pSceneMovie.SetActive(false);
}

public partial class BattleMgr
{
    public BattleBaseInfo[] pStaff = new BattleBaseInfo[0];
    public int iUIStaff;

    /// <summary>The player whose turn the screen shows, or null.</summary>
    public BattleBaseInfo GetUIStaff()
    {
        if (pStaff == null || iUIStaff < 0 || iUIStaff >= pStaff.Length) return null;
        return pStaff[iUIStaff];
    }
}

public partial class BattleBase
{
    /// <summary>The shop's card offers, which the host and tests fill (one int[] per offer).</summary>
    public int[][] ShopCards = new int[0][];

    /// <summary>The first count offers of ShopCards.</summary>
    public int[][] GetRandomShopList(int iShopCardBag, int count, int order)
    {
        var list = new List<int[]>();
        for (int i = 0; i < ShopCards.Length && i < count; i++) list.Add(ShopCards[i]);
        return list.ToArray();
    }
}

public partial class BattleBaseInfo
{
    public eStepType iStep;
    public int iShopCardBag;
    public int iOrder;
    public int iUid;
    public int iStaffID;
    public string sName = "";

    public string GetName() => sName;
}

public partial class PlayerManager
{
    public static int RoomAI_UID = -2;

    public cRoomInfo RoomInfo = new cRoomInfo();
}

public partial class cRoomInfo
{
    public int net;
}

public partial class DataManager
{
    public string GetText(int id) => Lookup("GetText", id);
    public string Staff_GetName(int id) => Lookup("Staff_GetName", id);
}
