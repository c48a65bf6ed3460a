using UnityEngine;

/// <summary>
/// Level manager for unlocking and initiating each game level within GameScene
/// </summary>
public class LevelManager : MonoBehaviour
{
	public Level[] currentLevels;

	public static LevelManager instance;

	public string currentGameName = string.Empty;

	
	void Awake ()
	{
		instance = this;
	}

	// Use this for initialization
	void Start ()
	{
		currentLevels = GetComponentsInChildren<Level> ();
	
	}
	
	/// <summary>
	/// Initiates the level.
	/// </summary>
	/// <param name="mLevel">M level.</param>
	public void InitiateLevel (Level mLevel)
	{
		GameController.instance.LoadLevel (mLevel);
		
	}

	/// <summary>
	/// On back pressed.
	/// </summary>
	public void OnBackPressed()
	{
		GameController.instance.ExitGame();
	}

	public Level[] Levels;
	/// <summary>
	/// Updates the levels.
	/// </summary>
	/// <param name="GameID">Game I.</param>
	public void UpdateLevels (int GameID)
	{
		// Each level flag is true when unlocked; the array must be at least as long as Levels.
		bool[] levelInfo = ProfileUIManager.instance.CurrentLoggedInUser.LevelData [GameID];
		for (int i = 0; i < Levels.Length; i++) {
			Debug.LogError (levelInfo [i]);
			Levels [i].isLocked = !levelInfo [i];
			Levels [i].UpdateLock ();
		}
	}

	/// <summary>
	/// Unlocks the level.
	/// </summary>
	/// <param name="GameID">Game I.</param>
	/// <param name="LevelID">Level I.</param>
	public void UnlockLevel(int GameID, int LevelID)
	{
		bool[] levelInfo = ProfileUIManager.instance.CurrentLoggedInUser.LevelData [GameID];
		// LevelID counts from 1, so level 1 is index 0. The user's stored data changes here as
		// well as the tile.
		levelInfo [LevelID - 1] = true;
		Levels [LevelID - 1].isLocked = false;
		Levels [LevelID - 1].UpdateLock ();
	}
}
