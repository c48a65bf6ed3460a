/*
 * Runs the profile, circle, report, top-score, invitation and add-child screens of an NGUI
 * interface. It calls ServiceCall endpoints whose callbacks parse JSON replies and fill widgets,
 * and it shows the server's "message" when a reply contains "exception". Full-screen moves go
 * through OpenPanel: it fades currPanel out, then OpenTargetPanel swaps in the target and records
 * it as the new currPanel. OpenPanelOnly and ClosePanelOnly fade overlays in and out without
 * touching currPanel. IsPressed is shared by OpenPanel, OnCreateCircle and the fade coroutines to
 * drop taps while a transition or request is pending. CurrentLoggedInUser holds the profile fields
 * and level unlocks, and PlayerPrefs keep saved logins, tutorial flags and photo paths.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using System.Linq;
using System.IO;
using Facebook.Unity;
public class ProfileUIManager : MonoBehaviour
{

    /// <summary>
    /// Screens that OpenPanel swaps in as currPanel or that the fade helpers show over it. Every
    /// panel passed to OpenPanel, OpenPanelOnly or ClosePanelOnly needs a TweenAlpha component,
    /// because those helpers fetch it with GetComponent and reconfigure it on each call.
    /// </summary>
    [Header("Panels")]
    public GameObject MyCirclePanel;
    public GameObject MyProfilePanel;
    public GameObject TopScorePanel;
    public GameObject MyScorecardPanel;
    public GameObject HomeScreen;
    public GameObject AddChildPanel;

    /// <summary>
    /// MainCircle is a target of OpenPanel when going back from CircleInfo. OnMyCirclePressed also
    /// walks its children. The panels below it are mostly overlays opened with OpenPanelOnly and
    /// closed with ClosePanelOnly.
    /// </summary>
    public GameObject MainCircle;
    public GameObject CircleInfo;
    public GameObject GameSelect;
    public GameObject GameTopScore;
    public GameObject InvitationPanel;
    public GameObject CircleOptions;
    public GameObject EditCircle;
    public GameObject AddPeople;
    public GameObject AddChildDob;
    public GameObject AddChildGender;
    public GameObject AddChildForm;
    public GameObject PhotoOptions;
    public GameObject EditInfoPanel;
    public GameObject InviteListPanel;

    public GameObject ReportPanel;
    public GameObject LeaderboardPanel;
    public GameObject QuestionPanel;

    /// <summary>
    /// The three report views are cross-faded through their TweenAlpha rather than swapped with
    /// OpenPanel. OptionReport is the chooser, MainReports shows the skill badges, and GamesReport
    /// is the per-game view that OnGameWisePressed fades in.
    /// </summary>
    public GameObject MainReports;
    public GameObject GamesReport;
    public GameObject OptionReport;


    /// <summary>
    /// CircleMemberPrefab is instanced under CircleMemberGrid by OnViewCirclePressed, and the
    /// grid's old rows are destroyed first. The prefab must carry a CircleMember component, whose
    /// Name and AvgScore labels are written.
    /// </summary>
    [Header("Prefabs")]
    public GameObject CircleMemberPrefab;
    public GameObject CircleMemberGrid;

    public GameObject CreateCirclePopup;
    public GameObject InvitationPanelGrid;
    public GameObject InvitePrefab;

    public GameObject AddChildButton;

    /// <summary>
    /// Rows for the sent-invites list. The prefab must carry a CircleMember component, since only
    /// its Name label is set.
    /// </summary>
    public GameObject InvitelistGrid, InviteMemberPrefab;

    /// <summary>
    /// Each leaderboard row is a LeaderboardPrefab instance under LeaderboardGrid, which
    /// UIGrid.Reposition lays out after filling. The prefab must have a LeaderboardMember
    /// component.
    /// </summary>
    public GameObject LeaderboardPrefab, LeaderboardGrid;

    /// <summary>
    /// OnSkillPressed adds a new instance of this prefab under ReportPanel on each skill tap. The
    /// prefab needs a ContentDescription component.
    /// </summary>
    public GameObject DescriptionPrefab;

    public GameObject BadgeDesc;

    [Header("Others")]
    public GameObject currPanel;
    public UILabel GameHeading, GamelabelReports, CircleAverageScore;
    public UITexture GameImage, UserImage;
    /// <summary>
    /// Circle type toggles read by index. OnCreateCirclePressed turns index 0 off and index 1 on,
    /// and OnFamilyCirclePressed and OnFriendsCirclePressed each clear the other one.
    /// </summary>
    public List<UIToggle> circleTypes;
    /// <summary>
    /// Fixed circle slots filled in order. Index 0 is kept for the Family circle, because
    /// SortCircles moves Family first and AcceptInvite writes Family invites into slot 0. Index 3
    /// is treated as the last slot that can be created.
    /// </summary>
    public List<Circle> UserCircles;
    /// <summary>
    /// Set in Awake. Other scripts reach this manager through it, and the last instance to wake
    /// wins.
    /// </summary>
    public static ProfileUIManager instance;
    public GameObject CreateCircleBtn;

    /// <summary>
    /// Badge textures picked by percentage band in the report handlers, from Level1 for the lowest
    /// band up to Level5 for above 80.
    /// </summary>
    public Texture Level1, Level2, Level3, Level4, Level5;
    /// <summary>
    /// SkillBadge, SkillName and Dashes are parallel arrays indexed by skill rank. The report loops
    /// run to SkillName.Length and SetBadges runs to SkillBadge.Length, so Dashes must be at least
    /// as long as SkillBadge. Each report reply must also hold at least SkillName.Length skills.
    /// </summary>
    public UITexture[] SkillBadge;
    public UILabel[] SkillName;
    public GameObject[] Dashes;
    /// <summary>
    /// A struct held in a field. Calls such as CurrentLoggedInUser.Initialize() and member
    /// assignments change this field in place, but copying it to a local first would change only
    /// the copy.
    /// </summary>
    public User CurrentLoggedInUser;
    /// <summary>
    /// Set by OnMyCirclePressed to the number of circles shown, including the Family placeholder it
    /// may add. OnCreateCirclePressed refuses a new circle once this reaches 4.
    /// </summary>
    private int currCircleCount = 0;
    /// <summary>
    /// Busy flag. OpenPanel and OnCreateCircle return early while it is set. It is cleared by
    /// OpenTargetPanel, by DisablePanel after any ClosePanelOnly, and on the validation failures in
    /// the circle creation handlers.
    /// </summary>
    public bool IsPressed = false;
    public GameObject NoInviteLabel;
    public UIToggle maleToggle, femaleToggle;

    /// <summary>
    /// Invitation count badges. GetUserData shows them with the pending invite count, and
    /// OnInvitePressed hides both as soon as the list is opened.
    /// </summary>
    public GameObject MyCircleInvitationIndicator;
    public GameObject InsideCircleIndicator;
    /// <summary>
    /// Set when the profile panel opens from the age in the profile date of birth. OnEditPressed
    /// uses it to hide the school and class inputs, and OnEditInfoPressed uses it to skip reading
    /// them.
    /// </summary>
    private bool IsAdult = false;

    /// <summary>
    /// The circle slot that the next view, edit, invite or create acts on. It is set by
    /// UpdateCurrCircle, OnCirclePressed, OnPencilPressed and the create or accept callbacks.
    /// </summary>
    private Circle currSelectedCircle;
    public GameObject ClassOptions;
    /// <summary>
    /// Text that ShareonFB posts. Each report, leaderboard, top-score or circle-member view
    /// overwrites it with its own summary, and sharing empties it.
    /// </summary>
    private string post = string.Empty;
    /// <summary>
    /// Gender and dateOfBirth are collected across the add-child steps and sent together by
    /// OnAddChild. dateOfBirth holds the DateHandler month index, the day and the year joined by
    /// hyphens.
    /// </summary>
    private string Gender = string.Empty;
    private string dateOfBirth = string.Empty;
    /// <summary>
    /// Assigning the static here, before any Start runs, lets other scripts use
    /// ProfileUIManager.instance from their own Start.
    /// </summary>
    void Awake()
    {
        instance = this;
    }
    /// <summary>
    /// LevelData stays null after Initialize until GetUserLevelDetails or
    /// UpdateLevelDetailsForNewUser builds it.
    /// </summary>
    void Start()
    {      
        currPanel = HomeScreen;
        CurrentLoggedInUser.Initialize();
        // The four tutorial flags are reset to 0 on every start. GetUserLevelDetails raises them
        // to 1 for games the server reports as played.
        PlayerPrefs.SetInt("SpotMeTutorial", 0);
        PlayerPrefs.SetInt("WhichWayTutorial", 0);
        PlayerPrefs.SetInt("TotalRecallTutorial", 0);
        PlayerPrefs.SetInt("ShappyTutorial", 0);
    }

    /// <summary>
    /// Fetches the user record and derives the saved login entry, the child flag, level unlocks and
    /// email from it. It then loads the level averages, and separately requests the invite count
    /// for the badges. mCallback is invoked once the first name is stored, before the remaining
    /// steps, so it still runs if a later step in the try block throws.
    /// </summary>
    public void GetUserData(System.Action mCallback)
    {
        ServiceCall.GetUserInfo((string response) =>
        {
            Debug.Log(response);
            try
            {
                JSONObject j1 = new JSONObject(response);

                // Only the first space-separated word of firstName is kept, so "Ann Marie" becomes
                // "Ann".
                UIController.instance.currName = j1.GetField("firstName").str.Split(new string[] { " " },System.StringSplitOptions.None)[0];
                if (mCallback != null)
                {
                    mCallback();
                }
                // Only username/password sign-ins are remembered in LoginData. Facebook and Google
                // sign-ins skip this block.
                if (!UIController.instance.IsSocialSignIn_fb && !UIController.instance.IsSocialSignIn_gp)
                {
                    // LoginData is a JSON array of objects like {"Data":"Ann:ann01"}. The Contains
                    // test looks for the quoted "firstword:username" pair in the serialized text,
                    // so each pair is appended only once.
                    if (PlayerPrefs.HasKey("LoginData"))
                    {
                        JSONObject j2 = new JSONObject(PlayerPrefs.GetString("LoginData"));
                        if (!j2.ToString().Contains("\"" + j1.GetField("firstName").str.Split(new string[] { " " },System.StringSplitOptions.None)[0] + ":" + j1.GetField("username").str + "\""))
                        {
                            JSONObject temp1 = new JSONObject();
                            temp1.AddField("Data", j1.GetField("firstName").str.Split(new string[] { " " },System.StringSplitOptions.None)[0] + ":" + j1.GetField("username").str);
                            j2.Add(temp1);
                            PlayerPrefs.SetString("LoginData", j2.ToString());
                        }
                    }
                    else
                    {
                        // No saved list yet: a new array holding this one entry is created.
                        JSONObject temp1 = new JSONObject();
                        JSONObject temp2 = new JSONObject();
                        temp2.AddField("Data", j1.GetField("firstName").str.Split(new string[] { " " },System.StringSplitOptions.None)[0] + ":" + j1.GetField("username").str);
                        temp1.Add(temp2);

                        PlayerPrefs.SetString("LoginData", temp1.ToString());
                    }
                }
                // The date is cut at 'T', so "2010-05-04T00:00:00" becomes "2010-05-04" before
                // Convert.ToDateTime, which parses with the current culture.
                string dob = j1.GetField("dOB").str.Split(new string[] { "T" },System.StringSplitOptions.None)[0];
                System.DateTime currTime = System.DateTime.Now;
                System.DateTime dobdate = Convert.ToDateTime(dob);
                // Only the year numbers are compared. A difference of 17 sets IsChild and 18 does
                // not. The flag is only ever set to true here, never cleared.
                if ((currTime.Year - dobdate.Year) < 18)
                {
                    UIController.instance.IsChild = true;
                }
                // Needs the "userGameStatus" array in the same reply. An error there is caught
                // below, like the other parse errors.
                GetUserLevelDetails(j1);
                if (j1.GetField("email") != null)
                {
                    CurrentLoggedInUser.emailID = j1.GetField("email").str;
                }
                // Parents are offered the add-child flow at once. Non-parent children lose the
                // add-child button.
                if (UIController.instance.IsParent)
                {                  
                    PopupManager.inst.ShowPopupWithOptions("Do you want to add your child?", () =>
                    {
                        OnAddChildPressed();
                    }, null);
                }
                else
                {
                    if (UIController.instance.IsChild)
                    {
                        AddChildButton.SetActive(false);
                    }
                }

            }
            catch (System.Exception e)
            {
                Debug.Log(e.Message);
            }
            //Get Average Percentages
            if (GameController.instance.IsDummy)
            {
                GameController.GameAverage = new List<List<int>>()
                    {
                        new List<int>(){30,30,30,30},
                        new List<int>(){30,30,30,30},
                        new List<int>(){30,30,30,30},
                        new List<int>(){30,30,30,30}
                    };
            }
            else
            {

                ServiceCall.GetGameLevelAverages((string mresult) =>
                {
                    Debug.LogError(mresult);
                    JSONObject j1 = new JSONObject(mresult);

                    for (int i = 0; i < j1.Count; i++)
                    {
                        List<int> temp = new List<int>();
                        for (int j = 0; j < j1[i].Count; j++)
                        {
                            // Values arrive as strings and are parsed with the invariant culture,
                            // then truncated toward zero, so "45.9" becomes 45.
                            temp.Add((int)float.Parse(j1[i][j].str, System.Globalization.CultureInfo.InvariantCulture));
                        }
                        GameController.GameAverage.Add(temp);
                    }
                });
            }
        });
        // Runs in parallel with the user info request. An empty reply hides both badges. Otherwise
        // both labels show the number of invites, for example "3" for three entries.
        ServiceCall.GetUserInvites((string result) =>
        {
            JSONObject j1 = new JSONObject(result);
            if (j1.Count == 0)
            {
                InsideCircleIndicator.SetActive(false);
                MyCircleInvitationIndicator.SetActive(false);
                return;
            }
            for (int j = 0; j < j1.Count; j++)
            {
                InsideCircleIndicator.SetActive(true);
                MyCircleInvitationIndicator.SetActive(true);
                InsideCircleIndicator.GetComponentInChildren<UILabel>().text = j1.Count.ToString();
                MyCircleInvitationIndicator.GetComponentInChildren<UILabel>().text = j1.Count.ToString();
            }
        });

        // This check runs right away with the flags as they stand, without waiting for the user
        // info reply above.
        if (UIController.instance.IsParent)
        {
            PopupManager.inst.ShowPopupWithOptions("Do you want to add your child?", () =>
                {
                    OnAddChildPressed();
                }, null);
        }
        else
        {
            if (UIController.instance.IsChild)
            {
                AddChildButton.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Opens and closes the badge description overlay over the current screen without changing
    /// currPanel.
    /// </summary>
    public void OnBadgePressed()
    {
        OpenPanelOnly(BadgeDesc);
    }

    public void OnBadgeClose()
    {
        ClosePanelOnly(BadgeDesc);
    }
    /// <summary>
    /// Fades the option chooser out, then fades the games report in once that fade has run for its
    /// duration.
    /// </summary>
    public void OnGameWisePressed()
    {
        TweenAlpha t1 = OptionReport.GetComponent<TweenAlpha>();
        t1.from = 1f;
        t1.to = 0f;
        t1.ResetToBeginning();
        t1.Play();        

        // Invoke finds the method by its name string, so renaming OpenGamesReport without changing
        // this string silently stops the fade-in.
        Invoke("OpenGamesReport",t1.duration);
        
    }

    /// <summary>
    /// Only fades GamesReport in. It does not activate the object or change currPanel.
    /// </summary>
    void OpenGamesReport()
    {
        TweenAlpha t1 = GamesReport.GetComponent<TweenAlpha>();
        t1.from = 0f;
        t1.to = 1f;
        t1.ResetToBeginning();
        t1.Play();
    }
  
    /// <summary>
    /// Loads the overall skill percentages, which the "-1" game argument requests, ranks them and
    /// shows the top entries as badges. The reply is a JSON object whose keys are dimension codes
    /// and whose values are fractions.
    /// </summary>
    public void OnOverallPressed()
    {
        GamelabelReports.text = "Overall";
        ServiceCall.GetGamePercentsge("-1", (string res) =>
        {
            Debug.Log(res);
            JSONObject j1 = new JSONObject(res);
            Dictionary<string, float> temp = new Dictionary<string, float>();
            // Dashes and badges left over from the previous report are reset before the new values
            // are applied.
            SetBadges();
            for (int i = 0; i < j1.Count; i++)
            {
                // Dimension.GetDimension turns each key into the display name, and the fraction is
                // scaled to percent, so 0.65 becomes 65. Two keys mapping to the same name make
                // Dictionary.Add throw.
                temp.Add(Dimension.GetDimension(j1.keys[i]), float.Parse(j1[i].ToString(), System.Globalization.CultureInfo.InvariantCulture) * 100f);
            }
            // Ranked from highest to lowest, so SkillName[0] gets the strongest skill. The share
            // text lists the same order numbered from 1.
            List<KeyValuePair<string, float>> sortedList = temp.OrderByDescending((x) => x.Value).ToList();
            post = "My Top Skills\n";
            for (int i = 0; i < SkillName.Length; i++)
            {
                SkillName[i].text = sortedList[i].Key;
                post += (i + 1).ToString() + " " + sortedList[i].Key + "\n";
                // Bands: above 80 gives Level5, above 60 up to 80 gives Level4, above 40 up to 60
                // gives Level3, above 20 up to 40 gives Level2, and anything lower gives Level1.
                // For example, 65 gives Level4, and exactly 80 also gives Level4.
                if (sortedList[i].Value > 80f)
                {
                    SkillBadge[i].mainTexture = Level5;
                }
                else if (sortedList[i].Value <= 80f && sortedList[i].Value > 60f)
                {
                    SkillBadge[i].mainTexture = Level4;
                }
                else if (sortedList[i].Value <= 60f && sortedList[i].Value > 40f)
                {
                    SkillBadge[i].mainTexture = Level3;
                }
                else if (sortedList[i].Value <= 40f && sortedList[i].Value > 20f)
                {
                    SkillBadge[i].mainTexture = Level2;
                }
                else
                {
                    SkillBadge[i].mainTexture = Level1;
                }
                // A score of exactly 0 shows a dash in place of the badge.
                if (sortedList[i].Value == 0f)
                {
                    Dashes[i].SetActive(true);
                    SkillBadge[i].gameObject.SetActive(false);
                }
            }
            // Same cross-fade as OnGameWisePressed, but it ends in OpenOverallReport, which makes
            // MainReports the current panel so that Home fades back to the chooser.
            TweenAlpha t1 = OptionReport.GetComponent<TweenAlpha>();
            t1.from = 1f;
            t1.to = 0f;
            t1.ResetToBeginning();

            t1.Play();
            Invoke("OpenOverallReport",t1.duration);
        });
        // Logged when the button is tapped, not when the reply arrives.
        UIController.instance.GoogleTracking.LogScreen("Overall Report");
    }

    /// <summary>
    /// Fades MainReports in and records it as currPanel. OnHomePressed uses this to fade the report
    /// back out to the chooser.
    /// </summary>
    void OpenOverallReport()
    {
        TweenAlpha t1 = MainReports.GetComponent<TweenAlpha>();
        t1.from = 0f;
        t1.to = 1f;
        t1.ResetToBeginning();
        t1.Play();       
        currPanel = MainReports;
    }

    /// <summary>
    /// Same ranking and badge banding as OnOverallPressed, applied to one game's percentages. The
    /// button name picks the game id. Names outside the four known games leave the id at 0.
    /// </summary>
    public void OnGamePressed(GameObject sender)
    {
        int gameId = 0;
        switch (sender.name)
        {
            case "SpotMe":
                gameId = 1;
                break;
            case "WhichWay":
                gameId = 2;
                break;
            case "TotalRecall":
                gameId = 3;
                break;
            case "Shappy":
                gameId = 4;
                break;
        }
        SetBadges();
        GamelabelReports.text = sender.name;
        // The game id is passed with "0" for the other two arguments. The reply has the same
        // key/fraction shape as the overall report.
        ServiceCall.GetLevelPercentage(gameId.ToString(), "0", "0", (string res) =>
        {
            Debug.Log(res);
            JSONObject j1 = new JSONObject(res);
            Dictionary<string, float> temp = new Dictionary<string, float>();

            for (int i = 0; i < j1.Count; i++)
            {
                temp.Add(Dimension.GetDimension(j1.keys[i]), float.Parse(j1[i].ToString(), System.Globalization.CultureInfo.InvariantCulture) * 100f);
            }
            List<KeyValuePair<string, float>> sortedList = temp.OrderByDescending((x) => x.Value).ToList();
            string gamename = string.Empty;
            // Maps the numeric id back to a spaced title used only in the share text.
            switch (gameId)
            {
                case 1:
                    gamename = "Spot Me";
                    break;
                case 2:
                    gamename = "Which Way";
                    break;
                case 3:
                    gamename = "Total Recall";
                    break;
                case 4:
                    gamename = "Shappy";
                    break;
            }
            post = gamename + " : My Top Skills\n";
            for (int i = 0; i < SkillName.Length; i++)
            {
                SkillName[i].text = sortedList[i].Key;
                post += (i + 1).ToString() + " " + sortedList[i].Key + "\n";
                if (sortedList[i].Value > 80f)
                {
                    SkillBadge[i].mainTexture = Level5;
                }
                else if (sortedList[i].Value <= 80f && sortedList[i].Value > 60f)
                {
                    SkillBadge[i].mainTexture = Level4;
                }
                else if (sortedList[i].Value <= 60f && sortedList[i].Value > 40f)
                {
                    SkillBadge[i].mainTexture = Level3;
                }
                else if (sortedList[i].Value <= 40f && sortedList[i].Value > 20f)
                {
                    SkillBadge[i].mainTexture = Level2;
                }
                else
                {
                    SkillBadge[i].mainTexture = Level1;
                }
                if (sortedList[i].Value == 0f)
                {
                    Dashes[i].SetActive(true);
                    SkillBadge[i].gameObject.SetActive(false);
                }
            }
            TweenAlpha t1 = OptionReport.GetComponent<TweenAlpha>();
            t1.from = 1f;
            t1.to = 0f;
            t1.ResetToBeginning();

            t1.Play();
            Invoke("OpenOverallReport",t1.duration);
        });
        UIController.instance.GoogleTracking.LogScreen(sender.name + " Report");
    }
    /// <summary>
    /// Returns every rank to showing its badge. Must run before the report loops, which switch
    /// individual ranks to dashes.
    /// </summary>
    public void SetBadges()
    {
        for (int i = 0; i < SkillBadge.Length; i++)
        {
            Dashes[i].SetActive(false);
            SkillBadge[i].gameObject.SetActive(true);
        }
    }
    public void OnViewFullReport()
    {
        Application.OpenURL("http://web.example/website/reports.html");
    }
    /// <summary>
    /// Builds LevelData from "userGameStatus": one row per game with four level flags, keyed from 1
    /// so the keys match the game ids used elsewhere. The first locked level in a row is unlocked,
    /// so [true,true,false,false] becomes [true,true,true,false] and an all-false row opens level
    /// 1. An all-true row stays as it is.
    /// </summary>
    public void GetUserLevelDetails(JSONObject j1)
    {
        // The four tutorial flags are cleared first so that only games with a played level in this
        // reply end up at 1.
        PlayerPrefs.SetInt("SpotMeTutorial", 0);
        PlayerPrefs.SetInt("WhichWayTutorial", 0);
        PlayerPrefs.SetInt("TotalRecallTutorial", 0);
        PlayerPrefs.SetInt("ShappyTutorial", 0);
        CurrentLoggedInUser.LevelData = new Dictionary<int, bool[]>();
        for (int i = 0; i < j1.GetField("userGameStatus").Count; i++)
        {
            bool FoundCurrent = false;
            bool[] temp = new bool[4];
            for (int j = 0; j < 4; j++)
            {
                // Each entry's JSON text is parsed with bool.Parse, which accepts true or false in
                // any letter case. Any other text throws, and GetUserData's catch handles it.
                bool val = bool.Parse(j1["userGameStatus"][i][j].ToString());
                temp[j] = val;
                if (!FoundCurrent && !val)
                {
                    temp[j] = true;
                    FoundCurrent = true;
                }
                // A tutorial flag is raised from the server's value before the unlock above, so an
                // unlocked but unplayed level does not count. Only the first four rows map to
                // tutorial keys.
                if (val)
                {
                    if (i == 0)
                    {
                        PlayerPrefs.SetInt("SpotMeTutorial", 1);
                    }
                    if (i == 1)
                    {
                        PlayerPrefs.SetInt("WhichWayTutorial", 1);
                    }
                    if (i == 2)
                    {
                        PlayerPrefs.SetInt("TotalRecallTutorial", 1);
                    }
                    if (i == 3)
                    {
                        PlayerPrefs.SetInt("ShappyTutorial", 1);
                    }
                }
            }
            CurrentLoggedInUser.LevelData.Add(i + 1, temp);
        }
    }
   
    /// <summary>
    /// Gives a user with no play history fresh LevelData and loads the level averages the same way
    /// GetUserData does.
    /// </summary>
    public void UpdateLevelDetailsForNewUser()
    {
        CurrentLoggedInUser.LevelData = new Dictionary<int, bool[]>();
        // A new user starts with level 1 of every game open, as a sign-in with no level played gives.
        for (int i = 0; i < 4; i++)
        {
            if (i == 0)
            {
                CurrentLoggedInUser.LevelData.Add(i + 1, new bool[] { true, false, false, false });
            }
            else
            {
                CurrentLoggedInUser.LevelData.Add(i + 1, new bool[] { true, false, false, false });
            }
        }
        // Dummy mode uses fixed averages. Otherwise the reply rows are appended to
        // GameController.GameAverage.
        if (GameController.instance.IsDummy)
        {
            GameController.GameAverage = new List<List<int>>()
                    {
                        new List<int>(){30,30,30,30},
                        new List<int>(){30,30,30,30},
                        new List<int>(){30,30,30,30},
                        new List<int>(){30,30,30,30}
                    };
        }
        else
        {

            ServiceCall.GetGameLevelAverages((string mresult) =>
            {
                Debug.LogError(mresult);
                JSONObject j1 = new JSONObject(mresult);

                for (int i = 0; i < j1.Count; i++)
                {
                    List<int> temp = new List<int>();
                    for (int j = 0; j < j1[i].Count; j++)
                    {
                        temp.Add((int)float.Parse(j1[i][j].str, System.Globalization.CultureInfo.InvariantCulture));
                    }
                    GameController.GameAverage.Add(temp);
                }
            });
        }
    }

    /// <summary>
    /// Repeats the parent/child decision from GetUserData for callers that set UIController's
    /// IsParent and IsChild flags separately.
    /// </summary>
    public void ValidateUser()
    {
        if (UIController.instance.IsParent)
        {
            PopupManager.inst.ShowPopupWithOptions("Do you want to add your child?", () =>
            {
                OnAddChildPressed();
            }, null);
        }
        else
        {
            if (UIController.instance.IsChild)
            {
                AddChildButton.SetActive(false);
            }
        }
    }

    public void OnEmailPressed()
    {
        OpenPanelOnly(QuestionPanel);
    }

    public void OnQuestionPanelClose()
    {
        ClosePanelOnly(QuestionPanel);
    }

    /// <summary>
    /// Each q1 to q5 button opens an external link: either a mail draft with a prefilled subject
    /// and body, or a store page. Other sender names do nothing.
    /// </summary>
    public void OnQuestionPressed(GameObject Sender)
    {
        if (Sender.name == "q1")
        {
            Application.OpenURL("mailto:info@mail.example?subject=Feedback&body=Feedback:");
        }
        else if (Sender.name == "q2")
        {
            Application.OpenURL("https://play.google.com/apps/testing/com.example.app");
        }
        else if (Sender.name == "q3")
        {
            Application.OpenURL("mailto:info@mail.example?subject=Question&body=Ask a question:");
        }
        else if (Sender.name == "q4")
        {
            Application.OpenURL("mailto:info@mail.example?subject=Issue&body=Issue:");
        }
        else if(Sender.name =="q5")
        {
            Application.OpenURL("mailto:info@mail.example?subject=Profile&body=Change in profile info:");
        }
    }
    public void OnScorecardPressed()
    {
        PopupManager.inst.ShowPopupWithoutOptions("Coming Soon!");
    }
    /// <summary>
    /// The empty callback means nothing is filled after the fade. If IsPressed is set, the panel
    /// does not open but the screen is still logged.
    /// </summary>
    public void OnTopScorePressed()
    {
        OpenPanel(TopScorePanel, () =>
            {
                
            });
        UIController.instance.GoogleTracking.LogScreen("Top Score");
    }

    /// <summary>
    /// Reloads the profile into CurrentLoggedInUser, then opens MyProfilePanel and fills its labels
    /// in the OpenPanel callback, after the panel is active. The profile picture request starts
    /// without waiting for the panel.
    /// </summary>
    public void OnMyProfilePressed()
    {
        ServiceCall.GetUserInfo((string response) =>
        {
            Debug.Log(response);
            JSONObject j1 = new JSONObject(response);
            Debug.Log(j1.GetField("firstName"));

                // A field holding JSON null prints as "null", so such fields keep their earlier
                // value, which Initialize sets to empty.
                if (j1.GetField("firstName").ToString() != "null")
                {
                    CurrentLoggedInUser.firstName = j1.GetField("firstName").str.Split(new string[] { " " },System.StringSplitOptions.None)[0];
                }
                if (j1.GetField("lastName").ToString() != "null")
                {
                    CurrentLoggedInUser.lastName = j1.GetField("lastName").str;
                }
                if (j1.GetField("email").ToString() != "null")
                {
                    CurrentLoggedInUser.emailID = j1.GetField("email").str;
                }
                if (j1.GetField("dOBString").ToString() != "null")
                {
                    CurrentLoggedInUser.dob = j1.GetField("dOBString").str;
                }
                if (j1.GetField("base64Picture").ToString() != "null")
                {
                    CurrentLoggedInUser.imageUrl = j1.GetField("base64Picture").str;
                }
                if (j1.GetField("school").ToString() != "null")
                {
                    CurrentLoggedInUser.school = j1.GetField("school").str;
                }
                if (j1.GetField("class").ToString() != "null")
                {
                    CurrentLoggedInUser.className = j1.GetField("class").str;
                }
                if (j1.GetField("city").ToString() != "null")
                {
                    CurrentLoggedInUser.city = j1.GetField("city").str;
                }
                if (j1.GetField("username").ToString() != "null")
                {
                    CurrentLoggedInUser.username = j1.GetField("username").str;
                }
                if (j1.GetField("gender").ToString() != "null")
                {
                    CurrentLoggedInUser.gender = j1.GetField("gender").str;
                }
                // Mirrors the stored gender on the edit toggles. "M" and "F" select one toggle,
                // and any other value leaves both off.
                if (CurrentLoggedInUser.gender == "M")
                {
                    maleToggle.value = true;
                    femaleToggle.value = false;
                }
                else if (CurrentLoggedInUser.gender == "F")
                {
                    maleToggle.value = false;
                    femaleToggle.value = true;
                }
                else
                {
                    maleToggle.value = false;
                    femaleToggle.value = false;
                }
                // With no last name stored, the second word of the full firstName is used, so "Ann
                // Lee" gives "Lee". A one-word name throws IndexOutOfRangeException, which is
                // caught and logged.
                if (CurrentLoggedInUser.lastName == string.Empty)
                {
                    try
                    {
                        CurrentLoggedInUser.lastName = j1.GetField("firstName").str.Split(new string[] { " " },System.StringSplitOptions.None)[1];
                    }
                    catch (Exception)
                    {
                        Debug.LogError("Error in fetching last name");
                    }
                }
                // These checks turn null into empty strings so the label text and name joins below
                // never receive null.
                if (CurrentLoggedInUser.firstName == string.Empty || string.IsNullOrEmpty(CurrentLoggedInUser.firstName))
                {
                    CurrentLoggedInUser.firstName = string.Empty;
                }
                if (CurrentLoggedInUser.lastName == string.Empty || string.IsNullOrEmpty(CurrentLoggedInUser.lastName))
                {
                    CurrentLoggedInUser.lastName = string.Empty;
                }
                if (CurrentLoggedInUser.city == string.Empty || string.IsNullOrEmpty(CurrentLoggedInUser.city))
                {
                    CurrentLoggedInUser.city = string.Empty;
                }
                if (CurrentLoggedInUser.school == string.Empty || string.IsNullOrEmpty(CurrentLoggedInUser.school))
                {
                    CurrentLoggedInUser.school = string.Empty;
                }
                if (CurrentLoggedInUser.className == string.Empty || string.IsNullOrEmpty(CurrentLoggedInUser.className))
                {
                    CurrentLoggedInUser.className = string.Empty;
                }
                // A school name longer than 20 characters is cut to 20 and "..." is added, so 25
                // characters become 23. The stored, shortened text is also what OnEditPressed
                // shows in the school input.
                if (!string.IsNullOrEmpty(CurrentLoggedInUser.school))
                {
                    if (CurrentLoggedInUser.school.Length > 20)
                    {
                        CurrentLoggedInUser.school = CurrentLoggedInUser.school.Remove(20) + "...";
                    }
                }
                // If IsPressed is set, OpenPanel returns without running this callback, and
                // IsAdult keeps its previous value.
                OpenPanel(MyProfilePanel, () =>
                {
                    Debug.Log("Fetching profile image " + CurrentLoggedInUser.dob);
                   
                    MyProfilePanel.transform.FindChild("ProfileName").GetComponent<UILabel>().text = CurrentLoggedInUser.firstName + " " + CurrentLoggedInUser.lastName;

                   MyProfilePanel.transform.FindChild("Info/DobVal").GetComponent<UILabel>().text = CurrentLoggedInUser.dob;
                   MyProfilePanel.transform.FindChild("Info/CityVal").GetComponent<UILabel>().text = CurrentLoggedInUser.city;
                   MyProfilePanel.transform.FindChild("Info/ClassVal").GetComponent<UILabel>().text = CurrentLoggedInUser.className;
                   MyProfilePanel.transform.FindChild("Info/SchoolVal").GetComponent<UILabel>().text = CurrentLoggedInUser.school;
                    // dob must be "day-month-year" with numbers, for example dd-mm-yyyy. Index 2
                    // is the year and index 0 the day passed to the DateTime constructor. Any
                    // other shape throws inside this callback.
                    string[] dateSplit = CurrentLoggedInUser.dob.Split(new string[]{"-"},System.StringSplitOptions.None);
                    foreach (string s in dateSplit) {
                        Debug.Log(s);
                    }
                       DateTime dobDate = new DateTime(int.Parse(dateSplit[2]), int.Parse(dateSplit[1]), int.Parse(dateSplit[0]));
                    // A year difference of more than 18 counts as adult. Adults lose the class and
                    // school rows, and the city and date-of-birth rows move up to fixed positions.
                    if (DateTime.Now.Year - dobDate.Year > 18)
                    {
                        IsAdult = true;
                        MyProfilePanel.transform.FindChild("Info/Class").gameObject.SetActive(false);
                        MyProfilePanel.transform.FindChild("Info/School").gameObject.SetActive(false);
                        MyProfilePanel.transform.FindChild("Info/ClassVal").gameObject.SetActive(false);
                        MyProfilePanel.transform.FindChild("Info/SchoolVal").gameObject.SetActive(false);
                        MyProfilePanel.transform.FindChild("Info/City").transform.localPosition = new Vector3(-105.2f, -127f, 0f);
                        MyProfilePanel.transform.FindChild("Info/CityVal").transform.localPosition = new Vector3(-95.17f, -127f, 0f);
                        MyProfilePanel.transform.FindChild("Info/Dob").transform.localPosition = new Vector3(-105.2f, -180f, 0f);
                        MyProfilePanel.transform.FindChild("Info/DobVal").transform.localPosition = new Vector3(-95.17f, -180f, 0f);
                    }
                    else
                    {
                        IsAdult = false;
                    }
                });
                // The picture comes from the Facebook Graph endpoint when signed in with Facebook,
                // otherwise from the Google image link. With neither sign-in, UserImage is left as
                // it is.
                if (FB.IsLoggedIn)
                {
                    FB.API("me/picture?type=normal", HttpMethod.GET, GetPicture);
                }
                else if (SocialNetwork.instance.isGoogleLoggedIn)
                {
                    StartCoroutine(FetchPhotoGoogle(SocialNetwork.instance.GetGoogleImageLink()));
                }
            });
       UIController.instance.GoogleTracking.LogScreen("Profile Screen");

    }

    /// <summary>
    /// Replaces UserImage only when the download has no error and yields a texture. A failed fetch
    /// leaves the previous image.
    /// </summary>
    System.Collections.IEnumerator FetchPhotoGoogle(string link)
    {
        WWW www = new WWW(link);
        yield return www;
        if (www.error == null && www.texture != null)
        {
            UserImage.mainTexture = www.texture;
        }
    }
    /// <summary>
    /// Callback for the Facebook picture request. The returned texture is assigned as it is.
    /// </summary>
    public void GetPicture(IGraphResult _res)
    {
        Debug.Log(_res.ToString());
        UserImage.mainTexture = _res.Texture;
    }
    public void OnCreateNewCircle()
    {
        OnCreateCirclePressed();
    }
    /// <summary>
    /// Resets the alphas so the reports screen always opens on the chooser, with MainReports
    /// hidden, whatever view was left open last time.
    /// </summary>
    public void OnReportsPressed()
    {
        MainReports.GetComponent<UIWidget>().alpha = 0f;
        OptionReport.GetComponent<UIWidget>().alpha = 1f;
        OpenPanel(ReportPanel, () =>
        {
            
        });
    }
    /// <summary>
    /// Refuses once currCircleCount reaches 4. That count comes from the last OnMyCirclePressed and
    /// includes the Family placeholder, so this limit depends on the circle list having been
    /// loaded.
    /// </summary>
    public void OnCreateCirclePressed()
    {       
        if (currCircleCount >= 4)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Cannot add more circles!");
            // Clears the busy flag here so a tap on create that is refused does not keep
            // OnCreateCircle locked.
            IsPressed = false;
            return;
        }
        CreateCirclePopup.SetActive(true);
        OpenPanelOnly(CreateCirclePopup);

        // The type toggles are reset with index 1 selected by default each time the popup opens.
        circleTypes[0].value = false;
        circleTypes[1].value = true;
        UIController.instance.GoogleTracking.LogScreen("Create Circle");
    }

    public void OnFamilyCirclePressed()
    {
        circleTypes[1].value = false;
    }

    public void OnFriendsCirclePressed()
    {
        circleTypes[0].value = false;
    }

    /// <summary>
    /// Points currSelectedCircle at the first slot not yet holding a valid circle. If every slot is
    /// valid, the previous selection is kept.
    /// </summary>
    public void UpdateCurrCircle()
    {       
        for (int i = 0; i < UserCircles.Count; i++)
        {
            if (!UserCircles[i].IsValidCircle)
            {
                currSelectedCircle = UserCircles[i];
                break;
            }
        }
    }

    /// <summary>
    /// Creates a circle named from the popup input, using the type stored on the selected slot
    /// rather than the type toggles. The busy flag blocks repeat taps until a validation failure, a
    /// server error or the popup's ClosePanelOnly fade clears it.
    /// </summary>
    public void OnCreateCircle()
    {
        if (IsPressed)
        {
            return;
        }
        IsPressed = true;
        UpdateCurrCircle();
        string mCircleName = CreateCirclePopup.GetComponentInChildren<UIInput>().value;
        // Spaces are stripped before the empty test, so a name of only spaces is refused.
        if (mCircleName.Replace(" ",string.Empty) == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Enter Circle Name");
            IsPressed = false;
            return;
        }
        string mType = currSelectedCircle.circleType;

        // A slot whose circleType is "0" has no type yet, so creation is refused.
        if (mType == "0")
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please select circle type");
            IsPressed = false;
            return;
        }

        ServiceCall.CreateCircle(mCircleName, mType.ToString(), (string response) =>
        {
            Debug.Log(response);
            if (response.Contains("exception"))
            {
                JSONObject error = new JSONObject(response);
                PopupManager.inst.ShowPopupWithoutOptions(error["message"].str);
                IsPressed = false;
                
                    CreateCirclePopup.GetComponentInChildren<UIInput>().value = string.Empty;
                
                return;
            }

            // The popup only starts fading here. Its input still holds the name, which is read
            // back below before being cleared.
            ClosePanelOnly(CreateCirclePopup);

            // The new circle goes into the first inactive slot. Filling the slot at index 3 hides
            // the create button.
            for (int i = 0; i < UserCircles.Count; i++)
            {
                if (!UserCircles[i].gameObject.activeInHierarchy)
                {
                    currSelectedCircle = UserCircles[i];
                    if (i == 3)
                    {
                        CreateCircleBtn.SetActive(false);
                    }
                    break;
                }
            }

            currSelectedCircle.gameObject.SetActive(true);
            currSelectedCircle.circleName = CreateCirclePopup.GetComponentInChildren<UIInput>().value;
            CreateCirclePopup.GetComponentInChildren<UIInput>().value = string.Empty;
             JSONObject j1 = new JSONObject(response);
            // The id is stored as its JSON text. Later calls pass this text back to the service as
            // the circle id.
            currSelectedCircle.circleId = j1.GetField("id").ToString();
            currSelectedCircle.IsValidCircle = true;
            currSelectedCircle.UpdateName();
            UIController.instance.GoogleTracking.LogEvent("Social", "CircleCreate", "Created", 1L);
        });
    }

    /// <summary>
    /// Loads the user's circles, makes sure a Family entry exists, moves it first and fills the
    /// UserCircles slots in that order once MyCirclePanel has faded in.
    /// </summary>
    public void OnMyCirclePressed()
    {
        ServiceCall.GetListOfCircles((string response) =>
        {            
                if (response.Contains("exception"))
                {
                    JSONObject j1 = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                    return;
                }
            
            List<string> circleNames = new List<string>();
            List<string> circleId = new List<string>();
            List<string> circleType = new List<string>();

                JSONObject j2 = new JSONObject(response);
                for (int i = 0; i < j2.Count; i++)
                {
                    circleNames.Add(j2[i].GetField("circleName").str);
                    circleId.Add(j2[i].GetField("circleId").str);
                    circleType.Add(j2[i].GetField("circleType").str);
                }

                // Four circles from the server hide the create button. The Family placeholder
                // added below does not count toward this test.
                if (j2.Count == 4)
                {
                    CreateCircleBtn.SetActive(false);
                }

                // Without a Family circle, a placeholder named "Family" with the id " " is added,
                // so slot 0 always offers one.
                if (!circleType.Contains("Family"))
                {
                    circleNames.Add("Family");
                    circleId.Add(" ");
                    circleType.Add("Family");
                }

                SortCircles(ref circleNames, ref circleId, ref circleType);
                OpenPanel(MyCirclePanel, () =>
                {
                    List<GameObject> additionalUnitsPool = new List<GameObject>();
                    // Counts the placeholder as well, which is the number OnCreateCirclePressed
                    // compares against 4.
                    currCircleCount = circleNames.Count;
                     for (int k = 0; k < MainCircle.transform.childCount; k++)
                        {
                            additionalUnitsPool.Add(MainCircle.transform.GetChild(k).gameObject);
                        }
                        
                    for (int i = 0; i < circleNames.Count; i++)
                    {                       
                            try
                            {
                                Circle mObject = UserCircles[i];
                                mObject.IsValidCircle = true;
                                mObject.gameObject.SetActive(true);
                                // Only the text before the first comma is shown and stored, so
                                // "Team,abc" becomes "Team". Slots past the list length keep
                                // whatever state they had.
                                mObject.GetComponentInChildren<UILabel>().text = circleNames[i].Split(new string[] { "," },System.StringSplitOptions.None)[0];
                                mObject.circleName = circleNames[i].Split(new string[] { "," },System.StringSplitOptions.None)[0];
                                mObject.circleId = circleId[i];
                            }
                            catch (Exception)
                            {
                                Circle mObject = UserCircles[i].GetComponent<Circle>();
                                mObject.IsValidCircle = true;
                                
                                mObject.GetComponentInChildren<UILabel>().text = circleNames[i].Split(new string[] { "," },System.StringSplitOptions.None)[0];
                                mObject.circleName = circleNames[i].Split(new string[] { "," },System.StringSplitOptions.None)[0];
                                mObject.circleId = circleId[i];
                            }
                        UIController.instance.GoogleTracking.LogScreen("My Circle");
                    }
                });
            });
    }

    /// <summary>
    /// Moves the Family entry to index 0 by swapping it with whatever is there, keeping the three
    /// lists in step. Types [Friends, Work, Family] become [Family, Work, Friends]. With more than
    /// one Family entry, the last one found ends up first.
    /// </summary>
    void SortCircles(ref List<string> circleNames, ref List<string> circleIds, ref List<string> circleType)
    {
        for (int i = 0; i < circleType.Count; i++)
        {
            if (circleType[i] == "Family" && i != 0)
            {
                string valToSave = circleNames[i];
                circleNames[i] = circleNames[0];
                circleNames[0] = valToSave;

                string circleIdToSave = circleIds[i];
                circleIds[i] = circleIds[0];
                circleIds[0] = circleIdToSave;

                string type = circleType[i];
                circleType[i] = circleType[0];
                circleType[0] = type;
            }
        }
    }

    /// <summary>
    /// A valid slot opens its member view. An empty slot opens the create popup with the slot
    /// selected.
    /// </summary>
    public void OnCirclePressed(GameObject sender)
    {
        Circle tempCircle = sender.GetComponent<Circle>();

        if (tempCircle.IsValidCircle)
        {            
            currSelectedCircle = tempCircle;
            CircleOptions.GetComponentInChildren<UILabel>().text = tempCircle.circleName.Split(new string[] { "," },System.StringSplitOptions.None)[0];
            OnViewCirclePressed();
        }
        else
        {
            currSelectedCircle = tempCircle;
            OpenPanelOnly(CreateCirclePopup);
            // The name input's collider is switched back on for each empty slot. A slot of type
            // "1" then gets the fixed name "Family" with the collider off, so that name cannot be
            // edited.
            CreateCirclePopup.GetComponentInChildren<UIInput>().GetComponent<BoxCollider>().enabled = true;
            if (currSelectedCircle.circleType == "1")
            {
                CreateCirclePopup.GetComponentInChildren<UIInput>().value = "Family";
                CreateCirclePopup.GetComponentInChildren<UIInput>().GetComponent<BoxCollider>().enabled = false;
            }
        }
       UIController.instance.GoogleTracking.LogEvent("Social", "ViewCircle", "True", 1L);
    }

    public void OnCloseViewCirclePressed()
    {
        ClosePanelOnly(CircleInfo);
    }

    /// <summary>
    /// Does nothing until a view has filled post. The text is cleared after sharing, so a second
    /// tap does not post it again until another view refills it.
    /// </summary>
    public void ShareonFB()
    {
        if (post == string.Empty)
        {
            return;
        }
        SocialNetwork.instance.ShareOnFacebook(post);
        post = string.Empty;
    }

    /// <summary>
    /// Rebuilds the member grid for currSelectedCircle and fills the share text with each member
    /// and score.
    /// </summary>
    public void OnViewCirclePressed()
    {
        // Destroy takes effect at the end of the frame, so childCount stays the same during this
        // loop and every old row is removed.
        for (int i = 0; i < CircleMemberGrid.transform.childCount; i++)
        {
            Destroy(CircleMemberGrid.transform.GetChild(i).gameObject);
        }

        ServiceCall.GetListOfCircleMembers(currSelectedCircle.circleId, currSelectedCircle.circleType, (string response) =>
        {              
                Debug.Log(response);
                if (response.Contains("exception"))
                {
                    JSONObject j1 = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                    return;
                }

                // The overlay is opened before the rows are built, so the member list fills in
                // while it fades in.
                OpenPanelOnly(CircleInfo);
                
                CircleInfo.transform.FindChild("Heading").GetComponent<UILabel>().text = currSelectedCircle.circleName.Split(new string[] { "," },System.StringSplitOptions.None)[0];
                post = CircleInfo.transform.FindChild("Heading").GetComponent<UILabel>().text + " : Our Team\n";
                try
                {
                    JSONObject j1 = new JSONObject(response);
                    int avg = 0;
                    for (int i = 0; i < j1.GetField("usersList").Count; i++)
                    {
                        GameObject mObject = NGUITools.AddChild(CircleMemberGrid, CircleMemberPrefab);
                        mObject.GetComponent<CircleMember>().Name.text = j1.GetField("usersList")[i].GetField("firstName").str;
                        // Names longer than 11 characters are cut to 11 for the row label. The
                        // share text keeps the full name.
                        if (mObject.GetComponent<CircleMember>().Name.text.Length > 11)
                        {
                            mObject.GetComponent<CircleMember>().Name.text = mObject.GetComponent<CircleMember>().Name.text.Substring(0, 11);
                        }
                        mObject.GetComponent<CircleMember>().AvgScore.text = j1.GetField("usersList")[i].GetField("average").str;
                        // Averages must be integer strings. Integer division then gives the circle
                        // average, for example 70, 85 and 90 give 245 / 3 = 81. A non-integer
                        // string or an empty list throws, the catch logs it, and the previous
                        // average label stays.
                        avg += int.Parse(j1.GetField("usersList")[i].GetField("average").str);
                        post += j1.GetField("usersList")[i].GetField("firstName").str + " - " + j1.GetField("usersList")[i].GetField("average").str + "\n";
                    }
                    avg /= j1.GetField("usersList").Count;
                    CircleAverageScore.text = avg.ToString();
                    CircleMemberGrid.GetComponent<UIGrid>().Reposition();
                }
                catch (Exception ex)
                {
                    Debug.LogError(ex.Message);
                }
                UIController.instance.GoogleTracking.LogEvent("Social", "CircleMember", "Viewed", 1L);
        });
    }
    /// <summary>
    /// Fills the edit form from CurrentLoggedInUser. Adults get no school or class inputs. The
    /// class label is only overwritten when a class is stored, so otherwise it keeps its previous
    /// text.
    /// </summary>
    public void OnEditPressed()
    {
        OpenPanelOnly(EditInfoPanel);

        EditInfoPanel.transform.FindChild("FirstName").GetComponent<UIInput>().value = CurrentLoggedInUser.firstName;
        EditInfoPanel.transform.FindChild("LastName").GetComponent<UIInput>().value = CurrentLoggedInUser.lastName;
        EditInfoPanel.transform.FindChild("City").GetComponent<UIInput>().value = CurrentLoggedInUser.city;

        if (IsAdult)
        {
            EditInfoPanel.transform.FindChild("School").gameObject.SetActive(false);
            EditInfoPanel.transform.FindChild("Class").gameObject.SetActive(false);
        }
        else
        {
            if (CurrentLoggedInUser.className != string.Empty)
            {
                EditInfoPanel.transform.FindChild("Class").GetComponentInChildren<UILabel>().text = CurrentLoggedInUser.className;
            }
            EditInfoPanel.transform.FindChild("School").GetComponent<UIInput>().value = CurrentLoggedInUser.school;
        }
        UIController.instance.GoogleTracking.LogScreen("Edit Profile");
    }

    /// <summary>
    /// Keeps exactly one gender toggle on: turning one off turns the other on. Both handlers write
    /// the opposite toggle.
    /// </summary>
    public void OnMaleValueChanged()
    {
        if (maleToggle.value == true)
        {
            femaleToggle.value = false;
        }
        else
        {
            femaleToggle.value = true;
        }
    }

    public void OnFemaleValueChanged()
    {
        if (femaleToggle.value == true)
        {
            maleToggle.value = false;
        }
        else
        {
            maleToggle.value = true;

        }
    }
    /// <summary>
    /// Sends the edited profile and, on success, updates CurrentLoggedInUser, the profile labels,
    /// the welcome heading and the saved login entry.
    /// </summary>
    public void OnEditInfoPressed()
    {
        string fName = EditInfoPanel.transform.FindChild("FirstName").GetComponent<UIInput>().value;
        string lName = EditInfoPanel.transform.FindChild("LastName").GetComponent<UIInput>().value;
        string cityName = EditInfoPanel.transform.FindChild("City").GetComponent<UIInput>().value;
        string schoolName = string.Empty;
        string className = string.Empty;

        // Adults never send school or class from the form. The empty values fall back to the
        // stored ones below.
        if (!IsAdult)
        {
            schoolName = EditInfoPanel.transform.FindChild("School").GetComponent<UIInput>().value;
            className = EditInfoPanel.transform.FindChild("Class").GetComponentInChildren<UILabel>().text;
        }
        // A blank input falls back to the stored value, so a field cannot be cleared by leaving it
        // empty.
        if (fName == string.Empty || string.IsNullOrEmpty(fName))
        {
            fName = CurrentLoggedInUser.firstName;
        }
        if (lName == string.Empty || string.IsNullOrEmpty(lName))
        {
            lName = CurrentLoggedInUser.lastName;
        }
        if (cityName == string.Empty || string.IsNullOrEmpty(cityName))
        {
            cityName = CurrentLoggedInUser.city;
        }
        if (schoolName == string.Empty || string.IsNullOrEmpty(schoolName))
        {
            schoolName = CurrentLoggedInUser.school;
        }
        if (className == string.Empty || string.IsNullOrEmpty(className))
        {
            className = CurrentLoggedInUser.className;
        }
        // The gender sent comes only from the male toggle: "F" whenever it is off, including when
        // both toggles are off.
        string getGender = maleToggle.value == true ? "M" : "F";
        if (fName != null || lName != null)
        {
            if (fName == null && lName.Length < 3)
            {
                PopupManager.inst.ShowPopupWithoutOptions("First name must be atleast 3 characters!");
                return;
            }
            if (lName == null && fName.Length < 3)
            {
                PopupManager.inst.ShowPopupWithoutOptions("Last name must be atleast 3 characters!");
                return;
            }
            // Name rules after the fallbacks. A first name longer than 3 needs some last name, a
            // last name longer than 3 needs some first name, and at least one name must have 3 or
            // more letters. "Al" with "Wu" is refused, and "Ann" with no last name passes.
            if (fName.Length > 3 && lName.Length == 0)
            {
                PopupManager.inst.ShowPopupWithoutOptions("Last name must be atleast 1 character!");
                return;
            }
            if (fName.Length == 0 && lName.Length > 3)
            {
                PopupManager.inst.ShowPopupWithoutOptions("First name must be atleast 1 character!");
                return;
            }
            if (fName.Length < 3 && lName.Length < 3)
            {
                PopupManager.inst.ShowPopupWithoutOptions("First name or Last name must be atleast 3 characters!");
                return;
            }
        }
        // Keeps the stored first name from before the update. After success it is used to find the
        // old "first:username" pair in LoginData and replace it.
        string firstTempName =  string.Empty;
        if(fName !=string.Empty)
        {
            firstTempName = CurrentLoggedInUser.firstName;
        }
        // A profile with no gender defaults to "M" here; the gender sent is the toggles' one.
        if (string.IsNullOrEmpty(CurrentLoggedInUser.gender))
        {
            // By default assigning to male if empty
            CurrentLoggedInUser.gender = "M";
        }
        ServiceCall.UpdateProfile(fName, lName, cityName, schoolName, className, getGender, (string response) =>
        {
            Debug.Log(response);
                if (response.Contains("exception"))
                {
                    JSONObject j1 = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                    return;
                }
            
           
                ClosePanelOnly(EditInfoPanel);
                CurrentLoggedInUser.firstName = fName;
                CurrentLoggedInUser.lastName = lName;
                CurrentLoggedInUser.city = cityName;
                CurrentLoggedInUser.school = schoolName;
                // The stored school is shortened to 20 characters plus "..." to match what
                // OnMyProfilePressed stores.
                if (CurrentLoggedInUser.school.Length > 20)
                {
                    CurrentLoggedInUser.school = CurrentLoggedInUser.school.Remove(20) + "...";
                }
                CurrentLoggedInUser.className = className;
                
                MyProfilePanel.transform.FindChild("ProfileName").GetComponent<UILabel>().text = CurrentLoggedInUser.firstName + " " + CurrentLoggedInUser.lastName;
                
                MyProfilePanel.transform.FindChild("Info/CityVal").GetComponent<UILabel>().text = cityName;
                MyProfilePanel.transform.FindChild("Info/SchoolVal").GetComponent<UILabel>().text = schoolName;
                MyProfilePanel.transform.FindChild("Info/ClassVal").GetComponent<UILabel>().text = className;
                PopupManager.inst.ShowPopupWithoutOptions("Profile updated successfully");
                UIController.instance.GoogleTracking.LogEvent("Social", "Profile", "Updated", 1L);
                // With firstTempName "Ann", fName "Anna" and username "ann01", the quoted text
                // "Ann:ann01" in LoginData becomes "Anna:ann01".
                if (firstTempName != string.Empty)
                {
                    UIController.instance.WelcomeHeading.text = "Welcome \n" + fName;
                    if (PlayerPrefs.HasKey("LoginData"))
                    {
                        try
                        {
                            string tempData = PlayerPrefs.GetString("LoginData");
                            Debug.LogError(tempData);
                            Debug.LogError("Finding \"" + firstTempName + ":" + CurrentLoggedInUser.username + "\"");
                            Debug.LogError(tempData.Contains("\"" + firstTempName + ":" + CurrentLoggedInUser.username + "\""));
                            tempData = tempData.Replace("\"" + firstTempName + ":" + CurrentLoggedInUser.username + "\"", "\"" + fName + ":" + CurrentLoggedInUser.username + "\"");
                            PlayerPrefs.SetString("LoginData", tempData);
                            Debug.LogError(PlayerPrefs.GetString("LoginData"));
                        }
                        catch (Exception ex)
                        {
                            Debug.LogError(ex.Message);
                        }
                    }
                }
        });
    }

    /// <summary>
    /// Rebuilds the circle leaderboard and its share text. The reply is a JSON object mapping
    /// circle name to score.
    /// </summary>
    public void OnLeaderboardPressed()
    {
        for (int i = 0; i < LeaderboardGrid.transform.childCount; i++)
        {
            Destroy(LeaderboardGrid.transform.GetChild(i).gameObject);
        }
        ServiceCall.GetCircleLeaderboard((string result) =>
        {
            OpenPanelOnly(LeaderboardPanel);
            Debug.Log(result);

                Dictionary<string, float> temp = new Dictionary<string, float>();
                JSONObject j1 = new JSONObject(result);

                for (int i = 0; i < j1.Count; i++)
                {

                    // Circle names are dictionary keys, so a repeated name makes Add throw inside
                    // the callback.
                    temp.Add(j1.keys[i], float.Parse(j1[i].ToString(), System.Globalization.CultureInfo.InvariantCulture));
                }

                post = "Top Circles\n";
                // Ranks run from 1 in descending score order, and names are shown in upper case.
                // Scores use float.ToString with the current culture.
                List<KeyValuePair<string, float>> sortedList = temp.OrderByDescending((x) => x.Value).ToList();
                for (int i = 0; i < sortedList.Count; i++)
                {
                    GameObject mObject = NGUITools.AddChild(LeaderboardGrid, LeaderboardPrefab);
                    LeaderboardMember member = mObject.GetComponent<LeaderboardMember>();
                    member.SetName(i + 1, sortedList[i].Key.ToUpper(), sortedList[i].Value.ToString());
                    post += (i + 1).ToString() + " " + sortedList[i].Key.ToUpper() + " - " + sortedList[i].Value.ToString()+"\n";
                }
                LeaderboardGrid.GetComponent<UIGrid>().Reposition();
        });
    }

    public void OnLeaderboardClose()
    {
        ClosePanelOnly(LeaderboardPanel);
    }
    /// <summary>
    /// ClassOptions is a plain SetActive list with no fade. Picking a value or closing it hides it
    /// again.
    /// </summary>
    public void OnClassSelected()
    {
        ClassOptions.SetActive(true);
    }
    /// <summary>
    /// The tapped option's object name becomes the class text, and the label's alpha is raised to
    /// full so it shows as a chosen value.
    /// </summary>
    public void OnClassValueSelected(GameObject Sender)
    {
        EditInfoPanel.transform.FindChild("Class").GetComponentInChildren<UILabel>().text = Sender.name;
        Color tempC = EditInfoPanel.transform.FindChild("Class").GetComponentInChildren<UILabel>().color;
        tempC.a = 1f;
        EditInfoPanel.transform.FindChild("Class").GetComponentInChildren<UILabel>().color = tempC;
        ClassOptions.SetActive(false);
    }

    public void CloseClassOptions()
    {
        ClassOptions.SetActive(false);
    }

    public void OnEditProfileClosePressed()
    {
        ClosePanelOnly(EditInfoPanel);
    }

    /// <summary>
    /// Swaps the circle options overlay for the edit overlay. currSelectedCircle is left as it is.
    /// </summary>
    public void OnEditCirclePressed()
    {
        ClosePanelOnly(CircleOptions);
        OpenPanelOnly(EditCircle);
        UIController.instance.GoogleTracking.LogScreen("Edit Circle");
    }

    /// <summary>
    /// The pencil's parent carries the Circle. A valid circle opens the rename overlay, otherwise
    /// the create popup opens. The slot is selected after the overlay starts opening.
    /// </summary>
    public void OnPencilPressed(GameObject sender)
    {
        if (sender.transform.parent.GetComponent<Circle>().IsValidCircle)
        {
            OpenPanelOnly(EditCircle);
        }
        else
        {
            OpenPanelOnly(CreateCirclePopup);
        }
        currSelectedCircle = sender.transform.parent.GetComponent<Circle>();        
    }

    public void OnAddPeoplePressed()
    {
        ClosePanelOnly(CircleOptions);
        OpenPanelOnly(AddPeople);
        UIController.instance.GoogleTracking.LogScreen("Add People");
    }
    public void OnAddPressed()
    {
        OpenPanelOnly(AddPeople);
    }
    public void OnCloseCircleOptions()
    {
        ClosePanelOnly(CircleOptions);
    }


    public void OnCloseAddPeople()
    {
        ClosePanelOnly(AddPeople);
    }
    public void OnCloseEditCirclePressed()
    {
        EditCircle.GetComponentInChildren<UIInput>().value = string.Empty;
        ClosePanelOnly(EditCircle);
    }

    /// <summary>
    /// Renames currSelectedCircle. "family" in any letter case, an empty name and a name equal to
    /// the current one are refused before any request is made.
    /// </summary>
    public void OnChangeCircleInfo()
    {
        string updatedCircleName = EditCircle.GetComponentInChildren<UIInput>().value;
        if (updatedCircleName.ToLower() == "family")
        {
            PopupManager.inst.ShowPopupWithoutOptions("Circle name family not allowed!");
            return;
        }
        if (updatedCircleName == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter circle name!");
            return;
        }
        // The same-name test is case-sensitive, so a change of letter case alone is sent.
        if (updatedCircleName == currSelectedCircle.circleName)
        {
            PopupManager.inst.ShowPopupWithoutOptions("You cannot enter same name!");
            return;
        }
        ServiceCall.UpdateCircleInfo(updatedCircleName, currSelectedCircle.circleId, (string response) =>
        {
            Debug.Log(response);
            if (response.Contains("exception"))
            {
                JSONObject j1 = new JSONObject(response);
                PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                return;
            }

                currSelectedCircle.circleName = updatedCircleName;
                currSelectedCircle.UpdateName();
                PopupManager.inst.ShowPopupWithoutOptions("Info updated!");
                EditCircle.GetComponentInChildren<UIInput>().value = string.Empty;
            
            ClosePanelOnly(EditCircle);
            UIController.instance.GoogleTracking.LogEvent("Social", "CircleInfo", "Updated", 1L);
        });
    }

    /// <summary>
    /// One input takes an email or a username: a valid email fills the email argument, anything
    /// else is sent as the username, and the other argument stays empty.
    /// </summary>
    public void OnAddPeopleSelected()
    {
        string mEmailOrUserName = AddPeople.GetComponentInChildren<UIInput>().value;
        if (mEmailOrUserName == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter valid Username/Email!");
            return;
        }
        string email = string.Empty;
        string userName = string.Empty;
        if (UIController.instance.IsValidEmail(mEmailOrUserName))
        {
            email = mEmailOrUserName;
        }
        else
        {
            userName = mEmailOrUserName;
        }
        ServiceCall.InviteUser(email, userName, currSelectedCircle.circleId, (string response) =>
        {
            Debug.Log(response);
            // The input is cleared as soon as any reply arrives, including replies containing
            // "exception".
            AddPeople.GetComponentInChildren<UIInput>().value = string.Empty;
            if (response.Contains("exception"))
            {
                JSONObject j1 = new JSONObject(response);
                PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                return;
            }

            JSONObject j2 = new JSONObject(response);
                // isUserExist true means the invite was sent. false shows the server's message,
                // and the invite event is logged in both cases.
                if (bool.Parse(j2["isUserExist"].ToString()))
                {

                    PopupManager.inst.ShowPopupWithoutOptions("Invitation sent successfully!");
                }
                else
                {
                    PopupManager.inst.ShowPopupWithoutOptions(j2["message"].str);
                }
                UIController.instance.GoogleTracking.LogEvent("Social", "Invitation", "Invited", 1L);
                AddPeople.GetComponentInChildren<UIInput>().value = string.Empty;
        });
    }

    /// <summary>
    /// Opens GameTopScore for the tapped game with its title, image and up to five dated scores.
    /// </summary>
    public void OnGameSelected(GameObject sender)
    {
        int Gameid = 0;
        if (sender.name == "SpotMe")
        {
            Gameid = 1;
        }
        else if (sender.name == "WhichWay")
        {
            Gameid = 2;
        }
        else if (sender.name == "TotalRecall")
        {
            Gameid = 3;
        }
        else if (sender.name == "Shappy")
        {
            Gameid = 4;
        }


        GameHeading.text = sender.name;
        // The header image is taken from the first UITexture under the button's first child.
        GameImage.mainTexture = sender.transform.GetChild(0).GetComponentInChildren<UITexture>().mainTexture;
        // currPanel is switched to GameSelect before OpenPanel, so the fade-out acts on
        // GameSelect, and Home from GameTopScore returns there.
        currPanel = GameSelect;

        ServiceCall.GetTopScore(Gameid.ToString(), (string response) =>
            {
                if (response.Contains("exception"))
                {
                    JSONObject j1 = new JSONObject(response);
                    PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                    return;
                }
                
                OpenPanel(GameTopScore, () =>
                {
                        JSONObject j1 = new JSONObject(response);
                        // Five fixed rows: the reply must hold at most five entries, or indexing
                        // past scoreList throws in the callback. A score of 0 shows as an empty
                        // row, the same as a missing entry.
                        int[] scoreList = new int[5];
                        string[] timeStamp = new string[5]
                        { string.Empty, string.Empty, string.Empty, string.Empty, string.Empty};
                        post = sender.name + " : Top Scores \n";

                        for (int i = 0; i < j1.Count; i++)
                        {
                            scoreList[i] = int.Parse(j1[i]["scores"].ToString());
                            post += (i + 1).ToString() + ". " + j1[i]["scores"].ToString() + "\n";
                            timeStamp[i] = j1[i]["createdDateTime"].str;
                        }

                        for (int i = 0; i < 5; i++)
                        {
                            if (scoreList[i] != 0)
                            { 
                                GameTopScore.transform.FindChild("Scores/" + i.ToString()).GetComponent<UILabel>().text = (i + 1).ToString() + ".     " + scoreList[i].ToString();
                            }
                            else
                            {
                                GameTopScore.transform.FindChild("Scores/" + i.ToString()).GetComponent<UILabel>().text = string.Empty;
                            }
                            if (timeStamp[i] != string.Empty)
                            {
                                // Timestamps look like "yyyy-mm-ddThh:mm:ss.fff". They are split
                                // on 'T', '-' and ':', and the seconds are parsed as a float and
                                // truncated, so "12.75" becomes 12.
                                string[] timeData = timeStamp[i].Split(new string[]{"T"},System.StringSplitOptions.None);
                                string[] date = timeData[0].Split(new string[]{"-"},System.StringSplitOptions.None);
                                string[] time = timeData[1].Split(new string[]{":"},System.StringSplitOptions.None);
                                try
                                {
                                    DateTime createdDateTime = new DateTime(int.Parse(date[0]), int.Parse(date[1]), int.Parse(date[2]), int.Parse(time[0]), int.Parse(time[1]), (int)float.Parse(time[2], System.Globalization.CultureInfo.InvariantCulture));

                                    string scoreTime = string.Empty;
                                    DateTime currTime = DateTime.Now;
                                    // Only scores from today's date show "Today".
                                    if (currTime.Date != createdDateTime.Date)
                                    {
                                        // The age is counted in calendar days. For example, a
                                        // score from 10 March seen on 15 March shows "5 days ago".
                                        // "Month(s) ago" is used only when more than 30 days have
                                        // passed and the month number has gone up.
                                        int days = (currTime.Date - createdDateTime.Date).Days;
                                        if (currTime.Month - createdDateTime.Month == 1 && days > 30)
                                        {
                                            scoreTime = (currTime.Month - createdDateTime.Month).ToString() + " month ago";
                                        }
                                        else if (currTime.Month - createdDateTime.Month > 1 && days > 30)
                                        {
                                            scoreTime = (currTime.Month - createdDateTime.Month).ToString() + " months ago";
                                        }
                                        else if (days == 1)
                                        {
                                            scoreTime = days.ToString() + " day ago";
                                        }
                                        else
                                        {
                                            scoreTime = days.ToString() + " days ago";
                                        }
                                    }
                                    else
                                    {
                                        scoreTime = "Today";
                                    }
                                    GameTopScore.transform.FindChild("Time/" + i.ToString()).GetComponent<UILabel>().text = scoreTime;
                                }
                                catch (Exception e)
                                {
                                    Debug.Log(e.Message);
                                }
                                UIController.instance.GoogleTracking.LogEvent("Game", "TopScores", "Viewed", Gameid);

                            }
                            else
                            {
                                GameTopScore.transform.FindChild("Time/" + i.ToString()).GetComponent<UILabel>().text = string.Empty;
                            }
                        }
                });
            });
    }

    #region Invitations
    /// <summary>
    /// Joins the invited circle and shows it in a slot: a Family invite goes into slot 0, any other
    /// into the first invalid slot.
    /// </summary>
    public void AcceptInvite(CircleInvite mInvite)
    {
        ServiceCall.JoinCircle(mInvite.circleID, (string response) =>
        {
            Debug.Log(response);
             try
            {
                    if (response.Contains("exception"))
                    {
                        JSONObject j1 = new JSONObject(response);
                        PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                        return;
                    }
            
                    // Destroy is deferred to the end of the frame, so mInvite's fields can still
                    // be read below.
                    Destroy(mInvite.gameObject);
                    PopupManager.inst.ShowPopupWithoutOptions("Added to " + mInvite.actualCircleName + " circle");
                    if (mInvite.circleType != "Family")
                    {
                        UpdateCurrCircle();
                        currSelectedCircle.gameObject.SetActive(true);
                        currSelectedCircle.circleName = mInvite.actualCircleName;
                        currSelectedCircle.circleId = mInvite.circleID;
                        currSelectedCircle.IsValidCircle = true;
                        currSelectedCircle.UpdateName();
                    }
                    else
                    {
                        currSelectedCircle = UserCircles[0];
                        currSelectedCircle.gameObject.SetActive(true);
                        currSelectedCircle.circleName = mInvite.actualCircleName;
                        currSelectedCircle.circleId = mInvite.circleID;
                        currSelectedCircle.IsValidCircle = true;
                        currSelectedCircle.UpdateName();
                    }
                // Repositioning runs 0.1 s later so the grid is laid out after the destroyed row
                // has actually left it.
                Invoke ("RepositionInvites",.1f);
                
                    UIController.instance.GoogleTracking.LogEvent("Social", "Invitation", "Accepted", 1L);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        });
    }

    /// <summary>
    /// Removes the declined invite row and re-lays out the grid after the deferred Destroy has
    /// taken effect.
    /// </summary>
    public void DeclineInvite(CircleInvite mInvite)
    {
        ServiceCall.DeclineCircle(mInvite.circleID, (string response) =>
        {
            Debug.Log(response);
            try
            {
                    Destroy(mInvite.gameObject);
                    PopupManager.inst.ShowPopupWithoutOptions("Request Declined");
                Invoke ("RepositionInvites",.1f);
                
                    UIController.instance.GoogleTracking.LogEvent("Social", "Invitation", "Declined", 1L);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        });
    }

    void RepositionInvites()
    {
        InvitationPanelGrid.GetComponent<UIGrid>().Reposition();
    }

    /// <summary>
    /// Loads pending invites into InvitationPanelGrid. The badges are hidden as soon as the button
    /// is tapped, before the reply. OnCloseInvitationPanelPressed destroys the rows, so reopening
    /// does not duplicate them.
    /// </summary>
    public void OnInvitePressed()
    {
        ServiceCall.GetUserInvites((string result) =>
        {
            Debug.Log(result);
            try
            {
                NoInviteLabel.SetActive(false);
                OpenPanelOnly(InvitationPanel);
                JSONObject j1 = new JSONObject(result);
                if (j1.Count == 0)
                {
                    NoInviteLabel.SetActive(true);
                    return;
                }
                for (int i = 0; i < j1.Count; i++)
                {
                    GameObject mObject = NGUITools.AddChild(InvitationPanelGrid, InvitePrefab);
                    // The row label is the sender's first name, cut at the first comma and then at
                    // the first space, so "Ann Lee,x" becomes "Ann".
                    mObject.GetComponent<CircleInvite>().circleName.text = j1[i].GetField("requestedUserFirstName").str.Split(new string[] { "," },System.StringSplitOptions.None)[0].Split(new string[] { " " },System.StringSplitOptions.None)[0];
                    // The circle id is kept as its JSON text. AcceptInvite passes it to JoinCircle
                    // and stores it on the slot.
                    mObject.GetComponent<CircleInvite>().circleID = j1[i].GetField("circleId").ToString();
                    mObject.GetComponent<CircleInvite>().circleSenderFirstName = j1[i].GetField("requestedUserFirstName").str;
                    mObject.GetComponent<CircleInvite>().actualCircleName = j1[i].GetField("circleName").str.Split(new string[] { "," },System.StringSplitOptions.None)[0];
                    mObject.GetComponent<CircleInvite>().circleType = j1[i].GetField("circleType").str;
                }
                InvitationPanelGrid.GetComponent<UIGrid>().Reposition();
                UIController.instance.GoogleTracking.LogEvent("Social", "ViewInvites", "Viewed", j1.Count);
            }
            catch (Exception e)
            {
                Debug.LogError(e.Message);
            }
        });

        InsideCircleIndicator.SetActive(false);
        MyCircleInvitationIndicator.SetActive(false);
    }
    #endregion
    public void OnCloseCreateCirclePanelPressed()
    {
            CreateCirclePopup.GetComponentInChildren<UIInput>().value = string.Empty;
           ClosePanelOnly(CreateCirclePopup);   
    }

    /// <summary>
    /// Clears the invite rows before closing so the next OnInvitePressed starts from an empty grid.
    /// </summary>
    public void OnCloseInvitationPanelPressed()
    {
        for (int i = 0; i < InvitationPanelGrid.transform.childCount; i++)
        {
            Destroy(InvitationPanelGrid.transform.GetChild(i).gameObject);
        }
        ClosePanelOnly(InvitationPanel);
    }

    /// <summary>
    /// Each tap adds a new description object under ReportPanel with the tapped label's text.
    /// </summary>
    public void OnSkillPressed(GameObject sender)
    {
        string descText = sender.GetComponent<UILabel>().text;
        GameObject mObject = NGUITools.AddChild(ReportPanel, DescriptionPrefab);
        Debug.Log(descText);
        mObject.GetComponent<ContentDescription>().Set(descText);
    }

    #region AddChild
    /// <summary>
    /// Starts the three-step add-child flow of date of birth, then gender, then the account form.
    /// Only the date step is visible, and the date pickers are reset to fixed defaults.
    /// </summary>
    public void OnAddChildPressed()
    {
        OpenPanelOnly(AddChildPanel);
        AddChildDob.SetActive(true);
        AddChildDob.GetComponent<UIWidget>().alpha = 1f;
        OpenPanelOnly(AddChildDob);
        AddChildGender.SetActive(false);
        AddChildGender.GetComponent<UIWidget>().alpha = 0f;
        AddChildForm.SetActive(false);
        AddChildForm.GetComponent<UIWidget>().alpha = 0f;
        UIController.instance.DOB.SetActive(true);
        // The shared DOB picker object is detached to the scene root and switched on, and
        // DateHandler is bound to this panel's day, month and year widgets.
        UIController.instance.DOB.transform.parent = null;
        DateHandler.instance.UpdateObjects(AddChildDob.transform.FindChild("Date/Value").GetComponent<UILabel>(),
                                           AddChildDob.transform.FindChild("Month/Value").GetComponent<UILabel>(), 
                                           AddChildDob.transform.FindChild("Year/Value").GetComponent<UILabel>(),
                                           AddChildDob.transform.FindChild("Date/Value").GetComponent<UIInput>(),
                                           AddChildDob.transform.FindChild("Year/Value").GetComponent<UIInput>());
        UIController.instance.GoogleTracking.LogScreen("Add Child Screen");
        // Both the UIInput value and the UILabel text are set, because OnSetDatePressed reads the
        // day and year from the inputs and the month from the label.
        AddChildDob.transform.FindChild("Date/Value").GetComponent<UIInput>().value = "1";
        AddChildDob.transform.FindChild("Date/Value").GetComponent<UILabel>().text = "1";
        AddChildDob.transform.FindChild("Month/Value").GetComponent<UILabel>().text = "Jan";
        AddChildDob.transform.FindChild("Year/Value").GetComponent<UIInput>().value = "2010";
        AddChildDob.transform.FindChild("Year/Value").GetComponent<UILabel>().text = "2010";

    }

    /// <summary>
    /// Builds dateOfBirth and checks the age before moving to the gender step. A day or year that
    /// is not a number makes int.Parse throw.
    /// </summary>
    public void OnSetDatePressed()
    {
        string dateVal = AddChildDob.transform.FindChild("Date/Value").GetComponent<UIInput>().value;
        string monthVal =AddChildDob.transform.FindChild("Month/Value").GetComponent<UILabel>().text;
        string yearVal = AddChildDob.transform.FindChild("Year/Value").GetComponent<UIInput>().value;
       
        dateOfBirth = DateHandler.instance.getMonthIndex(monthVal).ToString() + "-" + dateVal + "-" + yearVal;
        int dateV = int.Parse(dateVal);
        // Clamping to DateHandler.instance.MaxDate keeps the DateTime constructor from throwing on
        // a day the month lacks. It is applied after dateOfBirth is built, so only the age check
        // sees it.
        if (dateV > DateHandler.instance.MaxDate)
        {
            dateV = DateHandler.instance.MaxDate;
        }
        DateTime dobDate = new DateTime(int.Parse(yearVal), DateHandler.instance.getMonthIndex(monthVal), dateV);
        // Only year numbers are compared: a difference of 19 or more is refused, and 18 passes.
        if (DateTime.Today.Year - dobDate.Year > 18)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Age should be below 18!");
            return;
        }
        ClosePanelOnly(AddChildDob);
        OpenPanelOnly(AddChildGender);
    }

    /// <summary>
    /// Each gender button stores "M" or "F" and moves on to the account form.
    /// </summary>
    public void OnMalePressed()
    {
        Gender = "M";
        ClosePanelOnly(AddChildGender);
        OpenPanelOnly(AddChildForm);
    }
    public void OnFemalePressed()
    {
        Gender = "F";
        ClosePanelOnly(AddChildGender);
        OpenPanelOnly(AddChildForm);
    }

    /// <summary>
    /// Validates the child's account form, checks availability with the service, then registers the
    /// child under the logged-in user's email, asking first if the child already has a parent
    /// email.
    /// </summary>
    public void OnAddChild()
    {
        string userName = AddChildForm.transform.FindChild("Username").GetComponent<UIInput>().value;
        string Email = AddChildForm.transform.FindChild("Email").GetComponent<UIInput>().value;
        string password = AddChildForm.transform.FindChild("Password").GetComponent<UIInput>().value;
        string ConfirmPass = AddChildForm.transform.FindChild("ConfirmPassword").GetComponent<UIInput>().value;
        string firstName = AddChildForm.transform.FindChild("FirstName").GetComponent<UIInput>().value;
        string lastName = AddChildForm.transform.FindChild("LastName").GetComponent<UIInput>().value;

        if (userName == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter username!");
            return;
        }
        // Order of checks: username present and at least 6 characters, first and last name
        // present, at least one name of 3 or more letters, email valid if entered, and a password
        // of at least 6 characters that matches its confirmation.
        if (userName.Length < 6)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Username must be atleast 6 characters!");
            return;
        }
        if (firstName.Length == 0)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter your first name!");
            return;
        }
        if (firstName.Length == 0 && lastName.Length >= 3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter your first name!");
            return;
        }
        if (lastName.Length == 0)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter your last name!");
            return;
        }
        if (firstName.Length < 3 && lastName.Length < 3)
        {
            PopupManager.inst.ShowPopupWithoutOptions("First name or Last name must be atleast 3 letters!");
            return;
        }
        if (lastName.Length < 1)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Last name must be atleast 1 letter!");
            return;
        }
        if (!UIController.instance.IsValidEmail(Email) && Email != string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Invalid email!");
            return;
        }
        if (password == string.Empty)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Please enter password!");
            return;
        }
        if (password.Length < 6)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Password must be atleast 6 characters!");
            return;
        }
        if (password != ConfirmPass)
        {
            PopupManager.inst.ShowPopupWithoutOptions("Passwords do not match!");
            return;
        }


        ServiceCall.CheckAvailability(string.Empty, password, CurrentLoggedInUser.emailID, userName, dateOfBirth, firstName, lastName, (string response) =>
        {
            Debug.LogError(response);
            // Contains is case-sensitive, so the capitalised exception names are told apart here.
            // The lowercase "exception" test then catches any other server error.
            if (response.Contains("UsernameAlreadyRegisteredException"))
            {
                PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                return;
            }
            if (response.Contains("EmailAlreadyRegisteredException"))
            {
                PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                return;
            }
            if (response.Contains("exception"))
            {
                JSONObject j1 = new JSONObject(response);
                PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                return;
            }
            JSONObject j2 = new JSONObject(response);
            // No parent email on record means the child can be registered straight away. After
            // success the form, dateOfBirth and Gender are cleared.
            if (j2.GetField("parentEmail").str == string.Empty || string.IsNullOrEmpty(j2.GetField("parentEmail").str))
            {
                ServiceCall.RegisterChild(string.Empty, password, CurrentLoggedInUser.emailID, userName, dateOfBirth, firstName, lastName, Gender, (string response1) =>
                {

                    Debug.LogError(response1);
                    if (response1.Contains("UsernameAlreadyRegisteredException"))
                    {
                        PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                        return;
                    }
                    if (response1.Contains("EmailAlreadyRegisteredException"))
                    {
                        PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                        return;
                    }
                    if (response1.Contains("exception"))
                    {
                        JSONObject _j1 = new JSONObject(response1);
                        PopupManager.inst.ShowPopupWithoutOptions(_j1["message"].str);
                        return;
                    }
                    PopupManager.inst.ShowPopupWithoutOptions("Child added successfully!");
                    ClosePanelOnly(AddChildPanel);
                    UIController.instance.GoogleTracking.LogEvent("Social", "AddChild", "ChildAdded", 1L);
                    AddChildForm.transform.FindChild("Username").GetComponent<UIInput>().value = string.Empty;
                    AddChildForm.transform.FindChild("Email").GetComponent<UIInput>().value = string.Empty;
                    AddChildForm.transform.FindChild("Password").GetComponent<UIInput>().value = string.Empty;
                    AddChildForm.transform.FindChild("ConfirmPassword").GetComponent<UIInput>().value = string.Empty;
                    AddChildForm.transform.FindChild("FirstName").GetComponent<UIInput>().value = string.Empty;
                    AddChildForm.transform.FindChild("LastName").GetComponent<UIInput>().value = string.Empty;
                    dateOfBirth = string.Empty;
                    Gender = string.Empty;
                }
                );

            }
            else
            {
                // An existing parent email is shown in a confirmation popup, and registration only
                // runs if the user accepts.
                PopupManager.inst.ShowPopupWithOptions("Child already registered with " + j2.GetField("parentEmail").str + ". Do you wish to proceed anyway?", () =>
                {
                    ServiceCall.RegisterChild(string.Empty, password, CurrentLoggedInUser.emailID, userName, dateOfBirth, firstName, lastName, Gender, (string response1) =>
                    {
                        Debug.LogError(response1);
                        if (response1.Contains("UsernameAlreadyRegisteredException"))
                        {
                            PopupManager.inst.ShowPopupWithoutOptions("Username already exists!");
                            return;
                        }
                        if (response1.Contains("EmailAlreadyRegisteredException"))
                        {
                            PopupManager.inst.ShowPopupWithoutOptions("Email already exists!");
                            return;
                        }
                        if (response1.Contains("exception"))
                        {
                            JSONObject _j1 = new JSONObject(response1);
                            PopupManager.inst.ShowPopupWithoutOptions(_j1.GetField("message").str);
                            return;
                        }
                        PopupManager.inst.ShowPopupWithoutOptions("Child added successfully!");
                        ClosePanelOnly(AddChildPanel);
                        UIController.instance.GoogleTracking.LogEvent("Social", "AddChild", "ChildAdded", 1L);
                    });
                }, null);
            }
        });
    }

    #endregion AddChild

    /// <summary>
    /// Closes the sent-invites overlay and destroys its rows so the next open rebuilds them.
    /// </summary>
    public void OnCloseSentInvites()
    {
        ClosePanelOnly(InviteListPanel);
                for (int i = 0; i < InvitelistGrid.transform.childCount; i++)
                {
                    Destroy(InvitelistGrid.transform.GetChild(i).gameObject);
                }
    }
    /// <summary>
    /// Lists invites the user has sent. The overlay opens as soon as any reply arrives.
    /// </summary>
    public void OpenInviteSentListPanel()
    {
        ServiceCall.GetSentInvites((string response) =>
        {
            OpenPanelOnly(InviteListPanel);
            Debug.Log(response);
            if (response.Contains("exception"))
            {
                JSONObject j1 = new JSONObject(response);
                PopupManager.inst.ShowPopupWithoutOptions(j1["message"].str);
                return;
            }
            JSONObject j2 = new JSONObject(response);
                List<string> names = new List<string>();
                List<string> emails = new List<string>();
                // Invites to known users list the first word of their first name. Invites by email
                // only are listed after them, tinted with a fixed colour.
                for (int i = 0; i < j2.Count; i++)
                {
                    if (!string.IsNullOrEmpty(j2[i].GetField("requestedUserFirstName").str))
                    {
                        names.Add(j2[i].GetField("requestedUserFirstName").str);
                    }
                    else
                    {
                        emails.Add(j2[i].GetField("requestedUserEmail").str);
                    }
                }
          
                for (int i = 0; i < names.Count; i++)
                {
                    GameObject mObject = NGUITools.AddChild(InvitelistGrid, InviteMemberPrefab);
                    mObject.GetComponent<CircleMember>().Name.text = names[i].Split(new string[] { " " },System.StringSplitOptions.None)[0];
                }
                for (int i = 0; i < emails.Count; i++)
                {
                    GameObject mObject = NGUITools.AddChild(InvitelistGrid, InviteMemberPrefab);
                    mObject.GetComponent<CircleMember>().Name.text = emails[i].Split(new string[] { " " },System.StringSplitOptions.None)[0];
                    mObject.GetComponent<CircleMember>().Name.color = new Color32(145, 168, 48, 255);
                }
                InvitelistGrid.GetComponent<UIGrid>().Reposition();
                UIController.instance.GoogleTracking.LogEvent("Social", "ViewInvites", "Viewed", 1L);

        });
    }

    public void OnCloseAddChild()
    {
        ClosePanelOnly(AddChildPanel);
    }
    /// <summary>
    /// Back navigation chosen by currPanel. A panel not matched below leaves the screen as it is.
    /// </summary>
    public void OnHomePressed()
    {

        if (currPanel == CircleInfo)
        {
            // From CircleInfo, OpenPanel fades CircleInfo out and brings MainCircle in, and the
            // callback makes sure CircleInfo ends inactive.
            OpenPanel(MainCircle, () =>
            {
                CircleInfo.SetActive(false);
            });
        }
        else if (currPanel == MainCircle || currPanel == MyCirclePanel)
        {
            // currPanel is switched first so the fade-out and deactivation act on MyCirclePanel
            // even when MainCircle was current.
            currPanel = MyCirclePanel;
            OpenPanel(HomeScreen, null);
        }
        else if (currPanel == MyProfilePanel)
        {
            OpenPanel(HomeScreen, null);
        }
        else if (currPanel == GameSelect || currPanel == TopScorePanel)
        {
            // Same switch for the top-score screens: TopScorePanel is faded out on the way home.
            currPanel = TopScorePanel;
            OpenPanel(HomeScreen, null);
        }
        else if (currPanel == GameTopScore)
        {
            OpenPanel(GameSelect, null);
        }
        else if(currPanel == ReportPanel)
        {
            OpenPanel(HomeScreen, null);
        }
        else if(currPanel == UIController.instance.GameSelectScreen) {
            OpenPanel(HomeScreen, null);
        }
        else if (currPanel == MainReports)
        {
            // MainReports is faded out by hand, and OpenOptionReports brings the chooser back
            // after 0.4 s.
            TweenAlpha t1 = MainReports.GetComponent<TweenAlpha>();
            t1.from = 1f;
            t1.to = 0f;
            t1.ResetToBeginning();
            t1.duration = 0.4f;
            t1.Play();
            Invoke ("OpenOptionReports",t1.duration);
        }
    }

    /// <summary>
    /// Shows the chooser again and reactivates MainReports at zero alpha, ready for the next
    /// report. Setting currPanel to ReportPanel makes the next Home go to HomeScreen.
    /// </summary>
    void OpenOptionReports()
    {
        OpenPanelOnly(OptionReport);
        MainReports.SetActive(true);
        currPanel = ReportPanel;
    }
    /// <summary>
    /// Fades currPanel out over 0.4 s, then OpenTargetPanel swaps in mPanel. While IsPressed is set
    /// the call is dropped and Callback never runs. Both panels need a TweenAlpha.
    /// </summary>
    void OpenPanel(GameObject mPanel, System.Action Callback)
    {
        if (IsPressed)
        {
            return;
        }
        IsPressed = true;
        TweenAlpha t1 = currPanel.GetComponent<TweenAlpha>();
        t1.from = 1f;
        t1.to = 0f;
        t1.ResetToBeginning();
        t1.duration = 0.4f;
        t1.Play();
        StartCoroutine(OpenTargetPanel(mPanel, t1.duration, Callback));
    }

    /// <summary>
    /// Activates and fades an overlay in over 0.4 s without touching currPanel or IsPressed.
    /// </summary>
    void OpenPanelOnly(GameObject mPanel)
    {
        mPanel.SetActive(true);
        TweenAlpha t1 = mPanel.GetComponent<TweenAlpha>();
        t1.from = 0f;
        t1.to = 1f;
        t1.duration = 0.4f;
        t1.ResetToBeginning();
        t1.Play();
    }

    /// <summary>
    /// The panel is activated first so the fade runs even if it was hidden. The coroutine runs on
    /// this component, so it still fires after the panel goes inactive, then hides the panel and
    /// clears IsPressed.
    /// </summary>
    void ClosePanelOnly(GameObject mPanel)
    {
        mPanel.SetActive(true);
        TweenAlpha t1 = mPanel.GetComponent<TweenAlpha>();
        t1.from = 1f;
        t1.to = 0f;
        t1.ResetToBeginning();
        t1.duration = 0.4f;
        t1.Play();
        StartCoroutine(DisablePanel(mPanel, t1.duration));
    }

    IEnumerator DisablePanel(GameObject mPanel, float mTime)
    {
        yield return new WaitForSeconds(mTime);
        mPanel.SetActive(false);
        IsPressed = false;
    }

    /// <summary>
    /// Order matters: the old panel is hidden, currPanel is updated, the new panel is shown and
    /// faded in, and IsPressed is cleared before Callback. This lets the callback's FindChild
    /// lookups see an active panel and start another OpenPanel.
    /// </summary>
    IEnumerator OpenTargetPanel(GameObject mPanel, float mTime, System.Action Callback)
    {
        yield return new WaitForSeconds(mTime);
        currPanel.SetActive(false);
        currPanel = mPanel;
        mPanel.SetActive(true);
        TweenAlpha t1 = mPanel.GetComponent<TweenAlpha>();
        t1.from = 0f;
        t1.to = 1f;
        t1.duration = 0.4f;
        t1.ResetToBeginning();
        t1.Play();
        IsPressed = false;
        if (Callback != null)
        {
            Callback();
        }
    }
    #region HelperAndroidMethods

    /// <summary>
    /// The album and camera pickers share one success handler and one cancel handler. OnDisable
    /// removes exactly these subscriptions, so a disabled manager gets no picker events.
    /// </summary>
    void OnEnable()
    {
        EtceteraAndroidManager.albumChooserSucceededEvent += photoChooserSucceededEvent;
        EtceteraAndroidManager.albumChooserCancelledEvent += photoChooserCancelledEvent;

        EtceteraAndroidManager.photoChooserSucceededEvent += photoChooserSucceededEvent;
        EtceteraAndroidManager.photoChooserCancelledEvent += photoChooserCancelledEvent;
    }


    void OnDisable()
    {

        EtceteraAndroidManager.albumChooserSucceededEvent -= photoChooserSucceededEvent;
        EtceteraAndroidManager.albumChooserCancelledEvent -= photoChooserCancelledEvent;

        EtceteraAndroidManager.photoChooserSucceededEvent -= photoChooserSucceededEvent;
        EtceteraAndroidManager.photoChooserCancelledEvent -= photoChooserCancelledEvent;
    }

    /// <summary>
    /// Value type: fields of CurrentLoggedInUser are changed in place through the field. Initialize
    /// empties the strings but leaves LevelData as it was.
    /// </summary>
    public struct User
    {
        public string firstName;
        public string lastName;
        public string imageUrl;
        public string dob;
        public string school;
        public string className;
        public string city;
        public string emailID;
        public string gender;
        public string username;
        public Dictionary<int, bool[]> LevelData;
        public void Initialize()
        {
            firstName = string.Empty;
            lastName = string.Empty;
            imageUrl = string.Empty;
            dob = string.Empty;
            school = string.Empty;
            className = string.Empty;
            city = string.Empty;
            emailID = string.Empty;
            gender = string.Empty;
            username = string.Empty;
        }
    }

    /// <summary>
    /// Handles a picked photo: it shows a square copy on UserImage, saves the full photo as a PNG
    /// and remembers its path under the user's first name.
    /// </summary>
    void photoChooserSucceededEvent(string imagePath, Texture2D tex)
    {
        Debug.Log("photoChooserSucceededEvent: " + imagePath);
        // Copies a square of the shorter side from the bottom-left corner. For example, a 600x800
        // photo gives a 600x600 texture. The copy goes into a new texture, so the source is never
        // changed.
        int side = Mathf.Min(tex.width, tex.height);
        Color[] temp1 = tex.GetPixels(0, 0, side, side);
        Debug.Log("size " + temp1.Length + " req size " + (side * side));
        Texture2D tx = new Texture2D(side, side);
        tx.SetPixels(0, 0, side, side, temp1);

        tx.Apply();

        UserImage.GetComponent<MeshRenderer>().materials[0].SetTexture("_MainTex", tx);
        // Each successful pick turns the image another 90 degrees on z. The x scale becomes the y
        // scale times the photo's width/height, truncated to an integer, so y = 100 with a 600x800
        // photo gives 75.
        UserImage.transform.localEulerAngles -= new Vector3(0f, 0f, 90f);
        Vector3 temp = UserImage.transform.localScale;
        temp.x = (int)(temp.y * ((float)tex.width / tex.height));
        UserImage.transform.localScale = temp;
        // The full source texture is saved, not the square copy. The file is named after the first
        // name, so picking again overwrites the same file.
        string path = SaveImageInSystem(tex, CurrentLoggedInUser.firstName);
        ClosePanelOnly(PhotoOptions);
        // The path is only added when the first name has no entry yet. Because the file name comes
        // from the same first name, an existing entry already points at the overwritten file.
        if (PlayerPrefs.HasKey("LoginUserImage"))
        {
            string userImage = PlayerPrefs.GetString("LoginUserImage");
            JSONObject json = new JSONObject(userImage);
            if (json.GetField(CurrentLoggedInUser.firstName) == null)
            {
                json.AddField(CurrentLoggedInUser.firstName, path);
            }
            PlayerPrefs.SetString("LoginUserImage", json.ToString());
        }
        else
        {
            JSONObject json = new JSONObject();
            json.AddField(CurrentLoggedInUser.firstName, path);
            PlayerPrefs.SetString("LoginUserImage", json.ToString());
        }
    }

    /// <summary>
    /// Writes the PNG bytes to persistentDataPath, replacing any existing file of that name through
    /// FileMode.Create, and returns the full path.
    /// </summary>
    private string SaveImageInSystem(Texture2D img, string fileName)
    {
        byte[] bytes = img.EncodeToPNG();
        FileStream file = File.Open(Application.persistentDataPath + "/" + fileName + ".png", FileMode.Create);
        BinaryWriter binary = new BinaryWriter(file);
        binary.Write(bytes);
        file.Close();
        return Application.persistentDataPath + "/" + fileName + ".png";
    }


    private void photoChooserCancelledEvent()
    {
        Debug.Log("photoChooserCancelledEvent");
        PopupManager.inst.ShowPopupWithoutOptions("Image not selected");
    }
    System.Collections.IEnumerator FetchPhoto(string path)
    {
        WWW www = new WWW(path);
        yield return www;
    }
    #endregion
    #region PhotoOptions
    public void OnAddPhotoPressed()
    {
        OpenPanelOnly(PhotoOptions);
    }

    /// <summary>
    /// Both prompts pass 0, 0 and a file name to the EtceteraAndroid plugin. The picked image comes
    /// back through the events subscribed in OnEnable.
    /// </summary>
    public void OnUseCameraPressed()
    {
        EtceteraAndroid.promptToTakePhoto(0, 0, "image.jpg");
    }
    public void OnUseGalleryPressed()
    {
        EtceteraAndroid.promptForPictureFromAlbum(0, 0, "albumImage.jpg");
    }
    public void OnClosePhotoOptionsPressed()
    {
        ClosePanelOnly(PhotoOptions);
    }

    #endregion

}
