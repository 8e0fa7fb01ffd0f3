/*
 * Every comboThreshold combo events, spawns a lightning effect at the twin ball and at its clone,
 * damaging and shocking enemies within a radius of each. Start loads the effect prefab, caches the
 * twin ball modifier and subscribes to the static ComboManager.OnComboAdded event. Die
 * unsubscribes and drops the prefab, so the two must be paired or the handler keeps firing after
 * death. Damage is the owner's elemental value times a multiplier, worked out again for each
 * explosion.
 */
using UnityEngine.EventSystems;
using UnityEngine;

public class TalentBallMod_Twins_LightningCollision : TalentBallMod_Twins
{
    private GameObject fx_lightingCollision_prefab;
    private string fx_lightingCollision_path = GlobalGameAssetManager.GetResourcePath("Particle_Thunder_LV3", PrefabsGenre.Particles);
    private float fx_lightingCollisionDamageMultiplier = 2;
    private float fx_lightingCollisionRadius = 2;
    private Collider[] fx_lightingCollisionHeap;
    private CalculatedDamageData fx_lightingCollisionDamageData;

    private BallModifier_Twin ballModTwin;
    int count;
    int comboThreshold = 10;

    public TalentBallMod_Twins_LightningCollision(Talent.SerializedData _data)
    {
        data = _data;
        // Each explosion damages at most 10 enemies; any further colliders in range are ignored.
        fx_lightingCollisionHeap = new Collider[10];
        fx_lightingCollisionDamageData = CalculatedDamageData.One;
        
        if (!float.TryParse(data.param_1, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fx_lightingCollisionDamageMultiplier))
        {
            fx_lightingCollisionDamageMultiplier = 2;
        }

        // Defaults when a value is not a number: multiplier 2, radius 3 (not the field's 2),
        // threshold 10.
        if (!float.TryParse(data.param_2, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out fx_lightingCollisionRadius))
        {
            fx_lightingCollisionRadius = 3;
        }

        // The threshold must be positive, because count % 0 throws DivideByZeroException in the
        // combo handler.
        if (!int.TryParse(data.param_3, out comboThreshold))
        {
            comboThreshold = 10;
        }
    }

    public override string GetDescription()
    {
        try
        {
            return string.Format(base.GetDescription(), comboThreshold);
        }
        catch (System.FormatException)
        {
            return base.GetDescription();
        }
    }

    public override void Start(BallModifier ballMod)
    {
        base.Start(ballMod);
         
        fx_lightingCollision_prefab = Resources.Load<GameObject>(fx_lightingCollision_path);
        ComboManager.OnComboAdded += ComboManager_OnComboAdded;
        if (ballMod is BallModifier_Twin)
        {
            ballModTwin = ballMod as BallModifier_Twin;
        }
    }

    public override void Die(BallModifier ballMod)
    {
        base.Die(ballMod);

        fx_lightingCollision_prefab = null;
        ComboManager.OnComboAdded -= ComboManager_OnComboAdded;
    }

    private void ComboManager_OnComboAdded(int curCombo)
    {
        if (ballModTwin == null) { return; }
        // This counts events, not the combo value passed in; with threshold 10 the 10th, 20th and
        // so on event after Start fires, since count goes back to 0 each time.
        count++;
        if (count % comboThreshold == 0)
        {
            count = 0;
            SpawnElectricalExplosion(ballModTwin.MyBall.transform.position);
            if (ballModTwin.CloneBall != null)
            {
                SpawnElectricalExplosion(ballModTwin.CloneBall.transform.position);
            }
        }
    }

    public void SpawnElectricalExplosion(Vector3 position)
    {
        if (ballModTwin == null) { return; }
        SingleInstance<BattleController>.Instance.gameObjectPool.Spawn(fx_lightingCollision_prefab,
            position, fx_lightingCollision_prefab.transform.rotation);

        // The value is truncated to int, e.g. elemental 7.5 with multiplier 2 gives 15, and 7.4
        // gives 14.
        fx_lightingCollisionDamageData.damage = (int)(ballModTwin.GetOwner().GetAttribute(CharacterAttributeName.Elemental).CurrentValue * fx_lightingCollisionDamageMultiplier);
        int num = Physics.OverlapSphereNonAlloc(position, fx_lightingCollisionRadius, fx_lightingCollisionHeap, GlobalSettings.enemyLayer);
        for (int i = 0; i < num; ++i)
        {
            Collider collider = fx_lightingCollisionHeap[i];

            // All enemies hit by this explosion share the same damage data.
            ExecuteEvents.Execute<IOnAppyDamage>(collider.gameObject, null, (x, y) =>
            {
                x.OnApplyDamage(fx_lightingCollisionDamageData, true);
            });

            if (ExecuteEvents.CanHandleEvent<IEffectable>(collider.gameObject))
            {
                // A new shock effect is taken from the pool for each enemy; if the pool returns
                // null, that enemy gets damage only.
                BattleEffect effect_shock = Singleton<BattleEffectPool>.Instance.Get(BattleEffectName.shock, null);
                if (effect_shock != null)
                {
                    ExecuteEvents.Execute<IEffectable>(collider.gameObject, null, (x, y) =>
                    {
                        x.Add(effect_shock);
                    });
                }
            }
        }
    }
}
