// Stand-in for the game's backend server: the routes ServiceCall posts to, answered from the stored state.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace GameServer
{
    public partial class Server
    {
        delegate Reply Route(string param, Dictionary<string, string> form);

        Dictionary<string, Route> exactRoutes;
        Dictionary<string, Route> paramRoutes;

        /// <summary>Route names in lower case, as ServiceCall writes them after BaseUrl (without the '?').</summary>
        void BuildRoutes()
        {
            exactRoutes = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase)
            {
                { "user", RegisterChild },
                { "user/parentchildregistration", RegisterParent },
                { "Parentchild/Availability", CheckAvailability },
                { "user/authenticate", SignIn },
                { "user/savedevicetoken", SaveDeviceToken },
                { "score/game", (p, f) => CreateNamed(GameNames, f) },
                { "score/level", (p, f) => CreateNamed(LevelNames, f) },
                { "score/AddScore", AddScore },
                { "score/AddScoreDetails", AddStepScore },
                { "user/passwordreset", ResetPassword },
                { "score/StartGame", StartGame },
                { "user/GetUserProfile", GetUserProfile },
                { "circle/TotalUserCircle", ListCircles },
                { "circle/myFamilyMembers", FamilyMembers },
                { "circle/CreateCircle", CreateCircle },
                { "circle/DeclineCircleRequest", DeclineCircle },
                { "circle/InviteToUser", InviteUser },
                { "circle/GetAllInvites", ListInvites },
                { "user/authenticate/CheckfacebookAccountAdded", (p, f) => SocialAccountAdded("facebook", f) },
                { "user/authenticate/CheckgoogleAccountAdded", (p, f) => SocialAccountAdded("google", f) },
                { "circle/UpdateCircle", UpdateCircle },
                { "user/authenticate/facebook", (p, f) => SocialSignUp("facebook", f) },
                { "user/authenticate/google", (p, f) => SocialSignUp("google", f) },
                { "circle/GetAllInvitesSendByMe", ListSentInvites },
                { "user/GetLatestMessage", (p, f) => Json(new JsonObject { ["message"] = string.Empty }) },
                { "user/checkversion", (p, f) => Json(new JsonObject { ["version"] = Version, ["isForceUpdate"] = ForceUpdate }) },
                { "Score/GamePercentage", GamePercentage },
                { "Score/LevelPercentage", OverallPercentage },
                { "Score/GetAllAvgScore", AverageScores },
                { "Score/CircleLeaderBoard", CircleLeaderboard },
                { "user/UpdateProfile", UpdateProfile },
                { "user/checkConnected", (p, f) => Bare(true) },
            };
            // Routes that end in one path segment (an id); the segment may be empty ("score/GetTopScore/").
            paramRoutes = new Dictionary<string, Route>(StringComparer.OrdinalIgnoreCase)
            {
                { "score/GetTopScore", TopScores },
                { "circle/AllMembersofCircle", CircleMembers },
                { "circle/JoinCircle", JoinCircle },
            };
        }

        /// <summary>Finds the route for a request path (already without the query), matched without regard to case.</summary>
        bool MatchRoute(string path, out Route route, out string param)
        {
            param = string.Empty;
            string[] segments = path.Trim('/').Split('/');
            if (exactRoutes.TryGetValue(string.Join("/", segments), out route))
            {
                return true;
            }
            if ((segments.Length == 2 || segments.Length == 3) && paramRoutes.TryGetValue(segments[0] + "/" + segments[1], out route))
            {
                param = segments.Length == 3 ? segments[2] : string.Empty;
                return true;
            }
            return false;
        }

        /// <summary>Answers one request: unknown route 404, missing apikey 401, wrong apikey 403 (all with an empty body).</summary>
        public Reply Handle(string path, Dictionary<string, string> form)
        {
            Route route;
            string param;
            if (!MatchRoute(path, out route, out param))
            {
                return new Reply(404, string.Empty);
            }
            string key = Field(form, "apikey");
            if (key.Length == 0)
            {
                return new Reply(401, string.Empty);
            }
            if (key != ApiKey)
            {
                return new Reply(403, string.Empty);
            }
            lock (Sync)
            {
                return route(param, form);
            }
        }

        // ------------------------------------------------------------------ helpers

        static string Field(Dictionary<string, string> form, string key)
        {
            string value;
            return form.TryGetValue(key, out value) && value != null ? value : string.Empty;
        }

        /// <summary>The session of the request: "Token" or "token" (the client spells it both ways).</summary>
        User SessionUser(Dictionary<string, string> form)
        {
            User user;
            string token = Field(form, "Token");
            return token.Length > 0 && Sessions.TryGetValue(token, out user) ? user : null;
        }

        static Reply InvalidToken()
        {
            return Error(500, "Invalid token", "InvalidTokenException");
        }

        User FindByUsername(string username)
        {
            if (string.IsNullOrWhiteSpace(username))
            {
                return null;
            }
            return Users.FirstOrDefault(u => string.Equals(u.Username, username.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        User FindByEmail(string email)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                return null;
            }
            return Users.FirstOrDefault(u => u.Email.Length > 0 && string.Equals(u.Email, email.Trim(), StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>The clash answers of every sign-up: UsernameAlreadyRegisteredException / EmailAlreadyRegisteredException, 409.</summary>
        Reply Clash(string username, string email)
        {
            if (FindByUsername(username) != null)
            {
                return Error(409, "Username already registered", "UsernameAlreadyRegisteredException");
            }
            if (FindByEmail(email) != null)
            {
                return Error(409, "Email already registered", "EmailAlreadyRegisteredException");
            }
            return null;
        }

        /// <summary>The client sends M-D-YYYY (month as a number, no padding); null when empty or unreadable.</summary>
        static DateTime? ParseDob(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                return null;
            }
            string[] p = text.Trim().Split('-');
            int m, d, y;
            if (p.Length == 3 && int.TryParse(p[0], out m) && int.TryParse(p[1], out d) && int.TryParse(p[2], out y))
            {
                try
                {
                    return new DateTime(y, m, d);
                }
                catch (ArgumentOutOfRangeException)
                {
                    return null;
                }
            }
            DateTime any;
            if (DateTime.TryParse(text, CultureInfo.InvariantCulture, DateTimeStyles.None, out any))
            {
                return any.Date;
            }
            return null;
        }

        /// <summary>"M"/"F" from the client's M/F or a provider's male/female; otherwise empty.</summary>
        static string NormalGender(string g)
        {
            g = (g ?? string.Empty).Trim();
            if (g.Equals("M", StringComparison.OrdinalIgnoreCase) || g.Equals("male", StringComparison.OrdinalIgnoreCase))
            {
                return "M";
            }
            if (g.Equals("F", StringComparison.OrdinalIgnoreCase) || g.Equals("female", StringComparison.OrdinalIgnoreCase))
            {
                return "F";
            }
            return string.Empty;
        }

        User AddUser(string username, string email, string password, string first, string last, string dob, string gender, string parentEmail)
        {
            User u = new User
            {
                Id = Users.Count == 0 ? 1 : Users.Max(x => x.Id) + 1,
                Username = username.Trim(),
                Email = (email ?? string.Empty).Trim(),
                Password = password,
                FirstName = (first ?? string.Empty).Trim(),
                LastName = (last ?? string.Empty).Trim(),
                DateOfBirth = ParseDob(dob),
                Gender = NormalGender(gender),
                ParentEmail = (parentEmail ?? string.Empty).Trim(),
                Created = DateTime.UtcNow,
            };
            Users.Add(u);
            JoinFamily(u);
            return u;
        }

        /// <summary>A parent and the children who signed up with the parent's email share a family circle (type "1").</summary>
        void JoinFamily(User u)
        {
            User parent = u.ParentEmail.Length > 0 ? FindByEmail(u.ParentEmail) : u;
            List<User> kin = parent == null || parent.Email.Length == 0 ? new List<User>()
                : Users.Where(x => x == parent || string.Equals(x.ParentEmail, parent.Email, StringComparison.OrdinalIgnoreCase)).ToList();
            if (kin.Count < 2)
            {
                return;
            }
            CircleRecord family = Circles.FirstOrDefault(c => c.IsFamily && c.Members.Contains(parent));
            if (family == null)
            {
                family = new CircleRecord { Id = Circles.Count == 0 ? 1 : Circles.Max(c => c.Id) + 1, Name = "Family", Type = "1", Owner = parent, Created = DateTime.UtcNow };
                Circles.Add(family);
            }
            family.Members.AddRange(kin.Where(k => !family.Members.Contains(k)));
        }

        static string DisplayName(User u)
        {
            return u.FirstName.Length > 0 ? u.FirstName : u.Username;
        }

        static string Stamp(DateTime utc)
        {
            return utc.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture);
        }

        /// <summary>A user's average over all their scores, cut to a whole number (0 with none).</summary>
        int AverageOf(User u)
        {
            List<int> mine = Scores.Where(s => s.User == u).Select(s => s.Score).ToList();
            return mine.Count == 0 ? 0 : (int)Math.Floor(mine.Average());
        }

        List<CircleRecord> CirclesOf(User u)
        {
            return Circles.Where(c => c.Members.Contains(u)).ToList();
        }

        /// <summary>A circle id as the client sends it; blank (the family placeholder's " ") means the user's family circle.</summary>
        CircleRecord FindCircle(User u, string id)
        {
            int n;
            if (string.IsNullOrWhiteSpace(id))
            {
                return CirclesOf(u).FirstOrDefault(c => c.IsFamily);
            }
            if (int.TryParse(id.Trim().Trim('"'), NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
            {
                return Circles.FirstOrDefault(c => c.Id == n);
            }
            return null;
        }

        List<Invitation> InvitesTo(User u)
        {
            return Invitations.Where(i => (i.To == u || (i.To == null && i.ToEmail.Length > 0 && string.Equals(i.ToEmail, u.Email, StringComparison.OrdinalIgnoreCase)))
                && !i.Circle.Members.Contains(u)).ToList();
        }

        // ------------------------------------------------------------------ accounts

        /// <summary>user — RegisterChild: an individual, a parent without children, a child (ParentEmail set) or a child added from the profile (Email empty).</summary>
        Reply RegisterChild(string param, Dictionary<string, string> form)
        {
            string username = Field(form, "Username").Trim();
            string email = Field(form, "Email").Trim();
            string password = Field(form, "Password");
            if (username.Length == 0)
            {
                return Error(500, "Username is required", "ArgumentException");
            }
            if (password.Length == 0)
            {
                return Error(500, "Password is required", "ArgumentException");
            }
            Reply clash = Clash(username, email);
            if (clash != null)
            {
                return clash;
            }
            User u = AddUser(username, email, password, Field(form, "Firstname"), Field(form, "Lastname"), Field(form, "DOB"), Field(form, "Gender"), Field(form, "ParentEmail"));
            return JsonString(NewSession(u));
        }

        /// <summary>user/parentchildregistration — a parent and their children in one JSON form field, all or none; the answer is the parent's session token.</summary>
        Reply RegisterParent(string param, Dictionary<string, string> form)
        {
            Dictionary<string, string> parent;
            List<Dictionary<string, string>> children;
            if (!ReadParentChild(Field(form, "ParentChildClass"), out parent, out children))
            {
                return Error(500, "Bad data", "ArgumentException");
            }
            List<Dictionary<string, string>> all = new List<Dictionary<string, string>> { parent };
            all.AddRange(children);
            HashSet<string> names = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> emails = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            foreach (Dictionary<string, string> a in all)
            {
                string username = Get(a, "Username").Trim();
                string email = Get(a, "Email").Trim();
                if (username.Length == 0 || Get(a, "Password").Length == 0)
                {
                    return Error(500, "Username and password are required", "ArgumentException");
                }
                Reply clash = Clash(username, email);
                if (clash != null)
                {
                    return clash;
                }
                if (!names.Add(username))
                {
                    return Error(409, "Username already registered", "UsernameAlreadyRegisteredException");
                }
                if (email.Length > 0 && !emails.Add(email))
                {
                    return Error(409, "Email already registered", "EmailAlreadyRegisteredException");
                }
            }
            User p = AddUser(Get(parent, "Username"), Get(parent, "Email"), Get(parent, "Password"), Get(parent, "Firstname"), Get(parent, "Lastname"), Get(parent, "DOB"), Get(parent, "Gender"), string.Empty);
            foreach (Dictionary<string, string> c in children)
            {
                AddUser(Get(c, "Username"), Get(c, "Email"), Get(c, "Password"), Get(c, "Firstname"), Get(c, "Lastname"), Get(c, "DOB"), Get(c, "Gender"), p.Email);
            }
            return JsonString(NewSession(p));
        }

        static string Get(Dictionary<string, string> d, string key)
        {
            string v;
            return d.TryGetValue(key, out v) && v != null ? v : string.Empty;
        }

        /// <summary>{"user":{...},"child":[{...},...]} as JSON.</summary>
        static bool ReadParentChild(string text, out Dictionary<string, string> parent, out List<Dictionary<string, string>> children)
        {
            parent = null;
            children = new List<Dictionary<string, string>>();
            if (string.IsNullOrWhiteSpace(text))
            {
                return false;
            }
            try
            {
                JsonNode root = JsonNode.Parse(text);
                if (root is JsonObject && root["user"] is JsonObject)
                {
                    parent = Flat((JsonObject)root["user"]);
                    if (root["child"] is JsonArray)
                    {
                        foreach (JsonNode c in (JsonArray)root["child"])
                        {
                            if (c is JsonObject)
                            {
                                children.Add(Flat((JsonObject)c));
                            }
                        }
                    }
                    else if (root["child"] is JsonObject)
                    {
                        children.Add(Flat((JsonObject)root["child"]));
                    }
                    return true;
                }
                return false;
            }
            catch (JsonException)
            {
                return false;
            }
        }

        static Dictionary<string, string> Flat(JsonObject o)
        {
            Dictionary<string, string> d = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            foreach (KeyValuePair<string, JsonNode> kv in o)
            {
                if (kv.Value is JsonValue)
                {
                    d[kv.Key] = kv.Value.GetValueKind() == JsonValueKind.String ? kv.Value.GetValue<string>() : kv.Value.ToJsonString();
                }
            }
            return d;
        }

        /// <summary>
        /// Parentchild/Availability — the username/email clash checks, then parentEmail: the parent's email of an account
        /// already registered for the same child (same first and last name and date of birth), or "" when there is none.
        /// </summary>
        Reply CheckAvailability(string param, Dictionary<string, string> form)
        {
            Reply clash = Clash(Field(form, "Username"), Field(form, "Email"));
            if (clash != null)
            {
                return clash;
            }
            string first = Field(form, "Firstname").Trim();
            string last = Field(form, "Lastname").Trim();
            DateTime? dob = ParseDob(Field(form, "DOB"));
            User same = Users.FirstOrDefault(u => u.ParentEmail.Length > 0 && dob.HasValue && u.DateOfBirth == dob
                && string.Equals(u.FirstName, first, StringComparison.OrdinalIgnoreCase) && string.Equals(u.LastName, last, StringComparison.OrdinalIgnoreCase));
            return Json(new JsonObject { ["parentEmail"] = same == null ? string.Empty : same.ParentEmail });
        }

        /// <summary>user/authenticate — Email or Username with Password; the answer is the session token as a JSON string.</summary>
        Reply SignIn(string param, Dictionary<string, string> form)
        {
            string email = Field(form, "Email");
            User u = email.Trim().Length > 0 ? FindByEmail(email) : FindByUsername(Field(form, "Username"));
            if (u == null)
            {
                return Error(500, "User not found", "ObjectNotFoundException");
            }
            if (u.Password == null || u.Password != Field(form, "Password"))
            {
                return Error(500, "Invalid username or password", "InvalidCredentialException");
            }
            return JsonString(NewSession(u));
        }

        /// <summary>user/savedevicetoken</summary>
        Reply SaveDeviceToken(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            u.DeviceType = Field(form, "deviceType");
            u.DeviceToken = Field(form, "deviceToken");
            return Bare(true);
        }

        /// <summary>user/passwordreset — known email: true (the reset is recorded); unknown: ObjectNotFoundException.</summary>
        Reply ResetPassword(string param, Dictionary<string, string> form)
        {
            User u = FindByEmail(Field(form, "Email"));
            if (u == null)
            {
                return Error(500, "Email not found", "ObjectNotFoundException");
            }
            PasswordResets.Add(u.Email);
            return Bare(true);
        }

        /// <summary>user/GetUserProfile — every key both callers read; dOB as ISO and dOBString as DD-MM-YYYY.</summary>
        Reply GetUserProfile(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            // With no date of birth stored the client's own default (1-1-1950) is answered: the sign-in reads dOB
            // before it reads the level data, and a missing one would skip that.
            DateTime dob = u.DateOfBirth ?? new DateTime(1950, 1, 1);
            JsonArray status = new JsonArray();
            foreach (bool[] game in u.LevelsCleared)
            {
                JsonArray row = new JsonArray();
                foreach (bool cleared in game)
                {
                    row.Add(cleared);
                }
                status.Add(row);
            }
            return Json(new JsonObject
            {
                ["firstName"] = u.FirstName,
                ["lastName"] = u.LastName,
                ["username"] = u.Username,
                ["email"] = u.Email,
                ["dOB"] = dob.ToString("yyyy-MM-dd'T'HH:mm:ss", CultureInfo.InvariantCulture),
                ["dOBString"] = dob.ToString("dd-MM-yyyy", CultureInfo.InvariantCulture),
                ["gender"] = u.Gender.Length > 0 ? u.Gender : null,
                ["city"] = u.City.Length > 0 ? u.City : null,
                ["school"] = u.School.Length > 0 ? u.School : null,
                ["class"] = u.ClassName.Length > 0 ? u.ClassName : null,
                ["base64Picture"] = null,
                ["parentEmail"] = u.ParentEmail,
                ["userGameStatus"] = status,
            });
        }

        /// <summary>user/UpdateProfile — sets each field the request carries.</summary>
        Reply UpdateProfile(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            if (form.ContainsKey("Firstname"))
            {
                u.FirstName = Field(form, "Firstname").Trim();
            }
            if (form.ContainsKey("Lastname"))
            {
                u.LastName = Field(form, "Lastname").Trim();
            }
            if (form.ContainsKey("Class"))
            {
                u.ClassName = Field(form, "Class").Trim();
            }
            if (form.ContainsKey("School"))
            {
                u.School = Field(form, "School").Trim();
            }
            if (form.ContainsKey("City"))
            {
                u.City = Field(form, "City").Trim();
            }
            if (NormalGender(Field(form, "Gender")).Length > 0)
            {
                u.Gender = NormalGender(Field(form, "Gender"));
            }
            return Bare(true);
        }

        // ------------------------------------------------------------------ social sign-in

        /// <summary>The account a provider's access token names (the sign-in stand-in's token); null when it is no such token.</summary>
        static Dictionary<string, string> ReadAccount(string token)
        {
            Dictionary<string, string> info;
            try
            {
                info = EngineHost.SignInStandIn.ReadToken(token);
            }
            catch (Exception)
            {
                return null;
            }
            if (info == null || (Get(info, "id").Length == 0 && Get(info, "email").Length == 0))
            {
                return null;
            }
            return info;
        }

        User FindSocial(string provider, Dictionary<string, string> info, string email)
        {
            string id = Get(info, "id");
            if (id.Length > 0)
            {
                User byId = Users.FirstOrDefault(u => (provider == "facebook" ? u.FacebookId : u.GoogleId) == id);
                if (byId != null)
                {
                    return byId;
                }
            }
            return FindByEmail(email);
        }

        static void Link(User u, string provider, Dictionary<string, string> info, string token)
        {
            if (provider == "facebook")
            {
                u.FacebookId = Get(info, "id");
                u.FacebookToken = token;
            }
            else
            {
                u.GoogleId = Get(info, "id");
                u.GoogleToken = token;
            }
        }

        /// <summary>user/authenticate/Check{facebook|google}AccountAdded — bare true/false: is the token's account registered.</summary>
        Reply SocialAccountAdded(string provider, Dictionary<string, string> form)
        {
            Dictionary<string, string> info = ReadAccount(Field(form, "Token"));
            if (info == null)
            {
                return Bare(false);
            }
            return Bare(FindSocial(provider, info, Get(info, "email")) != null);
        }

        /// <summary>
        /// user/authenticate/{facebook|google} — sign-in when DOB is empty (the client sends Gender and DOB empty then),
        /// sign-up otherwise. The account (name, email, id) comes from the provider's access token. A new account's
        /// username is the provider's id, as the client does for a child signing up with a provider.
        /// </summary>
        Reply SocialSignUp(string provider, Dictionary<string, string> form)
        {
            string label = provider == "facebook" ? "facebook" : "google";
            string token = Field(form, "Token");
            Dictionary<string, string> info = ReadAccount(token);
            if (info == null)
            {
                return Error(500, "Invalid " + label + " token", "InvalidTokenException");
            }
            string email = Get(info, "email");
            if (email.Length == 0 && provider == "google")
            {
                email = Field(form, "Email");
            }
            User u = FindSocial(provider, info, email);
            bool signingIn = Field(form, "DOB").Trim().Length == 0;
            if (signingIn)
            {
                if (u == null)
                {
                    return Error(500, "This " + label + " account is not registered", "ObjectNotFoundException");
                }
                Link(u, provider, info, token);
                return JsonString(NewSession(u));
            }
            if (u != null)
            {
                return Error(409, "Email already registered", "EmailAlreadyRegisteredException");
            }
            string username = Get(info, "id").Length > 0 ? Get(info, "id") : email;
            Reply clash = Clash(username, email);
            if (clash != null)
            {
                return clash;
            }
            string name = Get(info, "name").Trim();
            int space = name.IndexOf(' ');
            string gender = NormalGender(Field(form, "Gender"));
            User created = AddUser(username, email, null, space < 0 ? name : name.Substring(0, space), space < 0 ? string.Empty : name.Substring(space + 1),
                Field(form, "DOB"), gender.Length > 0 ? gender : Get(info, "gender"), string.Empty);
            Link(created, provider, info, token);
            return JsonString(NewSession(created));
        }

        // ------------------------------------------------------------------ games and scores

        /// <summary>score/game, score/level — a named game or level: {"id":n}. Always 200 (the client resends on errors).</summary>
        Reply CreateNamed(List<NamedEntry> list, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return new Reply(200, Error(500, "Invalid token", "InvalidTokenException").Body);
            }
            NamedEntry e = new NamedEntry { Id = list.Count + 1, Name = Field(form, "Name"), User = u };
            list.Add(e);
            return Json(new JsonObject { ["id"] = e.Id });
        }

        /// <summary>score/StartGame — a new attempt id as a JSON string. Always 200 with an id: the client takes any body as the id.</summary>
        Reply StartGame(string param, Dictionary<string, string> form)
        {
            int game;
            int.TryParse(Field(form, "GameId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out game);
            GameAttempt a = new GameAttempt
            {
                Id = (Attempts.Count + 1).ToString(CultureInfo.InvariantCulture),
                User = SessionUser(form),
                GameId = game,
                Created = DateTime.UtcNow,
            };
            Attempts.Add(a);
            return JsonString(a.Id);
        }

        /// <summary>
        /// score/AddScore — a cleared level's score: stored, and the level marked cleared. Errors come back with 200 and
        /// the markers the callers log (any other status makes the client resend for ever).
        /// </summary>
        Reply AddScore(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return new Reply(200, InvalidToken().Body);
            }
            int game, level, score;
            if (!int.TryParse(Field(form, "GameId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out game) || game < 1 || game > 4
                || !int.TryParse(Field(form, "LevelId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out level) || level < 1 || level > 4
                || !int.TryParse(Field(form, "Scores"), NumberStyles.Integer, CultureInfo.InvariantCulture, out score))
            {
                return new Reply(200, Error(500, "An error has occurred.", "ArgumentException", "Bad game, level or score").Body);
            }
            string attemptId = Field(form, "GameAttemptId");
            GameAttempt attempt = Attempts.FirstOrDefault(a => a.Id == attemptId);
            if (attempt == null || (attempt.User != null && attempt.User != u))
            {
                return new Reply(200, Error(500, "An error has occurred.", "ObjectNotFoundException", "Unknown game attempt " + attemptId).Body);
            }
            if (Scores.Any(s => s.AttemptId == attemptId && s.GameId == game && s.LevelId == level))
            {
                return new Reply(200, Error(500, "An error has occurred.", "GameAlreadyRegisteredException", "This attempt's score is already registered").Body);
            }
            Scores.Add(new ScoreRecord { User = u, GameId = game, LevelId = level, Score = score, AttemptId = attemptId, Created = DateTime.UtcNow });
            u.LevelsCleared[game - 1][level - 1] = true;
            return Bare(true);
        }

        /// <summary>score/AddScoreDetails — the level's step record ("T,750$#$F,1200"). Always 200.</summary>
        Reply AddStepScore(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return new Reply(200, InvalidToken().Body);
            }
            int game, level;
            int.TryParse(Field(form, "gameId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out game);
            int.TryParse(Field(form, "levelId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out level);
            StepScores.Add(new StepScoreRecord
            {
                User = u,
                GameId = game,
                LevelId = level,
                AttemptId = Field(form, "GameAttemptId"),
                Steps = Field(form, "score"),
                Created = DateTime.UtcNow,
            });
            return Bare(true);
        }

        /// <summary>score/GetTopScore/{game} — the user's five best scores of that game (all games when the id is empty), best first.</summary>
        Reply TopScores(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            int game = 0;
            bool all = param.Trim().Length == 0;
            if (!all && !int.TryParse(param.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out game))
            {
                return Error(500, "Game not found", "ObjectNotFoundException");
            }
            JsonArray list = new JsonArray();
            foreach (ScoreRecord s in Scores.Where(s => s.User == u && (all || s.GameId == game))
                .OrderByDescending(s => s.Score).ThenByDescending(s => s.Created).Take(5))
            {
                list.Add(new JsonObject { ["scores"] = s.Score, ["createdDateTime"] = Stamp(s.Created), ["gameId"] = s.GameId, ["levelId"] = s.LevelId });
            }
            return Json(list);
        }

        /// <summary>Score/GetAllAvgScore — 4 games × 4 levels of every user's scores averaged, as whole-number strings.</summary>
        Reply AverageScores(string param, Dictionary<string, string> form)
        {
            JsonArray games = new JsonArray();
            for (int g = 1; g <= 4; g++)
            {
                JsonArray levels = new JsonArray();
                for (int l = 1; l <= 4; l++)
                {
                    List<int> all = Scores.Where(s => s.GameId == g && s.LevelId == l).Select(s => s.Score).ToList();
                    int avg = all.Count == 0 ? 0 : (int)Math.Floor(all.Average());
                    levels.Add(avg.ToString(CultureInfo.InvariantCulture));
                }
                games.Add(levels);
            }
            return Json(games);
        }

        /// <summary>
        /// The skill percentages (0..100) of one game, by the project's DimensionCalculation, from the user's best
        /// score of each level against the best score anyone made on it (1 for a level nobody has scored on yet, as the
        /// calculation divides by it).
        /// </summary>
        Dictionary<string, decimal> SkillPercentages(User u, int game)
        {
            int[] mine = new int[4];
            int[] top = new int[4];
            for (int l = 1; l <= 4; l++)
            {
                mine[l - 1] = Scores.Where(s => s.User == u && s.GameId == game && s.LevelId == l).Select(s => s.Score).DefaultIfEmpty(0).Max();
                top[l - 1] = Math.Max(1, Scores.Where(s => s.GameId == game && s.LevelId == l).Select(s => s.Score).DefaultIfEmpty(0).Max());
            }
            return new DimensionCalculation().GetGamePercentage(game, mine, top);
        }

        /// <summary>{"eyeMovement":0.6625,...}: camelCase dimension names, fractions (the client multiplies by 100).</summary>
        static JsonObject Fractions(IEnumerable<KeyValuePair<string, decimal>> percentages)
        {
            JsonObject o = new JsonObject();
            foreach (KeyValuePair<string, decimal> kv in percentages)
            {
                string key = char.ToLowerInvariant(kv.Key[0]) + kv.Key.Substring(1);
                o[key] = Math.Round((double)(kv.Value / 100m), 4);
            }
            return o;
        }

        /// <summary>Score/GamePercentage — one game's skills (GameId).</summary>
        Reply GamePercentage(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            int game;
            int.TryParse(Field(form, "GameId"), NumberStyles.Integer, CultureInfo.InvariantCulture, out game);
            return Json(Fractions(SkillPercentages(u, game)));
        }

        /// <summary>Score/LevelPercentage — every skill averaged over the four games.</summary>
        Reply OverallPercentage(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            List<Dictionary<string, decimal>> games = new List<Dictionary<string, decimal>>();
            for (int g = 1; g <= 4; g++)
            {
                games.Add(SkillPercentages(u, g));
            }
            List<KeyValuePair<string, decimal>> overall = new List<KeyValuePair<string, decimal>>();
            foreach (Dimension.Dimensions d in Enum.GetValues(typeof(Dimension.Dimensions)))
            {
                string name = d.ToString();
                decimal sum = 0m;
                foreach (Dictionary<string, decimal> g in games)
                {
                    decimal v;
                    if (g.TryGetValue(name, out v))
                    {
                        sum += v;
                    }
                }
                overall.Add(new KeyValuePair<string, decimal>(name, sum / games.Count));
            }
            return Json(Fractions(overall));
        }

        // ------------------------------------------------------------------ circles

        /// <summary>
        /// circle/TotalUserCircle — the user's circles, family first. circleId is a string here; a family circle's type is "Family".
        /// </summary>
        Reply ListCircles(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            JsonArray list = new JsonArray();
            foreach (CircleRecord c in CirclesOf(u).OrderBy(c => c.IsFamily ? 0 : 1).ThenBy(c => c.Id))
            {
                list.Add(new JsonObject
                {
                    ["circleId"] = c.Id.ToString(CultureInfo.InvariantCulture),
                    ["circleName"] = c.Name,
                    ["circleType"] = c.IsFamily ? "Family" : "Friends",
                });
            }
            return Json(list);
        }

        JsonObject MemberList(CircleRecord c)
        {
            JsonArray users = new JsonArray();
            if (c != null)
            {
                foreach (User m in c.Members)
                {
                    users.Add(new JsonObject
                    {
                        ["firstName"] = DisplayName(m),
                        ["average"] = AverageOf(m).ToString(CultureInfo.InvariantCulture),
                    });
                }
            }
            return new JsonObject { ["usersList"] = users };
        }

        /// <summary>circle/AllMembersofCircle/{id} — {"usersList":[{"firstName","average"}]}, average a whole-number string.</summary>
        Reply CircleMembers(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            CircleRecord c = FindCircle(u, param);
            if (c == null || !c.Members.Contains(u))
            {
                return Error(500, "Circle not found", "ObjectNotFoundException");
            }
            return Json(MemberList(c));
        }

        /// <summary>circle/myFamilyMembers — the members of the user's family circle (an empty list without one).</summary>
        Reply FamilyMembers(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            return Json(MemberList(CirclesOf(u).FirstOrDefault(c => c.IsFamily)));
        }

        /// <summary>circle/CreateCircle — {"id":n} (a number: the client keeps its text as the id).</summary>
        Reply CreateCircle(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            string name = Field(form, "CircleName").Trim();
            string type = Field(form, "CircleType").Trim();
            if (name.Length == 0)
            {
                return Error(500, "Enter Circle Name", "ArgumentException");
            }
            if (type.Length == 0 || type == "0")
            {
                return Error(500, "Please select circle type", "ArgumentException");
            }
            if (type == "1" && CirclesOf(u).Any(c => c.IsFamily))
            {
                return Error(500, "You already have a family circle", "CircleAlreadyRegisteredException");
            }
            if (CirclesOf(u).Any(c => string.Equals(c.Name, name, StringComparison.OrdinalIgnoreCase)))
            {
                return Error(500, "Circle name already used", "CircleAlreadyRegisteredException");
            }
            CircleRecord circle = new CircleRecord
            {
                Id = Circles.Count == 0 ? 1 : Circles.Max(c => c.Id) + 1,
                Name = name,
                Type = type,
                Owner = u,
                Created = DateTime.UtcNow,
            };
            circle.Members.Add(u);
            Circles.Add(circle);
            return Json(new JsonObject { ["id"] = circle.Id });
        }

        /// <summary>
        /// circle/UpdateCircle — two client calls share it: CircleId/CircleName renames a circle, and only Token (a
        /// provider's access token) signs in with that account.
        /// </summary>
        Reply UpdateCircle(string param, Dictionary<string, string> form)
        {
            if (form.ContainsKey("CircleId") || form.ContainsKey("CircleName"))
            {
                User u = SessionUser(form);
                if (u == null)
                {
                    return InvalidToken();
                }
                CircleRecord c = FindCircle(u, Field(form, "CircleId"));
                if (c == null || !c.Members.Contains(u))
                {
                    return Error(500, "Circle not found", "ObjectNotFoundException");
                }
                string name = Field(form, "CircleName").Trim();
                if (name.Length == 0)
                {
                    return Error(500, "Please enter circle name!", "ArgumentException");
                }
                c.Name = name;
                return Bare(true);
            }
            Dictionary<string, string> info = ReadAccount(Field(form, "Token"));
            if (info == null)
            {
                return Error(500, "Invalid facebook token", "InvalidTokenException");
            }
            User account = FindSocial(Get(info, "provider") == "google" ? "google" : "facebook", info, Get(info, "email"));
            if (account == null)
            {
                return Error(500, "This account is not registered", "ObjectNotFoundException");
            }
            return JsonString(NewSession(account));
        }

        /// <summary>
        /// circle/InviteToUser — CircleId and Email or Username. {"isUserExist":true,...} when the invitee is registered;
        /// an unregistered email is kept (the invitation reaches that email once it registers) with isUserExist false.
        /// </summary>
        Reply InviteUser(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            CircleRecord c = FindCircle(u, Field(form, "CircleId"));
            if (c == null || !c.Members.Contains(u))
            {
                return Error(500, "Circle not found", "ObjectNotFoundException");
            }
            bool byEmail = form.ContainsKey("Email");
            string who = (byEmail ? Field(form, "Email") : Field(form, "Username")).Trim();
            if (who.Length == 0)
            {
                return Error(500, "Please enter valid Username/Email!", "ArgumentException");
            }
            User target = byEmail ? FindByEmail(who) : FindByUsername(who);
            if (target == null && !byEmail)
            {
                return Json(new JsonObject { ["isUserExist"] = false, ["message"] = "User " + who + " not found" });
            }
            if (target == u)
            {
                return Error(500, "You cannot invite yourself", "ArgumentException");
            }
            if (target != null && c.Members.Contains(target))
            {
                return Error(500, "Already a member of this circle", "CircleAlreadyRegisteredException");
            }
            bool pending = Invitations.Any(i => i.Circle == c && (target != null ? i.To == target
                : i.To == null && string.Equals(i.ToEmail, who, StringComparison.OrdinalIgnoreCase)));
            if (!pending)
            {
                Invitations.Add(new Invitation { Circle = c, From = u, To = target, ToEmail = target != null ? target.Email : who, Created = DateTime.UtcNow });
            }
            if (target == null)
            {
                return Json(new JsonObject { ["isUserExist"] = false, ["message"] = who + " is not registered yet; the invitation will wait for them" });
            }
            return Json(new JsonObject { ["isUserExist"] = true, ["message"] = "Invitation sent" });
        }

        /// <summary>circle/GetAllInvites — invitations to the user: circleId a number, requestedUserFirstName the sender.</summary>
        Reply ListInvites(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            JsonArray list = new JsonArray();
            HashSet<CircleRecord> seen = new HashSet<CircleRecord>();
            foreach (Invitation i in InvitesTo(u))
            {
                if (!seen.Add(i.Circle))
                {
                    continue;
                }
                list.Add(new JsonObject
                {
                    ["circleId"] = i.Circle.Id,
                    ["circleName"] = i.Circle.Name,
                    ["circleType"] = i.Circle.IsFamily ? "Family" : "Friends",
                    ["requestedUserFirstName"] = DisplayName(i.From),
                });
            }
            return Json(list);
        }

        /// <summary>circle/GetAllInvitesSendByMe — pending invitations the user sent: the invitee's name (null when unregistered) and email.</summary>
        Reply ListSentInvites(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            JsonArray list = new JsonArray();
            foreach (Invitation i in Invitations.Where(i => i.From == u))
            {
                User to = i.To ?? FindByEmail(i.ToEmail);
                if (to != null && i.Circle.Members.Contains(to))
                {
                    continue;
                }
                list.Add(new JsonObject
                {
                    ["requestedUserFirstName"] = to != null ? DisplayName(to) : null,
                    ["requestedUserEmail"] = to != null ? to.Email : i.ToEmail,
                    ["circleId"] = i.Circle.Id,
                    ["circleName"] = i.Circle.Name,
                });
            }
            return Json(list);
        }

        /// <summary>circle/JoinCircle/{circleId} — accepts the user's invitation to that circle.</summary>
        Reply JoinCircle(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            CircleRecord c = FindCircle(u, param);
            List<Invitation> mine = c == null ? new List<Invitation>() : InvitesTo(u).Where(i => i.Circle == c).ToList();
            if (mine.Count == 0)
            {
                return Error(500, "Invite not found", "ObjectNotFoundException");
            }
            c.Members.Add(u);
            Invitations.RemoveAll(i => i.Circle == c && (i.To == u || (i.To == null && string.Equals(i.ToEmail, u.Email, StringComparison.OrdinalIgnoreCase))));
            return Bare(true);
        }

        /// <summary>circle/DeclineCircleRequest — CircleRequestId is the invitation's circleId; the invitation is dropped.</summary>
        Reply DeclineCircle(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            CircleRecord c = FindCircle(u, Field(form, "CircleRequestId"));
            List<Invitation> mine = c == null ? new List<Invitation>() : InvitesTo(u).Where(i => i.Circle == c).ToList();
            if (mine.Count == 0)
            {
                return Error(500, "Invite not found", "ObjectNotFoundException");
            }
            Invitations.RemoveAll(i => mine.Contains(i));
            return Bare(true);
        }

        /// <summary>Score/CircleLeaderBoard — {"<circle name>": n} for the user's circles: the mean of the members' averages.</summary>
        Reply CircleLeaderboard(string param, Dictionary<string, string> form)
        {
            User u = SessionUser(form);
            if (u == null)
            {
                return InvalidToken();
            }
            JsonObject board = new JsonObject();
            foreach (CircleRecord c in CirclesOf(u).OrderBy(c => c.Id))
            {
                double value = c.Members.Count == 0 ? 0 : Math.Round(c.Members.Average(m => (double)AverageOf(m)), 2);
                // Names are the keys: a second circle of the same name gets its number added.
                string key = c.Name;
                for (int n = 2; board.ContainsKey(key); n++)
                {
                    key = c.Name + " (" + n + ")";
                }
                board[key] = value;
            }
            return Json(board);
        }
    }
}
