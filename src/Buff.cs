using System;
using UnityEngine;

/// <summary>
/// A costume's lasting effect on the battle. CreateBuff makes the Buff_ class named by the type
/// ("CoinMaker" or "Buff_CoinMaker") and initialises it from its data; Run starts it on its owner
/// and Stop ends it.
/// </summary>
public abstract class Buff
{
    protected string buffType = string.Empty;

    /// <summary>
    /// Null when no buff class has that name or its data does not initialise it.
    /// </summary>
    public static Buff CreateBuff(string type, string data)
    {
        if (string.IsNullOrEmpty(type))
            return null;
        string className = type.StartsWith("Buff_") ? type : "Buff_" + type;
        Type buffClass = typeof(Buff).Assembly.GetType(className);
        if (buffClass == null || !typeof(Buff).IsAssignableFrom(buffClass) || buffClass.IsAbstract)
            return null;
        Buff buff = (Buff)Activator.CreateInstance(buffClass);
        buff.buffType = className.Substring("Buff_".Length);
        if (!buff.Init(data))
            return null;
        return buff;
    }

    public abstract bool Init(string data);
    public abstract void Run(GameObject buffOwner);
    public abstract void Stop();

    public virtual string GetDescription()
    {
        return buffType;
    }
}
