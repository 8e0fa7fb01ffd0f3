/*
 * Moves a slime along a path when it has one and otherwise wanders straight ahead, turning away
 * from obstacles and from the edge of the stage's main zone. Update halts it whenever it is
 * inactive, fainted, stimulated, crawling or globally paused.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class OozeMove : BasicCharacterMove {

    void Update () {
        if (!isActivated || !IsMovable || faintable.InFaint || stimulatable.IsStimulated ||
            SingleInstance<BattleController>.Instance.PauseZombieBehavior || crawl.isCrawling) {
            // Clearing isMoving also ends a running wander loop on its next pass. The isMoving
            // guard stops a second coroutine from starting.
            isMoving = false;
            obstacleDetector.enabled = false;
            return;
        } else
            obstacleDetector.enabled = true;

        if (currentPath != null) {
            if (!isMoving) {
                StartCoroutine (MoveAlongPathCoroutine ());
            }
        } else {
            if (!isMoving) {
                StartCoroutine (WanderCoroutine ());
            }
        }

    }

    protected override void CalculateLocalAvoidanceDirection () {
        avoidanceRotDirection = CustomMethods.RandomSignValue ();
    }

    protected override IEnumerator WanderCoroutine () {
        if (isMoving) {
            yield break;
        }
        isMoving = true;
        characterAnim.OnAnimWalk (WalkAnimWay.normal);
        while (isMoving) {
            // The point 4 units ahead must lie inside MainZone, so the slime turns before it
            // reaches the edge.
            var leadingPosition = transform.forward * 4f + transform.position;
            if (!obstacleDetector.obstacleAhead && Rect2D.ContainsPosition (SingleInstance<BattleController>.Instance.CurrentStage.MainZone, leadingPosition)) {
                Move (transform.forward);
            } else {
                LocalAvoidance ();
            }

            yield return null;
        }
        isMoving = false;
    }
}
