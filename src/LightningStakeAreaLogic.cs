/*
 * Damages every live zombie inside a ground triangle for a set time after a switch calls Toggle.
 * Start builds a one-triangle mesh from the child MultistageObject positions. Toggle starts a
 * repeating damage tick and a flashing coroutine that share counter, and the tick stops itself
 * once counter runs out.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Collections;

public class LightningStakeAreaLogic : MonoBehaviour, IControlableBySwitch
{
    public float ticksPerSecond = 1;
    public float duration = 5;
    /// <summary>
    /// Remaining damage ticks; dealDamage decrements it, and meshFlash runs while it is above zero.
    /// </summary>
    private float counter;

    [Header("Effects")]
    public BattleEffectName additionalEffect;
    public BattleEffect.BasicParam effectParam;
    public CalculatedDamageData defaultDamageData;
    public LayerMask damagableLayer;

    public float meshFlashRate;
    private Vector3[] points;
    private MeshFilter myMesh;
    List<GameObject> zombiesInTriangle;

    public void Start()
    {
        MultistageObject[] pointtoBeCheckedObjects = GetComponentsInChildren<MultistageObject>();
        points = new Vector3[pointtoBeCheckedObjects.Length];
        int count = 0;
        foreach (MultistageObject iPoint in pointtoBeCheckedObjects)
        {
            points[count] = iPoint.transform.position;
            ++count;
        }

        myMesh = GetComponent<MeshFilter>();

        Mesh mesh = new Mesh();
        mesh.vertices = points;
        // One UV per corner and a single triangle, so the child points serve as its three corners
        // in the order GetComponentsInChildren returns them.
        mesh.uv = new[] { new Vector2(0, 0), new Vector2(0, 1), new Vector2(1, 1) };
        mesh.triangles = new[] { 0, 1, 2 };
        myMesh.mesh = mesh;
        GetComponent<MeshCollider>().sharedMesh = mesh;
        // Stays hidden until a toggle makes it flash.
        GetComponent<MeshRenderer>().enabled = false;
    }

    public void Toggle()
    {
        // For example, duration 5 and ticksPerSecond 2 give counter 10 and a tick every 0.5
        // seconds. The first tick runs immediately, so the last one lands at 4.5 seconds.
        counter = duration * ticksPerSecond;

        if (ticksPerSecond <= 0)
        {
            ticksPerSecond = 1;
        }

        InvokeRepeating("dealDamage", 0, 1.0f / ticksPerSecond);
        StartCoroutine(meshFlash());
    }

    private IEnumerator meshFlash()
    {
        float flashRate = 1.0f / meshFlashRate;
        float flashCounter = 0.0f;
        while (counter > 0)
        {
            // Toggles the renderer once more than 1/meshFlashRate seconds have built up, then
            // restarts the count from zero.
            if (flashCounter > flashRate)
            {
                flashCounter = 0;
                GetComponent<MeshRenderer>().enabled = !GetComponent<MeshRenderer>().enabled;
            }
            else
            {
                flashCounter += Time.deltaTime;
            }

            yield return null;
        }

        GetComponent<MeshRenderer>().enabled = false;
    }

    private void dealDamage()
    {
        // Rebuilt each tick so that only zombies inside the triangle at that moment are hit.
        zombiesInTriangle = new List<GameObject>();

        foreach (var iZom in SingleInstance<BattleController>.Instance.CurrentStage.alivedZombies)
        {
            if (isPointInsideTriangle(iZom.transform.position))
            {
                zombiesInTriangle.Add(iZom);
            }
        }

        foreach (GameObject go in zombiesInTriangle)
        {
            if (ExecuteEvents.CanHandleEvent<IEffectable>(go.gameObject))
            {
                // The optional effect is added before the damage within the same tick.
                if (additionalEffect != BattleEffectName.None)
                {
                    BattleEffect effect = Singleton<BattleEffectPool>.Instance.Get(additionalEffect, effectParam, Singleton<GlobalGameController>.Instance.CurrentPlayer.CurrentHero);
                    if (effect != null)
                    {
                        ExecuteEvents.Execute<IEffectable>(go.gameObject, null, (x, y) =>
                        {
                            x.Add(effect);
                        });
                    }
                }
            }

            // Damage goes to every zombie in the triangle, including ones that cannot take
            // effects.
            ExecuteEvents.Execute<IOnAppyDamage>(go.gameObject, null, (x, y) =>
            {
                x.OnApplyDamage(defaultDamageData);
            });
        }

        counter--;
        if (counter <= 0)
        {
            CancelInvoke("dealDamage");
        }
    }

    private bool isPointInsideTriangle(Vector3 s)
    {
        // Works in the XZ plane and ignores height. The point is inside when it lies on opposite
        // sides of AB and AC as seen from A, and the BC test matches the AB sign. For example,
        // with a=(0,0), b=(1,0), c=(0,1) in x,z and s=(0.2,0.2), AB gives 0.2, AC gives -0.2 and
        // BC gives 0.6, so it returns true.
        Vector3 a = points[0], b = points[1], c = points[2];

        float as_x = s.x - a.x;
        float as_z = s.z - a.z;

        bool s_ab = (b.x - a.x) * as_z - (b.z - a.z) * as_x > 0;

        if ((c.x - a.x) * as_z - (c.z - a.z) * as_x > 0 == s_ab)
        {
            return false;
        }

        if ((c.x - b.x) * (s.z - b.z) - (c.z - b.z) * (s.x - b.x) > 0 != s_ab)
        {
            return false;
        }

        return true;
    }

    private void OnDrawGizmos()
    {
        if (!Application.isPlaying)
        {
            // Editor-only outline of the triangle, drawn half a unit above the points.
            MultistageObject[] pointtoBeCheckedObjects = GetComponentsInChildren<MultistageObject>();
            Vector3[] pointsToDebug = new Vector3[pointtoBeCheckedObjects.Length];
            int count = 0;
            foreach (MultistageObject iPoint in pointtoBeCheckedObjects)
            {
                pointsToDebug[count] = iPoint.transform.position + Vector3.up * 0.5f;
                ++count;
            }
            Gizmos.color = Color.red;
            Gizmos.DrawLine(pointsToDebug[0], pointsToDebug[1]);
            Gizmos.DrawLine(pointsToDebug[1], pointsToDebug[2]);
            Gizmos.DrawLine(pointsToDebug[2], pointsToDebug[0]);
        }
    }
}
