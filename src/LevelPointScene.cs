/*
 * Shows a level point's model and effects. Awake caches the animator, audio source and particle
 * systems, turns every star black and sets both rings to the unfinished material. Init applies
 * progress through gold stars, finished ring materials and the puzzle chest state. Pop and Drop
 * play animations. Drop also raises the object and stops its particles, and the animation's OnDrop
 * event spawns ground effects, makes the parent the map's current point, shows the name label,
 * shakes the camera and replays the particles.
 */
using UnityEngine;
using System;

public class LevelPointScene : MonoBehaviour
{
    private Animator anim;
	private CameraShakeLanvirel cameraShake;

    [Header("Reference")]
    public Renderer innerMesh_Renderer;
    public Renderer outterMesh_Renderer;
    public Material unfinish_Mat;
    public Material finished_Mat;
    public GameObject dropFXPrefab;

    [Header("Stars")]
    public GameObject[] stars;
    public Material goldMat;
    public Material blackMat;
    
    [Header("Puzzle")]
    public bool isPuzzle;
    public GameObject chest_locked;
    public GameObject chest_unlocked;

    [Header("SFX")]
    public AudioClip sfx_drop;
    private AudioSource m_Audio;

    private ParticleSystem[] particleSystems;
    
    void Awake()
    {
        anim = GetComponentInChildren<Animator>();
        m_Audio = GetComponentInChildren<AudioSource>();
        particleSystems = GetComponentsInChildren<ParticleSystem>();

        for (int i = 0; i < stars.Length; i++)
        {
            stars[i].GetComponent<Renderer>().material = blackMat;
        }

        if (innerMesh_Renderer != null)
        {
            innerMesh_Renderer.sharedMaterial = unfinish_Mat;
        }

        if (outterMesh_Renderer != null)
        {
            outterMesh_Renderer.sharedMaterial = unfinish_Mat;
        }
    }

    public void Init(bool displayStar, int normalStar, bool passElite, bool passChallenge)
    {
        if (displayStar)
        {
            // Example: a normalStar of 5 with 3 star objects turns all 3 gold; 0 or less turns
            // none gold.
            for(int i = 0; i < Mathf.Min(normalStar, stars.Length); i++)
            {
                stars[i].GetComponent<Renderer>().material = goldMat;
            }
        }
        
        if (passElite && innerMesh_Renderer != null)
        {
            innerMesh_Renderer.sharedMaterial = finished_Mat;
        }

		if (passChallenge && outterMesh_Renderer != null)
        {
			outterMesh_Renderer.sharedMaterial = finished_Mat;
		}
        
        // Any normal star opens the chest; with none, only the locked chest is activated and the
        // unlocked one keeps its state.
        if (isPuzzle)
        {
            if (normalStar > 0)
            {
                if (chest_unlocked != null)
                {
                    chest_unlocked.SetActive(true);
                }

                if (chest_locked != null)
                {
                    chest_locked.SetActive(false);
                }
            }
            else
            {
                if (chest_locked != null)
                {
                    chest_locked.SetActive(true);
                }
            }

        }
    }

    public void Pop()
    {
        if(anim != null)
        {
            anim.Play("Pop");
        }
    }

    public void Drop()
    {
        // Moves 18 units along the local up axis before the drop animation starts.
        transform.Translate(Vector3.up * 18.0f);

        for (int i = 0; i < particleSystems.Length; i ++)
        {
            // Particles are stopped and cleared so none remain during the drop; OnDrop plays them
            // again.
            particleSystems[i].Stop();
            particleSystems[i].Clear();
        }

        if (m_Audio != null)
        {
            AudioManager.PlayAudio(m_Audio, sfx_drop, false);
        }

        if (anim != null)
        {
            anim.Play("Drop");
        }
    }

    // Called in animation
    public void OnDrop()
    {
        if (dropFXPrefab != null)
        {
            // The effect is placed at height 0 under the point, keeping its prefab rotation.
            Instantiate(dropFXPrefab, new Vector3(transform.position.x, 0, transform.position.z), dropFXPrefab.transform.rotation);

            // Without a LevelPoint parent, the map's current point is left as it was; the camera
            // indicator is placed only after this update.
            if (transform.parent.GetComponent<LevelPoint>() != null)
            {
                SingleInstance<MapManager>.Instance.currentMap.currentPoint = transform.parent.GetComponent<LevelPoint>();
            }
    
			SingleInstance<MapCanvas>.Instance.mapCamera.placeIndicator();
        }

        // Any exception here, such as a missing parent or LevelPoint, is swallowed, so the shake
        // and particles still run.
        try
        {
            if (transform.parent.GetComponent<LevelPoint>().ui_name != null)
            {
                transform.parent.GetComponent<LevelPoint>().ui_name.SetActive(true);
            }
        }
        catch(System.Exception)
        {
        }

        SingleInstance<PinballUtility>.Instance.CameraShake();

        for (int i = 0; i < particleSystems.Length; i ++)
        {
            particleSystems[i].Play();
        }
    }
}
