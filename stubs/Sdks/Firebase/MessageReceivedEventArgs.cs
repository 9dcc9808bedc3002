// Stand-in for the Firebase Unity SDK: MessageReceivedEventArgs, a received push message.
using System;

namespace Firebase.Messaging
{
    public class MessageReceivedEventArgs : EventArgs
    {
        public FirebaseMessage Message { get; set; }
    }
}
