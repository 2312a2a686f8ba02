/*
 * Builds the list of embedded unlock sub-panels for a technology: one entry per unlock, each using
 * the TechnologyUnlockEmbedded description and the unlock itself as target. When the context
 * resolves to a SimulationObject, unlocks whose prerequisites fail for it are left out. With no
 * usable context, every unlock is kept. An empty result hides the panel.
 */
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Simulation;


public class PanelFeatureTechnologyUnlocks : GuiPanelFeatureContainer
{
	public override void Bind(string content, object target, object context)
	{
		base.Bind(content, target, context);
		// Entries from a previous bind are discarded before the target is checked, so a failed
		// bind leaves no stale sub-panels.
		base.subPanelFeaturesParams.Clear();
		if (target == null)
		{
			this.FailAndHide("Target is null.", new object[0]);
			return;
		}
		ITechnologyUnlocksProvider technologyUnlocksProvider = target as ITechnologyUnlocksProvider;
		if (technologyUnlocksProvider == null)
		{
			this.FailAndHide("Target '{0}' is not a ITechnologyUnlocksProvider.", new object[]
			{
				this.target
			});
			return;
		}
		foreach (GuiUnlock guiUnlock in technologyUnlocksProvider.TechnologyUnlocks)
		{
			IPrerequisiteProvider prerequisiteProvider = guiUnlock.Unlock as IPrerequisiteProvider;
			if (prerequisiteProvider != null)
			{
				// The context may be a wrapper or the simulation object itself; any other type
				// disables the prerequisite check.
				SimulationObject simulationObject = null;
				if (this.context is SimulationObjectWrapper)
				{
					simulationObject = ((SimulationObjectWrapper)this.context).SimulationObject;
				}
				else if (this.context is SimulationObject)
				{
					simulationObject = (SimulationObject)this.context;
				}
				if (simulationObject != null)
				{
					// Only unlocks that carry prerequisites can be skipped; the check uses the
					// UnlockAvailability flag.
					if (!PrerequisiteHelper.CheckPrerequisites(simulationObject, prerequisiteProvider, ConstructionFlags.UnlockAvailability))
					{
						continue;
					}
				}
			}
			base.subPanelFeaturesParams.Add(new GuiPanelFeature.SubPanelFeatureInfo(this.tooltipDescriptionsDatabase.GetValue("TechnologyUnlockEmbedded"), guiUnlock.Name, guiUnlock, this.context));
		}
		if (base.subPanelFeaturesParams.Count == 0)
		{
			base.AgeTransform.Visible = false;
			return;
		}
	}
}
