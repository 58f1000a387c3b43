/*
 * Value ranges: a TimeSpan range whose bounds of zero or less count as open, an int range that
 * rejects min above max when built, and a float range with clamping and random picks. Two float
 * subclasses add either a bias flag passed to Bias.Generate or a multiplier plus a stored value.
 */
using System;
using Assets.Scripts.WorldData.Templates.Misc;
using Dalrolin.Core;

public class MinMaxTimespan
{
    public TimeSpan Min { get; private set; }
    public TimeSpan Max { get; private set; }

    public TimeSpan Range => Max - Min;

    public MinMaxTimespan(TimeSpan min, TimeSpan max)
    {
        Min = min;
        Max = max;
    }
    
    /// <summary>
    /// A bound of zero or less switches that side off, so with Min 0 and Max 5 minutes a negative
    /// value still counts as in range.
    /// </summary>
    public bool IsInRange(TimeSpan val)
    {
        if (Min > TimeSpan.Zero && val < Min)
            return false;
        if (Max > TimeSpan.Zero && val > Max)
            return false;

        return true;
    }

    public override string ToString()
    {
        return "min=" + Min + " | max=" + Max;
    }
}

public class MinMaxInt
{
    public int Min { get; set; }
    public int Max { get; set; }

    public int Range => Max - Min;

    public MinMaxInt(int min, int max)
    {
        Min = min;
        Max = max;
        // The check runs only here; the public setters can later leave Min above Max.
        if (Min > Max)
            throw new Exception("Can't create MinMaxInt: min is greater than max");
    }

    public override string ToString()
    {
        return "min=" + Min + " | max=" + Max;
    }

    public bool IsValueInRange(int value)
    {
        return value >= Min && value <= Max;
    }

    public int ComputeValueBetween()
    {
        // When Min equals Max the random call is skipped and Min is returned directly.
        return Min != Max ? Rng.Range(Min, Max + 1) : Min;
    }

    public int Clamp(int val)
    {
        return Maths.Clamp(val, Min, Max);
    }
}

public class MinMax
{
    public MinMax(float min, float max)
    {
        Min = min;
        Max = max;
    }

    public float Min { get; set; }
    public float Max { get; set; }

    public float Range => Max - Min;
    
    public bool IsBetween(float value)
    {
        return value >= Min && value <= Max;
    }
    
    public virtual float ComputeValue()
    {
        return Min != Max ? Rng.Range(Min, Max) : Min;
    }

    public float Clamp(float val)
    {
        if (val < Min) return Min;
        if (val > Max) return Max;
        return val;
    }

    public override string ToString()
    {
        return "Min = " + Min + "; Max = " + Max;
    }
}

public class BiasedMinMax : MinMax
{
    public BiasedMinMax(int min, int max, Bias.Flags bias) : base(min, max)
    {
        Min = min;
        Max = max;
        Flag = bias;
    }

    public Bias.Flags Flag { get; private set; }

    public float GenerateValue()
    {
        return Bias.Generate(Flag, Min, Max);
    }
}

public class MinMaxRange : MinMax
{
    public MinMaxRange(float min, float max) : base(min, max)
    {
        Min = min;
        Max = max;
    }

    public float Stored => _stored;
    private float _stored;

    public float Multiplier
    {
        get => _multiplier;
        set => _multiplier = value;
    }

    private float _multiplier = 1f;

    /// <summary>
    /// Same pick as the base method, but scaled by Multiplier, which starts at 1: with Min 2, Max 4
    /// and Multiplier 0.5, a draw of 3 returns 1.5.
    /// </summary>
    public override float ComputeValue()
    {
        var val = 0f;
        if (Min == Max)
            val = Min;
        else
            val = Rng.Range(Min, Max);
        
        return val * _multiplier;
    }

    public void StoreValue(float toStore)
    {
        _stored = toStore;
    }
}
