using UnityEngine;

/// <summary>
/// Holds one leaderboard row's labels: rank, circle name and score.
/// </summary>
public class LeaderboardMember : MonoBehaviour
{
	public UILabel Rank;
	public UILabel Name;
	public UILabel Score;

	public void SetName(int rank, string name, string score)
	{
		Rank.text = rank.ToString();
		Name.text = name;
		Score.text = score;
	}
}
