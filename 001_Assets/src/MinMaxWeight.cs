/*
 * Weighted count rules built on MinMax. MinMaxWeight adds an integer weight, MinMaxWeightChance
 * adds a probability roll, and DistributionRule decides from a running count whether a rule is
 * done. RuleFulfilment takes its total weight from a rule, and RuleModifier holds three scale
 * factors that default to 1.
 */
using Dalrolin.Core;

public class RuleFulfilment
{
    public int TotalCount { get; set; }
    public int TotalWeight { get; set; }

    public RuleFulfilment(DistributionRule r)
    {
        TotalWeight = r.Weight;
    }
}

public class RuleModifier
{
    public float MaxMod = 1;
    public float MinMod = 1;
    public float WeightMod = 1;

    public RuleModifier(float minMod, float maxMod, float weightMod)
    {
        MinMod = minMod;
        MaxMod = maxMod;
        WeightMod = weightMod;
    }
}

public class MinMaxWeight : MinMax
{
    public MinMaxWeight(int min, int max, int weight) : base(min, max)
    {
        Weight = weight;
    }

    public int Weight { get; set; }

    public override string ToString()
    {
        return base.ToString() + "; Weight = " + Weight;
    }
}

public class MinMaxWeightChance : MinMaxWeight
{
    public MinMaxWeightChance(float chance, int min, int max, int weight) : base(min, max, weight)
    {
        Chance = chance;
    }

    public float Chance { get; set; }

    public bool IsMandatory => Min > 0;

    public override string ToString()
    {
        return base.ToString() + "; chance = " + Chance.ToString("P2");
    }

    /// <summary>
    /// Succeeds when Chance exceeds the draw; with the parameterless overload, a Chance of 0.25
    /// succeeds on draws below 0.25.
    /// </summary>
    public bool Roll(float lower, float upper)
    {
        return Chance > Rng.Range(lower, upper);
    }

    public bool Roll()
    {
        return Roll(0f, 1f);
    }
}

public class DistributionRule : MinMaxWeight
{
    public DistributionRule(int min, int max, int weight) : base(min, max, weight)
    {
        Min = min;
        Max = max;
        Weight = weight;
    }

    public bool IsMandatory => Min > 0;
    
    /// <summary>
    /// Weight 0 is satisfied for any count. Otherwise the result is true only when Max is positive
    /// and count has reached Max: Min 2, Max 5 gives false at 3 and true at 5, and Min 0, Max 0 is
    /// never satisfied.
    /// </summary>
    public bool Satisfied(int count)
    {
        if (Weight == 0)
            return true;

        if (Min == 0 && Max > 0 && count >= Max)
            return true;
        if (Min == 0 && Max == 0)
            return false;

        if (Max > 0 && count >= Max) return true;
        
        if (Min > 0 && count >= Min && Max == 0) return false;
        if (Min > 0 && Max > 0 && count >= Min && count >= Max) return true;

        return false;
    }
}
