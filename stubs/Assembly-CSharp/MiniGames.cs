// Stand-in for the game's minigames: the runner (BattleMgr.MiniGame, MiniGameMgr), the minigame
// screen uMinigame, the four minigames MiniGame1..4 with the state and methods the mod reads and
// patches, the sound manager that plays the game's own clips (SoundManager, ResType.eSoundType),
// and the minigame text tables. The minigames' own play (spawning, falling, scoring, timing) is not
// rebuilt: their state is plain fields the host and tests set, and the host calls their methods
// (UpdateGame each frame, MiniGame1.Drop/Collect/Explode, IsEnd...). Only the game's hand-on of
// input is kept: MiniGameMgr passes touches to the running minigame, MiniGame1 moves the player and
// calls GodMove, MiniGame2 moves and confirms its cursor, MiniGame3 changes lane, MiniGame4 throws
// the current doll.
using System;
using UnityEngine;

/// <summary>The minigame runner (BattleMgr.MiniGame).</summary>
public partial class MiniGameMgr
{
    /// <summary>The battle's runner (BattleMgr.MiniGame), so the host's "call MiniGameMgr.X" reaches it.</summary>
    public static MiniGameMgr Instance => BattleMgr.MiniGame;

    /// <summary>A minigame is running.</summary>
    public bool bUse;
    /// <summary>The running minigame, 1..4.</summary>
    public int iType;
    /// <summary>0 in a normal battle.</summary>
    public int iBattleType;
    /// <summary>The runner's step: 12 and above is the result screen, 13 after the ending chat.</summary>
    public int iShowStep;

    public MiniGame1 pMini1 = new MiniGame1();
    public MiniGame2 pMini2 = new MiniGame2();
    public MiniGame3 pMini3 = new MiniGame3();
    public MiniGame4 pMini4 = new MiniGame4();

    /// <summary>Starts minigame type: opens uMinigame with the type as UserData, then resets the game.</summary>
    public void Open(int type, int mode)
    {
        bUse = true;
        iType = type;
        iShowStep = 0;
        if (type == 3) pMini3.ResetGame();
        else if (type == 4) pMini4.ResetGame();
        if (uMinigame.Instance == null) new uMinigame();
        uMinigame.Instance.Open(type);
    }

    /// <summary>The minigame object of a type (MiniGame1..4 itself).</summary>
    public object GetInfo(int type)
    {
        switch (type)
        {
            case 1: return pMini1;
            case 2: return pMini2;
            case 3: return pMini3;
            case 4: return pMini4;
        }
        return null;
    }

    /// <summary>The game's frame for the running minigame; the host calls it each frame.</summary>
    public void Update()
    {
        if (!bUse) return;
        if (iType == 1) pMini1.IsEnd();
        else if (iType == 3) pMini3.UpdateGame();
        else if (iType == 4) pMini4.UpdateGame();
    }

    /// <summary>Shows the final score and finishes the minigame.</summary>
    public void ShowScore()
    {
        iShowStep = 14;
        if (uMinigame.Instance != null) uMinigame.Instance.FinGame();
    }

    /// <summary>Hands a touch or key on to the running minigame.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2)
    {
        switch (iType)
        {
            case 1: pMini1.CheckTouch(type, state); break;
            case 2: pMini2.CheckTouch(type, state); break;
            case 3: pMini3.CheckTouch(type, state); break;
            case 4:
                // A key press (Enter, Space, X) is the game's touch-down; Escape is not.
                if (type == eTouchType.CLICK && state != eJoyType.Joy_Fail) type = eTouchType.TOUCH_DOWN;
                pMini4.CheckTouch(type, state, p);
                break;
        }
    }
}

/// <summary>The minigame screen: rules at open, the live score, the final result.</summary>
public partial class uMinigame : BaseUIAction
{
    public static uMinigame Instance;

    /// <summary>The score shown on the screen.</summary>
    public int iScore;

    void OnOpenInit()
    {
        iScore = 0;
    }

    public void SetScore(int score)
    {
        iScore = score;
    }

    /// <summary>Ends the minigame and closes the screen.</summary>
    public void FinGame()
    {
        if (BattleMgr.MiniGame != null) BattleMgr.MiniGame.bUse = false;
        Close();
    }

    /// <summary>Input while the screen is on top hands on to the running minigame.</summary>
    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1, float value2)
    {
        var mgr = BattleMgr.MiniGame;
        if (mgr != null && mgr.bUse && mgr.iShowStep < 12) mgr.CheckTouchEvent(type, state, p, value1, value2);
    }
}

/// <summary>Minigame 1: coins, ingots and mines fall on a 3x3 grid of lanes (row*3+column).</summary>
public partial class MiniGame1
{
    /// <summary>The runner's minigame 1.</summary>
    public static MiniGame1 Instance => BattleMgr.MiniGame?.pMini1;

    /// <summary>One item type's pool (0 coin, 1 ingot, 2 mine).</summary>
    public class sMini1Info
    {
        public sBaseMini1Info[] pList;
    }

    /// <summary>One pool slot; iPos is its lane 0..8.</summary>
    public class sBaseMini1Info
    {
        public bool bUse;
        public int iPos;
    }

    /// <summary>Rules: [6] ground seconds, [7] fall seconds.</summary>
    public int[] pData = { 0, 0, 0, 0, 0, 0, 2, 3 };
    /// <summary>The item prefabs; the effects mini_104 (coin, ingot) and mini_105 (mine) under them.</summary>
    public GameObject[] pBaseUnit;
    /// <summary>The player's lane 0..8.</summary>
    public int iNewPos = 4;
    public sMini1Info[] pUnit;
    public float iNowTime;
    /// <summary>What IsEnd answers.</summary>
    public bool bEnd;

    public MiniGame1()
    {
        pBaseUnit = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            pBaseUnit[i] = new GameObject("mini_unit" + i);
            pBaseUnit[i].transform.Add(i == 2 ? "mini_105" : "mini_104");
        }
        // Each pool has 9 slots; slot j starts in lane j (the host may move it).
        pUnit = new sMini1Info[3];
        for (int t = 0; t < 3; t++)
        {
            pUnit[t] = new sMini1Info { pList = new sBaseMini1Info[9] };
            for (int j = 0; j < 9; j++) pUnit[t].pList[j] = new sBaseMini1Info { iPos = j };
        }
    }

    public void BeginGame()
    {
        bEnd = false;
        iNewPos = 4;
    }

    public bool IsEnd()
    {
        return bEnd;
    }

    /// <summary>For the host and tests, the game's frame: an item of type falls in slot pos, and
    /// its clip (171 coin or ingot, 173 mine) plays once AddUnit has returned.</summary>
    public void Drop(int type, int pos) { AddUnit(type, pos); PlayClip(type == 2 ? 173 : 171); }

    /// <summary>The game's frame: the player collects item j of type i, then its clip plays.</summary>
    public void Collect(int i, int j) { GetUnit(i, j); PlayClip(i == 2 ? 173 : 171); }

    /// <summary>The game's frame: mine j of type i explodes, then the bomb clip plays.</summary>
    public void Explode(int i, int j) { BombUnit(i, j); PlayClip(173); }

    private static void PlayClip(int soundId) => SoundManager.Instance.Play(ResType.eSoundType.SE, soundId, 0, false);

    /// <summary>Item type falls in pool slot pos.</summary>
    void AddUnit(int type, int pos)
    {
        pUnit[type].pList[pos].bUse = true;
    }

    /// <summary>The player collects item j of type i.</summary>
    void GetUnit(int i, int j)
    {
        pUnit[i].pList[j].bUse = false;
    }

    /// <summary>Mine j of type i explodes.</summary>
    void BombUnit(int i, int j)
    {
        pUnit[i].pList[j].bUse = false;
    }

    /// <summary>Item j of type i is removed.</summary>
    void DelUnit(int i, int j)
    {
        pUnit[i].pList[j].bUse = false;
    }

    /// <summary>Moves the player to lane value; negative means no move.</summary>
    void GodMove(int value)
    {
        if (value >= 0) iNewPos = value;
    }

    /// <summary>A direction moves the player one lane on the grid (GodMove(-1) at the edge).</summary>
    public void CheckTouch(eTouchType type, eJoyType state)
    {
        if (type != eTouchType.eDown) return;
        int row = iNewPos / 3, col = iNewPos % 3;
        switch (state)
        {
            case eJoyType.JoyType_LEFT: col--; break;
            case eJoyType.JoyType_RIGHT: col++; break;
            case eJoyType.JoyType_UP: row--; break;
            case eJoyType.JoyType_DOWN: row++; break;
            default: return;
        }
        GodMove(row < 0 || row > 2 || col < 0 || col > 2 ? -1 : row * 3 + col);
    }
}

/// <summary>Minigame 2: a cursor over cells and a bomb.</summary>
public partial class MiniGame2
{
    /// <summary>The runner's minigame 2.</summary>
    public static MiniGame2 Instance => BattleMgr.MiniGame?.pMini2;

    /// <summary>The selected cell, -1 for none.</summary>
    public int iSelect = -1;
    /// <summary>The number of cells.</summary>
    public int iCount = 5;
    /// <summary>The last act ChangeBombAct played (3 cursor confirm, 4 bomb).</summary>
    public int iBombAct;

    /// <summary>Left and right move the cursor one cell (right from none selects the first);
    /// Enter or Space confirms it (act 3).</summary>
    public void CheckTouch(eTouchType type, eJoyType state)
    {
        if (state == eJoyType.Left && iSelect > 0) iSelect--;
        else if (state == eJoyType.Right && iSelect < iCount - 1) iSelect++;
        else if (type == eTouchType.CLICK && (state == eJoyType.Enter || state == eJoyType.Space) && iSelect >= 0)
            ChangeBombAct(3);
    }

    void ChangeBombAct(int act)
    {
        iBombAct = act;
    }
}

/// <summary>Minigame 3: balloons and bombs rise in four lanes; the player shoots in one lane.</summary>
public partial class MiniGame3
{
    /// <summary>The runner's minigame 3.</summary>
    public static MiniGame3 Instance => BattleMgr.MiniGame?.pMini3;

    class sMini3Info
    {
        public int iCount;
        public sBaseMini3Info[] pList;
    }

    class sBaseMini3Info
    {
        public bool bUse;
        public int iPos;
        public float iBeginDownTime;
        public GameObject pUnit;
    }

    /// <summary>The player's lane 0..3.</summary>
    public int iNowPos = 1;
    /// <summary>0 while the game is playing.</summary>
    public int iShowStep;
    public float iNowTime;
    public int iScore;
    /// <summary>What IsEnd answers.</summary>
    public bool bEnd;
    /// <summary>Types 0 and 1 are balloons, 2 bombs; 5 slots each.</summary>
    sMini3Info[] pUnit;

    public MiniGame3()
    {
        pUnit = new sMini3Info[3];
        for (int t = 0; t < 3; t++)
        {
            pUnit[t] = new sMini3Info { iCount = 5, pList = new sBaseMini3Info[5] };
            for (int i = 0; i < 5; i++)
                pUnit[t].pList[i] = new sBaseMini3Info { pUnit = new GameObject("mini3_unit" + t + "_" + i) };
        }
    }

    /// <summary>For the host and tests: sets item slot index of type (lane, drop delay, height).</summary>
    public void SetItem(int type, int index, bool use, int pos, float beginDownTime, float y)
    {
        var item = pUnit[type].pList[index];
        item.bUse = use;
        item.iPos = pos;
        item.iBeginDownTime = beginDownTime;
        item.pUnit.transform.localPosition = new Vector3(0f, y, 0f);
    }

    /// <summary>Left and right move the player one lane.</summary>
    public void CheckTouch(eTouchType type, eJoyType state)
    {
        if (state == eJoyType.Left && iNowPos > 0) iNowPos--;
        else if (state == eJoyType.Right && iNowPos < 3) iNowPos++;
    }

    /// <summary>The game's frame; the host calls it each frame.</summary>
    public void UpdateGame()
    {
        IsEnd();
    }

    /// <summary>A new game: lane 1, no score, no items, playing.</summary>
    public void ResetGame()
    {
        iNowPos = 1;
        iScore = 0;
        iShowStep = 0;
        bEnd = false;
        foreach (var info in pUnit)
            foreach (var item in info.pList) item.bUse = false;
    }

    public bool IsEnd()
    {
        return bEnd;
    }
}

/// <summary>Minigame 4: dolls (0 girl, 1 boy, 2 bomb) are thrown one after another.</summary>
public partial class MiniGame4
{
    /// <summary>The runner's minigame 4.</summary>
    public static MiniGame4 Instance => BattleMgr.MiniGame?.pMini4;

    class sMini4Info
    {
        public int iType;
        public int iEndPos;
    }

    /// <summary>The current doll's index.</summary>
    public int iNowCount;
    /// <summary>0 while the game is playing.</summary>
    public int iShowStep = 1;
    /// <summary>What IsEnd answers.</summary>
    public bool bEnd;
    /// <summary>The dolls in throwing order.</summary>
    sMini4Info[] pUnit;

    public MiniGame4()
    {
        SetDollCount(10);
    }

    /// <summary>For the host and tests: the number of dolls (all girls until set).</summary>
    public void SetDollCount(int count)
    {
        pUnit = new sMini4Info[count];
        for (int i = 0; i < count; i++) pUnit[i] = new sMini4Info();
    }

    /// <summary>For the host and tests: doll index is of type, and has landed at endPos.</summary>
    public void SetDoll(int index, int type, int endPos)
    {
        pUnit[index].iType = type;
        pUnit[index].iEndPos = endPos;
    }

    /// <summary>A touch-down while playing throws the current doll: Space to the girls' bucket (0),
    /// X to the boys' (1), any other key to the middle one (2).</summary>
    public void CheckTouch(eTouchType type, eJoyType state, int p)
    {
        if (iShowStep != 0) return;
        if ((type != eTouchType.TOUCH_DOWN && type != eTouchType.TOUCH) || iNowCount >= pUnit.Length) return;
        pUnit[iNowCount].iEndPos = state == eJoyType.Space ? 0 : state == eJoyType.Joy_X ? 1 : 2;
        iNowCount++;
    }

    /// <summary>The game's frame; the host calls it each frame.</summary>
    public void UpdateGame()
    {
        IsEnd();
    }

    /// <summary>A new game: the first doll, rules shown (not yet playing).</summary>
    public void ResetGame()
    {
        iNowCount = 0;
        iShowStep = 1;
        bEnd = false;
    }

    /// <summary>Play starts after the rules.</summary>
    public void BeginGame()
    {
        iShowStep = 0;
    }

    public bool IsEnd()
    {
        return bEnd;
    }
}

/// <summary>The game's resource kinds.</summary>
public partial class ResType
{
    /// <summary>Indexes SoundManager.pSoundList.</summary>
    public enum eSoundType { BGM = 0, SE = 1, VOICE = 2 }
}

/// <summary>The game's sound player: per kind, a few sources that its clips play on.</summary>
public partial class SoundManager
{
    public static SoundManager Instance { get; set; } = new SoundManager();

    public class cSoundList
    {
        public AudioSource[] pSoundSource;
    }

    public cSoundList[] pSoundList;

    public SoundManager()
    {
        pSoundList = new cSoundList[3];
        for (int k = 0; k < 3; k++)
        {
            pSoundList[k] = new cSoundList { pSoundSource = new AudioSource[4] };
            for (int i = 0; i < 4; i++) pSoundList[k].pSoundSource[i] = new AudioSource();
        }
    }

    /// <summary>Plays clip soundId (one second long) on the first free source of its kind.</summary>
    public void Play(ResType.eSoundType type, int soundId, int channel, bool loop)
    {
        var sources = pSoundList[(int)type].pSoundSource;
        AudioSource source = Array.Find(sources, s => !s.isPlaying) ?? sources[0];
        source.clip = AudioClip.Create("sound" + soundId, 44100, 1, 44100, false);
        source.loop = loop;
        source.panStereo = 0f;
        source.Play();
    }
}

/// <summary>The minigame texts.</summary>
public partial class DataManager
{
    public string Minigame_GetName(int type) => Lookup("Minigame_GetName", type);
    public string Minigame_GetDesc(int type, int line) => Lookup("Minigame_GetDesc", type, line);
    public string Mini_GetKeyInfo(int type, int n) => Lookup("Mini_GetKeyInfo", type, n);
}

public partial class BattleBaseInfo
{
    /// <summary>The score of the last minigame.</summary>
    public int iMiniGameScore;
}
