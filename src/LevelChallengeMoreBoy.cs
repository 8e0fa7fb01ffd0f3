/*
 * Sets the moreBoy keyword in KeywordPool to true while the challenge tracks and back to false
 * when tracking stops.
 */
using UnityEngine;

public class LevelChallengeMoreBoy : LevelChallengeMod
{
    #region Public fields
    /// <summary>
    /// Public constant, so the same key string can be used wherever the keyword is looked up.
    /// </summary>
    public const string keyword_moreBoy = "kw_moreBoy";
    #endregion Public fields

    #region Constructor

    public LevelChallengeMoreBoy() : base()
    {
        type = Type.moreBoy;
    }

    #endregion Constructor

    #region Public methods
    public override void StartTracking()
    {
        base.StartTracking();

        Singleton<KeywordPool>.Instance.SetKeyword(keyword_moreBoy, true);

    }

    public override void StopTracking()
    {
        base.StopTracking();

        Singleton<KeywordPool>.Instance.SetKeyword(keyword_moreBoy, false);
    }


    #endregion Public methods

}
