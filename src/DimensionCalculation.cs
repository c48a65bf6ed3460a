/*
 * Scores a player's skills for four mini-games. Each game has a table listing all 20 Dimensions
 * once, with weights for levels 1 to 4, and GetTargetDimension picks the table by GameID.
 * GetLevelPercentage turns one level's score and click counts into a percentage per skill.
 * GetGamePercentage averages the four levels' score ratios using those weights. Both return a
 * dictionary keyed by enum name, so a row's position in a table does not change which weights
 * apply to it.
 */
using System.Collections.Generic;
using UnityEngine;

public class DimensionCalculation
{
    // these LevelPercentages are out of 100% to represent each Dimensions
    // Mini game 1 - Balloon Pop
    private Dimension[] Game1Dimensions;

    // Mini games 2 - Bubble pop
    private Dimension[] Game2Dimensions;

    // Mini game 3 - Fish game
    private Dimension[] Game3Dimensions;

    // Mini game 4 - Falling Stars
    private Dimension[] Game4Dimensions;

    /// <summary>
    /// Builds the tables once per instance. In GetGamePercentage the weights only matter relative
    /// to each other, and GetLevelPercentage only checks whether a level's weight is zero. A
    /// Dimension repeated within one table would make the scoring methods' dictionary Add throw on
    /// the duplicate key.
    /// </summary>
    public DimensionCalculation()
    {
        // Index j of each array is the weight for level j+1. All-zero rows such as AttentionSpan
        // score 0 in both methods.
        Game1Dimensions = new Dimension[]
        {
            new Dimension(Dimension.Dimensions.AccuratePerformance, new decimal[]{3,3,3,3}),
            new Dimension(Dimension.Dimensions.AssociatingIdeas, new decimal[]{20,23,27,30}),
            new Dimension(Dimension.Dimensions.AttentionSpan, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ConcentrationSkills, new decimal[]{3,3,3,3}),
            new Dimension(Dimension.Dimensions.DecisionMaking, new decimal[]{5,5,5,5}),
            new Dimension(Dimension.Dimensions.EideticImagery, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.EvaluativeThinking, new decimal[]{5,5,5,5}),
            new Dimension(Dimension.Dimensions.EyeMovement, new decimal[]{5,8,12,15}),
            new Dimension(Dimension.Dimensions.FingerDexterity, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.LearningAbility, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.LogicalThinking, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.MemorisingObjects, new decimal[]{6,9,12,15}),
            new Dimension(Dimension.Dimensions.ParallelProcessing, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.PlanningAbility, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.SerialProcessing, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.TemporaryMemory, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.UnderstandingInstructions, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ObjectIdentification, new decimal[]{6,9,12,15}),
            new Dimension(Dimension.Dimensions.ReadingAbility, new decimal[]{6,9,12,15}),
            new Dimension(Dimension.Dimensions.SemanticMemory, new decimal[]{6,9,12,15})
        };

        // Unlike game 1, AccuratePerformance weights rise by level here. That only affects
        // GetGamePercentage, since GetLevelPercentage scores that skill from clicks alone.
        Game2Dimensions = new Dimension[]
        {
            new Dimension(Dimension.Dimensions.AccuratePerformance, new decimal[]{3,5,7,10}),
            new Dimension(Dimension.Dimensions.AssociatingIdeas, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.AttentionSpan, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ConcentrationSkills, new decimal[]{3,5,7,10}),
            new Dimension(Dimension.Dimensions.DecisionMaking, new decimal[]{5,8,11,14}),
            new Dimension(Dimension.Dimensions.EideticImagery, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.EvaluativeThinking, new decimal[]{6,9,12,15}),
            new Dimension(Dimension.Dimensions.EyeMovement, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.FingerDexterity, new decimal[]{5,7,10,12}),
            new Dimension(Dimension.Dimensions.LearningAbility, new decimal[]{8,11,14,17}),
            new Dimension(Dimension.Dimensions.LogicalThinking, new decimal[]{8,11,14,17}),
            new Dimension(Dimension.Dimensions.MemorisingObjects, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ObjectIdentification, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ParallelProcessing, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ReadingAbility, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.PlanningAbility, new decimal[]{20,23,27,30}),
            new Dimension(Dimension.Dimensions.SemanticMemory, new decimal[]{10,13,16,19}),
            new Dimension(Dimension.Dimensions.SerialProcessing, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.TemporaryMemory, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.UnderstandingInstructions, new decimal[]{20,23,27,30})
        };

        // Only nine skills carry weight in game 3: AccuratePerformance, AttentionSpan,
        // ConcentrationSkills, DecisionMaking, EyeMovement, FingerDexterity, ReadingAbility,
        // SerialProcessing and TemporaryMemory.
        Game3Dimensions = new Dimension[]
        {
            new Dimension(Dimension.Dimensions.AccuratePerformance, new decimal[]{5,8,11,14}),
            new Dimension(Dimension.Dimensions.AssociatingIdeas, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.AttentionSpan, new decimal[]{8,11,14,17}),
            new Dimension(Dimension.Dimensions.ConcentrationSkills, new decimal[]{5,8,11,14}),
            new Dimension(Dimension.Dimensions.DecisionMaking, new decimal[]{6,9,12,15}),
            new Dimension(Dimension.Dimensions.EideticImagery, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.EvaluativeThinking, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.EyeMovement, new decimal[]{10,13,17,20}),
            new Dimension(Dimension.Dimensions.FingerDexterity, new decimal[]{5,7,9,12}),
            new Dimension(Dimension.Dimensions.LearningAbility, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.LogicalThinking, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.MemorisingObjects, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ObjectIdentification, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ParallelProcessing, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.PlanningAbility, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ReadingAbility, new decimal[]{10,13,16,19}),
            new Dimension(Dimension.Dimensions.SemanticMemory, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.SerialProcessing, new decimal[]{20,23,27,30}),
            new Dimension(Dimension.Dimensions.TemporaryMemory, new decimal[]{6,9,12,15}),
            new Dimension(Dimension.Dimensions.UnderstandingInstructions, new decimal[]{0,0,0,0}),
        };

        // This is also the table GetTargetDimension returns for any GameID other than 1, 2 or 3.
        // Its last two rows are out of enum order, which is harmless because results are keyed by
        // name.
        Game4Dimensions = new Dimension[]
        {
            new Dimension(Dimension.Dimensions.AccuratePerformance, new decimal[]{3,5,7,10}),
            new Dimension(Dimension.Dimensions.AssociatingIdeas, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.AttentionSpan, new decimal[]{8,11,14,17}),
            new Dimension(Dimension.Dimensions.ConcentrationSkills, new decimal[]{3,5,7,10}),
            new Dimension(Dimension.Dimensions.DecisionMaking, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.EideticImagery, new decimal[]{20,23,27,30}),
            new Dimension(Dimension.Dimensions.EvaluativeThinking, new decimal[]{5,8,11,14}),
            new Dimension(Dimension.Dimensions.EyeMovement, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.FingerDexterity, new decimal[]{5,7,9,12}),
            new Dimension(Dimension.Dimensions.LearningAbility, new decimal[]{8,11,14,17}),
            new Dimension(Dimension.Dimensions.LogicalThinking, new decimal[]{8,11,14,17}),
            new Dimension(Dimension.Dimensions.MemorisingObjects, new decimal[]{10,13,16,19}),
            new Dimension(Dimension.Dimensions.ObjectIdentification, new decimal[]{10,13,16,19}),
            new Dimension(Dimension.Dimensions.ParallelProcessing, new decimal[]{20,23,27,30}),
            new Dimension(Dimension.Dimensions.PlanningAbility, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.ReadingAbility, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.SemanticMemory, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.SerialProcessing, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.UnderstandingInstructions, new decimal[]{0,0,0,0}),
            new Dimension(Dimension.Dimensions.TemporaryMemory, new decimal[]{10,13,16,19})
        };

    }

    #region get multiple dimension percentage of a level
    /// <summary>
    /// Scores a single level. LevelID is 1-based and must be 1 to 4 because it indexes the
    /// four-element weight arrays, so other values throw IndexOutOfRangeException. A zero
    /// LevelTopScore throws DivideByZeroException, and so does a zero TotalClicks for
    /// AccuratePerformance.
    /// </summary>
    public Dictionary<string, decimal> GetLevelPercentage(int GameID, int LevelID, int Score, int LevelTopScore, int correctClicks, int TotalClicks)
    {
        Dimension[] dims = GetTargetDimension(GameID);
        Dictionary<string, decimal> returnDims = new Dictionary<string, decimal>();

        for (int i = 0; i < dims.Length; i++)
        {
            decimal result = new decimal(0);
            if (dims[i].CurrentDimension == Dimension.Dimensions.AccuratePerformance)
            {
                // Accuracy ignores the level weight, so 18 correct out of 24 clicks gives 75.
                // Casting to decimal first avoids integer division, which would truncate any ratio
                // below 1 to 0.
                result = (decimal)correctClicks / TotalClicks * 100;
            }
            else
            {
                // Other skills get the plain score ratio when the level's weight is non-zero and 0
                // otherwise; the size of the weight is never used. Game 1, level 2, Score 40 of
                // 50: EyeMovement (weight 8) gets 80 and AttentionSpan (weight 0) gets 0. A Score
                // above LevelTopScore gives more than 100.
                result = (((((decimal)Score / LevelTopScore)) * (dims[i].LevelPercentages[LevelID-1] == 0 ? 0 : 1)) * 100);
            }
            // Keys are enum names without spaces, such as "EyeMovement", which
            // Dimension.GetDimensionID maps back to 7.
            returnDims.Add(dims[i].CurrentDimension.ToString(), result);
        }
        return returnDims;
    }
	#endregion get multiple dimension percentage of a level
	
    #region get multiple dimension percentage of a whole game
    /// <summary>
    /// Scores a whole game. Score and LevelTopScore must each hold at least four entries, one per
    /// level in order, and only the first four are read. Every LevelTopScore entry must be
    /// non-zero, because it is divided for every skill, even skills whose weights are all zero.
    /// </summary>
    public Dictionary<string, decimal> GetGamePercentage(int GameID, int[] Score, int[] LevelTopScore)
    {
        Dimension[] dims = GetTargetDimension(GameID);
        Dictionary<string, decimal> returnDims = new Dictionary<string, decimal>();

        for (int i = 0; i < dims.Length; i++)
        {
            decimal result = new decimal(0);
            decimal totalLevelPercentages = new decimal(0);
            // AccuratePerformance takes the same weighted score average as the other skills here,
            // since this method receives no click counts.
            if (dims[i].CurrentDimension == Dimension.Dimensions.AccuratePerformance)
            {
                for(int j=0; j<4;j++){
                    // Each level's score ratio is scaled by that level's weight for the skill.
                    // Game 1 EyeMovement has weights 5, 8, 12, 15 (sum 40); ratios 1, 0.5, 1, 0.5
                    // give 5 + 4 + 12 + 7.5 = 28.5, and 28.5 / 40 * 100 = 71.25.
                    result += ((decimal)Score[j] / LevelTopScore[j])*dims[i].LevelPercentages[j];
                    totalLevelPercentages+=dims[i].LevelPercentages[j];
                }
                // Dividing by the weight sum keeps the result on a 0 to 100 scale when every Score
                // is at most its LevelTopScore. A skill no level weighs comes out 0.
                result = totalLevelPercentages == 0 ? 0 : (result / totalLevelPercentages)*100;
            }
            else
            {
                for(int j=0; j<4;j++){
                    // A level whose weight is 0 adds nothing to either sum, so its score has no
                    // effect on that skill.
                    result += ((decimal)Score[j] / LevelTopScore[j])*dims[i].LevelPercentages[j];
                    totalLevelPercentages+=dims[i].LevelPercentages[j];
                }
                result = totalLevelPercentages == 0 ? 0 : (result / totalLevelPercentages)*100;
            }
            // These keys match those of GetLevelPercentage, so per-level and per-game results for
            // one skill can be paired by key.
            returnDims.Add(dims[i].CurrentDimension.ToString(), result);
        }
        return returnDims;
    }
	#endregion

    /// <summary>
    /// Returns the stored array itself, so changes a caller makes to its Dimensions or
    /// LevelPercentages carry into later calls on this instance. Any GameID outside 1 to 3,
    /// including 0 or negatives, selects game 4.
    /// </summary>
    Dimension[] GetTargetDimension(int GameID)
    {
        if (GameID == 1) return Game1Dimensions;
        else if (GameID == 2) return Game2Dimensions;
        else if (GameID == 3) return Game3Dimensions;
        else return Game4Dimensions;
    }
}
