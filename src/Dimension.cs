/*
 * Describes one scored skill as an enum value, its name and four per-level weights, and converts
 * between spaced labels and enum indexes. GetDimension turns a name such as "eyeMovement" into
 * "Eye Movement", which GetDimensionID maps back to 7.
 */
using UnityEngine;

public class Dimension {

    public string Name;
    public decimal[] LevelPercentages;

    public enum Dimensions
    {
        AccuratePerformance,
        AssociatingIdeas,
        AttentionSpan,
        ConcentrationSkills,
        DecisionMaking,
        EideticImagery,
        EvaluativeThinking,
        EyeMovement,
        FingerDexterity,
        LearningAbility,
        LogicalThinking,
        MemorisingObjects,
        ObjectIdentification,
        ParallelProcessing,
        PlanningAbility,
        ReadingAbility,
        SemanticMemory,
        SerialProcessing,
        TemporaryMemory,
        UnderstandingInstructions
    }

    public Dimension.Dimensions CurrentDimension;

    public Dimension(Dimension.Dimensions _dimension, decimal[] _levelPercentages)
    {
        CurrentDimension = _dimension;
        Name = _dimension.ToString();
        LevelPercentages = _levelPercentages;
    }

    public static string GetDimension(string dim)
    {
	
        int UpperCaseIndex = -1;
        for (int i = 0; i < dim.Length; i++)
        {
            // Any character below '`' counts as the split point, which covers capitals but also
            // digits, spaces and underscores. Only the first one splits, and an input starting
            // with a capital gives an empty prefix and a leading space.
            if (dim[i] < '`')
            {
                UpperCaseIndex = i;
				break;
            }
        }
		
		if (UpperCaseIndex == -1) {
			return dim;
		}
		
        string nameCash = dim.Substring(0, UpperCaseIndex);
        string abilityCash = dim.Substring(UpperCaseIndex, dim.Length - UpperCaseIndex);

        string name = string.Empty;
        for (int i = 0; i < nameCash.Length; i++)
        {
            name += i == 0 ? char.ToUpper(nameCash[i]) : nameCash[i];
        }

        return (name + " " + abilityCash);
    }
    public static int GetDimensionID(string dim)
    {
        for (int i = 0; i < 20; i++)
        {
            // Spaces are stripped and the first enum name containing the rest wins,
            // case-sensitively, so "Memory" returns 16 and an empty string returns 0. The bound 20
            // must match the enum's member count.
            if (((Dimensions)i).ToString().Contains(dim.Replace(" ", string.Empty)))
                return i;
        }
        return -1;
    }
}
