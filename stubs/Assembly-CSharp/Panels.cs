// Stand-in for the game's battle info panels (uMessage, uMessageBoss, uMessageAssets, uMinimap),
// the tutorial (uGuide with its steps) and the results screen (uFinish). Each panel holds the children
// the mod reads; the host and the tests fill their texts (SetText, SetShown) and fields, and call the
// methods the game calls. The panels' own reactions to keys are not rebuilt.
using UnityEngine;
using UnityEngine.UI;

// ─── Battle info panels ────────────────────────────────────────────────────────

/// <summary>The player info panel; iSelect is the row shown.</summary>
public partial class uMessage : BaseUIAction
{
    public static uMessage Instance;

    public int iSelect;

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    public void SetSelect() { }
}

/// <summary>The boss intro panel: texts at "Di/Title/name" and "Di/Title/Text", and one skill
/// unit per skill with a child "title".</summary>
public partial class uMessageBoss : BaseUIAction
{
    public static uMessageBoss Instance;

    public Transform[] skillunit = new Transform[0];

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }
}

/// <summary>The assets panel: "Di/Title/place", and iShowNum rows with children "name", "build", "number".</summary>
public partial class uMessageAssets : BaseUIAction
{
    public static uMessageAssets Instance;

    public int iShowNum;
    public Transform[] pDataList = new Transform[0];

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }
}

/// <summary>The map overview: texts at "Message/model|gift|cash|deposit|price|condition".</summary>
public partial class uMinimap : BaseUIAction
{
    public static uMinimap Instance;

    public void OnOpenInit() { }
}

// ─── Tutorial and results ──────────────────────────────────────────────────────

/// <summary>One tutorial step: data[2] is the info type (0 text, 1 next, 2 confirm, 3 card);
/// eft[0] is the card id for type 3.</summary>
public class BaseGuideStep
{
    public int[] data = new int[3];
    public int[] eft = new int[1];
}

/// <summary>The tutorial overlay. texInfo holds the step's Text.</summary>
public partial class uGuide : BaseUIAction
{
    public static uGuide Instance;

    public BaseGuideStep pNowStep;
    public Transform texInfo;
    /// <summary>True while the tutorial waits for the player's key.</summary>
    public bool bWait = true;

    public bool IsWait() => bWait;

    public void SetStep(int step) { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }
}

/// <summary>The results screen: "Title/Txt1", "Finish/Name/Text", "Finish/Cash/Title",
/// "Finish/Deposit/Title", "Finish/Land/Title", and the battle info panel "message" with "message/text".</summary>
public partial class uFinish : BaseUIAction
{
    public static uFinish Instance;

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    /// <summary>The battle info button: shows or hides the "message" panel.</summary>
    public void OnMessageClick()
    {
        var message = AssetTransf.Find("message");
        if (message != null) message.gameObject.SetActive(!message.gameObject.activeSelf);
    }
}
