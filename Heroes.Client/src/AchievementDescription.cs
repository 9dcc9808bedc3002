/*
 * Fills an achievement detail window. Init swaps the sprite in the Slot child for the one matching
 * the given level and sets the localized title. It then shows the description and progress of the
 * quest one level above, capped at 3.
 */
using System;
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using UnityEngine;

public class AchievementDescription : Window
{
    public AchievementDescription() { }

    protected override void OnInitialize()
    {
        base.OnInitialize();
    }
    
    public void Init(string achievementName, int level)
    {
        if(level == 0)
            // Achievement hasn't been completed. Show it's closed state.
            level = 1;

        // Load level icon
        var slot = Extensions.FindRec(transform, "Slot");
        // Removes the sprite left by an earlier Init, so calling it again replaces the old icon
        // instead of stacking a second one.
        Utils.Destroy(Extensions.FindRec(slot, "Achievement"));
        var sprite = AssetLoader.LoadAsset(AchievementsHelper.GetAchievementSpritePath(achievementName, level), typeof (Sprite));
        if (sprite != null && sprite is Sprite)
        {
            GameObject go = new GameObject("Achievement");
            go.AddComponent<SpriteRenderer>().sprite = sprite as Sprite;
            go.transform.parent = slot;
            go.transform.localPosition = new Vector3(0, 0, -0.2f);
            go.transform.localScale = Vector3.one;
            // Copies the slot's layer so the new sprite is drawn by whatever camera draws the
            // slot.
            go.layer = slot.gameObject.layer;
        }

        // Fill title and description
        Utils.SetTextId(gameObject, "Title", "achievement_" + achievementName);
        
        // Picks the quest one level above the one shown, but never above 3. Input 0 shows sprite 1
        // and quest 2, and 3 stays at quest 3. If that level has no quest, the one below is used,
        // and if neither exists the description and progress are left untouched.
        ++level;
        if(level > 3) level = 3;
        Quest quest = AchievementsHelper.GetQuest(achievementName, level);
        if (quest == null)
            quest = AchievementsHelper.GetQuest(achievementName, level - 1);
        if (quest == null)
            return;
        Utils.SetText(gameObject, "Desc", quest.Logic.GetDescriptionText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization));
        GameObject progress = Utils.SetProgress(gameObject, "Progress", quest.Logic.GetProgressValue(GameManager.NetworkConnection.QuestExecutionContext));
        Utils.SetText(progress, "Text", quest.Logic.GetProgressText(GameManager.NetworkConnection.QuestExecutionContext, GameEngine.Localization));
    }
}
