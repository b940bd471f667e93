// Stand-in for the game's battle info panels (uMessage, uMessageBoss, uMessageAssets, uMinimap),
// the tutorial (uGuide with its steps) and the results screen (uFinish). Each panel builds the children
// the mod reads in its constructor (rows through its AddUnit); the host and the tests fill their texts
// (SetText, SetShown) and fields, and call the methods the game calls. uGuide.SetStep takes the step
// from the tutorial's steps; the panels' own reactions to keys are not rebuilt.
using System.Collections.Generic;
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
/// unit per skill with a child "title" (a unit not used is hidden).</summary>
public partial class uMessageBoss : BaseUIAction
{
    public static uMessageBoss Instance;

    public Transform[] skillunit = new Transform[0];

    public uMessageBoss()
    {
        foreach (var path in new[] { "Di/Title/name", "Di/Title/Text" }) AddText(AssetTransf, path);
    }

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    /// <summary>For the host and tests: adds a skill unit (Skill0, Skill1, ...) whose "title" shows title.</summary>
    public void AddUnit(string title)
    {
        var unit = AssetTransf.Add("Skill" + skillunit.Length);
        AddText(unit, "title").text = title;
        skillunit = new List<Transform>(skillunit) { unit }.ToArray();
    }
}

/// <summary>The assets panel: "Di/Title/place", and iShowNum rows with children "name", "build", "number".</summary>
public partial class uMessageAssets : BaseUIAction
{
    public static uMessageAssets Instance;

    public int iShowNum;
    public Transform[] pDataList = new Transform[0];

    public uMessageAssets()
    {
        AddText(AssetTransf, "Di/Title/place");
    }

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    /// <summary>For the host and tests: adds a row (Row0, Row1, ...) showing name, build and number,
    /// and counts it in iShowNum.</summary>
    public void AddUnit(string name, string build, string number)
    {
        var row = AssetTransf.Add("Row" + pDataList.Length);
        AddText(row, "name").text = name;
        AddText(row, "build").text = build;
        AddText(row, "number").text = number;
        pDataList = new List<Transform>(pDataList) { row }.ToArray();
        iShowNum = pDataList.Length;
    }
}

/// <summary>The map overview: texts at "Message/model|gift|cash|deposit|price|condition".</summary>
public partial class uMinimap : BaseUIAction
{
    public static uMinimap Instance;

    public uMinimap()
    {
        foreach (var f in new[] { "model", "gift", "cash", "deposit", "price", "condition" }) AddText(AssetTransf, "Message/" + f);
    }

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

/// <summary>The tutorial overlay. texInfo (child "texInfo") holds the step's Text; pStepList holds
/// the tutorial's steps by number.</summary>
public partial class uGuide : BaseUIAction
{
    public static uGuide Instance;

    public Dictionary<int, BaseGuideStep> pStepList = new Dictionary<int, BaseGuideStep>();
    public BaseGuideStep pNowStep;
    public Transform texInfo;
    /// <summary>True while the tutorial waits for the player's key.</summary>
    public bool bWait = true;

    public uGuide()
    {
        texInfo = AddText(AssetTransf, "texInfo").transform;
    }

    public bool IsWait() => bWait;

    /// <summary>Shows step: its entry in pStepList becomes pNowStep (none for a step not listed).</summary>
    public void SetStep(int step)
    {
        pStepList.TryGetValue(step, out pNowStep);
    }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }
}

/// <summary>The results screen: "Title/Txt1", "Finish/Name/Text", "Finish/Cash/Title",
/// "Finish/Deposit/Title", "Finish/Land/Title", and the battle info panel "message" with "message/text",
/// hidden until the battle info button shows it.</summary>
public partial class uFinish : BaseUIAction
{
    public static uFinish Instance;

    public uFinish()
    {
        foreach (var path in new[] { "Title/Txt1", "Finish/Name/Text", "Finish/Cash/Title", "Finish/Deposit/Title", "Finish/Land/Title", "message/text" })
            AddText(AssetTransf, path);
        AssetTransf.Find("message").gameObject.SetActive(false);
    }

    public void OnOpenInit() { }

    public void CheckTouchEvent(eTouchType type, eJoyType state, int p, float value1 = 0f, float value2 = 0f) { }

    /// <summary>The battle info button: shows or hides the "message" panel.</summary>
    public void OnMessageClick()
    {
        var message = AssetTransf.Find("message");
        if (message != null) message.gameObject.SetActive(!message.gameObject.activeSelf);
    }
}
