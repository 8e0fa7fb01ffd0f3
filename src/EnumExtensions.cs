using System;

public static class EnumExtensions
{
    /// <summary>
    /// Parses an enum value by name, ignoring case. On failure result keeps the current value.
    /// </summary>
    public static bool TryParseEnum<T>(this T current, string value, out T result) where T : struct
    {
        if (!string.IsNullOrEmpty(value) && Enum.TryParse(value, true, out result) && Enum.IsDefined(typeof(T), result))
        {
            return true;
        }
        result = current;
        return false;
    }
}
