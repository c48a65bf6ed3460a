// Stand-in for the Google Play Games plug-in (GooglePlayGames and .BasicApi, .BasicApi.Events, .Android): signs in without a dialog, a moment later, as the account SignInStandIn names.
using System;
using UnityEngine;
using UnityEngine.SocialPlatforms;

namespace GooglePlayGames
{
    using GooglePlayGames.BasicApi;

    /// <summary>
    /// Sign-in answers on a later frame, SignInStandIn.DialogTime after the call: success when
    /// SignInStandIn.GoogleName is set, failure otherwise.
    /// </summary>
    public class PlayGamesPlatform : ISocialPlatform
    {
        private static PlayGamesPlatform instance;

        private readonly PlayGamesLocalUser user;
        private string signedInName;
        private string signedInEmail;
        private string signedInGender;

        private PlayGamesPlatform()
        {
            user = new PlayGamesLocalUser(this);
        }

        public static bool DebugLogEnabled { get; set; }

        public static PlayGamesPlatform Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new PlayGamesPlatform();
                }
                return instance;
            }
        }

        public ILocalUser localUser
        {
            get { return user; }
        }

        public static void InitializeInstance(PlayGamesClientConfiguration config)
        {
        }

        /// <summary>Makes Play Games the active social platform (UnityEngine.Social.Active).</summary>
        public static PlayGamesPlatform Activate()
        {
            Social.Active = Instance;
            return Instance;
        }

        public void Authenticate(Action<bool> callback)
        {
            EngineHost.Engine.Later(EngineHost.SignInStandIn.DialogTime, () => SignIn(callback));
        }

        private void SignIn(Action<bool> callback)
        {
            string name = EngineHost.SignInStandIn.GoogleName;
            bool success = !string.IsNullOrEmpty(name);
            if (success)
            {
                signedInName = name;
                signedInEmail = EngineHost.SignInStandIn.GoogleEmail ?? string.Empty;
                signedInGender = EngineHost.SignInStandIn.GoogleGender ?? string.Empty;
            }
            if (callback != null)
            {
                callback(success);
            }
        }

        public bool IsAuthenticated()
        {
            return signedInName != null;
        }

        /// <summary>The signed-in account's email; null when nobody is signed in.</summary>
        public string GetUserEmail()
        {
            return signedInEmail;
        }

        /// <summary>The signed-in account's id (the one its access token carries); null when nobody is signed in.</summary>
        public string GetUserId()
        {
            return signedInName == null ? null : EngineHost.SignInStandIn.AccountId("google", signedInName, signedInEmail);
        }

        public string GetUserDisplayName()
        {
            return signedInName ?? string.Empty;
        }

        /// <summary>Empty while signed in (the stand-in has no picture); null when nobody is signed in.</summary>
        public string GetUserImageUrl()
        {
            if (!IsAuthenticated())
            {
                return null;
            }
            return string.Empty;
        }

        /// <summary>Ends the session; prints the sign-out when someone was signed in.</summary>
        public void SignOut()
        {
            if (IsAuthenticated())
            {
                EngineHost.Engine.Print("Google Play Games: signed out");
            }
            signedInName = null;
            signedInEmail = null;
            signedInGender = null;
        }

        /// <summary>The access token of the signed-in account, as AndroidTokenClient hands it out.</summary>
        internal string CurrentToken()
        {
            string id = EngineHost.SignInStandIn.AccountId("google", signedInName, signedInEmail);
            return EngineHost.SignInStandIn.MakeToken(EngineHost.SignInStandIn.GooglePrefix, signedInName, signedInEmail, signedInGender, id);
        }
    }

    internal class PlayGamesLocalUser : ILocalUser
    {
        private readonly PlayGamesPlatform platform;

        internal PlayGamesLocalUser(PlayGamesPlatform platform)
        {
            this.platform = platform;
        }

        public void Authenticate(Action<bool> callback)
        {
            platform.Authenticate(callback);
        }
    }
}

namespace GooglePlayGames.BasicApi
{
    public struct PlayGamesClientConfiguration
    {
        private PlayGamesClientConfiguration(Builder builder)
        {
        }

        public class Builder
        {
            public Builder WithPermissionRationale(string rationale)
            {
                return this;
            }

            public PlayGamesClientConfiguration Build()
            {
                return new PlayGamesClientConfiguration(this);
            }
        }
    }
}

namespace GooglePlayGames.BasicApi.Events
{
    /// <summary>Placeholder: src imports this namespace but uses nothing from it.</summary>
    public interface IEventsClient
    {
    }
}

namespace GooglePlayGames.Android
{
    public class AndroidTokenClient
    {
        /// <summary>Status code of a fetch when no Google account is signed in.</summary>
        private const int SignInRequired = 4;

        /// <summary>
        /// Answers on a later frame with (0, access token, id token, email) for the signed-in account, or
        /// (SignInRequired, null, null, null) when nobody is signed in.
        /// </summary>
        public static void FetchToken(string scope, string rationale, bool fetchEmail, bool fetchAccessToken, bool fetchIdToken, Action<int, string, string, string> callback)
        {
            EngineHost.Engine.Later(EngineHost.SignInStandIn.DialogTime, () => Fetch(fetchEmail, fetchAccessToken, fetchIdToken, callback));
        }

        private static void Fetch(bool fetchEmail, bool fetchAccessToken, bool fetchIdToken, Action<int, string, string, string> callback)
        {
            PlayGamesPlatform platform = PlayGamesPlatform.Instance;
            if (callback == null)
            {
                return;
            }
            if (!platform.IsAuthenticated())
            {
                callback(SignInRequired, null, null, null);
                return;
            }
            string token = platform.CurrentToken();
            callback(0, fetchAccessToken ? token : null, fetchIdToken ? token : null, fetchEmail ? platform.GetUserEmail() : null);
        }
    }
}
