using UnityEngine;

/// <summary>
/// Plain base + leveled stat. minValue is not applied here, only in CustomAttribute.CurrentValue.
/// </summary>
public class BaseStat
{
    #region Fields
    /** The base value before modifying.
      * And the other value contributing for leveled value. */
    protected float baseValue;

    /** The value contributed by leveled */
    protected float leveledValue;

    /** The min value of the calculated base stat. */
    public float minValue = -99999f;
    #endregion

    #region Constructor
    public BaseStat()
    {
        baseValue = 0f;
    }

    public BaseStat(float _baseValue)
    {
        baseValue = _baseValue;
    }
    #endregion

    #region Get/Set
    public float BaseValue
    {
        get { return baseValue; }
        set { baseValue = value; }
    }

    public float LeveledValue
    {
        get { return leveledValue; }
        set { leveledValue = value; }
    }

    /** override this value if you then persist some method to modify the base value */
    public virtual float CurrentValue
    {
        get { return baseValue + leveledValue; }
    }
    #endregion
}
