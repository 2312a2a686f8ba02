// Stand-in for the effects system's shield look: a data asset with no drawing.
using UnityEngine;

public class HxFxShieldData : ScriptableObject
{
}
