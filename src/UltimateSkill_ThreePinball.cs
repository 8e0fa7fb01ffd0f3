/*
 * Puts every hero's ball into play at once for a timed period. CastSkillBegan starts
 * SummonThreeBallsCoroutine, which waits for the caster's ball to touch the ground, frees all the
 * balls and drops the others from above the stage; casting again while active extends the timer.
 * When the timer runs out, CastSkillOver restores each ball's retrieve and disappear flags and
 * removes every ball except the current hero's. From level 4, combo handlers add a bonus combo
 * point as the combo climbs.
 */
using System.Collections;
using UnityEngine;

public class UltimateSkill_ThreePinball : UltimateSkill
{
    [Header("Three Pinball")]
    public int durationIncrement = 2;

    [Header("Combo Adder")]
    public bool doAddMoreCombo;
    private int addComboThreshold;
    private int lastCombo;

    public override int Level
    {
        get
        {
            return base.Level;
        }

        set
        {
            base.Level = value;

            // Adds onto duration rather than recomputing it, so each assignment adds again; level
            // 3 with an increment of 2 adds 4.
            duration += (level - 1) * durationIncrement;

            // The threshold is 2 at level 4 and 1 from level 5 up.
            if (level >= 4)
            {
                doAddMoreCombo = true;

                if (level < 5)
                {
                    addComboThreshold = 2;
                }

                else
                {
                    addComboThreshold = 1;
                }
            }
        }
    }

    /// <summary>
    /// Unsubscribing here keeps the static ComboManager events from calling into a disabled object.
    /// </summary>
    private void OnDisable()
    {
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
        ComboManager.OnComboStop -= ComboManager_OnComboStop;
    }

    public override void CastSkillBegan(GameObject target, Vector3 position)
    {
        if (!isActive)
        {
            base.CastSkillBegan(target, position);

            StartCoroutine(SummonThreeBallsCoroutine(owner));

            if (doAddMoreCombo)
            {
                ComboManager.OnComboAdded += ComboManager_OnComboAdded;
                ComboManager.OnComboStop += ComboManager_OnComboStop;
            }
        }

        else
        {
            // A repeat cast while active adds duration to the running timer instead of restarting
            // it.
            timer += duration;
        }
    }

    protected override IEnumerator SkillCoroutine()
    {
        timer = Duration;

        yield return new WaitUntil(() =>
        {
            if (timer < 0)
            {
                return true;
            }

            timer -= Time.deltaTime;

            return false;
        });

        CastSkillOver();
    }


    public override void CastSkillOver()
    {
        if (isActive)
        {
            base.CastSkillOver();

            if (doAddMoreCombo)
            {
                ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
                ComboManager.OnComboStop -= ComboManager_OnComboStop;
            }

            HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;

            for (int i = 0; i < heroSequence.heros.Count; i++)
            {
                Hero hero = heroSequence.heros[i];

                PinballGameLogic pinballLogic = hero.MyGameObject.GetComponent<HeroLogic>().MyBall;
                pinballLogic.retrieveWhenOutOfBound = true;
                pinballLogic.disappearWhenSwithHero = true;

                // Balls other than the current hero's are removed, leaving one in play.
                if (pinballLogic != heroSequence.CurrentHeroLogic.MyBall)
                {
                    pinballLogic.OnDisappear();
                }
            }
        }
    }

    private IEnumerator SummonThreeBallsCoroutine(Character sender)
    {
        HeroSequence heroSequence = Singleton<GlobalGameController>.Instance.CurrentPlayer.heroSequence;


        PinballGameLogic myPinballGameLogic = sender.MyGameObject.GetComponent<HeroLogic>().MyBall;
        PinballPhysicalLogic myPinballPhysicLogic = myPinballGameLogic.GetComponent<PinballPhysicalLogic>();

        // Waits until the caster's ball is on the ground before releasing the others.
        yield return new WaitUntil(() =>
        {
            return myPinballPhysicLogic.IsOnGround;
        });





        for (int i = 0; i < heroSequence.heros.Count; i++)
        {
            Hero hero = heroSequence.heros[i];

            PinballGameLogic pinball = hero.MyGameObject.GetComponent<HeroLogic>().MyBall;
            pinball.transform.SetParent(null);
            pinball.retrieveWhenOutOfBound = false;
            pinball.disappearWhenSwithHero = false;

            if (hero != sender)
            {
                GameObject pinballGameObject = pinball.gameObject;

                pinballGameObject.SetActive(true);

                // With no parent, localPosition is the world position: 12 units above the stage
                // centre plus a random offset of length 2. OnShoot is called and the velocity is
                // then zeroed, so each extra ball starts from rest.
                pinballGameObject.transform.localPosition = SingleInstance<BattleController>.Instance.CurrentStage.StageCenter + Vector3.up * 12f +
                    Random.onUnitSphere * 2f;

                PinballPhysicalLogic logic = pinballGameObject.GetComponent<PinballPhysicalLogic>();
                logic.OnShoot();

                logic.MyRigidBody.velocity = Vector3.zero;
            }
        }

        // The caster's ball becomes the main ball.
        SingleInstance<BattleController>.Instance.MainBall = myPinballGameLogic;
    }

    private void ComboManager_OnComboStop(int currentCombo)
    {
        lastCombo = 0;
    }

    private void ComboManager_OnComboAdded(int currentCombo)
    {
        // The bonus fires once the combo has climbed the threshold past lastCombo. With threshold
        // 2 starting from 0, combo 2 adds a point and sets lastCombo to 3, so the next bonus needs
        // combo 5; a stopped combo resets lastCombo to 0.
        if (currentCombo - lastCombo >= addComboThreshold)
        {
            lastCombo = currentCombo + 1;

            SingleInstance<BattleController>.Instance.comboManager.AddCombo(1);
        }
    }

}
