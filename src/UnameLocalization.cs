using System;

/// <summary>
/// Names a level challenge's value for the text of the challenge, with its default value.
/// </summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property, AllowMultiple = true)]
public class UnameLocalization : Attribute
{
    public string name;
    public string defaultValue;

    public UnameLocalization(string name, string defaultValue)
    {
        this.name = name;
        this.defaultValue = defaultValue;
    }
}
