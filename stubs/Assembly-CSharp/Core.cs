// Stand-in for the game's UI frame and input entry: screens (BaseUIAction) that open and close
// through GameEntry.UI, and GameManager.Game_TouchEvent, which hands a touch or key event to the
// battle or to the topmost open screen. The screens' own reactions are not rebuilt.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

public enum eTouchType
{
    Down = 0, BEGIN = 0, eDown = 0,
    Up = 1, END = 1,
    Back = 11, CLICK = 11,
    Tap = 12, ButtonPress = 13, TOUCH = 14, TOUCH_DOWN = 15
}

public enum eJoyType
{
    None = 0,
    Up = 1, UP = 1, DpadUp = 1, JoyType_UP = 1, Joy_ScrollTop = 1,
    Left = 2, LEFT = 2, JoyType_LEFT = 2, Joy_ScrollLeft = 2,
    Right = 3, RIGHT = 3, JoyType_RIGHT = 3, Joy_ScrollRight = 3,
    Enter = 4, ENTER = 4, JOY_OK = 4, A = 4, Joy_Enter = 4,
    Escape = 5, Joy_Fail = 5,
    Joy_Tab = 6, Joy_Menu = 7, Joy_R = 8, Joy_X = 9, Joy_L = 10, Joy_Auto = 11,
    RIGHT_THUMB_DOWN = 12, RIGHT_THUMB_UP = 13, Key_Down_E = 14, Key_Down_R = 15,
    Dice = 16, PropCard = 17, Stock = 18, Info = 19, Space = 20, Setting = 21,
    Down = 37, DOWN = 37, DpadDown = 37, JoyType_DOWN = 37, Joy_ScrollBottom = 37
}

public enum eWheelType { LUCK, MONTH, CHEST }

/// <summary>The game's screen base. Open marks the screen open, then runs OnOpen and its OnOpenInit.</summary>
public class BaseUIAction : MonoBehaviour
{
    public bool IsOpen;
    public int m_layerID;
    public object UserData;

    public RectTransform AssetTransf => (RectTransform)transform;

    public BaseUIAction()
    {
        // Each screen is its class's static Instance (uMain's is named instance).
        var type = GetType();
        var field = type.GetField("Instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                    ?? type.GetField("instance", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
        if (field != null && field.FieldType == type) field.SetValue(null, this);
    }

    public void Open(object userData = null)
    {
        UserData = userData;
        IsOpen = true;
        GameEntry.UI.MarkOpen(this);
        OnOpen();
    }

    public virtual void OnOpen() => Invoke("OnOpenInit");

    public virtual void Close()
    {
        IsOpen = false;
        GameEntry.UI.MarkClosed(this);
    }

    /// <summary>For the host and tests: the text of the child at path (a child the screen holds).</summary>
    public void SetText(string path, string value) => TextAt(AssetTransf, path).text = value;

    /// <summary>For the host and tests: shows or hides the child at path (a child the screen holds).</summary>
    public void SetShown(string path, bool shown) => Child(AssetTransf, path).gameObject.SetActive(shown);

    internal static Transform Child(Transform root, string path) =>
        root.Find(path) ?? throw new KeyNotFoundException($"{root.name} has no child {path}");

    /// <summary>For the layouts the screens build: makes (or finds) the child at path below root with a Text.</summary>
    internal static UnityEngine.UI.Text AddText(Transform root, string path)
    {
        var child = root.Add(path);
        return child.GetComponent<UnityEngine.UI.Text>() ?? child.gameObject.AddComponent<UnityEngine.UI.Text>();
    }

    /// <summary>The Text of the child at path below root.</summary>
    internal static UnityEngine.UI.Text TextAt(Transform root, string path) =>
        Child(root, path).GetComponent<UnityEngine.UI.Text>() ?? throw new KeyNotFoundException($"{root.name}/{path} has no Text");

    /// <summary>Calls a screen method by name, whatever its visibility (the game's own call).</summary>
    public object Invoke(string method, params object[] args)
    {
        var m = GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        if (m == null) return null;
        var ps = m.GetParameters();
        var full = new object[ps.Length];
        for (int i = 0; i < ps.Length; i++)
            full[i] = i < args.Length ? args[i] : ps[i].HasDefaultValue ? ps[i].DefaultValue : null;
        return m.Invoke(this, full);
    }
}

/// <summary>The game's UI registry: which screens are open, newest last.</summary>
public class UIManager
{
    private readonly List<BaseUIAction> _open = new List<BaseUIAction>();

    public bool IsOpen(string name) => _open.Any(s => s.GetType().Name == name);
    public BaseUIAction Top => _open.LastOrDefault();
    public BaseUIAction[] Opened => _open.ToArray();

    internal void MarkOpen(BaseUIAction screen) { _open.Remove(screen); _open.Add(screen); }
    internal void MarkClosed(BaseUIAction screen) => _open.Remove(screen);
}

public static partial class GameEntry
{
    public static UIManager UI = new UIManager();
}

public partial class GameManager : MonoBehaviour
{
    public static GameManager Instance;

    public int iNowP;

    public GameManager() { Instance = this; }

    public int GetNowP() => iNowP;

    /// <summary>In a battle the event goes to BattleScene, else to the topmost open screen.</summary>
    public void Game_TouchEvent(eTouchType Msg, bool pIsMobile, eJoyType Sel, int ScreenPos, float x, float y, int cnt)
    {
        if (BattleScene.Instance != null)
            BattleScene.Instance.CheckTouchEvent(Msg, true, Sel, ScreenPos, x, y);
        else
            GameEntry.UI.Top?.Invoke("CheckTouchEvent", Msg, Sel, ScreenPos, x, y);
    }
}

public partial class BattleScene : MonoBehaviour
{
    /// <summary>Set while a battle runs; the host or a test makes one and clears it.</summary>
    public static BattleScene Instance;

    public BattleScene() { Instance = this; }

    /// <summary>What the mod lets through goes to the topmost open screen.</summary>
    public void CheckTouchEvent(eTouchType type, bool bui, eJoyType state, int p, float value1, float value2)
    {
        GameEntry.UI.Top?.Invoke("CheckTouchEvent", type, state, p, value1, value2);
    }
}

public partial class BattleMgr
{
    public static BattleMgr Instance;
}

/// <summary>The game's data tables. Texts answer from Table, which the host fills; an entry not
/// filled answers a placeholder naming it.</summary>
public partial class DataManager
{
    public static DataManager Instance = new DataManager();
    public static int CurLang;

    /// <summary>Entries keyed by the method and its arguments, e.g. "GetText:163" or "Npc_GetNote:2:0".</summary>
    public static readonly Dictionary<string, string> Table = new Dictionary<string, string>();

    public static void SetText(string key, string value) => Table[key] = value;

    internal static string Lookup(string method, params object[] args)
    {
        var key = method + string.Concat(args.Select(a => ":" + a));
        return Table.TryGetValue(key, out var value) ? value : "<" + key + ">";
    }
}

public partial class BattleMgr
{
    public static BattleBase Base;
    /// <summary>The minigame runner exists from the start, as in the game.</summary>
    public static MiniGameMgr MiniGame = new MiniGameMgr();
    public static BattleData Data;

    // Names that mean one kind of square share a value (GameHandler, BattleMenuHandler, MapBrowseHandler,
    // OrtHandler and CardUseHandler spell them differently); names in one switch stay distinct.
    public enum eGridType
    {
        Ground = 1, Street = 1, sStreet = 1, Land = 1, MIN_STREET = 1,
        Ground2 = 2, BStreet = 2, Ming = 2, sBuilding = 2, StopCunt = 2,
        Bank = 3, sBank = 3,
        Building = 4, sShop = 4,
        GiveBonus = 5, sLetout = 5,
        Stock = 6,
        GiveCard = 7, sCard = 7,
        sCardAdd = 8,
        Arrow = 9, sRandom = 9,
        Arrow2 = 10, sRandomBuilding = 10,
        BackJail = 11, sPrison = 11,
        GotoHospital = 12, sHospital = 12,
        CashPositive = 13, sBonus = 13,
        CashNegative = 14, sCharge = 14,
        Magic = 15, sMagic = 15,
        News = 16, sNews = 16,
        MiniGame = 17, sMiniGame = 17,
        sTrap = 18,
        sBomb = 19,
        ComeBackStart = 20,
        FortuneStart = 21,
        Home = 22
    }

    public enum eGroundType { None, Hotel }
    public enum eNpcType { Good, Bomb, Mine, Stop, SuperStop, TimeBomb }
    public enum eTrapType { UpDown = 1, Rotate = 2, Volcano = 3, Cableway = 4, DoubleRotate = 5, Twister = 6, Pipe = 7, RandomMove = 8, OpenClose = 9 }
}

/// <summary>The board and its players (BattleMgr.Base).</summary>
public partial class BattleBase { }

/// <summary>The battle's rule data (BattleMgr.Data).</summary>
public partial class BattleData { }

/// <summary>The minigame runner (BattleMgr.MiniGame).</summary>
public partial class MiniGameMgr { }

/// <summary>One player in a battle.</summary>
public partial class BattleBaseInfo
{
    // The turn's first step shows the button bar and waits for the dice: one step, three spellings.
    public enum eStepType { StepBegin = 1, sShowButton = 1, eStep_TurnHandDice = 1, UseCard = 2, eStock = 3 }
}

public partial class PlayerManager
{
    public static PlayerManager Instance = new PlayerManager();
}

public partial class cRoomInfo { }
