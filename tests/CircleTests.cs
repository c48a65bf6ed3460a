/*
 * Seeds the in-memory server with three users, one of them a child whose parent email is the first
 * user's. Circles, invitations and scores are written straight into the server's lists under Sync,
 * bypassing the HTTP routes. As then signs a user in through the screens and opens My Circles.
 * Each test checks the printed screens, and sometimes the server records changed by the run.
 */
using System;
using System.Linq;
using GameServer;
using Xunit;

// Circles, played from the start: alice (parent of kid, so the two share a family circle) and bob sign in with
// their passwords and open My Circles.
public class CircleTests
{
	/// <summary>
	/// The third user gets a birth date and the first user's email as parent email, which is what
	/// links the two in a family circle.
	/// </summary>
	static Play Players()
	{
		Play play = new Play();
		play.AddUser("alice", "secret1", "Alice", "alice@example.com");
		play.AddUser("bob", "secret1", "Bob", "bob@example.com");
		play.AddUser("kid", "secret1", "Kiddo", "kid@example.com", "1-1-2012", "alice@example.com");
		return play;
	}

	/// <summary>
	/// Signs in by username with the password every seeded user shares, opens My Circles, then runs
	/// the extra lines.
	/// </summary>
	static string[] As(string user, params string[] lines)
	{
		return new[] { "tap UIController.OnKnockPressed", "wait 3", "tap UI/Welcome/DoIKnowYou/Answers/Yes", "wait 2",
			"type UIController.SignInEmail " + user, "type UIController.SignInPassword secret1", "tap UIController.OnSignInPressed",
			"wait 5", "tap ProfileUIManager.OnMyCirclePressed", "wait 2" }.Concat(lines).ToArray();
	}

	/// <summary>
	/// Callers already inside lock(Sync) call this too. C# Monitor locks are re-entrant on the same
	/// thread, so the nested lock does not block.
	/// </summary>
	static User Named(Play play, string name)
	{
		lock (play.Server.Sync)
		{
			return play.Server.Users.First(u => u.Username == name);
		}
	}

	/// <summary>A friends' circle on the server, made by the first member.</summary>
	static CircleRecord Circle(Play play, string name, params string[] members)
	{
		lock (play.Server.Sync)
		{
			// Ids follow creation order (1, 2, 3...) because circles are only added. Type "2" is
			// what a circle created through the screen gets, as the create test checks.
			CircleRecord c = new CircleRecord { Id = play.Server.Circles.Count + 1, Name = name, Type = "2", Created = DateTime.UtcNow };
			// First throws for an unknown username.
			c.Members.AddRange(members.Select(m => play.Server.Users.First(u => u.Username == m)));
			// Needs at least one member; with none, Members[0] throws.
			c.Owner = c.Members[0];
			play.Server.Circles.Add(c);
			return c;
		}
	}

	static void Invite(Play play, CircleRecord circle, string from, string to, string email = "")
	{
		lock (play.Server.Sync)
		{
			// A null recipient makes an email-only invitation with To left null.
			play.Server.Invitations.Add(new Invitation { Circle = circle, From = Named(play, from), To = to == null ? null : Named(play, to), ToEmail = email, Created = DateTime.UtcNow });
		}
	}

	static void Score(Play play, string user, int score)
	{
		lock (play.Server.Sync)
		{
			// AttemptId is set to the username; every seeded score is for game 1, level 1.
			play.Server.Scores.Add(new ScoreRecord { User = Named(play, user), GameId = 1, LevelId = 1, Score = score, AttemptId = user, Created = DateTime.UtcNow });
		}
	}

	[Fact]
	public void MyCirclesShowTheFamilyFirstThenTheCirclesAndNoCreateButtonAtFour()
	{
		using (Play play = Players())
		{
			// Three circles plus the family fill all four slots, so no create button is shown.
			Circle(play, "Chess Club, north", "alice");
			Circle(play, "Runners", "alice");
			Circle(play, "Book Club", "alice");
			string output = play.Run(As("alice", "show"));
			// The stored name "Chess Club, north" is shown as "Chess Club".
			Assert.Contains("[Profile/Circles/MainCircle/Circle1/Name] Family\n[Profile/Circles/MainCircle/Circle2/Name] Chess Club\n"
				+ "[Profile/Circles/MainCircle/Circle3/Name] Runners\n[Profile/Circles/MainCircle/Circle4/Name] Book Club\n", output);
			Assert.DoesNotContain("CreateButton]", output);
			Assert.DoesNotContain("Exception", output);
		}
	}

	[Fact]
	public void CreateACircleFillsTheNextSlotUpToFour()
	{
		using (Play play = Players())
		{
			Circle(play, "Chess Club", "bob");
			Circle(play, "Runners", "bob");
			// Family plus two circles leaves Circle4 free. The first create, with no name, is
			// refused. After reopening the list, the create button press reports that no more
			// circles fit.
			string output = play.Run(As("bob", "tap Profile/Circles/CreateButton", "wait 1", "tap ProfileUIManager.OnCreateCircle", "tap Popup/Window/Ok",
				"wait 1", "type Profile/Circles/CreateCircle/Name Book Club", "tap ProfileUIManager.OnCreateCircle", "wait 1", "show",
				"tap ProfileUIManager.OnMyCirclePressed", "wait 2", "tap ProfileUIManager.OnCreateCirclePressed"));
			Assert.Contains("Message: Enter Circle Name", output);
			Assert.Contains("[Profile/Circles/MainCircle/Circle4/Name] Book Club\n", output);
			// Once Book Club fills the fourth slot, the create button is gone from everything
			// printed after it.
			Assert.DoesNotContain("CreateButton]", output.Substring(output.IndexOf("Circle4/Name] Book Club")));
			Assert.EndsWith("Message: Cannot add more circles!\nSound: Message\n", output);
			lock (play.Server.Sync)
			{
				CircleRecord made = play.Server.Circles.Single(c => c.Name == "Book Club");
				Assert.Equal("2", made.Type);
				// A circle created on screen has only its creator as member.
				Assert.Equal(new[] { Named(play, "bob") }, made.Members);
			}
		}
	}

	[Fact]
	public void TheFamilySlotListsParentAndChildWithTheirAverages()
	{
		using (Play play = Players())
		{
			Score(play, "alice", 40);
			Score(play, "kid", 11);
			string output = play.Run(As("alice", "tap Profile/Circles/MainCircle/Circle1", "wait 1", "show"));
			// Member averages are 40 and 11; (40 + 11) / 2 = 25.5 is shown as 25.
			Assert.Contains("[Profile/Circles/CircleInfo/Heading] Family\n[Profile/Circles/CircleInfo/Grid/CircleMember[0]/Name] Alice\n"
				+ "[Profile/Circles/CircleInfo/Grid/CircleMember[0]/AvgScore] 40\n[Profile/Circles/CircleInfo/Grid/CircleMember[1]/Name] Kiddo\n"
				+ "[Profile/Circles/CircleInfo/Grid/CircleMember[1]/AvgScore] 11\n[Profile/Circles/CircleInfo/Average] 25\n", output);
		}
	}

	[Fact]
	public void RenameACircle()
	{
		using (Play play = Players())
		{
			CircleRecord chess = Circle(play, "Chess Club", "bob");
			string name = "type Profile/Circles/EditCircle/Name ";
			// Tries in order: the current name, "family", an empty name (the prefix with nothing
			// after it), then a new name. Only the last is accepted.
			string output = play.Run(As("bob", "tap ProfileUIManager.OnPencilPressed Profile/Circles/MainCircle/Circle2/Pencil", "wait 1",
				name + "Chess Club", "tap ProfileUIManager.OnChangeCircleInfo", name + "family", "tap ProfileUIManager.OnChangeCircleInfo",
				name, "tap ProfileUIManager.OnChangeCircleInfo", name + "Chess Masters", "tap ProfileUIManager.OnChangeCircleInfo", "wait 1", "show"));
			Assert.Contains("Message: You cannot enter same name!", output);
			Assert.Contains("Message: Circle name family not allowed!", output);
			Assert.Contains("Message: Please enter circle name!", output);
			Assert.Contains("[Popup/Window/Message] Info updated!", output);
			Assert.Contains("[Profile/Circles/MainCircle/Circle2/Name] Chess Masters\n", output);
			// The rename changed the server's own record object.
			Assert.Equal("Chess Masters", chess.Name);
		}
	}

	[Fact]
	public void InviteByUsernameAndByEmail()
	{
		using (Play play = Players())
		{
			CircleRecord chess = Circle(play, "Chess Club", "alice");
			string name = "type Profile/Circles/AddPeople/Name ";
			// The first add is sent with an empty field. Then a username, an unknown name, and an
			// email belonging to a stored user are sent.
			string output = play.Run(As("alice", "tap Profile/Circles/MainCircle/Circle2", "wait 1", "tap ProfileUIManager.OnCloseViewCirclePressed",
				"tap ProfileUIManager.OnAddPressed", "wait 1", "tap ProfileUIManager.OnAddPeopleSelected", name + "bob",
				"tap ProfileUIManager.OnAddPeopleSelected", "wait 1", name + "nobody", "tap ProfileUIManager.OnAddPeopleSelected", "wait 1",
				name + "kid@example.com", "tap ProfileUIManager.OnAddPeopleSelected", "wait 1"));
			Assert.Contains("Message: Please enter valid Username/Email!", output);
			Assert.Contains("Message: User nobody not found", output);
			// Split yields one more piece than there are matches, so this counts exactly two
			// successes.
			Assert.Equal(2, output.Split("Message: Invitation sent successfully!").Length - 1);
			lock (play.Server.Sync)
			{
				// The invitation sent by email is resolved to the matching user, so To is set for
				// both.
				Assert.Equal(new[] { "bob", "kid" }, play.Server.Invitations.Where(i => i.Circle == chess).Select(i => i.To.Username));
			}
		}
	}

	[Fact]
	public void AcceptOneInvitationAndDeclineTheOther()
	{
		using (Play play = Players())
		{
			CircleRecord chess = Circle(play, "Chess Club, north", "alice");
			CircleRecord runners = Circle(play, "Runners", "alice");
			Invite(play, chess, "alice", "bob");
			Invite(play, runners, "alice", "bob");
			// Accepts the first listed invitation and confirms; then declines the one left, which
			// now has no index in the grid.
			string output = play.Run(As("bob", "show", "tap ProfileUIManager.OnInvitePressed", "wait 1",
				"tap Profile/Circles/Invitations/Grid/CircleInvite[0]/Accept", "tap Popup/Window/YesNo/Yes", "wait 1", "show", "tap Popup/Window/Ok",
				"wait 1", "tap Profile/Circles/Invitations/Grid/CircleInvite/Decline", "tap Popup/Window/YesNo/Yes", "wait 1"));
			// Both seeded invitations are counted before anything is answered.
			Assert.Contains("Invites: 2\nCircleInvites: 2\n", output);
			Assert.Contains("[Profile/Circles/Invites] 2\n", output);
			Assert.Contains("Message: Do you want to join Alice's Chess Club circle ?", output);
			Assert.Contains("Message: Added to Chess Club circle", output);
			Assert.Contains("[Profile/Circles/MainCircle/Circle2/Name] Chess Club\n[Profile/Circles/CreateButton] Create circle\n"
				+ "[Profile/Circles/Invitations/Grid/CircleInvite/Name] Alice\n", output);
			Assert.Contains("Message: Request Declined", output);
			lock (play.Server.Sync)
			{
				Assert.Contains(Named(play, "bob"), chess.Members);
				Assert.DoesNotContain(Named(play, "bob"), runners.Members);
				// Accepting and declining each remove their invitation from the server.
				Assert.Empty(play.Server.Invitations);
			}
		}
	}

	[Fact]
	public void SentInvitationsShowFirstNamesThenEmails()
	{
		using (Play play = Players())
		{
			CircleRecord chess = Circle(play, "Chess Club", "alice");
			Invite(play, chess, "alice", null, "carol@example.com");
			Invite(play, chess, "alice", "bob", "bob@example.com");
			string output = play.Run(As("alice", "tap ProfileUIManager.OpenInviteSentListPanel", "wait 1", "show"));
			// The invitation with a user shows that user's first name and comes first, though it
			// was added second; the email-only one shows its email.
			Assert.Contains("[Profile/Circles/SentInvites/Grid/InviteMember[0]/Name] Bob\n[Profile/Circles/SentInvites/Grid/InviteMember[1]/Name] carol@example.com\n", output);
		}
	}

	[Fact]
	public void LeaderboardRanksTheCirclesByTheirMembersScores()
	{
		using (Play play = Players())
		{
			Circle(play, "Chess Club", "alice", "bob");
			Score(play, "alice", 40);
			Score(play, "kid", 10);
			Score(play, "bob", 21);
			string output = play.Run(As("alice", "tap ProfileUIManager.OnLeaderboardPressed", "wait 1", "show"));
			// Chess Club averages (40 + 21) / 2 = 30.5 and Family (40 + 10) / 2 = 25, so Chess
			// Club ranks first. Names are shown upper-cased.
			Assert.Contains("Grid/LeaderboardMember[0]/Rank] 1\n[Profile/Circles/Leaderboard/Grid/LeaderboardMember[0]/Name] CHESS CLUB\n"
				+ "[Profile/Circles/Leaderboard/Grid/LeaderboardMember[0]/Score] 30.5\n[Profile/Circles/Leaderboard/Grid/LeaderboardMember[1]/Rank] 2\n"
				+ "[Profile/Circles/Leaderboard/Grid/LeaderboardMember[1]/Name] FAMILY\n[Profile/Circles/Leaderboard/Grid/LeaderboardMember[1]/Score] 25\n", output);
		}
	}

	[Fact]
	public void ShareACirclesListOnFacebook()
	{
		using (Play play = Players())
		{
			Score(play, "alice", 40);
			// The "--facebook" argument comes before the action lines.
			string output = play.Run("--facebook \"Alice Tester,alice@example.com,female\"",
				As("alice", "tap Profile/Circles/MainCircle/Circle1", "wait 1", "tap ProfileUIManager.ShareonFB", "wait 4"));
			// The shared text lists every family member, and one with no score shows 0.
			Assert.Contains(" | Family : Our Team\nAlice - 40\nKiddo - 0\n", output);
			Assert.Contains("Message: Posted Successfully", output);
		}
	}
}
