using System.Collections;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// A hero met in a level before the player owns it: it speaks when the camera first comes to it
/// and every speakInterval seconds while its level is played (until its battle action stops), can
/// cast its skill, and once rescued offers itself for recruitment.
/// </summary>
public class HeroDummy : MonoBehaviour, ILevelID
{
    public int heroID;
    public Vector3 dialogPositionOffset = new Vector3(0f, 2.5f, 0f);
    public FocusPropCinematic cameraFocus;
    public float speakInterval = 8f;

    /// <summary>
    /// The line the hero says in battle.
    /// </summary>
    protected string dialog_battle;
    protected Hero hero;
    protected bool stopActionInBattle;
    float nextSpeakTime;

    public int LevelID { get; set; }

    protected virtual void OnEnable()
    {
        if (cameraFocus == null)
            cameraFocus = GetComponent<FocusPropCinematic>();
        hero = Singleton<HeroPool>.Instance.GetHero(heroID);
        cameraFocus.OnCameraFocused.AddListener(OnCameraFocusedAtIntro);
    }

    protected virtual void OnDisable()
    {
        cameraFocus.OnCameraFocused.RemoveListener(OnCameraFocusedAtIntro);
        StopAllCoroutines();
    }

    protected virtual void Update()
    {
        if (stopActionInBattle || string.IsNullOrEmpty(dialog_battle) || Time.time < nextSpeakTime
            || SingleInstance<BattleController>.Instance.CurrentStageId != LevelID)
            return;
        nextSpeakTime = Time.time + speakInterval;
        Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, dialog_battle, DialogManager.DialogBubbleStyle.lowerRight_small, DialogManager.worldCanvasSmallBubbleSize);
    }

    public virtual void OnCameraFocusedAtIntro()
    {
        cameraFocus.OnCameraFocused.RemoveListener(OnCameraFocusedAtIntro);
        // The first battle line comes right away.
        nextSpeakTime = 0f;
    }

    public virtual void GetRescued()
    {
        StartCoroutine(GetRescuedCoroutine());
    }

    /// <summary>
    /// Offers the hero for recruitment once the rescue animation had a frame to start.
    /// </summary>
    protected virtual IEnumerator GetRescuedCoroutine()
    {
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimIdle(IdleAnimWay.normal));
        yield return null;
        SingleInstance<BattleUILogic>.Instance.ShowRecruitButton(hero);
    }

    /// <summary>
    /// Plays the hero's spell.
    /// </summary>
    public virtual void CastSkill()
    {
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(0f, 1f, true));
    }
}
