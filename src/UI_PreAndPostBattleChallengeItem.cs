using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A row of the elite objectives, before the battle (prebattle panel) and after it: the elite
/// win itself, or a challenge with its condition; a mark shows the star already won, and after the
/// battle the challenge's progress.
/// </summary>
public class UI_PreAndPostBattleChallengeItem : MonoBehaviour
{
    public Text titleText;
    public Text conditionText;
    public GameObject doneMark;

    /// <summary>
    /// The elite win; marked done when the level's elite star is won.
    /// </summary>
    public void SetElite(LevelPointProgressData progress)
    {
        titleText.text = Singleton<TextDatabase>.Instance.uielementData.prefix_elite;
        conditionText.text = Singleton<TextDatabase>.Instance.uielementData.itemInElite;
        doneMark.SetActive(progress != null && progress.e > 0);
    }

    /// <summary>
    /// A challenge; marked done when the level's challenge star is won.
    /// </summary>
    public void SetObjective(LevelChallenge challenge, LevelPointProgressData progress)
    {
        titleText.text = challenge.ChallengeName;
        conditionText.text = challenge.GetCondition();
        doneMark.SetActive(progress != null && progress.c > 0);
    }

    /// <summary>
    /// A challenge after the battle, with its progress; marked done on success.
    /// </summary>
    public void SetPostbattleState(LevelChallenge challenge)
    {
        titleText.text = challenge.ChallengeName;
        conditionText.text = challenge.GetProgressInfo();
        doneMark.SetActive(challenge.state == LevelChallenge.State.success);
    }
}
