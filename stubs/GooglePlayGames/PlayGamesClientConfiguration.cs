// Stand-in for the Google Play Games plugin (GooglePlayGames.BasicApi, a version before 0.11
// that still has PlayGamesClientConfiguration): the client configuration and its builder.
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public class Builder
        {
            public Builder EnableSavedGames()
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
