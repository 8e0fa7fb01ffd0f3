/*
 * Attaches its RectTransform to the battle UI at Awake and sets a uniform scale of initScale.
 */
using UnityEngine;

public class AutoUITransformAdapter : MonoBehaviour
{
    public int initScale = 1;

    // Use this for initialization
    void Awake()
    {
        RectTransform rect = GetComponent<RectTransform>();
        rect.SetParent(SingleInstance<BattleUILogic>.Instance.transform);
        rect.localScale = Vector3.one * initScale;
    }
}
