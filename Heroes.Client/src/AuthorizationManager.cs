/*
 * Picks the credentials the client signs in with and drives linking of the Google Play and VK
 * networks. GetAuthData follows a fixed priority: the Windows standalone command line, the editor
 * login asset, stored account name and password, a live VK session, a live Google Play session,
 * and finally a per-device GUID kept in PlayerPrefs. Start launches both networks. Update, called
 * repeatedly, advances each network and starts pending links in order while none is in progress.
 */
using System;
using Heroes.Common.Operations;
using Heroes.Common.Tools;
using log4net;
using UnityEngine;

public class AuthorizationManager
{
    public struct AuthData
    {
        public string userId;
        public string password;
        public AuthServiceProvider authProvider;
    }

    /// <summary>
    /// PlayerPrefs key holding the device GUID created by DeviceAuthData.
    /// </summary>
    public const string GeneratedGuid = "GeneratedGuid";

    /// <summary>
    /// PlayerPrefs keys for stored account credentials; when the name key exists, GetAuthData uses
    /// them and IsReady is true without waiting for the networks.
    /// </summary>
    public const string AuthKeyUsername = "AuthKeyUsername";
    public const string AuthKeyPassword = "AuthKeyPassword";

    private readonly SocialNetwork _googlePlay;
    private readonly SocialNetwork _vk;

    public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

    public AuthorizationManager()
    {
        _googlePlay = new SocialNetwork("GoogleAuth", AuthServiceProvider.GooglePlay, new GooglePlaySocialNetworkBridge());
        _vk = new SocialNetwork("VkAuth", AuthServiceProvider.VK, new VkSocialNetworkBridge());
    }

    public SocialNetwork GooglePlay
    {
        get { return _googlePlay; }
    }

    public SocialNetwork Vk
    {
        get { return _vk; }
    }

    public bool IsReady
    {
        get
        {
            // Stored credentials make the manager ready at once, because GetAuthData reaches that
            // branch before it consults any network.
            return (_googlePlay.IsReady && _vk.IsReady) || PlayerPrefs.HasKey(AuthKeyUsername);
        }
    }

    public bool IsInProcess
    {
        // Only VK's progress is reported here; Google Play activity is not included.
        get { return _vk.IsInProcess; }
    }

    public void Start()
    {
        _googlePlay.Start(true);
        _vk.Start(false);
    }

    /// <summary>
    /// The stored, local and device branches invoke onAuthData before returning, while the network
    /// branches invoke it when the network answers.
    /// </summary>
    public void GetAuthData(Action<AuthData> onAuthData)
    {
        if (Application.platform == RuntimePlatform.WindowsPlayer)
        {
            Application.runInBackground = true;

            // The user id is the "login" command-line argument, with the Local provider and no
            // password.
            var arguments = new Arguments(Environment.GetCommandLineArgs());
            onAuthData(new AuthData { userId = arguments["login"], authProvider = AuthServiceProvider.Local });
        }
        else if (Application.isEditor)
        {
            // Editor runs take the login id from the _local/_loginData JSON asset.
            var loginData = JsonAsset.Load<NetworkLoginAssetData>("_local/_loginData");
            onAuthData(new AuthData { userId = loginData.LoginId, authProvider = AuthServiceProvider.Local });
        }
        else if (PlayerPrefs.HasKey(AuthKeyUsername))
        {
            onAuthData(new AuthData()
            {
                authProvider = AuthServiceProvider.CommonAccount,
                userId = PlayerPrefs.GetString(AuthKeyUsername),
                password = PlayerPrefs.GetString(AuthKeyPassword)
            });
        }
        else if (_vk.IsLoggedIn)
        {
            // A default AuthData means the network lost its session and signed out: sign in anonymously.
            _vk.GetAuthData(data => onAuthData(data.userId != null ? data : DeviceAuthData()));
        }
        else if (_googlePlay.IsLoggedIn)
        {
            // Same fallback as VK: a null user id from the network yields the device GUID.
            _googlePlay.GetAuthData(data => onAuthData(data.userId != null ? data : DeviceAuthData()));
        }
        else
        {
            onAuthData(DeviceAuthData());
        }
    }

    /// <summary>
    /// Returns a stable anonymous identity: the GUID is created on first use and saved immediately,
    /// so later launches reuse it.
    /// </summary>
    private static AuthData DeviceAuthData()
    {
        var generatedGuid = PlayerPrefs.GetString(GeneratedGuid);
        if (string.IsNullOrEmpty(generatedGuid))
        {
            generatedGuid = Guid.NewGuid().ToString();
            PlayerPrefs.SetString(GeneratedGuid, generatedGuid);
            PlayerPrefs.Save();
        }
        return new AuthData { userId = generatedGuid, authProvider = AuthServiceProvider.Local };
    }

    /// <summary>
    /// Every network is stepped first so link states are current before deciding whether to start a
    /// link.
    /// </summary>
    public void Update()
    {
        var networks = new[]
        {
            _googlePlay,
            _vk
        };
        foreach (var net in networks)
        {
            net.Update();
        }

        var anyInProcess = false;

        foreach (var net in networks)
        {
            if (net.NetworkLinkState == SocialNetwork.LinkState.InProcess)
            {
                anyInProcess = true;
                break;
            }
        }
        // Only one link runs at a time: while any network is InProcess, pending links wait for a
        // later Update.
        if (!anyInProcess)
        {
            foreach (var net in networks)
            {
                if (net.NetworkLinkState == SocialNetwork.LinkState.ShouldBeLinked)
                {
                    net.Link();
                    // Stops once a network leaves ShouldBeLinked, meaning its link started; if
                    // Link left it unchanged, the next network gets its turn, with Google Play
                    // before VK.
                    if (net.NetworkLinkState != SocialNetwork.LinkState.ShouldBeLinked)
                        break;
                }
            }
        }

    }
}
