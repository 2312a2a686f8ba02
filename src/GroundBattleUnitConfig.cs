using System.Xml.Serialization;

/// <summary>
/// How the ground battle viewer shows the troops of one type and affinity: animations, height
/// above the ground, base size and the impact effect of their shots.
/// </summary>
public class GroundBattleUnitConfig : DatatableElement
{
	[XmlAttribute("Affinity")]
	public string Affinity { get; set; }

	[XmlAttribute("AnimatorOverrideController")]
	public string AnimatorOverrideControllerPath { get; set; }

	[XmlAttribute("HasAttackRecoveryAnim")]
	public bool HasAttackRecoveryAnim { get; set; }

	[XmlAttribute("ImpactPrefab")]
	public string ImpactPrefabPath { get; set; }

	/// <summary>
	/// Size of the base drawn under the unit; none when zero.
	/// </summary>
	[XmlAttribute("SocleSize")]
	public float SocleSize { get; set; }

	[XmlAttribute("TroopType")]
	public GroundBattleTroopType TroopType { get; set; }

	/// <summary>
	/// How high above the ground the unit is drawn (flying troops).
	/// </summary>
	[XmlAttribute("VisualYPositionOffset")]
	public float VisualYPositionOffset { get; set; }
}
