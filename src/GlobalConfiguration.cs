/// <summary>
/// Game-wide settings placed in the boot scene: the lighting of each moment of the day.
/// </summary>
public class GlobalConfiguration : Singleton<GlobalConfiguration>
{
    public LightingPresetPool lightingPresetPool = new LightingPresetPool();

    protected GlobalConfiguration() { }
}
