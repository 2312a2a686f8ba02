/*
 * Answers AI-side queries against the live game. A pooled job receives one message, and
 * ProcessMessage type-tests it against each supported message class. For each match it runs
 * Process(), the matching handler, Processed() and then the sender's OnMessageProcessed, in that
 * order. The handlers are overloads of ProcessSynchronizationMessage, picked by the static type of
 * the cast variable, plus a REST handler that serializes URI-resolved objects into a stream and a
 * ship-layout handler that builds a temporary ship design. Handlers find empires and entities
 * through framework services or the Game weak reference, price items through
 * DepartmentOfTheTreasury, and write snapshot structures back into the message itself. Most
 * handlers return silently when a lookup fails and log, rather than rethrow, exceptions raised
 * while computing costs.
 */
using System;
using System.Collections.Generic;
using Cyrotor.Unity.AI;
using UnityEngine;

/// <summary>
/// Message job whose handlers fill the received message in place; the handlers return nothing, so
/// the caller reads the results from the message after OnMessageProcessed.
/// </summary>
public class SynchronizationJob : PoolableMessageJob<Cyrotor.AI.Common.IO.GameStateSyncMessage>
{
	/// <summary>
	/// Only the ship-layout, quest-gain, tradable and wrecked-mothership handlers read the game
	/// through this reference's Target; the other handlers fetch it from IGameService instead, so
	/// this must be set before those four message kinds arrive.
	/// </summary>
	public Cyrotor.WeakReference<Game> Game
	{
		get;
		set;
	}

	/// <summary>
	/// Source of the stream holder that ProcessDefaultRestMessage writes the REST reply into; only
	/// REST request messages use it.
	/// </summary>
	public AIStreamHolderController SafeStreamHolderRepository
	{
		get;
		set;
	}

	/// <summary>
	/// Its JsonSerializer writes both normal REST responses and error responses, so it must be set
	/// before any REST request is processed.
	/// </summary>
	public JsonController JsonRepository
	{
		get;
		set;
	}

	/// <summary>
	/// Single-flag filter used by the diplomatic-term handler in two ways: it limits the
	/// prerequisite check to technology prerequisites, and the same array instance becomes the
	/// Failures list of every term whose check fails.
	/// </summary>
	private readonly string[] technologyPrerequisiteFlag = new string[] { ConstructionFlags.Technology };

	public SynchronizationJob() 
	{
	}

	/// <summary>
	/// Maps a diplomatic action definition to the action-type label reported to the AI, testing
	/// definition types first and names or state last. The first matching branch wins, so the order
	/// decides the label when several would match. The caller skips any definition that yields
	/// null.
	/// </summary>
	public static string GetActionTypeFromDefinition(EmpireDiplomaticActionDefinition def)
	{
		if (def is AskForMinorQuestEmpireActionDefinition)
		{
			return "Quest";
		}
		// An AssimilateEmpireActionDefinition named "RazeMinorEmpireAction" is reported as
		// "VampirilisRaze"; any other definition of that type is reported as "Assimilate".
		if (def is AssimilateEmpireActionDefinition)
		{
			if (def.Name == "RazeMinorEmpireAction")
			{
				return "VampirilisRaze";
			}
			return "Assimilate";
		}
		else if (def is CreateAllianceEmpireActionDefinition)
		{
			return "Brainwash";
		}
		else if (def is EmpireDiplomaticActionDynamicCostDefinition)
		{
			return "Bribe";
		}
		else if (def.ResultingDiplomaticRelationState == DiplomaticRelationState.Names.Minor.War)
		{
			return "War";
		}
		else if (def.Name == "FirstContactEmpireAction")
		{
			return "FirstContact";
		}
		else if (def.TemporaryEffect == "MinorRelationWithMajorDevelopmentGrants")
		{
			return "DevelopmentGrants";
		}
		else if (def is EmpireDiplomaticMigrationActionDefinition)
		{
			return "SelectiveMigration";
		}
		else if (def is EmpireDiplomaticGivePopulationAsShipActionDefinition)
		{
			return "GivePopulationAsShip";
		}
		else if (def.Name == "EmpireDiplomaticEssenceAction")
		{
			return "CollectEssence";
		}
		else if (def.Name == "GhostifyEmpireAction")
		{
			return "Assimilate";
		}

		// Null means the action is not reported; the diplomatic-action handler continues to the
		// next minor empire without adding a snapshot.
		return null;
	}

	/// <summary>
	/// Builds the cost snapshot for one diplomatic term as seen by empireReference, with
	/// empireWhichProvides and empireWhichReceives setting the direction. Buyout costs are always
	/// zero here. Each entry's amount comes from whichever concrete cost class the term's cost
	/// belongs to.
	/// </summary>
	private static Cyrotor.AI.Common.DataStructure.CostsSnapshot GenerateCostSnapshot(Empire empireReference, Empire empireWhichProvides, Empire empireWhichReceives, DiplomaticTermDefinition diplomaticTerm)
	{
		var costSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
		try
		{
			costSnapshot_Struct.BuyoutCost = 0f;
			costSnapshot_Struct.BuyoutByEmpirePointCost = 0f;
			// A term with no DiplomaticCosts gets an empty array rather than null, so readers can
			// always iterate Costs.
			costSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[(diplomaticTerm.DiplomaticCosts != null ? diplomaticTerm.DiplomaticCosts.Length : 0)];
			if (diplomaticTerm.DiplomaticCosts != null)
			{
				for (int i = 0; i < diplomaticTerm.DiplomaticCosts.Length; i++)
				{
					IDiplomaticCost diplomaticCost = diplomaticTerm.DiplomaticCosts[i];
					// The amount stays -1 when a cost is neither a DiplomaticCost nor a
					// DiplomaticCustomCost, which marks it as not computable.
					float amount = -1f;
					DiplomaticCost diplomaticCostRegular = diplomaticCost as DiplomaticCost;
					if (diplomaticCostRegular != null)
					{
						// empireReference is passed as both of the first two arguments, so the
						// value is always evaluated from the reference empire's point of view.
						amount = diplomaticCostRegular.GetValueFor(empireReference, empireReference, empireWhichProvides, empireWhichReceives);
					}
					DiplomaticCustomCost diplomaticCustomCost = diplomaticCost as DiplomaticCustomCost;
					if (diplomaticCustomCost != null)
					{
						amount = diplomaticCustomCost.GetValueFor(empireReference, empireReference, empireWhichProvides, empireWhichReceives);
					}
					costSnapshot_Struct.Costs[i] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(diplomaticCost.ResourceName, amount, true, true);
				}
			}
		}
		catch (Exception e)
		{
			Cyrotor.Diagnostics.LogError("Invalid cost for {0}.", diplomaticTerm.Name);
			Cyrotor.Diagnostics.LogException(e);
		}

		return costSnapshot_Struct;
	}

	/// <summary>
	/// Each block is a separate test with no else, so a message that is an instance of several
	/// listed classes is handled by every matching block, in the order written. Process() must run
	/// before the handler and Processed() after it, and the sender is notified only after
	/// Processed().
	/// </summary>
	protected override void ProcessMessage()
	{
		// REST requests are answered by serializing the URI-resolved objects into a stream, not by
		// filling snapshot fields.
		var restRequestMessage = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.RestRequestMessage;
		if (restRequestMessage != null)
		{
			restRequestMessage.Process();
			this.ProcessDefaultRestMessage(restRequestMessage);
			restRequestMessage.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(restRequestMessage);
		}

		// Also catches SyncTechnologies messages, which the prerequisite handler detects and
		// extends with technology state and tradability.
		var synchronizationPrerequisite = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncPrerequisite;
		if (synchronizationPrerequisite != null)
		{
			synchronizationPrerequisite.Process();
			this.ProcessSynchronizationMessage(synchronizationPrerequisite);
			synchronizationPrerequisite.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(synchronizationPrerequisite);
		}

		var synchronizationDiplomaticAction = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncDiplomaticAction;
		if (synchronizationDiplomaticAction != null)
		{
			synchronizationDiplomaticAction.Process();
			// The overload called is chosen by the compile-time type of the variable, so each cast
			// must stay typed as the concrete message class.
			this.ProcessSynchronizationMessage(synchronizationDiplomaticAction);
			synchronizationDiplomaticAction.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(synchronizationDiplomaticAction);
		}

		var synchronizationTerraformationConstructible = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncTerraformationConstructible;
		if (synchronizationTerraformationConstructible != null)
		{
			synchronizationTerraformationConstructible.Process();
			this.ProcessSynchronizationMessage(synchronizationTerraformationConstructible);
			synchronizationTerraformationConstructible.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(synchronizationTerraformationConstructible);
		}

		var syncFactionSpecific = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncFactionSpecific;
		if (syncFactionSpecific != null)
		{
			syncFactionSpecific.Process();
			this.ProcessSynchronizationMessage(syncFactionSpecific);
			syncFactionSpecific.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncFactionSpecific);
		}

		var syncHonorAction = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncHonorAction;
		if (syncHonorAction != null)
		{
			syncHonorAction.Process();
			this.ProcessSynchronizationMessage(syncHonorAction);
			syncHonorAction.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncHonorAction);
		}

		var syncDiplomaticTerm = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncDiplomaticTerm;
		if (syncDiplomaticTerm != null)
		{
			syncDiplomaticTerm.Process();
			this.ProcessSynchronizationMessage(syncDiplomaticTerm);
			syncDiplomaticTerm.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncDiplomaticTerm);
		}

		var syncRecipeCost = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncRecipeCost;
		if (syncRecipeCost != null)
		{
			syncRecipeCost.Process();
			this.ProcessSynchronizationMessage(syncRecipeCost);
			syncRecipeCost.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncRecipeCost);
		}

		var syncQuestActionGain = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncQuestActionGain;
		if (syncQuestActionGain != null)
		{
			syncQuestActionGain.Process();
			this.ProcessSynchronizationMessage(syncQuestActionGain);
			syncQuestActionGain.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncQuestActionGain);
		}

		var syncTradable = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncTradable;
		if (syncTradable != null)
		{
			syncTradable.Process();
			this.ProcessSynchronizationMessage(syncTradable);
			syncTradable.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncTradable);
		}

		var syncElementGain = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncElementGain;
		if (syncElementGain != null)
		{
			syncElementGain.Process();
			this.ProcessSynchronizationMessage(syncElementGain);
			syncElementGain.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncElementGain);
		}

		var syncShipCosts = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncShipCosts;
		if (syncShipCosts != null)
		{
			syncShipCosts.Process();
			this.ProcessSynchronizationMessage(syncShipCosts);
			syncShipCosts.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncShipCosts);
		}

		var syncWreckedMotherShipCosts = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncWreckedMotherShipCosts;
		if (syncWreckedMotherShipCosts != null)
		{
			syncWreckedMotherShipCosts.Process();
			this.ProcessSynchronizationMessage(syncWreckedMotherShipCosts);
			syncWreckedMotherShipCosts.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncWreckedMotherShipCosts);
		}

		var syncOutpostAction = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncOutpostAction;
		if (syncOutpostAction != null)
		{
			syncOutpostAction.Process();
			this.ProcessSynchronizationMessage(syncOutpostAction);
			syncOutpostAction.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncOutpostAction);
		}

		var syncElectionAction = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncElectionAction;
		if (syncElectionAction != null)
		{
			syncElectionAction.Process();
			this.ProcessSynchronizationMessage(syncElectionAction);
			syncElectionAction.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(syncElectionAction);
		}

		var synchronizationTypeByGuid = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.SynchronizationTypeByGuidMessage;
		if (synchronizationTypeByGuid != null)
		{
			synchronizationTypeByGuid.Process();
			this.ProcessSynchronizationMessage(synchronizationTypeByGuid);
			synchronizationTypeByGuid.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(synchronizationTypeByGuid);
		}

		var synchronizationDatatableElementsMessage = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.SynchronizationDatatableElementsMessage;
		if (synchronizationDatatableElementsMessage != null)
		{
			synchronizationDatatableElementsMessage.Process();
			this.ProcessSynchronizationMessage(synchronizationDatatableElementsMessage);
			synchronizationDatatableElementsMessage.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(synchronizationDatatableElementsMessage);
		}

		// Ship layout uses its own method because it has to build and then dispose a temporary
		// ship design.
		var synchronizationShipLayoutMessage = this.MessageHolder.Message as Cyrotor.AI.Common.IO.Messages.SynchronizationShipLayoutMessage;
		if (synchronizationShipLayoutMessage != null)
		{
			synchronizationShipLayoutMessage.Process();
			this.SynchronizeShipDesignLayout(synchronizationShipLayoutMessage);
			synchronizationShipLayoutMessage.Processed();
			this.MessageHolder.Sender.OnMessageProcessed(synchronizationShipLayoutMessage);
		}
	}

	/// <summary>
	/// Resolves the message's URI segments to objects and reports, in two parallel lists, each
	/// object's identifier and runtime type name.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.SynchronizationTypeByGuidMessage synchronizationTypeByGuidMessage)
	{
		var gameEntityGuid_StructList = new List<ulong>();
		var gameEntityType_StructList = new List<string>();
		try
		{
			var iUriService = Cyrotor.Unity.Framework.Services.GetService<IUriService>();
			foreach (var resolvedObject in iUriService.GetObjects(synchronizationTypeByGuidMessage.Segments))
			{
				// Zero is the "no identifier" marker. It stays zero for objects that are neither
				// game entities nor tradables, and also for entities whose GUID is zero.
				var elementGuid = 0uL;
				var type = resolvedObject.GetType();
				var gameEntity = resolvedObject as IGameEntity;
				if (gameEntity != null)
				{
					// Game entities are tested first, so an object that is both an IGameEntity and
					// a Tradable reports its GUID, not its UID.
					elementGuid = gameEntity.GUID;
				}
				else
				{
					var tradable = resolvedObject as Tradable;
					if (tradable != null)
					{
						elementGuid = tradable.UID;
					}
				}

				// Unidentified objects are logged and left out of both lists, which keeps the two
				// lists the same length with matching indices.
				if (elementGuid == 0uL)
				{
					Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.AI, "The element must be a game entity or a tradable. Type={0}", type.Name);
				}
				else
				{
					gameEntityGuid_StructList.Add(elementGuid);
					gameEntityType_StructList.Add(type.Name);
				}
			}
		}
		catch (Exception ex)
		{
			Cyrotor.Diagnostics.LogException(Cyrotor.Diagnostics.Flags.AI, ex);
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.AI, "Failed to retrieve game entities for uri '{0}'.", synchronizationTypeByGuidMessage.Uri);
		}

		// Assigned outside the try, so the message always receives lists, empty when resolution
		// fails at once.
		synchronizationTypeByGuidMessage.GameEntityGuid = gameEntityGuid_StructList;
		synchronizationTypeByGuidMessage.GameEntityType = gameEntityType_StructList;
	}
	
	/// <summary>
	/// Same pattern as the GUID variant, but for datatable elements: it reports each element's Name
	/// and runtime type name in parallel arrays.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.SynchronizationDatatableElementsMessage synchronizationDatatableElementsMessage)
	{
		var datatableElementName_StructList = new List<string>();
		var datatableElementType_StructList = new List<string>();
		try
		{
			var iUriService = Cyrotor.Unity.Framework.Services.GetService<IUriService>();
			foreach (var uriObject in iUriService.GetObjects(synchronizationDatatableElementsMessage.Segments))
			{
				var datatableElement = uriObject as Cyrotor.Unity.Framework.IDatatableElement;
				if (datatableElement == null)
				{
					// Non-datatable objects are logged and skipped, so the two arrays stay aligned
					// index by index.
					Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.AI, "The element must be a datatable element.");
				}
				else
				{
					datatableElementName_StructList.Add(datatableElement.Name);
					datatableElementType_StructList.Add(datatableElement.GetType().Name);
				}
			}
		}
		catch (Exception ex)
		{
			Cyrotor.Diagnostics.LogException(Cyrotor.Diagnostics.Flags.AI, ex);
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.AI, "Failed to retrieve datatable element for uri '{0}'.", synchronizationDatatableElementsMessage.Uri);
		}

		// Converted to arrays after the try/catch, so even a failed resolution yields empty arrays
		// rather than null.
		synchronizationDatatableElementsMessage.DatatableElementName = datatableElementName_StructList.ToArray();
		synchronizationDatatableElementsMessage.DatatableElementType = datatableElementType_StructList.ToArray();
	}
	
	/// <summary>
	/// Writes a JSON body for a REST request into a stream holder and attaches a reader over it to
	/// the message. A failure writes an error body instead, so the message always gets a content
	/// stream.
	/// </summary>
	private void ProcessDefaultRestMessage(Cyrotor.AI.Common.IO.Messages.RestRequestMessage restRequestMessage)
	{
		// The holder is taken before the try, so the error paths below write into the same holder
		// as a successful response would.
		var streamHolder = this.SafeStreamHolderRepository.GetUnusedStreamHolder(restRequestMessage);
		try
		{
			var objects_List = new List<object>();
			var iUriService = Cyrotor.Unity.Framework.Services.GetService<IUriService>();
			var restRequestObjects = iUriService.GetObjects(restRequestMessage.Segments);
			// Copies the resolved sequence into a list so the serializer receives one concrete
			// collection.
			objects_List.AddRange(restRequestObjects);

			Cyrotor.AI.Common.Json.Helper.SerializeResponseToStream(this.JsonRepository.JsonSerializer, streamHolder.GetStreamWriter(), objects_List);
		}
		catch (Exception ex)
		{
			Cyrotor.Diagnostics.LogException(Cyrotor.Diagnostics.Flags.AI, ex);
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.AI, "Failed to retrieve object for uri '{0}'. Serialize error response.", restRequestMessage.Uri);
			// Exception type selects an HTTP-style status: BadRequestException gives 400,
			// NotFoundException gives 404, and anything else gives 500.
			if (ex is Cyrotor.AI.Common.Routing.BadRequestException)
			{
				Cyrotor.AI.Common.Json.Helper.SerializeErrorResponseToStream(this.JsonRepository.JsonSerializer, streamHolder.GetStreamWriter(), "Bad Request", 400, null);
			}
			else if (ex is Cyrotor.AI.Common.Routing.NotFoundException)
			{
				Cyrotor.AI.Common.Json.Helper.SerializeErrorResponseToStream(this.JsonRepository.JsonSerializer, streamHolder.GetStreamWriter(), "File not found", 404, null);
			}
			else
			{
				// Only the 500 response carries details, an enumerable holding the exception
				// itself; the 400 and 404 responses pass null.
				Cyrotor.AI.Common.Json.Helper.SerializeErrorResponseToStream(this.JsonRepository.JsonSerializer, streamHolder.GetStreamWriter(), "Internal server error", 500, this.ExceptionError(ex));
			}
		}

		// Runs on both the success path and the error path, so the caller always gets a readable
		// stream.
		restRequestMessage.ContentStream = streamHolder.GetStreamReader();
	}
	
	/// <summary>
	/// Builds a temporary ship design for the requested hull and role and fills the message with
	/// per-slot data and with the modules that fit. The design is bound to the empire's phantom
	/// garrison while in use, then unbound and disposed. Any failed lookup returns early and leaves
	/// AvailableSlots and AvailableModules unset.
	/// </summary>
	private void SynchronizeShipDesignLayout(Cyrotor.AI.Common.IO.Messages.SynchronizationShipLayoutMessage synchronizationShipLayoutMessage)
	{
		// The empire is chosen by its array position in the game, not by GUID like most other
		// handlers.
		var empire = this.Game.Target.Empires[synchronizationShipLayoutMessage.EmpireIndex];
		if (empire == null)
		{
			return;
		}
		var agency = empire.GetAgency<DepartmentOfDefense>();
		if (agency == null)
		{
			return;
		}

		var shipHull = synchronizationShipLayoutMessage.ShipHull;
		var shipRole = synchronizationShipLayoutMessage.ShipRole;

		// Passing false to GetDatabase presumably allows a missing database, which the null checks
		// below turn into a silent return.
		var hullDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<HullDefinition>(false);
		if (hullDatabase == null)
		{
			return;
		}

		var shipRoleDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ShipRoleDefinition>(false);
		if (shipRoleDatabase == null)
		{
			return;
		}

		var moduleDatabase = Cyrotor.Unity.Framework.Databases.GetDatabase<ModuleDefinition>(false);
		if (moduleDatabase == null)
		{
			return;
		}

		HullDefinition hullDefinition;
		if (!hullDatabase.TryGetValue(shipHull, out hullDefinition))
		{
			return;
		}
		ShipRoleDefinition shipRoleDefinition;
		if (!shipRoleDatabase.TryGetValue(shipRole, out shipRoleDefinition))
		{
			return;
		}

		var phantomGarrison = agency.PhantomGarrison;
		// Holding the phantom garrison's lock for the whole build keeps its child count, which
		// feeds the design GUID below, from changing between reading it and binding the new ship.
		lock (phantomGarrison)
		{
			ShipDesign shipDesign = null;
			try
			{
				int empireIndex = empire.Index;
				// GUID is one bit set at the empire's index, shifted 30 places, plus the
				// garrison's current child count. For empire index 2 with 5 children that gives 4
				// << 30 = 4294967296, plus 5, so 4294967301.
				ulong shipDesignGuid = (ulong)(1 << empireIndex) << 30;
				shipDesignGuid += (ulong)agency.PhantomGarrison.SimulationObject.Children.Count;
				shipDesign = agency.CreateShipDesign(shipDesignGuid, ShipDesign.ModelInvalid, 0u);
				// The ship is bound before the hull and role are set; the same ship is unbound
				// from the phantom garrison in the cleanup below.
				agency.BindShipToPhantomGarrison(shipDesign.Ship, true);
				shipDesign.SetHull(hullDefinition);
				shipDesign.SetRole(shipRoleDefinition, false);

				// One snapshot per slot, in the layout's slot order, so slot indices used
				// elsewhere in the message refer to positions in this array.
				synchronizationShipLayoutMessage.AvailableSlots = new Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot[shipDesign.Layout.Slots.Count];
				for (int i = 0; i < shipDesign.Layout.Slots.Count; i++)
				{
					Slot slot = shipDesign.Layout.Slots[i];
					// Slot prerequisites are checked against the design's slot context, with the
					// Discard tag.
					var canSlotBeUsed = Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(shipDesign.SlotPrerequisitesContext, slot.Definition, SlotDefinition.Tags.Discard);

					var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
					if (slot.Definition.Costs != null)
					{
						// Slot costs are bonus-adjusted for this empire and marked with the third
						// flag set and the fourth cleared; a slot without costs leaves Costs
						// unset.
						costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[slot.Definition.Costs.Length];
						for (int i2 = 0; i2 < slot.Definition.Costs.Length; i2++)
						{
							ICost cost = slot.Definition.Costs[i2];
							var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, slot.Definition, cost, null);
							costsSnapshot_Struct.Costs[i2] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
						}
					}

					// Starts as an empty array, so a slot without restrictions reports no
					// categories rather than null.
					var categories_Enum_Array = new Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory[0];
					if (slot.Definition.RestrictedModuleCategories != null)
					{
						categories_Enum_Array = new Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory[slot.Definition.RestrictedModuleCategories.Length];
						for (int j = 0; j < slot.Definition.RestrictedModuleCategories.Length; j++)
						{
							switch (slot.Definition.RestrictedModuleCategories[j])
							{
								case ModuleCategory.Weapon:
									categories_Enum_Array[j] = Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory.Weapon;
									break;
								case ModuleCategory.Defense:
									categories_Enum_Array[j] = Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory.Defense;
									break;
								case ModuleCategory.Support:
									categories_Enum_Array[j] = Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory.Support;
									break;
								case ModuleCategory.Bridge:
									// Bridge has no counterpart in the snapshot enum and is
									// reported as None, like COUNT; a category outside these cases
									// keeps the array's default value.
									categories_Enum_Array[j] = Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory.None;
									break;
								case ModuleCategory.Destruction:
									categories_Enum_Array[j] = Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory.Destruction;
									break;
								case ModuleCategory.Squadron:
									categories_Enum_Array[j] = Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory.Squadron;
									break;
								case ModuleCategory.COUNT:
									categories_Enum_Array[j] = Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot.ModuleCategory.None;
									break;
							}
						}
					}
					synchronizationShipLayoutMessage.AvailableSlots[i] = new Cyrotor.AI.Common.DataStructure.ShipLayoutSlotSnapshot
					{
						ArePrerequisitesValid = canSlotBeUsed,
						IsHidden = slot.Definition.IsHidden,
						LinkedSlots = GetLinkedSlots(slot, shipDesign.Layout),
						SlotName = slot.Definition.Name,
						ModuleCostMultiplier = slot.Definition.ModuleCostMultiplier,
						Costs = costsSnapshot_Struct,
						Categories = categories_Enum_Array
					};
				}

				// Module pass: each visible module that passes its prerequisites is listed with
				// the indices of every slot that can take it.
				var availableModules_Struct_List = new List<Cyrotor.AI.Common.DataStructure.ShipLayoutModuleSnapshot>();
				var prerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext(shipDesign.Ship.SimulationObject);
				// The ship's simulation object is registered under the interpreter context name so
				// that module prerequisites can evaluate against it.
				prerequisiteContext.InterpreterContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, shipDesign.Ship.SimulationObject);

				var matchingSlotIndexes_Int_List = new List<int>();
				foreach (var moduleDefinition in moduleDatabase)
				{
					if (moduleDefinition.IsHidden)
					{
						continue;
					}
					var canModuleBeUsed = Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(prerequisiteContext, moduleDefinition);
					if (canModuleBeUsed)
					{
						// One list is reused for every module and cleared here; ToArray below
						// copies it, so earlier snapshots are unaffected.
						matchingSlotIndexes_Int_List.Clear();
						for (int k = 0; k < shipDesign.Layout.Slots.Count; k++)
						{
							if (shipDesign.Layout.Slots[k].Definition.CanModuleBeBound(moduleDefinition, shipDesign.SlotPrerequisitesContext))
							{
								matchingSlotIndexes_Int_List.Add(k);
							}
						}
						// A module that fits no slot is left out, so every listed module has at
						// least one slot index.
						if (matchingSlotIndexes_Int_List.Count > 0)
						{
							availableModules_Struct_List.Add(new Cyrotor.AI.Common.DataStructure.ShipLayoutModuleSnapshot
							{
								ModuleName = moduleDefinition.Name,
								SlotIndexes = matchingSlotIndexes_Int_List.ToArray()
							});
						}
					}
				}

				synchronizationShipLayoutMessage.AvailableModules = availableModules_Struct_List.ToArray();
			}
			catch (Exception e)
			{
				Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.AI, "Invalid error while sync ship layout. {0}", e.ToString());
				Cyrotor.Diagnostics.LogException(Cyrotor.Diagnostics.Flags.AI, e);
			}

			// Non-null whenever CreateShipDesign returned, even if a later step threw, so the
			// temporary ship is always unbound and disposed once it exists.
			if (shipDesign != null)
			{
				var phantomGarrisonLock = agency.PhantomGarrison;
				lock (phantomGarrisonLock)
				{
					agency.UnbindShipFromPhantomGarrison(shipDesign.Ship, true);
				}
				shipDesign.Dispose();
			}
		}
	}

	/// <summary>
	/// Lists elements of one element type for a context entity, appending one constructible
	/// snapshot per element. It can include buildability, costs and buyout costs, and for
	/// SyncTechnologies also technology state and tradability. The context is resolved by GUID;
	/// "law" elements switch it to the empire's senate.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncPrerequisite syncPrerequisite)
	{
		try
		{
			var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
			ICostResolutionContext iCostResolutionContext;
			if (!gameEntityRepositoryService.TryGetValue(syncPrerequisite.ContextGuid, out iCostResolutionContext))
			{
				return;
			}

			// Extra interpreter slots passed to every cost calculation below; only the "law"
			// branch sets them, otherwise they stay null.
			KeyValuePair<StaticString, object>[] customReservedInterpreterContextSlot_Especial_DeepSpaceStructure_Param_StructArray = null;
			if (syncPrerequisite.ElementType == "law")
			{
				var empire = iCostResolutionContext as Empire;
				if (empire == null)
				{
					return;
				}
				var senate = empire.GetSenat();
				if (senate == null)
				{
					return;
				}

				customReservedInterpreterContextSlot_Especial_DeepSpaceStructure_Param_StructArray = new KeyValuePair<StaticString, object>[]
				{
					new KeyValuePair<StaticString, object>("Senate", senate.SimulationObject)
				};
				// Law prerequisites and costs are then evaluated against the senate rather than
				// the empire, and the senate is also exposed under the name "Senate".
				iCostResolutionContext = senate;
			}

			var prerequisiteContext = new Cyrotor.Unity.Framework.PrerequisiteContext
			{
				SimulationObject = iCostResolutionContext.SimulationObject
			};
			// The context's own simulation object is registered under the interpreter context name
			// so that prerequisite expressions can refer to it.
			prerequisiteContext.Register(Cyrotor.Unity.Framework.InterpreterContext.ContextName, prerequisiteContext.SimulationObject);

			var flagArray_String_Array = syncPrerequisite.FlagArray;

			Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncTechnologies syncTechnologies = syncPrerequisite as Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncTechnologies;
			DepartmentOfScience departmentOfScience = null;
			// Technology sync requires an empire context; with a senate or any other context it
			// returns before listing anything.
			if (syncTechnologies != null)
			{
				var empire = iCostResolutionContext as Empire;
				if (empire == null)
				{
					return;
				}
				departmentOfScience = empire.GetAgency<DepartmentOfScience>();
			}

			var elements = RestSegmentMethods.GetElements(syncPrerequisite.ElementType);
			foreach (var element in elements)
			{
				// Name resolution tries IConstructible first and then IDatatableElement; an
				// element that is neither is logged and skipped.
				IConstructible constructible = element as IConstructible;
				var constructibleName = "unknown";
				if (constructible != null)
				{
					constructibleName = constructible.Name;
				}
				else
				{
					Cyrotor.Unity.Framework.IDatatableElement datatableElement = element as Cyrotor.Unity.Framework.IDatatableElement;
					if (datatableElement != null)
					{
						constructibleName = datatableElement.Name;
					}
					else
					{
						Cyrotor.Diagnostics.LogError("Not a constructible nor a datatable element... what can I do? ElemenType={0}", element.GetType().Name);
						continue;
					}
				}

				// When Filters is set, elements without prerequisites are dropped, and the rest
				// must satisfy every listed flag to be reported.
				if (syncPrerequisite.Filters != null)
				{
					var prerequisiteProvider_Filter = element as Cyrotor.Unity.Framework.IPrerequisiteProvider;
					if (prerequisiteProvider_Filter == null)
					{
						continue;
					}

					if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites_AllFlagsOnly(prerequisiteContext, prerequisiteProvider_Filter, syncPrerequisite.Filters))
					{
						continue;
					}
				}

				var canBuildThis = true;
				// With NeedPrerequisites off, every element is reported as buildable. With it on,
				// an element offering neither kind of prerequisite is skipped, and a throwing
				// check marks the element not buildable instead of aborting.
				if (syncPrerequisite.NeedPrerequisites)
				{
					var prerequisiteProvider = element as Cyrotor.Unity.Framework.IPrerequisiteProvider;
					var metaPrerequisiteProvider = element as IMetaPrerequisiteProvider;
					if (prerequisiteProvider == null && metaPrerequisiteProvider == null)
					{
						continue;
					}
					try
					{
						canBuildThis = PrerequisiteHelper.CheckPrerequisitesAndMetaPrerequisites(prerequisiteContext, prerequisiteProvider, metaPrerequisiteProvider, flagArray_String_Array);
					}
					catch (Exception e)
					{
						Cyrotor.Diagnostics.LogError("Invalid prerequisite for {0}. Exception={1}.", constructibleName, e.ToString());
						canBuildThis = false;
					}
				}

				var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
				// Costs are computed only when requested and, if prerequisites were also
				// requested, only for buildable elements. For example, NeedCosts and
				// NeedPrerequisites both true with canBuildThis false gives an empty Costs array
				// and untouched buyout fields.
				if (syncPrerequisite.NeedCosts && (!syncPrerequisite.NeedPrerequisites || canBuildThis))
				{
					try
					{
						var costProvider = element as ICostProvider;
						if (costProvider == null)
						{
							// An element that provides no costs is skipped entirely: no snapshot
							// is added and, for technologies, no state entry either.
							continue;
						}

						if (constructible != null)
						{
							if (iCostResolutionContext.Empire.CanBuyout)
							{
								// A money buyout is offered only for industry elements or ship
								// designs, and not for star-system improvements that cannot be
								// fast-forwarded.
								if (element is IndustryConstructibleElement || element is ShipDesign)
								{
									StarSystemImprovementDefinition starSystemImprovementDefinition = element as StarSystemImprovementDefinition;
									if (starSystemImprovementDefinition == null || starSystemImprovementDefinition.CanBeFastForwarded)
									{
										costsSnapshot_Struct.BuyoutCost = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(iCostResolutionContext, costProvider, DepartmentOfTheTreasury.Resources.EmpireMoney);
									}
								}
							}
							if (iCostResolutionContext.Empire.CanBuyoutWithEmpirePoint)
							{
								costsSnapshot_Struct.BuyoutByEmpirePointCost = DepartmentOfTheTreasury.GetBuyoutCostWithBonus(iCostResolutionContext, costProvider, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint);
							}
						}
						else
						{
							// Non-constructible elements report -1 for both buyout costs to mark
							// them as not purchasable.
							costsSnapshot_Struct.BuyoutCost = -1f;
							costsSnapshot_Struct.BuyoutByEmpirePointCost = -1f;
						}
						costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[(costProvider.Costs != null ? costProvider.Costs.Length : 0)];
						for (int m = 0; m < costsSnapshot_Struct.Costs.Length; m++)
						{
							ICost cost = costProvider.Costs[m];
							StaticString resourceName = cost.ResourceName;
							// Costs are bonus-adjusted for the context and use the law slots when
							// present; the snapshot keeps each cost's Instant and
							// InstantOnCompletion flags.
							float productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(iCostResolutionContext, costProvider, cost, customReservedInterpreterContextSlot_Especial_DeepSpaceStructure_Param_StructArray);
							costsSnapshot_Struct.Costs[m] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(resourceName, productionCostWithBonus, cost.Instant, cost.InstantOnCompletion);
						}
					}
					catch (Exception e)
					{
						Cyrotor.Diagnostics.LogError("Invalid cost for {0}. Exception={1}.", constructibleName, e.ToString());
						costsSnapshot_Struct.BuyoutCost = -1f;
						costsSnapshot_Struct.BuyoutByEmpirePointCost = -1f;
						costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[0];
					}
				}
				else
				{
					costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[0];
				}

				// Skipped elements never reach this point, so ConstructibleDataSnapshots,
				// TechnologyStates and AreTradableTechnologies grow together, one entry per
				// reported element.
				syncPrerequisite.ConstructibleDataSnapshots.Add(new Cyrotor.AI.Common.DataStructure.ConstructibleDataSnapshot
				{
					Name = constructibleName,
					CostsSnapshot = costsSnapshot_Struct,
					IsBuildable = canBuildThis
				});

				if (syncTechnologies != null)
				{
					var scienceConstructibleElement = constructible as ScienceConstructibleElement;
					var technologyState = departmentOfScience.GetTechnologyState(scienceConstructibleElement);
					// The state is stored as its integer value; a non-technology science element
					// is reported as not tradable.
					syncTechnologies.TechnologyStates.Add((int)technologyState);

					var tech = scienceConstructibleElement as TechnologyDefinition;

					var isTradable = false;
					if (tech != null)
					{
						isTradable = departmentOfScience.IsTradable(tech);
					}
					syncTechnologies.AreTradableTechnologies.Add(isTradable);
				}
			}
		}
		catch (Exception ex)
		{
			Cyrotor.Diagnostics.LogException(Cyrotor.Diagnostics.Flags.AI, ex);
			// The element type, not a URI, is what this message logs.
			Cyrotor.Diagnostics.LogError(Cyrotor.Diagnostics.Flags.AI, "Failed to retrieve object for uri '{0}'. Serialize error response.", syncPrerequisite.ElementType);
		}
	}

	/// <summary>
	/// Lists the diplomatic actions a major empire can execute, with bonus-adjusted costs. Pirate
	/// actions produce one snapshot each, attributed to the pirate empire. Other empire diplomatic
	/// actions produce one snapshot per eligible minor empire.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncDiplomaticAction syncDiplomaticAction)
	{
		MajorEmpire majorEmpire;
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(syncDiplomaticAction.MajorEmpireGuid, out majorEmpire))
		{
			return;
		}

		var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Game game = gameService.Game as Game;
		// One context object and one two-slot array are reused for every pair; both are
		// overwritten before each use.
		var entityActionContext_EmpireWithRelation = new EntityActionContext_EmpireWithRelation();
		var database = Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false);
		var customReservedInterpreterContextSlot_Especial_DeepSpaceStructure_Param_StructArray_Temp = new KeyValuePair<StaticString, object>[2];
		// Index of the first pirate empire found, or -1 when the game has none, in which case
		// pirate snapshots carry -1.
		int pirateIndex_LOCAL = -1;
		for (int j = 0; j < game.Empires.Length; j++)
		{
			if (game.Empires[j] is PirateEmpire)
			{
				pirateIndex_LOCAL = game.Empires[j].EmpireIndex;
				break;
			}
		}
		
		foreach (var entityActionDefinition in database)
		{
			var pirateDiplomaticActionDefinition = entityActionDefinition as PirateDiplomaticActionDefinition;
			if (pirateDiplomaticActionDefinition != null)
			{
				if (!pirateDiplomaticActionDefinition.CanBeExecuted(majorEmpire, null, null))
				{
					continue;
				}

				var diplomaticActionSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.DiplomaticActionSnapshot();
				diplomaticActionSnapshot_Struct.ActionName = pirateDiplomaticActionDefinition.Name;
				// Pirate actions use their own name as the action type instead of going through
				// GetActionTypeFromDefinition.
				diplomaticActionSnapshot_Struct.ActionType = pirateDiplomaticActionDefinition.Name;
				try
				{
					var costs_List = pirateDiplomaticActionDefinition.Costs;
					var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
					costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[costs_List.Length];
					for (int k = 0; k < costs_List.Length; k++)
					{
						ICost cost = costs_List[k];
						var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(majorEmpire, pirateDiplomaticActionDefinition, cost, null);
						costsSnapshot_Struct.Costs[k] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
					}
					diplomaticActionSnapshot_Struct.CostsSnapshot = costsSnapshot_Struct;
				}
				catch (Exception e)
				{
					Cyrotor.Diagnostics.LogError("Invalid diplomatic action. Exception: {0}", e.ToString());
				}
				diplomaticActionSnapshot_Struct.EmpireIndex = pirateIndex_LOCAL;
				syncDiplomaticAction.DiplomaticActionSnapshots.Add(diplomaticActionSnapshot_Struct);
			}
			else
			{
				var empireDiplomaticActionDefinition = entityActionDefinition as EmpireDiplomaticActionDefinition;
				if (empireDiplomaticActionDefinition == null)
				{
					continue;
				}
				var isEmpireDynamic = empireDiplomaticActionDefinition is EmpireDiplomaticActionDynamicCostDefinition;
				for (int k = 0; k < game.Empires.Length; k++)
				{
					var minorEmpire = game.Empires[k] as MinorEmpire;
					if (minorEmpire == null)
					{
						continue;
					}

					// This comparison relies on the declaration order of the ownership enum:
					// Integration and every later value exclude the minor empire.
					if (minorEmpire.OwnershipType >= MinorEmpireOwnershipType.Integration)
					{
						continue;
					}

					// A minor empire in slavery stays eligible only for its own owner.
					if (minorEmpire.OwnershipType == MinorEmpireOwnershipType.Slavery && minorEmpire.Owner != majorEmpire)
					{
						continue;
					}

					entityActionContext_EmpireWithRelation.SetValues(majorEmpire, minorEmpire);
					string actionType = null;

					if (!empireDiplomaticActionDefinition.CanBeExecuted(majorEmpire, entityActionContext_EmpireWithRelation, null, null))
					{
						continue;
					}

					actionType = GetActionTypeFromDefinition(empireDiplomaticActionDefinition);
					if (actionType == null)
					{
						continue;
					}

					// Every diplomacy prerequisite must pass for this minor; the first failure
					// stops the check and no snapshot is added.
					bool meetPrerequisites = true;
					for (int l = 0; l < empireDiplomaticActionDefinition.DiplomacyPrerequisites.Length; l++)
					{
						EmpireDiplomaticRelationPrerequisite empireDiplomaticRelationPrerequisite = empireDiplomaticActionDefinition.DiplomacyPrerequisites[l];
						if (!empireDiplomaticRelationPrerequisite.Check(majorEmpire, minorEmpire))
						{
							meetPrerequisites = false;
							break;
						}
					}

					if (meetPrerequisites)
					{
						var diplomaticActionSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.DiplomaticActionSnapshot();
						diplomaticActionSnapshot_Struct.ActionName = empireDiplomaticActionDefinition.Name;
						diplomaticActionSnapshot_Struct.ActionType = actionType;
						float trend = 0f;
						var departmentOfForeignAffairs = minorEmpire.GetAgency<DepartmentOfForeignAffairs>();
						// Only dynamic-cost definitions use the relation trend; others pass 0 in
						// the Trend slot.
						if (isEmpireDynamic)
						{
							trend = departmentOfForeignAffairs.GetMinorRelationTrend(majorEmpire);
						}
						customReservedInterpreterContextSlot_Especial_DeepSpaceStructure_Param_StructArray_Temp[0] = new KeyValuePair<StaticString, object>(EmpireDiplomaticActionDynamicCostDefinition.Trend, trend);
						Cyrotor.Unity.Simulation.SimulationObjectWrapper minorRelationSimulationWrapper = departmentOfForeignAffairs.GetMinorRelationSimulationWrapper(majorEmpire);
						// The two slots expose the trend and the minor-relation simulation object
						// to cost formulas under the names declared on the dynamic-cost
						// definition.
						customReservedInterpreterContextSlot_Especial_DeepSpaceStructure_Param_StructArray_Temp[1] = new KeyValuePair<StaticString, object>(EmpireDiplomaticActionDynamicCostDefinition.Relation, minorRelationSimulationWrapper.SimulationObject);

						try
						{
							// Costs come from GetAllCosts for this minor empire, so the same
							// action can cost different amounts for each minor.
							ICost[] costs = empireDiplomaticActionDefinition.GetAllCosts(minorEmpire);
							var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
							costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[costs.Length];
							for (int l = 0; l < costs.Length; l++)
							{
								ICost cost = costs[l];
								var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(majorEmpire, entityActionDefinition, cost, customReservedInterpreterContextSlot_Especial_DeepSpaceStructure_Param_StructArray_Temp);
								costsSnapshot_Struct.Costs[l] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
							}
							diplomaticActionSnapshot_Struct.CostsSnapshot = costsSnapshot_Struct;
						}
						catch (Exception e)
						{
							Cyrotor.Diagnostics.LogError("Invalid diplomatic action. Exception: {0}", e.ToString());
						}
						// Attributed to the minor empire's Index; the pirate branch uses
						// EmpireIndex.
						diplomaticActionSnapshot_Struct.EmpireIndex = (minorEmpire.Index);
						syncDiplomaticAction.DiplomaticActionSnapshots.Add(diplomaticActionSnapshot_Struct);
					}
				}
			}
		}
	}

	/// <summary>
	/// For every planet in every star system, lists the terraformation and restoration
	/// constructibles the major empire can start, one entry per planet and constructible, with
	/// colonize entries before restore entries for each planet.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncTerraformationConstructible syncTerraformationConstructible)
	{
		try
		{
			var colonizeInitiateActionDefinition = EntityActionDefinition.GetEntityActionDefinition(TerraformPlanetEmpireLocalAction.InitiateActionDefinitionReference) as InitiateTerraformationEmpireActionFleetActionDefinition;
			var restoreInitiateActionDefinition = EntityActionDefinition.GetEntityActionDefinition(TerraformPlanetEmpireLocalAction.InitiateRestoreActionDefinitionReference) as InitiateRestorationEmpireActionFleetActionDefinition;
			MajorEmpire majorEmpire;
			var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
			if (!gameEntityRepositoryService.TryGetValue(syncTerraformationConstructible.MajorEmpireGuid, out majorEmpire))
			{
				return;
			}
			var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
			Game game = gameService.Game as Game;
			// Enumeration runs under a lock on the colonize action definition object.
			lock (colonizeInitiateActionDefinition)
			{
				foreach (GameNode gameNode in game.Galaxy.GameNodes)
				{
					StarSystemNode starSystemNode = gameNode as StarSystemNode;
					if (starSystemNode == null)
					{
						continue;
					}
					foreach (Planet planet in starSystemNode.Planets)
					{
						foreach (IConstructible constructible in colonizeInitiateActionDefinition.GetAvailableConstructiblesForEmpire(majorEmpire, planet))
						{
							var terraformationConstructible_Struct = new Cyrotor.AI.Common.DataStructure.TerraformationConstructible();
							terraformationConstructible_Struct.PlanetGuid = planet.GUID;
							terraformationConstructible_Struct.Constructible = constructible.Name;
							syncTerraformationConstructible.TerraformationConstructibles.Add(terraformationConstructible_Struct);
						}

						foreach (IConstructible constructible in restoreInitiateActionDefinition.GetAvailableConstructiblesForEmpire(majorEmpire, planet))
						{
							var terraformationConstructible_Struct = new Cyrotor.AI.Common.DataStructure.TerraformationConstructible();
							terraformationConstructible_Struct.PlanetGuid = planet.GUID;
							terraformationConstructible_Struct.Constructible = constructible.Name;
							syncTerraformationConstructible.TerraformationConstructibles.Add(terraformationConstructible_Struct);
						}
						
					}
				}
			}
		}
		catch (Exception ex)
		{
			Cyrotor.Diagnostics.LogException(ex);
		}
	}

	/// <summary>
	/// Lists each honor action the empire can execute, with bonus-adjusted costs marked instant.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncHonorAction syncHonorAction)
	{
		Empire empire;
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(syncHonorAction.MajorEmpireGuid, out empire))
		{
			return;
		}
		var database = Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false);
		foreach (var entityActionDefinition in database)
		{
			var honorActionDefinition = entityActionDefinition as HonorActionDefinition;
			if (honorActionDefinition == null)
			{
				continue;
			}

			if (!honorActionDefinition.CanBeExecuted(empire, null, null))
			{
				continue;
			}

			var honorActionSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.HonorActionSnapshot();
			honorActionSnapshot_Struct.ActionName = honorActionDefinition.Name;
			try
			{
				var costs = honorActionDefinition.Costs;
				var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();

				costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[costs.Length];
				for (int i = 0; i < costs.Length; i++)
				{
					ICost cost = costs[i];
					var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, honorActionDefinition, cost, null);
					costsSnapshot_Struct.Costs[i] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
				}

				honorActionSnapshot_Struct.CostsSnapshot = costsSnapshot_Struct;

				// Added inside the try, so an action whose cost throws is left out entirely,
				// unlike the diplomatic and outpost handlers.
				syncHonorAction.HonorActionSnapshots.Add(honorActionSnapshot_Struct);
			}
			catch (Exception ex)
			{
				Cyrotor.Diagnostics.LogError("Invalid honor action. Exception: {0}", ex.ToString());
			}
		}
	}

	/// <summary>
	/// Reports faction-specific costs as parallel name and value lists: an outpost buyout cost, a
	/// mothership reclaim cost and a super-colonize cost, each only when the empire has that
	/// feature.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncFactionSpecific syncFactionSpecific)
	{
		Empire empire;
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(syncFactionSpecific.MajorEmpireGuid, out empire))
		{
			return;
		}

		var departmentOfTheInterior = empire.GetAgency<DepartmentOfTheInterior>();
		if (departmentOfTheInterior != null)
		{
			if (departmentOfTheInterior.CanBuyOutposts)
			{
				syncFactionSpecific.FactionSpecificNames.Add("OutpostBuyoutCost");
				// Outpost buyout reports only a money buyout cost, computed with a null first
				// argument; the empire-point buyout is 0 and Costs is null.
				syncFactionSpecific.FactionSpecificValues.Add(new Cyrotor.AI.Common.DataStructure.CostsSnapshot
				{
					BuyoutByEmpirePointCost = 0,
					BuyoutCost = DepartmentOfTheTreasury.GetOutpostBuyoutCost(null, empire),
					Costs = null
				});
			}
		}
		if (empire.HasMotherships)
		{
			var database = Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false);
			foreach (var entityActionDefinition in database)
			{
				var reclaimMothershipFleetActionDefinition = entityActionDefinition as ReclaimMothershipFleetActionDefinition;
				if (reclaimMothershipFleetActionDefinition == null)
				{
					continue;
				}

				try
				{
					var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
					costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[reclaimMothershipFleetActionDefinition.Costs.Length];
					for (int i = 0; i < reclaimMothershipFleetActionDefinition.Costs.Length; i++)
					{
						ICost cost = reclaimMothershipFleetActionDefinition.Costs[i];
						var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, reclaimMothershipFleetActionDefinition, cost, null);
						costsSnapshot_Struct.Costs[i] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
					}

					// Name and value are added together after the loop, so a cost failure adds
					// neither and the two lists stay aligned.
					syncFactionSpecific.FactionSpecificNames.Add("ReclaimMotherShipCosts");
					syncFactionSpecific.FactionSpecificValues.Add(costsSnapshot_Struct);
				}
				catch (Exception ex)
				{
					Cyrotor.Diagnostics.LogError("Invalid Reclaim mothership action. Exception: {0}", ex.ToString());
				}
				// Only the first reclaim definition in the database is used; the loop stops after
				// it even if its cost failed.
				break;
			}
		}
		if (empire.HasSuperColonizer)
		{
			var database2 = Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false);
			foreach (var entityActionDefinition in database2)
			{
				var superColonizeFleetActionDefinition = entityActionDefinition as SuperColonizeFleetActionDefinition;
				if (superColonizeFleetActionDefinition == null)
				{
					continue;
				}

				try
				{
					var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
					costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[superColonizeFleetActionDefinition.Costs.Length];
					for (int i = 0; i < superColonizeFleetActionDefinition.Costs.Length; i++)
					{
						ICost cost = superColonizeFleetActionDefinition.Costs[i];
						var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, superColonizeFleetActionDefinition, cost, null);
						costsSnapshot_Struct.Costs[i] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
					}

					syncFactionSpecific.FactionSpecificNames.Add("SuperColonizeCosts");
					syncFactionSpecific.FactionSpecificValues.Add(costsSnapshot_Struct);
				}
				catch (Exception ex)
				{
					Cyrotor.Diagnostics.LogError("Invalid Super Colonize action. Exception: {0}", ex.ToString());
				}
				// As with reclaim, only the first super-colonize definition is considered.
				break;
			}
		}
	}

	/// <summary>
	/// For each other major empire and each diplomatic term definition, adds one snapshot with
	/// costs in both directions for the reference empire. For example, 4 major empires and 10 terms
	/// give 3 × 10 = 30 entries. Terms whose technology prerequisites fail carry only the failure
	/// flag.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncDiplomaticTerm message)
	{
		Empire empireReference;
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(message.ReferenceGuid, out empireReference))
		{
			return;
		}

		var databaseForeignAffairs = Cyrotor.Unity.Framework.Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
		var gameService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Game.IGameService>();
		Game game = gameService.Game as Game;
		// Minor and other non-major empires in the array are skipped, as is the reference empire
		// itself, which is matched by Index.
		for (int i = 0; i < game.Empires.Length; i++)
		{
			Empire empireOther = game.Empires[i];
			if (empireReference.Index == empireOther.Index)
			{
				continue;
			}

			if (!(empireOther is MajorEmpire))
			{
				continue;
			}

			foreach (ForeignAffairsConstructibleElement constructibleElement in databaseForeignAffairs)
			{
				var diplomaticTermDefinition = constructibleElement as DiplomaticTermDefinition;
				if (diplomaticTermDefinition == null)
				{
					continue;
				}

				var globalPrerequisitesSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.PrerequisitesSnapshot();
				var costsSnapshotProvides_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
				var costsSnapshotReceives_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
				// Only technology prerequisites are evaluated, and always for the reference
				// empire, whichever empire is on the other side.
				if (Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(empireReference, diplomaticTermDefinition, this.technologyPrerequisiteFlag))
				{
					// Provides: the reference empire gives to the other. Receives: the other
					// empire gives to the reference. Both are valued from the reference empire's
					// side.
					costsSnapshotProvides_Struct = GenerateCostSnapshot(empireReference, empireReference, empireOther, diplomaticTermDefinition);
					costsSnapshotReceives_Struct = GenerateCostSnapshot(empireReference, empireOther, empireReference, diplomaticTermDefinition);
				}
				else
				{
					// Cost snapshots stay at their defaults, and Failures names the technology
					// flag.
					globalPrerequisitesSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.PrerequisitesSnapshot
					{
						Failures = this.technologyPrerequisiteFlag
					};
				}

				message.DiplomaticTerms.Add(new Cyrotor.AI.Common.DataStructure.DiplomaticTermDataSnapshot
				{
					DiplomaticTermName = diplomaticTermDefinition.Name,
					OtherEmpireIndex = i,
					ReferenceEmpireIndex = empireReference.Index,
					ReferenceProposesAndProvides = costsSnapshotProvides_Struct,
					ReferenceProposesAndReceives = costsSnapshotReceives_Struct,
					GlobalPrerequisites = globalPrerequisitesSnapshot_Struct
				});
			}
		}
	}

	/// <summary>
	/// Computes bonus-adjusted costs for each recipe GUID in order, keeping each cost's instant
	/// flags.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncRecipeCost message)
	{
		Empire empire;
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(message.MajorEmpireGuid, out empire))
		{
			return;
		}

		for (int i = 0; i < message.RecipeGuids.Count; i++)
		{
			Recipe recipe;
			// Unresolved GUIDs are skipped, so RecipeCosts can be shorter than RecipeGuids and
			// later entries move up. For example, GUIDs [a, b, c] with b missing give two entries,
			// the second being c's.
			if (gameEntityRepositoryService.TryGetValue(message.RecipeGuids[i], out recipe))
			{
				var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
				costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[recipe.Costs.Length];
				for (int j = 0; j < recipe.Costs.Length; j++)
				{
					ICost cost = recipe.Costs[j];
					var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(empire, recipe, cost, null);
					costsSnapshot_Struct.Costs[j] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, cost.Instant, cost.InstantOnCompletion);
				}
				message.RecipeCosts.Add(costsSnapshot_Struct);
			}
		}
	}

	/// <summary>
	/// For a quest's current step, computes the gains of every start-action preview, giving one
	/// array per objective set.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncQuestActionGain message)
	{
		Empire empire = this.Game.Target.Empires[message.EmpireIndex];
		if (empire == null)
		{
			return;
		}
		Quest quest;
		var quests = Cyrotor.Unity.Framework.Services.GetService<IQuestRepositoryService>();
		if (!quests.TryGetValue(message.QuestInstanceID, out quest))
		{
			return;
		}
		// The gains computation requires the registered AI service to be an AIManager.
		AIManager gainsService = Cyrotor.Unity.Framework.Services.GetService<IAIService>() as AIManager;
		var currentStep = quest.GetCurrentStep();
		if (currentStep == null || currentStep.ObjectiveSets == null)
		{
			return;
		}
		for (int j = 0; j < currentStep.ObjectiveSets.Length; j++)
		{
			var questObjectiveSet = currentStep.ObjectiveSets[j];
			// A set with no previews gets an empty array, so GainsPerObjectiveSet always has one
			// entry per objective set, in the same order.
			var gainsSnapshot_Struct_Array = new Cyrotor.AI.Common.DataStructure.GainsSnapshot[questObjectiveSet.StartActionsPreview != null ? questObjectiveSet.StartActionsPreview.Count : 0];
			if (questObjectiveSet.StartActionsPreview != null)
			{
				for (int k = 0; k < questObjectiveSet.StartActionsPreview.Count; k++)
				{
					var gainsSnapshot = gainsService.ComputeQuestGains(questObjectiveSet.StartActionsPreview[k]);
					gainsSnapshot_Struct_Array[k] = gainsSnapshot;
				}
			}

			message.GainsPerObjectiveSet.Add(gainsSnapshot_Struct_Array);
		}
	}

	/// <summary>
	/// Prices one tradable for each major empire, writing the result at that empire's array index:
	/// money first, then empire points when the empire can use them.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncTradable message)
	{
		var gameService = Cyrotor.Unity.Framework.Services.GetServiceWeakRef<ITradingManagementService>();
		// The trading service is held weakly, so the handler returns without output once it is no
		// longer alive.
		if (!gameService.IsAlive)
		{
			return;
		}

		Tradable tradable;
		if (!gameService.Target.TryGetTradableByUID(message.TradableId, out tradable))
		{
			return;
		}

		// Buyout is the default and only an explicit Sellout request changes it.
		var tradableTransactionType = TradableTransactionType.Buyout;
		if (message.PriceType == Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncTradable.TradablePriceType.Sellout)
		{
			tradableTransactionType = TradableTransactionType.Sellout;
		}

		var game = this.Game.Target;
		for (int i = 0; i < game.MajorEmpiresCount; i++)
		{
			// Slots below MajorEmpiresCount that are not major empires are skipped and their price
			// entry is left unset.
			var majorEmpire = game.Empires[i] as MajorEmpire;
			if (majorEmpire == null)
			{
				continue;
			}

			// For example, an empire that can buy out with empire points gets a two-entry array:
			// money at index 0 and empire points at index 1. Any other empire gets only the money
			// entry.
			var unitaryPriceCount = 1;
			if (majorEmpire.CanBuyoutWithEmpirePoint)
			{
				unitaryPriceCount++;
			}

			var unitaryPriceSnapshot_Struct_Array = new Cyrotor.AI.Common.DataStructure.TradableUnitaryPriceSnapshot.UnitaryPrice[unitaryPriceCount];
			var empireMoneyPrice = gameService.Target.GetTradablePrice(tradableTransactionType, DepartmentOfTheTreasury.Resources.EmpireMoney, majorEmpire, tradable.Value);
			unitaryPriceSnapshot_Struct_Array[0] = new Cyrotor.AI.Common.DataStructure.TradableUnitaryPriceSnapshot.UnitaryPrice
			{
				ResourceName = DepartmentOfTheTreasury.Resources.EmpireMoney,
				Amount = empireMoneyPrice
			};

			if (majorEmpire.CanBuyoutWithEmpirePoint)
			{
				var empireEmpirePointPrice = gameService.Target.GetTradablePrice(tradableTransactionType, DepartmentOfTheTreasury.Resources.EmpireEmpirePoint, majorEmpire, tradable.Value);
				unitaryPriceSnapshot_Struct_Array[1] = new Cyrotor.AI.Common.DataStructure.TradableUnitaryPriceSnapshot.UnitaryPrice
				{
					ResourceName = DepartmentOfTheTreasury.Resources.EmpireEmpirePoint,
					Amount = empireEmpirePointPrice
				};
			}

			var tradableUnitaryPriceSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.TradableUnitaryPriceSnapshot { PricePerResource = unitaryPriceSnapshot_Struct_Array };
			message.PricePerEmpireIndex[i] = tradableUnitaryPriceSnapshot_Struct;
		}
	}

	/// <summary>
	/// Finds one element by name and asks the AI service to compute its gains, passing the
	/// message's existing Gains and storing the returned value.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncElementGain message)
	{
		var elementName = message.ElementName;
		object gainElement = null;
		// "constructibles" uses a direct lookup by name; every other element type is scanned
		// linearly.
		if (message.ElementType == "constructibles")
		{
			ConstructibleElement constructibleElement;
			var constructibles = Cyrotor.Unity.Framework.Databases.GetDatabase<ConstructibleElement>(false);
			if (!constructibles.TryGetValue(elementName, out constructibleElement))
			{
				Cyrotor.Diagnostics.LogError("Cannot found the constructible with name {0}.", elementName);
				return;
			}

			gainElement = constructibleElement;
		}
		else
		{
			var elements = RestSegmentMethods.GetElements(message.ElementType);
			foreach (var element in elements)
			{
				var constructibleName = "NoName";
				// Here the datatable name is tried before the constructible name, the reverse of
				// the prerequisite handler; the first element whose name matches wins.
				var datatableElement = element as Cyrotor.Unity.Framework.IDatatableElement;
				if (datatableElement != null)
				{
					constructibleName = datatableElement.Name;
				}
				else
				{
					var constructibleElement = element as IConstructible;
					if (constructibleElement != null)
					{
						constructibleName = constructibleElement.Name;
					}
					else
					{
						Cyrotor.Diagnostics.LogError("Not a constructible nor a datatable element... what can I do? ElemenType={0}", element.GetType().Name);
						continue;
					}
				}

				if (constructibleName == elementName)
				{
					gainElement = element;
					break;
				}
			}
		}

		if (gainElement == null)
		{
			Cyrotor.Diagnostics.LogError("Datatable element {0} cannot be retrieved.", elementName);
			return;
		}
		var iaiservice = Cyrotor.Unity.Framework.Services.GetService<IAIService>();
		message.Gains = iaiservice.ComputeGains(gainElement, message.Gains);
	}

	/// <summary>
	/// Reports repair, retrofit and juggernaut-specialization costs for one ship of a major empire,
	/// plus the obliterator firing cost when the ship is in a fleet.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncShipCosts message)
	{
		Empire empire;
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		if (!gameEntityRepositoryService.TryGetValue(message.EmpireGuid, out empire))
		{
			return;
		}

		var departmentOfDefense = empire.GetAgency<DepartmentOfDefense>();
		if (departmentOfDefense == null)
		{
			return;
		}

		Ship ship;
		if (!gameEntityRepositoryService.TryGetValue(message.ShipGuid, out ship))
		{
			return;
		}

		// Ships owned by non-major empires and automated ships get no costs at all.
		if (!(ship.Empire is MajorEmpire) || ship.IsAutomated)
		{
			return;
		}

		var repairCost_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
		var value = DepartmentOfTheTreasury.GetRepairCost(empire, ship);
		try
		{
			repairCost_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[1];
			// Repair is reported as a single EmpireMoney cost with both flags set.
			repairCost_Struct.Costs[0] = new Cyrotor.AI.Common.DataStructure.CostSnapshot("EmpireMoney", value, true, true);
		}
		catch (Exception e)
		{
			Cyrotor.Diagnostics.LogError("Invalid cost. Exception: {0}", e.ToString());
		}
		message.RepairCosts = repairCost_Struct;

		var retrofitCosts_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
		// Retrofit targets the empire's latest design of the ship's model; without one,
		// RetrofitCosts keeps Costs unset.
		var shipDesign = departmentOfDefense.GetLatestShipDesignOfModel(ship.ShipDesign.Model);
		if (shipDesign != null)
		{
			var retrofitCosts_List = DepartmentOfTheTreasury.GetRetrofitCosts(empire, ship, shipDesign);
			try
			{
				retrofitCosts_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[retrofitCosts_List.Count];
				for (int i = 0; i < retrofitCosts_List.Count; i++)
				{
					retrofitCosts_Struct.Costs[i] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(retrofitCosts_List[i].ResourceName, retrofitCosts_List[i].Value, retrofitCosts_List[i].Instant, retrofitCosts_List[i].InstantOnCompletion);
				}
			}
			catch(Exception e)
			{
				Cyrotor.Diagnostics.LogError("Cost. Exception: {0}", e.ToString());
			}
		}
		message.RetrofitCosts = retrofitCosts_Struct;
		

		var database = Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false);
		EntityActionDefinition entityActionDefinition;
		// Juggernauts get a cost for each specialization found in the database; battleship and
		// obliterator also get the retrofit cost to the design that specialization would produce.
		if (ship.ShipDesign.Role.Name == ShipRoleDefinition.ShipRoleJuggernaut)
		{
			if (database.TryGetValue("JuggernautSpecializationBattleship", out entityActionDefinition))
			{
				var battleshipSpecialization = entityActionDefinition as SpecializeJuggernautRetrofitShipActionDefinition;
				message.BattleshipCosts = this.GetEntityActionCost(empire, battleshipSpecialization);
				message.BattleshipRetrofitCosts = this.GetRetrofitCost(empire, ship, battleshipSpecialization.GetShipDesign(ship));
			}
			if (database.TryGetValue("JuggernautSpecializationObliterator", out entityActionDefinition))
			{
				var obliteratorSpecialization = entityActionDefinition as SpecializeJuggernautRetrofitShipActionDefinition;
				message.ObliteratorCosts = this.GetEntityActionCost(empire, obliteratorSpecialization);
				message.ObliteratorRetrofitCosts = this.GetRetrofitCost(empire, ship, obliteratorSpecialization.GetShipDesign(ship));
			}
			if (database.TryGetValue("JuggernautSpecializationCitadel", out entityActionDefinition))
			{
				var specializeJuggernautShipActionDefinition = entityActionDefinition as SpecializeJuggernautShipActionDefinition;
				message.CitadelCosts = this.GetEntityActionCost(empire, specializeJuggernautShipActionDefinition);
			}
		}
		var fleet = ship.Garrison as Fleet;
		if (ship.ShipDesign.Role.Name == GarrisonsLabelButton.ShipRoleObliterator)
		{
			if (fleet != null)
			{
				if (database.TryGetValue("FireObliteratorFleetAction", out entityActionDefinition))
				{
					var fireObliteratorFleetActionDefinition = entityActionDefinition as FireObliteratorFleetActionDefinition;
					// The firing cost is resolved against the fleet, not the empire, so
					// fleet-level bonuses apply.
					message.ObliteratorFireCost = this.GetEntityActionCost(fleet, fireObliteratorFleetActionDefinition);
				}
			}
		}
	}

	/// <summary>
	/// Copies the treasury's retrofit cost list for moving the ship to shipDesign into a snapshot,
	/// keeping each entry's instant flags.
	/// </summary>
	private Cyrotor.AI.Common.DataStructure.CostsSnapshot GetRetrofitCost(Empire empire, Ship ship, ShipDesign shipDesign)
	{
		var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
		var retrofitCosts_List = DepartmentOfTheTreasury.GetRetrofitCosts(empire, ship, shipDesign);
		try
		{
			costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[retrofitCosts_List.Count];
			for (int i = 0; i < retrofitCosts_List.Count; i++)
			{
				costsSnapshot_Struct.Costs[i] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(retrofitCosts_List[i].ResourceName, retrofitCosts_List[i].Value, retrofitCosts_List[i].Instant, retrofitCosts_List[i].InstantOnCompletion);
			}
		}
		catch(Exception e)
		{
			Cyrotor.Diagnostics.LogError("Cost. Exception: {0}", e.ToString());
		}

		return costsSnapshot_Struct;
	}

	/// <summary>
	/// Bonus-adjusted costs of an action definition for any cost context, always marked instant and
	/// not charged on completion.
	/// </summary>
	private Cyrotor.AI.Common.DataStructure.CostsSnapshot GetEntityActionCost(ICostResolutionContext context, EntityActionDefinition definition)
	{
		var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
		costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[definition.Costs.Length];
		for (int j = 0; j < definition.Costs.Length; j++)
		{
			ICost cost = definition.Costs[j];
			var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(context, definition, cost, null);
			costsSnapshot_Struct.Costs[j] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
		}
		return costsSnapshot_Struct;
	}

	/// <summary>
	/// For each major empire with motherships, prices retrofitting this wrecked mothership to that
	/// empire's latest mothership design, stored at the empire's array index.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncWreckedMotherShipCosts message)
	{
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		Mothership mothership;
		if (!gameEntityRepositoryService.TryGetValue(message.ShipGuid, out mothership))
		{
			return;
		}

		Game game = this.Game.Target;
		for (int i = 0; i < game.MajorEmpiresCount; i++)
		{
			Empire empire = game.Empires[i];
			if (!empire.HasMotherships)
			{
				continue;
			}

			// Empires without a mothership design are skipped, so their entry stays unset.
			var shipDesign = Mothership.GetLatestMothershipShipDesign(empire);
			if (shipDesign == null)
			{
				continue;
			}

			var retrofitCosts_List = DepartmentOfTheTreasury.GetRetrofitCosts(empire, mothership, shipDesign);
			var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();

			try
			{
				costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[retrofitCosts_List.Count];
				for (int j = 0; j < retrofitCosts_List.Count; j++)
				{
					costsSnapshot_Struct.Costs[j] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(retrofitCosts_List[j].ResourceName, retrofitCosts_List[j].Value, retrofitCosts_List[j].Instant, retrofitCosts_List[j].InstantOnCompletion);
				}
			}
			catch (Exception e)
			{
				Cyrotor.Diagnostics.LogError("Cost. Exception: {0}", e.ToString());
			}

			message.CostByEmpireIndex[i] = costsSnapshot_Struct;
		}
	}

	/// <summary>
	/// Lists the outpost actions executable from one colonized star system, with costs resolved
	/// against that system.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncOutpostAction message)
	{
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		ColonizedStarSystem colonizedStarSystem;
		if (!gameEntityRepositoryService.TryGetValue(message.OutpostGuid, out colonizedStarSystem))
		{
			return;
		}

		var database = Cyrotor.Unity.Framework.Databases.GetDatabase<EntityActionDefinition>(false);
		foreach (var entityActionDefinition in database)
		{
			var outpostActionDefinition = entityActionDefinition as OutpostActionDefinition;
			if (outpostActionDefinition == null)
			{
				continue;
			}

			if (!outpostActionDefinition.CanBeExecuted(colonizedStarSystem, null, null))
			{
				continue;
			}

			string actionType;
			// Actions that take targets are reported as "Steal"; all others as "Boost".
			var outpostActionWithTargetsDefinition = entityActionDefinition as OutpostActionWithTargetsDefinition;
			if (outpostActionWithTargetsDefinition != null)
			{
				actionType = "Steal";
			}
			else
			{
				actionType = "Boost";
			}

			var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
			try
			{
				costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[outpostActionDefinition.Costs.Length];
				for (int j = 0; j < outpostActionDefinition.Costs.Length; j++)
				{
					ICost cost = outpostActionDefinition.Costs[j];
					var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(colonizedStarSystem, outpostActionDefinition, cost, null);
					costsSnapshot_Struct.Costs[j] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(cost.ResourceName, productionCostWithBonus, true, false);
				}
			}
			catch (Exception ex)
			{
				Cyrotor.Diagnostics.LogError("Invalid outpost action. Exception: {0}", ex.ToString());
			}

			var outpostActionSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.OutpostActionSnapshot
			{
				ActionName = outpostActionDefinition.Name,
				ActionType = actionType,
				CostsSnapshot = costsSnapshot_Struct
			};

			message.OutpostActionSnapshots.Add(outpostActionSnapshot_Struct);
		}
	}

	/// <summary>
	/// Lists the election actions whose prerequisites pass for the empire's senate, with costs
	/// resolved against the senate and marked instant.
	/// </summary>
	private void ProcessSynchronizationMessage(Cyrotor.AI.Common.IO.Messages.ContextDataSync.SyncElectionAction message)
	{
		var gameEntityRepositoryService = Cyrotor.Unity.Framework.Services.GetService<IGameEntityRepositoryService>();
		MajorEmpire empire;
		if (!gameEntityRepositoryService.TryGetValue(message.EmpireGuid, out empire))
		{
			return;
		}

		var senate = empire.GetSenat();
		var database = Cyrotor.Unity.Framework.Databases.GetDatabase<ElectionActionDefinition>(false);
		foreach (var electionActionDefinition in database)
		{
			if (!Cyrotor.Unity.Framework.PrerequisiteHelper.CheckPrerequisites(senate, electionActionDefinition, ElectionActionDefinition.Tags.Prerequisite))
			{
				continue;
			}

			var costsSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.CostsSnapshot();
			// Definitions without costs leave Costs unset rather than empty.
			if (electionActionDefinition.Costs != null)
			{
				try
				{
					costsSnapshot_Struct.Costs = new Cyrotor.AI.Common.DataStructure.CostSnapshot[electionActionDefinition.Costs.Length];
					for (int i = 0; i < electionActionDefinition.Costs.Length; i++)
					{
						ICost electionActionDefinitionCost = electionActionDefinition.Costs[i];
						var productionCostWithBonus = DepartmentOfTheTreasury.GetProductionCostWithBonus(senate, electionActionDefinition, electionActionDefinitionCost, null);
						costsSnapshot_Struct.Costs[i] = new Cyrotor.AI.Common.DataStructure.CostSnapshot(electionActionDefinitionCost.ResourceName, productionCostWithBonus, true, false);
					}
				}
				catch (Exception ex)
				{
					Cyrotor.Diagnostics.LogError("Invalid outpost action. Exception: {0}", ex.ToString());
				}
			}
			var electionActionDataSnapshot_Struct = new Cyrotor.AI.Common.DataStructure.ElectionActionDataSnapshot
			{
				ElectionActionName = electionActionDefinition.Name,
				CostsSnapshot = costsSnapshot_Struct
			};

			message.ElectionActionData.Add(electionActionDataSnapshot_Struct);
		}
	}

	/// <summary>
	/// Converts a slot's editing listeners into their positions in the layout's slot list, matching
	/// the indices of AvailableSlots; a slot without listeners gives an empty array.
	/// </summary>
	private int[] GetLinkedSlots(Slot slot, ShipDesignLayout layout)
	{
		if (slot.EditingListeners == null)
		{
			return new int[0];
		}

		var linkedSlots_Int_Array = new int[slot.EditingListeners.Length];
		for (int i = 0; i < slot.EditingListeners.Length; i++)
		{
			linkedSlots_Int_Array[i] = layout.Slots.IndexOf(slot.EditingListeners[i]);
		}

		return linkedSlots_Int_Array;
	}

	/// <summary>
	/// Error detail for a 500 response: a sequence holding just the exception, or nothing for null.
	/// Being an iterator, the null check runs only when the sequence is enumerated.
	/// </summary>
	private IEnumerable<object> ExceptionError(Exception exception)
	{
		if (exception == null)
		{
			yield break;
		}
		
		yield return exception;
	}
}
