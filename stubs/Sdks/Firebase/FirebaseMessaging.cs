// Stand-in for the Firebase Unity SDK: FirebaseMessaging, the push messaging entry point.
using System;

namespace Firebase.Messaging
{
    /// <summary>
    /// No messaging service is reached: no token and no message ever arrive, so handlers are not
    /// kept.
    /// </summary>
    public static class FirebaseMessaging
    {
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived { add { } remove { } }

        public static event EventHandler<MessageReceivedEventArgs> MessageReceived { add { } remove { } }
    }
}
