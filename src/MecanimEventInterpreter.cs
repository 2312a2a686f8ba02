using UnityEngine;

/// <summary>
/// Turns a ship model's animation events into module actions.
/// </summary>
public class MecanimEventInterpreter : MonoBehaviour
{
}
