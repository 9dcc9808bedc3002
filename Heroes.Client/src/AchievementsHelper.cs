/*
 * Builds the quest balance key and sprite asset path for one achievement level, and fetches that
 * level's quest.
 */
using Heroes.Common.Balance;
using Heroes.Common.Balance.Quests;
using Heroes.Common.NetworkFramework;

public class AchievementsHelper
{
	public AchievementsHelper()
	{
	}

	public static string GetQuestName(string achievementName, int level)
    {
        // For example ("x", 2) gives "x_Achievement_2", and the sprite path gives
        // "Achievements/x2".
        return achievementName + "_Achievement_" + level;
    }

    public static string GetAchievementSpritePath(string achievementName, int level)
    {
        return "Achievements/" + achievementName + level;
    }

    public static Quest GetQuest(string achievementName, int level)
    {
        return Balance.QuestBalance.GetData(GetQuestName(achievementName, level));
    }
}
