/*
 * Shows a count of remaining balls. StartCount sets the number, writes the singular or plural
 * localized label and spawns one icon per ball under icons. Each MinusOne lowers the count,
 * rewrites the label and greys out one icon. StartCount must run first, because MinusOne indexes
 * the icons it spawned.
 */
using UnityEngine;
using UnityEngine.UI;


public class UICounter : MonoBehaviour
{

    public GameObject iconPrefab;
    public GameObject icons;
    public Text text;
    private int curNum;

    // Use this for initialization
    private void Start()
    {

    }

    // Update is called once per frame
    private void Update()
    {

    }

    public void StartCount(int total)
    {
        curNum = total;
        if (total > 1)
        {
            text.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.youhaveballs, total);
        }
        else
        {
            text.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.youhaveOneball, total);
        }

        for (int i = 0; i < total; i++)
        {
            GameObject icon = Instantiate(iconPrefab);
            icon.transform.SetParent(icons.transform, false);
        }
    }

    public void MinusOne()
    {
        --curNum;
        if (curNum > 1)
        {
            text.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.youhaveballs, curNum);
        }
        else
        {
            text.text = string.Format(Singleton<TextDatabase>.Instance.uielementData.youhaveOneball, curNum);
        }
        // Greys the child at the new count, so icons grey from the last one backwards: with 3
        // icons, the first call greys child 2 and the second greys child 1.
        icons.transform.GetChild(curNum).GetComponent<UIToggleImageGreyScale>().SetGreyScale(1.0f);
    }
}
