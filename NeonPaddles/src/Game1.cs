/*
 * Hosts the whole game. It sets up the graphics device, a 1920x1080 multisampled render target,
 * audio and shared assets that screens read through public properties. It then moves between
 * screens using two queues. The Operations list holds platform-guide work such as storage,
 * sign-in, message boxes and marketplace. Update handles only its head each frame, and the head is
 * removed only when its step succeeds, so a failed step is retried on the next frame. The Messages
 * list holds screen changes and is read and written under the static mutexMessages. Update drains
 * it every frame, and each change removes and disposes every component except the first before
 * adding the next screen. StartScreen and GameScreen first pass through a LoadingScreen, and an
 * AfterLoadingScreen message then builds whichever one was stored in afterLoading.
 */
using System;
using System.Collections.Generic;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Audio;
using Microsoft.Xna.Framework.Content;
using Microsoft.Xna.Framework.GamerServices;
using Microsoft.Xna.Framework.Graphics;
using Microsoft.Xna.Framework.Input;
using Neon_Paddles.Screens;
using System.Threading;
using Neon_Paddles.Backgrounds;

using Neon_Paddles.Properties;
using XmlContentShared;
namespace Neon_Paddles
{
    /// <summary>
    /// The GamerServicesComponent added in the constructor is the only component that survives
    /// screen changes; every screen is added after it and removed again by CleanComponents.
    /// </summary>
    public class Game1 : Microsoft.Xna.Framework.Game
    {
        #region Consts

        // El multisample en el QVGA tiene mucho efecto el efecto antialiasing los bordes de los objetos
        // lo hace mucho mejor.
        const int GameMultiSample = 2;

        /// <summary>
        /// Indexes into the Sprites array, which is sized by Count. A new entry must go before
        /// Count and get a load in LoadMainContent, or its slot stays null.
        /// </summary>
        public enum SpritesIndex
        {
            Ball,
            PaddleBlue,
            PaddleRed,
            PaddleBlueShort,
            PaddleRedShort,
            PaddleGreen,
            Sideband,
            SidebandAddon,
            Bright,
            PaddleAuraRed,
            PaddleAuraBlue,
            PaddleAuraGreen,
            BallAura,
            SidebandEnergy,
            SidebandAddonEnergy,
            Wall,
            WallEnergy,
            PaddleHorizontal1,
            PaddleHorizontal2,

            /// <summary>
            /// Count must stay last because it sizes the array.
            /// </summary>
            Count,
        }

        /// <summary>
        /// Indexes into Colors; LoadMainContent fills one texture per entry before Count.
        /// </summary>
        public enum ColorsIndex
        {
            None,
            Black,
            White,
            Gray,

            Count
        }

        /// <summary>
        /// Indexes into Layouts. XboxGuide1 to XboxGuide4 must stay consecutive because
        /// LoadMainContent fills them as XboxGuide1 + i.
        /// </summary>
        public enum LayoutsIndex
        {
            PressAToBegin,
            Pause,
            QuitSure,   
            XboxGuide1,
            XboxGuide2,
            XboxGuide3,
            XboxGuide4,
            ControllerFront,
            LeftStick,
            RightStick,
            OptionLeft,
            Panel,
            IconController,
            IconKeyboard,
            Arrow,

            Count
        }

        /// <summary>
        /// Number of leading components CleanComponents keeps. Here that is the
        /// GamerServicesComponent added first in the constructor.
        /// </summary>
        const int FixedComponentCount = 1;

        /// <summary>
        /// Size of RenderBuffer, which stays 1920x1080 even when Initialize lowers the back buffer
        /// to 1280x720.
        /// </summary>
        public const int ScreenSizeWidth = 1920;
        public const int ScreenSizeHeight = 1080;

        /// <summary>
        /// Work items queued in Operations and handled one per frame by Update. None and any value
        /// without its own case are simply dropped by the default branch.
        /// </summary>
        public enum OperationType
        {
            None,
            ShowMessage,
            LoadPlayerData,
            SavePlayerData,
            SaveOptions,
            LoadOptions,
            SignInMainPlayer,
            UnlockCompleteGame,
            MarketPlace,
            LoadingError
        }

        public enum MusicVolume
        {
            Off,
            Low,
            Medium,
            High
        }

        /// <summary>
        /// Indexes of the stage's two sidebands.
        /// </summary>
        public static class StageConfiguration
        {
            public enum SidebandLocation
            {
                Left,
                Right
            }
        }

        /// <summary>
        /// Initialize starts in Menu; QuitMainPlayer only sends the player back to the menu when
        /// the state is PlayingScoreMode.
        /// </summary>
        public enum States
        {
            PlayingScoreMode,
            Menu
        }
        #endregion

        #region Fields
        /// <summary>
        /// Screen to build when AfterLoadingScreen arrives. The GameScreen and StartScreen messages
        /// set it before adding a LoadingScreen. The initial Exit value matches neither case, so an
        /// early AfterLoadingScreen would leave no screen.
        /// </summary>
        private Message.MessageType afterLoading = Message.MessageType.Exit;

        private GraphicsDeviceManager graphics;
        private SpriteBatch spriteBatch;

        /// <summary>
        /// Screen-change requests, always added and drained while holding mutexMessages.
        /// </summary>
        private List<Message> _messages = new List<Message>();

        /// <summary>
        /// These arrays stay null-filled until LoadMainContent runs, so screens must not draw them
        /// before MaincontentLoaded is true.
        /// </summary>
        private Texture2D[] _sprites = new Texture2D[(int)SpritesIndex.Count];
        private Texture2D[] _layouts = new Texture2D[(int)LayoutsIndex.Count];
        private Texture2D[] _colors = new Texture2D[(int)ColorsIndex.Count];

        private Sound _sound = new Sound();

        private MatchConfiguration _matchconfig = new MatchConfiguration();
        private StageConfig _stageconfig = new StageConfig();

        private Dictionary<string, MenuScreenLayout> _menuScreens;
        /// <summary>
        /// Fallback exit timer started on a loading error; EndShowMessageExit interrupts it.
        /// </summary>
        private Thread thExit = null;
        private HighScores _highScores = new HighScores();

        private List<PlayerIndex> _leftPlayers = new List<PlayerIndex>();
        private List<PlayerIndex> _rightPlayers = new List<PlayerIndex>();

        /// <summary>
        /// FIFO of pending guide work; only index 0 is looked at in each Update.
        /// </summary>
        private List<OperationType> _operations = new List<OperationType>();

        #endregion

        #region MatchConfiguration
        /// <summary>
        /// Choices for the next match. The arrays have fixed sizes: two paddle counts, and four
        /// entries each for sizes, controllers and stick flags. The properties hand out the arrays
        /// themselves, so callers change them in place.
        /// </summary>
        public class MatchConfiguration
        {
            public enum PaddlesPosition
            {
                Player1,
                Player2,
                Player3,
                Player4
            }

            public enum GameMode
            {
                Score,
                Versus,
                Practice,
            }

            private int[] _paddlesNumber = new int[2];
            private PaddleSizes[] _paddlesSize = new PaddleSizes[4];
            private PlayerIndex[] _paddlesController = new PlayerIndex[4];
            private bool[] _leftSticks = new bool[4];

            public GameMode Mode { get; set; }

            public int[] PaddlesNumber
            {
                get { return _paddlesNumber; }
            }

            public PaddleSizes[] PaddlesSize
            {
                get { return _paddlesSize; }
            }

            public PlayerIndex[] PaddlesController
            {
                get { return _paddlesController; }
            }

            public bool[] LeftSticks
            {
                get { return _leftSticks; }
            }

            public int Level { get; set; }
            public int PointsToWin { get; set; }

            public ServeType Serve { get; set; }

            public Background3D.Background3DType Scenario { get; set; }

            /// <summary>
            /// All four LeftSticks flags start true; the other arrays keep their default element
            /// values, such as PlayerIndex.One for controllers.
            /// </summary>
            public MatchConfiguration()
            {
                LeftSticks[0] = true;
                LeftSticks[1] = true;
                LeftSticks[2] = true;
                LeftSticks[3] = true;
            }
        }
        #endregion

        #region Message
        /// <summary>
        /// Immutable screen-change request. Update only reads Data for MenuScreen, where it must be
        /// a string layout name.
        /// </summary>
        public class Message
        {
            public enum MessageType
            {
                StartScreen,
                MenuScreen,
                GameScreen,
                AfterLoadingScreen,
                LoadMainContent,
                Exit
            }

            public MessageType Type { get; private set; }
            public object Data { get; private set; }

            public Message(MessageType type, object data)
            {
                Type = type;
                Data = data;
            }
        }
        #endregion

        #region Properties

        public SpriteFont NumbersFont { get; private set; }

        public SpriteBatch SpriteBatch
        {
            get { return spriteBatch; }
        }

        /// <summary>
        /// Created once in Initialize with a 2-sample multisample count and DiscardContents, so its
        /// contents are not kept after another target is set.
        /// </summary>
        public RenderTarget2D RenderBuffer { get; private set; }
        /// <summary>
        /// Set in LoadContent from a language-suffixed asset; it stays null if that load fails.
        /// </summary>
        public Texture2D LoadingTexture { get; private set; }

        /// <summary>
        /// One Random instance shared by every caller through RandomNumber.
        /// </summary>
        private static Random _random = new Random();
        public static Random RandomNumber
        {
            get { return _random; }
        }

        /// <summary>
        /// Callers adding here must take mutexMessages first, as QuitMainPlayer and LoadContent do,
        /// because Update drains the list under that mutex.
        /// </summary>
        public List<Message> Messages
        {
            get { return _messages; }
        }

        public Texture2D[] Sprites
        {
            get { return _sprites; }
        }

        public Texture2D[] Layouts
        {
            get { return _layouts; }
        }

        public Texture2D[] Colors
        {
            get { return _colors; }
        }

        public Sound Sound
        {
            get { return _sound; }
        }

        public MatchConfiguration MatchConfig
        {
            get { return _matchconfig; }
        }

        /// <summary>
        /// Null until LoadMainContent loads the stage list from "Game/Stages".
        /// </summary>
        public List<StageConfig> StagesConfig { get; private set; }
        public StageConfig StageConfig 
        {
            get { return _stageconfig; }
        }

        /// <summary>
        /// Null until LoadMainContent loads "Texts/menus"; keys such as "Config_Versus Mode" are
        /// looked up directly there.
        /// </summary>
        public Dictionary<string, MenuScreenLayout> MenuScreens
        {
            get { return _menuScreens; }
        }

        public SpriteFont MenuFont { get; private set; }
        public SpriteFont NumbersLevelFont { get; private set; }
        public SpriteFont NumbersScoreFont { get; private set; }
        public HighScores HighScores
        {
            get { return _highScores; }
        }

        public Player PlayerData { get; set; }
        public GameConfig Config { get; private set; }

        public List<PlayerIndex> LeftPlayers { get { return _leftPlayers; } }
        public List<PlayerIndex> RightPlayers { get { return _rightPlayers; } }
        /// <summary>
        /// Replaced only when a MenuScreen message carries non-null Data; a null Data keeps the
        /// previous layout name.
        /// </summary>
        public string MenuScreenLayout { get; set; }

        public States State { get; set; }

        public List<OperationType> Operations { get { return _operations; } }
        public string TextMessage { get; set; }

        /// <summary>
        /// Set to true once a LoadOptions operation completes through either Config.Load or
        /// Config.SelectStorageLoad.
        /// </summary>
        public bool bLoadConfig { get; set; }
        /// <summary>
        /// True only when every load in LoadMainContent finished without an exception.
        /// </summary>
        public bool MaincontentLoaded { get; private set; }

        /// <summary>
        /// Static so any code can guard Messages; Update holds it for the whole drain loop.
        /// </summary>
        public static Mutex mutexMessages = new Mutex();

        /// <summary>
        /// XNA 3.1's SpriteBlendMode.Additive: the source, scaled by its alpha, is added to the target.
        /// </summary>
        public static readonly BlendState AdditiveBlend = new BlendState
        {
            ColorSourceBlend = Blend.SourceAlpha,
            AlphaSourceBlend = Blend.SourceAlpha,
            ColorDestinationBlend = Blend.One,
            AlphaDestinationBlend = Blend.One
        };

        /// <summary>
        /// Created once in Initialize, so the same instance survives every screen change.
        /// </summary>
        public Background3D BackGround { get; set; }

        public bool IsTrial { get; set; }
        #endregion

        /// <summary>
        /// Sets up the device manager and sign-in event handlers, and adds the
        /// GamerServicesComponent as the fixed first component.
        /// </summary>
        public Game1()
        {
            graphics = new GraphicsDeviceManager(this);
            Content.RootDirectory = "Content";

            // The back buffer is not multisampled; antialiasing comes from RenderBuffer's
            // multisample count instead.
            graphics.PreferMultiSampling = false;


            // Esto evita peazo tirón en el flip del buffer pero algunas TVs lo pasan mal
            graphics.SynchronizeWithVerticalRetrace = true;

            SignedInGamer.SignedIn += new EventHandler<SignedInEventArgs>(SignedInGamer_SignedIn);
            SignedInGamer.SignedOut += new EventHandler<SignedOutEventArgs>(SignedInGamer_SignedOut);

            // Create the signin component.. fix bug 310
            // http://forums.create.msdn.com/forums/t/31240.aspx
            Components.Add(new GamerServicesComponent(this));
        }

        /// <summary>
        /// Only a sign-in at mainPlayerIndex counts: it replaces PlayerData and queues
        /// LoadPlayerData. If no main player is set, .Value throws and the empty catch ignores the
        /// event.
        /// </summary>
        void SignedInGamer_SignedIn(object sender, SignedInEventArgs e)
        {
            try
            {
                if (e.Gamer.PlayerIndex == MenuScreen.mainPlayerIndex.Value)
                {
                    // Análogo a lo hecho en el otro signIn
                    PlayerData = new Player(e.Gamer);

                    Operations.Add(OperationType.LoadPlayerData);
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Unlike sign-in, a failure here (for example no main player chosen) still runs
        /// QuitMainPlayer, so player data is reset either way.
        /// </summary>
        void SignedInGamer_SignedOut(object sender, SignedOutEventArgs e)
        {
            try
            {
                if (e.Gamer.PlayerIndex == MenuScreen.mainPlayerIndex.Value)
                {
                    QuitMainPlayer();
                }
            }
            catch (Exception)
            {
                QuitMainPlayer();
            }
        }

        /// <summary>
        /// Always resets PlayerData to a Player built from null. Only during a score-mode match
        /// does it also queue a message and send a MenuScreen request; in the menu only the data
        /// changes.
        /// </summary>
        void QuitMainPlayer()
        {
            // Borramos los datos de este jugador porque ya no participa en el juego
            PlayerData = new Player(null);

            if (State == States.PlayingScoreMode)
            {
                TextMessage = Resources.ScoreMode_SignIn;
                Operations.Add(OperationType.ShowMessage);

                // Taken because Update may be draining Messages under the same mutex.
                mutexMessages.WaitOne();
                Messages.Add(new Message(Message.MessageType.MenuScreen, null));
                mutexMessages.ReleaseMutex();
            }
        }

        #region Initialize and Load Content
        /// <summary>
        /// Picks the back-buffer size, creates shared objects and loads audio. If audio fails, it
        /// returns before base.Initialize, so LoadContent never runs and the StartScreen request is
        /// never posted; the queued LoadingError alone then leads to exit.
        /// </summary>
        protected override void Initialize()
        {
            // Esto es necesario por si estamos en el modo VGA porque los botones nos salen muy grandes y no cabe el menú
            DisplayMode displayMode = graphics.GraphicsDevice.DisplayMode;
            // For example, a 640x480 display gets a 1280x720 back buffer; displays 720 or more
            // pixels tall keep the manager's defaults.
            if (displayMode.Height < 720)
            {
                graphics.PreferredBackBufferWidth = 1280;
                graphics.PreferredBackBufferHeight = 720;
                graphics.PreferMultiSampling = false;
                graphics.SynchronizeWithVerticalRetrace = true;
            }

            // Must run before RenderBuffer is created so the device reflects the chosen settings.
            graphics.ApplyChanges();

            MenuScreenLayout = null;

            Config = new GameConfig(this.HighScores);

            State = States.Menu;

            TextMessage = null;

            bLoadConfig = false;
            MaincontentLoaded = false;

            // Este inicializarlo aqui en vez de en menuscreen me soluciona el tema de que 
            // al volver de batalla no se actualizaban los datos de textura consumida y la lv15
            // no hacia el fundido a blanco correctamente
            BackGround = new Background3D();

            RenderBuffer = new RenderTarget2D(graphics.GraphicsDevice,
                                                       ScreenSizeWidth, ScreenSizeHeight,
                                                       false,
                                                       graphics.GraphicsDevice.DisplayMode.Format,
                                                       DepthFormat.Depth24Stencil8,
                                                       GameMultiSample, RenderTargetUsage.DiscardContents);

            // Sound.Load returns false on failure instead of throwing, and the LoadingError
            // operation is what shows the error and exits.
            if (!this.Sound.Load("Content/Audio/Neon Pong.xgs",
                "Content/Audio/Wave Bank.xwb",
                "Content/Audio/Sound Bank.xsb",
                "Content/Audio/Wave Musics.xwb",
                "Content/Audio/Sound Musics.xsb"))
            {
                // Si hay un error en el load del sonido hacemos un exit, hay un message que dice el error
                Operations.Add(OperationType.LoadingError);
                return;
            }

            // Three music names are appended to the playlist in this order.
            this.Sound.Playlist.Add("bgm1");
            this.Sound.Playlist.Add("bgm2");
            this.Sound.Playlist.Add("bgm3");

            // The XNA base initializes components and then calls LoadContent.
            base.Initialize();
        }

        /// <summary>
        /// Loads only the loading texture, then posts StartScreen, which goes through a
        /// LoadingScreen. The main assets are loaded later by a LoadMainContent message. On failure
        /// nothing is posted and LoadingError takes over.
        /// </summary>
        protected override void LoadContent()
        {
            // Create a new SpriteBatch, which can be used to draw textures.
            spriteBatch = new SpriteBatch(GraphicsDevice);

            try
            {
                // The asset name is "Layouts/Loading_" plus the language name from AuxFunc, so
                // every supported language needs its own asset.
                LoadingTexture = Content.Load<Texture2D>("Layouts/Loading_" + AuxFunc.GetSystemLanguageName());
            }
            catch (Exception)
            {
                Operations.Add(OperationType.LoadingError);
                return;
            }

            mutexMessages.WaitOne();
            Messages.Add(new Message(Message.MessageType.StartScreen, null));
            mutexMessages.ReleaseMutex();
        }

        protected override void UnloadContent()
        {

        }
        #endregion

        #region Update and Draw
        /// <summary>
        /// Each frame it handles at most one operation, then every pending screen message, then
        /// lets base.Update run the components. Operations wait entirely while the guide is
        /// visible.
        /// </summary>
        protected override void Update(GameTime gameTime)
        {
            if (Operations.Count > 0 && !Guide.IsVisible)
            {
                switch (Operations[0])
                {
                    // Trial mode drops the load. Otherwise Load is tried first, then storage
                    // selection; if both return false the operation stays at the head and is
                    // retried next frame.
                    case OperationType.LoadPlayerData:
                        if (Guide.IsTrialMode)
                        {
                            Operations.RemoveAt(0);
                        }
                        else
                        {
                            if (PlayerData.Load())
                            {
                                Operations.RemoveAt(0);
                            }
                            else if (PlayerData.SelectStorageLoad())
                            {
                                Operations.RemoveAt(0);
                            }
                        }
                        break;

                    // Same pattern as loading: skipped in trial mode, retried every frame until
                    // Save or SelectStorageSave returns true.
                    case OperationType.SavePlayerData:
                        if (Guide.IsTrialMode)
                        {
                            Operations.RemoveAt(0);
                        }
                        else
                        {
                            if (PlayerData.Save())
                            {
                                Operations.RemoveAt(0);
                            }
                            else if (PlayerData.SelectStorageSave())
                            {
                                Operations.RemoveAt(0);
                            }
                        }
                        break;

                    // No trial-mode check here. bLoadConfig is raised whichever of the two paths
                    // succeeds.
                    case OperationType.LoadOptions:
                        if (Config.Load())
                        {
                            Operations.RemoveAt(0);
                            this.bLoadConfig = true;
                        }
                        else if (Config.SelectStorageLoad())
                        {
                            Operations.RemoveAt(0);
                            this.bLoadConfig = true;
                        }
                        break;

                    case OperationType.SaveOptions:
                        if (Config.Save())
                        {
                            Operations.RemoveAt(0);
                        }
                        else if (Config.SelectStorageSave())
                        {
                            Operations.RemoveAt(0);
                        }
                        break;

                    // A null TextMessage drops the operation. Otherwise the text is cut to 250
                    // characters (a 300-character message shows its first 250), and the operation
                    // is removed only after BeginShowMessageBox returns. An exception leaves it
                    // queued for the next frame. TextMessage is not cleared.
                    case OperationType.ShowMessage:
                        if (TextMessage == null)
                        {
                            Operations.RemoveAt(0);
                        }
                        else
                        {
                            try
                            {
                                // El try es porque el Iasyncutateresult.iscompleted me da error en mega y no me muestra el mensaje independientemente de si hay o no conexión a internet

                                if (!Guide.IsVisible)
                                {
                                    // Needs a main player; if none is set, .Value throws into the
                                    // empty catch and the operation is tried again next frame.
                                    PlayerIndex checkPlayerIndex = MenuScreen.mainPlayerIndex.Value;
                                    string title = " ";
                                    string description = TextMessage.Substring(0, Math.Min(TextMessage.Length, 250));
                                    string[] buttons = { "Ok" };

                                    Guide.BeginShowMessageBox(checkPlayerIndex,
                                                              title,
                                                              description,
                                                              buttons, 0, MessageBoxIcon.None,
                                                              new AsyncCallback(EndShowMessage),
                                                              null);
                                    Operations.RemoveAt(0);
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        break;

                    // Opens a one-pane sign-in that does not require an online profile; the
                    // SignedIn handler then loads the player's data.
                    case OperationType.SignInMainPlayer:
                        try
                        {

                            if (!Guide.IsVisible)
                            {
                                // Fix INT-144. Read Gamer.SignedInGamers always return null in Windows PC
                                // http://forums.create.msdn.com/forums/t/59359.aspx

                                Guide.ShowSignIn(1, false);
                                Operations.RemoveAt(0);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    // Shows a two-button box (Unlock_yes first, Unlock_no second);
                    // EndShowMessageUnlock queues MarketPlace when the first button is chosen.
                    case OperationType.UnlockCompleteGame:
                        try
                        {
                            if (!Guide.IsVisible)
                            {
                                PlayerIndex checkPlayerIndex = MenuScreen.mainPlayerIndex.Value;
                                string title = " ";
                                string description = Resources.Unlock_desciption.Substring(0, Math.Min(Resources.Unlock_desciption.Length, 250));
                                string[] buttons = { Resources.Unlock_yes, Resources.Unlock_no };

                                Guide.BeginShowMessageBox(checkPlayerIndex,
                                                          title,
                                                          description,
                                                          buttons, 0, MessageBoxIcon.None,
                                                          new AsyncCallback(EndShowMessageUnlock),
                                                          null);
                                Operations.RemoveAt(0);
                            }
                        }
                        catch (Exception)
                        {
                        }
                        break;

                    // The finally block always removes this operation and queues LoadPlayerData,
                    // so player data is reloaded after the marketplace. If opening it fails,
                    // ShowMessage is queued before LoadPlayerData, so the error text is shown
                    // first.
                    case OperationType.MarketPlace:
                        try
                        {
                            if (!Guide.IsVisible)
                            {
                                Guide.ShowMarketplace(MenuScreen.mainPlayerIndex.Value);
                            }
                        }
                        catch (Exception)
                        {
                            TextMessage = Resources.Unlock_error;
                            Operations.Add(OperationType.ShowMessage);
                        }
                        finally
                        {
                            Operations.RemoveAt(0);
                            Operations.Add(OperationType.LoadPlayerData);
                        }
                        break;

                    // Clears every screen, shows the error box with an exit callback and starts a
                    // timer thread that exits on its own. If showing the box throws, the break
                    // skips removal and the thread, so the whole case runs again next frame.
                    case OperationType.LoadingError:
                       
                        CleanComponents();

                        // Si hay cualquier cosa la ha petado mal
                        // mostramos un mensaje y saldremos del programa.
                        try
                        {
                            if (!Guide.IsVisible)
                            {
                                // A main player may not exist yet during startup, so a fallback
                                // index is used.
                                PlayerIndex checkPlayerIndex = GetAnyPlayerIndex();
                                string title = " ";
                                string description = Resources.Loading_error.Substring(0, Math.Min(Resources.Loading_error.Length, 250));
                                string[] buttons = { "Ok" };

                                Guide.BeginShowMessageBox(checkPlayerIndex,
                                                          title,
                                                          description,
                                                          buttons, 0, MessageBoxIcon.Error,
                                                          new AsyncCallback(EndShowMessageExit),
                                                          null);
                            }

                            Operations.RemoveAt(0);
                        }
                        catch (Exception)
                        {
                            break;
                        }

                        // Gives the exit a ten-second deadline in case the message box callback
                        // never arrives.
                        thExit = new Thread(ExitThreadFunction);
                        thExit.Start();
                        break;

                    default:
                        Operations.RemoveAt(0);
                        break;
                }
            }

            // Held for the entire loop, so messages added meanwhile wait and are drained in a
            // later frame.
            mutexMessages.WaitOne();

            // All queued messages run in order in one frame, and each screen message clears the
            // previous screen. For example, MenuScreen followed by StartScreen in the same frame
            // leaves only the LoadingScreen.
            while (Messages.Count > 0)
            {
                Message message = Messages[0];

                switch (message.Type)
                {
                    // Builds the screen chosen before the loading screen; with afterLoading still
                    // Exit nothing is added.
                    case Message.MessageType.AfterLoadingScreen:
                        CleanComponents();

                        switch (afterLoading)
                        {
                            case Message.MessageType.GameScreen:
                                Components.Add(new GameScreen(this));
                                break;

                            case Message.MessageType.StartScreen:
                                Components.Add(new StartScreen(this));
                                break;
                        }
                        break;

                    // Music stops before the loading screen, and afterLoading makes the later
                    // AfterLoadingScreen build a GameScreen.
                    case Message.MessageType.GameScreen:
                        CleanComponents();

                        this.Sound.StopMusic();
                        afterLoading = Message.MessageType.GameScreen;

                        Components.Add(new LoadingScreen(this));
                        break;

                    // Menus are built directly with no loading screen in between.
                    case Message.MessageType.MenuScreen:
                        CleanComponents();

                        if (message.Data != null)
                        {
                            MenuScreenLayout = (string)message.Data;
                        }

                        Components.Add(new MenuScreen(this));
                        break;

                    // Music is not stopped here, unlike the GameScreen path.
                    case Message.MessageType.StartScreen:
                        CleanComponents();

                        afterLoading = Message.MessageType.StartScreen;

                        Components.Add(new LoadingScreen(this));
                        break;

                    // Only loads assets; the current screen components stay in place.
                    case Message.MessageType.LoadMainContent:
                        LoadMainContent();
                        break;

                    case Message.MessageType.Exit:
                        this.Exit();
                        break;
                }

                // Removing only after handling keeps the loop going until the list is empty.
                Messages.RemoveAt(0);
            }

            mutexMessages.ReleaseMutex();

            base.Update(gameTime);
        }

        protected override void Draw(GameTime gameTime)
        {
            base.Draw(gameTime);
        }
        #endregion

        #region Functions
        /// <summary>
        /// Removes and disposes each component after the first FixedComponentCount, always taking
        /// the one at index FixedComponentCount while the list shifts down. For example,
        /// [GamerServicesComponent, MenuScreen] loses the MenuScreen in one pass. The cast means
        /// every screen must derive from GameComponent.
        /// </summary>
        private void CleanComponents()
        {
            if (Components.Count < FixedComponentCount)
            {
                return;
            }

            while (Components.Count > FixedComponentCount)
            {
                GameComponent component = (GameComponent)Components[FixedComponentCount];
                Components.Remove(component);
                component.Dispose();
                component = null;
            }
        }

        /// <summary>
        /// Returns the main player when one is set. Otherwise it uses the signed-in gamer at
        /// PlayerIndex.One, and falls back to PlayerIndex.One when there is none or the lookup
        /// throws.
        /// </summary>
        private PlayerIndex GetAnyPlayerIndex()
        {
            // BUG FIX. 260
            // Si estamos en el start o en el menu podemos usar el main player
            if (MenuScreen.mainPlayerIndex.HasValue)
            {
                return MenuScreen.mainPlayerIndex.Value;
            }
            else
            {
                // Si peta, usamos cualquier contorl
                // Cojemos el primer controller
                
                // Para fixear http://forums.create.msdn.com/forums/p/45147/634825.aspx
                try
                {

                    if (Gamer.SignedInGamers[PlayerIndex.One] != null)
                    {
                        return Gamer.SignedInGamers[PlayerIndex.One].PlayerIndex;
                    }
                }
                catch (Exception)
                {
                    return PlayerIndex.One;
                }

                return PlayerIndex.One;
            }
        }

        /// <summary>
        /// Completes the asynchronous box; the chosen button is not used.
        /// </summary>
        private void EndShowMessage(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);
        }

        /// <summary>
        /// Completes the box, stops the timer thread so it returns without calling Exit, then
        /// exits. If the box closes before thExit is assigned, the interrupt throws and the
        /// exception is swallowed.
        /// </summary>
        private void EndShowMessageExit(IAsyncResult result)
        {
            Guide.EndShowMessageBox(result);

            try
            {
                // aborto el thread de llamada de exit
                thExit.Interrupt();
            }
            catch (Exception)
            {
            }

            this.Exit();
        }

        /// <summary>
        /// Waits ten seconds before exiting; an interrupt from EndShowMessageExit makes it return
        /// without exiting.
        /// </summary>
        private void ExitThreadFunction()
        {
            try
            {
                Thread.Sleep(10000);
            }
            catch (ThreadInterruptedException)
            {
                return;
            }
            this.Exit();
        }

        /// <summary>
        /// The result is null when the box is dismissed without a choice and 0 for the first button
        /// (Unlock_yes); only 0 queues MarketPlace.
        /// </summary>
        private void EndShowMessageUnlock(IAsyncResult result)
        {
            int? dialogResult = Guide.EndShowMessageBox(result);

            if (dialogResult != null)
            {
                if (dialogResult == 0)
                {
                    Operations.Add(OperationType.MarketPlace);
                }
            }
        }

        /// <summary>
        /// Loads fonts, sprites, layouts, colours, stages and menu layouts, appends extra option
        /// names, loads the menu textures and sets default selections. Any exception queues
        /// LoadingError and leaves MaincontentLoaded false, with assets loaded before the failure
        /// still assigned.
        /// </summary>
        private void LoadMainContent()
        {
            try
            {
                NumbersFont = Content.Load<SpriteFont>("Fonts/NumbersFont");
                MenuFont = Content.Load<SpriteFont>("Fonts/MenuFont");
                NumbersLevelFont = Content.Load<SpriteFont>("Fonts/NumbersLevel");
                NumbersScoreFont = Content.Load<SpriteFont>("Fonts/NumbersScore");

                Sprites[(int)SpritesIndex.Ball] = Content.Load<Texture2D>("Game/Ball");
                Sprites[(int)SpritesIndex.PaddleBlue] = Content.Load<Texture2D>("Game/Paddle Blue");
                Sprites[(int)SpritesIndex.PaddleRed] = Content.Load<Texture2D>("Game/Paddle Red");
                Sprites[(int)SpritesIndex.PaddleBlueShort] = Content.Load<Texture2D>("Game/Paddle Blue short");
                Sprites[(int)SpritesIndex.PaddleRedShort] = Content.Load<Texture2D>("Game/Paddle Red short");
                Sprites[(int)SpritesIndex.PaddleGreen] = Content.Load<Texture2D>("Game/Paddle Green");
                Sprites[(int)SpritesIndex.Sideband] = Content.Load<Texture2D>("Game/Sideband");
                Sprites[(int)SpritesIndex.SidebandAddon] = Content.Load<Texture2D>("Game/Sideband addon");
                Sprites[(int)SpritesIndex.Bright] = Content.Load<Texture2D>("Game/Bright density low");
                Sprites[(int)SpritesIndex.PaddleAuraRed] = Content.Load<Texture2D>("Game/Paddle aura red");
                Sprites[(int)SpritesIndex.PaddleAuraBlue] = Content.Load<Texture2D>("Game/Paddle aura blue");
                Sprites[(int)SpritesIndex.PaddleAuraGreen] = Content.Load<Texture2D>("Game/Paddle aura green");
                Sprites[(int)SpritesIndex.BallAura] = Content.Load<Texture2D>("Game/Ball aura");
                Sprites[(int)SpritesIndex.SidebandEnergy] = Content.Load<Texture2D>("Game/Sideband BW");
                Sprites[(int)SpritesIndex.SidebandAddonEnergy] = Content.Load<Texture2D>("Game/Sideband addon BW");
                Sprites[(int)SpritesIndex.Wall] = Content.Load<Texture2D>("Game/Wall");
                Sprites[(int)SpritesIndex.WallEnergy] = Content.Load<Texture2D>("Game/Wall BW");
                Sprites[(int)SpritesIndex.PaddleHorizontal1] = Content.Load<Texture2D>("Menus/Paddle horizontal");
                Sprites[(int)SpritesIndex.PaddleHorizontal2] = Content.Load<Texture2D>("Menus/Paddle horizontal aura");

                // These three text assets use the same language suffix as the loading texture.
                Layouts[(int)LayoutsIndex.PressAToBegin] = Content.Load<Texture2D>("TextAssets/PressAToBegin_" + AuxFunc.GetSystemLanguageName());
                Layouts[(int)LayoutsIndex.Pause] = Content.Load<Texture2D>("TextAssets/Pause_" + AuxFunc.GetSystemLanguageName());
                Layouts[(int)LayoutsIndex.QuitSure] = Content.Load<Texture2D>("TextAssets/QuitSure_" + AuxFunc.GetSystemLanguageName());
                
                // Loads "xboxControllerButtonGuide1" to "4" into consecutive slots; for example, i
                // = 2 fills XboxGuide3 from "Layouts/xboxControllerButtonGuide3".
                for (int i = 0; i < 4; ++i)
                {
                    Layouts[(int)LayoutsIndex.XboxGuide1 + i] = Content.Load<Texture2D>("Layouts/xboxControllerButtonGuide" + (i + 1));
                }
                
                Layouts[(int)LayoutsIndex.ControllerFront] = Content.Load<Texture2D>("Menus/con_front_ortho");
                Layouts[(int)LayoutsIndex.LeftStick] = Content.Load<Texture2D>("Menus/xboxControllerLeftThumbstick");
                Layouts[(int)LayoutsIndex.RightStick] = Content.Load<Texture2D>("Menus/xboxControllerRightThumbstick");
                Layouts[(int)LayoutsIndex.OptionLeft] = Content.Load<Texture2D>("Menus/Option left");
                Layouts[(int)LayoutsIndex.Panel] = Content.Load<Texture2D>("Menus/Panel");
                Layouts[(int)LayoutsIndex.IconController] = Content.Load<Texture2D>("Menus/Icon controller");
                Layouts[(int)LayoutsIndex.IconKeyboard] = Content.Load<Texture2D>("Menus/Icon keyboard");
                Layouts[(int)LayoutsIndex.Arrow] = Content.Load<Texture2D>("Menus/Arrow");

                Colors[(int)ColorsIndex.None] = Content.Load<Texture2D>("Colors/None");
                Colors[(int)ColorsIndex.Black] = Content.Load<Texture2D>("Colors/Black");
                Colors[(int)ColorsIndex.White] = Content.Load<Texture2D>("Colors/White");
                Colors[(int)ColorsIndex.Gray] = Content.Load<Texture2D>("Colors/Gray");

                // Must be loaded before the loop below, which uses its count.
                StagesConfig = Content.Load<List<StageConfig>>("Game/Stages");
                _menuScreens = Content.Load<Dictionary<string, MenuScreenLayout>>("Texts/menus");

                // Appends one "Colors/None" name per stage to the first Score Mode option; with
                // five stages it adds five entries.
                for (int i = 0; i < StagesConfig.Count; ++i)
                {
                    MenuScreens["Config_Score Mode"].Options[0].OptionsName.Add("Colors/None");
                }

                // Fixed counts of "Colors/None" names are appended to specific Versus Mode options
                // by index, so these indexes must match the option order in the menus asset.
                for (int i = 0; i < 19; ++i)
                {
                    MenuScreens["Config_Versus Mode"].Options[6].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 21; ++i)
                {
                    MenuScreens["Config_Versus Mode"].Options[12].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 31; ++i)
                {
                    MenuScreens["Config_Versus Mode"].Options[13].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 21; ++i)
                {
                    MenuScreens["Config_Versus Mode"].Options[15].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 31; ++i)
                {
                    MenuScreens["Config_Versus Mode"].Options[16].OptionsName.Add("Colors/None");
                }


                // Para no desincronizar añado todos los colores aqui.
                for (int i = 0; i < 21; ++i)
                {
                    MenuScreens["Config_Practice Mode"].Options[4].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 31; ++i)
                {
                    MenuScreens["Config_Practice Mode"].Options[5].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 21; ++i)
                {
                    MenuScreens["Config_Practice Mode"].Options[12].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 31; ++i)
                {
                    MenuScreens["Config_Practice Mode"].Options[13].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 21; ++i)
                {
                    MenuScreens["Config_Practice Mode"].Options[15].OptionsName.Add("Colors/None");
                }

                for (int i = 0; i < 31; ++i)
                {
                    MenuScreens["Config_Practice Mode"].Options[16].OptionsName.Add("Colors/None");
                }

                // One texture library is shared by every menu layout's Load call.
                LibraryTexture2D libraryTextures = new LibraryTexture2D(Content);

                // Runs after the appended names so each layout loads textures for its full option
                // list.
                foreach (KeyValuePair<string, MenuScreenLayout> item in MenuScreens)
                {
                    item.Value.Load(libraryTextures);
                }

                // Default selections are set after loading and index into each option's list, so
                // they must stay within the list lengths built above.
                MenuScreens["Config_Versus Mode"].Options[1].OptionSelected = 1;
                MenuScreens["Config_Versus Mode"].Options[3].OptionSelected = 1;
                MenuScreens["Config_Versus Mode"].Options[6].OptionSelected = 2;

                MenuScreens["Config_Practice Mode"].Options[1].OptionSelected = 1;
            }
            catch (Exception)
            {
                Operations.Add(OperationType.LoadingError);
                return;
            }

            MaincontentLoaded = true;
        }
        #endregion
    }
}
