/*
 * Animation callbacks for the bomber model. One event asks the bomber spell caster to pick the
 * bomb spawn position. The end of the Evolve animation hides the shoulder bomb and plays an
 * explosion.
 */
using UnityEngine;

public class HeroBomberAnimCallback : HeroAnimCallback {

    [Header("Evolve")]
    /// <summary>
    /// The bomb which is idleing on his shoulder
    /// To be terminated when evolve anim is finished
    /// </summary>
    public GameObject bomb;
    /// <summary>
    /// Explosion related
    /// </summary>
    public ParticleSystem fx_explosion;

    /// <summary>
    /// Evovle target, spell caster
    /// </summary>
    private HeroBomberSpellCaster heroBombSpellCaster;
    
	void Awake()
    {
        // Get the target
        heroBombSpellCaster = GetComponentInParent<HeroBomberSpellCaster>();
    }
	/// <summary>
	/// Select the spawn position of the bomb, only fires on target
	/// </summary>
	public void SelectSpawnPosition()
    {
        heroBombSpellCaster.SelectSpawnPosition();
    }

    public override void OnAnimFinished(string animName)
    {
        // The base call forwards the name to HeroAnimLogic first, so the evolve dance starts in
        // the same call that swaps the bomb for the explosion.
        base.OnAnimFinished(animName);

        if (animName.Equals("Evolve"))
        {
            // Destroy the original bomb prop
            if (bomb != null)
            {
                bomb.SetActive(false);
            }
            // some explosion
            if (fx_explosion != null)
            {
                fx_explosion.Play();
            }
        }
    }
}
