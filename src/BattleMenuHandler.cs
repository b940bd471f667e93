/*
 * Voices battle-screen menus and routes battle input for a screen-reader user. The constructor
 * applies the attribute patches on uGame, hooks BattleScene.CheckTouchEvent by hand, and registers
 * a ranked list of focus claims with InputFocusManager. Every battle input first goes to
 * InputFocusManager.Dispatch, and the game's own handler runs only when no claim consumes it. The
 * uGame patches announce panels, help pages and the selected menu button through Tolk. The default
 * claim handles Left/Right by cycling through each player and then a day/price summary. Static
 * fields hold the last announced selections, the browse and help positions, and the Save dialog's
 * button focus.
 */
using System;
using HarmonyLib;
using UnityEngine;
using UnityEngine.UI;

namespace Richman11Accessibility
{
    public class BattleMenuHandler
    {
        /// <summary>
        /// Last announced index in menu panel 0. The value -2 is below any index the SetSelectMenu
        /// postfix accepts (it requires &gt;= 0), so the next selection after a reset always counts
        /// as changed and is spoken.
        /// </summary>
        private static int _lastSet1 = -2;
        private static int _lastSet2 = -2;
        /// <summary>
        /// Position in the Left/Right browse cycle: indexes below the player count are players, and
        /// one slot past them is the day/price summary. GetBrowseTotal gives the cycle length.
        /// </summary>
        private static int _browseIndex = 0;
        /// <summary>
        /// Which Save/Load button has virtual focus: false means confirm and true means cancel. It
        /// is flipped only by Up/Down in the Save claim, and it is internal so other code in the
        /// assembly can read or set it.
        /// </summary>
        internal static bool _saveFocusOnCancel = false;
        /// <summary>
        /// Help page shown by the help panel, kept between 0 and 18 so GetHelpText reads Txt1
        /// through Txt19.
        /// </summary>
        private static int _helpIndex = 0;

        /// <summary>
        /// Built once to install everything. Harmony patches are process-wide, so a second instance
        /// would add a second set of prefixes and postfixes and register the claims again.
        /// </summary>
        public BattleMenuHandler()
        {
            var harmony = new HarmonyLib.Harmony("Richman11Accessibility.BattleMenuHandler");
            // PatchAll with this type applies only the attribute-marked uGame patches in this
            // class. BattleScene is resolved by name and patched separately in the next call.
            harmony.PatchAll(typeof(BattleMenuHandler));
            PatchBattleScene(harmony);
            // Claims are registered after the patches, but they only take effect once the
            // BattleScene prefix starts calling InputFocusManager.Dispatch.
            RegisterFocusClaims();
            DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", "initialized");
        }

        // ====================================================================
        //  InputFocusManager 注册
        // ====================================================================

        private void RegisterFocusClaims()
        {
            // The second argument ranks each claim. The numbers fall from 2200 down to 100, and
            // the last claim is marked lowest priority. Map browsing outranks everything, and its
            // handler returns true, which swallows every input while browse mode is on.
            InputFocusManager.Register("MapBrowse", 2200, () => MapBrowseHandler.IsBrowseMode, (type, state, p, v1, v2) => true);
            InputFocusManager.Register("MiniGameActive", 2100,
                () => GameEntry.UI.IsOpen("uMinigame") && BattleMgr.MiniGame != null && BattleMgr.MiniGame.bUse,
                (type, state, p, v1, v2) => {
                    // Only Up, Down and Back reach the mini-game. Up/Down are forwarded as they
                    // are, and Back can trigger the score shortcut below. Every other type is
                    // swallowed.
                    var shouldForward = type == eTouchType.Up || type == eTouchType.Down;
                    var skipToBack = type == eTouchType.Back;
                    if (!shouldForward && !skipToBack)
                        return true; // 其他按键静默
                    // Up events carrying an Up/Down joystick state are rewritten as Back before
                    // forwarding. skipToBack was computed from the original type, so a rewritten
                    // event never takes the ShowScore shortcut.
                    if (type == eTouchType.Up)
                    {
                        // Up 事件中的方向键转换为 Back(11)
                        if (state == eJoyType.Up || state == eJoyType.Down)
                        {
                            type = eTouchType.Back;
                        }
                    }
                    // 结局聊天结束后（iShowStep==13）→ ShowScore
                    int step = Traverse.Create(BattleMgr.MiniGame).Field("iShowStep").GetValue<int>();
                    // Only a real Back event at step 13 with iBattleType 0 calls ShowScore
                    // directly, and the event is not forwarded.
                    if (step == 13 && BattleMgr.MiniGame.iBattleType == 0 && skipToBack)
                    {
                        BattleMgr.MiniGame.ShowScore();
                        return true;
                    }
                    // From step 12 on, input goes to the uMinigame UI instance. Before that it
                    // goes to the mini-game object itself. For example, step 11 goes to
                    // BattleMgr.MiniGame, and step 12 or later goes to uMinigame.Instance.
                    if (step >= 12)
                        uMinigame.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    else
                        BattleMgr.MiniGame.CheckTouchEvent(type, state, p, v1, v2);
                    return true; // 消费所有迷你游戏输入
                });

            // 小游戏结果界面
            InputFocusManager.Register("MiniGameResult", 2000,
                () => GameEntry.UI.IsOpen("uMinigame"),
                (type, state, p, v1, v2) => {
                    // Same pattern as the shop-style claims that follow: Back, Up and Down go to
                    // the open screen's CheckTouchEvent, and every input is consumed, so nothing
                    // reaches lower claims or the game while the screen is open.
                    var fwd = type == eTouchType.Back || type == eTouchType.Up || type == eTouchType.Down;
                    if (fwd) uMinigame.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            InputFocusManager.Register("StockTrade", 1900,
                () => GameEntry.UI.IsOpen("uStockTrade"),
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Back || type == eTouchType.Up || type == eTouchType.Down;
                    if (fwd) uStockTrade.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            InputFocusManager.Register("Store", 1800,
                () => GameEntry.UI.IsOpen("uStore"),
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Back || type == eTouchType.Up || type == eTouchType.Down;
                    if (fwd) uStore.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            InputFocusManager.Register("Lotto", 1700,
                () => GameEntry.UI.IsOpen("uLotto"),
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
                    if (fwd) uLotto.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            InputFocusManager.Register("Magic", 1600,
                () => GameEntry.UI.IsOpen("uMagic"),
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
                    if (fwd) uMagic.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            InputFocusManager.Register("ShopNpc", 1500,
                () => GameEntry.UI.IsOpen("uShopNpc"),
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
                    if (fwd) uShopNpc.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            InputFocusManager.Register("CardDis", 1500,
                () => GameEntry.UI.IsOpen("uCardDis"),
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
                    if (fwd) uCardDis.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            InputFocusManager.Register("Build", 1500,
                () => GameEntry.UI.IsOpen("uBuild"),
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
                    if (fwd) uBuild.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            // 按钮导航（游戏主屏的按钮栏）
            InputFocusManager.Register("ButtonNav", 1400,
                () => {
                    // The button bar claim holds only when no overlay screen is open, neither menu
                    // panel nor the help panel is showing, the current staff is at sShowButton,
                    // and no junction arrow is active.
                    if (uGame.Instance == null) return false;
                    // This list of screens matches those the higher-ranked claims handle, plus
                    // several lower-ranked ones. While any of them is open, the button bar gives
                    // way even to claims below it.
                    if (GameEntry.UI.IsOpen("uCardUse") || GameEntry.UI.IsOpen("uGuide") || GameEntry.UI.IsOpen("uPopupGame") || GameEntry.UI.IsOpen("uPopup") || GameEntry.UI.IsOpen("uMinimap") || GameEntry.UI.IsOpen("uMinigame") || GameEntry.UI.IsOpen("uStock") || GameEntry.UI.IsOpen("uStockTrade") || GameEntry.UI.IsOpen("uBank") || GameEntry.UI.IsOpen("uStore") || GameEntry.UI.IsOpen("uShopNpc") || GameEntry.UI.IsOpen("uLotto") || GameEntry.UI.IsOpen("uMagic") || GameEntry.UI.IsOpen("uCardDis") || GameEntry.UI.IsOpen("uBuild") || GameEntry.UI.IsOpen("uMessage") || GameEntry.UI.IsOpen("uMessageBoss") || GameEntry.UI.IsOpen("uMessageAssets") || GameEntry.UI.IsOpen("uFinish") || GameEntry.UI.IsOpen("uConfig") || GameEntry.UI.IsOpen("uHelp") || GameEntry.UI.IsOpen("uSave") || GameEntry.UI.IsOpen("uLoad"))
                        return false;
                    // These are the same two panels the GameMenuPanels claim takes over. Excluding
                    // them here keeps the two claims from both matching.
                    var panels = Traverse.Create(uGame.Instance).Field("pSetPlane").GetValue<Transform[]>();
                    if (panels != null && ((panels.Length > 0 && panels[0].gameObject.activeSelf) || (panels.Length > 1 && panels[1].gameObject.activeSelf)))
                        return false;
                    var help = Traverse.Create(uGame.Instance).Field("HelpPanel").GetValue<Transform>();
                    if (help != null && help.gameObject.activeSelf) return false;
                    var staff = BattleMgr.Instance?.GetUIStaff();
                    // A null staff, such as when BattleMgr.Instance is missing, also makes the
                    // claim fail.
                    if (staff == null || staff.iStep != BattleBaseInfo.eStepType.sShowButton) return false;
                    // iNowSelectArrow values of -1 and above belong to JunctionSelect. Only values
                    // below -1 count as button bar mode here.
                    return uGame.Instance.iNowSelectArrow < -1;
                },
                (type, state, p, v1, v2) => {
                    var isCancel = type == eTouchType.Back;
                    var isCancelKey = state == eJoyType.Up || state == eJoyType.Down;
                    // bSelectCard is read through Traverse on each event. While it is set, Up/Down
                    // and Back work on the card selection instead of the buttons.
                    var hasCard = Traverse.Create(uGame.Instance).Field("bSelectCard").GetValue<bool>();
                    // 方向键 → 导航按钮
                    if ((type == eTouchType.Up || type == eTouchType.Down) && isCancelKey)
                    {
                        // With a card selected, an arrow key is sent to uGame as Back so the game
                        // cancels the selection. Otherwise Down moves one button forward and Up
                        // moves one back.
                        if (hasCard) { uGame.Instance.CheckTouchEvent(eTouchType.Back, state, p, v1, v2); return true; }
                        else { GameHandler.NavigateButton(state == eJoyType.Down ? 1 : -1); return true; }
                    }
                    // 选卡时 → 交给游戏处理（取消卡牌选择等）
                    if (isCancel && hasCard)
                    {
                        // Back while a card is selected is passed to uGame unchanged, so the game
                        // decides whether this confirms or cancels.
                        uGame.Instance.CheckTouchEvent(type, state, p, v1, v2);
                        // 取消后清除选中项，避免后续按 Enter 触发第一个按钮
                        if (state == eJoyType.Escape)
                        {
                            // After Escape, the EventSystem selection is cleared so a later Enter
                            // cannot press whichever button Unity still has selected.
                            var es = UnityEngine.EventSystems.EventSystem.current;
                            if (es != null) es.SetSelectedGameObject(null);
                        }
                        return true;
                    }
                    // Enter 键 → 确认当前按钮
                    if (isCancel && GameHandler.IsNavActive && state == eJoyType.Enter && GameHandler.ExecuteButton())
                        return true;
                    // Anything not handled above falls through to lower claims and then to the
                    // game.
                    return false;
                });

            // 分支选择（iNowSelectArrow >= -1 时）
            InputFocusManager.Register("JunctionSelect", 1300,
                () => uGame.Instance != null && uGame.Instance.iNowSelectArrow >= -1,
                (type, state, p, v1, v2) => {
                    // At a junction, Back events and any event whose state is Up or Down go to
                    // uGame. All other input falls through.
                    var fwd = type == eTouchType.Back;
                    var confirm = state == eJoyType.Up || state == eJoyType.Down;
                    if (confirm || fwd)
                    {
                        uGame.Instance.CheckTouchEvent(type, state, p, v1, v2);
                        return true;
                    }
                    return false;
                });

            // uGuide 引导对话
            InputFocusManager.Register("GuideWaiting", 1200,
                () => GameEntry.UI.IsOpen("uGuide") && uGuide.Instance != null && uGuide.Instance.IsWait(),
                (type, state, p, v1, v2) => {
                    // In the waiting guide dialog, arrows go to uCardUse when it is open, and Back
                    // goes to the guide. Everything else is swallowed.
                    var fwd = type == eTouchType.Up || type == eTouchType.Down;
                    var isEnter = type == eTouchType.Back;
                    if (!fwd && !isEnter) return true; // 其他按键静默
                    // 引导等待时，方向键/手柄摇杆对 uCardUse 有效
                    if (fwd && GameEntry.UI.IsOpen("uCardUse"))
                    {
                        // This arrow routing is needed because this claim outranks the CardUse
                        // claim, so uCardUse would otherwise never see arrows while a guide waits.
                        uCardUse.Instance.CheckTouchEvent(type, state, p, v1, v2);
                        return true;
                    }
                    if (isEnter) uGuide.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true; // 消费所有其他输入
                });

            // uCardUse 卡牌使用选择
            InputFocusManager.Register("CardUse", 1100,
                () => GameEntry.UI.IsOpen("uCardUse"),
                (type, state, p, v1, v2) => {
                    // Back is forwarded here too, so Enter and Escape reach the card-use screen.
                    // The guide claim above only forwards arrows to it.
                    var fwd = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
                    if (fwd) uCardUse.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true; // 消费输入
                });

            // Popup 弹窗（确认/选择）
            InputFocusManager.Register("Popup", 1000,
                () => GameEntry.UI.IsOpen("uPopupGame") || GameEntry.UI.IsOpen("uPopup"),
                (type, state, p, v1, v2) => {
                    // Popups get no forwarding at all: every input is consumed so that nothing
                    // reaches the game behind the popup.
                    return true;
                });

            // Save/Load 界面（两个按钮焦点切换 + 确认/取消）
            InputFocusManager.Register("Save", 1050,
                () => GameEntry.UI.IsOpen("uSave") || GameEntry.UI.IsOpen("uLoad"),
                (type, state, p, v1, v2) => {
                    // Save and Load rank above Popup, so they are checked before it. Escape always
                    // cancels. Enter acts on the focused virtual button. Up/Down with an Up/Down
                    // state switch the focus.
                    var isCancel = type == eTouchType.Back;
                    var isNav = type == eTouchType.Up || type == eTouchType.Down;
                    if (isCancel)
                    {
                        // On the save screen, cancel calls uSave directly and speaks a
                        // confirmation. On the load screen, the Escape event is passed through.
                        if (state == eJoyType.Escape)
                        {
                            if (GameEntry.UI.IsOpen("uSave") && uSave.Instance != null)
                            { uSave.Instance.OnCloseUIClickBack(); Tolk.Output(Loc.Get("save_cancelled"), true); }
                            else if (GameEntry.UI.IsOpen("uLoad") && uLoad.Instance != null)
                                uLoad.Instance.CheckTouchEvent(type, state, p, v1, v2);
                        }
                        else if (state == eJoyType.Enter || state == eJoyType.Enter)
                        {
                            // While PopupHandler blocks Enter, the Enter press is swallowed
                            // without acting on either button.
                            if (PopupHandler.IsBlockingEnter) return true;
                            // With focus on cancel, Enter behaves like Escape. For Load, a
                            // synthetic Back/Escape event is sent, because Load is closed through
                            // its own input handler.
                            if (_saveFocusOnCancel)
                            {
                                if (GameEntry.UI.IsOpen("uSave") && uSave.Instance != null)
                                { uSave.Instance.OnCloseUIClickBack(); Tolk.Output(Loc.Get("save_cancelled"), true); }
                                else if (GameEntry.UI.IsOpen("uLoad") && uLoad.Instance != null)
                                    uLoad.Instance.CheckTouchEvent(eTouchType.Back, eJoyType.Escape, p, v1, v2);
                            }
                            else
                            {
                                if (GameEntry.UI.IsOpen("uSave") && uSave.Instance != null)
                                { uSave.Instance.OnClickSave(); Tolk.Output(Loc.Get("save_confirmed"), true); }
                                else if (GameEntry.UI.IsOpen("uLoad") && uLoad.Instance != null)
                                    uLoad.Instance.CheckTouchEvent(type, state, p, v1, v2);
                            }
                        }
                    }
                    else if (isNav)
                    {
                        // Only joystick-state Up/Down toggle the focus. Two presses return to the
                        // starting button. Other Up/Down events go to uLoad if it is open and are
                        // otherwise swallowed.
                        if (state is eJoyType.Up or eJoyType.Down)
                        {
                            _saveFocusOnCancel = !_saveFocusOnCancel;
                            Tolk.Output(_saveFocusOnCancel ? Loc.Get("save_btn_cancel") : Loc.Get("save_btn_confirm"), true);
                        }
                        else if (GameEntry.UI.IsOpen("uLoad") && uLoad.Instance != null)
                            uLoad.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    }
                    return true; // 消费输入
                });

            // Help 说明页
            InputFocusManager.Register("Help", 900,
                () => GameEntry.UI.IsOpen("uHelp"),
                (type, state, p, v1, v2) => {
                    var isKey = type == eTouchType.Up || type == eTouchType.Down;
                    var isEscape = type == eTouchType.Back;
                    // Help forwards arrows and Back and returns false for other types, so those
                    // can still reach lower claims such as DefaultBattle.
                    if (!isKey && !isEscape) return false;
                    uHelp.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            // Config 设置页
            InputFocusManager.Register("Config", 800,
                () => GameEntry.UI.IsOpen("uConfig"),
                (type, state, p, v1, v2) => {
                    var isKey = type == eTouchType.Up || type == eTouchType.Down;
                    // Config takes only Up/Down. Back falls through to lower claims and the game.
                    if (!isKey) return false;
                    uConfig.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            // uStock 股票交易界面
            InputFocusManager.Register("Stock", 700,
                () => GameEntry.UI.IsOpen("uStock"),
                (type, state, p, v1, v2) => {
                    // Stock and Bank follow the same pattern as the shop claims: Up, Down and Back
                    // go to the screen, and every input is consumed.
                    var fwd = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
                    if (fwd) uStock.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true; // 消费输入
                });

            // uBank 银行界面
            InputFocusManager.Register("Bank", 600,
                () => GameEntry.UI.IsOpen("uBank"),
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
                    if (fwd) uBank.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true; // 消费输入
                });

            // uMessageAssets 资产结算
            InputFocusManager.Register("MessageAssets", 550,
                () => GameEntry.UI.IsOpen("uMessageAssets"),
                (type, state, p, v1, v2) => {
                    // The message screens (assets, message, boss message) and Finish forward only
                    // Up/Down and let Back fall through to lower claims and the game.
                    var isKey = type == eTouchType.Up || type == eTouchType.Down;
                    if (!isKey) return false;
                    uMessageAssets.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            // uMessage 消息弹窗
            InputFocusManager.Register("Message", 500,
                () => GameEntry.UI.IsOpen("uMessage"),
                (type, state, p, v1, v2) => {
                    var isKey = type == eTouchType.Up || type == eTouchType.Down;
                    if (!isKey) return false;
                    uMessage.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            // uMessageBoss 地主消息弹窗
            InputFocusManager.Register("MessageBoss", 490,
                () => GameEntry.UI.IsOpen("uMessageBoss"),
                (type, state, p, v1, v2) => {
                    var isKey = type == eTouchType.Up || type == eTouchType.Down;
                    if (!isKey) return false;
                    uMessageBoss.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            // uFinish 游戏结束
            InputFocusManager.Register("Finish", 400,
                () => GameEntry.UI.IsOpen("uFinish"),
                (type, state, p, v1, v2) => {
                    var isKey = type == eTouchType.Up || type == eTouchType.Down;
                    if (!isKey) return false;
                    uFinish.Instance.CheckTouchEvent(type, state, p, v1, v2);
                    return true;
                });

            // uGame 面板子系统（地图点击菜单）
            InputFocusManager.Register("GameMenuPanels", 300,
                () => {
                    if (uGame.Instance == null) return false;
                    var help = Traverse.Create(uGame.Instance).Field("HelpPanel").GetValue<Transform>();
                    // The help panel is checked first, so the claim holds even when neither menu
                    // panel is active.
                    if (help != null && help.gameObject.activeSelf) return true;
                    var panels = Traverse.Create(uGame.Instance).Field("pSetPlane").GetValue<Transform[]>();
                    if (panels == null) return false;
                    // Only the first two entries of pSetPlane count. A shorter array is handled by
                    // the length checks, and an empty one yields false.
                    return ((panels.Length > 0 && panels[0].gameObject.activeSelf) || (panels.Length > 1 && panels[1].gameObject.activeSelf));
                },
                (type, state, p, v1, v2) => {
                    var fwd = type == eTouchType.Up || type == eTouchType.Down;
                    var isEscape = type == eTouchType.Back;
                    // With help showing, arrows go to uGame, where the CheckTouchEvent prefix
                    // turns Left/Right into page turns. Back with Escape hides the panel. All
                    // other input is swallowed.
                    var help = Traverse.Create(uGame.Instance).Field("HelpPanel").GetValue<Transform>();
                    if (help != null && help.gameObject.activeSelf) {
                        if (fwd)
                            uGame.Instance.CheckTouchEvent(type, state, p, v1, v2);
                        else if (isEscape && state == eJoyType.Escape)
                            help.gameObject.SetActive(false);
                        return true;
                    }
                    // With a menu panel open, arrows go to uGame and other types fall through.
                    if (fwd) { uGame.Instance.CheckTouchEvent(type, state, p, v1, v2); return true; }
                    return false;
                });

            // 默认战斗按键处理（最低优先级）
            InputFocusManager.Register("DefaultBattle", 100,
                () => BattleMgr.Instance != null,
                (type, state, p, v1, v2) => {
                    // Left steps back through the browse cycle, wrapping from the first entry to
                    // the last.
                    if (state == eJoyType.Left) // left
                    {
                        var t1 = GetBrowseTotal();
                        if (t1 > 0)
                        {
                            // Adding t1 before the modulo keeps the result non-negative. For
                            // example, with 4 players t1 is 5, and index 0 becomes (0 - 1 + 5) % 5
                            // = 4, the summary slot.
                            _browseIndex = (_browseIndex - 1 + t1) % t1;
                            AnnounceBrowseItem(_browseIndex);
                        }
                        return true; // 消费输入，不转发给游戏（避免地图点击）
                    }
                    if (state == eJoyType.Right) // right
                    {
                        var t2 = GetBrowseTotal();
                        if (t2 > 0)
                        {
                            // Right wraps from the summary slot back to the first player: with t2
                            // = 5, index 4 becomes 0.
                            _browseIndex = (_browseIndex + 1) % t2;
                            AnnounceBrowseItem(_browseIndex);
                        }
                        return true; // 消费输入，不转发给游戏（避免地图点击）
                    }
                    // If the player count shrinks, a stale _browseIndex stays in range:
                    // AnnounceBrowseItem treats any index at or past the player count as the
                    // summary, and the next step's modulo brings it back into range.
                    return false; // 让其他按键穿透
                });
        }

        // ====================================================================
        //  uGame 菜单补丁 — 播报面板、帮助页与选中项
        // ====================================================================

        [HarmonyPatch(typeof(uGame), "SetPanelShow")]
        [HarmonyPrefix]
        private static void uGame_SetPanelShow_Prefix(int i, bool show)
        {
            // Both remembered selections are reset on every show or hide, so the first
            // SetSelectMenu afterwards announces the selected button even when its index equals
            // the one spoken before.
            _lastSet1 = -2;
            _lastSet2 = -2;
            // Hiding a panel only resets state. Showing speaks the panel name, with panel 0 as
            // info and any other index as system.
            if (!show) return;
            // 面板打开 — 报告面板名
            var label = i == 0 ? Loc.Get("battle_menu_info") : Loc.Get("battle_menu_system");
            DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", $"面板{i}打开");
            Tolk.Output(label, true);
        }

        [HarmonyPatch(typeof(uGame), "OnClickHelpShow")]
        [HarmonyPostfix]
        private static void uGame_OnClickHelpShow_Postfix(uGame __instance)
        {
            // Opening help always starts at page 1 and speaks it with the panel label. Later pages
            // are spoken without that label by the CheckTouchEvent prefix.
            _helpIndex = 0;
            var text = GetHelpText(__instance, 0);
            Tolk.Output(Loc.Get("battle_help_panel", text), true);
        }

        [HarmonyPatch(typeof(uGame), "CheckTouchEvent")]
        [HarmonyPrefix]
        private static bool uGame_CheckTouchEvent_Prefix(uGame __instance, eJoyType state)
        {
            var help = Traverse.Create(__instance).Field("HelpPanel").GetValue<Transform>();
            // With no help panel or an inactive one, uGame handles input as usual.
            if (help == null || !help.gameObject.activeSelf) return true;

            if (state == eJoyType.Left)
            {
                // Left stops at page 1 and does not wrap. It re-speaks the first page when already
                // there. Returning false skips uGame's own handling of the key.
                _helpIndex = Math.Max(0, _helpIndex - 1);
                var prevText = GetHelpText(__instance, _helpIndex);
                Tolk.Output(prevText, true);
                return false;
            }
            if (state == eJoyType.Right)
            {
                // Right stops at the last page (index 18, which reads Txt19) and re-speaks it when
                // already there.
                _helpIndex = Math.Min(18, _helpIndex + 1);
                var nextText = GetHelpText(__instance, _helpIndex);
                Tolk.Output(nextText, true);
                return false;
            }
            return true;
        }

        private static string GetHelpText(uGame instance, int index)
        {
            // Page text comes from the child Help/Txt{index+1}. A missing AssetTransf, child or
            // Text component gives an empty string.
            var txt = instance.AssetTransf?.Find("Help/Txt" + (index + 1))?.GetComponent<Text>()?.text ?? "";
            // Txt1 中的 "星期" 是游戏 UI 占位符，替换为当前星期名
            if (index == 0 && txt.Contains("星期") && BattleMgr.Instance != null)
            {
                var d = BattleMgr.Instance.GetNowDay();
                // The day number maps to one of seven consecutive text ids starting at 51. For
                // example, day 1 gives 51, day 7 gives 57, and day 9 gives 51 + (8 % 7) = 52.
                var dayName = DataManager.Instance.GetText(51 + ((d - 1) % 7));
                txt = txt.Replace("星期", dayName);
            }
            return txt;
        }

        /// <summary>
        /// 报告基本游戏信息（天数/星期/物价）。
        /// </summary>
        public static void AnnounceBaseData()
        {
            // Produces the same summary text as the browse cycle's last slot, but can be called on
            // its own, for example from a key binding elsewhere.
            if (BattleMgr.Instance == null) return;
            var d = BattleMgr.Instance.GetNowDay();
            var dayName = DataManager.Instance.GetText(51 + ((d - 1) % 7));
            var price = BattleMgr.Instance.iPrice;
            var info = Loc.Get("battle_base_data", d, dayName, price);
            DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", $"Z键进程信息: {info}");
            Tolk.Output(info, true);
        }

        [HarmonyPatch(typeof(uGame), "SetSelectMenu")]
        [HarmonyPostfix]
        private static void uGame_SetSelectMenu_Postfix(uGame __instance)
        {
            // Both selection indexes are read through Traverse after uGame updates them. A
            // negative value means that panel has nothing selected.
            var s1 = Traverse.Create(__instance).Field("iSelectSet1").GetValue<int>();
            var s2 = Traverse.Create(__instance).Field("iSelectSet2").GetValue<int>();

            // Panel 0 is checked first. When it has changed, the method announces it and returns,
            // so panel 1 is not spoken on the same call.
            if (s1 >= 0 && s1 != _lastSet1)
            {
                _lastSet1 = s1;
                var btns = Traverse.Create(__instance).Field("pSetBtn1").GetValue<Button[]>();
                // The remembered index is stored before this bounds check, so an out-of-range or
                // unlabeled button is skipped silently and not retried until the index changes.
                if (btns == null || s1 >= btns.Length) return;
                var label = GetMenuBtnLabel(btns[s1].gameObject);
                if (string.IsNullOrEmpty(label)) return;
                DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", $"面板0选中[{s1}]: {label}");
                Tolk.Output(label, true);
                return;
            }
            // Panel 1 gets the same treatment: announce only a new, non-negative selection that
            // has a label.
            if (s2 >= 0 && s2 != _lastSet2)
            {
                _lastSet2 = s2;
                var btns = Traverse.Create(__instance).Field("pSetBtn2").GetValue<Button[]>();
                if (btns == null || s2 >= btns.Length) return;
                var label = GetMenuBtnLabel(btns[s2].gameObject);
                if (string.IsNullOrEmpty(label)) return;
                DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", $"面板1选中[{s2}]: {label}");
                Tolk.Output(label, true);
            }
        }

        // ====================================================================
        //  BattleScene.CheckTouchEvent 补丁 — 输入先交给 InputFocusManager 分发
        // ====================================================================

        public static void PatchBattleScene(Harmony harmony)
        {
            // The type is looked up by name, so this patch is resolved at runtime. If the lookup
            // fails, the method logs and returns without patching, and no claim ever receives
            // battle input.
            var targetMethod = AccessTools.Method("BattleScene:CheckTouchEvent");
            if (targetMethod == null)
            {
                DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", "BattleScene.CheckTouchEvent 未找到，跳过补丁");
                return;
            }
            // The prefix is private, so it has to be found with NonPublic | Static binding flags.
            // Harmony matches its parameters to the target by name.
            var prefix = new HarmonyMethod(typeof(BattleMenuHandler).GetMethod(
                nameof(BattleScene_CheckTouchEvent_Prefix),
                System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static));
            harmony.Patch(targetMethod, prefix: prefix);
            DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", "BattleScene.CheckTouchEvent 补丁已应用");
        }

        /// <summary>
        /// Runs before the game's BattleScene.CheckTouchEvent. Returning false makes Harmony skip
        /// the original method.
        /// </summary>
        private static bool BattleScene_CheckTouchEvent_Prefix(eTouchType type, bool bui, eJoyType state, int p, float value1, float value2)
        {
            // 仅记录 Up/Down/Back 用于调试
            var log = type == eTouchType.Up || type == eTouchType.Down || type == eTouchType.Back;
            if (log) DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", $"BattleScene_CTE: type={type} state={state}");
            // ---------- Tap 类型的 Escape/Enter 静默吞掉 ----------
            if (type == eTouchType.Tap)
            {
                // Escape and Enter arriving as Tap events are dropped before dispatch, so they
                // never reach any claim or the game.
                if (state is eJoyType.Escape or eJoyType.Enter) return false;
            }

            // ---------- InputFocusManager dispatch ----------
            if (InputFocusManager.Dispatch(type, state, p, value1, value2))
                return false;

            // Runs only when every claim declined or none matched, so the game handles the input
            // itself.
            return true; // 未被任何 claim 处理，继续走原生
        }

        // ====================================================================
        //  浏览模式 Tab 切换 辅助方法
        // ====================================================================

        private static int GetBrowseTotal()
        {
            // Counts the non-null entries in pStaff and adds one slot for the summary. For
            // example, four players plus one empty slot give 5. A missing BattleMgr or pStaff
            // gives 0, which turns Left/Right into no-ops.
            if (BattleMgr.Instance?.pStaff == null) return 0;
            var count = 0;
            foreach (var staff in BattleMgr.Instance.pStaff)
                if (staff != null) count++;
            return count + 1;
        }

        private static void AnnounceBrowseItem(int index)
        {
            if (BattleMgr.Instance?.pStaff == null) return;
            // The list is rebuilt on each call with nulls skipped, so indexes line up with the
            // count from GetBrowseTotal.
            var players = new System.Collections.Generic.List<BattleBaseInfo>();
            foreach (var staff in BattleMgr.Instance.pStaff)
                if (staff != null) players.Add(staff);

            if (index < players.Count)
            {
                var p = players[index];
                // A null card bag counts as zero cards.
                var cardCount = p.pNowCardBagList != null ? p.pNowCardBagList.Count : 0;
                var pos = p.iPos;
                var gridName = GetGridNamePublic(pos);
                var teamName = GetTeamName(p.iGroup);
                // An empty team name, returned for groups outside 1 to 4, selects the message
                // format without the team field.
                var info = teamName.Length > 0
                    ? Loc.Get("battle_browse_player_team", MenuUtils.FormatStaffName(p), p.iNowMoney, p.iNowBank, cardCount, pos, gridName, teamName)
                    : Loc.Get("battle_browse_player", MenuUtils.FormatStaffName(p), p.iNowMoney, p.iNowBank, cardCount, pos, gridName);
                DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", $"浏览玩家[{index}]: {info}");
                Tolk.Output(info, true);
            }
            else
            {
                // Any index at or past the player count reads the day, weekday and price, the same
                // text AnnounceBaseData produces.
                var d = BattleMgr.Instance.GetNowDay();
                var dayName = DataManager.Instance.GetText(51 + ((d - 1) % 7));
                var price = BattleMgr.Instance.iPrice;
                var info = Loc.Get("battle_base_data", d, dayName, price);
                DebugLogger.Log(LogCategory.Handler, "BattleMenuHandler", $"浏览进程信息: {info}");
                Tolk.Output(info, true);
            }
        }

        private static string GetGridName(int pos)
            => GetGridNamePublic(pos);

        private static string GetTeamName(int group) // 队伍 ID（1=blue,2=red,3=yellow,4=green）
        {
            switch (group)
            {
                case 1: return Loc.Get("team_blue");
                case 2: return Loc.Get("team_red");
                case 3: return Loc.Get("team_yellow");
                case 4: return Loc.Get("team_green");
                // The empty string is what the caller tests to decide between the team and no-team
                // formats.
                default: return "";
            }
        }

        public static string GetGridNamePublic(int pos)
        {
            // Without BattleMgr.Base, every position is reported as unknown.
            if (BattleMgr.Base == null) return Loc.Get("grid_unknown");
            var gridType = BattleMgr.Base.GetGridType(pos, true);
            // 土地/地产 — 使用街道实际名称
            if (gridType is BattleMgr.eGridType.sStreet or BattleMgr.eGridType.sBuilding)
            {
                // For street and building squares, the type value indexes the street list. If the
                // index is out of range or the list is missing, the method falls through to the
                // switch, which has no street case and so returns grid_unknown.
                var idx = BattleMgr.Base.GetGridTypeValue(pos, true);
                var streets = BattleMgr.Base.GetStreetList();
                if (streets != null && idx >= 0 && idx < streets.Length)
                    return streets[idx].GetName();
            }
            // 其他格子类型
            return gridType switch
            {
                BattleMgr.eGridType.sBank => Loc.Get("grid_bank"),
                BattleMgr.eGridType.sLetout => Loc.Get("grid_letou"),
                BattleMgr.eGridType.sCard => Loc.Get("grid_card"),
                BattleMgr.eGridType.sRandom => Loc.Get("grid_move"),
                BattleMgr.eGridType.sRandomBuilding => Loc.Get("grid_move"),
                BattleMgr.eGridType.sPrison => Loc.Get("grid_prison"),
                BattleMgr.eGridType.sHospital => Loc.Get("grid_hospital"),
                BattleMgr.eGridType.sBonus => Loc.Get("grid_bonus"),
                BattleMgr.eGridType.sCharge => Loc.Get("grid_fine"),
                BattleMgr.eGridType.sCardAdd => Loc.Get("grid_get_card"),
                BattleMgr.eGridType.sShop => Loc.Get("grid_shop"),
                BattleMgr.eGridType.sMagic => Loc.Get("grid_magic"),
                BattleMgr.eGridType.sNews => Loc.Get("grid_news"),
                BattleMgr.eGridType.sMiniGame => Loc.Get("grid_minigame"),
                BattleMgr.eGridType.sTrap => Loc.Get("grid_trap"),
                BattleMgr.eGridType.sBomb => Loc.Get("grid_trap"),
                _ => Loc.Get("grid_unknown"),
            };
        }

        private static string GetMenuBtnLabel(GameObject go)
        {
            // 按钮的 Hint/hint/Text 常带提示文字，优先使用
            var hintTransform = go.transform.Find("tHighlighted/Hint/hint/Text");
            // The highlighted hint text wins when it exists and is non-empty. Otherwise the label
            // comes from MenuUtils.GetButtonLabel.
            if (hintTransform != null)
            {
                var hintText = hintTransform.GetComponent<Text>()?.text;
                if (!string.IsNullOrEmpty(hintText)) return hintText;
            }
            return MenuUtils.GetButtonLabel(go);
        }
    }
}
