/*
 * Builds the settings window. OnInitialize wires the buttons, sets the toggles from the current
 * sound volumes and the memory flag, and adds one toggle row for each push notification type that
 * has a valid localized name. Run and every OnUpdate refresh which Google Play button is shown and
 * the player name. Sign-in changes started from the buttons therefore appear without their empty
 * callbacks doing anything. OnUpdate also forwards each frame to the social panel.
 */
using UnityEngine;
using Heroes.Common.Balance;
using Heroes.Common.Operations;

public class SettingsWindow : Window
{
    private SocialPanel _socialPanel;

    public SettingsWindow() : base() { }

	protected override void OnInitialize()
	{
		base.OnInitialize();

        _socialPanel = gameObject.RequireComponent<SocialPanel>();
        _socialPanel.Init();

        Utils.ApplyClickAction(gameObject, "Ok", () =>
        {
            Stop();
        });

        Utils.ApplyClickAction(gameObject, "GPDisabledButton", () =>
        {
            if (!GameEngine.AuthManager.GooglePlay.IsLoggedIn)
            {
                GameEngine.AuthManager.GooglePlay.SignIn((success) =>
                {
                });
            }
        });

        Utils.ApplyClickAction(gameObject, "GPEnabledButton", () =>
        {
            GameEngine.AuthManager.GooglePlay.SignOut(() =>
            {
            });
        });

        Utils.ApplyClickAction(gameObject, "ChangeNameButton", () =>
        {
            GameManager.ShowChangePlayerNameWindow();
        });

        Utils.ApplyClickAction(gameObject, "EulaButton", () =>
        {
            EulaWindow.ShowAsInfo((Window wnd) => 
            {
                RegisterLink(wnd);
            });
        });

        // Any nonzero volume shows as on. Turning a toggle back on always sets 0.6, not the
        // earlier level.
        Utils.SetToggleActive(gameObject, "MusicToggle", GameEngine.SoundManager.MusicVolume != 0);
        Utils.SetToggleActive(gameObject, "SoundToggle", GameEngine.SoundManager.SoundVolume != 0);
        Utils.SetToggleActive(gameObject, "MemoryToggle", GameEngine.Instance().IsLowMemoryDevice);

        Utils.ApplyClickAction(gameObject, "MusicToggle", (isOn) =>
        {
            GameEngine.SoundManager.MusicVolume = isOn ? 0.6f : 0.0f;
        });

        Utils.ApplyClickAction(gameObject, "SoundToggle", (isOn) =>
        {
            GameEngine.SoundManager.SoundVolume = isOn ? 0.6f : 0.0f;
        });

        Utils.ApplyClickAction(gameObject, "MemoryToggle", (isOn) =>
        {
            GameEngine.Instance().IsLowMemoryDevice = isOn;
        });

        Utils.ApplyClickAction(gameObject, "SendEmailButton", () =>
        {
            Utils.SendEmail();
        });

        foreach (PushNotificationData data in Balance.PushNotificationsBalance.Data)
        {
            // Notification types whose name text is not valid are skipped, so they get no row.
            string text = GameEngine.Localization.GetText("push/" + data.Edid + "/name");

            if(!GameEngine.Localization.IsTextValid(text))
            {
                continue;
            }

            bool value = false;
            // A type missing from the profile's settings shows as off.
            GameManager.NetworkConnection.PrivateProfile.PushNotificationSettings.TryGetValue(data.Id, out value);

            var go = Utils.Instantiate(gameObject, "PushPrefab");
            Utils.SetText(go, "NameText", text);
            Utils.SetToggleActive(go, "Toggle", value);

            Utils.ApplyClickAction(go, "Toggle", (isOn) =>
            {
                // The profile dictionary is updated first, and then the whole dictionary is sent,
                // not just the changed entry.
                GameManager.NetworkConnection.PrivateProfile.PushNotificationSettings[data.Id] = isOn;
                GameManager.NetworkConnection.Protocol.SendBsonOperation(new UpdatePushTokenRequest { PushSettings = GameManager.NetworkConnection.PrivateProfile.PushNotificationSettings });
            });
        }
    }

    private void UpdateGUI()
    {
        Transform gpDisabledButton = transform.FindRec("GPDisabledButton");
        Transform gpEnabledButton = transform.FindRec("GPEnabledButton");

        // Exactly one of the two Google Play buttons is active, depending on the current login
        // state.
        if (GameEngine.AuthManager.GooglePlay.IsLoggedIn)
        {
            gpDisabledButton.gameObject.SetActive(false);
            gpEnabledButton.gameObject.SetActive(true);
        } 
        else
        {
            gpDisabledButton.gameObject.SetActive(true);
            gpEnabledButton.gameObject.SetActive(false);
        }

        Utils.SetText(gameObject, "PlayerName", GameManager.NetworkConnection.PublicProfile.PlayerName);
    }

    public override void Run()
    {
        base.Run();

        UpdateGUI();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        UpdateGUI();
        _socialPanel.OnUpdate();
    }
}
