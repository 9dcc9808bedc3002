/*
 * Shows a battle sequence object's levels as a list and opens a modal window for one level. Init
 * titles the window from the object's balance type, clones one list element per level from the
 * hidden template, and opens the current level's window straight away if a battle is in progress
 * (nonzero CurrentBattleId). CreatePanel relies on the Queue and template fields that OnInitialize
 * sets, so Init only works after OnInitialize. Run repeats the in-progress check. A level window
 * that returns to Idle while a battle is still running also stops this root window.
 */
using Heroes.Common.Balance;
using Heroes.Common.Game;
using Heroes.Common.Game.Map;
using UnityEngine;

public class BattleSequenceRootWindow : Window
{
    public BattleSequenceComponent NetComponent
    {
        get
        {
            return this._netComponent; 
        }
    }
    
    public void Init(BattleSequenceComponent netComponent)
    {
        this._netComponent = netComponent;

        // The localization key is "map_object_" followed by the balance type of the object's
        // TypeLevelComponent.
        Utils.SetText(this.gameObject, "Title", GameEngine.Localization.GetTextForce("map_object_" + this._netComponent.NetObject.GetComponent<TypeLevelComponent>().BalanceData.Type));
        for (int i = 0; i < this._netComponent.TotalLevels; i++)
            this.CreatePanel(i);

        // If Run came before Init, its check returned early on the null component, so the check is
        // repeated here.
        CheckNeedOpenLevelWindow();
    }
    public void OpenLevelWindow(int level)
    {
        GameManager.WindowManager.Create<BattleSequenceWindow>("Windows/BattleSequenceWindow", (wnd) =>
        {
            this.RegisterChild(wnd);
            wnd.IsDeleteOnStop = true;
            wnd.IsModal = true;
            wnd.Run();

            wnd.Init(this._netComponent, level);

            //ОСТАНОВКА РУТ ВИНДОВ
            wnd.StateChangedEvent += (oldState, newState) =>
            {
                // The root window stops only when the child goes Idle while CurrentBattleId is
                // still nonzero; with no battle running, the level list stays open.
                if(newState == WindowState.Idle && _netComponent.CurrentBattleId != 0)
                {
                    this.Stop();
                }
            };
        });
    }

    private BattleSequenceRootWindowElement CreatePanel(int level)
    {
        // The clone copies the template's inactive state set in OnInitialize, so it has to be
        // activated.
        var element = GameObject.Instantiate(this._queueElementPrefab);
        element.SetActive(true);
        // Passing false keeps the clone's local transform relative to Queue instead of preserving
        // its world position.
        element.transform.SetParent(this._queueParent, false);
        element.transform.localPosition = Vector3.zero;

        var elementBehaviour = element.AddComponent<BattleSequenceRootWindowElement>();
        elementBehaviour.Init(this, level);

        return elementBehaviour;
    }
    //@window
    protected override void OnInitialize()
    {
        base.OnInitialize();
        this._queueParent = this.transform.FindRec("Queue");
        this._queueElementPrefab = this._queueParent.FindRec("Prefab").gameObject;
        // The template is hidden so that only its clones show as entries.
        this._queueElementPrefab.SetActive(false);
    }
    //@window
    public override void Run()
    {
        base.Run();
        CheckNeedOpenLevelWindow();
    }

    private void CheckNeedOpenLevelWindow()
    {
        if (this._netComponent == null)
            return;
        // Check battle in progress
        if (this._netComponent.CurrentBattleId != 0)
        {
            // CurrentLevel chooses which level's battle window opens.
            OpenLevelWindow(this._netComponent.CurrentLevel);
        }
    }

    private Transform _queueParent;
    private GameObject _queueElementPrefab;
 
    private BattleSequenceComponent _netComponent;
}
