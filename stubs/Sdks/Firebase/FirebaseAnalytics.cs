// Stand-in for the Firebase Unity SDK: FirebaseAnalytics, which accepts every call and sends nothing.
namespace Firebase.Analytics
{
    public static class FirebaseAnalytics
    {
        public static void LogEvent(string name)
        {
        }

        public static void SetUserId(string userId)
        {
        }
    }
}
