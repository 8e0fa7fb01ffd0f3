using System;

/// <summary>
/// The health bar of a damagable object: follows its owner's hit points, and calls
/// OnUIBarReachedZero once when they run out.
/// </summary>
public class DamagableObjectHPBar : UIBar
{
    public Action<UIBar> OnUIBarReachedZero;
    private IHealth owner;
    private bool reachedZero;

    public void Init(IHealth health)
    {
        owner = health;
        reachedZero = false;
        MaxValue = health.MaxHP;
        SetValue(health.CurrentHP);
        UpdateInstantly();
    }

    protected override void Update()
    {
        if (owner != null)
        {
            MaxValue = owner.MaxHP;
            SetValue(owner.CurrentHP);
            if (CurrentValue <= 0f && !reachedZero)
            {
                reachedZero = true;
                if (OnUIBarReachedZero != null)
                {
                    OnUIBarReachedZero(this);
                }
            }
            else if (CurrentValue > 0f)
            {
                reachedZero = false;
            }
        }
        base.Update();
    }
}
