// Stand-in for the push notification service: no push server here; each subscriber is handed a
// token made for this run.
using System;

namespace Firebase.Messaging
{
    public class TokenReceivedEventArgs : EventArgs
    {
        public string Token { get; private set; }

        public TokenReceivedEventArgs(string token)
        {
            Token = token;
        }
    }

    public static class FirebaseMessaging
    {
        static readonly string _token = Guid.NewGuid().ToString("N");

        // No later token ever comes, so a subscriber is only handed this run's token.
        public static event EventHandler<TokenReceivedEventArgs> TokenReceived
        {
            add { value(null, new TokenReceivedEventArgs(_token)); }
            remove { }
        }
    }
}
