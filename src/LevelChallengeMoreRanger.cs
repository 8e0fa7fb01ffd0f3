/*
 * Sets the moreRanger keyword in KeywordPool to true while the challenge tracks and back to false
 * when tracking stops.
 */
using UnityEngine;
using UnityEngine.EventSystems;
public class LevelChallengeMoreRanger : LevelChallengeMod
{
    #region Public fields
    /// <summary>
    /// Public constant, so the same key string can be used wherever the keyword is looked up.
    /// </summary>
    public const string keyword_moreRanger = "kw_moreRanger";
    #endregion Public fields

    #region Constructor

    public LevelChallengeMoreRanger() : base()
    {
        type = Type.moreRanger;
    }

    #endregion Constructor

    #region Public methods
    public override void StartTracking()
    {
        base.StartTracking();

        Singleton<KeywordPool>.Instance.SetKeyword(keyword_moreRanger, true);

    }

    public override void StopTracking()
    {
        base.StopTracking();

        Singleton<KeywordPool>.Instance.SetKeyword(keyword_moreRanger, false);
    }


    #endregion Public methods

}
