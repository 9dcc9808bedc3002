// Stand-in for the Firebase Unity SDK: TokenReceivedEventArgs, the push registration token.
using System;

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; set; }
    }
}
