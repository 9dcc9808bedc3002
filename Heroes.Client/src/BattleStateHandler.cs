/*
 * Drives the switch from the map screen into a battle and back again. OnPrepareToBattle locks the
 * screen, remembers the shown map, and starts a GameModeSwitcher transition whose load step
 * creates BattleWindow. OnReadyToStartBattle or OnFailedToStartBattle then start coroutines that
 * wait for that window before running or deleting it. The transition's finish callback is kept in
 * a field between these calls and invoked once the battle window runs or the battle is cancelled.
 * The way back restores the map window or reopens the remembered map.
 */
using UnityEngine;
using System.Collections;

using Heroes.Common.Game.Map;

public class BattleStateHandler : IBattleStateHandler
{
    /// <summary>
    /// Map shown before the battle; GoBackToMap reopens it when the map window is gone, and clears
    /// it after each return.
    /// </summary>
    Heroes.Common.Game.Map.Map _lastViewedMap;
    BattleWindow _wnd;
    /// <summary>
    /// Finish callback of the entry transition, held until the battle window is running or the
    /// battle is cancelled.
    /// </summary>
    System.Action _finishTransitionFn;

    public BattleStateHandler()
    {
    }

    public void OnPrepareToBattle()
    {
        GameManager.Instance.LockScreen();

        if (GameManager.GameModeSwitcher.MapWindow != null) {
            _lastViewedMap = GameManager.GameModeSwitcher.MapWindow.Map.MapData;
        }

        GameManager.GameModeSwitcher.MakeTransition((System.Action finishUnloadFn) => {
            // On low-memory devices, the map's textures are unloaded for the battle and reloaded
            // in GoBackToMap.
            if (GameManager.GameModeSwitcher.MapWindow != null && GameEngine.Instance().IsLowMemoryDevice) {
                GameManager.GameModeSwitcher.UnloadTextures(GameManager.GameModeSwitcher.MapWindow.transform);
            }

            finishUnloadFn();
        }, (System.Action finishTransitionFn) => {
            _finishTransitionFn = finishTransitionFn;
            // Window creation completes in a callback, and _wnd stays null until then, which is
            // why both coroutines poll for it.
            GameManager.WindowManager.Create<BattleWindow>("BattleWindow/BattleWindow", (BattleWindow wnd) => {
                _wnd = wnd;
                if (GameManager.NetworkConnection != null && GameManager.NetworkConnection.BattleLogic != null) {
                    GameManager.NetworkConnection.BattleLogic.ReportLoadingProgress(1.0M);
                }
            });
        });
    }

    public void OnReadyToStartBattle()
    {
        GameManager.Instance.StartCoroutine(StartBattleCoroutine());
    }

    public void OnFailedToStartBattle()
    {
        GameManager.Instance.StartCoroutine(CancelBattleCoroutine());
    }

    private IEnumerator StartBattleCoroutine()
    {
        while (_wnd == null) {
            yield return new WaitForEndOfFrame();
        }
        GameManager.Instance.UnlockScreen();
        // Waits until no loading screen remains before the battle window is run.
        while (GameManager.Instance.LoadingScreen != null) {
            yield return new WaitForEndOfFrame();
        }

        _wnd.IsDeleteOnStop = true;
        _wnd.IsModal = true;
        _wnd.Run();
        _wnd.Init(OnWndRequestStop);
        // _wnd is cleared before the transition finishes, so a later battle waits for its own new
        // window.
        _wnd = null;
        _finishTransitionFn();
    }

    /// <summary>
    /// Called by the battle window when it asks to close. notifyReady runs in the unload step of a
    /// new transition, and the map is restored in its load step before that transition finishes.
    /// </summary>
    private void OnWndRequestStop(System.Action notifyReady)
    {
        GameManager.GameModeSwitcher.MakeTransition((System.Action finishUnloadFn) => {
            notifyReady();
            finishUnloadFn();
        }, (System.Action finishTransition) => {
            GoBackToMap(() => {
                finishTransition();
            });
        });
    }

    private IEnumerator CancelBattleCoroutine()
    {
        while (_wnd == null) {
            yield return new WaitForEndOfFrame();
        }

        GameManager.Instance.UnlockScreen();

        // On this path the window was never run, so it is deleted directly.
        _wnd.Delete();
        _wnd = null;

        GoBackToMap(() => {
            _finishTransitionFn();
        });
    }

    private void GoBackToMap(System.Action onFinished)
    {
        if (GameManager.GameModeSwitcher.MapWindow != null) {
            if (GameEngine.Instance().IsLowMemoryDevice) {
                Debug.Log("begin load textures");
                GameManager.GameModeSwitcher.LoadTextures(GameManager.Instance.gameObject.transform);
                Debug.Log("end load textures");
            }
            onFinished();
        } else {
            Debug.Log("mapwindos missing, calling OpenMap");
            // Falls back to the castle map from the player's profile when no map was remembered.
            if (_lastViewedMap == null) {
                _lastViewedMap = GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap;
            }
            GameManager.GameModeSwitcher.OpenMap(_lastViewedMap, (MapWindow result) => {
                onFinished();
            });
        }
        // Runs right after OpenMap is requested, not when it completes; OpenMap's callback does
        // not read this field.
        _lastViewedMap = null;
    }
}
