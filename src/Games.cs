/// <summary>
/// Rows of GameController.GameAverage, by game.
/// </summary>
public enum Games
{
	TOTAL_RECALL = 2
}
