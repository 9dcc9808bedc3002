/*
 * Tracks sign-in and server profile linking for one social provider and drives a bridge for login,
 * logout and tokens. An int in PlayerPrefs under the given key records the user's choice: 1 after
 * a sign-in finishes, 0 after a sign-out or decline, and absent (read as -1) before any choice. On
 * Android, Start uses that value to sign in automatically. Once signed in and connected, Link
 * fetches a token from the bridge and sends it to the server to attach this provider to the
 * profile. If the server needs a profile switch, Link asks the user before switching.
 */
using System;
using UnityEngine;
using Heroes.Client.NetworkClient;
using System.Reflection;
using Heroes.Common.Operations;
using Heroes.Common.Balance;
using log4net;
using Time = Heroes.Common.NetworkFramework.Time;
using System.Collections.Generic;

public class SocialNetwork
{
    /// <summary>
    /// IDLE means not signed in. WAIT_FOR_AUTH covers a running bridge login, which happens on
    /// Android only. FINISHED means the login succeeded.
    /// </summary>
    private enum AuthState
    {
        IDLE,
        WAIT_FOR_AUTH,
        FINISHED
    }

    /// <summary>
    /// Every sign-in and sign-out resets this to ShouldBeLinked, so Link will run again afterwards.
    /// </summary>
    public enum LinkState
    {
        ShouldBeLinked,
        InProcess,
        Linked
    }

    public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

    private AuthState _authState = AuthState.IDLE;
    private LinkState _linkState = LinkState.ShouldBeLinked;

    private ISocialNetworkBridge _bridge;
    private string _authKeyName;
    private AuthServiceProvider _provider;

    public SocialNetwork(string authKeyName, AuthServiceProvider provider, ISocialNetworkBridge bridge)
    {
        _authKeyName = authKeyName;
        _provider = provider;
        _bridge = bridge;
    }

    // return false when state is not explicitly set to true or false
    public bool IsReady
    {
        get
        {
            // A stored 1 counts as ready only once sign-in has finished. A stored 0 counts as
            // ready at once.
            var prefsValue = PlayerPrefs.GetInt(_authKeyName, -1);

            if (prefsValue == 1)
                return _authState == AuthState.FINISHED;

            if (prefsValue == -1)
                return false;

            return true;
        }
    }

    public bool IsLoggedIn
    {
        get { return _authState == AuthState.FINISHED; }
    }

    public bool IsInProcess
    {
        get { return _authState == AuthState.WAIT_FOR_AUTH; }
    }

    public LinkState NetworkLinkState
    {
        get { return _linkState; }
    }

    public ISocialNetworkBridge Bridge
    {
        get
        {
            return _bridge;
        }
    }

    public void GetInviteList(int offset, int count, Action<List<SocialUserInfo>> onResult)
    {
        _bridge.GetInviteList(offset, count, onResult);
    }

    public void Invite(long userId, Action onResult)
    {        
        _bridge.Invite(userId, onResult);   
    }

    public void Start(bool autoConnectAtFirstStart)
    {
        // Only acts from IDLE. On Android, a stored 1, or no stored value with
        // autoConnectAtFirstStart, starts a sign-in with no callback. No stored value without that
        // flag records 0, and a stored 0 does nothing. Other platforms record 0 without calling
        // Save.
        if (_authState != AuthState.IDLE)
            return;

        if (Application.platform == RuntimePlatform.Android)
        {
            int prefValue = PlayerPrefs.GetInt(_authKeyName, -1);

            if (prefValue == 1 || (prefValue == -1 && autoConnectAtFirstStart))
            {
                SignIn(null);
            }
            else if (prefValue == -1 && !autoConnectAtFirstStart)
            {
                PlayerPrefs.SetInt(_authKeyName, 0);
            }
        }
        else
        {
            PlayerPrefs.SetInt(_authKeyName, 0);
        }
    }

    public void GetAuthData(Action<AuthorizationManager.AuthData> onAuthData)
    {
        // Returns default(AuthData) unless sign-in has finished and the bridge produced a token.
        // The token itself becomes userId.
        if (_authState == AuthState.FINISHED)
        {
            FetchServerAuthCode((string authCode) =>
            {
                if (authCode == null)
                {
                    onAuthData(default(AuthorizationManager.AuthData));
                    return;
                }

                var authData = new AuthorizationManager.AuthData();
                authData.userId = authCode;
                authData.authProvider = _provider;

                onAuthData(authData);
            });
        }
        else
        {
            onAuthData(default(AuthorizationManager.AuthData));
        }
    }

    public void SignIn(Action<bool> onFinish = null)
    {
        // A SignIn during a pending login fails at once instead of starting a second bridge login.
        if (IsInProcess)
        {
            if (onFinish != null)
            {
                onFinish(false);
            }

            return;
        }

        _linkState = LinkState.ShouldBeLinked;

        if (Application.platform == RuntimePlatform.Android)
        {
            _authState = AuthState.WAIT_FOR_AUTH;

            // Sets a stop time 120 seconds past now, using whole seconds of Environment.TickCount.
            // For example, 5,000,500 ms gives 5000 + 120 = 5120 s. The login callback resets it to
            // the current time.
            GameManager.Instance.SetUpdateStopTime(Time.FromSeconds(Environment.TickCount / 1000) + Time.FromSeconds(120));

            _bridge.Login((bool success, string error) =>
            {
                if (success)
                {
                    FinishSignIn();

                    if (onFinish != null)
                    {
                        onFinish(true);
                    }
                }
                else
                {
                    log.Debug(string.Format("{0}: connection disconnected", _provider));

                    // A failed login signs out locally without calling the bridge's Logout. It
                    // stores 0 and returns to IDLE.
                    DoSignOut(sendLogout: false);

                    if (onFinish != null)
                    {
                        onFinish(false);
                    }
                }

                GameManager.Instance.SetUpdateStopTime(Time.FromSeconds(Environment.TickCount / 1000));
            });
        }
        else
        {
            // Off Android no bridge login runs, and the provider counts as signed in immediately.
            _authState = AuthState.FINISHED;
            
            PlayerPrefs.SetInt(_authKeyName, 1);
            PlayerPrefs.Save();

            if (onFinish != null)
            {
                onFinish(true);
            }
        }
    }

    public void SignOut(Action onFinish = null)
    {
        // Ignored while a login is pending, and onFinish is not called in that case.
        if (IsInProcess)
            return;

        DoSignOut(sendLogout: true);

        if (onFinish != null)
            onFinish();
    }

    private void DoSignOut(bool sendLogout)
    {
        log.Debug(string.Format("{0}: using anonymous sign in", _provider));

        PlayerPrefs.SetInt(_authKeyName, 0);
        PlayerPrefs.Save();

        // The stored 0 is written first in both branches. With a bridge logout, the state resets
        // only when its callback fires, so IsLoggedIn stays true until then.
        if (sendLogout)
        {
            _bridge.Logout( (bool success, string error) =>
            {
                _authState = AuthState.IDLE;
                _linkState = LinkState.ShouldBeLinked;
            });
        }
        else
        {
            _authState = AuthState.IDLE;
            _linkState = LinkState.ShouldBeLinked;
        }
    }

    private void FetchServerAuthCode(Action<string> onAuthCode)
    {
		_bridge.GetToken((string token) =>
		{
			if (token != null)
			{
				onAuthCode(token);
			}
			else
			{
				// A missing token counts as a lost session and signs out, and onAuthCode gets null.
				DoSignOut(true);
				onAuthCode(null);
			}
		});
	}

    public void Update(){}

    public void Link()
    {
        if (GameManager.NetworkConnection == null)
            return;

        // Setting InProcess before the fetch keeps repeated Link calls from sending a second
        // request while one is pending.
        if ((_linkState != LinkState.ShouldBeLinked) ||
           (_authState != AuthState.FINISHED) ||
           (GameManager.NetworkConnection.GetState() != NetworkConnectionState.Connected))
            return;

        _linkState = LinkState.InProcess;

        FetchServerAuthCode((string serverAuthCode) =>
        {
            // Here the state stays InProcess. The sign-out inside FetchServerAuthCode resets it to
            // ShouldBeLinked when that sign-out completes.
            if (serverAuthCode == null)
                return;

            var syncSocialProfile = new LinkProfileRequest();
            syncSocialProfile.AuthServiceProvider = _provider;
            syncSocialProfile.AuthToken = serverAuthCode;

            Debug.Log("sending link request");
            GameManager.NetworkConnection.Protocol.SendBsonOperation(syncSocialProfile, (OperationResponse operationResponse) =>
            {
                var response = operationResponse.Extract<LinkProfileResponse>();

                if (response.LinkResult == LinkProfileResponse.Result.SUCCESS)
                {
                    _linkState = LinkState.Linked;
                }
                else if (response.LinkResult == LinkProfileResponse.Result.NEED_PROFILE_SWITCH)
                {
                    GameManager.WindowManager.Create<YesNoMessageBox>("SystemWindows/YesNoMessageBox", (YesNoMessageBox msgBox) =>
                    {
                        msgBox.IsModal = true;
                        msgBox.IsDeleteOnStop = true;

                        msgBox.Run();
                        msgBox.Layer = WindowLayers.SystemMessages; // resize calls here
                        msgBox.Text = GameEngine.Localization.GetTextForce("progress_lost_text");

                        msgBox.OnCloseEvent += (bool yes) =>
                        {
                            if (yes)
                            {
                                // Accepting switches profiles: it deletes the stored username and
                                // password keys, signs out the other providers and reconnects,
                                // keeping this provider signed in.
                                PlayerPrefs.DeleteKey("AuthKeyUsername");
                                PlayerPrefs.DeleteKey("AuthKeyPassword");

                                if (GameEngine.AuthManager.Vk != this)
                                    GameEngine.AuthManager.Vk.SignOut();

                                if (GameEngine.AuthManager.GooglePlay != this)
                                    GameEngine.AuthManager.GooglePlay.SignOut();

                                _linkState = LinkState.ShouldBeLinked;
                                GameManager.Instance.Reconnect();
                            }
                            else
                            {
                                // Declining keeps the current profile and signs this provider out
                                // instead.
                                _linkState = LinkState.ShouldBeLinked;
                                SignOut();
                            }
                        };
                    });
                }
            });
        });
    }

    private void FinishSignIn()
    {
        // Saved right away so that Start on Android signs in again automatically on the next
        // launch.
        _authState = AuthState.FINISHED;
        PlayerPrefs.SetInt(_authKeyName, 1);
        PlayerPrefs.Save();
    }
}
