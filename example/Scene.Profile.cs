// The game's scene as code, the home part: the home screen (UIController.PlayScreen, which is also
// ProfileUIManager.HomeScreen), the profile, circles, reports and top-score panels, and the row prefabs.
using System.Collections.Generic;
using UnityEngine;

public static partial class Scene
{
	/// <summary>
	/// Same order as the games are built. These names label the TopScores and Reports buttons and
	/// pick each game's picture through Art.
	/// </summary>
	static readonly string[] GameNames = { "SpotMe", "WhichWay", "TotalRecall", "Shappy" };

	/// <summary>Returns the "Home" and "Profile" roots.</summary>
	static GameObject[] BuildProfile()
	{
		GameObject root = Obj("Profile", null);
		// profile must be set before the Build calls, which write into it; ui must already be set
		// as well, since BuildHome and BuildProfilePrefabs write into it.
		profile = Add<ProfileUIManager>(root);
		GameObject home = BuildHome(root);
		BuildCircles(root);
		BuildMyProfile(root);
		BuildTopScores(root);
		BuildReports(root);
		profile.MyScorecardPanel = Panel("Scorecard", root, false, 0f);
		BuildProfilePrefabs();
		// Home has no parent, so it is returned as its own root, ahead of Profile.
		return new[] { home, root };
	}

	/// <summary>
	/// "Home": the play screen. Its add-child picker must sit at Home/AddChild/DOB (DateHandler finds its
	/// caret by that path).
	/// </summary>
	static GameObject BuildHome(GameObject root)
	{
		GameObject home = Panel("Home", null, false, 0f);
		// The same Home object serves as both ui.PlayScreen and profile.HomeScreen.
		ui.PlayScreen = home;
		profile.HomeScreen = home;
		ui.WelcomeHeading = Label("WelcomeHeading", home);
		// Play goes to ui's object; the other home buttons go to ProfileUIManager on root.
		OnTap(Obj("Play", home), ui.gameObject, "OnPlayPressed");
		profile.AddChildButton = OnTap(Obj("AddChildButton", home), root, "OnAddChildPressed");
		profile.MyCircleInvitationIndicator = Obj("CircleInvites", home, false);
		Label("Count", profile.MyCircleInvitationIndicator);

		GameObject addChild = Panel("AddChild", home, false, 0f);
		profile.AddChildPanel = addChild;
		profile.AddChildDob = Panel("DOB", addChild, false, 0f);
		DatePicker(profile.AddChildDob, ui.DOB);
		profile.AddChildGender = Panel("Gender", addChild, false, 0f);
		profile.AddChildForm = Panel("Form", addChild, false, 0f);
		// Six inputs, each named after its form field.
		foreach (string field in new[] { "FirstName", "LastName", "Username", "Email", "Password", "ConfirmPassword" })
		{
			Input(field, profile.AddChildForm);
		}

		profile.QuestionPanel = Panel("Help", home, false, 0f);
		for (int i = 1; i <= 5; i++)
		{
			OnTap(Obj("q" + i, profile.QuestionPanel), root, "OnQuestionPressed");
		}
		return home;
	}

	/// <summary>
	/// "Circles" (MyCirclePanel): four circle slots under MainCircle (slot 0 is the family slot, type "1";
	/// the others are friends' circles, type "2"), each with its name label and pencil, and the overlays.
	/// </summary>
	static void BuildCircles(GameObject root)
	{
		GameObject circles = Panel("Circles", root, false, 0f);
		profile.MyCirclePanel = circles;
		profile.MainCircle = Obj("MainCircle", circles);
		profile.UserCircles = new List<Circle>();
		for (int i = 0; i < 4; i++)
		{
			GameObject slot = OnTap(Obj("Circle" + (i + 1), profile.MainCircle, false), root, "OnCirclePressed");
			Circle circle = Add<Circle>(slot);
			// Index 0 is the family slot, with type "1"; the other three are type "2". Slots are
			// created with false, and UserCircles keeps them in slot order.
			circle.circleType = i == 0 ? "1" : "2";
			Label("Name", slot);
			OnTap(Obj("Pencil", slot), root, "OnPencilPressed");
			profile.UserCircles.Add(circle);
		}
		profile.CreateCircleBtn = Button("CreateButton", circles, root, "OnCreateNewCircle", "Create circle");
		profile.InsideCircleIndicator = Obj("Invites", circles, false);
		Label("Count", profile.InsideCircleIndicator);

		profile.CircleInfo = Panel("CircleInfo", circles, false, 0f);
		Label("Heading", profile.CircleInfo);
		profile.CircleMemberGrid = Obj("Grid", profile.CircleInfo);
		Add<UIGrid>(profile.CircleMemberGrid);
		profile.CircleAverageScore = Label("Average", profile.CircleInfo);

		profile.CircleOptions = Panel("CircleOptions", circles, false, 0f);
		Label("Name", profile.CircleOptions);
		profile.EditCircle = Panel("EditCircle", circles, false, 0f);
		Input("Name", profile.EditCircle);
		profile.AddPeople = Panel("AddPeople", circles, false, 0f);
		Input("Name", profile.AddPeople);

		profile.CreateCirclePopup = Panel("CreateCircle", circles, false, 0f);
		Input("Name", profile.CreateCirclePopup);
		// Family is at index 0 and Friends at index 1.
		profile.circleTypes = new List<UIToggle>
		{
			Add<UIToggle>(Obj("Family", profile.CreateCirclePopup)),
			Add<UIToggle>(Obj("Friends", profile.CreateCirclePopup))
		};

		profile.InvitationPanel = Panel("Invitations", circles, false, 0f);
		profile.InvitationPanelGrid = Obj("Grid", profile.InvitationPanel);
		Add<UIGrid>(profile.InvitationPanelGrid);
		// The NoInvites label is kept as its GameObject, not as the label.
		profile.NoInviteLabel = Label("NoInvites", profile.InvitationPanel, "No invitations", false).gameObject;
		profile.InviteListPanel = Panel("SentInvites", circles, false, 0f);
		profile.InvitelistGrid = Obj("Grid", profile.InviteListPanel);
		Add<UIGrid>(profile.InvitelistGrid);
		profile.LeaderboardPanel = Panel("Leaderboard", circles, false, 0f);
		profile.LeaderboardGrid = Obj("Grid", profile.LeaderboardPanel);
		Add<UIGrid>(profile.LeaderboardGrid);
	}

	/// <summary>"MyProfile": name, the Info rows, the photo, and the photo and edit overlays.</summary>
	static void BuildMyProfile(GameObject root)
	{
		GameObject me = Panel("MyProfile", root, false, 0f);
		profile.MyProfilePanel = me;
		Label("ProfileName", me);
		GameObject info = Obj("Info", me);
		string[] rows = { "Dob", "Date of birth", "City", "City", "Class", "Class", "School", "School" };
		// rows holds name and caption pairs, so the loop steps by two: i = 0 makes Dob, with the
		// caption "Date of birth", and an empty DobVal. An odd length would index past the end.
		for (int i = 0; i < rows.Length; i += 2)
		{
			Label(rows[i], info, rows[i + 1]);
			Label(rows[i] + "Val", info);
		}
		profile.UserImage = Add<UITexture>(Obj("Photo", me));
		profile.PhotoOptions = Panel("PhotoOptions", me, false, 0f);

		GameObject edit = Panel("EditInfo", me, false, 0f);
		profile.EditInfoPanel = edit;
		foreach (string field in new[] { "FirstName", "LastName", "City", "School" })
		{
			Input(field, edit);
		}
		Label("Value", OnTap(Obj("Class", edit), root, "OnClassSelected"));
		profile.ClassOptions = Obj("ClassOptions", edit, false);
		// Class values 1 to 12, all sent to OnClassValueSelected on root.
		for (int i = 1; i <= 12; i++)
		{
			OnTap(Obj(i.ToString(), profile.ClassOptions), root, "OnClassValueSelected");
		}
		profile.maleToggle = Add<UIToggle>(Obj("Male", edit));
		profile.femaleToggle = Add<UIToggle>(Obj("Female", edit));
		// onChange.Add appends to the toggle's list, unlike LetterBox, which replaces the input's
		// OnChange.
		profile.maleToggle.onChange.Add(new EventDelegate(profile.OnMaleValueChanged));
		profile.femaleToggle.onChange.Add(new EventDelegate(profile.OnFemaleValueChanged));
	}

	/// <summary>
	/// "TopScores": the game buttons (named after the games, each with its picture as child 0) on
	/// GameSelect, and GameTopScore with Scores/0..4 and Time/0..4.
	/// </summary>
	static void BuildTopScores(GameObject root)
	{
		GameObject top = Panel("TopScores", root, false, 0f);
		profile.TopScorePanel = top;
		profile.GameSelect = Panel("Games", top, true);
		foreach (string game in GameNames)
		{
			GameObject button = OnTap(Obj(game, profile.GameSelect), root, "OnGameSelected");
			// Picture is created as each game button's first child, and its texture comes from the
			// game's name.
			Add<UITexture>(Obj("Picture", button)).mainTexture = Art(game);
		}
		profile.GameTopScore = Panel("GameTopScore", top, false, 0f);
		profile.GameHeading = Label("Heading", profile.GameTopScore);
		profile.GameImage = Add<UITexture>(Obj("Picture", profile.GameTopScore));
		// Uses the same five-row layout as each game's TopScore panel.
		ScoreRows(profile.GameTopScore);
	}

	/// <summary>Scores/0..4 and Time/0..4 labels under parent.</summary>
	static void ScoreRows(GameObject parent)
	{
		GameObject scores = Obj("Scores", parent);
		GameObject times = Obj("Time", parent);
		for (int i = 0; i < 5; i++)
		{
			Label(i.ToString(), scores);
			Label(i.ToString(), times);
		}
	}

	/// <summary>
	/// "Reports": Options (overall or game-wise), GameWise (the game buttons), Skills (five skill rows:
	/// name, badge, dash) and the badge help.
	/// </summary>
	static void BuildReports(GameObject root)
	{
		GameObject reports = Panel("Reports", root, false, 0f);
		profile.ReportPanel = reports;
		profile.OptionReport = Panel("Options", reports, true);
		Button("Overall", profile.OptionReport, root, "OnOverallPressed", "Overall");
		Button("GameWise", profile.OptionReport, root, "OnGameWisePressed", "Game-wise");
		profile.GamesReport = Panel("GameWise", reports, true, 0f);
		foreach (string game in GameNames)
		{
			Button(game, profile.GamesReport, root, "OnGamePressed", game);
		}
		profile.MainReports = Panel("Skills", reports, true, 0f);
		profile.GamelabelReports = Label("Heading", profile.MainReports);
		profile.SkillName = new UILabel[5];
		profile.SkillBadge = new UITexture[5];
		profile.Dashes = new GameObject[5];
		SkillRows(profile.MainReports, root, profile.SkillName, profile.SkillBadge, profile.Dashes);
		profile.BadgeDesc = Panel("BadgeHelp", reports, false, 0f);
		Label("Text", profile.BadgeDesc, "Badges go from Level 1 to Level 5");
	}

	/// <summary>Skill0..n rows: a Name label (tapped for its description), a Badge and a Dash.</summary>
	static void SkillRows(GameObject parent, GameObject handler, UILabel[] names, UITexture[] badges, GameObject[] dashes)
	{
		// The row count comes from names, so badges and dashes must be at least as long.
		for (int i = 0; i < names.Length; i++)
		{
			GameObject row = Obj("Skill" + i, parent);
			names[i] = Label("Name", row);
			OnTap(names[i].gameObject, handler, "OnSkillPressed");
			badges[i] = Add<UITexture>(Obj("Badge", row));
			dashes[i] = Label("Dash", row, "-", false).gameObject;
		}
	}

	/// <summary>The saved-profile tile and the rows copied into the circle, invitation and leaderboard grids.</summary>
	static void BuildProfilePrefabs()
	{
		// The prefab objects have no parent and are collected into assets at the end.
		GameObject tile = Obj("Profile", null);
		Add<Profile>(tile);
		Add<BoxCollider>(tile);
		Label("Name", tile);
		ui.LoginPrefab = tile;

		profile.CircleMemberPrefab = MemberRow("CircleMember");
		profile.InviteMemberPrefab = MemberRow("InviteMember");

		GameObject invite = Obj("CircleInvite", null);
		CircleInvite row = Add<CircleInvite>(invite);
		row.circleName = Label("Name", invite);
		// Accept and Decline call the CircleInvite on the row itself.
		Button("Accept", invite, invite, "OnInvitePressed", "Accept");
		Button("Decline", invite, invite, "OnDeclinePressed", "Decline");
		profile.InvitePrefab = invite;

		GameObject leader = Obj("LeaderboardMember", null);
		LeaderboardMember member = Add<LeaderboardMember>(leader);
		member.Rank = Label("Rank", leader);
		member.Name = Label("Name", leader);
		member.Score = Label("Score", leader);
		profile.LeaderboardPrefab = leader;

		GameObject description = Panel("Description", null, true, 0f);
		ContentDescription content = Add<ContentDescription>(description);
		content.Heading = Label("Heading", description);
		content.Description = Label("Text", description);
		content.mAlpha = description.GetComponent<TweenAlpha>();
		content.Descriptions = SkillDescriptions;
		Button("Close", description, description, "OnClose");
		profile.DescriptionPrefab = description;

		// Six prefabs join assets; the Characters atlas was added to it in BuildGames.
		assets.AddRange(new[] { tile, profile.CircleMemberPrefab, profile.InviteMemberPrefab, invite, leader, description });
	}

	static GameObject MemberRow(string name)
	{
		GameObject row = Obj(name, null);
		CircleMember member = Add<CircleMember>(row);
		member.Name = Label("Name", row);
		member.AvgScore = Label("AvgScore", row);
		return row;
	}

	/// <summary>One description per skill, in the order of Dimension.Dimensions.</summary>
	static readonly string[] SkillDescriptions =
	{
		"How often your answers are right.",
		"Linking one idea with another to see how they fit together.",
		"How long you can keep your attention on one task.",
		"Keeping your mind on the task and shutting out distractions.",
		"Choosing quickly and well between the options in front of you.",
		"Recalling a picture in detail after seeing it only briefly.",
		"Judging what you see and weighing up whether it is right.",
		"Moving your eyes quickly and accurately to where they are needed.",
		"Quick and precise finger movements.",
		"Picking up new rules quickly and putting them to use.",
		"Reasoning step by step to reach an answer.",
		"Remembering the things you have seen.",
		"Recognising objects and telling them apart.",
		"Handling several pieces of information at the same time.",
		"Thinking ahead and working out the steps to a goal.",
		"Reading words quickly and understanding them.",
		"Remembering facts, words and their meanings.",
		"Handling information one piece after another, in order.",
		"Holding information in mind for a short time while you use it.",
		"Following directions correctly."
	};
}
