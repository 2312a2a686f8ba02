using UnityEngine;

/// <summary>
/// The animation events of a ship model's animator, by animation.
/// </summary>
public class MecanimEventData : MonoBehaviour
{
}
