/*
 * Wires the top bar's controls and keeps its values current. OnInitialize sets up shop buttons for
 * shields, VIP and premium, and shortcuts from hero level, hero exp and gold to objects on the
 * castle map. It also attaches item counters for gold and premium and handlers for hero level,
 * hero exp and player name. OnUpdate redraws the shield and VIP countdowns every frame while the
 * game is in the game state. Hero exp progress comes from GetHeroExp, which reads the default hero
 * level table.
 */
using Heroes.Common.Balance.Skills;
using Heroes.Common.Game;
using Heroes.Common.Game.Hero;
using Heroes.Common.NetworkFramework;
using UnityEngine;
using Time = Heroes.Common.NetworkFramework.Time;

/// <summary>
/// Панель, фиксированная к верхней части экрана: золото, уровень, и пр. на ней.
/// </summary>
public class TopGamePanel : Window
{
    protected override void OnInitialize()
    {
        base.OnInitialize();
        // Marks the panel to be ignored by go-back and puts it on the TopGamePanel window layer.
        IgnoreGoBack = true;
        Layer = WindowLayers.TopGamePanel;
        _shieldParent = Extensions.FindRec(transform, "ShieldParent").gameObject;
        _vipParent = Extensions.FindRec(transform, "VipParent").gameObject;

        // Each plus button opens a new modal shop that is deleted when stopped; Run is called
        // before the section is opened.
        Utils.ApplyClickAction(_shieldParent, "PlusButton", () =>
        {
            GameManager.WindowManager.Create<ShopItemsWindow>("Shop/Shop", shopWnd =>
            {
                shopWnd.IsDeleteOnStop = true;
                shopWnd.IsModal = true;
                shopWnd.Run();
                shopWnd.OpenShieldsView();
            });
        });

        Utils.ApplyClickAction(_vipParent, "PlusButton", () =>
        {
            GameManager.WindowManager.Create<ShopItemsWindow>("Shop/Shop", shopWnd =>
            {
                shopWnd.IsDeleteOnStop = true;
                shopWnd.IsModal = true;
                shopWnd.Run();
                shopWnd.OpenVipView();
            });
        });

        Utils.ApplyClickAction(Extensions.FindRec(transform, "Premium").gameObject, "PlusButton", () =>
        {
            GameManager.WindowManager.Create<ShopItemsWindow>("Shop/Shop", shopWnd =>
            {
                shopWnd.IsDeleteOnStop = true;
                shopWnd.IsModal = true;
                shopWnd.Run();
                shopWnd.OpenPremiumView();
            });
        });

        // Both the exp and the level placeholders lead to the hero tent on the castle map.
        var heroExp = transform.ForceFindRec("PlaceholderHeroExp");
        Utils.ApplyClickAction(heroExp.gameObject, () =>
        {
            OpenHeroTent();
        });

        Utils.ApplyClickAction(gameObject, "PlaceholderHeroLevel", () =>
        {
            OpenHeroTent();
        });

        Utils.ApplyClickAction(transform.ForceFindRec("Gold").gameObject, "ClickArea", () =>
        {
            // Reacts only while an active MapWindow exists; anywhere else the click does nothing.
            bool isInMap = false;
            foreach (var wnd in GameManager.WindowManager.Windows)
            {
                if (wnd is MapWindow && wnd.gameObject.activeInHierarchy)
                {
                    isInMap = true;
                    break;
                }
            }

            if (isInMap)
            {
                // Opens the castle map and, in the callback, looks up the Storage object; nothing
                // is selected if it is missing.
                GameManager.GameModeSwitcher.OpenMap(GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap, (wnd) =>
                {
                    var map = wnd.Map;
                    var storage = map.FindMapObject("Storage");
                    if (storage != null)
                    {
                        // Clears the current selection, then selects the storage and scrolls the
                        // map to it.
                        map.Select(null);
                        map.Select(storage);
                        map.ScrollTo(storage);
                    }
                });
            }
        });

        // Counters go on the children named Gold and Premium, with capacity taken from the
        // profile.
        AddItems(transform, GameManager.NetworkConnection.PrivateProfile.Items, GameManager.NetworkConnection.PrivateProfile.Capacity);

        // Each handler is subscribed and then called once, so the panel shows current values
        // before any event fires.
        GameManager.NetworkConnection.PrivateProfile.Hero.NewLevelEvent += Hero_NewLevelEvent;
        Hero_NewLevelEvent(GameManager.NetworkConnection.PrivateProfile.Hero);

        GameManager.NetworkConnection.PrivateProfile.Hero.ExpChangedEvent += Hero_ExpChangedEvent;
        Hero_ExpChangedEvent(GameManager.NetworkConnection.PrivateProfile.Hero);

        GameManager.NetworkConnection.PublicProfile.PlayerNameChangedEvent += PublicProfile_PlayerNameChangedEvent;
        PublicProfile_PlayerNameChangedEvent(GameManager.NetworkConnection.PublicProfile);
    }

    void Hero_ExpChangedEvent(Hero hero)
    {
        var heroExp = GetHeroExp();
        // Equal thresholds mean max level, shown as a full bar. Otherwise, with thresholds of 100
        // and 250 and 175 exp, the bar is 75 / 150 = 0.5.
        if (heroExp.CurLevelExp != heroExp.NextLevelExp)
        {
            Utils.SetProgress(gameObject, "HeroExpProgress", (float)(heroExp.Exp - heroExp.CurLevelExp) / (heroExp.NextLevelExp - heroExp.CurLevelExp));
        }
        else
        {
            Utils.SetProgress(gameObject, "HeroExpProgress", 1);
        }
    }

    void Hero_NewLevelEvent(Hero hero)
    {
        Utils.SetText(gameObject, "HeroLevelText", hero.Level.ToString());
    }

    /// <summary>
    /// Reads the name from the connection's public profile, not from the event argument.
    /// </summary>
    void PublicProfile_PlayerNameChangedEvent(PublicProfile arg)
    {
        Utils.SetText(gameObject, "PlayerNameText", GameManager.NetworkConnection.PublicProfile.PlayerName);
    }

    /// <summary>
    /// Same flow as the gold click, but it targets the map object hero_tent.
    /// </summary>
    void OpenHeroTent()
    {
        bool isInMap = false;
        foreach (var wnd in GameManager.WindowManager.Windows)
        {
            if (wnd is MapWindow && wnd.gameObject.activeInHierarchy)
            {
                isInMap = true;
                break;
            }
        }

        if (isInMap)
        {
            GameManager.GameModeSwitcher.OpenMap(GameManager.NetworkConnection.PrivateProfile.MapManager.CastleMap, (wnd) =>
            {
                var map = wnd.Map;
                var storage = map.FindMapObject("hero_tent");
                if (storage != null)
                {
                    map.Select(null);
                    map.Select(storage);
                    map.ScrollTo(storage);
                }
            });
        }
    }

    void Start()
    {
        base.Start();
    }

    protected override void OnUpdate()
    {
        base.OnUpdate();

        // Timers are drawn only in the game state.
        if (!GameManager.IsInGameState)
        {
            return;
        }

        if (_shieldParent != null)
        {
            // Time left until deactivation, measured from the connection's current think time;
            // zero or less shows --.
            Time deactivationTime = Time.FromSeconds(GameManager.NetworkConnection.PrivateProfile.ShieldDeactivationTime);
            var timeLeft = deactivationTime - GameManager.NetworkConnection.CurrentThinkTime;
            if (timeLeft > Time.FromSeconds(0))
            {
                Utils.SetText(_shieldParent, "Count", Utils.FormatTime(timeLeft));
            }
            else
            {
                Utils.SetText(_shieldParent, "Count", "--");
            }
        }

        if (_vipParent != null)
        {
            // Same countdown for VIP status.
            Time deactivationTime = Time.FromSeconds(GameManager.NetworkConnection.PrivateProfile.VipStatusDeactivationTime);
            var timeLeft = deactivationTime - GameManager.NetworkConnection.CurrentThinkTime;
            if (timeLeft > Time.FromSeconds(0))
            {
                Utils.SetText(_vipParent, "Count", Utils.FormatTime(timeLeft));
            }
            else
            {
                Utils.SetText(_vipParent, "Count", "--");
            }
        }
    }

    /// <summary>
    /// Creates a modal hero window that is deleted on stop; Init runs after Run.
    /// </summary>
    public void OpenHeroWindow()
    {
        GameManager.WindowManager.Create<HeroWindow>("Windows/HeroWindow", (HeroWindow wnd) =>
        {
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();
            wnd.Init();
        });
    }

    GameObject _shieldParent;

    GameObject _vipParent;

    /// <summary>
    /// At max level, where there is no next-level entry, both thresholds equal the current level's
    /// exp, which Hero_ExpChangedEvent treats as a full bar.
    /// </summary>
    HeroExpDesc GetHeroExp()
    {
        var hero = GameManager.NetworkConnection.PrivateProfile.Hero;

        var heroLevels = Heroes.Common.Balance.Balance.HeroLevels.GetData("default");
        if (heroLevels.GetByLevel(hero.Level + 1) != null)
        {
            return new HeroExpDesc()
            {
                Exp = hero.Exp,
                CurLevelExp = heroLevels.GetByLevel(hero.Level).Exp,
                NextLevelExp = heroLevels.GetByLevel(hero.Level + 1).Exp
            };
        }
        else
        {
            return new HeroExpDesc()
            {
                Exp = hero.Exp,
                CurLevelExp = heroLevels.GetByLevel(hero.Level).Exp,
                NextLevelExp = heroLevels.GetByLevel(hero.Level).Exp
            };
        }
    }

    /// <summary>
    /// Exp thresholds of the current and next level, plus the hero's total exp.
    /// </summary>
    private struct HeroExpDesc
    {
        public int CurLevelExp;
        public int NextLevelExp;
        public int Exp;
    }

    /// <summary>
    /// Does nothing if no child has that name; the counter shows the amount without capacity in its
    /// text.
    /// </summary>
    static void AddItem(Transform parent, ItemStorage items, ItemStorage capacity, Item item, string name)
    {
        var itemParent = parent.FindRec(name);
        if (itemParent != null)
        {
            var itemAmountPanel = itemParent.gameObject.AddComponent<ItemAmountPanel>();
            itemAmountPanel.ShowCapacityInText = false;
            itemAmountPanel.Item = item;
            itemAmountPanel.Storage = items;
            itemAmountPanel.ItemCapacity = capacity;
        }
    }

    /// <summary>
    /// Capacity may be omitted and is then passed on as null.
    /// </summary>
    public static void AddItems(Transform parent, ItemStorage items, ItemStorage capacity = null)
    {
        AddItem(parent, items, capacity, CurrencyItem.Gold, "Gold");
        AddItem(parent, items, capacity, CurrencyItem.Premium, "Premium");
    }
}
