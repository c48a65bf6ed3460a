/*
 * Shows the end-of-level screen: UpdateLevelEnd fills in the game name, counts and score, fades
 * the panel in and stores a callback that OnContinuePressed runs after fading out.
 * OnReportsPressed requests per-skill percentages through ServiceCall, ranks them, picks a badge
 * texture per skill and swaps the main panel for the report panel; OnReportsBackPressed swaps
 * back. canPress lets Continue fire once per showing, and post holds the share text until Continue
 * clears it.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

public class LevelEndManager : MonoBehaviour
{
	public UILabel GameHeading;
	public UILabel LevelHeading;
	public UILabel Correct;
	public UILabel Incorrect;
	public UILabel Score;
	public int GameID;

	public GameObject ReportSection;
	public GameObject badgedescription;
	public GameObject Loader;
	public static LevelEndManager instance;

	public TweenAlpha reportPanel;
	public TweenAlpha mainPanel;

	private System.Action CurrentActionCall;
	public Texture Level1;
	public Texture Level2;
	public Texture Level3;
	public Texture Level4;
	public Texture Level5;

	public UITexture[] SkillBadge;
	public UILabel[] SkillName;

	private string post = string.Empty;

	public UILabel ReplayContinue;
	public GameObject[] Dashes;
	public bool canPress;
	private int currLevelNo;
	private int currCorrCount;
	void Awake ()
	{
		instance = this;
	}

	public void OnSkillPressed(GameObject sender)
	{
		string name = sender.GetComponent<UILabel>().text;
		GameObject _description = NGUITools.AddChild(this.gameObject, ProfileUIManager.instance.DescriptionPrefab);
		_description.GetComponent<ContentDescription>().Set(name);
	}


	public void UpdateLevelEnd (int GameID, int LevelNumber, int correct, int incorrect, int score, bool hasClearedLevel, bool isgreen, System.Action callback)
	{
		Debug.LogError("Game id received "+GameID);
		TweenAlpha alpha=GetComponent<TweenAlpha>();
		alpha.from=0;
		alpha.to=1;
		alpha.ResetToBeginning();
		alpha.duration=0.5f;
		alpha.delay=1f;
		alpha.Play();
		// Continue stays blocked until EnableActions runs, alpha.duration seconds after this call.
		canPress = false;

		currLevelNo = LevelNumber;
		currCorrCount = correct;
		this.GameID = GameID;

		// An ID other than 1 to 4 leaves the heading from the previous showing in place.
		if (GameID == 1) {
			GameHeading.text = "Spot Me";
		} else if (GameID == 2) {
			GameHeading.text = "Which Way";
		}else if (GameID == 3) {
			GameHeading.text = "Total Recall";
		}else if (GameID == 4) {
			GameHeading.text = "Shappy";
		}

		CurrentActionCall = callback;

		ReplayContinue.text = hasClearedLevel ? "Continue" : "Replay";

		LevelHeading.text = "Level " + LevelNumber;
		Correct.text = correct.ToString ();
		Incorrect.text = incorrect.ToString ();

		Loader.SetActive (true);
		ReportSection.SetActive (false);
		//update score

		Score.text = score.ToString ();

		if (isgreen)
			Score.color = Color.green;
		else
			Score.color = Color.white;

		SetBadges ();


		// Built after GameHeading is set, because it reads the heading text back.
		post = GameHeading.text + " : " + "\nLevel " + LevelNumber + "\n Score " + score;

		Invoke ("EnableActions", alpha.duration);
		
	}

	void EnableActions ()
	{
		canPress = true;
	}
	/// <summary>
	/// Undoes the hidden badges and shown dashes that a zero value left from an earlier report;
	/// Dashes must be at least as long as SkillBadge.
	/// </summary>
	public void SetBadges()
	{
		for (int i = 0; i < SkillBadge.Length; i++) {
			Dashes [i].SetActive (false);
			SkillBadge [i].gameObject.SetActive (true);
		}
	}

	public void OnContinuePressed ()
	{
		// Clearing canPress first makes any further press a no-op until the next UpdateLevelEnd
		// and its timer.
		if (!canPress)
			return;
		canPress = false;

		TweenAlpha alpha = GetComponent<TweenAlpha>();
		alpha.from=1;
		alpha.to=0;
		alpha.ResetToBeginning();
		alpha.delay=0;
		alpha.Play();

		Invoke ("CallCallback", alpha.duration);
		post = string.Empty;
		
		
	}

	void CallCallback ()
	{
		CurrentActionCall ();
	}
	public void shareOnFacebook(){
		if(post == string.Empty)
			return;
		
		SocialNetwork.instance.ShareOnFacebook (post);
	}

	public void openbadgedescription(){
		
		TweenAlpha alpha=badgedescription.GetComponent<TweenAlpha>();
		alpha.from=0;
		alpha.to=1;
		alpha.ResetToBeginning();
		
		alpha.Play();
	}

	public void OnReportsPressed ()
	{
		ServiceCall.GetLevelPercentage (this.GameID.ToString (), currLevelNo.ToString (), currCorrCount.ToString (), delegate(string res) {
			Loader.SetActive (false);
			ReportSection.SetActive (true);
			JSONObject jsonObj = new JSONObject (res);

			Dictionary<string,float>  _dictionary=new Dictionary<string, float>();
			
			for (int i = 0; i < jsonObj.Count; i++)
			{
				// Each value is scaled by 100, so 0.65 becomes 65; parsing uses the invariant
				// culture so a dot decimal reads the same on every device. Add throws if two keys
				// give the same dimension name.
				_dictionary.Add(Dimension.GetDimension(jsonObj.keys[i]), float.Parse(jsonObj[i].ToString(), System.Globalization.CultureInfo.InvariantCulture) * 100);
			}

			List<KeyValuePair<string,float>> _list = new List<KeyValuePair<string, float>> ();
			// Sorted high to low, so slot 0 shows the strongest skill; the response needs at least
			// SkillName.Length entries.
			_list = _dictionary.OrderByDescending (x => x.Value).ToList ();

			for (int i = 0; i < SkillName.Length; i++) {
				SkillName [i].text = _list [i].Key;
				// Bands include their upper edge: 65 falls in (60, 80] and gets Level4, exactly 80
				// also gets Level4, and anything at or below 20, including 0, gets Level1.
				if (_list [i].Value > 80) {
					SkillBadge [i].mainTexture = Level5;
				} else {
					if (_list [i].Value <= 80 && _list [i].Value > 60) {
						SkillBadge [i].mainTexture = Level4;
					} else {
						if (_list [i].Value <= 60 && _list [i].Value > 40) {
							SkillBadge [i].mainTexture = Level3;
						} else {
							if (_list [i].Value <= 40 && _list [i].Value > 20) {
								SkillBadge [i].mainTexture = Level2;
							} else {
								SkillBadge [i].mainTexture = Level1;
							}
						}
					}
				}
				// A zero score hides the badge and shows a dash in its place.
				if(_list [i].Value == 0f)
				{
					Dashes[i].SetActive(true);
					SkillBadge [i].gameObject.SetActive(false);
				}
	        }
			mainPanel.from = 1;
			mainPanel.to = 0;
			mainPanel.ResetToBeginning ();
			mainPanel.Play ();
			Invoke ("OpenReports", mainPanel.duration);
		});
	}



	void OpenReports ()
	{
		reportPanel.from = 0;
		reportPanel.to = 1;
		reportPanel.ResetToBeginning ();
		reportPanel.Play ();
	}

	public void OnReportsBackPressed ()
	{
		reportPanel.from = 1;
		reportPanel.to = 0;
		reportPanel.ResetToBeginning ();
		reportPanel.Play ();

		// Waits mainPanel.duration, not reportPanel.duration, before fading the main panel back
		// in.
		Invoke("OpenMain", mainPanel.duration);
	}

	void OpenMain ()
	{
		mainPanel.from = 0;
		mainPanel.to = 1;
		mainPanel.ResetToBeginning ();
		mainPanel.Play ();
	}
}
