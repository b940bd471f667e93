/*
 * Provides a debug menu that cycles through mini-games 1 to 4 and opens the chosen one directly.
 * The constructor stores the newest instance as Instance, which IsMenuOpen reads for other
 * handlers. ToggleMenu, the Navigate methods and Launch are called from outside and only change
 * and announce the menu state. Launch closes the menu before calling Open on the battle's
 * mini-game.
 */
using HarmonyLib;
using UnityEngine;

namespace Richman11Accessibility
{
    /// <summary>
    /// 小游戏调试菜单处理器
    /// 上下键选择，回车直接进入对应小游戏
    /// </summary>
    public class MiniTestHandler
    {
        // === 单例 ===
        public static MiniTestHandler Instance { get; private set; }

        /// <summary>菜单是否正在显示（供其他 Handler 判断）</summary>
        public static bool IsMenuOpen => Instance != null && Instance._menuOpen;

        // === 菜单状态 ===
        private bool _menuOpen = false;
        /// <summary>
        /// The selection is one-based because it is passed straight to Minigame_GetName and
        /// MiniGame.Open as the game number.
        /// </summary>
        private int _selectedIndex = 1;

        // === 构造函数 ===
        public MiniTestHandler()
        {
            // Each new construction replaces this reference, so IsMenuOpen reflects only the
            // newest instance's state.
            Instance = this;
            DebugLogger.Log(LogCategory.Handler, "MiniTestHandler", "initialized");
        }

        /// <summary>切换菜单显示/隐藏</summary>
        public void ToggleMenu()
        {
            // 只在 BattleMgr 存在且游戏未进行中时可用
            if (BattleMgr.Instance == null || BattleMgr.MiniGame == null || BattleMgr.MiniGame.bUse)
            {
                // While BattleMgr or its mini-game is missing, or bUse is set, the menu state does
                // not change. This holds even when the menu is already open; only the unavailable
                // message is spoken.
                Tolk.Output(Loc.Get("minitest.unavailable"));
                return;
            }

            if (_menuOpen)
            {
                CloseMenu();
            }
            else
            {
                OpenMenu();
            }
        }

        /// <summary>打开菜单并播报</summary>
        private void OpenMenu()
        {
            _menuOpen = true;
            // Each opening restarts at game 1 rather than at the last choice.
            _selectedIndex = 1;
            Tolk.Output(Loc.Get("minitest.open"));
            AnnounceSelected();
        }

        /// <summary>关闭菜单</summary>
        public void CloseMenu()
        {
            _menuOpen = false;
            Tolk.Output(Loc.Get("minitest.close"));
        }

        /// <summary>方向上：循环向上，1 之前回到 4</summary>
        public void NavigateUp()
        {
            _selectedIndex--;
            if (_selectedIndex < 1) _selectedIndex = 4;
            AnnounceSelected();
        }

        /// <summary>方向下：循环向下，4 之后回到 1</summary>
        public void NavigateDown()
        {
            _selectedIndex++;
            if (_selectedIndex > 4) _selectedIndex = 1;
            AnnounceSelected();
        }

        /// <summary>回车：直接进入选中小游戏</summary>
        public void Launch()
        {
            // Launch does not repeat ToggleMenu's availability check, so BattleMgr.MiniGame must
            // be non-null when it is called. The menu is marked closed without speaking the close
            // message, and the launch message replaces it.
            string name = DataManager.Instance.Minigame_GetName(_selectedIndex);
            _menuOpen = false;
            Tolk.Output(Loc.Get("minitest.launch", name));
            DebugLogger.Log(LogCategory.Handler, "MiniTestHandler",
                $"Launching MiniGame{_selectedIndex}: {name}");

            // 直接调用游戏 Open
            BattleMgr.MiniGame.Open(_selectedIndex, 0);
        }

        /// <summary>播报当前选中项</summary>
        private void AnnounceSelected()
        {
            string name = DataManager.Instance.Minigame_GetName(_selectedIndex);
            Tolk.Output(Loc.Get("minitest.select", _selectedIndex, name));
        }
    }
}
