/*
 * Applies zone effects and fleet descriptors from its definition while the fleet action runs. It
 * cancels the action when the empire no longer meets the honor threshold, checked on each honor
 * change and on encounter state changes. Two persisted flags record which effects were applied, so
 * ClientFinalize removes exactly those, even after a reload.
 */
using Cyrotor;
using Cyrotor.Unity.Simulation;
using Cyrotor.Serialization;

public class HonorFleetAction : FleetAction
{
	/// <summary>
	/// Serialized with the action so ClientFinalize after loading knows to remove zone effects.
	/// </summary>
	private bool zoneEffectsApplied;

	/// <summary>
	/// Serialized like zoneEffectsApplied; records that SimulationDescriptors were added to the
	/// fleet.
	/// </summary>
	private bool fleetEffectsApplied;

	private DepartmentOfTheTreasury departmentOfTheTreasury;

	public override bool SkipSerialization => false;

	public HonorFleetActionDefinition HonorFleetActionDefinition => base.Definition as HonorFleetActionDefinition;

	public HonorFleetAction(ulong entityActionID, HonorFleetActionDefinition definition, Fleet initiator)
		: base(entityActionID, definition, initiator, null)
	{
	}

	protected HonorFleetAction()
	{
	}

	public override void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
		fleetEffectsApplied = serializer.SerializeAttribute("FleetEffectsApplied", fleetEffectsApplied);
		zoneEffectsApplied = serializer.SerializeAttribute("ZoneEffectsApplied", zoneEffectsApplied);
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
	}

	public override bool Load()
	{
		if (!base.Load())
		{
			return false;
		}
		Game.AssertNotNull(base.Fleet);
		base.Fleet.EncounterStateChanged += Fleet_EncounterStateChanged;
		Game.AssertNotNull(base.Fleet.Empire);
		departmentOfTheTreasury = base.Fleet.Empire.GetAgency<DepartmentOfTheTreasury>();
		Game.AssertNotNull(departmentOfTheTreasury);
		departmentOfTheTreasury.ResourcePropertyChange += DepartmentOfTheTreasury_ResourcePropertyChange;
		return true;
	}

	public override void Release()
	{
		if (base.Fleet != null)
		{
			base.Fleet.EncounterStateChanged -= Fleet_EncounterStateChanged;
		}
		if (departmentOfTheTreasury != null)
		{
			departmentOfTheTreasury.ResourcePropertyChange -= DepartmentOfTheTreasury_ResourcePropertyChange;
			departmentOfTheTreasury = null;
		}
		base.Release();
	}

	public override bool CanBeCancelled()
	{
		if (!base.CanBeCancelled())
		{
			return false;
		}
		if (base.Fleet != null && base.Fleet.IsInEncounter)
		{
			return false;
		}
		return true;
	}

	protected override void ClientInitialize()
	{
		base.ClientInitialize();
		// Zone effects need an effect zone with a radius above zero and at least one effect.
		bool canApplyZoneEffects = base.Fleet.EffectZone != null && base.Fleet.EffectZone.EffectZoneRadius > 0f && HonorFleetActionDefinition.ZoneEffects.Length > 0;
		if (canApplyZoneEffects)
		{
			zoneEffectsApplied = true;
			for (int i = 0; i < HonorFleetActionDefinition.ZoneEffects.Length; i++)
			{
				base.Fleet.EffectZone.AddEffect(HonorFleetActionDefinition.ZoneEffects[i]);
			}
		}
		// Unless the definition cumulates them, applied zone effects replace the fleet
		// descriptors. Example: radius 5 with one zone effect and cumulation off means no
		// descriptors are added.
		if (!HonorFleetActionDefinition.CumulateTargetDescriptorsAndZoneEffects && canApplyZoneEffects)
		{
			return;
		}
		if (HonorFleetActionDefinition.SimulationDescriptors.Length > 0)
		{
			fleetEffectsApplied = true;
			for (int j = 0; j < HonorFleetActionDefinition.SimulationDescriptors.Length; j++)
			{
				base.Fleet.AddDescriptor(HonorFleetActionDefinition.SimulationDescriptors[j]);
			}
			base.Fleet.Refresh();
		}
	}

	protected override void ClientFinalize()
	{
		// A destroyed fleet has nothing removed.
		if (!base.Fleet.IsDestroyed)
		{
			if (zoneEffectsApplied)
			{
				for (int i = 0; i < HonorFleetActionDefinition.ZoneEffects.Length; i++)
				{
					base.Fleet.EffectZone.RemoveEffect(HonorFleetActionDefinition.ZoneEffects[i]);
				}
			}
			if (fleetEffectsApplied)
			{
				for (int j = 0; j < HonorFleetActionDefinition.SimulationDescriptors.Length; j++)
				{
					base.Fleet.RemoveDescriptor(HonorFleetActionDefinition.SimulationDescriptors[j]);
				}
			}
		}
		base.ClientFinalize();
	}

	private void DepartmentOfTheTreasury_ResourcePropertyChange(object sender, ResourcePropertyChangeEventArgs e)
	{
		if (e.ResourceDefinition.Name != DepartmentOfTheTreasury.Resources.EmpireHonor)
		{
			return;
		}
		// Only honor changes count. CanBeCancelled is false during an encounter, so no
		// cancellation happens then.
		if (CanBeCancelled() && !HonorThresholdDefinition.CheckEmpire(departmentOfTheTreasury.Empire, HonorFleetActionDefinition.HonorThresholdName, HonorFleetActionDefinition.CheckType))
		{
			CancelAction();
		}
	}

	private void Fleet_EncounterStateChanged(object sender, System.EventArgs e)
	{
		// Checked again when the encounter state changes, so a threshold failure during an
		// encounter can cancel the action once it ends.
		if (CanBeCancelled() && !HonorThresholdDefinition.CheckEmpire(base.Fleet.Empire, HonorFleetActionDefinition.HonorThresholdName, HonorFleetActionDefinition.CheckType))
		{
			CancelAction();
		}
	}
}
