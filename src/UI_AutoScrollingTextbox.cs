/*
 * Endless marquee made of two Text objects that show the same string. A coroutine started in Start
 * moves both of them left at scrollSpeed units per second. When one copy has moved its own width
 * past the origin, it is placed after the other copy plus the configured gap, so the two keep
 * taking turns. In the editor, gizmo drawing fills both texts and lines up the second copy to
 * preview the layout.
 */
using System.Collections;
using System.Collections.Generic;

using UnityEngine;
using UnityEngine.UI;

public class UI_AutoScrollingTextbox : MonoBehaviour {

    [Header("Text")]
    public string Text;
    public Text textObject1;
    public Text textObject2;
    public float separationBetweenTextObjects;
    [Header("Animation")]
    public float scrollSpeed;

    RectTransform myRectTransform;

	// Use this for initialization
	void Start () {
        myRectTransform = GetComponent<RectTransform>();

        textObject1.text = Text;
        textObject2.text = Text;

        beginScroll();
	}

	public void beginScroll()
    {
        StartCoroutine(animateScrolling());
    }

    IEnumerator animateScrolling()
    {
        while(true)
        {
            textObject1.rectTransform.Translate(Vector2.left * scrollSpeed * Time.deltaTime);
            // Example: with both widths 300 and a gap of 20, copy one wraps once its x drops below
            // -300 and lands at copy two's x plus 320.
            if ( textObject1.transform.localPosition.x < -(textObject1.rectTransform.rect.width))
            {
                textObject1.rectTransform.localPosition = new Vector3(textObject2.rectTransform.localPosition.x + textObject2.rectTransform.rect.width + separationBetweenTextObjects, textObject1.transform.localPosition.y, 0);
            }

            textObject2.rectTransform.Translate(Vector2.left * scrollSpeed * Time.deltaTime);
            if (textObject2.transform.localPosition.x < -(textObject2.rectTransform.rect.width))
            {
                textObject2.rectTransform.localPosition = new Vector3(textObject1.rectTransform.localPosition.x + textObject1.rectTransform.rect.width + separationBetweenTextObjects, textObject2.transform.localPosition.y, 0);
            }

            yield return null;
        }
    }

    private void OnDrawGizmos()
    {
        if(!Application.isPlaying)
        {
            textObject1.text = Text;
            textObject2.text = Text;
            textObject2.rectTransform.localPosition = new Vector3(textObject1.rectTransform.localPosition.x + textObject1.rectTransform.rect.width + separationBetweenTextObjects, textObject2.transform.localPosition.y, 0);
        }
    }
}
