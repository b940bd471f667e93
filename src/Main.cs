/*
 * Entry point for the MelonLoader mod. It starts the Tolk speech and ModAudio layers and creates
 * handler objects whose constructors apply their Harmony patches, then drives the handlers that
 * poll every frame. Menu-level handlers are built once at load. In-game handlers are built on the
 * first loaded scene not named main, and _gameHandlerInitialized makes sure their patches are
 * applied only once. OnUpdate also toggles DebugMode with Ctrl+D and counts down
 * RoomEditHandler.BlockRoomEnterTimer.
 */
using MelonLoader;
using UnityEngine;
using HarmonyLib;

[assembly: MelonInfo(typeof(Richman11Accessibility.Main), "Richman11Accessibility", "1.0.0", "Richman11Accessibility")]
[assembly: MelonGame]

namespace Richman11Accessibility
{
    public class Main : MelonMod
    {
        /// <summary>
        /// Static so any class can read it; it is flipped by Ctrl+D in OnUpdate and starts as
        /// false.
        /// </summary>
        public static bool DebugMode;

        /// <summary>
        /// Each field keeps the instance built for one handler; those named in OnUpdate are also
        /// polled every frame.
        /// </summary>
        private UITracker _uiTracker;
        private MainMenuHandler _mainMenuHandler;
        private SingleModeHandler _singleModeHandler;
        private MapHandler _mapHandler;
        private ServerHandler _serverHandler;
        private NetSingleHandler _netSingleHandler;
        private RoleHandler _roleHandler;
        private RoomEditHandler _roomEditHandler;
        private InternetHandler _internetHandler;
        private CodeHandler _codeHandler;
        private KeyboardHandler _keyboardHandler;
        private PopupHandler _popupHandler;
        private ConfigHandler _configHandler;
        private GameHandler _gameHandler;
        private BattleMenuHandler _battleMenuHandler;
        private MessageHandler _messageHandler;

        private GuideHandler _guideHandler;
        private BankHandler _bankHandler;
        private StockHandler _stockHandler;
        private FinishHandler _finishHandler;
        private CardHandler _cardHandler;
        private CardUseHandler _cardUseHandler;
        private CardDisHandler _cardDisHandler;
        private StoreHandler _storeHandler;
        private BuildHandler _buildHandler;
        private ShopNpcHandler _shopNpcHandler;
        private LottoHandler _lottoHandler;
        private MagicHandler _magicHandler;
        private NewsHandler _newsHandler;
        private OrtHandler _ortHandler;
        private NpcHandler _npcHandler;
        private MiniTestHandler _miniTestHandler;
        private MiniGameHandler _miniGameHandler;
        private MiniGame3Handler _miniGame3Handler;
        private MiniGame4Handler _miniGame4Handler;
        private MiniGame1Handler _miniGame1Handler;
        private LoadingHandler _loadingHandler;
        private AchieveHandler _achieveHandler;

        /// <summary>
        /// Set on the first scene not named main, so later scene loads do not build the in-game
        /// handlers again and apply their patches a second time.
        /// </summary>
        private bool _gameHandlerInitialized = false;

        public override void OnInitializeMelon()
        {
            // Tolk and ModAudio are initialised before any handler is created, so they are ready
            // before any patch or Update can speak.
            Tolk.Initialize();
            ModAudio.Initialize();

            _uiTracker = new UITracker();
            _mainMenuHandler = new MainMenuHandler();
            _singleModeHandler = new SingleModeHandler();
            _mapHandler = new MapHandler();
            _serverHandler = new ServerHandler();
            _netSingleHandler = new NetSingleHandler();
            _roleHandler = new RoleHandler();
            _roomEditHandler = new RoomEditHandler();
            _internetHandler = new InternetHandler();
            _codeHandler = new CodeHandler();
            _keyboardHandler = new KeyboardHandler();
            _popupHandler = new PopupHandler();
            _configHandler = new ConfigHandler();
            _loadingHandler = new LoadingHandler();
            _achieveHandler = new AchieveHandler();

            MelonLogger.Msg("Richman11Accessibility loaded. Debug mode ON.");
        }

        public override void OnUpdate()
        {
            // GetKeyDown on D is true only on the frame of the press, so one press while either
            // Control key is held toggles the mode once.
            if (Input.GetKeyDown(KeyCode.D) &&
                (Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl)))
            {
                DebugMode = !DebugMode;
                MelonLogger.Msg("Debug mode: " + (DebugMode ? "ON" : "OFF"));
                Tolk.Output(DebugMode ? "调试模式已开启" : "调试模式已关闭");
            }

            _uiTracker.Update();
            // _cardHandler and _cardUseHandler are called with ?. because they stay null until the
            // first scene not named main has loaded; until then their Update is skipped.
            _loadingHandler?.Update();
            _singleModeHandler.Update();
            _mapHandler.Update();
            _serverHandler.Update();
            _netSingleHandler.Update();
            _keyboardHandler.Update();
            _popupHandler.Update();
            _cardHandler?.Update();
            _cardUseHandler?.Update();
            // NewsHandler and MagicHandler are polled through static methods, so they run every
            // frame even before their instances exist.
            NewsHandler.OnUpdate();
            MagicHandler.OnUpdate();

            // The timer is reduced by the frame time only while it is positive, so it stops at
            // zero or slightly below.
            if (RoomEditHandler.BlockRoomEnterTimer > 0f)
                RoomEditHandler.BlockRoomEnterTimer -= Time.deltaTime;
        }

        public override void OnSceneWasLoaded(int buildIndex, string sceneName)
        {
            DebugLogger.LogState($"Scene loaded: [{buildIndex}] {sceneName}");
            _uiTracker.OnSceneChanged(sceneName);

            // The check uses the scene name, so loading main never builds these handlers, and the
            // first other scene builds them once.
            if (!_gameHandlerInitialized && sceneName != "main")
            {
                _gameHandlerInitialized = true;
                _gameHandler = new GameHandler();
                _battleMenuHandler = new BattleMenuHandler();
                _messageHandler = new MessageHandler();
                _guideHandler = new GuideHandler();
                _bankHandler = new BankHandler();
                _stockHandler = new StockHandler();
                _finishHandler = new FinishHandler();
                _cardHandler = new CardHandler();
                _cardUseHandler = new CardUseHandler();
                _cardDisHandler = new CardDisHandler();
                _storeHandler = new StoreHandler();
                _buildHandler = new BuildHandler();
                _shopNpcHandler = new ShopNpcHandler();
                _lottoHandler = new LottoHandler();
                _magicHandler = new MagicHandler();
                _newsHandler = new NewsHandler();
                _ortHandler = new OrtHandler();
                _npcHandler = new NpcHandler();
                _miniTestHandler = new MiniTestHandler();
                _miniGameHandler = new MiniGameHandler();
                _miniGame3Handler = new MiniGame3Handler();
                _miniGame4Handler = new MiniGame4Handler();
                _miniGame1Handler = new MiniGame1Handler();
            }
        }

        public override void OnApplicationQuit()
        {
            Tolk.Shutdown();
            MelonLogger.Msg("Richman11Accessibility unloaded.");
        }
    }
}
