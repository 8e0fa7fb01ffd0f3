/*
 * Plays the coffin's Bounce on ball hits and shakes, except while Open is running. The lock is
 * cleared only by setFinishedOpeningAnimation, which CoffinLogic calls once the lid disappears.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class CoffinAnimLogic : MonoBehaviour, IBallHit {
    Animator anim;
    bool isOpening = false;

    void Start() {
        anim = GetComponentInChildren<Animator>();
    }

    public void OnBallHit(Collider ball, Vector3 position) {
        if (!isOpening){
            anim.Play("Bounce", -1, 0f);
        }
    }
    public void Shake() {
        if (!isOpening){
            anim.Play("Bounce", -1, 0f);
        }
    }

    public void setFinishedOpeningAnimation()
    {
        isOpening = false;
    }

    public void Open(){
        isOpening = true;
        anim.Play("Open");
    }

}
