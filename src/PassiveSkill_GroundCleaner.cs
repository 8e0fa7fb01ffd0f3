/*
 * Once the battle has begun, this listens for ground surfaces setting their timer. Ooze surfaces
 * have their timer set by a percentage that falls with level. From level 4, oil and water surfaces
 * get a percentage above one. Disabling only removes the listener.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class PassiveSkill_GroundCleaner : PassiveSkill
{
    float speedDownFactor
    {
        get
        {
            if(level < 4)
            {
                // Level 1 gives 0.6, level 2 gives 0.5 and level 3 gives 0.4. Level 4 and above
                // give 0.3.
                return 0.7f - 0.1f * level;
            }

            return 0.3f;
        }
    }


    float speedUpFactor
    {
        get
        {
            // This is only read when the level is above 3. Levels above 5 fall through to 1, which
            // applies a percentage of one.
            if (level == 4)
            {
                return 1.1f;
            }
            else if (level == 5)
            {
                return 1.2f;
            }

            return 1f;
        }
    }
    void OnEnable()
    {
        StartCoroutine(delayStart());
    }

    void OnDisable()
    {
        GroundSurfaceObject.OnGroundSurfaceSetTimer -= OnGroundSurfaceEnable;
    }

    IEnumerator delayStart()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);

        GroundSurfaceObject.OnGroundSurfaceSetTimer += OnGroundSurfaceEnable;
    }

    private void OnGroundSurfaceEnable(GroundSurfaceObject surface)
    {
        if(surface is GroundSurfaceOozePoison || surface is GroundSurfaceOozeSlow)
        {
            surface.SetTimerByPercentage(speedDownFactor);
        }
        else if(level > 3)
        {
            if(surface is GroundSurfaceOil || surface is GroundSurfaceWater)
            {
                surface.SetTimerByPercentage(speedUpFactor);
            }
        }
    }
}
