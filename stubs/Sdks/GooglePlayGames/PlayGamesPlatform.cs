// Stand-in for the Google Play Games plugin: PlayGamesPlatform, which never signs a user in.
using System;
using GooglePlayGames.BasicApi;

namespace GooglePlayGames
{
    /// <summary>
    /// No Play Games service is reached: no user is ever signed in, so no server auth code exists.
    /// Sign-in itself goes through UnityEngine.Social, which the Unity stand-in answers.
    /// </summary>
    public class PlayGamesPlatform
    {
        private PlayGamesPlatform()
        {
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance { get; private set; } = new PlayGamesPlatform();

        public static void InitializeInstance(PlayGamesClientConfiguration configuration)
        {
            Instance = new PlayGamesPlatform();
        }

        public static PlayGamesPlatform Activate()
        {
            return Instance;
        }

        public void SignOut()
        {
        }

        public string GetServerAuthCode()
        {
            return null;
        }

        // Not signed in: the callback gets no code.
        public void GetAnotherServerAuthCode(bool reAuthenticateIfNeeded, Action<string> callback)
        {
            callback(null);
        }
    }
}
