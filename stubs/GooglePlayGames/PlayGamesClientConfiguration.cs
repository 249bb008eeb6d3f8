// Stand-in for the Google Play Games plugin (GooglePlayGames.BasicApi, a version before 0.11
// that still has PlayGamesClientConfiguration): the client configuration and its builder.
namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        public static readonly PlayGamesClientConfiguration DefaultConfiguration = new Builder().Build();

        private readonly bool m_enableSavedGames;

        private PlayGamesClientConfiguration(Builder builder)
        {
            m_enableSavedGames = builder.HasEnableSaveGames();
        }

        public bool EnableSavedGames
        {
            get
            {
                return m_enableSavedGames;
            }
        }

        public class Builder
        {
            private bool m_enableSaveGames;

            public Builder EnableSavedGames()
            {
                m_enableSaveGames = true;
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(this);
            }

            internal bool HasEnableSaveGames()
            {
                return m_enableSaveGames;
            }
        }
    }
}
