/*
 * Plays a ring of hero badges that gather into one badge, which then flies to the skill point
 * destination before the panel hides. animationCoroutine runs the steps with timed waits and marks
 * progress in isPlayingAnimation. onPressed and closePanel both end by deactivating the
 * GameObject, which also stops any coroutine running on it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public class UI_HeroSkillPointFromBadgePanel : MonoBehaviour {

    public GameObject badgeImage;
    public Transform skillpointDestination;

    public float distanceFromCenter;
    public float timeBetweenBadgeAppearances;
    public float flyingTime;

    private List<GameObject> objList;

    private bool isPlayingAnimation = false;

    public void playAnimation(Hero hero)
    {
        closePanel();
    }

    public IEnumerator animationCoroutine(Hero hero)
    {
        isPlayingAnimation = true;

        GameObject temp = null;
        objList = new List<GameObject>();

        // Spaces HERO_BADGESPERSKILLPOINT badges evenly around a circle. For example, 4 badges
        // give a step of π/2, placing badges at angles 0, -π/2, -π and -3π/2, so they appear
        // clockwise from the right at distanceFromCenter.
        float anglePerInstance = (2 * Mathf.PI) / GlobalGameController.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT;

        for (int i = 0; i < GlobalGameController.Instance.CurrentGlobalSetting.HERO_BADGESPERSKILLPOINT; i++) {
            yield return new WaitForSeconds(timeBetweenBadgeAppearances);

            temp = Instantiate(badgeImage, transform.position, Quaternion.identity);
            temp.transform.SetParent(gameObject.transform);
            temp.transform.localScale = Vector3.one * 0.75f;
            temp.transform.position = transform.position + new Vector3(Mathf.Cos(i*-anglePerInstance) * distanceFromCenter, Mathf.Sin(i*-anglePerInstance) * distanceFromCenter, 0);
            temp.GetComponent<UnityEngine.UI.Image>().sprite = hero.SoloBadgeIcon;

            temp.GetComponent<UISpriteShine>().Shine();

            objList.Add(temp);
        }

        yield return new WaitForSeconds(timeBetweenBadgeAppearances);


        for (int i = 0; i < objList.Count; i++) 
        {
            // All badges move to the centre and shrink to a quarter of their size together.
            // ignoretimescale keeps the tweens running while game time is paused.
            iTween.MoveTo(objList[i], iTween.Hash("position", transform.position, "time", flyingTime, "ignoretimescale", true));

            iTween.ScaleTo(objList[i], iTween.Hash("scale", (Vector3.one *0.25f), "time", flyingTime, "ignoretimescale", true));

        }

        yield return new WaitForSeconds(flyingTime);

        for (int i = 0; i < objList.Count; i++) {
            objList[i].SetActive(false);
        }

        // A full-size badge replaces the hidden ring at the panel centre before it flies to
        // skillpointDestination.
        temp = Instantiate(badgeImage, transform.position, Quaternion.identity);
        temp.transform.SetParent(gameObject.transform);
        temp.transform.localScale = Vector3.one;
        temp.transform.localPosition = Vector3.zero;

        temp.GetComponent<UnityEngine.UI.Image>().sprite = hero.SoloBadgeIcon;

        temp.GetComponent<UISpriteShine>().Shine();

        yield return new WaitForSeconds(timeBetweenBadgeAppearances);

        iTween.MoveTo(temp, iTween.Hash("position", skillpointDestination.position, "time", flyingTime, "ignoretimescale", true));

        yield return new WaitForSeconds(flyingTime);

        temp.SetActive(false);

        isPlayingAnimation = false;

        closePanel();

    }

    /// <summary>
    /// When the animation is running, its coroutine is stopped before the panel is closed.
    /// </summary>
    public void onPressed()
    {
        if(isPlayingAnimation)
        {
            StopAllCoroutines();
            closePanel();
        }
        else
        {
            closePanel();
        }
    }

    public void closePanel()
    {
        gameObject.SetActive(false);
    }
}
