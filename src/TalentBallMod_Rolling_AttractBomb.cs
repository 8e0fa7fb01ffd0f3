/*
 * At each interval, a rolling ball scans a sphere around itself for enemies and ball-ignoring
 * zombies. Movable suicide bombers it finds are stopped and get a sound and a queued battle info.
 * Active ammo-type zombies are, at random, sent back at their owner or lifted away. The
 * constructor also sets a violet glow override and reads a rolling-count modifier from param_3,
 * which the description shows.
 */
using UnityEngine;

public class TalentBallMod_Rolling_AttractBomb : TalentBallMod_Rolling
{
    private float attractBombRadius = 7;
    private float attractBombInterval = 0.5f;
    private float attractBombTimer;

    private Collider[] nearbyTargets;
    private BattleInfo attractBombBattleInfo;

    /// <summary>
    /// The clip is static, so it is loaded once and shared by all instances.
    /// </summary>
    public static AudioClip sfx_bombAttract;

    public TalentBallMod_Rolling_AttractBomb(Talent.SerializedData _data)
    {
        data = _data;
        overrideGlowColor = new Color(0.3f, 0.1f, 1f);

        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out attractBombRadius)) attractBombRadius = 7;
        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out attractBombInterval)) attractBombInterval = 0.5f;
        int.TryParse(data.param_3, out maxRollingNumModifier);

        // The buffer has a fixed size, so each scan sees at most 20 colliders and ignores the
        // rest.
        nearbyTargets = new Collider[20];
        attractBombBattleInfo = new BattleInfo("??", Color.white, 55);
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(base.GetDescription(), maxRollingNumModifier);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);
        if (sfx_bombAttract == null)
        {
            sfx_bombAttract = Resources.Load<AudioClip>("Audio/sfx_bombAttract");
        }
        if (ballMod is BallModifier_Rolling)
        {
            try
            {
            }
            catch (System.NullReferenceException) { }
        }
        // The first pull comes one interval after Start, not at once.
        attractBombTimer = attractBombInterval;
    }

    public override void Update(BallModifier ballMod)
    {
        base.Update(ballMod);

        // The pull and reset happen in the frame after the timer reaches zero, so pulls come a
        // little later than each interval; an interval of 0 pulls every frame.
        if (attractBombTimer > 0)
        {
            attractBombTimer -= Time.deltaTime;
        }
        else
        {
            attractBombTimer = attractBombInterval;
            AttractNearbyBombs(ballMod);
        }
    }

    // Attract nearby bombs to move toward the ball pos
    private void AttractNearbyBombs(BallModifier ballMod)
    {
        int num = Physics.OverlapSphereNonAlloc(ballMod.MyBall.transform.position, attractBombRadius, nearbyTargets, GlobalSettings.enemyLayer | GlobalSettings.ignoreBallZombieLayer);
        for (int i = 0; i < num; i++)
        {
            GameObject obj = nearbyTargets[i].gameObject;

            // Move Bomb
            if (obj.HasLayer(GlobalSettings.enemyLayer))
            {
                SuicideBomberMove bomber = obj.GetComponent<SuicideBomberMove>();
                if (bomber != null && bomber.IsMovable)
                {
                    bomber.isMovable = false;
                    AudioManager.PlayAudio(Singleton<AudioManager>.Instance.audioSource_Env, sfx_bombAttract);

                    InfoQueue infoQueue = obj.GetComponent<InfoQueue>();
                    if (infoQueue != null)
                    {
                        infoQueue.Enqueue(attractBombBattleInfo);
                    }
                }
            }
            // Move ignoreBallZombie
            else if (obj.CompareTag(GlobalSettings.tag_zombie))
            {
                IAmmo iAmmo = obj.GetComponent<IAmmo>();
                IActive iActive = obj.GetComponent<IActive>();

                if (iAmmo != null && iActive != null && iActive.IsActivated)
                {
                    // Make its master worry a little
                    float val = Random.Range(0f, 1f);
                    // One draw picks the reaction. Below 0.3 with an owner, the ammo is sent back
                    // at its owner; otherwise below 0.6, it is sent 15 units straight up with no
                    // target. For example, 0.45 lifts it, and with no owner 0.2 also lifts it;
                    // draws of 0.6 or more leave it alone.
                    if (iAmmo.GetOwner() != null && val < 0.3f)
                    {
                        try
                        {
                            iAmmo.SetAttackTarget(iAmmo.GetOwner().MyGameObject);
                            iAmmo.MoveTo(iAmmo.AttackTarget.transform.position + Vector3.up * 0.5f, 25f, 10f);
                        }
                        catch
                        {
                            // Any exception while retargeting or moving kills the ammo through
                            // OnDeath(0, true).
                            iAmmo.OnDeath(0, true);
                        }
                    }
                    else if (val < 0.6f)
                    {
                        iAmmo.SetAttackTarget(null);
                        iAmmo.MoveTo(obj.transform.position + Vector3.up * 15f, 25f, 10f);
                    }
                }
            }
        }
    }
}
