/*
 * Wraps a wrecked mothership for the GUI of the reclaim-mothership action. It picks a tooltip
 * class by whether the viewing empire has motherships. It supplies one shared simulation
 * descriptor, cached after the first successful database lookup. The cost text is the action's
 * costs plus the retrofit cost to the empire's latest mothership design. Only the constructor that
 * takes a running action marks the wrapper as ongoing, and that empties the cost text.
 */
namespace Cyrotor.Gui
{
	using Cyrotor;
	using Cyrotor.Unity.Framework;
	using Cyrotor.Unity.Simulation;
	using System.Collections.Generic;

	public class GuiWreckedMothership : GuiShip, IFinalCostsProvider, IDescriptorEffectProvider
	{
		private static readonly StaticString WreckedMothershipDescriptorName = "FakeWreckedMothershipEffect";

		private static readonly StaticString TargetDefaultClass = "FakeWreckedMothershipEffect";

		/// <summary>
		/// This static cache is shared by all instances. While the descriptor is missing from the
		/// database, it stays null and the lookup repeats on the next access.
		/// </summary>
		private static SimulationDescriptor wreckedMothershipDescriptor;

		private bool onGoing;

		private GuiEmpire empireLooking;

		public override string TooltipClass
		{
			get
			{
				if (this.empireLooking != null && this.empireLooking.Empire.HasMotherships)
				{
					return "WreckedMothershipVampirilis";
				}
				return "WreckedMothership";
			}
		}

		public ReclaimMothershipFleetActionDefinition Definition
		{
			get;
			private set;
		}

		public override string Description
		{
			get
			{
				global::Gui.AssertNotNull(this.Definition);
				// With onGoing false, the key gets the "OnGoing" prefix; with onGoing true, the
				// definition name is used as is.
				if (!this.onGoing)
				{
					return global::Gui.GetLocalizedDescription("OnGoing" + this.Definition.Name);
				}
				return global::Gui.GetLocalizedDescription(this.Definition.Name);
			}
		}

		public StaticString DefaultClass
		{
			get
			{
				return GuiWreckedMothership.TargetDefaultClass;
			}
		}

		private static SimulationDescriptor WreckedMothershipDescriptor
		{
			get
			{
				if (GuiWreckedMothership.wreckedMothershipDescriptor == null)
				{
					IDatabase<SimulationDescriptor> database = Databases.GetDatabase<SimulationDescriptor>(false);
					SimulationDescriptor wreckedDescriptor;
					if (database.TryGetValue(WreckedMothershipDescriptorName, out wreckedDescriptor))
					{
						GuiWreckedMothership.wreckedMothershipDescriptor = wreckedDescriptor;
					}
				}
				return GuiWreckedMothership.wreckedMothershipDescriptor;
			}
		}

		public GuiWreckedMothership(ReclaimMothershipFleetActionDefinition definition, Mothership mothership, GuiEmpire empireLooking) 
			: base(mothership)
		{
			this.Definition = definition;
			this.empireLooking = empireLooking;
		}

		public GuiWreckedMothership(ReclaimMothershipFleetActionDefinition definition, EntityActionContext_WreckedMothership context, GuiEmpire empireLooking) 
			: base(context.Mothership)
		{
			this.Definition = definition;
			this.empireLooking = empireLooking;
		}

		/// <summary>
		/// The casts yield null for any other types, so the definition and the context must be the
		/// wrecked-mothership kinds. A null context fails when the chained constructor reads its
		/// Mothership.
		/// </summary>
		public GuiWreckedMothership(EntityActionDefinition definition, EntityActionContext context, GuiEmpire empireLooking)
			: this(definition as ReclaimMothershipFleetActionDefinition, context as EntityActionContext_WreckedMothership, empireLooking)
		{
		}

		public GuiWreckedMothership(ReclaimMothershipFleetAction action, GuiEmpire empireLooking) 
			: this(action.Definition, action.Context, empireLooking)
		{
			this.onGoing = true;
		}

		public IEnumerable<SimulationDescriptor> GetDescriptors()
		{
			yield return GuiWreckedMothership.WreckedMothershipDescriptor;
		}

		public string GetFinalCostsString(ICostResolutionContext costResolutionContext)
		{
			if (this.onGoing)
			{
				return string.Empty;
			}
			global::Gui.AssertNotNull(this.Definition);
			List<ICost> actionCosts = new List<ICost>();
			// Costs come first, then ExtraCosts; either may be null, and a null one is skipped.
			if (this.Definition.Costs != null)
			{
				actionCosts.AddRange(this.Definition.Costs);
			}
			if (this.Definition.ExtraCosts != null)
			{
				actionCosts.AddRange(this.Definition.ExtraCosts);
			}
			string actionCostsText = global::Gui.FormatCosts(actionCosts.ToArray(), costResolutionContext, null, global::Gui.Rounding.None);
			ShipDesign latestMothershipShipDesign = Mothership.GetLatestMothershipShipDesign(costResolutionContext.Empire);
			// Without a mothership design for the empire there is no retrofit to price, so only
			// the action costs are shown.
			if (latestMothershipShipDesign == null)
			{
				return actionCostsText;
			}
			List<RetrofitCost> retrofitCosts = DepartmentOfTheTreasury.GetRetrofitCosts(costResolutionContext.Empire, this.Ship, latestMothershipShipDesign);
			string retrofitCostsText = global::Gui.FormatCosts(retrofitCosts.ToArray(), costResolutionContext, null, global::Gui.Rounding.None);
			// The " + " joiner appears only when both parts are non-empty, so if one part is empty
			// the other is returned alone.
			if (!string.IsNullOrEmpty(actionCostsText) && !string.IsNullOrEmpty(retrofitCostsText))
			{
				return actionCostsText + " + " + retrofitCostsText;
			}
			return actionCostsText + retrofitCostsText;
		}
	}
}
