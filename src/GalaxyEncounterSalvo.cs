/*
 * Represents a salvo in a galaxy encounter and mirrors its health changes, incoming attacks and
 * removal to the salvo alteration service under an integer salvo id. Ignite binds the launcher,
 * maximum health and that id, and must run before health or attack events so the id and ratios are
 * valid. On destruction or release the id returns to -1 and the GUID to zero.
 */
using System.Collections;
using Cyrotor.Unity.Framework;

public class GalaxyEncounterSalvo : GalaxyEncounterEntity
{
	public GalaxyEncounterEntity Launcher { get; private set; }

	public override EncounterEntity EncounterEntity
	{
		get
		{
			return null;
		}
	}

	public override IEncounterEntity Parent
	{
		get
		{
			return this.Launcher;
		}
	}

	public override EncounterEntityType Type
	{
		get
		{
			return EncounterEntityType.Salvo;
		}
	}

	public float MaximumHealth { get; private set; }

	public override bool IsTrackedByDirector
	{
		get
		{
			return false;
		}
	}

	public void Ignite(GameEntityGUID encounterEntityGUID, GalaxyEncounterEntity launcher, float maximumHealth, int projectilesCount)
	{
		// Clearing both destruction flags lets a released instance be ignited again.
		this.EncounterEntityGUID = encounterEntityGUID;
		this.Launcher = launcher;
		this.MaximumHealth = maximumHealth;
		IGalaxyEncounterSalvoAlterationService service = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
		this.salvoId = service.GetSalvoId(encounterEntityGUID);
		this.HasBeenDestroyed = false;
		this.IsBeingDestroyed = false;
	}

	public override void OnUpdateHealth(float newHealth, float deltaHealth, float newHealthRatio)
	{
		// Alterations sent from here always carry time 0.0.
		double time = 0.0;
		if (deltaHealth != 0f)
		{
			IGalaxyEncounterSalvoAlterationService service = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
			if (service != null)
			{
				// The delta is normalised by maximum health, so losing 25 of 100 sends -0.25.
				service.AddAlteration(new GalaxyEncounterSalvoAlteration_UpdateHealth(this.salvoId, time, newHealthRatio, deltaHealth / this.MaximumHealth));
			}
		}
		base.OnUpdateHealth(newHealth, deltaHealth, newHealthRatio);
	}

	public override void OnDestructionComplete()
	{
		// Skips a repeated completion so the service is not asked to remove the salvo twice.
		if (this.HasBeenDestroyed)
		{
			return;
		}
		this.Launcher = null;
		this.EncounterEntityGUID = GameEntityGUID.Zero;
		IGalaxyEncounterSalvoAlterationService service = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
		// The -1 check stops RemoveSalvo from running for a salvo that was never registered or was
		// already removed.
		if (service != null && this.salvoId != -1)
		{
			service.RemoveSalvo(this.salvoId);
			this.salvoId = -1;
		}
		base.OnDestructionComplete();
	}

	public override void Release()
	{
		base.Release();
		this.Launcher = null;
		this.salvoId = -1;
		this.EncounterEntityGUID = GameEntityGUID.Zero;
	}

	public void OnBeeingAttacked(GameEntityGUID targetEncounterGUID, GameEntityGUID salvoEncounterGUID, GalaxyWeaponDefinition weaponDefinition, double hitTime, double shootingDuration)
	{
		// Attacks aimed at other entities are ignored.
		if (this.EncounterEntityGUID != targetEncounterGUID)
		{
			return;
		}
		IGalaxyEncounterSalvoAlterationService service = Services.GetService<IGalaxyEncounterSalvoAlterationService>();
		if (service != null)
		{
			// Index 0 is used when the weapon or its material is missing.
			int projectileMaterialId = (weaponDefinition != null && weaponDefinition.ProjectileMaterial != null) ? weaponDefinition.ProjectileMaterial.Index : 0;
			int launcherSalvoId = service.GetSalvoId(salvoEncounterGUID);
			// The window ends at hitTime plus shootingDuration, so 2.0 and 0.5 give 2.5.
			service.AddAlteration(new GalaxyEncounterSalvoAlteration_Attacked(this.salvoId, projectileMaterialId, hitTime, hitTime + shootingDuration, launcherSalvoId));
		}
	}

	protected override void BuildAlterations()
	{
		base.BuildAlterations();
		this.AlterationController.AddAlteration(new Alteration_UpdateProperty());
		this.AlterationController.AddAlteration(new Alteration_UpdateHealth());
		this.AlterationController.AddAlteration(new Alteration_Destruction());
	}

	protected override IEnumerator Start()
	{
		yield return base.StartCoroutine(this.BuildAlterationController());
	}

	private float currentHealthRatio = 1f;

	/// <summary>
	/// -1 means no id is currently held from the service.
	/// </summary>
	private int salvoId = -1;
}
