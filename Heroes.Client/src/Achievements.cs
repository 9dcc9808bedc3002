using Heroes.Common.Balance.Quests;
using Heroes.Common.NetworkFramework;

using UnityEngine;

// This class has a dual nature. 
// In the first -- it displays avatars all the current achievements' levels
// In the second -- it checks all the achievements and increments their current level in case it is completed.

public class Achievements : Window
{
    public Achievements()
    {
    }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }

    /// <summary>
    /// Every Run rebuilds all achievement icons and closes any achievement quests left in the
    /// Finished state.
    /// </summary>
    public override void Run()
    {
        base.Run();

        var parent = Extensions.FindRec(transform, "AchievementsParent");
        for(int i=0; i<parent.childCount; ++i)
        {
            var achiev = parent.GetChild(i);

            int currentLevel = 0;
            // currentLevel becomes the highest level that is Finished or Closed. It is not the
            // first gap, so a finished level 3 wins even if level 2 is still open.
            for(int lev = 1; lev <= 3; ++lev)
            {
                // Determining current level of the achievement
                Quest quest = AchievementsHelper.GetQuest(achiev.name, lev);
                if (quest == null)
                    break;  // f.e. resistance_boss -- has only 2 levels.

                QuestState state = quest.GetState(GameManager.NetworkConnection.QuestExecutionContext);
                if(state == QuestState.Finished || state == QuestState.Closed)
                    currentLevel = lev;

                // Closing that quests whose 'Finished' i.e. their 'Closed' state is not reached yet.
                // In order to do so we need to close its 'Finished' state because otherwise Heroes.GameEngine 
                // wouldn't execute further postponed quests.
                if(state == QuestState.Finished)
                    quest.Close(GameManager.NetworkConnection.QuestExecutionContext);
            }

            // Loading achievement's avatars.
            Utils.Destroy(Extensions.FindRec(achiev, "Achievement"));
            var slot = Extensions.FindRec(achiev, "Slot");
            // With no completed level the slot is left empty. The old icon was already destroyed
            // above.
            if(currentLevel > 0)
            {
                var sprite = AssetLoader.LoadAsset(AchievementsHelper.GetAchievementSpritePath(achiev.name, currentLevel), typeof (Sprite));
                if (sprite != null && sprite is Sprite)
                {
                    GameObject go = new GameObject("Achievement");
                    go.AddComponent<SpriteRenderer>().sprite = sprite as Sprite;
                    // worldPositionStays=false keeps the local transform, so unlike
                    // AchievementDescription no scale reset is needed.
                    go.transform.SetParent(slot, false);
                    go.transform.localPosition = new Vector3(0, 0, -0.2f);
                    go.layer = parent.gameObject.layer;
                }
            }

            slot.gameObject.AddComponent<BoxCollider>();
            
            // Apply click action to show achievements description
            int achievementStageToShow = currentLevel;
            Utils.ApplyClickAction(slot.gameObject, () =>
            {
                AchievementDescription wnd = GameManager.WindowManager.Create<AchievementDescription>(GameManager.CachedPrefabs.FindPrefab("AchievementDescription"));
                wnd.IsDeleteOnStop = true;
                wnd.IsModal = true;
                // May pass 0. Init maps that to the closed level-1 view.
                wnd.Init(achiev.name, achievementStageToShow);
                wnd.Run();
            });
        }
    }
}
