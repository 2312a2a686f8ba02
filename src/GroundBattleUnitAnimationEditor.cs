/*
 * Editor helper for previewing unit animations: whenever inspector values change, it strips a
 * leading "Affinity" from the faction and loads the matching override controller from Resources
 * into the Animator.
 */
using Cyrotor.Unity.Audio;
using UnityEngine;

public class GroundBattleUnitAnimationEditor : MonoBehaviour
{
	#region OnValidate enabled serialized fields

	[SerializeField]
	private string faction;

	[SerializeField]
	private GroundBattleTroopType troopType;

	#endregion

	private Animator animator;

	/// <summary>
	/// Empty receivers give the clips' animation events a method to call on this object.
	/// </summary>
	public void OnInstantiateImpactAnimEvent ()
	{
	}

	public void OnPlayAudioMaterialAnimEvent (AudioMaterial audioMaterial)
	{
	}

	private void OnValidate ()
	{
		if (this.faction.StartsWith ("Affinity"))
		{
			this.faction = this.faction.Substring ("Affinity".Length);
		}

		if (this.animator == null)
		{
			this.animator = base.GetComponent<Animator>();
		}

		string path = string.Format ("Prefabs/Game/GroundBattle/AnimationOverrideControllers/{0}/{1}/AnimOverride", faction, troopType);
		this.animator.runtimeAnimatorController = Resources.Load (path) as AnimatorOverrideController;
	}
}
