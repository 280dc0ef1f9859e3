// Stand-in for the Plugin.FirebasePushNotification package (not served by NuGet): only what the app
// calls. There is no push server here: the token is made by this stand-in and, as the device gets it,
// OnTokenRefresh is raised; Subscribe prints the topic; no notification ever arrives, so those events
// never fire.
using System;
using System.Collections.Generic;
using System.Threading;
using Plugin.FirebasePushNotification.Abstractions;

namespace Plugin.FirebasePushNotification.Abstractions
{
    public class FirebasePushNotificationTokenEventArgs : EventArgs
    {
        public FirebasePushNotificationTokenEventArgs(string token) { Token = token; }
        public string Token { get; }
    }

    public class FirebasePushNotificationDataEventArgs : EventArgs
    {
        public FirebasePushNotificationDataEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }

    public class FirebasePushNotificationResponseEventArgs : EventArgs
    {
        public FirebasePushNotificationResponseEventArgs(IDictionary<string, object> data) { Data = data; }
        public IDictionary<string, object> Data { get; }
    }
}

namespace Plugin.FirebasePushNotification
{
    public class FirebasePushNotificationManager
    {
        readonly string token = Guid.NewGuid().ToString("N");
        bool issued;

        /// <summary>The device's token; the first read issues it, and OnTokenRefresh follows on the caller's
        /// loop, as the device's callback does.</summary>
        public string Token
        {
            get
            {
                if (!issued)
                {
                    issued = true;
                    (SynchronizationContext.Current ?? new SynchronizationContext()).Post(
                        _ => OnTokenRefresh?.Invoke(this, new FirebasePushNotificationTokenEventArgs(token)), null);
                }
                return token;
            }
        }

        public event EventHandler<FirebasePushNotificationTokenEventArgs> OnTokenRefresh;
        public event EventHandler<FirebasePushNotificationDataEventArgs> OnNotificationReceived;
        public event EventHandler<FirebasePushNotificationResponseEventArgs> OnNotificationOpened;

        public void Subscribe(string topic) => Console.WriteLine("[push] subscribed to topic " + topic);
    }

    public static class CrossFirebasePushNotification
    {
        static FirebasePushNotificationManager current;

        /// <summary>Made on first use, as once in an app's process.</summary>
        public static FirebasePushNotificationManager Current => current ?? (current = new FirebasePushNotificationManager());
    }
}
