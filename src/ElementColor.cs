/*
 * Maps each element to a display color and a ball beam-light color from fixed static fields,
 * returning white for any element not listed.
 */
using UnityEngine;

public static class ElementColor
{
	public static Color GetElementColor(ElementType elementType){
		switch (elementType) {
		case ElementType.None:
			return color_none;
		case ElementType.Fire:
			return color_fire;
		case ElementType.Water:
			return color_water;
		case ElementType.Electricity:
			return color_electricity;
		case ElementType.Nature:
			return color_nature;
		default:
			return Color.white;
		}
	}
	public static Color GetBallBeamLightColor(ElementType elementType){
		switch (elementType) {
		case ElementType.None:
			return beamLight_color_none;
		case ElementType.Fire:
			return beamLight_color_fire;
		case ElementType.Water:
			return beamLight_color_water;
		case ElementType.Electricity:
			return beamLight_color_electricity;
		case ElementType.Nature:
			return beamLight_color_nature;
		default:
			return Color.white;
		}
	}

	/// <summary>
	/// Components are written as 0 to 255 values divided by 255, so 213/255 gives about 0.835; the
	/// three-argument constructor leaves alpha at 1.
	/// </summary>
	private static Color color_none = new Color (255/255f, 255/255f, 255/255f);
	private static Color color_fire = new Color (213/255f, 0/255f, 0/255f);
	private static Color color_water = new Color (0/255f, 123/255f, 180/255f);
	private static Color color_electricity = new Color (255/255f, 186/255f, 0/255f);
	private static Color color_nature = new Color (7/255f, 139/255f, 0/255f);

	private static Color beamLight_color_none = new Color (255/255f, 255/255f, 255/255f);
	/// <summary>
	/// Beam colors repeat the element colors with alpha 180/255, about 0.71, while the none beam
	/// stays fully opaque.
	/// </summary>
	private static Color beamLight_color_fire = new Color (213/255f, 0/255f, 0/255f,180/255f);
	private static Color beamLight_color_water = new Color (0/255f, 123/255f, 180/255f,180/255f);
	private static Color beamLight_color_electricity = new Color (255/255f, 186/255f, 0/255f,180/255f);
	private static Color beamLight_color_nature = new Color (7/255f, 139/255f, 0/255f,180/255f);
}
