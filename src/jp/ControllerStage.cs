namespace jp.valtalin.minihero
{
    /// <summary>
    /// Which side of a battle the server exchanges are for.
    /// </summary>
    public enum ControllerStage
    {
        none,
        prebattle,
        postbattle
    }
}
