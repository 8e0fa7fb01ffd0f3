using UnityEngine;

/// <summary>
/// The buff of a costume without one: it does nothing and has no description.
/// </summary>
public class Buff_None : Buff
{
    public override bool Init(string data)
    {
        return true;
    }

    public override void Run(GameObject buffOwner)
    {
    }

    public override void Stop()
    {
    }
}
