/*
 * ScriptableObject asset holding five colors that can be edited in the inspector. Properties
 * expose them read-only as Color, converting from the stored Color32 values.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "LightBarColors", menuName = "ScriptableObjects/Light Bar Colors")]
public class LightBarColors : ScriptableObject {
	[SerializeField] private Color32 transversiumColor = new Color32(0x46, 0x26, 0x00, 0xFF);
	[SerializeField] private Color32 cloakColor        = new Color32(0x00, 0x46, 0x2C, 0xFF);
	[SerializeField] private Color32 hologramColor     = new Color32(0x32, 0x00, 0x46, 0xFF);
	[SerializeField] private Color32 bulletColor       = new Color32(0x46, 0x3F, 0x37, 0xFF);
	[SerializeField] private Color32 sunColor          = new Color32(0x45, 0x46, 0x00, 0xFF);
	
	/// <summary>
	/// Color32 converts implicitly to Color by dividing each byte by 255, so 0xFF becomes 1.
	/// </summary>
	public Color TransversiumColor => transversiumColor;
	public Color CloakColor => cloakColor;
	public Color HologramColor => hologramColor;
	public Color BulletColor => bulletColor;
	public Color SunColor => sunColor;
}
