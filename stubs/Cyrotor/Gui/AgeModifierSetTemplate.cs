// Stand-in for the framework's GUI animation: a named, reusable list of modifier items.
using UnityEngine;

public class AgeModifierSetTemplate : MonoBehaviour
{
	public AgeModifierItem[] ModifierItems { get; set; } = new AgeModifierItem[0];
}
