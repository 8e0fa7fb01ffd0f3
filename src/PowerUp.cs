using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Base of a hero's power-up carried by the ball (satellite drones, tail, harass, vampire, ...).
/// Its definition (Attributes) comes from the PowerupPool by genre; each tier of it holds string
/// parameters the subclasses parse. OnEnter attaches it to a ball and OnExit takes it off.
/// </summary>
public class PowerUp : MonoBehaviour, IActive
{
    public enum Genre
    {
        none,
        satellite,
        tail,
        harass,
        vampire,
    }

    /// <summary>
    /// Parameters of one tier, as the power-up database holds them. param1 is a comma-separated
    /// list of values read through getParamAttributeBetween.
    /// </summary>
    [Serializable]
    public class TierAttribute
    {
        public string param1 = "";
        public string param2 = "";
        public string param3 = "";
        public string param4 = "";
    }

    [Serializable]
    public class Attributes
    {
        public static Attributes Empty = new Attributes();

        public Genre genre;
        public string name = "";
        public ElementType elementType;
        public int maxTier = 1;
        public bool isAvailableToPlayer;
        public List<TierAttribute> tiers = new List<TierAttribute>();
    }

    public Genre genre;

    protected Attributes myAttributes;
    protected PinballGameLogic ball;
    protected int currentTier = 1;
    protected int level = 1;
    bool isActive;

    /// <summary>
    /// The definition of this genre, read from the PowerupPool on first use after Awake.
    /// </summary>
    public Attributes MyAttributes
    {
        get
        {
            if (myAttributes == null)
                myAttributes = Singleton<PowerupPool>.Instance.getPowerup(genre);
            return myAttributes;
        }
    }
    public int Tier { get { return currentTier; } }
    public int Level { get { return level; } }
    public bool IsActivated { get { return isActive; } }

    protected virtual void Awake()
    {
        myAttributes = null;
        currentTier = 1;
    }

    public virtual void SetActive(bool active)
    {
        isActive = active;
    }

    public virtual void OnEnter(PinballGameLogic pinball)
    {
        ball = pinball;
        SetActive(true);
    }

    public virtual void OnExit(PinballGameLogic pinball)
    {
        SetActive(false);
        if (ball == pinball)
            ball = null;
    }

    public virtual void setTierAndLevel(int tier, int level)
    {
        this.level = level;
        SetTier(tier);
    }

    /// <summary>
    /// Tiers run from 1 to the definition's maxTier.
    /// </summary>
    public virtual void SetTier(int _tier)
    {
        currentTier = Mathf.Clamp(_tier, 1, Mathf.Max(1, MyAttributes.maxTier));
    }

    /// <summary>
    /// The parameters of the current tier; an empty set when the definition has none for it.
    /// </summary>
    public TierAttribute GetCurrentTierAttribute
    {
        get
        {
            int id = currentTier - 1;
            if (id >= 0 && id < MyAttributes.tiers.Count)
                return MyAttributes.tiers[id];
            return new TierAttribute();
        }
    }

    /// <summary>
    /// The index-th value of the current tier's param1 list; an integer value when isFloat is
    /// false (a float is rounded). Empty when there is no such value.
    /// </summary>
    public string getParamAttributeBetween(int index, bool isFloat)
    {
        string[] values = GetCurrentTierAttribute.param1.Split(',');
        if (index < 0 || index >= values.Length)
            return "";
        string value = values[index].Trim();
        float number;
        if (!isFloat && float.TryParse(value, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out number))
            return Mathf.RoundToInt(number).ToString();
        return value;
    }
}
