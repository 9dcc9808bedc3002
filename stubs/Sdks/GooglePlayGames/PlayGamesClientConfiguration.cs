// Stand-in for the Google Play Games plugin: PlayGamesClientConfiguration and its Builder.
namespace GooglePlayGames.BasicApi
{
    /// <summary>
    /// Carries no settings: with no Play Games service behind the stand-in there is nothing to
    /// configure.
    /// </summary>
    public class PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder RequestServerAuthCode(bool forceRefresh)
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration();
            }
        }
    }
}
