using UnityEngine;

/// <summary>
/// A line of floating text shown over a character through its InfoQueue.
/// </summary>
public class BattleInfo
{
    public string text;
    public Color color;
    public float size;

    public BattleInfo(string text, Color color, float size = 55f)
    {
        this.text = text;
        this.color = color;
        this.size = size;
    }
}
