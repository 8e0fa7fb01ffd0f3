/*
 * Runs a building's door-blast sequence. PrepareBreakDoor starts a timed phase: Update replays the
 * shake animation at gaps that shrink as the delay runs out, and each shake plays its own chain of
 * timed sounds. When the delay ends, Break is sent to every IDoorOwner on this object, which plays
 * the blast animation and disables the building collider. OnDoorBroken then turns off the door
 * collider and hides the door two seconds later.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.Collections;


public class CityBuildingLogic : MonoBehaviour, IDoorOwner, IBallHit {
    public float delayedOpenDoor = 6f;
    public float maxAnimInterval = 4f;
    public float minAnimInverval = 0.5f;

    Collider m_Collider;

    public Collider door_collider;
    public GameObject door;
    public AudioClip sfx_doorShake;
    public AudioClip sfx_doorShake2;
    public float[] audioIntervals;
    public AudioClip sfx_doorBlast;
    public float sfx_brokenDelay;


    Animator myAnimator;
    int trigShakeID;
    int anim_shake_id;
    int anim_hit_id;
    int anim_blast_id;
    AudioSource m_Audio;


    bool isPreparingBreakDoor = false;
    bool isOpened = false;
    /// <summary>
    /// Countdown to the next shake. It only fires once it drops below zero.
    /// </summary>
    float animInterval = 0f;
    float startPreparingSpawnTime;
    /// <summary>
    /// Fraction of the delay that has passed, from 0 to 1, capped at 1.
    /// </summary>
    float prepareingSpawnProgress { 
        get{return Mathf.Min(1f, (Time.time-startPreparingSpawnTime)/delayedOpenDoor);}
    }

    public float DelayedOpenDoorTime{
        set{delayedOpenDoor = value;}
    }

	void Awake() {
        m_Collider = GetComponent<Collider>();
        if(door_collider == null){
            Debug.LogError("The collider of the door is not assigned");
        }

        myAnimator = GetComponentInChildren<Animator>();
        m_Audio = GetComponent<AudioSource>();
        trigShakeID = Animator.StringToHash("trigShake");
        anim_shake_id = Animator.StringToHash("Shake");
        anim_hit_id = Animator.StringToHash("Hit");
        anim_blast_id = Animator.StringToHash("Blast");
        if(myAnimator == null){
            Debug.LogError("Cannot find the animator");
        }
    }

    protected virtual void Update(){
        if(isPreparingBreakDoor){
            // Each shake picks the next gap by blending from maxAnimInterval toward
            // minAnimInverval. With a delay of 6, a max of 4 and a min of 0.5, a shake 3 seconds
            // in gives 4 + (0.5 − 4) × 0.5 = 2.25 seconds until the next one.
            if(animInterval < 0f){
                animInterval = Mathf.Lerp(maxAnimInterval, minAnimInverval, prepareingSpawnProgress);
                PlayAnimShake();
            }else{
                animInterval -= Time.deltaTime;
            }
        }
    }

    #region  IDoorOwner IBallHit
    public void Open() {
    }

    public void Close() {
    }

    public void Break() {
        startPreparingSpawnTime = 0f;
        PlayAnimBreakDoor();

        // disable collider
        if (m_Collider != null)
            m_Collider.enabled = false;
    }

    public void PrepareBreakDoor() {
        // Marking the building opened here stops OnBallHit from playing the hit animation during
        // the shake phase.
        isOpened = true;
        StartCoroutine(PrepareBreakCoroutine());
    }

    public void OnDoorBroken(){
        if(door_collider != null){
            door_collider.enabled = false;
            StartCoroutine(OnDoorDisappearCoroutine());
        }
    }

    IEnumerator PrepareBreakCoroutine(){
        isPreparingBreakDoor = true;
        startPreparingSpawnTime = Time.time;
        // This small start value makes the first shake come about 0.1 seconds after preparation
        // begins.
        animInterval = 0.1f;
        yield return new WaitForSeconds(delayedOpenDoor);
        isPreparingBreakDoor = false;
        // Sends Break to every IDoorOwner on this object, this component included, rather than
        // calling it directly.
        ExecuteEvents.Execute<IDoorOwner>(gameObject, null, (x,y)=>x.Break());
    }

    IEnumerator OnDoorDisappearCoroutine(){
        yield return new WaitForSeconds(2f);
        if(door != null){
            door.SetActive(false);
        }
    }
    #endregion

    #region animation
    public void PlayAnimHit(){
        // Restarts the Hit state from time 0 on any layer, so repeated hits replay it from the
        // start.
        myAnimator.Play(anim_hit_id, -1, 0f);
    }

    public void PlayAnimShake(){
        myAnimator.Play(anim_shake_id);
        // Each shake starts its own sound chain, so chains overlap when the gap between shakes is
        // shorter than the sum of audioIntervals.
        StartCoroutine(sfx_ShakeCoroutine());       
    }

    public IEnumerator sfx_ShakeCoroutine(){
        int index = 0;
        if(audioIntervals != null && audioIntervals.Length > 0){
            // The entries are delays waited one after another, not times measured from the start.
            // With {0.2, 0.3}, both clips play at 0.2 seconds and again at 0.5 seconds.
            while(index < audioIntervals.Length){
                float timer = audioIntervals[index];
                index++;
                while(timer > 0){
                    timer -= Time.deltaTime;
                    yield return null;
                }
                if(m_Audio != null){
                    AudioManager.PlayAudio(m_Audio, sfx_doorShake);
                    AudioManager.PlayAudio(m_Audio, sfx_doorShake2);
                }
            }
        }
    }

    public void PlayAnimBreakDoor(){
        myAnimator.Play(anim_blast_id);
        if(m_Audio != null){
            AudioManager.PlayAudio(m_Audio, sfx_doorBlast, false, sfx_brokenDelay);
        }
    }
    #endregion

    public void OnBallHit(Collider ball, Vector3 position){
        if (!isOpened){
            PlayAnimHit();
        }
            
    }
}
