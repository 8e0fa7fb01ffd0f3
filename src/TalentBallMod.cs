/*
 * Base for ball-modifier talents. Clear calls Die with null, so every override of Die has to
 * accept a null modifier.
 */
using UnityEngine;

public class TalentBallMod : Talent {

    #region Working Process
    public virtual void Start(BallModifier ballMod) { }
    public virtual void Update(BallModifier ballMod) { }
    public virtual void Die(BallModifier ballMod) { }
    public override void Clear()
    {
        base.Clear();
        Die(null);
    }
    #endregion
}
