/*
 * Drives a child Animator's trigAnim integer with the stored id, and applies it again each time
 * the object is enabled.
 */
using UnityEngine;

public class HintAnimLogic : MonoBehaviour
{
    private Animator anim;    //向導動畫器
    private int animID = 0;
    private int hashTrigAnim;

    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        hashTrigAnim = Animator.StringToHash("trigAnim");
    }

    void OnEnable()
    {
        if (anim != null)
        {
            SetTrigAnim(animID);
        }
    }

    /// <summary>
    /// The id is stored first so that a later OnEnable restores it.
    /// </summary>
    public void SetTrigAnim(int id)
    {
        animID = id;
        anim.SetInteger(hashTrigAnim, animID);
    }
}
