/*
 * Drives a battle window with an online tab (bet and hero info), a training tab (create or join a
 * match by code), and two rating tables, the player's league and the top players. OnInitialize
 * must run first: it caches the child panels and the hidden row template and wires every button.
 * Each rating view is fetched from the server once, stored in a field, and reused on later clicks.
 * Both views share one row list and one row template, and `_queueParent` decides which content
 * object receives the new rows.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Heroes.Common.Operations;
using Heroes.Common.NetworkFramework;
using Heroes.Common.Balance;

public class OnlineRatingsWindow : Window
{
    /// <summary>
    /// Cached league response; stays null until the first "MyLeague" click gets an answer, then it
    /// is never requested again.
    /// </summary>
    private GetOnlineRatingResponse _onlineRating;
    /// <summary>
    /// Cached top-players response, filled the same way as the league response.
    /// </summary>
    private GetOnlineRatingTopPlayersResponse _onlineRatingTopPlayer;
    private GameObject _onlineRatingContent;
    private GameObject _onlineRatingTopPlayersContent;
    private GameObject _onlineBattlePanel;
    private GameObject _trainingBattlePanel;
    private GameObject _welcomeContent;
    /// <summary>
    /// Parent for new rows. It is reassigned by each rating view just before FillEntries runs.
    /// </summary>
    private Transform _queueParent;
    private GameObject _queueElementPrefab;
    /// <summary>
    /// Every row created by CreateQueueElement, whichever view it belongs to, so CleanUp can remove
    /// all of them.
    /// </summary>
    private List<GameObject> _queue = new List<GameObject>();

    public OnlineRatingsWindow()
        : base()
    {
    }

    public void Init()
    {
        ShowOnlineBattlePanel();
    }

    public void ShowOnlineBattlePanel()
    {
        Utils.SetToggleActive(gameObject, "OnlineBattleTab", true);
    }

    public void ShowTrainingBattlePanel()
    {
        Utils.SetToggleActive(gameObject, "TrainingBattleTab", true);
    }

    private void UpdateView()
    {
        // The profile's bet tier is used as the id into the bet table for both the amount and the
        // bonus. A bonus of 0.25 is shown as "+25%", because the product is cut to an int.
        int betTier = GameManager.NetworkConnection.PrivateProfile.OnlineBattlesBetTier;
        Utils.SetItemStorage(gameObject, "Bet", Balance.MapObjectsCommonBalance.GetOnlinePvpBetById(betTier).Amount);
        Utils.SetText(transform.ForceFindRec("Exp").gameObject, "Count", "+" + ((int)(Balance.MapObjectsCommonBalance.GetOnlinePvpBetById(betTier).AdditionalExp * 100)).ToString() + "%");
        GameUtils.SetPlayerInfo(GameManager.NetworkConnection, transform.ForceFindRec("PlayerInfo").gameObject, GameManager.NetworkConnection.PublicProfile.Id);
    }

    private void ShowOnlineRating()
    {
        // Shared render step. It hides all five panels, then shows either the league table or,
        // when the response has no Data, the welcome content.
        Action action = () =>
        {
            Utils.SetVisible(_onlineRatingContent, false);
            Utils.SetVisible(_onlineRatingTopPlayersContent, false);
            Utils.SetVisible(_onlineBattlePanel, false);
            Utils.SetVisible(_welcomeContent, false);
            Utils.SetVisible(_trainingBattlePanel, false);

            if (_onlineRating.Data != null)
            {
                Utils.SetVisible(_onlineRatingContent, true);

                OnlineRatingsTableParams table = Balance.CommonBalance.OnlineRatingsBalance.GetTable(_onlineRating.TableId);
                // The league label is "N+" by default and becomes a range when a next table
                // exists. For example, TableId 2 at level 10 with table 3 at level 20 gives
                // "10-20".
                string heroLevelText = table.HeroLevelToEnter.ToString() + "+";

                OnlineRatingsTableParams nextTable = Balance.CommonBalance.OnlineRatingsBalance.GetTable(_onlineRating.TableId + 1);
                if (nextTable != null)
                {
                    heroLevelText = table.HeroLevelToEnter.ToString() + "-" + nextTable.HeroLevelToEnter.ToString();
                }

                Utils.SetText(this.gameObject, "League", GameEngine.Localization.GetTextForce("online_rating_window_league").Replace("%level%", heroLevelText));

                // This must be set before FillEntries, because CreateQueueElement parents rows
                // under it.
                _queueParent = _onlineRatingContent.transform.FindRec("Queue");
                FillEntries(_onlineRating.Data);
            }
            else
            {
                Utils.SetVisible(_welcomeContent, true);
            }
        };

        // The first call waits for the server callback and renders inside it. Later calls render
        // the cached response at once.
        if (_onlineRating == null)
        {
            GameManager.NetworkConnection.CommonLogic.RequestOnlineRating((GetOnlineRatingResponse result) =>
            {
                _onlineRating = result;
                action();
            });
        }
        else
        {
            action();
        }
    }

    private void ShowTopPlayers()
    {
        Action action = () =>
        {
            Utils.SetVisible(_onlineRatingContent, false);
            Utils.SetVisible(_onlineRatingTopPlayersContent, false);
            Utils.SetVisible(_onlineBattlePanel, false);
            Utils.SetVisible(_welcomeContent, false);
            Utils.SetVisible(_trainingBattlePanel, false);

            Utils.SetVisible(_onlineRatingTopPlayersContent, true);

            // It switches the row parent to the top-players content, so the shared template rows
            // land in this view.
            _queueParent = _onlineRatingTopPlayersContent.transform.FindRec("Queue");

            FillEntries(_onlineRatingTopPlayer.Data);
        };

        if (_onlineRatingTopPlayer == null)
        {
            GameManager.NetworkConnection.CommonLogic.RequestOnlineRatingTopPlayers((GetOnlineRatingTopPlayersResponse result) =>
            {
                _onlineRatingTopPlayer = result;
                action();
            });
        }
        else
        {
            action();
        }
    }

    /// <summary>
    /// Rebuilds the visible table. It clears the old rows, then adds one row per entry in list
    /// order, numbered from 1. An empty list leaves the table empty.
    /// </summary>
    private void FillEntries(List<Heroes.Common.Operations.OnlineRatingEntry> entries) 
    {
        CleanUp();

        int place = 1;
        foreach (var queueEntry in entries)
        {
            GameObject go = CreateQueueElement();
            // A component is added to each row and given that entry's data. The place number is
            // written separately from the loop counter.
            OnlineRatingEntry ratingEntry = go.AddComponent<OnlineRatingEntry>();

            Utils.SetText(go, "Place", place.ToString());
            ratingEntry.Init(queueEntry);
            ++place;
        }
    }

    private void CleanUp()
    {
        // Rows from both views are destroyed here, so switching views never leaves rows from the
        // other table behind.
        foreach (var item in _queue)
        {
            Utils.Destroy(item.gameObject);
        }
        _queue.Clear();
    }

    private GameObject CreateQueueElement()
    {
        // The template is kept inactive, so each copy has to be activated.
        GameObject go = GameObject.Instantiate(_queueElementPrefab);
        go.SetActive(true);
        // Passing false keeps the template's local layout instead of its world position, and the
        // local position is then reset to zero.
        go.transform.SetParent(_queueParent, false);
        go.transform.localPosition = Vector3.zero;
        _queue.Add(go);
        return go;
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();

        _onlineRatingContent = transform.FindRec("OnlineRatingContent").gameObject;
        _onlineRatingTopPlayersContent = transform.FindRec("OnlineRatingTopPlayersContent").gameObject;
        _onlineBattlePanel = transform.FindRec("OnlineBattlePanel").gameObject;
        _trainingBattlePanel = transform.FindRec("TrainingBattlePanel").gameObject;
        _welcomeContent = transform.FindRec("WelcomeContent").gameObject;

        // The template lives inside the league content and is deactivated, so it never shows as a
        // row itself. The top-players view reuses it too.
        _queueElementPrefab = _onlineRatingContent.transform.FindRec("Prefab").gameObject;
        _queueElementPrefab.SetActive(false);

        Utils.ApplyClickAction(gameObject, "MyLeague", () =>
        {
            ShowOnlineRating();
        });

        Utils.ApplyClickAction(gameObject, "TopPlayers", () =>
        {
            ShowTopPlayers();
        });

        Utils.ApplyClickAction(gameObject, "OnlineBattleTab", () =>
        {
            Utils.HideSiblings(_onlineBattlePanel);
            Utils.SetVisible(_onlineBattlePanel, true);
            UpdateView();
        });

        Utils.ApplyClickAction(gameObject, "TrainingBattleTab", () =>
        {
            Utils.HideSiblings(_trainingBattlePanel);
            Utils.SetVisible(_trainingBattlePanel, true);
            UpdateView();
        });

        Utils.ApplyClickAction(gameObject, "BetButton", () =>
        {
            // The popup gets one button per bet tier, with ids 0 to count-1. Tiers above the
            // profile's maximum stay visible but cannot be pressed. For example, with a maximum of
            // 2, tiers 0, 1 and 2 are enabled.
            PopupWindow.Show(null, (wnd) =>
            {
                RegisterChild(wnd);

                int maxAvailableBet = Balance.MapObjectsCommonBalance.GetOnlinePvpBetMaxAvailable(GameManager.NetworkConnection.PrivateProfile);

                for (int i = 0; i < Balance.MapObjectsCommonBalance.GetOnlinePvpBetCount(); ++i)
                {
                    // The loop counter is copied, so each button's closure keeps its own tier. A
                    // closure over `i` would see the final count.
                    var id = i;
                    var bet = Balance.MapObjectsCommonBalance.GetOnlinePvpBetById(id).Amount;

                    GameObject buttonGo = wnd.AddButton(bet, () =>
                    {
                        // The choice is sent to the server, the popup is closed, and the bet and
                        // bonus labels are redrawn.
                        GameManager.NetworkConnection.Protocol.ExecuteSharedOperation(new SetOnlineBattlesBetRequest { BetTier = id });
                        wnd.Stop();
                        UpdateView();
                    });
                    Utils.SetInteractable(buttonGo, id <= maxAvailableBet);
                }
            });
        });

        Utils.ApplyClickAction(gameObject, "AttackButton", () =>
        {
            GameManager.GameModeSwitcher.GamePanel.OpenOnlineBattle(() =>
                {
                    // Once the online battle is opened, the window closes itself through this
                    // callback.
                    Stop();
                });
        });

        Utils.ApplyClickAction(gameObject, "CreateButton", () =>
        {
            GameManager.GameModeSwitcher.GamePanel.TrainingWaitForEnemy();
        });

        Utils.ApplyClickAction(gameObject, "ConnectButton", () =>
        {
            GameManager.WindowManager.Create<InputBox>("SystemWindows/InputBox", (wnd) =>
            {
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                wnd.Run();
                wnd.Text = GameEngine.Localization.GetTextForce("training_battle_connect_desc");
                wnd.OkButtonText = GameEngine.Localization.GetTextForce("training_battle_connect_ok_button");
                wnd.InputText = String.Empty;
                wnd.OnOkEvent += (text) =>
                {
                    // If the input does not parse, `code` stays 0 and the search still runs with
                    // 0.
                    long code = 0L;
                    long.TryParse(wnd.InputText, out code);
                    GameManager.GameModeSwitcher.GamePanel.TrainingSearchForEnemy(code);
                };
            });
        });
    }

    public override void Run()
    {
        base.Run();
    }
}
