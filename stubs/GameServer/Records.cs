// Stand-in for the game's backend server: the records it keeps in memory (users, attempts, scores, circles, invitations).
using System;
using System.Collections.Generic;

namespace GameServer
{
    /// <summary>A registered account. Empty strings mean "not given".</summary>
    public class User
    {
        public int Id;
        public string Username = string.Empty;
        public string Email = string.Empty;
        /// <summary>Null for accounts made by a social sign-up (they have no password).</summary>
        public string Password;
        public string FirstName = string.Empty;
        public string LastName = string.Empty;
        /// <summary>Null when none was given or it could not be read (M-D-YYYY is what the client sends).</summary>
        public DateTime? DateOfBirth;
        /// <summary>"M", "F" or empty.</summary>
        public string Gender = string.Empty;
        public string ParentEmail = string.Empty;
        public string City = string.Empty;
        public string School = string.Empty;
        public string ClassName = string.Empty;
        public string FacebookId = string.Empty;
        public string FacebookToken = string.Empty;
        public string GoogleId = string.Empty;
        public string GoogleToken = string.Empty;
        public string DeviceType = string.Empty;
        public string DeviceToken = string.Empty;
        /// <summary>LevelsCleared[game-1][level-1]: set when a score for that level arrives. All false for a new user.</summary>
        public bool[][] LevelsCleared = new bool[][] { new bool[4], new bool[4], new bool[4], new bool[4] };
        public DateTime Created;
    }

    /// <summary>One score/StartGame answer: the attempt id the later scores refer to.</summary>
    public class GameAttempt
    {
        public string Id;
        /// <summary>Null when the request's token was not a session token.</summary>
        public User User;
        public int GameId;
        public DateTime Created;
    }

    /// <summary>A cleared level's score (score/AddScore).</summary>
    public class ScoreRecord
    {
        public User User;
        public int GameId;
        public int LevelId;
        public int Score;
        public string AttemptId;
        /// <summary>UTC.</summary>
        public DateTime Created;
    }

    /// <summary>The per-step record of a level (score/AddScoreDetails): "T,750$#$F,1200".</summary>
    public class StepScoreRecord
    {
        public User User;
        public int GameId;
        public int LevelId;
        public string AttemptId;
        public string Steps;
        public DateTime Created;
    }

    /// <summary>A circle of users. Type is the client's code: "1" is the family circle, others are friends' circles.</summary>
    public class CircleRecord
    {
        public int Id;
        public string Name;
        public string Type;
        public User Owner;
        public List<User> Members = new List<User>();
        public DateTime Created;

        public bool IsFamily
        {
            get { return Type == "1"; }
        }
    }

    /// <summary>A pending invitation to a circle; To is null when it went to an email nobody has registered (yet).</summary>
    public class Invitation
    {
        public CircleRecord Circle;
        public User From;
        public User To;
        public string ToEmail = string.Empty;
        public DateTime Created;
    }

    /// <summary>A game or level name made by score/game or score/level.</summary>
    public class NamedEntry
    {
        public int Id;
        public string Name;
        public User User;
    }
}
