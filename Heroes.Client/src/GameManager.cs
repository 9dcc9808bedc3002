/*
 * Boots and runs the game client as a single persistent MonoBehaviour. Awake builds the two window
 * managers and the downloader. The first Update starts FirstStartSequence, which creates the
 * loading screen and screen locker and then runs ConnectionSequence: auth, content downloads,
 * balance, the network connection, the map window, and finally FinishConnectionSequence.
 * Disconnects, downloader errors and a resume after a lost connection all go through
 * RestartApplication. It tears down windows, then runs a callback that usually shows a fatal
 * error, and closing that error starts the connection sequence again. A counted screen lock, the
 * current loading screen and the current system message are shared by all these paths.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Linq;
using System.Threading;
using log4net;
using Heroes.Client.NetworkClient;
using Heroes.Common.NetworkFramework;
using Heroes.Common;
using Heroes.Common.Balance;
using Heroes.Common.Operations;
using Heroes.Common.Balance.Quests;
using Heroes.Common.Game.Map;
using Heroes.Common.Game.Battle;
using Heroes.Common.Game;
using Heroes.Common.Tools;
using Time = Heroes.Common.NetworkFramework.Time;

/// <summary>
/// The static accessors below all read through Instance, so calling any of them can create the
/// GameManager. Each returns null until Awake or the connection sequence has assigned that field.
/// </summary>
public class GameManager : MonoBehaviour
{
	/// <summary>
    /// log for current class
    /// </summary>
    public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
	/// <summary>
	/// Filled lazily by the Instance getter and then reused.
	/// </summary>
	private static GameManager mInstance = null;
	/// <summary>
	/// Set in the inspector. FinishConnectionSequence plays it at volume 0.5 and hands it to the
	/// window manager, once the game has loaded.
	/// </summary>
	[SerializeField]
	private AudioClip _defaultMusic;
	/// <summary>
	/// Loaded in Awake. Any ServerType whose lowercase form contains "production" counts as
	/// production, which turns off cheats, shows the Production objects and changes the ad
	/// behaviour. ServerType is also the key into the server list.
	/// </summary>
	private NetworkLoginAssetData _loginData;
	private CachedPrefabs _cachedPrefabs;
	private NetworkConnection _networkConnection;
	private WindowManager _windowManager;
	private WindowManager _topMostWindowManager;
	private PopupMessages _popupMessageManager;
	private GameModeSwitcher _gameModeSwitcher;
	private DownloadManager _downloadManager;
	private TutorialManager _tutorialManager;
	private BattleStateHandler _defaultBattleStateHandler;
	/// <summary>
	/// Non-null only while a loading screen is up. FinishConnectionSequence and StopLoadingScreen
	/// clear it, which lets ShowLoadingScreenCoroutine build a new one on the next restart.
	/// </summary>
	private LoadingScreen _loadingScreen; // Only this window has progress set

	/// <summary>
	/// Created in ConnectionSequence when the server reports an active attack. It is cleared when
	/// its button is pressed, or when FinishConnectionSequence or a restart discards it.
	/// </summary>
	private Window _youAreUnderAttackWindow;
	private Window _systemMessage; // only for tracking and interrupting
	/// <summary>
	/// Counts LockScreen calls that have not yet been matched by UnlockScreen.
	/// FinishConnectionSequence waits for it to reach 0, and RestartApplicationInternal forces it
	/// back to 0.
	/// </summary>
	private int _lockCount;
	private ScreenLocker _screenLocker;
	/// <summary>
	/// Lets RestartApplication detect that an earlier restart coroutine is still running.
	/// </summary>
	private bool _restartInProgress;

	/// <summary>
	/// Gathers the ShutdownEvent and AuthKeyEvent subscriptions made in ConnectionSequence. The
	/// shown code only ever adds to it.
	/// </summary>
	private List<ISubscription> _subscriptions = new List<ISubscription>();

    public AudioClip DefaultMusic
    {
        get { return _defaultMusic; }
    }

	public static GameManager Instance
	{
		get
		{
			// Looks for an existing GameManager in the scene first, and creates a "_GameManager"
			// object only when none is found.
			if (mInstance == null)
			{
				mInstance = FindObjectOfType(typeof(GameManager)) as GameManager;
	            if (mInstance == null)
				{
					var go = new GameObject("_GameManager");
					// DontDestroyOnLoad applies only in play mode, so the call is skipped when the
					// getter runs from the editor.
					if (Application.isPlaying)
						DontDestroyOnLoad(go);
					mInstance = go.AddComponent<GameManager>();
				}
			}
			return mInstance;
		}
	}

	public static CachedPrefabs CachedPrefabs
	{
		get { return Instance._cachedPrefabs; }
	}

	public static NetworkConnection NetworkConnection
	{
		get { return Instance._networkConnection; }
	}

	public static WindowManager WindowManager
	{
		get { return Instance._windowManager; }
	}

	public static WindowManager TopMostWindowManager
	{
		get { return Instance._topMostWindowManager; }
	}

    public static PopupMessages PopupMessages
    {
        get { return Instance._popupMessageManager; }
    }

	public static GameModeSwitcher GameModeSwitcher
	{
		get { return Instance._gameModeSwitcher; }
	}

	public static DownloadManager DownloadManager
	{
		get { return Instance._downloadManager; }
	}

	public static TutorialManager TutorialManager
	{
		get { return Instance._tutorialManager; }
	}

	public static BattleStateHandler DefaultBattleStateHandler
	{
		get { return Instance._defaultBattleStateHandler; }
	}

	/// <summary>
	/// Returns false outside play mode and before CreateNetworkConnection has assigned a
	/// connection. Otherwise the result comes from the connection's IsReady flag.
	/// </summary>
	public static bool IsInGameState
	{
		get
		{
			if (Application.isPlaying == false)
				return false;
			if (NetworkConnection == null)
				return false;
			return NetworkConnection.IsReady;
		}
	}

    /// <summary>
    /// The window is set up in the creation callback and prefilled with the current player name.
    /// Closing it sends the entered text to ChangeMyName with an empty completion callback. The
    /// input is validated against the PlayerName text restrictions.
    /// </summary>
    public static void ShowChangePlayerNameWindow()
    {
        WindowManager.Create<InputBox>("SystemWindows/InputBox", delegate(InputBox wnd)
        {
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Text = GameEngine.Localization.GetTextForce("change_name_text");
            wnd.InputText = NetworkConnection.PublicProfile.PlayerName;
            wnd.OnCloseEvent += delegate (string text)
            {
                NetworkConnection.ChangeMyName(text, () => { });
            };
            wnd.SetupValidation(TextRestrictions.PlayerName);
        });
    }

	public bool IsScreenLocked
	{
		get { return _lockCount > 0; }
	}

	/// <summary>
	/// The lock is reference counted, so only the 0→1 step runs the locker. For example, two
	/// LockScreen calls followed by one UnlockScreen leave the count at 1 and the screen locked.
	/// The `_screenLocker` test uses Unity's object-to-bool conversion, so nothing is run before
	/// FirstStartSequence has created the locker.
	/// </summary>
	public void LockScreen()
	{
		if (_lockCount == 0 && _screenLocker)
			_screenLocker.Run();
		++_lockCount;
	}

	/// <summary>
	/// Only the step back to 0 stops the locker. An extra call takes the count below 0 and is
	/// logged as an error; the count is not clamped.
	/// </summary>
	public void UnlockScreen()
	{
		--_lockCount;
		if (_lockCount == 0 && _screenLocker)
			_screenLocker.Stop();
		if (_lockCount < 0)
			Debug.LogError("UnlockScreen error: _lockCount < 0");
	}

	/// <summary>
	/// RestartApplicationInternal runs on GameEngine. Stopping all of GameEngine's coroutines is
	/// therefore how an unfinished restart gets cancelled, and it also stops every other coroutine
	/// started on GameEngine, such as FirstStartSequence. The screen lock taken here is never
	/// unlocked explicitly; RestartApplicationInternal discards it by resetting the count.
	/// </summary>
	private void RestartApplication(System.Action onRestarted)
	{
		Debug.Log("RestartApplication: beginning application restart");

		if (_restartInProgress)
		{
			Debug.Log("RestartApplication: previous restart not finished, stopping it");
			GameEngine.Instance().StopAllCoroutines();
		}

		_restartInProgress = true;
		GameEngine.Instance().RestoreFrameRate();

		Debug.Log("RestartApplication: locking screen");
		LockScreen();

		Debug.Log("RestartApplication: starting restart coroutine");
		// The coroutine runs on GameEngine and not on this object because it calls
		// StopAllCoroutines on this GameManager, which would otherwise stop the restart itself.
		GameEngine.Instance().StartCoroutine(RestartApplicationInternal(onRestarted));
	}

	private IEnumerator RestartApplicationInternal(System.Action onRestarted)
	{
		Debug.Log("RestartApplicationInternal: showing loading screen");
		// The loading screen is shown first so the teardown below happens behind it. If a loading
		// screen already exists, this step returns at once.
		yield return ShowLoadingScreenCoroutine();

		Debug.Log("RestartApplicationInternal: stopping all activities");
		// Stops every coroutine started on this GameManager: the connection sequence,
		// FinishConnectionSequence, shutdown notifications and the scene loads started from the
		// map window callback.
		StopAllCoroutines();

		Debug.Log("RestartApplicationInternal: finalizing previous scene loading");
		// Runs after StopAllCoroutines so that scene loads killed by that call are settled before
		// windows are destroyed.
		yield return SceneLoadManager.ProcessKilledLoadingCoroutines();

		// Setting the count directly discards the lock taken by RestartApplication and any locks
		// held by the stopped coroutines, none of which will call UnlockScreen now.
		_lockCount = 0;
		_youAreUnderAttackWindow = null;
		_systemMessage = null;

		Debug.Log("RestartApplicationInternal: stopping screen locker");
		// The locker is stopped here and spared by the DestroyAll call below. It is created only
		// once, in FirstStartSequence, and is reused for the whole run.
		if (_screenLocker.State == WindowState.Default)
			_screenLocker.Stop();

		Debug.Log("RestartApplicationInternal: destroying top most windows");
		// Every top-most window except the loading screen is destroyed. This includes fatal error
		// boxes and the under-attack window, whose fields were cleared above.
		_topMostWindowManager.DestroyAll(new List<Window> { _loadingScreen });

		Debug.Log("RestartApplicationInternal: destroying others windows");
		_windowManager.DestroyAll(new List<Window> { _screenLocker });

		Debug.Log("RestartApplicationInternal: restart finished, calling callback");
		_restartInProgress = false;
		// The callback decides what comes next: an immediate new connection sequence, or a fatal
		// error box whose close starts one.
		onRestarted();
	}

	/// <summary>
	/// Does nothing while a YesNoMessageBox is the current system message. Otherwise it restarts,
	/// disconnects the old connection and runs the connection sequence again.
	/// </summary>
	public void Reconnect()
	{
		if (!CanReconnect())
			return;

		RestartApplication(() =>
		{
			if (_networkConnection != null)
				_networkConnection.Disconnect();
			StartConnectionSequence();
		});
	}

    /// <summary>
    /// NeedTownhallUpgradeException produces a message only when the required level is above the
    /// home town's current level. The text comes from balance data for the town hall type at the
    /// required level, so a required level of 5 with a current level of 3 reads level-5 data. Temp
    /// errors show localized text and anything else shows e.ToString(). Every message shows for 2
    /// seconds through PopupMessages, which ConnectionSequence creates.
    /// </summary>
    public void HandleException(Exception e)
    {
        if (e is NeedTownhallUpgradeException)
        {
            NeedTownhallUpgradeException needLevel = (NeedTownhallUpgradeException)e;
            MapObjectData townhallData = NetworkConnection.PrivateProfile.MapManager
                .HomeTown.GetComponent<TypeLevelComponent>().BalanceData;
            if (needLevel.RequiredLevel > townhallData.Level)
            {
                MapObjectData balanceData = Balance.MapObjectsCommonBalance
                    .GetData(townhallData.Type, needLevel.RequiredLevel);
                PopupMessages.ShowMessage(PopupMessageType.Error, GameUtils.GetMapObjectTextFromTextId("popup_message_building_required", balanceData), 2.0f);
            }
        }
        else if (e is TempErrorException)
        {
            TempErrorException tempError = (TempErrorException)e;
            PopupMessages.ShowMessage(PopupMessageType.Error, tempError.ToLocalizedText(GameEngine.Localization) , 2.0f);
        }
        else
        {
            PopupMessages.ShowMessage(PopupMessageType.Error, e.ToString(), 2.0f);
        }
    }

	/// <summary>
	/// The old connection's state handler is detached before Disconnect, so its shutdown does not
	/// reach _networkConnection_OnConnectionStateChanged.
	/// </summary>
	private IEnumerator CreateNetworkConnection(Uri serverUrl)
	{
		if (_networkConnection != null)
		{
			_networkConnection.OnConnectionStateChanged -= _networkConnection_OnConnectionStateChanged;
			_networkConnection.Disconnect();
		}

		// Auth data arrives through a callback that may fire later. The nullable acts as the
		// completion flag, and it is polled once per frame until it has a value.
		AuthorizationManager.AuthData? authData = null;
		GameEngine.AuthManager.GetAuthData(data => { authData = data; });
		while (!authData.HasValue)
			yield return new WaitForEndOfFrame();
		
		string advertisingID = string.Empty;
		bool limitAdvertising = false;
		// Reads the advertising ID through Android JNI. On any other platform, or on failure, the
		// exception is logged and the defaults of an empty ID and false are kept.
		try
		{
			AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
			AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
			AndroidJavaClass client = new AndroidJavaClass("com.google.android.gms.ads.identifier.AdvertisingIdClient");	
			AndroidJavaObject adInfo = client.CallStatic<AndroidJavaObject> ("getAdvertisingIdInfo", currentActivity);
			advertisingID = adInfo.Call<string>("getId").ToString(); 
			limitAdvertising = adInfo.Call<bool>("isLimitAdTrackingEnabled");
		}
		catch(Exception e)
		{
			Debug.LogError("Error getting advertising id: " + e);
		}

		// Each connection gets a new default battle state handler, which DefaultBattleStateHandler
		// then exposes.
		_defaultBattleStateHandler = new BattleStateHandler();

		// Errors reported by the connection are shown with ShowError, which is a plain modal box
		// that does not reconnect.
		_networkConnection = new NetworkConnection(Application.version, serverUrl,
			authData.Value.authProvider, authData.Value.userId, authData.Value.password,
			GameEngine.Localization.GetLang(), advertisingID, (error) =>
			{
				ShowError(error.ToLocalizedText(GameEngine.Localization));
			});

		_networkConnection.BattleStateHandler = _defaultBattleStateHandler;
		_networkConnection.OnConnectionStateChanged += _networkConnection_OnConnectionStateChanged;
		// Reports 100% progress to Social only for quests that have a GooglePlayId, and only while
		// the local user is authenticated. The result of the report is ignored.
		_networkConnection.OnQuestFinished += delegate (Quest quest)
		{
			if (!string.IsNullOrEmpty(quest.GooglePlayId) && Social.localUser.authenticated)
			{
				Social.ReportProgress(quest.GooglePlayId, 100.0, delegate (bool success)
				{

				});
			}
		};

		// Replaces the GameModeSwitcher and TutorialManager made in Awake. Only this
		// TutorialManager is initialized with the GameManager.
		_gameModeSwitcher = new GameModeSwitcher();
		_tutorialManager = new TutorialManager();
		_tutorialManager.Initialize(this);
	}

	/// <summary>
	/// Keeps the credentials from the master server in PlayerPrefs. The AuthDataExpired branch of
	/// the disconnect handler deletes these same two keys.
	/// </summary>
	private void OnAuthKeyEvent(AuthKeyEvent e)
	{
		PlayerPrefs.SetString("AuthKeyUsername", e.Username);
		PlayerPrefs.SetString("AuthKeyPassword", e.Password);
		PlayerPrefs.Save();
	}

	private void OnDestroy()
	{
		if (_networkConnection != null)
			_networkConnection.Disconnect();
	}

	/// <summary>
	/// MoveScenesToCached runs before the singleton check, so it runs for every instance, including
	/// duplicates that then return early.
	/// </summary>
	private void Awake()
	{
        SceneLoadManager.MoveScenesToCached();

		if (Instance != this)
			return;

		if (!Utils.IsAlive(this))
			return;

        Utils.SaveUserInfo();

		_loginData = JsonAsset.Load<NetworkLoginAssetData>("_local/_loginData");

		// A server_type command-line argument overrides the value from the login asset.
		var arguments = new Arguments(Environment.GetCommandLineArgs());
		if (!string.IsNullOrEmpty(arguments["server_type"]))
			_loginData.ServerType = arguments["server_type"];

		// Shows either the Production or the Development child of EnableAtStart, and then enables
		// EnableAtStart itself.
		GameObject enableAtStart = Extensions.ForceFindRec(transform, "EnableAtStart").gameObject;
		if (_loginData.ServerType.ToLowerInvariant().Contains("production"))
		{
			Utils.SetVisible(enableAtStart, "Development", false);
			Utils.SetVisible(enableAtStart, "Production", true);

			CheatMode.OfferCheats = false;
		}
		else
		{
			Utils.SetVisible(enableAtStart, "Development", true);
			Utils.SetVisible(enableAtStart, "Production", false);
		}
		Utils.SetVisible(enableAtStart, true);

		if (Application.platform == RuntimePlatform.WindowsPlayer)
		{
			UnityEngine.Profiling.Profiler.enabled = false;

			// On the Windows player, the resolution is set only when screen-width and screen-height
			// are both given as numbers.
			int width, height;
			if (int.TryParse(arguments["screen-width"], out width) && int.TryParse(arguments["screen-height"], out height))
				Screen.SetResolution(width, height, false);
		}

		// Both managers live on this GameObject. Their Z ranges do not overlap: top-most windows
		// get 100–300 and regular windows get 310–800.
		_windowManager = gameObject.AddComponent<WindowManager>();
		_topMostWindowManager = gameObject.AddComponent<WindowManager>();

		_downloadManager = gameObject.AddComponent<DownloadManager>();
		// Downloader errors trigger an application restart through _downloadManager_OnError.
		_downloadManager.OnError += _downloadManager_OnError;

		_windowManager.SetZRange(310, 800);
		_topMostWindowManager.SetZRange(100, 300);

		_cachedPrefabs = GetComponent<CachedPrefabs>();
		// Created here so that Update, which checks _tutorialManager on Escape, has an object
		// before any connection exists. CreateNetworkConnection replaces both objects.
		_gameModeSwitcher = new GameModeSwitcher();
		_tutorialManager = new TutorialManager();

		// Low priority for background loading keeps asynchronous loads from taking too much
		// main-thread time.
		Application.backgroundLoadingPriority = UnityEngine.ThreadPriority.Low;
	}

	private bool doStart = false;

	/// <summary>
	/// Only sets the flag. Update then starts FirstStartSequence on GameEngine, outside the
	/// coroutines on this object that a restart stops.
	/// </summary>
	private void Start()
	{
		if (Instance != this)
			return;

		doStart = true;
	}

    private bool _adsInitialized = false;

    /// <summary>
    /// The SDK is initialized and the reward and close handlers are subscribed only on the first
    /// call. Each call after that only requests a video when none is loaded.
    /// FinishConnectionSequence calls this after every successful connection, and exceptions are
    /// logged without being rethrown.
    /// </summary>
    public void InitializeAds()
    {
        try
        {
            if (!_adsInitialized)
            {
                string appId = "ca-app-pub-0000000000000000~0000000000";
                if (appId == null)
                    return;

                _adsInitialized = true;

                GoogleMobileAds.Api.MobileAds.Initialize(appId);


                GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdRewarded += HandleRewardBasedVideoOnAdRewarded; ;
                GoogleMobileAds.Api.RewardBasedVideoAd.Instance.OnAdClosed += HandleRewardBasedVideoOnAdClosed;
            }

            if (_adsInitialized)
            {
                RequestRewardedVideo();
            }
        }
        catch (Exception e)
        {
            log.Fatal("InitializeAds failed", e);
        }
    }

    /// <summary>
    /// A closed ad leads to a request for the next one, so a video is usually ready for the next
    /// call.
    /// </summary>
    void HandleRewardBasedVideoOnAdClosed(object sender, EventArgs e)
    {
        RequestRewardedVideo();
    }

    /// <summary>
    /// Returns true when ads were never initialized. ShowRewardedVideo handles that case by itself.
    /// </summary>
    public bool IsRewardedVideoLoaded()
    {
        if (!_adsInitialized)
            return true;
        return GoogleMobileAds.Api.RewardBasedVideoAd.Instance.IsLoaded();
    }

    /// <summary>
    /// Holds the callback from the latest ShowRewardedVideo call. It is not cleared after use; the
    /// next call replaces it.
    /// </summary>
    Action<GoogleMobileAds.Api.Reward> _onAdFinished = null;

    /// <summary>
    /// Without ads initialized, non-production builds call the callback at once with Amount 1.0 and
    /// an empty Type, and production builds do nothing. With ads initialized but no video loaded,
    /// nothing is shown and the callback is never called.
    /// </summary>
    public void ShowRewardedVideo(Action<GoogleMobileAds.Api.Reward> onAdFinished)
    {
        if (!_adsInitialized)
        {
            if (!_loginData.ServerType.ToLowerInvariant().Contains("production"))
            {
                onAdFinished(new GoogleMobileAds.Api.Reward()
                {
                    Amount = 1.0,
                    Type = string.Empty
                });
            }
            return;
        }

        if (GoogleMobileAds.Api.RewardBasedVideoAd.Instance.IsLoaded())
        {
            _onAdFinished = onAdFinished;
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.Show();
        }
    }

    /// <summary>
    /// Runs from the SDK's OnAdRewarded event. It logs the reward and passes the SDK's Reward
    /// object unchanged to the stored callback.
    /// </summary>
    private void HandleRewardBasedVideoOnAdRewarded(object sender, GoogleMobileAds.Api.Reward args)
    {
        string type = args.Type;
        double amount = args.Amount;
        print("User rewarded with: " + amount.ToString() + " " + type);

        if (_onAdFinished != null)
            _onAdFinished(args);
    }

    /// <summary>
    /// Returns early when ads are not initialized or a video is already loaded. Non-production
    /// server types use a different ad unit ID. Exceptions are logged, not rethrown.
    /// </summary>
    void RequestRewardedVideo()
    {
        try
        {
            if (!_adsInitialized)
                return;

            if (GoogleMobileAds.Api.RewardBasedVideoAd.Instance.IsLoaded())
                return;

            string adUnitId = "ca-app-pub-0000000000000000/0000000000";

            if (!_loginData.ServerType.ToLowerInvariant().Contains("production"))
            {
                adUnitId = "ca-app-pub-3940256099942544/5224354917";
            }

            GoogleMobileAds.Api.AdRequest request =
                new GoogleMobileAds.Api.AdRequest.Builder().Build();
            GoogleMobileAds.Api.RewardBasedVideoAd.Instance.LoadAd(request, adUnitId);
        }
        catch (Exception e)
        {
            log.Fatal("RequestRewardedVideo failed", e);
        }
    }

	/// <summary>
	/// Runs once, from Update. Window creation finishes in callbacks, so the loop waits until both
	/// the loading screen and the locker exist before the connection sequence can use them.
	/// </summary>
	private IEnumerator FirstStartSequence()
	{
        yield return ShowLoadingScreenCoroutine();

        _windowManager.Create<ScreenLocker>("SystemWindows/ScreenLocker", delegate(ScreenLocker wnd)
        {
            _screenLocker = wnd;
	        _screenLocker.IsModal = true;
			_screenLocker.Layer = WindowLayers.ScreenLocker;
        });

		while (_loadingScreen == null || _screenLocker == null)
			yield return new WaitForEndOfFrame();

        // Move VkApi to top
        Transform vkApi = Extensions.ForceFindRec(transform, "VkApi");
        // Clearing the parent makes VkApi a root object, no longer under this GameManager's
        // transform.
        vkApi.parent = null;
        vkApi.gameObject.SetActive(true);

        Transform errorsUi = Extensions.ForceFindRec(transform, "ErrorsUI");
        errorsUi.gameObject.SetActive(true);

		// Google Play is set up before the first connection attempt.
		GameEngine.Instance().InitGooglePlay();

		StartConnectionSequence();
	}

    private void Update()
    {
        if (doStart == true) 
        {
			GameEngine.Instance().StartCoroutine(FirstStartSequence ());
			doStart = false;
        }

        // Top-most windows are checked before regular ones. In each manager the sorted list is
        // walked from the end, and GoBack is sent to the first window that does not ignore it, so
        // one press closes at most one window. When no window took the press, or a tutorial is
        // visible without AppExitWorkaround, the app quits. For example, if the only top-most
        // window has IgnoreGoBack set, the regular manager is checked next.
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            bool windowClosed = false;
            var topWindowManagers = new List<WindowManager>();
            topWindowManagers.Add(TopMostWindowManager);
            topWindowManagers.Add(WindowManager);
            if (!_tutorialManager.IsTutorialVisible || _tutorialManager.AppExitWorkaround)
            {
                foreach (var wndManager in topWindowManagers)
                {
                    var curWindows = wndManager.GetSortedWindows();
                    for (int i = curWindows.Count - 1; i >= 0; --i)
                    {
                        Window wnd = curWindows[i];
                        if (wnd.IgnoreGoBack)
                            continue;

                        wnd.GoBack();
                        windowClosed = true;
                        break;
                    }

                    if (windowClosed)
                        break;
                }
            }

            if (!windowClosed)
            {
                Utils.Quit();
            }
        }

		// While content is downloading, the connection update, the push token upload and the F2
		// reconnect are all skipped for that frame.
		if (_downloadManager != null && _downloadManager.IsDownloading())
			return;

		if (_networkConnection != null)
		{
            // TickCount is in milliseconds, so 123456 ms becomes 123.456 seconds as a decimal.
            _networkConnection.Update(Environment.TickCount / 1000m);

			if (_networkConnection.GetState() == NetworkConnectionState.Connected)
				_gameModeSwitcher.UpdateInConnnectedState();

            // Runs only on iOS and Android. The token is sent when it differs from the last
            // acknowledged one, no send is in flight, and the connection is up. LastSentPushToken
            // starts as null, so a null PushToken is never sent and the first non-null one is. The
            // fields change only in the response callback.
            string newPushToken = GameEngine.Instance().PushToken;
            if (Application.platform == RuntimePlatform.IPhonePlayer ||
			    Application.platform == RuntimePlatform.Android)
			{
                if (LastSentPushToken != newPushToken && !pushTokenSendingActive &&
					_networkConnection.GetState() == NetworkConnectionState.Connected)
				{
                    pushTokenSendingActive = true;
					_networkConnection.Protocol.SendBsonOperation(new UpdatePushTokenRequest { PushToken = newPushToken },
						delegate (OperationResponse response)
					{
						LastSentPushToken = newPushToken;
						pushTokenSendingActive = false;
					});
				}
			}
		}

		if (Cheats.Enabled && Input.GetKeyDown(KeyCode.F2))
		{
			Reconnect();
		}
	}

	/// <summary>
	/// Only a Disconnected state with a cause other than None triggers a restart. The callback then
	/// reads the cause from the same connection object, because the restart does not replace it.
	/// </summary>
	private void _networkConnection_OnConnectionStateChanged(NetworkConnectionState state)
	{
		if (state == NetworkConnectionState.Disconnected)
		{
			Debug.Log("_networkConnection_OnConnectionStateChanged: network connection is disconnected");
			if (_networkConnection.DisconnectedCause != DisconnectCause.None)
			{
				Debug.Log("_networkConnection_OnConnectionStateChanged: DisconnectedCause: " +
				          _networkConnection.DisconnectedCause + ", restarting application");
				RestartApplication(() =>
				{
					Debug.Log("_networkConnection_OnConnectionStateChanged: application restart finished");
					// The new TutorialManager is not initialized here. CreateNetworkConnection
					// replaces it again when the connection sequence reruns.
					_tutorialManager = new TutorialManager();
					// Removes the credentials saved by OnAuthKeyEvent and shows error code 3.
					// Download failures use code 2.
					if (_networkConnection.DisconnectedCause == DisconnectCause.AuthDataExpired)
					{
						PlayerPrefs.DeleteKey("AuthKeyUsername");
						PlayerPrefs.DeleteKey("AuthKeyPassword");
						ShowFatalError(GameEngine.Localization.GetTextForce("general_connection_error").Replace("%errorCode%", "3"));
					}
					else if (_networkConnection.DisconnectedCause == DisconnectCause.ClientOutdated)
					{
						HandleClientOutdated();
					}
					else if (_networkConnection.DisconnectedCause == DisconnectCause.FatalErrorException)
					{
						// For this cause the server's debug string is used as the localization
						// key.
						ShowFatalError(GameEngine.Localization.GetTextForce(_networkConnection.DisconnectedDebugString));
					}
					else if (_networkConnection.DisconnectedCause == DisconnectCause.ConnectionProblem)
					{
						ShowFatalError(GameEngine.Localization.GetTextForce("server_connection_error"));
					}
					else if (_networkConnection.DisconnectedCause == DisconnectCause.ConnectionLost)
					{
						ShowFatalError(GameEngine.Localization.GetTextForce("connection_lost_error"));
					}
					else if (_networkConnection.DisconnectedCause == DisconnectCause.ExceptionAtServer)
					{
						string debugString = _networkConnection.DisconnectedDebugString;
						// Keeps at most the first 1000 characters. A 2500-character string is cut
						// to 1000, and a 40-character one is left unchanged.
						debugString = debugString.Substring(0, Mathf.Min(debugString.Length, 1000));
						ShowFatalError(GameEngine.Localization.GetTextForce("server_error")
							.Replace("%debug_string%", debugString));
					}
				});
			}
		}
	}

	/// <summary>
	/// The OK button is relabelled, and closing the box opens a store page on Android and iOS only.
	/// ShowFatalError's own close handler, added before this one, also restarts the connection
	/// sequence.
	/// </summary>
	private void HandleClientOutdated()
	{
		Debug.Log("client is outdated, showing update dialog");
		ShowFatalError(GameEngine.Localization.GetTextForce("client_outdated"),
			(wnd) =>
			{
				wnd.OkButtonText = GameEngine.Localization.GetTextForce("update_button");
				wnd.OnCloseEvent += (ok) =>
				{
					if (Application.platform == RuntimePlatform.Android)
						Application.OpenURL("market://details?id=" + Application.bundleIdentifier);
					else if (Application.platform == RuntimePlatform.IPhonePlayer)
						Application.OpenURL("http://play.google.com/store/apps/details?id=" + Application.bundleIdentifier);
				};
			});
	}

	/// <summary>
	/// Both branches restart and show error code 2. The text used depends on whether the manifest
	/// was downloaded.
	/// </summary>
	private void _downloadManager_OnError()
	{
		Debug.Log("_downloadManager_OnError: Received downloader error, restarting application");
		if (DownloadManager.IsManifestDownloaded)
		{
			RestartApplication(() =>
			{
				Debug.Log("_downloadManager_OnError: application restart finished");
	            ShowFatalError(GameEngine.Localization.GetTextForce("general_connection_error").Replace("%errorCode%", "2"));
			});
		}
		else
		{
			RestartApplication(() =>
			{
				Debug.Log("_downloadManager_OnError: application restart finished");
	            ShowFatalError(GameEngine.Localization.GetTextForce("downloader_connection_error").Replace("%errorCode%", "2"));
			});
		}
	}

	/// <summary>
	/// Waits one frame so the progress text is drawn before auth starts, then polls the AuthManager
	/// until it is ready. The cheat prompt appears at most once per process, and never on
	/// production because Awake turns OfferCheats off there. While it is open it is the current
	/// system message, which blocks Reconnect.
	/// </summary>
	private IEnumerator AuthSequence()
	{
		_loadingScreen.SetProgressText(GameEngine.Localization.GetTextForce("load_progress_auth"));
		yield return new WaitForEndOfFrame();

		GameEngine.AuthManager.Start();
		while (!GameEngine.AuthManager.IsReady)
			yield return new WaitForEndOfFrame();

		if (!_cheatsOffered && CheatMode.OfferCheats)
		{
			_cheatsOffered = true;

			_loadingScreen.SetProgressText(String.Empty);
			bool cheatsFinished = false;
			TopMostWindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox",
				systemMessage =>
				{
					systemMessage.IsDeleteOnStop = true;
					systemMessage.Run();
					systemMessage.Layer = WindowLayers.SystemMessages;
					systemMessage.Text = "Enable cheats?";
					systemMessage.OnCloseEvent += yes =>
					{
						if (yes)
							Cheats.Enabled = true;
						cheatsFinished = true;
					};
					_systemMessage = systemMessage;
				});

			while (cheatsFinished == false)
				yield return new WaitForEndOfFrame();
		}
	}

	/// <summary>
	/// Each wait below polls once per frame. The sequence depends on FirstStartSequence or a
	/// restart having created the loading screen.
	/// </summary>
	private IEnumerator ConnectionSequence()
	{
        while (_loadingScreen == null)
            yield return new WaitForEndOfFrame();

		yield return AuthSequence();

		while (!GameEngine.IsReady)
			yield return new WaitForEndOfFrame();

		var serverListData = JsonAsset.Load<NetworkServerListAssetData>("ServerList");

		// The content addresses come from the server list entry named by the login data's
		// ServerType.
		_downloadManager.Init(serverListData.Servers[_loginData.ServerType].PrimaryContentAddresses,
			serverListData.Servers[_loginData.ServerType].SecondaryContentAddresses, _loginData.DownloaderEnabled);

		// Mirrors the downloader's progress and text on the loading screen until the manifest
		// stage is ready.
		while (!_downloadManager.IsReady())
		{
			float progress;
			string text;
			_downloadManager.GetDownloadProgress(out progress, out text);
			_loadingScreen.SetProgress(progress);
            _loadingScreen.SetProgressText(text);
			yield return new WaitForEndOfFrame();
		}

		// The minimum client version is checked only when the downloader is enabled. An outdated
		// client ends the sequence here, and the fatal error's close starts it again.
		if (_downloadManager.IsEnabled && !Tools.IsClientVersionAcceptable(Application.version, _downloadManager.Manifest.MinClientVersion))
		{
			HandleClientOutdated();
			yield break;
		}

		// The localization bundle is picked by the current language, and localization is reloaded
		// only after the bundles have finished.
		_downloadManager.RequireBundle("data");
		_downloadManager.RequireBundle("data-scenes");
		_downloadManager.RequireBundle("balance");
		_downloadManager.RequireBundle("localization/" + GameEngine.Localization.GetLang());

		while (_downloadManager.IsDownloading())
		{
			float progress;
			string text;
			_downloadManager.GetDownloadProgress(out progress, out text);
			_loadingScreen.SetProgress(progress);
			_loadingScreen.SetProgressText(text);
			yield return new WaitForEndOfFrame();
		}

		GameEngine.Instance().ReloadLocalization();

		Balance.Initialize(new BalanceStorage(), false);

		// PopupMessages is created here, so HandleException and the shutdown notices only work
		// after this point.
		_windowManager.Create<PopupMessages>("GamePanels/PopupMessages", delegate(PopupMessages wnd)
		{
            wnd.IsDeleteOnStop = true;
		    wnd.Run();
	        _popupMessageManager = wnd;
		});

		while (_popupMessageManager == null)
			yield return new WaitForEndOfFrame();


		_loadingScreen.SetProgress(0.0f);
		_loadingScreen.SetProgressText(GameEngine.Localization.GetTextForce("load_progress_connecting_to_game_server"));

		// The manifest's master addresses are used unless the server list entry has a non-empty
		// list of its own, which takes precedence. Only the first address is used.
		List<string> masterAddresses = null;
		if (_downloadManager.IsEnabled)
			masterAddresses = _downloadManager.Manifest.MasterServerAddresses;

		var serverDesc = serverListData.Servers[_loginData.ServerType];
		if ((serverDesc.MasterAddresses != null) && (serverDesc.MasterAddresses.Count > 0))
			masterAddresses = serverDesc.MasterAddresses;

		// Runs as a nested coroutine because it must wait for the auth data.
		yield return CreateNetworkConnection(new Uri(masterAddresses[0]));

		bool enterTheGameReceived = false;
		// The callback marks the game as entered and subscribes to shutdown events. It adds one
		// more subscription on every connection.
		_networkConnection.Connect(() =>
		{
			enterTheGameReceived = true;
			_subscriptions.Add(_networkConnection.EventHandler.Subscribe<ShutdownEvent>(OnShutdown));
		});

		_subscriptions.Add(_networkConnection.MasterClient.EventHandler.Subscribe<AuthKeyEvent>(OnAuthKeyEvent));

		MapWindow mapWnd = null;
		// The default castle map scene is marked not to be cached before its map window is
		// created. The window's callback starts four scene loads on this object, which a restart
		// stops.
		SceneLoadManager.SetDontCache(Balance.CommonBalance.DefaultCastleMap);

		WindowManager.Create<MapWindow>(Balance.CommonBalance.DefaultCastleMap + "/Map", delegate(MapWindow wnd)
		{
            wnd.IsDeleteOnStop = true;
		    wnd.Run();

            mapWnd = wnd;

			StartCoroutine(SceneLoadManager.LoadSceneAsyncCoroutine("GamePanels"));
			StartCoroutine(SceneLoadManager.LoadSceneAsyncCoroutine("SquadWindow"));
			StartCoroutine(SceneLoadManager.LoadSceneAsyncCoroutine("Windows"));
			StartCoroutine(SceneLoadManager.LoadSceneAsyncCoroutine("PopupWindows"));
		});

		while (_networkConnection.GetState () != NetworkConnectionState.Connected)
		{
			_loadingScreen.SetProgress(_networkConnection.ConnectionProgress);
			yield return new WaitForEndOfFrame ();
		}

		// The under-attack window sits on layer 45 and ignores Escape. Its text depends on the
		// battle type; for a raid, the player is the defender when the enemy raid response carries
		// the player's own id. The button attaches to the battle and closes the window.
		if (_networkConnection.IsUnderAttack)
		{
			// create and run window
			if (_youAreUnderAttackWindow == null)
			{
				TopMostWindowManager.Create<Window>("SystemWindows/YouAreUnderAttackWindow", delegate(Window wnd)
				{
					_youAreUnderAttackWindow = wnd;
					_youAreUnderAttackWindow.IsDeleteOnStop = true;
					_youAreUnderAttackWindow.Layer = 45;
					_youAreUnderAttackWindow.IgnoreGoBack = true;
					_youAreUnderAttackWindow.Run();

					if (_networkConnection.ActiveBattleAtStart is Heroes.Common.Game.Battle.BattleType.TrainingBattle)
					{
						Utils.SetTextId(_youAreUnderAttackWindow.gameObject, "DescText", "found_training_battle");
					}
					else if (_networkConnection.ActiveBattleAtStart is Heroes.Common.Game.Battle.BattleType.OnlineBattle)
					{
						Utils.SetTextId(_youAreUnderAttackWindow.gameObject, "DescText", "found_online_battle");
					}
					else if (_networkConnection.ActiveBattleAtStart is Heroes.Common.Game.Battle.BattleType.RaidBattle)
					{
						Heroes.Common.Game.Battle.BattleType.RaidBattle raidBattle = (Heroes.Common.Game.Battle.BattleType.RaidBattle)_networkConnection.ActiveBattleAtStart;
						if (raidBattle.EnemyRaidResponse.UserId == _networkConnection.PublicProfile.Id)
						{
							Utils.SetTextId(_youAreUnderAttackWindow.gameObject, "DescText", "found_siege_defender");
						}
						else
						{
							Utils.SetTextId(_youAreUnderAttackWindow.gameObject, "DescText", "found_siege_attacker");
						}
					}
					else
					{
						Utils.SetTextId(_youAreUnderAttackWindow.gameObject, "DescText", string.Empty);
					}

					Utils.ApplyClickAction(_youAreUnderAttackWindow.gameObject, "EnterTheBattleButton", () =>
					{
						_networkConnection.AttachToActiveBattleAtStart();
						_youAreUnderAttackWindow.Stop();
						_youAreUnderAttackWindow = null;
					});
				});
			}

			// Creation finishes in a callback, so this waits until the window exists before
			// watching IsUnderAttack.
			while (_youAreUnderAttackWindow == null)
				yield return new WaitForEndOfFrame ();
		}

		// Waiting for player to enter defence
		while (_networkConnection.IsUnderAttack)
		{
			yield return new WaitForEndOfFrame ();
		}

		// Waiting for the game to load
		while (enterTheGameReceived == false || mapWnd == null)
		{
			_loadingScreen.SetProgress(_networkConnection.ConnectionProgress);
			yield return new WaitForEndOfFrame ();
		}

		Utils.SaveUserInfo();

        if (Application.platform == RuntimePlatform.IPhonePlayer ||
            Application.platform == RuntimePlatform.Android)
        {
            Firebase.Analytics.FirebaseAnalytics.SetUserId(_networkConnection.PublicProfile.Id.ToString());
        }
		UnityEngine.Analytics.Analytics.SetUserId(_networkConnection.PublicProfile.Id.ToString());

		var privateProfile = NetworkConnection.PrivateProfile;

		// The initial tutorial is requested while PvE map 0 has not been completed.
		if (privateProfile.PveMapsStates.GetPveMapState(0).IsCompleted() != true)
		{
			TutorialManager.SetShouldShowTutorial(TutorialId.Initial, true);
		}

        // With no battle in progress, the castle map is initialized and the sequence finishes.
        // Otherwise the map window is deleted and mapWnd is set to null before the cleanup
        // callback reads it, so FinishConnectionSequence receives null.
        if (NetworkConnection.BattleLogic == null)
        {
		    mapWnd.Map.Init(NetworkConnection.PrivateProfile.MapManager.CastleMap);
			StartCoroutine(FinishConnectionSequence(mapWnd));
        }
        else
        {
			mapWnd.Delete();
	        mapWnd = null;
			yield return StartCoroutine(GameModeSwitcher.CleanupCoroutine(() => StartCoroutine(FinishConnectionSequence(mapWnd))));
        }
	}

    /// <summary>
    /// Waits for all screen locks to be released before starting the music and closing the loading
    /// screen. Clearing _loadingScreen lets the next restart create a new one, and an under-attack
    /// window still open at this point is closed.
    /// </summary>
    private IEnumerator FinishConnectionSequence(MapWindow mapWnd)
    {
        InitializeAds();

        GameModeSwitcher.OnApplicationStart(mapWnd);
            
        while (_lockCount > 0)
            yield return new WaitForEndOfFrame();

		if (_defaultMusic != null)
		{
			WindowManager.DefaultMusic = _defaultMusic;
			GameEngine.SoundManager.PlayMusic(_defaultMusic, 0.5f);
		}

        _loadingScreen.SetProgress(1.0f);
        _loadingScreen.SetFinished();
        _loadingScreen = null;

        if (_youAreUnderAttackWindow != null)
        {
            _youAreUnderAttackWindow.Stop();
            _youAreUnderAttackWindow = null;
        }
    }

    public LoadingScreen LoadingScreen
    {
        get { return _loadingScreen; }
    }

    /// <summary>
    /// Shows a modal box on the regular window manager. Unlike ShowFatalError, closing it does not
    /// reconnect.
    /// </summary>
    public void ShowError(string text)
    {
        Debug.Log("ShowError: " + text);
        WindowManager.Create<OkMessageBox>("SystemWindows/OkMessageBox", delegate(OkMessageBox wnd)
        {
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Text = text;
        });
    }

	/// <summary>
	/// Shown on the top-most manager. It replaces any current system message and becomes the new
	/// one, and every close starts the connection sequence again. onWnd runs after Run so callers
	/// can adjust the box.
	/// </summary>
	private void ShowFatalError(string text, System.Action<OkMessageBox> onWnd = null)
	{
		Debug.Log("ShowFatalError: " + text);
        TopMostWindowManager.Create<OkMessageBox>("SystemWindows/OkMessageBox", delegate(OkMessageBox wnd)
        {
            if (_systemMessage)
            {
                _systemMessage.Stop();
                _systemMessage = null;
            }
            wnd.Layer = WindowLayers.SystemMessages;
            wnd.Text = text;
            wnd.OnCloseEvent += delegate(bool ok)
            {
                StartConnectionSequence();
            };
            wnd.IsDeleteOnStop = true;
            wnd.Run();
            _systemMessage = wnd;

			if (onWnd != null)
				onWnd(wnd);
        });
	}

	/// <summary>
	/// `_systemMessage &amp;&amp;` uses Unity's object-to-bool conversion, so a destroyed window
	/// counts as absent.
	/// </summary>
	private bool CanReconnect()
	{
		if (_systemMessage && _systemMessage is YesNoMessageBox)
			return false;
		return true;
	}

    /// <summary>
    /// Sets the deadline that the pause watchdog thread compares against the clock.
    /// </summary>
    public void SetUpdateStopTime(Time time)
    {
        _updateThreadStopTime = time;
    }

    /// <summary>
    /// Ignored until the first StartConnectionSequence has run. Any earlier watchdog thread is
    /// interrupted and joined before a new state is handled.
    /// </summary>
    void OnApplicationPause(bool pauseStatus)
    {
        if (pauseStatus)
        {
            Debug.Log("OnApplicationPause: received application pause");
        }
        else
        {
            Debug.Log("OnApplicationPause: received application resume");
        }

        if (!started)
        {
            Debug.Log("OnApplicationPause: first start sequence not finished yet");
            return;
        }

        if (_updateThread != null)
        {
            Debug.Log("OnApplicationPause: previous update thread not finished, interrupting it");
            _updateThread.Interrupt();
            _updateThread.Join();
            _updateThread = null;
        }

        if (pauseStatus)
        {
            // Sets the deadline 20 seconds ahead unless a later one is already set. Pausing at
            // TickCount 50000 gives 50 + 20 = 70 s. The thread sleeps in 100 ms steps and
            // disconnects from the background thread once TickCount reaches 70000. A resume before
            // then interrupts it, and it exits without disconnecting.
            Time stopTime = Time.FromSeconds(Environment.TickCount / 1000) + Time.FromSeconds(20);
            if (stopTime > _updateThreadStopTime)
                SetUpdateStopTime(stopTime);

			Debug.Log("OnApplicationPause: starting update thread");
            _updateThread = new Thread(delegate()
            {
                while (_updateThreadStopTime > Time.FromSeconds(Environment.TickCount / 1000))
                {
                    try
                    {
                        Thread.Sleep(100);
                    }
                    catch (ThreadInterruptedException)
                    {
                        return;
                    }
                }

                Debug.Log("OnApplicationPause: update thread time out");
                if (_networkConnection != null)
                {
                    Debug.Log("OnApplicationPause: network connection is alive, disconnecting it");
                    _networkConnection.Disconnect();
                }
            });
            _updateThread.Start();
        }

        if (!pauseStatus)
        {
            Debug.Log("OnApplicationPause: resuming application");

            // Moves the deadline to now, so an old deadline does not carry over to the next pause.
            SetUpdateStopTime(Time.FromSeconds(Environment.TickCount / 1000));

            if (_networkConnection != null && _networkConnection.GetState() == NetworkConnectionState.Connected)
            {
                Debug.Log("OnApplicationPause: found alive network connection, force update it");
                _networkConnection.Update(Environment.TickCount / 1000m);
            }

           // A missing or disconnected connection leads to a restart and a new connection
           // sequence, unless a YesNoMessageBox is the current system message.
           if (_networkConnection == null ||
                _networkConnection.GetState() == NetworkConnectionState.Disconnected)
            {
                Debug.Log("OnApplicationPause: network connection was disconnected");
                if (!CanReconnect())
                    return;

                if (_networkConnection != null)
                {
                    Debug.Log("OnApplicationPause: disconnecting previous connection");
                    _networkConnection.Disconnect();
                }

                Debug.Log("OnApplicationPause: calling restart application");
                RestartApplication(() =>
                {
                    Debug.Log("OnApplicationPause: restart application finished");
                    _tutorialManager = new TutorialManager();
                    if (_systemMessage)
                        _systemMessage.Stop();
                    Debug.Log("OnApplicationPause: starting connection sequense");
                    StartConnectionSequence();
                });
            }
        }
    }

	/// <summary>
	/// Kept for the whole process, so the cheat prompt is not repeated after a restart.
	/// </summary>
	private bool _cheatsOffered;

	private string LastSentPushToken;
	private bool pushTokenSendingActive;

	private UnityEngine.Coroutine _shutdownCoroutine;

	private Thread _updateThread;
	/// <summary>
	/// Read on the watchdog thread and written on the main thread.
	/// </summary>
	private Time _updateThreadStopTime;

	/// <summary>
	/// Setting started enables the pause handling. The coroutine is started by its name.
	/// </summary>
	private void StartConnectionSequence()
	{
        Debug.Log("beginning connection sequence");
		started = true;
		StartCoroutine("ConnectionSequence");
	}

	private bool started = false;

    /// <summary>
    /// Any earlier notification coroutine is stopped, so only the latest shutdown event drives the
    /// messages.
    /// </summary>
    private void OnShutdown(ShutdownEvent e)
    {
		if (_shutdownCoroutine != null)
			StopCoroutine(_shutdownCoroutine);
		_shutdownCoroutine = StartCoroutine(ShutdownNotificationCoroutine(e));
    }

	private IEnumerator ShutdownNotificationCoroutine(ShutdownEvent e)
	{
		int lastShownNotification = Balance.CommonBalance.ServerShutdownNotificationTimes.Count;
		// Takes the earlier of the server's shutdown time and local think time plus the time
		// remaining. For a shutdown at 1000 sent at 900, with local think time 50, this is
		// min(1000, 150) = 150.
		Time shutdownTime = Time.FromSeconds(Mathf.Min(e.ShutdownTime.Seconds, (NetworkConnection.CurrentThinkTime + (e.ShutdownTime - e.CurrentTime)).Seconds));
		while (true)
		{
			Time timeLeft = shutdownTime - NetworkConnection.CurrentThinkTime;
			if (timeLeft.Seconds < 0)
				yield break;

			// Finds the first notification time at or above the time left. A message is shown only
			// when this index drops below the last one shown, so each threshold fires once. The
			// coroutine ends when the time left is negative or exceeds every threshold.
			int index = Balance.CommonBalance.ServerShutdownNotificationTimes.FindIndex(x => x.ToNetTime() >= timeLeft);
			if (index == -1)
				yield break;

			if (index < lastShownNotification)
			{
				PopupMessages.ShowMessage(PopupMessageType.Error,
					GameEngine.Localization.GetTextForce("popup_message_server_shutdown")
					.Replace("%time%", Utils.FormatTime(timeLeft)), 5.0f);
				lastShownNotification = index;
			}

			yield return new WaitForEndOfFrame();
		}
	}

	public void ShowLoadingScreen()
	{
		StartCoroutine(ShowLoadingScreenCoroutine());
	}

    /// <summary>
    /// Does nothing while a loading screen exists. Both windows load synchronously, and
    /// _loadingScreen is set only in the inner callback, so the wait below ends once the screen and
    /// its top panel both exist. The top panel is layer 100, ignores Escape and is registered as
    /// the screen's child. Creating it clears the whole scene cache.
    /// </summary>
    private IEnumerator ShowLoadingScreenCoroutine()
    {
		if (_loadingScreen != null)
			yield break;

        TopMostWindowManager.Create<LoadingScreen>(new WindowDesc()
        {
            Path = "LoadingScreen/LoadingScreen",
            Async = false
        }, delegate(LoadingScreen wnd)
        {
            StopLoadingScreen();
            wnd.IsDeleteOnStop = true;
            wnd.Layer = WindowLayers.LoadingScreen;
            wnd.Run();

			TopMostWindowManager.Create<Window>(new WindowDesc()
			{
				Path = "LoadingScreen/LoadingScreenTopPanel",
				Async = false
			}, delegate(Window wnd2)
			{
				SceneLoadManager.CleanupCache(full: true);

            	_loadingScreen = wnd;

                wnd2.IsDeleteOnStop = true;
                wnd2.Layer = 100;
				wnd2.IgnoreGoBack = true;
                wnd2.Run();

            	_loadingScreen.RegisterChild(wnd2);

				Utils.ApplyClickAction(wnd2.gameObject, "SendEmailButton", delegate ()
				{
					Utils.SendEmail();
				});
			});
		});

		while (_loadingScreen == null)
            yield return new WaitForEndOfFrame();
    }

	public void StopLoadingScreen()
	{
		if (_loadingScreen != null)
		{
			_loadingScreen.Stop();
			_loadingScreen = null;
		}
	}
}
