// Stand-in for the Facebook SDK for Unity (Facebook.Unity): signs in without a dialog, a moment later, as the account SignInStandIn names.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;
using UnityEngine;

namespace EngineHost
{
    /// <summary>
    /// What the sign-in and photo-picker stand-ins answer with; the example (or a test) sets these
    /// before the player acts. An account is "named" when its name is not empty; with no account named
    /// a sign-in ends as a cancelled (Facebook) or failed (Google) one.
    /// Access tokens are "fb." or "gp." followed by base64url(UTF-8 JSON {"name","email","gender","id"}),
    /// so the game server stand-in learns the account from the token with <see cref="ReadToken"/>.
    /// </summary>
    public static class SignInStandIn
    {
        public static string FacebookName;
        public static string FacebookEmail;
        /// <summary>As Facebook gives it: "male" or "female" (empty: the profile has no gender).</summary>
        public static string FacebookGender;

        public static string GoogleName;
        public static string GoogleEmail;
        public static string GoogleGender;

        /// <summary>The picture file the photo picker (EtceteraAndroid) answers with; empty means the user cancels.</summary>
        public static string PhotoFile;

        /// <summary>Game time (unscaled) a sign-in, share or profile request takes before it answers.</summary>
        public const float DialogTime = 1.5f;

        public const string FacebookPrefix = "fb.";
        public const string GooglePrefix = "gp.";

        /// <summary>
        /// Reads a stand-in access token back: keys "provider" ("facebook" or "google"), "name",
        /// "email", "gender" and "id". Null when the text is not such a token.
        /// </summary>
        public static Dictionary<string, string> ReadToken(string token)
        {
            if (token == null)
            {
                return null;
            }
            string provider;
            if (token.StartsWith(FacebookPrefix, StringComparison.Ordinal))
            {
                provider = "facebook";
            }
            else if (token.StartsWith(GooglePrefix, StringComparison.Ordinal))
            {
                provider = "google";
            }
            else
            {
                return null;
            }
            string body = token.Substring(3).Replace('-', '+').Replace('_', '/');
            body = body.PadRight(body.Length + (4 - body.Length % 4) % 4, '=');
            try
            {
                byte[] bytes = Convert.FromBase64String(body);
                Dictionary<string, string> fields = JsonSerializer.Deserialize<Dictionary<string, string>>(Encoding.UTF8.GetString(bytes));
                if (fields == null)
                {
                    return null;
                }
                Dictionary<string, string> result = new Dictionary<string, string>();
                result["provider"] = provider;
                foreach (string key in new[] { "name", "email", "gender", "id" })
                {
                    string value;
                    result[key] = fields.TryGetValue(key, out value) && value != null ? value : string.Empty;
                }
                return result;
            }
            catch (FormatException)
            {
                return null;
            }
            catch (JsonException)
            {
                return null;
            }
        }

        internal static string MakeToken(string prefix, string name, string email, string gender, string id)
        {
            Dictionary<string, string> fields = new Dictionary<string, string>();
            fields["name"] = name ?? string.Empty;
            fields["email"] = email ?? string.Empty;
            fields["gender"] = gender ?? string.Empty;
            fields["id"] = id;
            string body = Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonSerializer.Serialize(fields)));
            return prefix + body.TrimEnd('=').Replace('+', '-').Replace('/', '_');
        }

        /// <summary>A numeric account id that stays the same for the same provider and email (or name).</summary>
        internal static string AccountId(string provider, string name, string email)
        {
            string seed = provider + ":" + (string.IsNullOrEmpty(email) ? name : email.ToLowerInvariant());
            ulong hash = 14695981039346656037UL;
            foreach (byte b in Encoding.UTF8.GetBytes(seed))
            {
                hash ^= b;
                hash *= 1099511628211UL;
            }
            return (hash % 1000000000000000UL + 100000000000000UL).ToString(CultureInfo.InvariantCulture);
        }
    }
}

namespace Facebook.Unity
{
    public delegate void InitDelegate();

    public delegate void HideUnityDelegate(bool isUnityShown);

    public delegate void FacebookDelegate<T>(T result) where T : IResult;

    public enum HttpMethod
    {
        GET,
    }

    public interface IResult
    {
        string Error { get; }
        IDictionary<string, object> ResultDictionary { get; }
        string RawResult { get; }
    }

    public interface ILoginResult : IResult
    {
    }

    public interface IGraphResult : IResult
    {
        Texture2D Texture { get; }
    }

    public interface IShareResult : IResult
    {
    }

    public class AccessToken
    {
        internal AccessToken(string tokenString)
        {
            TokenString = tokenString;
        }

        /// <summary>The token of the current login; null when logged out.</summary>
        public static AccessToken CurrentAccessToken { get; internal set; }

        public string TokenString { get; private set; }
    }

    internal class StandInResult : ILoginResult, IGraphResult, IShareResult
    {
        internal StandInResult(string error, Dictionary<string, object> values, Texture2D texture)
        {
            Error = error;
            ResultDictionary = values ?? new Dictionary<string, object>();
            RawResult = values == null ? string.Empty : JsonSerializer.Serialize(values);
            Texture = texture;
        }

        public string Error { get; private set; }
        public IDictionary<string, object> ResultDictionary { get; private set; }
        public string RawResult { get; private set; }
        public Texture2D Texture { get; private set; }

        public override string ToString()
        {
            return Error != null ? "Error: " + Error : "Result: " + RawResult;
        }
    }

    /// <summary>Calls answer on a later frame, SignInStandIn.DialogTime after the call, from the account that SignInStandIn names.</summary>
    public static class FB
    {
        private static int callbackId;
        private static int postCount;
        private static Dictionary<string, string> account;
        private static HashSet<string> granted = new HashSet<string>();

        public static bool IsInitialized { get; private set; }

        public static bool IsLoggedIn
        {
            get { return AccessToken.CurrentAccessToken != null; }
        }

        /// <summary>No session is left from an earlier run, so a fresh start is logged out.</summary>
        public static void Init(InitDelegate onInitComplete, HideUnityDelegate onHideUnity)
        {
            IsInitialized = true;
            if (onInitComplete != null)
            {
                onInitComplete();
            }
        }

        public static void LogInWithReadPermissions(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            EngineHost.Engine.Later(EngineHost.SignInStandIn.DialogTime, () => LogIn(permissions, callback));
        }

        private static void LogIn(IEnumerable<string> permissions, FacebookDelegate<ILoginResult> callback)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            string name = EngineHost.SignInStandIn.FacebookName;
            if (string.IsNullOrEmpty(name))
            {
                values["cancelled"] = true;
            }
            else
            {
                string email = EngineHost.SignInStandIn.FacebookEmail;
                string gender = EngineHost.SignInStandIn.FacebookGender;
                string id = EngineHost.SignInStandIn.AccountId("facebook", name, email);
                account = new Dictionary<string, string>();
                account["id"] = id;
                account["name"] = name;
                account["email"] = email ?? string.Empty;
                account["gender"] = gender ?? string.Empty;
                granted = new HashSet<string>(permissions ?? new string[0]);
                string token = EngineHost.SignInStandIn.MakeToken(EngineHost.SignInStandIn.FacebookPrefix, name, email, gender, id);
                AccessToken.CurrentAccessToken = new AccessToken(token);
                values["access_token"] = token;
                values["user_id"] = id;
                values["granted_permissions"] = string.Join(",", granted);
            }
            values["callback_id"] = NextCallbackId();
            if (callback != null)
            {
                callback(new StandInResult(null, values, null));
            }
        }

        /// <summary>
        /// Answers "me" (with ?fields=...: id always, then the requested fields the account has; email
        /// only with the "email" permission) and "me/picture" (a blank 8x8 texture).
        /// </summary>
        public static void API(string query, HttpMethod method, FacebookDelegate<IGraphResult> callback)
        {
            EngineHost.Engine.Later(EngineHost.SignInStandIn.DialogTime, () => Answer(query, callback));
        }

        private static void Answer(string query, FacebookDelegate<IGraphResult> callback)
        {
            StandInResult result;
            string path = query ?? string.Empty;
            string parameters = string.Empty;
            int q = path.IndexOf('?');
            if (q >= 0)
            {
                parameters = path.Substring(q + 1);
                path = path.Substring(0, q);
            }
            path = path.Trim('/').ToLowerInvariant();
            if (!IsLoggedIn)
            {
                result = new StandInResult("An active access token must be used to query information about the current user.", null, null);
            }
            else if (path == "me")
            {
                string fields = "id,name";
                foreach (string pair in parameters.Split('&'))
                {
                    if (pair.StartsWith("fields=", StringComparison.Ordinal))
                    {
                        fields = Uri.UnescapeDataString(pair.Substring(7));
                    }
                }
                Dictionary<string, object> values = new Dictionary<string, object>();
                values["id"] = account["id"];
                foreach (string field in fields.Split(','))
                {
                    string value = ProfileField(field.Trim());
                    if (value != null)
                    {
                        values[field.Trim()] = value;
                    }
                }
                result = new StandInResult(null, values, null);
            }
            else if (path == "me/picture")
            {
                Texture2D picture = new Texture2D(8, 8);
                picture.name = "picture";
                result = new StandInResult(null, new Dictionary<string, object>(), picture);
            }
            else
            {
                result = new StandInResult("Unsupported query: " + query, null, null);
            }
            if (callback != null)
            {
                callback(result);
            }
        }

        /// <summary>Ends the session; prints the sign-out when a session was open.</summary>
        public static void LogOut()
        {
            if (IsLoggedIn)
            {
                EngineHost.Engine.Print("Facebook: logged out");
            }
            AccessToken.CurrentAccessToken = null;
            account = null;
            granted = new HashSet<string>();
        }

        /// <summary>Prints what would be posted and answers with a post id; with no account named the share is cancelled.</summary>
        public static void ShareLink(Uri contentURL, string contentTitle, string contentDescription, Uri photoURL, FacebookDelegate<IShareResult> callback)
        {
            EngineHost.Engine.Later(EngineHost.SignInStandIn.DialogTime, () => Share(contentURL, contentTitle, contentDescription, callback));
        }

        private static void Share(Uri contentURL, string contentTitle, string contentDescription, FacebookDelegate<IShareResult> callback)
        {
            Dictionary<string, object> values = new Dictionary<string, object>();
            string name = EngineHost.SignInStandIn.FacebookName;
            string link = contentURL == null ? string.Empty : contentURL.OriginalString;
            if (string.IsNullOrEmpty(name))
            {
                EngineHost.Engine.Print("Facebook share cancelled: " + link);
                values["cancelled"] = true;
            }
            else
            {
                EngineHost.Engine.Print("Facebook share: " + link + " | " + contentTitle + " | " + contentDescription);
                postCount++;
                string id = EngineHost.SignInStandIn.AccountId("facebook", name, EngineHost.SignInStandIn.FacebookEmail);
                values["postId"] = id + "_" + postCount.ToString(CultureInfo.InvariantCulture);
            }
            values["callback_id"] = NextCallbackId();
            if (callback != null)
            {
                callback(new StandInResult(null, values, null));
            }
        }

        private static string ProfileField(string field)
        {
            string name = account["name"];
            int space = name.IndexOf(' ');
            switch (field)
            {
                case "name":
                    return name;
                case "first_name":
                    return space < 0 ? name : name.Substring(0, space);
                case "last_name":
                    return space < 0 ? string.Empty : name.Substring(space + 1);
                case "email":
                    return granted.Contains("email") && account["email"] != string.Empty ? account["email"] : null;
                case "gender":
                    return account["gender"] != string.Empty ? account["gender"] : null;
                default:
                    return null;
            }
        }

        private static string NextCallbackId()
        {
            callbackId++;
            return callbackId.ToString(CultureInfo.InvariantCulture);
        }
    }
}
