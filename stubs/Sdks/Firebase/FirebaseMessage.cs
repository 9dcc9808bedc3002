// Stand-in for the Firebase Unity SDK: FirebaseMessage, a push message's content.
namespace Firebase.Messaging
{
    public class FirebaseMessage
    {
        public string From { get; set; }
    }
}
