/// <summary>
/// Designer-edited rating chart for one attribute: its name plus a list of increments, each tied to
/// a number of upgrades.
/// </summary>
[System.Serializable]
/// <summary>
/// An attribute of a hero's rating chart
/// </summary>
public class HeroAttributeUpgradeRatingDataList
{
	[System.Serializable]
	public class Data
	{
        /// <summary>
		/// The amount of increase of this attribute
		/// </summary>
		public float upgradeValue;
		/// <summary>
		/// After upgrading how many times, will this value grow
		/// </summary>
		public int upgradePeriod = 4;
	}
	public string attribute;
	public System.Collections.Generic.List<Data> list;

	public HeroAttributeUpgradeRatingDataList()
	{
		// Five entries by default, each with upgradeValue 0 and upgradePeriod 4.
		list = new System.Collections.Generic.List<Data>{
			new Data(),
			new Data(),
			new Data(),
			new Data(),
			new Data()
		};
	}
}
