/// <summary>
/// Tracks an integer energy amount between zero and a cap read from a CustomAttribute built from
/// maxEnergy; Add clamps down to the attribute's current value, Lose clamps at zero, and Clear
/// empties energy and removes the cap's modifiers.
/// </summary>
public class EnergyInventory
{
	public int currentEnergy;
	public const int maxEnergy = 99;
	CustomAttribute maxEnergyAttribute;
	public EnergyInventory ()
	{
		currentEnergy = 0;
		maxEnergyAttribute = new CustomAttribute (maxEnergy);
	}
	public int MaxEnergy{get{ return maxEnergyAttribute.CurrentIntValue;}}
	public CustomAttribute MaxEnergyAttribute{ get { return maxEnergyAttribute; } }


	public void Add(int amount){
		this.currentEnergy += amount;
		if (currentEnergy > MaxEnergy) {
			currentEnergy = MaxEnergy;
		}
	}
	public void Lose(int amount){
		this.currentEnergy -= amount;
		if (currentEnergy < 0)
			currentEnergy = 0;
	}
	public void Clear(){
		this.currentEnergy = 0;
		maxEnergyAttribute.ClearModifier ();
	}
	public bool CanAfford(int amount){
		return amount <= currentEnergy ;
	}
}
