/*
 * Looks up user-facing text by short string keys in one of four language tables. The static
 * constructor fills the tables once: Init makes one Add call per entry, and after that the tables
 * are only read. Get reads the current language index on every call, so a language change applies
 * to the next lookup without any reload. A key missing from the chosen table falls back to the
 * Chinese table and then to the key itself. The params overload passes that result through
 * string.Format and returns the unformatted template if formatting throws.
 */
using System;
using System.Collections.Generic;

namespace Richman11Accessibility
{
    /// <summary>
    /// A static holder with no instance state. Every member works on the four shared dictionaries
    /// below, which are filled once when the type is first used.
    /// </summary>
    public static class Loc
    {
        // 0=中文 1=English 2=繁體中文 3=日本語，跟随游戏语言
        private static readonly Dictionary<string, string> _zh = new Dictionary<string, string>();
        /// <summary>
        /// English texts. Add only stores a value here when a non-null English string is passed, so
        /// a key can exist in _zh and be absent here.
        /// </summary>
        private static readonly Dictionary<string, string> _en = new Dictionary<string, string>();
        /// <summary>
        /// Texts for language index 2. Add stores to it only when its big5 argument is non-null;
        /// every Add call in Init passes two texts, so this table stays empty and lookups in this
        /// language fall through to _zh.
        /// </summary>
        private static readonly Dictionary<string, string> _big5 = new Dictionary<string, string>();
        /// <summary>
        /// Texts for language index 3. As with _big5, Init never passes a jp argument, so Get
        /// serves the Chinese text for this language.
        /// </summary>
        private static readonly Dictionary<string, string> _jp = new Dictionary<string, string>();

        /// <summary>
        /// The static field initializers run before this body, so the four dictionaries already
        /// exist when Init calls Add. The runtime runs a static constructor once, before the first
        /// member access, so no caller can see a half-filled table.
        /// </summary>
        static Loc() { Init(); }

        /// <summary>
        /// Resolves a key in three steps: the table for the current language, then _zh, then the
        /// key string itself. It never returns null for a non-null key. A null key makes
        /// TryGetValue throw ArgumentNullException, which Get does not catch.
        /// </summary>
        public static string Get(string key)
        {
            // Chosen fresh on each call rather than cached, because DataManager.CurLang can change
            // while the game runs.
            Dictionary<string, string> dict;
            // Only 1, 2 and 3 select a non-Chinese table. Any other value (0, a negative number,
            // 7) lands in default and uses _zh.
            switch (DataManager.CurLang)
            {
                case 1: dict = _en; break;
                case 2: dict = _big5; break;
                case 3: dict = _jp; break;
                default: dict = _zh; break;
            }
            // Worked example: with CurLang 1 and key "auto_on" this returns "Auto mode: on." at
            // once.
            if (dict.TryGetValue(key, out string v)) return v;
            // Worked example: with CurLang 3, "auto_on" is not in the empty _jp table, so this
            // returns "自动模式：开。" from _zh. An unknown key such as "foo" is in neither table and
            // comes back as "foo", so a typo shows up as the raw key instead of an exception.
            return _zh.TryGetValue(key, out string fallback) ? fallback : key;
        }

        /// <summary>
        /// Format variant. A call with only a key binds to the one-argument overload above, because
        /// C# prefers the non-params form. Argument positions match the {n} indexes in the
        /// template, not the order in which placeholders appear in the text.
        /// </summary>
        public static string Get(string key, params object[] args)
        {
            // The lookup runs outside the try, so a null key still throws. Only formatting
            // failures are absorbed.
            string s = Get(key);
            // string.Format throws FormatException when a placeholder index is at least the number
            // of args, or when the braces are malformed. It throws ArgumentNullException when args
            // itself is null. In each case the catch returns the template with its braces intact.
            // Extra arguments are ignored, so passing more values than the template uses is
            // harmless.
            try { return string.Format(s, args); }
            catch { return s; }
        }

        /// <summary>
        /// Registers one key in every table that receives a text. The Chinese text is required and
        /// always stored, because _zh is the fallback for every language. The other languages are
        /// optional, and a null leaves that table without the key.
        /// </summary>
        private static void Add(string key, string zh, string en = null,
            string big5 = null, string jp = null)
        {
            // Indexer assignment, not Dictionary.Add, so a repeated key silently replaces the
            // earlier text instead of throwing. The last registration wins.
            _zh[key] = zh;
            // A later Add for the same key with en null keeps whatever English text an earlier Add
            // stored, because nothing is removed.
            if (en != null) _en[key] = en;
            if (big5 != null) _big5[key] = big5;
            if (jp != null) _jp[key] = jp;
        }

        /// <summary>
        /// Called only from the static constructor. Section comments name the screen each group of
        /// keys serves. Texts with {n} placeholders must be used through the format overload of
        /// Get, or the braces stay in the output.
        /// </summary>
        private static void Init()
        {
            // ===== 主菜单 =====
            Add("main_menu_hint",
                "主菜单。使用上下左右方向键在菜单中浏览，回车键确认，Tab键翻页，Q键退出游戏。",
                "Main menu. Use arrow keys to navigate, Enter to confirm, Tab to flip page, Q to quit.");
            // Plain label with no placeholders.
            Add("main_menu_tab",
                "换一批",
                "Next");

            // ===== GuideModelPanel 新手教学入口 =====
            Add("guide_model_hint",
                "新手教学。左右方向键：选择模式。Enter：确认。Escape：返回。",
                "Tutorial. Left/Right arrows: select mode. Enter: confirm. Escape: back.");

            // ===== SinglePanel 本地模式入口 =====
            Add("single_hint",
                "本地模式。上下方向键：选择。Enter：确认。Escape：返回。",
                "Local mode. Up/Down arrows: select. Enter: confirm. Escape: back.");

            // ===== SinglePanel.EnterState SinglePanelState 游戏模式选择 =====
            Add("single_select",
                "游戏模式选择：方向键选择，Q键返回，{0}",
                "Game mode: arrow keys to select, Q to go back, {0}");

            // ===== BossCreatePanel 创建领主游戏 =====
            Add("boss_create_hint",
                "选择领主。上下方向键：切换领主。空格键：切换难度。Enter：确认。Escape：返回。",
                "Select boss. Up/Down arrows: switch boss. Space: toggle difficulty. Enter: confirm. Escape: back.");

            // ===== MapPanel 地图选择 =====
            Add("map_hint",
                "选择地图。上下左右方向键：切换地图。Q键E键：切换地图类型。Enter：确认。Escape：返回。",
                "Select map. Arrow keys: switch map. Q/E: switch map type. Enter: confirm. Escape: back.");

            // ===== NormalCreatePanel 创建普通游戏 =====
            Add("normal_create_hint",
                "游戏设置。地图：{0}。上下方向键：切换选项。左右方向键：调整数值。Enter：开始游戏。Escape：返回。",
                "Game settings. Map: {0}. Up/Down: switch option. Left/Right: adjust value. Enter: start game. Escape: back.");
            // Both texts start with a colon, so this reads as the second half of a "label: value"
            // pair and only makes sense appended after an option name. For example, "Dice"
            // followed by Get("normal_create_value", 3) gives "Dice: 3".
            Add("normal_create_value",
                "：{0}",
                ": {0}");

            // ===== NetSinglePanel 网络游戏入口 =====
            Add("server_hint",
                "在线模式。上下方向键：选择。Enter：确认。Escape：返回。",
                "Online mode. Up/Down arrows: select. Enter: confirm. Escape: back.");
            // Same shape as server_hint above but a separate key, so the two screens can be worded
            // independently.
            Add("net_single_hint",
                "在线游戏。上下方向键：选择。Enter：确认。Escape：返回。",
                "Online game. Up/Down arrows: select. Enter: confirm. Escape: back.");
            // Arrow keys move across rooms here; Enter joins the selected room.
            Add("internet_hint",
                "联网大厅。上下左右方向键：切换房间。Enter：加入。Escape：返回。",
                "Online lobby. Arrow keys: switch room. Enter: join. Escape: back.");
            // Starts with a comma and has no placeholder, so it is built to fill the {2} slot of
            // internet_room. For example, Get("internet_room", "Room A", 3,
            // Get("internet_locked")) gives "Room A, 3 players, password protected". Passing an
            // empty string for {2} ends the sentence after the player count.
            Add("internet_locked",
                "，有密码",
                ", password protected");
            // Three arguments are required. With only two, string.Format throws and Get returns
            // the raw template.
            Add("internet_room",
                "{0}，{1}人{2}",
                "{0}, {1} players{2}");

            // ===== NetRolePanel 角色选择 =====
            Add("role_hint",
                "角色选择。左右方向键：切换角色。Enter：确认。Escape：取消。",
                "Character select. Left/Right arrows: switch character. Enter: confirm. Escape: cancel.");
            // Parenthesised suffix with no placeholder, to be appended after a character name.
            Add("role_unavailable",
                "（不可选）",
                "(unavailable)");

            // ===== NetCodePanel 设密码/搜索房间 =====
            Add("code_join_hint",
                "加入房间，输入房间号。方向键：切换按钮。Enter：确认。Escape：返回。",
                "Join room, enter room number. Arrow keys: switch button. Enter: confirm. Escape: back.");
            // Unlike the join and search hints, this one adds Space for a random password.
            Add("code_set_hint",
                "设置密码。方向键：切换按钮。Enter：确认。Space：随机密码。Escape：返回。",
                "Set password. Arrow keys: switch button. Enter: confirm. Space: random password. Escape: back.");
            // Wording differs from code_join_hint only in the first phrase.
            Add("code_search_hint",
                "搜索房间，输入房间号。方向键：切换按钮。Enter：确认。Escape：返回。",
                "Search room, enter room number. Arrow keys: switch button. Enter: confirm. Escape: back.");
            // No placeholder, so it can serve as the {0} value of code_input when nothing has been
            // typed yet.
            Add("code_input_empty",
                "空",
                "empty");
            // Worked example: Get("code_input", Get("code_input_empty")) in English yields
            // "Current input: empty".
            Add("code_input",
                "当前输入：{0}",
                "Current input: {0}");
            // One argument: the value being confirmed.
            Add("code_confirm",
                "确认：{0}",
                "Confirm: {0}");
            // The three code_btn_* entries are button captions without placeholders.
            Add("code_btn_delete",
                "删除",
                "Delete");
            // Chinese 全部 here differs from 全选 used by bank_btn_all, though both have the English
            // caption "All".
            Add("code_btn_all",
                "全部",
                "All");
            // Same captions as bank_btn_confirm and stock_btn_confirm, but separate keys, so each
            // panel can be retranslated on its own.
            Add("code_btn_confirm",
                "确认",
                "Confirm");

            // ===== ConfigPanel 设置界面 =====
            Add("config_hint",
                "设置界面。上下方向键：选择项目。左右方向键：调整数值。Escape：关闭。",
                "Settings. Up/Down arrows: select item. Left/Right arrows: adjust value. Escape: close.");

            // ===== RoomNetGameEditPanel 联网房间大厅 =====
            Add("room_edit_hint",
                "房间大厅。左右方向键：选择玩家。Enter：为该玩家选择角色。X键：展开队伍设置。F键：开始游戏。",
                "Room lobby. Left/Right arrows: select player. Enter: choose character. X: team settings. F: start game.");
            // {0} is a player number or name.
            Add("room_player",
                "玩家{0}",
                "Player {0}");
            // {0} is the chosen character.
            Add("room_player_selected",
                "已选：{0}",
                "Selected: {0}");
            // Used where no character has been chosen, in place of the room_player_selected text.
            Add("room_player_none",
                "未选角色",
                "No character");
            // Starts with a full stop, so it is meant to follow a player description as a trailing
            // instruction.
            Add("room_player_nav",
                "。左右方向键：切换玩家。Enter：选择角色。",
                ". Left/Right arrows: switch player. Enter: select character.");
            // Two arguments: {0} is the player and {1} is the current character.
            Add("room_char_select",
                "为玩家{0}选择角色。左右方向键：切换角色。Enter：确认。Escape：返回玩家选择。当前：{1}",
                "Select character for player {0}. Left/Right arrows: switch. Enter: confirm. Escape: back. Current: {1}");
            // Same texts as room_selected but under a different key.
            Add("room_char_chosen",
                "已选择",
                "Selected");
            // Announces the collapsed state. room_setting_unfold below is its counterpart.
            Add("room_setting_fold",
                "队伍设置已折叠。左右方向键：选择角色。X键：展开队伍设置。F键：开始游戏。",
                "Team settings collapsed. Left/Right: select character. X: expand team settings. F: start game.");
            // In this state Q/E change player, and the arrow keys move between options and rows.
            Add("room_setting_unfold",
                "队伍设置已展开。Q键E键：切换玩家。左右方向键：选择选项。上下方向键：切换行。Enter：确认。Escape：折叠。",
                "Team settings expanded. Q/E: switch player. Left/Right: select option. Up/Down: switch row. Enter: confirm. Escape: collapse.");
            // {1} is meant to receive one of the room_color_* words below.
            Add("room_team_color",
                "玩家{0} 队伍颜色：{1}",
                "Player {0} team color: {1}");
            // {1} is meant to receive room_opt_player, room_opt_cpu or room_opt_off.
            Add("room_team_opt",
                "玩家{0} 操作类型：{1}",
                "Player {0} control type: {1}");
            // Paired with room_not_selected as the two state words.
            Add("room_selected",
                "已选择",
                "Selected");
            // Counterpart of room_selected.
            Add("room_not_selected",
                "未选择",
                "Not selected");
            // The room_color_* words are single-character Chinese colour names. The team_* keys
            // further down give the two-character forms.
            Add("room_color_blue",
                "蓝",
                "Blue");
            // Colour name for the {1} slot of room_team_color.
            Add("room_color_red",
                "红",
                "Red");
            // Colour name for the {1} slot of room_team_color.
            Add("room_color_yellow",
                "黄",
                "Yellow");
            // Colour name for the {1} slot of room_team_color.
            Add("room_color_green",
                "绿",
                "Green");
            // English uses "Human" where the Chinese says player.
            Add("room_opt_player",
                "玩家",
                "Human");
            // Option word for the {1} slot of room_team_opt.
            Add("room_opt_cpu",
                "电脑",
                "CPU");
            // Option word for the {1} slot of room_team_opt.
            Add("room_opt_off",
                "关闭",
                "Off");
            // {0} is the name of the player to be removed.
            Add("room_kick_confirm",
                "踢出 {0}？",
                "Kick {0}?");
            // No placeholder; it states the Delete key binding.
            Add("room_kick_hint",
                "Delete键：踢出当前玩家。",
                "Delete: kick current player.");
            // Wraps a name with a marker; the English text uses "(human)".
            Add("room_online_player",
                "{0}（真实玩家）",
                "{0} (human)");

            // ===== HelpPanel 帮助界面 =====
            Add("help_hint",
                "说明界面。Q键E键：切换标签页。上下方向键：滚动内容。Escape：关闭。",
                "Help screen. Q/E: switch tab. Up/Down arrows: scroll. Escape: close.");
            // Both texts end with a separator, the full-width colon in Chinese and ": " in
            // English, so the talent text is appended directly.
            Add("help_talent",
                "天赋：",
                "Talent: ");
            // Same suffix style as help_talent.
            Add("help_skill",
                "技能：",
                "Skill: ");

            // ===== GuideBegin 新手教学开始引导 =====
            Add("guide_enter_next",
                "请按Enter前进。",
                "Press Enter to continue.");
            // The guide_enter_* keys differ only in what Enter does at that step.
            Add("guide_enter_confirm",
                "请按Enter确认。",
                "Press Enter to confirm.");
            // Guide prompt for using a card.
            Add("guide_enter_card",
                "请按Enter使用卡片。",
                "Press Enter to use card.");

            // ===== MessageBoxPanel 确认弹窗 =====
            Add("popup_buttons",
                "当前：{0}。左右键选择按钮，Enter确认。",
                "Current: {0}. Left/Right to select button, Enter to confirm.");
            // For popups with a single button. popup_buttons covers the two-button case and needs
            // the current button as {0}.
            Add("popup_confirm_only",
                "按Enter确认。",
                "Press Enter to confirm.");

            // ===== SaveLoadPanel 存档相关 =====
            Add("load_hint",
                "读取存档。上下方向键：选择存档。Enter：读取。X键：删除。Escape：返回。",
                "Load save. Up/Down arrows: select save. Enter: load. X: delete. Escape: back.");
            // {0} is the map name. This is the only load/save hint that takes an argument.
            Add("save_hint",
                "创建存档。地图：{0}。左右键切换确认和取消，Enter：执行，Escape：取消。",
                "Save game. Map: {0}. Left/Right to switch confirm/cancel, Enter: execute, Escape: cancel.");
            // The save_btn_* texts are the two choices that left/right switch between.
            Add("save_btn_confirm",
                "确认存档",
                "Save");
            // The second save button caption.
            Add("save_btn_cancel",
                "取消",
                "Cancel");
            // Spoken after the save is performed.
            Add("save_confirmed",
                "存档已保存",
                "Game saved");
            // Spoken when the save is cancelled.
            Add("save_cancelled",
                "已取消",
                "Cancelled");

            // ===== BankPanel =====
            Add("bank_hint",
                "银行。现金：{0}。存款：{1}。当前：取款模式。上下左右键选择金额，Space全选，X删除，Enter确认，Escape关闭。",
                "Bank. Cash: {0}. Savings: {1}. Current: withdraw mode. Arrow keys: select amount, Space: all, X: delete, Enter: confirm, Escape: close.");
            // The four mode words fill bank_amount's {0} or bank_confirm's {0}. The short forms
            // suit "Withdraw: 500", and the long forms announce a mode change.
            Add("bank_withdraw",
                "取款模式",
                "Withdraw mode");
            // Long form of the deposit mode word.
            Add("bank_deposit",
                "存款模式",
                "Deposit mode");
            // Short form for the {0} slot of bank_amount or bank_confirm.
            Add("bank_withdraw_short",
                "取款",
                "Withdraw");
            // Short form for the {0} slot of bank_amount or bank_confirm.
            Add("bank_deposit_short",
                "存款",
                "Deposit");
            // Worked example: Get("bank_amount", Get("bank_deposit_short"), 500) gives "Deposit:
            // 500".
            Add("bank_amount",
                "{0}：{1}",
                "{0}: {1}");
            // Same two arguments as bank_amount, with a confirm prefix.
            Add("bank_confirm",
                "确认{0}：{1}",
                "Confirm {0}: {1}");
            // The bank_btn_* entries are keypad button captions without placeholders.
            Add("bank_btn_delete",
                "删除",
                "Delete");
            // Caption for the select-all button.
            Add("bank_btn_all",
                "全选",
                "All");
            // Caption for the confirm button.
            Add("bank_btn_confirm",
                "确认",
                "Confirm");

            // ===== StockPanel =====
            Add("stock_hint",
                "股票界面。上下键选择股票，Enter确认，Escape关闭。",
                "Stock market. Up/Down: select stock, Enter: confirm, Escape: close.");
            // Status words, presumably for the {2} change slot of stock_info; they have no
            // placeholders.
            Add("stock_limit_up",
                "涨停",
                "Limit up");
            // Counterpart of stock_limit_up.
            Add("stock_limit_down",
                "跌停",
                "Limit down");
            // Four arguments, in the order name, price, change, held.
            Add("stock_info",
                "{0}，价格 {1}，涨跌 {2}，持股 {3}",
                "{0}, price {1}, change {2}, held {3}");
            // {0} to {3} match stock_info and {4} adds cash. "Buy mode" is fixed text, so the hint
            // always announces buy mode whatever state the panel is in.
            Add("stock_trade_hint",
                "股票交易。{0}，价格 {1}，涨跌 {2}，持股 {3}，现金 {4}。买入模式。Q和E键切换买卖，方向键选数字，Space全部，X删除，Enter确认，Escape关闭。",
                "Stock trade. {0}, price {1}, change {2}, held {3}, cash {4}. Buy mode. Q/E: switch buy/sell, arrow keys: select digit, Space: all, X: delete, Enter: confirm, Escape: close.");
            // Mode words with no placeholder, for announcing a switch made with Q/E.
            Add("stock_buy_mode",
                "买入模式",
                "Buy mode");
            // Counterpart of stock_buy_mode.
            Add("stock_sell_mode",
                "卖出模式",
                "Sell mode");
            // {0} is the share count being entered.
            Add("stock_amount",
                "数量 {0}",
                "Amount {0}");
            // Same captions as the bank buttons, except that "All" here is 全部.
            Add("stock_btn_delete",
                "删除",
                "Delete");
            // Caption for the all button.
            Add("stock_btn_all",
                "全部",
                "All");
            // Caption for the confirm button.
            Add("stock_btn_confirm",
                "确认",
                "Confirm");
            // {0} is the number of shares.
            Add("stock_buy_success",
                "买入 {0} 股",
                "Bought {0} shares");
            // {0} is the number of shares.
            Add("stock_sell_success",
                "卖出 {0} 股",
                "Sold {0} shares");
            // The stock_fail_* texts take no arguments. Each names one refusal reason, and
            // stock_fail_disabled gives no reason.
            Add("stock_fail_not_turn",
                "无法交易：不是你的回合",
                "Cannot trade: not your turn");
            // Refusal reason: the amount is zero.
            Add("stock_fail_zero",
                "无法交易：数量为0",
                "Cannot trade: amount is 0");
            // Refusal reason for a buy.
            Add("stock_fail_limit_up",
                "无法买入：涨停",
                "Cannot buy: limit up");
            // Refusal reason for a sell.
            Add("stock_fail_limit_down",
                "无法卖出：跌停",
                "Cannot sell: limit down");
            // Refusal reason for a sell.
            Add("stock_fail_no_stock",
                "无法卖出：没有持股",
                "Cannot sell: no shares held");
            // Refusal with no reason given.
            Add("stock_fail_disabled",
                "无法交易",
                "Cannot trade");

            // ===== MessagePanel =====
            Add("message_hint",
                "选手界面。上下键切换玩家，X键查看地产，Escape关闭。",
                "Player info. Up/Down: switch player, X: view properties, Escape: close.");
            // Three arguments, in the order name, total assets, cash.
            Add("message_player",
                "{0}，总资产 {1}，现金 {2}",
                "{0}, total assets {1}, cash {2}");
            // Has the same texts as help_skill, under a separate key.
            Add("message_boss_skill",
                "技能：",
                "Skill: ");
            // {2} sits directly before "X:" with no separator, so the value passed for it must
            // carry its own closing punctuation and space, or be empty.
            Add("message_boss_hint",
                "选手界面。{0}，{1}。{2}X键查看地产，Escape关闭。",
                "Player info. {0}, {1}. {2}X: view properties, Escape: close.");
            // Starts with a comma, so it follows a header such as a player name. For example,
            // "Properties" followed by Get("message_assets_count", 4) gives "Properties, 4 items
            // total."
            Add("message_assets_count",
                "，共 {0} 项。",
                ", {0} items total.");
            // Navigation sentence with no arguments, for reading after the count.
            Add("message_assets_nav",
                "上下键浏览，Escape关闭。",
                "Up/Down to browse, Escape to close.");
            // Three comma-joined fields. The template does not fix what each field holds.
            Add("message_assets_item",
                "{0}，{1}，{2}",
                "{0}, {1}, {2}");

            // ===== MiniMapPanel 总览界面 =====
            Add("minimap_boss_hint",
                "总览界面。{0}。{1}。{2}。胜利条件：{3}。Escape关闭。",
                "Overview. {0}. {1}. {2}. Win condition: {3}. Escape: close.");
            // Needs six arguments, against four for minimap_boss_hint. The win condition is always
            // the last index: {5} here and {3} there.
            Add("minimap_free_hint",
                "总览界面。{0}。{1}。{2}。{3}。{4}。胜利条件：{5}。Escape关闭。",
                "Overview. {0}. {1}. {2}. {3}. {4}. Win condition: {5}. Escape: close.");

            // ===== BattleStatusPanel 手牌浏览 =====
            Add("card_empty",
                "没有手牌。",
                "No cards in hand.");
            // Spoken when leaving card view.
            Add("card_exit",
                "退出手牌浏览。",
                "Exiting card view.");
            // No argument; it refers to the card currently selected.
            Add("card_unusable",
                "本回合不可使用此卡片。",
                "This card cannot be used this turn.");
            // {2} and {3} are joined with no separator, so {3} works as a suffix on {2}. For
            // example, ("2", "5", "Roadblock", "", "desc") gives "Card 2 of 5: Roadblock. desc".
            Add("card_info",
                "第{0}张，共{1}张：{2}{3}。{4}",
                "Card {0} of {1}: {2}{3}. {4}");
            // {0} is how many cards must be discarded and {1} is the current selection.
            Add("card_dis_hint",
                "手牌超出上限，需要弃{0}张牌。当前选中：{1}。左右键切换，Enter弃牌。",
                "Hand limit exceeded, discard {0} card(s). Selected: {1}. Left/Right: switch, Enter: discard.");
            // {0} is the position, {1} is the card, and {2} is the remaining discard count.
            Add("card_dis_select",
                "第{0}张：{1}。还需弃{2}张。",
                "Card {0}: {1}. Discard {2} more.");
            // Spoken once the required number of cards has been discarded.
            Add("card_dis_done",
                "弃牌完成。",
                "Discard complete.");
            // Each card_use_* text takes the card name as {0} and adds the controls for its
            // targeting style.
            Add("card_use_player",
                "{0}。选择目标玩家。左右键切换，Enter确认，Escape取消。",
                "{0}. Select target player. Left/Right: switch, Enter: confirm, Escape: cancel.");
            // Deity selection uses Up/Down, unlike player selection, which uses Left/Right.
            Add("card_use_god",
                "{0}。选择神仙。上下键切换，Enter确认，Escape取消。",
                "{0}. Select deity. Up/Down: switch, Enter: confirm, Escape: cancel.");
            // Card use with no target choice.
            Add("card_use_confirm",
                "{0}。Enter确认，Escape取消。",
                "{0}. Enter: confirm, Escape: cancel.");
            // {1} is the number of selectable tiles. Tab here switches between the two
            // card_use_mode_* values.
            Add("card_use_grid",
                "{0}。地图格子选择，共{1}个可选格子。上下左右键切换，Tab切换朗读模式，Enter确认，Escape取消。",
                "{0}. Select grid, {1} available. Arrow keys: switch, Tab: toggle read mode, Enter: confirm, Escape: cancel.");
            // {0} is what stands on the tile, for example a player name.
            Add("card_use_on_grid",
                "{0}在此",
                "{0} is here");
            // {0} receives card_use_mode_id or card_use_mode_state.
            Add("card_use_mode",
                "朗读模式：{0}。",
                "Read mode: {0}.");
            // Value for the {0} slot of card_use_mode.
            Add("card_use_mode_id",
                "ID优先",
                "ID first");
            // Value for the {0} slot of card_use_mode.
            Add("card_use_mode_state",
                "状态优先",
                "State first");
            // Ownership words for a tile description; card_grid_owner takes the owner name.
            Add("card_grid_no_owner",
                "无主",
                "Unowned");
            // {0} is the owner's name.
            Add("card_grid_owner",
                "{0}所有",
                "Owned by {0}");
            // The card_grid_* building words describe a tile's development, from empty through
            // three levels to a hotel.
            Add("card_grid_hotel",
                "旅馆",
                "Hotel");
            // Building word for an undeveloped tile.
            Add("card_grid_empty",
                "空地",
                "Empty");
            // Building word for a level 1 tile.
            Add("card_grid_lv1",
                "一栋",
                "Level 1");
            // Building word for a level 2 tile.
            Add("card_grid_lv2",
                "二栋",
                "Level 2");
            // Building word for a level 3 tile.
            Add("card_grid_lv3",
                "三栋",
                "Level 3");
            // {0} is the tile id and {1} its description. card_grid_id_only is the form without a
            // description.
            Add("card_grid_id_full",
                "ID {0}：{1}",
                "ID {0}: {1}");
            // Tile id alone, with no description.
            Add("card_grid_id_only",
                "ID {0}",
                "ID {0}");

            // ===== BattleMenuPanel 信息菜单 系统菜单 =====
            Add("battle_menu_info",
                "信息菜单。上下键选择，Enter确认，Escape关闭。",
                "Info menu. Up/Down: select, Enter: confirm, Escape: close.");
            // Same instructions as battle_menu_info, with a different title.
            Add("battle_menu_system",
                "系统菜单。上下键选择，Enter确认，Escape关闭。",
                "System menu. Up/Down: select, Enter: confirm, Escape: close.");
            // {0} is the content placed between the title and the browse controls.
            Add("battle_help_panel",
                "界面指引。{0}。上下键浏览，Escape关闭。",
                "Help panel. {0}. Up/Down: browse, Escape: close.");

            // ===== 浏览和播报类 =====
            Add("battle_base_data",
                "第{0}天，{1}，地价指数{2}。",
                "Day {0}, {1}, land index {2}.");
            // Placeholders appear out of numeric order, but arguments still bind by index: pass
            // name, cash, bank, card count, position, tile as {0} to {5}. For example, a location
            // of "12" and "Bank" is read out before the cash amount.
            Add("battle_browse_player",
                "{0}。位于{4}：{5}。现金：{1}。银行：{2}。手牌：{3}张。",
                "{0}. At {4}: {5}. Cash: {1}. Bank: {2}. Cards: {3}.");
            // Same six arguments as battle_browse_player plus {6} for the team, which fits the
            // team_* words below.
            Add("battle_browse_player_team",
                "{0}。位于{4}：{5}。所属队伍：{6}。现金：{1}。银行：{2}。手牌：{3}张。",
                "{0}. At {4}: {5}. Team: {6}. Cash: {1}. Bank: {2}. Cards: {3}.");
            // The team_* words are the two-character Chinese colour names.
            Add("team_blue", "蓝色", "Blue");
            Add("team_red", "红色", "Red");
            Add("team_yellow", "黄色", "Yellow");
            Add("team_green", "绿色", "Green");
            // grid_* are short tile-type names without punctuation, so they fit inside other
            // sentences; grid_unknown covers an unrecognised type.
            Add("grid_unknown", "未知", "Unknown");
            Add("grid_bank", "银行", "Bank");
            Add("grid_letou", "乐透", "Lottery");
            Add("grid_card", "卡片", "Card");
            Add("grid_move", "传送", "Teleport");
            Add("grid_prison", "监狱", "Prison");
            Add("grid_hospital", "医院", "Hospital");
            Add("grid_bonus", "奖金", "Bonus");
            Add("grid_fine", "罚款", "Fine");
            Add("grid_get_card", "抽卡", "Draw card");
            Add("grid_shop", "商店", "Shop");
            Add("grid_magic", "魔法", "Magic");
            Add("grid_news", "新闻", "News");
            Add("grid_minigame", "小游戏", "Mini game");
            Add("grid_trap", "陷阱", "Trap");

            // ===== 浏览模式操作 =====
            Add("browse_enter",
                "地图浏览模式。右键前进，左键后退，路口时上下键切换方向，再按右键确认，M键退出。按A S D F可分别查看四个角色所在位置",
                "Map browse mode. Right: forward, Left: back, at junction Up/Down to switch direction then Right to confirm, M: exit. A S D F: jump to each player.");
            // Spoken when leaving browse mode.
            Add("browse_exit",
                "退出地图浏览。",
                "Exiting map browse.");
            // Spoken when there is no tile ahead.
            Add("browse_no_forward",
                "前方无路。",
                "No path ahead.");
            // Backing up is refused at the first tile.
            Add("browse_at_start",
                "已到起点，无法后退。",
                "At start, cannot go back.");
            // Ends with "Current: " or 当前选项：, so the current option's text is appended directly.
            // The {0} value is the number of paths.
            Add("browse_junction",
                "路口，共{0}条路。上下键切换，右键确认。当前选项：",
                "Junction, {0} paths. Up/Down: switch, Right: confirm. Current: ");
            // Worked example: Get("browse_junction_opt", 2, 3) gives "Option 2/3: " with a
            // trailing space, ready for the tile text.
            Add("browse_junction_opt",
                "选项{0}/{1}：",
                "Option {0}/{1}: ");
            // Spoken when no start tile is found.
            Add("browse_no_start",
                "未找到起始格。",
                "Start tile not found.");
            // Spoken when a boss-only action is used outside boss mode.
            Add("browse_not_boss_mode",
                "当前不是领主模式。",
                "Not in boss mode.");
            // Label word with no placeholder.
            Add("browse_boss",
                "领主",
                "Boss");
            // {0} is the requested player number.
            Add("browse_no_player",
                "玩家{0}不存在。",
                "Player {0} does not exist.");
            // Same texts as room_player, under a separate key.
            Add("browse_player",
                "玩家{0}",
                "Player {0}");
            // {0} is the name of the character being located.
            Add("browse_pos_unknown",
                "{0}位置未知。",
                "{0} position unknown.");
            // {0} is the name of the character being jumped to.
            Add("browse_jump_to",
                "{0}位置。",
                "{0} position.");
            // {0} is the tile number.
            Add("browse_grid_pos",
                "格子{0}。",
                "Tile {0}.");
            // English begins with a space and Chinese has none, so it is appended straight after
            // an owner name: "Alice owned.".
            Add("browse_all_owner",
                "所有。",
                " owned.");
            // {0} is the building level.
            Add("browse_level",
                "等级{0}。",
                "Level {0}.");
            // Complete sentence, unlike card_grid_no_owner, which has no full stop.
            Add("browse_no_owner",
                "无主。",
                "Unowned.");
            // {0} is the number of paths at the next junction.
            Add("browse_fwd_junction",
                "前方路口，{0}条路。",
                "Junction ahead, {0} paths.");

            // ===== BattlePanel 战斗界面 - 障碍物 =====
            Add("npc_type_bomb", "炸药。", "Bomb.");
            // The npc_type_* texts already end in a full stop, so they are complete sentences when
            // spoken alone.
            Add("npc_type_mine", "地雷。", "Mine.");
            Add("npc_type_timebomb", "定时炸弹。", "Time bomb.");
            Add("npc_type_stop", "路障。", "Roadblock.");
            Add("npc_type_superstop", "超级路障。", "Super roadblock.");

            // ===== 回合与掷骰 =====
            Add("turn_begin",
                "{0}的回合，{1}。",
                "{0}'s turn, {1}.");
            // turn_self, turn_ai and turn_human are values for the {1} slot of turn_begin.
            Add("turn_self", "我操作", "your turn");
            Add("turn_ai", "电脑操作", "CPU");
            Add("turn_human", "玩家操作", "player");
            // Keys containing dots are ordinary dictionary strings; the dot has no meaning to
            // lookup.
            Add("game.nav_dice", "掷骰子（Space）", "Roll dice (Space)");
            Add("game.nav_card", "选择卡片（S）", "Cards (S)");
            Add("game.nav_stock", "股票（Q）", "Stocks (Q)");
            Add("game.nav_info", "信息菜单（E）", "Info menu (E)");
            Add("game.nav_system", "系统菜单（F）", "System menu (F)");
            // {0} is the current dice count; dice_open_single is the variant without the count
            // switch.
            Add("dice_open_multi",
                "掷骰子。当前{0}个。Space：掷骰子，X键：切换骰子数量。",
                "Roll dice. Current: {0}. Space: roll, X: switch dice count.");
            // Single-die variant of the dice prompt.
            Add("dice_open_single",
                "掷骰子。Space：掷骰子。",
                "Roll dice. Space: roll.");
            // {0} is the new count after X is pressed.
            Add("dice_num",
                "骰子：{0}个。",
                "Dice: {0}.");
            // {0} is the dice text and {1} the total steps. For example, ("3 and 4", 7) gives
            // "Dice: 3 and 4. Move 7 steps.".
            Add("dice_result",
                "骰子：{0}。共走{1}步。",
                "Dice: {0}. Move {1} steps.");
            // On/off pair with no arguments.
            Add("auto_on",
                "自动模式：开。",
                "Auto mode: on.");
            // Counterpart of auto_on.
            Add("auto_off",
                "自动模式：关。",
                "Auto mode: off.");

            // ===== 格子落地 =====
            Add("land_get_money",
                "获得金钱：{0}。",
                "Gained: {0}.");
            // {0} is the amount lost.
            Add("land_lose_money",
                "失去金钱：{0}。",
                "Lost: {0}.");
            // {0} is the property and {1} the owner. land_ground_own and land_ground_free take
            // only {0}.
            Add("land_ground_other",
                "地产：{0}，属于{1}。",
                "Property: {0}, owned by {1}.");
            // One argument: the property.
            Add("land_ground_own",
                "地产：{0}，自己的。",
                "Property: {0}, yours.");
            // One argument: the property.
            Add("land_ground_free",
                "地产：{0}，无主。",
                "Property: {0}, unowned.");
            // The land_* entries take no arguments; they are full sentences announcing the tile
            // type.
            Add("land_bank", "银行。", "Bank.");
            Add("land_shop", "商店。", "Shop.");
            Add("land_letou", "乐透。", "Lottery.");
            Add("land_card", "卡牌格。", "Card tile.");
            // A colon-led suffix for attaching card names after a tile sentence.
            Add("wave_card_names",
                "：{0}",
                ": {0}");
            // Tile announcement with no arguments.
            Add("land_move", "传送格。", "Teleport tile.");
            Add("land_prison", "监狱。", "Prison.");
            Add("land_hospital", "医院。", "Hospital.");
            Add("land_magic", "魔法格。", "Magic tile.");
            Add("land_news", "新闻格。", "News tile.");
            Add("land_minigame", "迷你游戏。", "Mini game.");
            // Has a trailing separator so the landing tile text can be appended directly.
            Add("land_teleport_prefix",
                "传送落地：",
                "Teleported to: ");
            // Spoken when a teleport starts.
            Add("teleport_start", "传送中。", "Teleporting.");

            // ===== 陷阱 =====
            Add("trap_updown", "上下陷阱", "Up-down trap");
            // The trap_* names fill trap_trigger's {0}; trap_unknown is the generic name.
            Add("trap_rotate", "旋转陷阱", "Rotation trap");
            Add("trap_volcano", "火山陷阱", "Volcano trap");
            Add("trap_cableway", "缆车陷阱", "Cable car trap");
            Add("trap_double_rotate", "双旋转陷阱", "Double rotation trap");
            Add("trap_twister", "龙卷风陷阱", "Twister trap");
            Add("trap_pipe", "管道陷阱", "Pipe trap");
            Add("trap_random_move", "随机移动陷阱", "Random move trap");
            Add("trap_open_close", "开关陷阱", "Switch trap");
            // Generic trap name.
            Add("trap_unknown", "陷阱", "Trap");
            // {0} is a trap name.
            Add("trap_trigger",
                "触发：{0}。",
                "Triggered: {0}.");
            // {0} is the destination.
            Add("trap_move_to",
                "移动到：{0}。",
                "Moved to: {0}.");
            // {0} is the amount.
            Add("trap_money_gain",
                "现金增加{0}。",
                "Cash increased by {0}.");
            // {0} is the amount.
            Add("trap_money_loss",
                "现金减少{0}。",
                "Cash decreased by {0}.");
            // {0} is the amount.
            Add("trap_bank_gain",
                "银行增加{0}。",
                "Bank increased by {0}.");
            // {0} is the amount.
            Add("trap_bank_loss",
                "银行减少{0}。",
                "Bank decreased by {0}.");

            // ===== 商店 =====
            Add("store_hint",
                "商店。上下左右方向键：选择商品。Enter：购买。Escape：离开。现金：{0}。",
                "Shop. Arrow keys: select item. Enter: buy. Escape: leave. Cash: {0}.");
            // {0} is the card, {1} the price, and {2} a trailing description.
            Add("store_card",
                "{0}，价格：{1}。{2}",
                "{0}, price: {1}. {2}");
            // Replaces the price with a purchased marker; same {0} and {2} roles.
            Add("store_card_bought",
                "{0}，已购买。{1}",
                "{0}, purchased. {1}");
            // {1} is how many more cards can be bought.
            Add("store_bought",
                "已购买：{0}。还可购买{1}张。",
                "Purchased: {0}. Can buy {1} more.");
            // The closing variant with no remaining count.
            Add("store_full",
                "已购买：{0}。购买完成，商店关闭。",
                "Purchased: {0}. Done, shop closed.");
            // Spoken when cash is insufficient.
            Add("store_no_money",
                "金钱不足。",
                "Not enough cash.");

            // ===== 购地 =====
            Add("build_hint",
                "地产界面。左右方向键：选择。Enter：确认。共{0}个选项。",
                "Property screen. Left/Right: select. Enter: confirm. {0} options.");

            // ===== NPC商店 =====
            Add("shopnpc_hint",
                "NPC商店。左右方向键：选择。Enter：购买。每张{0}元，最多买2张。现金：{1}。",
                "NPC shop. Left/Right: select. Enter: buy. {0} each, max 2. Cash: {1}.");
            // {0} is the card name and {1} its description.
            Add("shopnpc_card",
                "{0}。{1}",
                "{0}. {1}");
            // Purchased form of shopnpc_card.
            Add("shopnpc_card_bought",
                "{0}，已购买。{1}",
                "{0}, purchased. {1}");
            // {0} is the card bought.
            Add("shopnpc_buy_success",
                "已购买：{0}。",
                "Purchased: {0}.");
            // The limit of 2 is fixed in this text and in shopnpc_hint rather than passed as an
            // argument, so both texts must be edited if the limit changes.
            Add("shopnpc_buy_full",
                "购买完成，已购满2张。",
                "Done, bought 2 cards.");
            // Spoken when cash is insufficient.
            Add("shopnpc_no_money",
                "金钱不足，无法购买。",
                "Not enough cash.");

            // ===== 乐透 =====
            Add("lotto_vote_hint",
                "乐透投票。方向键：选号码。Enter：投票。Escape：跳过。奖金：{0}。",
                "Lottery vote. Arrow keys: select number. Enter: vote. Escape: skip. Prize: {0}.");
            // {2} can take lotto_no_winner when nobody wins.
            Add("lotto_win_hint",
                "乐透开奖。中奖号码：{0}。奖金：{1}。中奖者：{2}。",
                "Lottery result. Winning number: {0}. Prize: {1}. Winner: {2}.");
            // No-winner value for lotto_win_hint's {2}.
            Add("lotto_no_winner",
                "无人中奖",
                "No winner");
            // lotto_num and lotto_num_taken share {0}; the second marks a number already voted
            // for.
            Add("lotto_num",
                "号码{0}。",
                "Number {0}.");
            // {0} is the lottery number.
            Add("lotto_num_taken",
                "号码{0}，已有人投票。",
                "Number {0}, already taken.");
            // {0} is the number voted for.
            Add("lotto_vote_success",
                "投票成功，号码{0}。",
                "Voted for number {0}.");
            // Spoken when cash is insufficient to vote.
            Add("lotto_vote_no_money",
                "金钱不足，无法投票。",
                "Not enough cash to vote.");

            // ===== 魔法 =====
            Add("magic_hint",
                "魔法格。上下方向键：选择魔法类型。Enter：确认。",
                "Magic tile. Up/Down: select magic type. Enter: confirm.");
            // {0} is the magic type.
            Add("magic_type_selected",
                "已选择：{0}。",
                "Selected: {0}.");
            // {0} is the magic received.
            Add("magic_got",
                "获得魔法：{0}。",
                "Got magic: {0}.");

            // ===== 路口 =====
            Add("ort_hint",
                "路口，共{0}个方向。左右键选择，Enter确认。",
                "Junction, {0} directions. Left/Right: select, Enter: confirm.");
            // Worked example: Get("ort_direction", 1, 3, "Bank") gives "Direction 1/3: Bank.".
            Add("ort_direction",
                "方向{0}/{1}：{2}。",
                "Direction {0}/{1}: {2}.");

            // ===== 转盘 =====
            Add("wheel_lucky", "幸运转盘", "Lucky wheel");
            // The wheel_* names are meant for wheel_hint's {0}.
            Add("wheel_month", "月份转盘", "Month wheel");
            // Wheel name for wheel_hint's {0}.
            Add("wheel_chest", "宝箱转盘", "Chest wheel");
            // Adds only a full stop around the name.
            Add("wheel_hint", "{0}。", "{0}.");

            // ===== 月末排名 =====
            Add("monthly_title",
                "月末排名。",
                "Month-end ranking.");
            // {0} is the rank, {1} the player and {2} the total assets; spoken after
            // monthly_title.
            Add("monthly_rank",
                "第{0}名：{1}，总资产{2}。",
                "Rank {0}: {1}, total assets {2}.");

            // ===== 游戏结束 =====
            Add("finish_hint",
                "游戏结束。{0}。第一名：{1}。{2}。{3}。{4}。下键查看战局信息，Enter或Escape返回主菜单。",
                "Game over. {0}. 1st place: {1}. {2}. {3}. {4}. Down: battle info, Enter/Escape: main menu.");
            // {0} is the battle details.
            Add("finish_battle_info",
                "战局信息：{0}。Escape关闭。",
                "Battle info: {0}. Escape: close.");
            // Spoken when the battle info view closes.
            Add("finish_battle_close",
                "战局信息已关闭。",
                "Battle info closed.");

            // ===== 卡片使用结果 =====
            Add("card_used_self",
                "{0}使用了{1}。",
                "{0} used {1}.");
            // English reorders to {2} before {1}. Callers still pass user, target, card as {0},
            // {1}, {2}, and each language places them itself.
            Add("card_used_target",
                "{0}对{1}使用了{2}。",
                "{0} used {2} on {1}.");
            // {0} is the user and {1} the card.
            Add("card_blocked",
                "{0}使用{1}被阻止。",
                "{0}'s {1} was blocked.");
            // A pronoun for use as a target name in card_used_target.
            Add("card_target_me", "我", "me");

            // ===== MinigameTestPanel 迷你游戏测试菜单 =====
            Add("minitest.open",
                "迷你游戏测试菜单。上下键选择，Enter启动，Escape关闭。",
                "Mini game test menu. Up/Down: select, Enter: launch, Escape: close.");
            // {0} is the minigame number and {1} its name.
            Add("minitest.select",
                "MiniGame{0}：{1}",
                "MiniGame{0}: {1}");
            // {0} is the minigame being launched.
            Add("minitest.launch",
                "启动：{0}",
                "Launch: {0}");
            // Spoken when the test menu closes.
            Add("minitest.close",
                "测试菜单已关闭。",
                "Test menu closed.");
            // Spoken when the test menu is opened outside a game.
            Add("minitest.unavailable",
                "测试菜单仅在游戏中可用。",
                "Test menu only available in game.");

            // ===== LoadingPanelMod 加载中 =====
            Add("loading.open",
                "加载中。",
                "Loading.");
            // No arguments.
            Add("loading.movie",
                "游戏开场，可按Escape或鼠标左键跳过。",
                "Opening cinematic. Press Escape or left click to skip.");
            // The percent sign is literal text in composite formatting, so 42 yields "Loaded
            // 42%.".
            Add("loading.progress",
                "已加载{0}%。",
                "Loaded {0}%.");

            // ===== MiniGamePanel 小游戏 =====
            Add("minigame.open",
                "{0}。{1}。{2}。按键：{3}",
                "{0}. {1}. {2}. Keys: {3}");
            // {0} is the running score.
            Add("minigame.score",
                "得分：{0}",
                "Score: {0}");
            // {0} is the final score.
            Add("minigame.finish",
                "游戏结束。最终得分：{0}",
                "Game over. Final score: {0}");
            // {0} is the item position.
            Add("minigame2.cursor",
                "第{0}个",
                "Item {0}");
            // Spoken when a bomb is hit.
            Add("minigame2.bomb",
                "炸弹！",
                "Bomb!");
            // {0} is the position.
            Add("mini1.pos",
                "位置{0}",
                "Position {0}");
            // {0} is the destination position.
            Add("mini1.move",
                "移动到{0}",
                "Moved to {0}");
            // Object names without arguments.
            Add("mini3.balloon",
                "气球",
                "Balloon");
            // Object name without arguments.
            Add("mini3.bomb",
                "炸弹",
                "Bomb");
            // {0} is the points gained.
            Add("mini3.gained",
                "获得{0}分",
                "Gained {0} points");
            // Controls text with no arguments; mini4.hint points to it through the H key.
            Add("mini4.help",
                "左手键：Space投女桶，右手键：X投男桶，Enter投中间桶。大键盘1、2、3预览接下来的三个娃娃。",
                "Left hand: Space for left bucket, Right hand: X for right bucket, Enter for center. Numpad 1/2/3: preview next three dolls.");
            // Explains the 1/2/3 preview keys.
            Add("mini4.hint",
                "使用大键盘数字键试听不同类型的娃娃音效，1：男性娃娃，2：女性娃娃，3：炸弹娃娃。按H键阅读快捷键说明。",
                "Use numpad keys to preview doll sounds: 1: male doll, 2: female doll, 3: bomb doll. Press H for key guide.");
            // Spoken when there is nothing more to preview.
            Add("mini4.no_more",
                "没有更多了。",
                "No more.");

            // ===== AchievementPanel 成就界面 =====
            Add("achieve_hint",
                "成就界面。共{0}个成就。上下方向键：逐项浏览。Escape：返回。",
                "Achievements. {0} total. Up/Down: browse. Escape: back.");
            // Uses {1} and {2} but not {0}, so callers pass three values and the first is skipped.
            // With fewer than three, Format throws and the raw template is returned.
            Add("achieve_item",
                "{1}。进度：{2}。",
                "{1}. Progress: {2}.");
            // Same argument layout as achieve_item, with a completed marker.
            Add("achieve_item_done",
                "{1}。已完成。{2}",
                "{1}. Completed. {2}");

            // ===== 遇NPC =====
            Add("npc_meet", "遇到{0}。", "Met {0}.");
            // The npc_* results each take one argument: an amount, a day count or a name.
            Add("npc_money_gain", "获得{0}元。", "Gained {0}.");
            // {0} is the amount lost.
            Add("npc_money_lose", "失去{0}元。", "Lost {0}.");
            // {0} is the number of days.
            Add("npc_hospital", "住院{0}天。", "Hospitalized for {0} days.");
            // {0} is the number of days.
            Add("npc_prison", "坐牢{0}天。", "Jailed for {0} days.");
            // The Chinese text says immune and the English says blocked; both take the name as
            // {0}.
            Add("npc_immune", "{0}被免疫。", "{0} was blocked.");
        }
    }
}
