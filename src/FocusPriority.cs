namespace Richman11Accessibility
{
    /// <summary>
    /// Focus priority levels for the FocusStack.
    /// Higher values are checked first when finding the top-priority handler.
    /// </summary>
    public static class FocusPriority
    {
        /// <summary>
        /// Values are only compared by magnitude, so gaps of 100 leave room to insert new levels
        /// between existing ones.
        /// </summary>
        public const int MapBrowse = 2200;      // map landmark browsing (highest — visual browse mode)
        public const int MiniGameActive = 2100;  // 小游戏中（4个UI同时Open）
        public const int MiniGameResult = 2000;  // 小游戏结算
        public const int StockTrade = 1900;      // 股票交易中（需在交易行情时抢占）
        public const int Store = 1800;           // 商店购物中（需在ShopNpc对话时抢占）
        public const int Lotto = 1700;           // 18.民间彩票
        public const int Magic = 1600;           // 19.神秘怪人
        public const int ShopNpc = 1500;         // 地图商店交互
        public const int ButtonNav = 1400;       // 无头按钮导航
        public const int JunctionSelect = 1300;  // 道路分支选择
        public const int GuideWaiting = 1200;    // 等待引导键
        public const int CardUse = 1100;         // 道具使用
        public const int Popup = 1000;           // 选择/确认弹窗
        /// <summary>
        /// Save is 1050, above Popup at 1000 and below CardUse at 1100, so it is checked ahead of
        /// popups despite appearing after Popup here.
        /// </summary>
        public const int Save = 1050;            // 存档界面（需要在A按钮抢占前捕获）
        public const int Help = 900;             // 帮助界面
        public const int Config = 800;           // 设置界面
        public const int Stock = 700;            // 股票界面
        public const int Bank = 600;             // 银行操作
        public const int MessageAssets = 550;    // 资产消息解析中
        public const int Message = 500;          // 消息对话框
        /// <summary>
        /// MessageBoss at 490 sits between Message (500) and Finish (400), so it wins only when no
        /// Message handler is active.
        /// </summary>
        public const int MessageBoss = 490;      // 领导按钮（需要在 Message 之后才抢到，在 Finish 之前）
        public const int Finish = 400;           // 游戏结束
        public const int GameMenuPanels = 300;   // 设置/帮助/玩家列表 (GameMenuUI子面板)
        public const int CardBrowse = 200;       // 浏览牌堆
        public const int DefaultBattle = 100;    // 默认战斗模式
    }
}
