/*
 * Gives a simulation effect area its visual form. Ignite stores the area, asks the galaxy entity
 * mapping service to instantiate the matching visual, attaches that visual under this object and
 * then builds the alteration controller. Release drops the area reference after the base release.
 */
#region

using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

#endregion

public class GalaxyEncounterEffectArea : GalaxyEncounterEntity
{
	private EncounterEffectArea encounterEffectArea;

	public override EncounterEntity EncounterEntity
	{
		get
		{
			return this.encounterEffectArea;
		}
	}

	/// <summary>
	/// Because this is an iterator, the null check and both exceptions only run on the coroutine's
	/// first step, not when Ignite is called.
	/// </summary>
	public IEnumerator Ignite(EncounterEffectArea encounterEffectArea)
	{
		if (encounterEffectArea == null)
		{
			throw new ArgumentNullException("encounterEffectArea");
		}
		this.EncounterEntityGUID = encounterEffectArea.EncounterEntityGUID;
		this.encounterEffectArea = encounterEffectArea;
		IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
		if (mappingService == null)
		{
			throw new Cyrotor.Diagnostics.Exception("The IGalaxyEntityMappingService could not be found...");
		}
		// The context registers the area's simulation object under the name EffectArea for the
		// mapping service to use while instantiating.
		InterpreterContext context = new InterpreterContext();
		context.Register("EffectArea", this.encounterEffectArea.SimulationObject);
		GameObject visualGameObject = mappingService.Instantiate("EncounterEffectArea", this.encounterEffectArea.SimulationObject, context);
		if (visualGameObject != null)
		{
			visualGameObject.transform.parent = base.transform;
			// This sets the local position, so the visual is placed at this object's
			// position whatever it is in the world.
			visualGameObject.transform.localPosition = Vector3.zero;
			visualGameObject.transform.localRotation = Quaternion.identity;
		}
		yield return base.BuildAlterationController();
		yield break;
	}

	public override void Release()
	{
		base.Release();
		this.encounterEffectArea = null;
	}
}
