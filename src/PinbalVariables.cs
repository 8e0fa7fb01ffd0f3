/*
 * Holds global ball tuning numbers for each ball kind: attack values, speed limits, density and
 * size multipliers, and elemental and flipper damage multipliers.
 */
using UnityEngine;

/// <summary>
/// The fields are static and not readonly, so an assignment anywhere changes the value for every
/// reader until the app domain reloads.
/// </summary>
public static class PinbalVariables {

    public static float stoneBallAP = 10;
    public static float woodBallAp = 15;
    public static float metalBallAP = 50;

    public static float baseballMaxspeed = 45;
    public static float stoneBallMaxspeed = 1f;
    public static float woodBallMaxspeed = 1.1f;
    public static float metalBallMaxspeed = 1f;

    public static float ballBaseDensity = 1f;

    public static float stoneDensityMultiplier = 1f;
    public static float woodDensityMultiplier = 1f;
    /// <summary>
    /// Metal is the heaviest and largest kind, at 4 times the base density and 1.4 times the base
    /// size.
    /// </summary>
    public static float metalDensityMultiplier = 4f;

    public static Vector3 ballBaseSize = Vector3.one;

    public static float stoneBallSizeMultiplier = 1f;
    public static float woodBallSizeMultiplier = 1f;
    public static float metalBallSizeMultiplier = 1.4f;

    public static float flipperAP = 1f;

    // Elemental Attack multiplier
    public static float fire_StoneAttackMultiplier = 1.3f;
    public static float fire_WoodAttackMultiplier = 1.5f;

    public static float ice_AttackMultiplier = 2f;

    public static float fire_BurnBaseAP = 3;
    public static float fire_StoneBurnAPMultiplier = 1;
    public static float fire_WoodBurnAPMultiplier = 2;

	public static float iceBreakDamageMultiplier = 2f;

	public static float cloneFlipperDamageMultiplier = 0.5f;
	public static float kickerFlipperDamageMultiplier = 1f;
	public static float normalFlipperDamageMultiplier = 1f;
}
