/*
 * Shows the licence agreement and remembers acceptance in PlayerPrefs as the localized
 * eula_version text. ShowOnStartIfNeeded compares the stored text with the current one. On a
 * mismatch it opens a modal top-most window without close or back controls and calls onFinish once
 * that window enters Idle; on a match it calls onFinish at once. Accept stores the version and
 * stops the window, and reject quits the application. ShowAsInfo opens the same window with its
 * buttons hidden.
 */
using UnityEngine;
using System;

using Heroes.Common.Game;
using Heroes.Common.NetworkFramework;

public class EulaWindow : Window {
    public const string EulaVersionShowed = "EulaVersionShowed";

    protected override void OnInitialize() {
        base.OnInitialize();

        Utils.ApplyClickAction(gameObject, "AcceptButton", () => {
            // The stored value is the localized version text, so any change to eula_version makes
            // the agreement show again on the next start.
            PlayerPrefs.SetString(EulaVersionShowed, GameEngine.Localization.GetTextForce("eula_version"));
            // Save writes the preference out now rather than waiting for application quit.
            PlayerPrefs.Save();
            Stop();
        });

        Utils.ApplyClickAction(gameObject, "RejectButton", () => {
            Application.Quit();
        });
    }

    public static void ShowOnStartIfNeeded(System.Action onFinish) {
        string eulaVersionShowed = PlayerPrefs.GetString(EulaVersionShowed, string.Empty);
        if (eulaVersionShowed != GameEngine.Localization.GetTextForce("eula_version")) {
            GameManager.TopMostWindowManager.Create<EulaWindow>("Windows/EulaWindow", (wnd) => {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();

                if (GameManager.Instance.LoadingScreen != null) {
                    // The window takes the loading screen's layer, if one exists, so the agreement
                    // can show during loading.
                    wnd.Layer = GameManager.Instance.LoadingScreen.Layer;
                }

                Utils.SetVisibleRec(wnd.gameObject, "Close", false);
                Utils.SetVisibleRec(wnd.gameObject, "Back", false);

                wnd.StateChangedEvent += (oldState, newState) => {
                    // onFinish is tied to the window entering Idle rather than to the accept click
                    // itself.
                    if (newState == WindowState.Idle) {
                        onFinish();
                    }
                };
            });
        } else {
            onFinish();
        }
    }

    public static void ShowAsInfo(System.Action<Window> onWndShowed) {
        GameManager.WindowManager.Create<EulaWindow>("Windows/EulaWindow", (wnd) => {
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();

            Utils.SetVisible(wnd.gameObject, "ButtonsPanel", false);
            onWndShowed(wnd);
        });
    }
}
