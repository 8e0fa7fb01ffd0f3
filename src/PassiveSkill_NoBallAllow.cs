/*
 * Turns the ship's save-ball zone into a shockwave on a cooldown. Once the battle has begun, the
 * zone is shown and its ball-hit event triggers a wave. The wave hides the zone and starts the
 * cooldown that brings it back. It also launches the ball along -z, with its collider briefly made
 * a trigger, and pushes nearby colliders on the given layer back for a fraction of a second.
 */
using System.Collections;
using UnityEngine;

public class PassiveSkill_NoBallAllow : PassiveSkill
{
    public LayerMask layerMask;
    /// <summary>
    /// Reused buffer; at most 50 colliders are pushed per wave.
    /// </summary>
    Collider[] zombies = new Collider[50];
    public ParticleSystem waveFx;

    bool isActivated = true;

    public AudioClip audio_wave;
    public AudioClip audio_wave2;

    public bool testNoCD = false;

    private float radius
    {
        get
        {
            // Level 1 gives 13 and level 5 gives 25.
            return 10 + 3 * level;
        }
    }

    private float cooldown
    {
        get
        {
            // Test switch that removes the cooldown.
            if(testNoCD)
            {
                return 0;
            }
            // Seconds between waves: level 1 waits 21 and level 5 waits 9.
            return 24 - 3 * level;
        }
    }

    private float startSize
    {
        get
        {
            return 4 + 0.6f * level;
        }
    }

    private Vector3 pushForce
    {
        get
        {
            // Points along -z; level 1 gives 120000. The ball gets 1% of this once, while zombies
            // get the full value on every frame of the push.
            return Vector3.back * (100000 + 20000 * level);
        }
    }
    private void OnEnable()
    {
        isActivated = true;
        StartCoroutine(DelayStart());
	}

	private void OnDisable()
    {
        if(SingleInstance<BattleController>.Instance != null)
        {
            SingleInstance<BattleController>.Instance.Ship.saveBallZone.onSaveBallZoneHitBall -= GenerateWave;
            DeactivateZone();
        }
	}

	void GenerateWave()
    {
        // Hits during the cooldown are ignored.
        if (isActivated == false)
            return;

        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_wave, false);
        AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_FX, audio_wave2, false);

        DeactivateZone();
        StartCoroutine(EnterCoolDown());
        // Started on the BattleController rather than on this component.
        SingleInstance<BattleController>.Instance.StartCoroutine(PushOut());
    }

    System.Collections.IEnumerator DelayStart()
    {
        yield return new WaitUntil(() => SingleInstance<BattleController>.Instance.IsBattleBegan);
        ActivateZone();
        SingleInstance<BattleController>.Instance.Ship.saveBallZone.onSaveBallZoneHitBall += GenerateWave;
    }

    IEnumerator EnterCoolDown()
    {
        isActivated = false;
        yield return new WaitForSeconds(cooldown);
        ActivateZone();
        isActivated = true;
    }

    IEnumerator PushOut()
    {
        Collider pushedBallCollider = SingleInstance<BattleController>.Instance.MainBall.GetComponent<Collider>();
        // The ball passes through colliders for 0.3 seconds while it is launched from a
        // standstill.
        pushedBallCollider.isTrigger = true;
        SingleInstance<BattleController>.Instance.MainBall.GetComponent<Rigidbody>().velocity = Vector3.zero;
        SingleInstance<BattleController>.Instance.MainBall.GetComponent<Rigidbody>().AddForce(pushForce * 0.01f);

        
        waveFx.transform.position = SingleInstance<BattleController>.Instance.Ship.saveBallZone.transform.position;
        ParticleSystem.MainModule waveFxMain = waveFx.main;
        waveFxMain.startSize = startSize;
        waveFx.Play();
        StartCoroutine(PushOutZombies());
        yield return new WaitForSeconds(0.3f);
        // The ball may have been destroyed during the wait.
        if(pushedBallCollider != null)
        {
            pushedBallCollider.isTrigger = false;
        }        
    }

    IEnumerator PushOutZombies()
    {
        // The overlap is taken once, and the same set is pushed every frame.
        int zombieAmount = Physics.OverlapSphereNonAlloc(SingleInstance<BattleController>.Instance.Ship.saveBallZone.transform.position, radius, zombies, layerMask);
        // Runs for targetFrameRate × 0.4 frames, e.g. 24 frames at 60.
        for (int j = 0; j < Application.targetFrameRate * 0.4f; j++)
        {
            for (int i = 0; i < zombieAmount; i++)
            {
		        if(zombies[i].attachedRigidbody!=null)
                {
                    zombies[i].attachedRigidbody.AddForce(pushForce);
                }                
            }
            yield return null;
        }
    }

    private void ActivateZone()
    {
        SingleInstance<BattleController>.Instance.Ship.saveBallZone.gameObject.SetActive(true);
    }

    private void DeactivateZone()
    {
        SingleInstance<BattleController>.Instance.Ship.saveBallZone.gameObject.SetActive(false);
    }
}
