/*
 * Client-side ISystemContext in which only AddServerSideItem acts. When the added item is the
 * rating currency, it makes the common logic invalidate battle logs and ratings; the other members
 * do nothing.
 */
using Heroes.Client.NetworkClient;
using Heroes.Common.Balance.GameEvents;
using Heroes.Common.Game;

public class SystemContext : ISystemContext
{
    private NetworkConnection _netConnection;

    public SystemContext(NetworkConnection netConnection)
    {
        _netConnection = netConnection;
    }

    public void AddScoreToGameEvent(GameEventData gameEventData, string group, int scoreToAdd)
    {
    }

    public void AddServerSideItem(Item item, int count)
    {
        if (item == CurrencyItem.Rating)
            _netConnection.CommonLogic.InvalidateBattleLogsAndRatings();
    }

    public void LogStatistics(string msg)
    {
    }

    public void OnHeroLevelUp(int newLevel)
    {
    }

    public void UpdateDynamicProfileInDatabase()
    {
    }
}
