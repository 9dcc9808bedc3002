/*
 * Singleton MonoBehaviour that boots and holds the client's shared services. The first instance to
 * Awake stores itself in a static field and runs Initialize, which sets up logging, the random
 * source, GUI sizes, serializers, localization and the manager objects. Later copies destroy their
 * own GameObject. Static properties such as Localization, Input and ScreenSize read from that
 * instance, so they only work after Initialize. Each frame, Update tracks asset unloading, applies
 * cheat time scaling, and updates GameInput and the authorization manager; pause and quit post an
 * exit event.
 */
using UnityEngine;
using System;
using Heroes.Common;
using Heroes.Library; 
using System.Linq;
using MathLib;
using GooglePlayGames;
using UnityEngine.SocialPlatforms;
using GooglePlayGames.BasicApi;
using UnityEngine.UI;
using Firebase;
using Firebase.Messaging;
using Firebase.Analytics;

[ExecuteInEditMode]
[RequireComponent(typeof(PurchaseManager))]
[RequireComponent(typeof(SoundManager))]
public class GameEngine : MonoBehaviour
{
    
    public static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

	/// <summary>
	/// PlayerPrefs key that stores the user's low-memory override.
	/// </summary>
	const string LowMemoryDeviceSetting = "LowMemoryDeviceSetting";
	private static GameEngine _instance = null;
	private Transform _destroyParent;
    private Localization _localizationManager;
    private PurchaseManager _purchaseManager;
    private SoundManager _soundManager;
    private GameInput _gameInput;
    private AuthorizationManager _authManager;
    private Matrix4x4 _defaultGUIMatrix;
    private Rect _resourcesSize;
    private Rect _screenSize;
    private string _internalDir;

	/// <summary>
	/// Gets or sets a value indicating whether this device is low memory device.
	/// </summary>	
	public bool IsLowMemoryDevice
	{
		get
		{
			// A stored value wins. When none is stored, a device reporting 512 MB of system memory
			// or less counts as low-memory: 512 gives true, 1024 gives false.
			return PlayerPrefs.GetInt(LowMemoryDeviceSetting, SystemInfo.systemMemorySize <= 512 ? 1 : 0) == 1;
		}
		set
		{
			PlayerPrefs.SetInt(LowMemoryDeviceSetting, value ? 1 : 0);
		}
	}
	
	/// <summary>
	/// Returns null until an instance has run Awake or Update, and again after OnApplicationQuit
	/// clears it.
	/// </summary>
	public static GameEngine Instance()
	{
		return _instance;
	}
	
    #region Firebase

    public string PushToken { get; private set; }

    #endregion Firebase

    public void Awake()
    {
        // Unity's bool conversion treats a destroyed instance as false, so a new copy can take
        // over once the old one is destroyed.
        if(!_instance)
        {
            _instance = this;
            Initialize();
        }
        else
        {
            Utils.Destroy(gameObject);
        }
	}

    public void Start()
    {
        if (Application.isPlaying)
        {
            if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // The Firebase handlers are attached only while playing on Android or iOS, not in
                // edit mode.
                FirebaseMessaging.TokenReceived += OnTokenReceived;
                FirebaseMessaging.MessageReceived += OnMessageReceived;
            }
        }
    }

    public void OnTokenReceived(object sender, TokenReceivedEventArgs token)
    {

        UnityEngine.Debug.Log("Received Registration Token: " + token.Token);
        // The token is read back through PushToken.
        PushToken = token.Token;

    }

    public void OnMessageReceived(object sender, MessageReceivedEventArgs e)
    {

        UnityEngine.Debug.Log("Received a new message from: " + e.Message.From);

    }

    public void ReportScore(long score, string leaderboardID)
    {
        UnityEngine.Debug.Log("Reporting score " + score + " on leaderboard " + leaderboardID);
        // The score goes to whichever Social platform is active; InitGooglePlay makes that Play
        // Games. The result is only logged.
        Social.ReportScore(score, leaderboardID, (bool success) =>
        {
            UnityEngine.Debug.Log(success ? "Reported score successfully" : "Failed to report score");
        });
    }

    public void PostFlurryEvent(string name)
    {
        // The shorter overloads fill the unused name/value pairs with empty strings and forward to
        // the seven-argument version.
        PostFlurryEvent(name, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
    }

    public void PostFlurryEvent(string name, string name1, string value1)
    {
        PostFlurryEvent(name, name1, value1, string.Empty, string.Empty, string.Empty, string.Empty);
    }

    public void PostFlurryEvent(string name, string name1, string value1, string name2, string value2)
    {
        PostFlurryEvent(name, name1, value1, name2, value2, string.Empty, string.Empty);
    }

	public void PostFlurryEvent(string name, string name1, string value1, string name2, string value2, string name3, string value3)
	{
		if (Application.platform == RuntimePlatform.Android)
		{
		
		}
	}

    public void Initialize()
    {
		// Keeps the frame rate in effect before Initialize; it is then overridden to 60 below.
		_initialFrameRate = Application.targetFrameRate;

		// Plain logs and warnings are logged without stack traces; errors keep theirs.
		Application.SetStackTraceLogType(LogType.Log, StackTraceLogType.None);
		Application.SetStackTraceLogType(LogType.Warning, StackTraceLogType.None);

        ConfigureAllLogging.Configure();
        WebSocketSharpImpl.Init();
        
        MathLib.Random rnd = new MathLib.Random();
        // Every RandomGetter call returns this one shared instance.
        MathLib.Random.RandomGetter = () => rnd;

        {
            // An existing __destroy_parent child is reused, so running Initialize again does not
            // create a second one. The transform is exposed as DestroyParent.
            this._destroyParent = gameObject.transform.FindChild("__destroy_parent");
            if (this._destroyParent == null)
            {
                this._destroyParent = new GameObject("__destroy_parent").transform;
                this._destroyParent.SetParent(transform);
            }
            
            // Weak events use this check: a MonoBehaviour target is valid only while Utils.IsAlive
            // holds it alive, and any other object is always valid.
            WeakEventBase.IsTargetValidExternal = (target) =>
            {
                var mono = target as MonoBehaviour;
                if (mono != null)
                {
                    if (Utils.IsAlive(mono))
                    {
                        return true;
                    }
                    return false;
                }
                return true;
            };

            int currQuality = 0;
			for (int i = 0; i < QualitySettings.names.Length; i++)
			{
                if (QualitySettings.names[i] == "sd")
				{
					currQuality = i;
					break;
				} 
			}

			int androidQ = 0;
			for (int i = 0; i < QualitySettings.names.Length; i++)
			{
                if (QualitySettings.names[i] == "android_sd")
				{
					androidQ = i;
					break;
				} 
			}
        }

         _internalDir = Application.persistentDataPath;
		
		// The longer screen side becomes the width, so the size is landscape whatever the
		// orientation. For example, a 1080x1920 screen gives 1920x1080.
		float newWidth = Mathf.Max(Screen.width, Screen.height);
		float newHeight = Mathf.Min(Screen.width, Screen.height);

        {
            _resourcesSize = new Rect(0, 0, newWidth, newHeight);
        }

        // Screen size equals resources size, and the default GUI matrix is identity, so
        // GUITools.SetMatrix applies the given matrix unchanged.
        _screenSize = _resourcesSize;

        _defaultGUIMatrix = Matrix4x4.identity;

        Debug.Log(_resourcesSize);
        Application.targetFrameRate = 60;
        
        BsonHelper.RegisterTypes(false);
        BsonHelper.DefaultBalanceJsonSerializerSettings.Converters.Add(new ColorSerializer());
        BsonHelper.DefaultBsonSerializerSettings.Converters.Add(new ColorSerializer());

        InitLocalization();

        
        _purchaseManager = gameObject.GetComponent<PurchaseManager>();
        _soundManager = gameObject.GetComponent<SoundManager>();
        _gameInput = new GameInput();
        _authManager = new AuthorizationManager();
        // On other platforms PushToken starts empty, though on iOS OnTokenReceived can still
        // replace it. On Android it stays null until Firebase delivers a token.
        if (Application.platform != RuntimePlatform.Android)
        {
            PushToken = string.Empty;
        }
    }

    public void InitGooglePlay()
    {
        // Builds a Play Games configuration without a server auth code, then activates it as the
        // Social platform with debug logging on.
        PlayGamesClientConfiguration config = new PlayGamesClientConfiguration.Builder()
            .RequestServerAuthCode(false)
            .Build();
        PlayGamesPlatform.InitializeInstance(config);
        PlayGamesPlatform.DebugLogEnabled = true;
        PlayGamesPlatform.Activate();
    }

    private void InitLocalization()
    {
        // Only English and Russian system languages are mapped; any other language starts as en.
        var lang = "en";

        switch (Application.systemLanguage)
        {
            case SystemLanguage.English:
                lang = "en";
                break;
            case SystemLanguage.Russian:
                lang = "ru";
                break;
        }

        _localizationManager = new Localization(lang, GetLocalizationText);
        // If the chosen language yields no texts, Localization.DefaultLang is loaded instead.
        if (_localizationManager.Texts.Count == 0)
        {
            lang = Localization.DefaultLang;
            _localizationManager = new Localization(lang, GetLocalizationText);
        }
    }

    public void ReloadLocalization()
    {
        // Reloads texts for the language already in use rather than detecting the system language
        // again.
        _localizationManager = new Localization(_localizationManager.GetLang(), GetLocalizationText);
    }

    private string GetLocalizationText(string path)
    {
        var textAsset = AssetLoader.LoadAsset<TextAsset>(path);
        if (textAsset != null)
        {
            return textAsset.text;
        }
        // A missing asset gives Localization null.
        return null;
    }

    private void Update()
	{
        // This runs before the isPlaying check, so unload tracking also advances in edit mode; the
        // class is ExecuteInEditMode.
        if (_unloadingOp != null)
        {
            var progress = (int)(_unloadingOp.progress * 100);
            if (progress > _unloadingOpLastProgress)
            {
                _unloadingOpLastProgress = progress;
            }
            if (_unloadingOp.isDone)
            {
                _unloadingOp = null;
                Debug.Log("op finish unloading assets");
            }

            // While the operation is unfinished, UnloadUnusedAssets only sets the flag again, so
            // the request carries over frame to frame. In the frame where isDone clears
            // _unloadingOp, the same call starts a new unload.
            if (_needUnload)
            {
                _needUnload = false;
                UnloadUnusedAssets();
            }
        }

        if (!Application.isPlaying)
        {
            return;
        }

        // If no instance is registered, this one registers and initializes itself on its first
        // playing frame.
        if (!_instance)
        {
            _instance = this;
            Initialize();
        }

		if (Cheats.Enabled)
		{
			// With cheats on, holding Minus runs time at 5x and Equals at 0.2x. Otherwise
			// timeScale is reset to 1 every frame.
			if (UnityEngine.Input.GetKey(KeyCode.Minus))
			{
				Time.timeScale = 5;
			}
			else if (UnityEngine.Input.GetKey(KeyCode.Equals))
			{   
				Time.timeScale = 0.2f;
			}
			else Time.timeScale = 1;
		}
		
        // GameInput is refreshed once per frame here, so its Down and Up states last a single
        // frame.
        _gameInput.Update();

        if (Application.platform == RuntimePlatform.Android && UnityEngine.Input.GetKeyDown(KeyCode.Escape))
        {
            // The Android back key quits only while a GameObject named level_screen exists.
            GameObject confirmScreen = GameObject.Find("level_screen");
            if (confirmScreen != null)
            {
                Application.Quit();
            }
        }

        AuthManager.Update();
    }

    public void SaveState()
    {
        PostQuitEvent();
    }

    void OnApplicationPause(bool pause)
    {
        if (pause)
        {
            // Pausing saves only on mobile platforms; quitting always saves.
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                SaveState();
            }
        }
    }

    void OnApplicationQuit()
    {
        SaveState();
        // After this, Instance() returns null. DestroyParent checks for that; the other static
        // properties dereference the instance directly.
        _instance = null;
    }

    void PostQuitEvent()
    {
		Instance().PostFlurryEvent("Exit");
    }

    /// <summary>
    /// The running Resources.UnloadUnusedAssets operation, or null when none runs. Update clears it
    /// once isDone is true.
    /// </summary>
    private AsyncOperation _unloadingOp = null;
    /// <summary>
    /// Highest whole percentage seen for the current operation; reset to 0 when an operation
    /// starts.
    /// </summary>
    private int _unloadingOpLastProgress = 0;
    private bool _needUnload = false;
    private int _initialFrameRate;

    public bool IsUnloadUnusedAssetsInProgress()
    {
        return _unloadingOp != null;
    }

    private bool _allowUnload = true;
    public bool AllowUnload
    {
        get
        {
            return _allowUnload;
        }
        set 
        {
            _allowUnload = value;
        }
    }
	
	public AsyncOperation UnloadUnusedAssets()
    {
        // With AllowUnload false, a request starts nothing and returns null.
        if (!AllowUnload)
        {
            return null;
        }

        if (_unloadingOp != null)
        {
            // Only one unload runs at a time. A request made meanwhile is kept as a flag and gets
            // the running operation back.
            _needUnload = true;
            return _unloadingOp;
        }
        else 
        {
            Debug.Log("op unloading assets");
            _needUnload = false;
			_unloadingOp = Resources.UnloadUnusedAssets();
            _unloadingOpLastProgress = 0;
        }
		return _unloadingOp;
    }
	
	public void RaiseUnloadUnusedAssetsPriority()
	{
		if (_unloadingOp != null)
		{
			// Raises the priority of the running operation; does nothing when none runs.
			_unloadingOp.priority = 1000;
		}
	}
    public void LowerFrameRate()
    {
    } 
    public void RestoreFrameRate()
    {
    }

    public static void ReportProgressEvent(string name)
    {
        // The PlayerPrefs marker logs each named event to Firebase Analytics once per device. A
        // second call with the same name is skipped because the stored value is already 2.
        if (PlayerPrefs.GetInt("ProgressEvent_" + name, 0) != 2)
        {
            FirebaseAnalytics.LogEvent(name);
            PlayerPrefs.SetInt("ProgressEvent_" + name, 2);
        }
    }

    public static void ShowAds(bool show)
    {
        if (Application.platform == RuntimePlatform.Android)
        {
            // On Android, calls the current activity's ShowAds method through JNI with 1 or 0.
            // Other platforms do nothing.
            var player = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            var activity = player.GetStatic<AndroidJavaObject>("currentActivity");
            activity.Call("ShowAds", show ? 1 : 0);
        }
    }

    public static Transform DestroyParent
    {
        get
        {
            // This property is null-safe; the properties below dereference Instance() directly.
            return Instance() != null ? Instance()._destroyParent : null;
        }
    }

    public static Localization Localization { get { return Instance()._localizationManager; } }
    public static GameInput Input { get { return Instance()._gameInput; } }
    public static PurchaseManager PurchaseManager { get { return Instance()._purchaseManager; } }
    public static SoundManager SoundManager { get { return Instance()._soundManager; } }
    public static AuthorizationManager AuthManager { get { return Instance()._authManager; } }
    public static Matrix4x4 DefaultGUIMatrix { get { return Instance()._defaultGUIMatrix; } }
    public static Rect ResourcesSize { get { return Instance()._resourcesSize; } }
    public static Rect ScreenSize { get { return Instance()._screenSize; } }
    public static string InternalDir { get { return Instance()._internalDir; } }
    public static bool IsReady { get { return true; } }
}
