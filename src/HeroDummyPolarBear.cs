/*
 * Runs the scripted story of a trapped bear ally across one level, driven by level phase events,
 * camera focus callbacks and coroutines that wait on dialog bubbles. While enabled it listens for
 * phase changes; when its own level reaches phase 5 it enters a cinematic, focuses the camera on
 * the bear, speaks two lines, and plays its spell animation when the camera leaves. CastSkill
 * fetches an ice wall skill and spawns walls at child points of spawnPositionsGroup, hiding the
 * skill button until the static skill-finished event brings the ball back and runs a short
 * tutorial. Rescue destroys any remaining walls, then plays a fixed chat that ends by offering
 * recruitment.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.Events;

public class HeroDummyPolarBear : HeroDummy
{
    /// <summary>
    /// Each child's world position becomes one wall spawn point, read at cast time, so moving
    /// children before CastSkill changes where walls appear.
    /// </summary>
    public Transform spawnPositionsGroup;
    /// <summary>
    /// Null until CastSkill obtains an instance, which is why GetRescued and OnDisable check it
    /// first.
    /// </summary>
    private UltimateSkill_IceWall skill;

    /// <summary>
    /// Seconds between entering the emergency cinematic and asking the camera to focus on the bear.
    /// </summary>
    public float delay_cameraFocus_emergency = 3f;

    protected override void OnEnable()
    {
        base.OnEnable();
        // OnEnterPhase is static, so the matching removal in OnDisable keeps a disabled bear from
        // reacting to phase changes.
        LevelLogic.OnEnterPhase += LevelLogic_OnEnterPhase;
    }

    protected override void OnDisable()
    {
        base.OnDisable();
        LevelLogic.OnEnterPhase -= LevelLogic_OnEnterPhase;
        // CastSkillOver is called only if CastSkill actually obtained a skill.
        if (skill != null)
            skill.CastSkillOver();
    }

    public override void OnCameraFocusedAtIntro()
    {
        // Every focus listener is cleared first, so a later camera focus does not replay this
        // intro.
        cameraFocus.OnCameraFocused.RemoveAllListeners();
        Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_bear_intro, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 3f, 3.5f, DialogManager.worldCanvasSmallBubbleSize);
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimAlert());
        // From here on dialog_battle holds the afraid line instead of whatever it held before.
        dialog_battle = Singleton<TextDatabase>.Instance.dialogData.hero_bear_rescued_afraid;
    }

    public override void GetRescued()
    {
        if (skill != null && skill.IcewallList != null)
        {
            // Walks from the end so that, if a wall's death handler removes it from IcewallList,
            // entries not yet visited keep their indices.
            for(int i = skill.IcewallList.Count - 1; i >= 0; i--)
            {
                GameObject obj = skill.IcewallList[i];
                // Destroyed walls compare equal to null in Unity and are skipped.
                if (obj != null)
                {
                    ExecuteEvents.Execute<IDeath>(obj, null, (x, y) => x.OnDeath(0, true));
                }
            }
        }

        // Walls are sent OnDeath before the inherited rescue runs.
        base.GetRescued();
    }

    protected override IEnumerator GetRescuedCoroutine()
    {
        SingleInstance<PinballUtility>.Instance.StopSlowMotion();
        Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(5);
        UIDialogBubble bubble;
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat1, DialogManager.DialogBubbleStyle.lowerRight_small, DialogManager.worldCanvasSmallBubbleSize);
        // Each bubble step waits until the bubble reference turns null, meaning it was destroyed;
        // each mentor step waits until isShowing is false, so lines never overlap and play in the
        // order bear, knight, bear, mentor, mentor, knight, bear, mentor, bear.
        yield return new WaitUntil(()=>bubble == null);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData() { speaker = CharacterAvatar.FireKnight, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat2 }, isMovingIn: false, _maxWait: 999f);
        yield return new WaitWhile(()=>Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat3, DialogManager.DialogBubbleStyle.lowerRight_small, DialogManager.worldCanvasSmallBubbleSize);
        yield return new WaitUntil(() => bubble == null);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData() { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat4 }, isMovingIn: false, _maxWait: 999f);
        yield return new WaitWhile(()=>Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData() { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat9 }, isMovingIn: false, _maxWait: 999f);
        yield return new WaitWhile(() => Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData() { speaker = CharacterAvatar.FireKnight, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat5 }, isMovingIn: false, _maxWait: 999f);
        yield return new WaitWhile(()=>Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat6, DialogManager.DialogBubbleStyle.lowerRight_small, DialogManager.worldCanvasSmallBubbleSize);
        yield return new WaitUntil(() => bubble == null);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData() { speaker = CharacterAvatar.Mentor, content = Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat7 }, isMovingIn: false, _maxWait: 999f);
        yield return new WaitWhile(()=>Singleton<UIGlobalCanvas>.Instance.uiMentor.isShowing);
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_bear_chat8, DialogManager.DialogBubbleStyle.lowerRight_small, DialogManager.worldCanvasSmallBubbleSize);
        yield return new WaitUntil(() => bubble == null);
        // One extra frame passes after the last bubble is gone before the recruit button appears.
        yield return null;
        // Recruitment is offered only after the whole chat has finished.
        SingleInstance<BattleUILogic>.Instance.ShowRecruitButton(hero);
    }

    IEnumerator CameraFocusAtEmergency()
    {
        // The bear's emergency starts by masking the screen and leaving slow motion and strategy
        // mode before the camera moves.
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, false);
        SingleInstance<BattleController>.Instance.ExitSlowMotionAndStrategyMode();
        yield return new WaitForSeconds(delay_cameraFocus_emergency);
        cameraFocus.enabled = true;
        cameraFocus.FocusOnThisObject();
        // Both handlers are added here and each removes its own event's listeners when it fires,
        // so each runs once per emergency.
        cameraFocus.OnCameraFocused.AddListener(OnCameraFocusedAtEmergency);
        cameraFocus.OnCameraDefocused.AddListener(OnCameraDefocusedAtEmergency);
    }

    void OnCameraFocusedAtEmergency()
    {
        cameraFocus.OnCameraFocused.RemoveAllListeners();
        // Speech starts only after the camera has reached the bear.
        StartCoroutine(SpeakOnEmergency());
    }

    IEnumerator SpeakOnEmergency()
    {
        UIDialogBubble bubble;
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_bear_emergency1, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 1.5f, 1.7f, DialogManager.worldCanvasSmallBubbleSize);
        yield return new WaitUntil(() => bubble == null);
        // The second line is not awaited; the coroutine ends once it is shown.
        bubble = Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_bear_emergency2, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 1.5f, 1.7f, DialogManager.worldCanvasSmallBubbleSize);
    }

    void OnCameraDefocusedAtEmergency()
    {
        SingleInstance<BattleController>.Instance.EnterCinematic(MovieMaskStyle.normal, true);
        cameraFocus.OnCameraDefocused.RemoveAllListeners();

        // The spell animation plays only after the camera has moved off the bear.
        ExecuteEvents.Execute<CharacterAnim>(gameObject, null, (x, y) => x.OnAnimSpell(0f, 1f, true));
    }

    public override void CastSkill()
    {
        // If no skill comes back or spawnPositionsGroup is unset, nothing else here runs: no
        // walls, the button stays as it was and no finish handler is added.
        skill = (UltimateSkill_IceWall)Singleton<SkillPool>.Instance.GetSkillLogicInstance(typeof(UltimateSkill_IceWall).ToString(), transform, 1);
        if (skill != null && spawnPositionsGroup != null)
        {
            // Example: a group with three children yields three positions in child order, one per
            // wall.
            List<Vector3> sPs = new List<Vector3>(spawnPositionsGroup.childCount);
            for (int i = 0; i < spawnPositionsGroup.childCount; i++)
                sPs.Add(spawnPositionsGroup.GetChild(i).position);

            skill.SetActive(true);
            skill.SetSpawnPositions(sPs);
            // Stays hidden until SkillOverCoroutine ends.
            SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = true;
            StartCoroutine(skill.SpawnWall());
            // OnSkillFinished is static and fires for every ultimate skill, hence the type check
            // in the handler.
            UltimateSkill.OnSkillFinished += HandleOnCastSkillOver;
            SingleInstance<BattleController>.Instance.ExitCinematic();
        }
    }

    void HandleOnCastSkillOver(UltimateSkill skill)
    {
        // The parameter hides the field; only an ice wall finish continues.
        if (skill is UltimateSkill_IceWall)
            base.StartCoroutine(SkillOverCoroutine());
    }

    IEnumerator SkillOverCoroutine()
    {
        // StartCoroutine runs this line before returning, so the handler is removed at once and a
        // second ice wall finish cannot start another copy.
        UltimateSkill.OnSkillFinished -= HandleOnCastSkillOver;

        yield return null;
        // The main ball is brought back before the tutorial asks the player to shoot it into the
        // walls.
        SingleInstance<BattleController>.Instance.RetrieveBall(SingleInstance<BattleController>.Instance.MainBall, true, true);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.SetPositions(6);
        Singleton<UIGlobalCanvas>.Instance.uiMentor.InGameSay(new SingleDialogData() { content = Singleton<TextDatabase>.Instance.dialogData.tutorial_changeBall_shootBallIntoIcewall, speaker = CharacterAvatar.IceBear, leftRight = LeftRight.right }, isMovingIn: false, _maxWait: 999f);
        // Holds the tutorial until the player leaves strategy mode.
        yield return new WaitWhile(() => SingleInstance<BattleController>.Instance.InStrategyMode);
        UIDialogBubble bubble = Singleton<DialogManager>.Instance.FirstHeroFastDialog(Singleton<TextDatabase>.Instance.dialogData.rescue_bear_burn, 0.1f, 2f);
        yield return new WaitUntil(() => bubble == null);
        Singleton<DialogManager>.Instance.ShowDialogInWorldCanvas(transform.position, dialogPositionOffset, Singleton<TextDatabase>.Instance.dialogData.rescue_bear_good, DialogManager.DialogBubbleStyle.lowerRight_small, UIDialogBubble.Style.typing, 2f, 3f, 1f);        
        // Brings back the skill button hidden in CastSkill.
        SingleInstance<BattleUILogic>.Instance.battleButtonSkill.forceHidden = false;
    }

    void LevelLogic_OnEnterPhase(LevelLogic stage, int phase)
    {
        // Phase events from every level arrive here; only this bear's level and phase 5 start the
        // emergency.
        if (stage.LevelID == LevelID)
        {
            if (phase == 5)
            {
                // stopActionInBattle is set before the cinematic coroutine starts.
                stopActionInBattle = true;
                StartCoroutine(CameraFocusAtEmergency());
            }
        }
    }
}
