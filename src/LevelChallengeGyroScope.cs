/*
 * Tilting the device pushes balls and zombies sideways. StartTracking enables the gyroscope and
 * the controller's constant forces, then starts UpdateCoroutine. That coroutine first runs
 * Calibrate to record a resting attitude. It then sets both forces each frame from the yaw
 * relative to that attitude, until StopTracking clears isActive and turns the gyroscope and force
 * flags off.
 */
using System.Collections;
using UnityEngine;

public class LevelChallengeGyroScope : LevelChallengeSpecialMode
{
    bool isActive;
    Quaternion baseRotation;

    public LevelChallengeGyroScope()
    {
        type = Type.gyroScope;
    }

    public override void StartTracking()
    {
        state = State.running;

        SingleInstance<BattleController>.Instance.StartCoroutine(UpdateCoroutine());

        Input.gyro.enabled = true;
        SingleInstance<BattleController>.Instance.hasConstantBallForce = true;
        SingleInstance<BattleController>.Instance.hasConstantZombieForce = true;
    }

    IEnumerator UpdateCoroutine()
    {
        isActive = true;

        var relativeRotation = Vector3.zero;

        var tiltAngleParm = 3;
        var constantForceParam = 10f;
        var constantZombieForce = 5f;
        var tiltValue = 0f;

        yield return SingleInstance<BattleController>.Instance.StartCoroutine(Calibrate());

        yield return new WaitUntil(() =>
        {
            if (!isActive)
                return true;

            // Relative yaw arrives as 0 to 360 degrees and is folded to -90..90: values up to 180
            // are clamped to 90, and larger ones are shifted by -360 and clamped to -90.
            relativeRotation = (Quaternion.Inverse(baseRotation) * Input.gyro.attitude).eulerAngles;

            if (relativeRotation.y > 0 && relativeRotation.y <= 180)
            {
                relativeRotation.y = Mathf.Clamp(relativeRotation.y, 0f, 90f);
            }
            else if (relativeRotation.y > 180 && relativeRotation.y < 360)
            {
                relativeRotation.y -= 360;
                relativeRotation.y = Mathf.Clamp(relativeRotation.y, -90f, 0f);
            }

            // Example: 30 degrees gives tilt 10, a ball force of -100 and a zombie force of -50 on
            // x. From 60 degrees on, the tilt stays at the cap of 20, so the forces saturate at
            // -200 and -100. Negative yaw pushes the other way.
            tiltValue = relativeRotation.y / tiltAngleParm;
            tiltValue = Mathf.Clamp(tiltValue, -20f, 20f);

            SingleInstance<BattleController>.Instance.constantBallForce.Set(-tiltValue * constantForceParam, 0, 0f);
            SingleInstance<BattleController>.Instance.constantZombieForce.Set(-tiltValue * constantZombieForce, 0, 0);

            return false;
        });
    }

    IEnumerator Calibrate()
    {
        var hasConfirmedCalibrate = false;

        Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.challenge_gyro_hint, false, true, false, true,
             () => hasConfirmedCalibrate = true, "confirm");

        yield return new WaitUntil(() => hasConfirmedCalibrate);

        var time = 3f;
        var timer = 0f;

        baseRotation = Quaternion.Euler(0f, 0f, 0f);

        var tempVec = Vector3.zero;
        var count = 0;

        // The countdown starts at 3, and the loop ends once time drops below 0, so sampling lasts
        // about four seconds of unscaled time.
        Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.challenge_gyro_countdown + time, false, false, false, true, null, "confirm");

        yield return new WaitUntil(() =>
        {
            if (time < 0f)
                return true;

            if (timer > 1f)
            {
                time--;
                timer = 0f;
                if (time >= 0)
                    Singleton<UIGlobalCanvas>.Instance.uiLog.ShowLog(Singleton<TextDatabase>.Instance.uielementData.challenge_gyro_countdown + time, false, false, false, true, null, "confirm");
            }

            // The first 20 samples are always taken. Later ones count only if their Euler angles
            // lie within 30 degrees of the running mean, so sudden jerks are dropped.
            var sample = Input.gyro.attitude.eulerAngles;
            if (count > 0)
            {
                var mean = tempVec / count;
                sample = new Vector3(mean.x + Mathf.DeltaAngle(mean.x, sample.x), mean.y + Mathf.DeltaAngle(mean.y, sample.y), mean.z + Mathf.DeltaAngle(mean.z, sample.z));
            }
            if (count < 20 || Vector3.Angle(sample, tempVec / count) <=30) 
            {
                count++;
                tempVec += sample;
            }

            timer += Time.unscaledDeltaTime;
            return false;
        });

        Singleton<UIGlobalCanvas>.Instance.uiLog.HideLog();
        // count is at least 1, because the first predicate call always takes a sample.
        tempVec /= count;
        

        baseRotation = Quaternion.Euler(tempVec);
    }

    public override void StopTracking()
    {
        base.StopTracking();

        isActive = false;
        Input.gyro.enabled = false;

        SingleInstance<BattleController>.Instance.hasConstantBallForce = false;
        SingleInstance<BattleController>.Instance.hasConstantZombieForce = false;
        SingleInstance<BattleController>.Instance.constantBallForce = Vector3.zero;
    }
}
