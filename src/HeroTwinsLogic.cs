/*
 * Manages the twin hero's doll, which is created in the battle scene. The doll eases down to the
 * vice stand point to enter the ship and back to 22 units above it to leave. isDollEnteredShip
 * pairs entering with leaving, so repeated calls do nothing. The doll enters during the ultimate
 * cast and when this hero's clone ball spawns while the right slot is empty. It leaves when that
 * clone disappears, when the skill ends or when the hero exits the ship.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

public class HeroTwinsLogic : HeroLogic
{
    public GameObject doll_prefab;

    private GameObject doll_instance;
    public float doll_apear_time = 1.5f;
    public float doll_disappear_time = 0.5f;

    private Vector3 doll_preparePoint
    {
        get
        {
            return SingleInstance<BattleController>.Instance.Ship.viceHeroStandPoint.position + Vector3.up * 22;
        }
    }

    public GameObject Doll
    {
        get
        {
            return doll_instance;
        }
    }

    private bool isDollEnteredShip = false;
    public bool canDollEnterShip = true;

    private BallModifier_Clone ballModTwin;

    protected override void Awake()
    {
        base.Awake();
        
        if (GlobalGameController.currentScene == "BattleScene" && doll_prefab != null && doll_instance == null)
        {
            // The doll starts 22 units above the world origin, and the null check stops a second
            // copy being created.
            doll_instance = Instantiate(doll_prefab, Vector3.zero + Vector3.up * 22, doll_prefab.transform.rotation);
        }
    }

    public override void SetActive(bool active)
    {
        base.SetActive(active);
        
        if (active && doll_instance != null)
        {
            // Activating the hero reparents the doll under the vice stand point; SetParent keeps
            // its world position by default, so it does not move.
            doll_instance.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.viceHeroStandPoint);
        }
    }

    public override void ExitShip()
    {
        base.ExitShip();
        DollExitShip();
    }

    public void DollEnterShip()
    {
        // canDollEnterShip blocks entering only; leaving is still possible.
        if (!canDollEnterShip)
        {
            return;
        }
        if (!isDollEnteredShip && doll_instance != null)
        {
            isDollEnteredShip = true;
            ExecuteEvents.Execute<CharacterAnim>(doll_instance, null, (x,y) => x.OnAnimAlert());
            doll_instance.transform.SetParent(SingleInstance<BattleController>.Instance.Ship.viceHeroStandPoint);
            // The doll is turned 180 degrees about the vertical axis and eased to the stand point
            // over doll_apear_time seconds, 1.5 by default.
            doll_instance.transform.rotation = Quaternion.Euler(Vector3.up * 180);
            doll_instance.GetComponent<MoveToAnimation>().MoveTo(SingleInstance<BattleController>.Instance.Ship.viceHeroStandPoint.position, doll_apear_time, EaseType.none);
        }   
    }

    public void DollExitShip()
    {
        if (isDollEnteredShip && doll_instance != null)
        {
            isDollEnteredShip = false;
            // Leaving eases to the point 22 units above the vice stand point over
            // doll_disappear_time, 0.5 seconds by default.
            doll_instance.GetComponent<MoveToAnimation>().MoveTo(doll_preparePoint, doll_disappear_time, EaseType.none);
        }
    }

    protected override IEnumerator InitBallModifier(PinballGameLogic _pinball)
    {
        yield return StartCoroutine(base.InitBallModifier(_pinball));
        if (GlobalGameController.currentScene == "BattleScene")
        {
            if (pinball != null)
            {
                // ballModTwin is set only if the ball's modifier is a BallModifier_Clone;
                // otherwise it stays null and both clone handlers do nothing.
                if (pinball.m_Modifier != null && pinball.m_Modifier is BallModifier_Clone)
                {
                    ballModTwin = (BallModifier_Clone)pinball.m_Modifier;
                }
                pinball.delegateOnCloneBallSpawned += delegateOnCloneBallSpawned;
                pinball.delegateOnCloneBallDisappear += delegateOnCloneBallDisappear;
            }

            if (doll_instance != null)
            {
                CostumeHandler ch = doll_instance.GetComponent<CostumeHandler>();
                if (ch != null)
                {
                    StartCoroutine(ch.EquipCostume(hero.Costume));
                }
            }
        }
    }

    private void delegateOnCloneBallSpawned(PinballGameLogic ball, PinballGameLogic clone)
    {   
        // Only a clone spawned from this hero's own ball counts, and only while the right slot is
        // empty.
        if (ballModTwin != null && ballModTwin.MyBall == ball && SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier == null)
        {
            DollEnterShip();
        }
    }

    private void delegateOnCloneBallDisappear(PinballGameLogic ball, PinballGameLogic clone)
    {
        // Here the clone's GameObject is matched against the modifier's CloneBall, rather than the
        // source ball as on spawn.
        if (ballModTwin != null && ballModTwin.CloneBall == clone.gameObject && SingleInstance<BattleController>.Instance.Ship.RightSlotOccupier == null)
        {
            DollExitShip();
        }
    }
}
