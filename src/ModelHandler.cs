/*
 * Shows at most one model under modelStandPoint at a time. Every set call goes through ShowModel,
 * which destroys the model shown before and leaves the stand empty when no prefab is found. The
 * level-up and evolve coroutines move whichever model is shown and end at once when none is, so a
 * set call should come before them.
 */
using System.Collections;
using UnityEngine;

/// <summary>
/// Shows one model at a time on the map's stand point: a hero, a research prop or a zombie card,
/// and plays the hero's level-up and evolve moments.
/// </summary>
public class ModelHandler : MonoBehaviour
{
    public Transform modelStandPoint;
    public float celebrationTime = 1f;

    private GameObject model;

    public void activate()
    {
        gameObject.SetActive(true);
    }

    public void deactivate()
    {
        gameObject.SetActive(false);
    }

    public void resetModelRotation()
    {
        modelStandPoint.localRotation = Quaternion.identity;
    }

    public void setHero(Hero hero)
    {
        ShowModel(hero.GetPrefab(), Vector3.zero, 1f);
    }

    public void setPropModel(string prefabPath, Vector3 offset, float scale)
    {
        ShowModel(Resources.Load<GameObject>(prefabPath), offset, scale);
    }

    public void setCustomModel(string zombieName, Vector3 offset, int tier, float scale)
    {
        Zombie zombie = Singleton<ZombiePool>.Instance.GetZombie(zombieName);
        // An unknown zombie name gives a null prefab, so the stand is left empty.
        ShowModel(zombie == null ? null : Resources.Load<GameObject>(zombie.BaseData.prefab), offset, scale);
    }

    /// <summary>
    /// The model hops once per level gained (once in all for a single level).
    /// </summary>
    public IEnumerator PlayHeroLevelUp(bool singleLevel, int levels)
    {
        // For example, three levels gained give three hops; zero levels still give one hop.
        int hops = singleLevel ? 1 : Mathf.Max(1, levels);
        for (int i = 0; i < hops; i++)
        {
            yield return Hop(0.3f);
        }
    }

    public IEnumerator PlayHeroEvolve()
    {
        yield return Hop(0.6f);
    }

    private IEnumerator Hop(float height)
    {
        if (model == null)
        {
            yield break;
        }
        Vector3 rest = model.transform.localPosition;
        float elapsed = 0f;
        while (elapsed < celebrationTime)
        {
            // Unscaled time lets the hop play while the game's time scale is zero.
            elapsed += Time.unscaledDeltaTime;
            float t = Mathf.Clamp01(elapsed / celebrationTime);
            // The curve 4t(1-t) is 0 at both ends and 1 at t = 0.5, so a height of 0.3 lifts the
            // model 0.3 at half of celebrationTime.
            model.transform.localPosition = rest + Vector3.up * height * 4f * t * (1f - t);
            yield return null;
        }
        // Puts the model back at rest, which also covers a celebrationTime of zero or less, where
        // the loop never runs.
        model.transform.localPosition = rest;
    }

    private void ShowModel(GameObject prefab, Vector3 offset, float scale)
    {
        if (model != null)
        {
            Destroy(model);
        }
        // Cleared before the prefab check so that a missing prefab leaves no reference for Hop to
        // move.
        model = null;
        if (prefab == null)
        {
            return;
        }
        model = Instantiate(prefab, modelStandPoint);
        model.transform.localPosition = offset;
        model.transform.localRotation = Quaternion.identity;
        model.transform.localScale = Vector3.one * scale;
    }
}
