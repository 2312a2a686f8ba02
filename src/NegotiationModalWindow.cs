using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using UnityEngine;

/// <summary>
/// The window where two empires negotiate a diplomatic contract; a term may be picked beforehand.
/// The watching empire builds a contract of one option with the inspected empire, adds the terms it
/// selects and proposes it; a contract the inspected empire proposed is accepted or refused here. At war,
/// a truce is forced from here. Its terms are listed as term lines, those of the contract as contribution
/// term lines whose quantity the user may change.
/// </summary>
public class NegotiationModalWindow : GuiModalWindow
{
	public AgeTransform CustomTooltipAnchor;

	public AgeTooltipAnchorMode CustomTooltipAnchorMode;

	public AgeTransform AvailableTermsTable;

	public Transform TermLinePrefab;

	public AgeTransform ContractTermsTable;

	public Transform ContributionTermLinePrefab;

	// Term changes made before the server has created the contract; they are posted once it exists.
	private readonly List<DiplomaticTermChange> pendingTerms = new List<DiplomaticTermChange>();

	private int ordersInProgress;

	private bool proposalRequested;

	public GuiEmpire WatchingGuiEmpire { get; private set; }

	public GuiEmpire InspectedGuiEmpire { get; private set; }

	// The term to select once the window shows, with how it applies; empty for none.
	public StaticString AutoSelectedTermName { get; private set; }

	public DiplomaticTerm.ApplicationMethod AutoSelectedTermApplication { get; private set; }

	// The contract the watching empire negotiates, or the one the inspected empire proposed to it.
	public DiplomaticContract Contract { get; private set; }

	public List<GuiDiplomaticTerm> AvailableTerms { get; private set; }

	private PlayerController PlayerController
	{
		get
		{
			return this.WatchingGuiEmpire.Empire.PlayerControllers.Client;
		}
	}

	public void Bind(GuiEmpire watchingGuiEmpire, GuiEmpire inspectedGuiEmpire)
	{
		this.WatchingGuiEmpire = watchingGuiEmpire;
		this.InspectedGuiEmpire = inspectedGuiEmpire;
		this.AutoSelectedTermName = StaticString.Empty;
		this.Contract = null;
		this.pendingTerms.Clear();
		this.proposalRequested = false;
		this.AvailableTerms = NegotiationModalWindow.CreateAvailableTerms(watchingGuiEmpire.Empire, inspectedGuiEmpire.Empire);
		this.Dirty = true;
	}

	public void AutoSelectTerm(StaticString termName, DiplomaticTerm.ApplicationMethod application)
	{
		this.AutoSelectedTermName = termName;
		this.AutoSelectedTermApplication = application;
		this.Dirty = true;
	}

	/// <summary>
	/// One term per diplomatic term definition; a resource term is offered both as a gift and as a
	/// demand. A term the relation of the two empires doesn't allow carries it as its failure.
	/// </summary>
	public static List<GuiDiplomaticTerm> CreateAvailableTerms(Empire empireWhichProposes, Empire empireWhichReceives)
	{
		List<GuiDiplomaticTerm> terms = new List<GuiDiplomaticTerm>();
		IDatabase<ForeignAffairsConstructibleElement> database = Databases.GetDatabase<ForeignAffairsConstructibleElement>(false);
		if (database == null)
		{
			return terms;
		}
		foreach (ForeignAffairsConstructibleElement element in database)
		{
			DiplomaticTermDefinition definition = element as DiplomaticTermDefinition;
			List<DiplomaticTerm> definitionTerms = new List<DiplomaticTerm>();
			if (definition is DiplomaticTermResourceExchangeDefinition)
			{
				DiplomaticTermResourceExchangeDefinition resourceDefinition = (DiplomaticTermResourceExchangeDefinition)definition;
				definitionTerms.Add(new DiplomaticTermResourceExchangeDemand(empireWhichProposes, empireWhichReceives, DiplomaticTerm.ApplicationMethod.ProviderOnly, resourceDefinition.ResourceName, resourceDefinition.Amount));
				definitionTerms.Add(new DiplomaticTermResourceExchangeDemand(empireWhichProposes, empireWhichReceives, DiplomaticTerm.ApplicationMethod.ReceiverOnly, resourceDefinition.ResourceName, resourceDefinition.Amount));
			}
			else if (definition != null && definition.Name == DiplomaticTermDefinition.Names.DeclareWar)
			{
				definitionTerms.Add(new DiplomaticTermDeclareWar(empireWhichProposes, empireWhichReceives, DiplomaticTerm.ApplicationMethod.Symmetrical));
			}
			else if (definition != null && definition.Name == DiplomaticTermDefinition.Names.AskAlliance)
			{
				definitionTerms.Add(new DiplomaticTermAlliance(empireWhichProposes, empireWhichReceives, DiplomaticTerm.ApplicationMethod.Symmetrical));
			}
			foreach (DiplomaticTerm term in definitionTerms)
			{
				term.Definition = definition;
				term.DiplomaticCosts = definition.DiplomaticCosts;
				terms.Add(new GuiDiplomaticTerm(term, term.IsAllowedByRelation() ? null : Gui.Localize("%NegotiationModalWindowTermNotAllowedByRelation", Gui.GetLocalizedTitle(empireWhichProposes.GetAgency<DepartmentOfForeignAffairs>().GetDiplomaticRelation(empireWhichReceives).State.Name, false))));
			}
		}
		return terms;
	}

	protected override void OnBeginShow(bool instant)
	{
		base.OnBeginShow(instant);
		IDiplomaticContractRepositoryService repository = Services.GetService<IDiplomaticContractRepositoryService>();
		Empire watchingEmpire = this.WatchingGuiEmpire.Empire;
		Empire inspectedEmpire = this.InspectedGuiEmpire.Empire;
		DiplomaticContract contract;
		if (repository.TryGetProposedDiplomaticContract(inspectedEmpire, watchingEmpire, out contract) || repository.TryGetActiveDiplomaticContract(watchingEmpire, inspectedEmpire, out contract))
		{
			this.Contract = contract;
		}
		else
		{
			OrderCreateDiplomaticContract order = new OrderCreateDiplomaticContract(watchingEmpire.Index);
			order.EmpireWhichInitiatedIndex = watchingEmpire.Index;
			order.EmpireWhichReceivesIndex = inspectedEmpire.Index;
			order.Options = new DiplomaticOption[]
			{
				new DiplomaticOption()
			};
			this.PostOrder(order);
		}
		if (!StaticString.IsNullOrEmpty(this.AutoSelectedTermName))
		{
			GuiDiplomaticTerm term = this.AvailableTerms.Find((GuiDiplomaticTerm match) => match.Name == this.AutoSelectedTermName && match.ApplicationMethod == this.AutoSelectedTermApplication);
			if (term != null)
			{
				this.OnSelectTerm(term);
			}
		}
		this.RefreshNow();
	}

	protected override void Refresh()
	{
		base.Refresh();
		this.AvailableTermsTable.ReserveChildren(this.AvailableTerms.Count, this.TermLinePrefab, "TermLine");
		this.AvailableTermsTable.RefreshChildrenIList(this.AvailableTerms, this.RefreshTermLine);
		List<GuiDiplomaticTerm> contractTerms = (this.Contract != null && this.Contract.Options.Count > 0) ? this.Contract.Options[0].Terms.ConvertAll((DiplomaticTerm term) => new GuiDiplomaticTerm(term)) : new List<GuiDiplomaticTerm>();
		this.ContractTermsTable.ReserveChildren(contractTerms.Count, this.ContributionTermLinePrefab, "ContributionTermLine");
		this.ContractTermsTable.RefreshChildrenIList(contractTerms, this.RefreshTermLine);
	}

	private void RefreshTermLine(AgeTransform tableItem, GuiDiplomaticTerm guiTerm, int index)
	{
		tableItem.GetComponent<TermLine>().Bind(base.gameObject, guiTerm, false);
	}

	private void OnSelectTerm(IGuiDiplomaticTerm guiTerm)
	{
		GuiDiplomaticTerm guiDiplomaticTerm = guiTerm as GuiDiplomaticTerm;
		if (guiDiplomaticTerm == null || !string.IsNullOrEmpty(guiDiplomaticTerm.FailureInfos))
		{
			return;
		}
		this.pendingTerms.Add(new DiplomaticTermChange(CollectionChangeAction.Add, 0, guiDiplomaticTerm.Term.Clone()));
		this.PostPendingTerms();
	}

	// A contract's resource term takes the line's quantity: it is replaced by one of that amount.
	private void OnChangeTermLineQuantity(ContributionTermLine line)
	{
		DiplomaticTermResourceExchangeDemand term = ((GuiDiplomaticTerm)line.GuiTerm).Term as DiplomaticTermResourceExchangeDemand;
		if (term == null || term.Amount == line.CurrentQuantity)
		{
			return;
		}
		DiplomaticTermResourceExchangeDemand changedTerm = (DiplomaticTermResourceExchangeDemand)term.Clone();
		changedTerm.Amount = line.CurrentQuantity;
		this.pendingTerms.Add(new DiplomaticTermChange(CollectionChangeAction.Remove, 0, term));
		this.pendingTerms.Add(new DiplomaticTermChange(CollectionChangeAction.Add, 0, changedTerm));
		this.PostPendingTerms();
	}

	// The contract's lines are bound anew first: a quantity the user has just changed goes with the proposal.
	private void OnProposeCb(GameObject obj = null)
	{
		this.RefreshNow();
		this.proposalRequested = true;
		this.PostProposal();
	}

	private void OnAcceptCb(GameObject obj = null)
	{
		this.AnswerProposal(DiplomaticContractState.Signed);
	}

	private void OnRefuseCb(GameObject obj = null)
	{
		this.AnswerProposal(DiplomaticContractState.Refused);
	}

	// At war, the watching empire forces a truce on the inspected one; the server computes the tributes.
	private void OnForceTruceCb(GameObject obj = null)
	{
		Empire watchingEmpire = this.WatchingGuiEmpire.Empire;
		Empire inspectedEmpire = this.InspectedGuiEmpire.Empire;
		WarInstance warInstance;
		if (!watchingEmpire.GetAgency<DepartmentOfForeignAffairs>().CanForceTruce(inspectedEmpire, null) || !Services.GetService<IDiplomaticWarRepositoryService>().TryGetWarInstanceOpposingEmpires(watchingEmpire, inspectedEmpire, out warInstance))
		{
			return;
		}
		OrderProposeForceTruce order = new OrderProposeForceTruce(watchingEmpire.Index);
		order.WarInstanteGUID = warInstance.GUID;
		order.EmpireIndexWhichInitiates = watchingEmpire.Index;
		order.EmpireIndexWhichReceives = inspectedEmpire.Index;
		this.PostOrder(order);
	}

	private void AnswerProposal(DiplomaticContractState newState)
	{
		if (this.Contract == null || this.Contract.State != DiplomaticContractState.Proposed || this.Contract.EmpireWhichReceives != this.WatchingGuiEmpire.Empire)
		{
			return;
		}
		this.PostOrder(NegotiationModalWindow.CreateStateOrder(this.WatchingGuiEmpire.Empire, this.Contract, newState));
	}

	private void PostPendingTerms()
	{
		if (this.Contract == null || this.pendingTerms.Count == 0)
		{
			return;
		}
		OrderChangeDiplomaticContractTermsCollection order = new OrderChangeDiplomaticContractTermsCollection(this.WatchingGuiEmpire.Empire.Index);
		order.ContractGUID = this.Contract.GUID;
		order.SimulateTermsApplicationOnPreprocessor = true;
		order.DiplomaticTermChanges = new List<DiplomaticTermChange>(this.pendingTerms);
		this.pendingTerms.Clear();
		this.PostOrder(order);
	}

	// A declaration is signed at once; any other contract is put to the other empire.
	private void PostProposal()
	{
		if (!this.proposalRequested || this.Contract == null || this.ordersInProgress > 0 || this.pendingTerms.Count > 0 || this.Contract.State != DiplomaticContractState.Negotiation)
		{
			return;
		}
		this.proposalRequested = false;
		DiplomaticContractState newState = (this.Contract.GetPropositionMethod() == DiplomaticContract.PropositionMethod.Declaration) ? DiplomaticContractState.Signed : DiplomaticContractState.Proposed;
		this.PostOrder(NegotiationModalWindow.CreateStateOrder(this.WatchingGuiEmpire.Empire, this.Contract, newState));
	}

	private static OrderChangeDiplomaticContractState CreateStateOrder(Empire empire, DiplomaticContract contract, DiplomaticContractState newState)
	{
		OrderChangeDiplomaticContractState order = new OrderChangeDiplomaticContractState(empire.Index);
		order.ContractGUID = contract.GUID;
		order.DiplomaticContractNewState = newState;
		order.OptionIndex = 0;
		return order;
	}

	private void PostOrder(Cyrotor.Unity.Game.Orders.Order order)
	{
		Ticket ticket;
		this.ordersInProgress++;
		this.PlayerController.PostOrder(order, out ticket, this.OnOrderTicketRaised);
	}

	private void OnOrderTicketRaised(object sender, TicketRaisedEventArgs e)
	{
		this.ordersInProgress--;
		OrderCreateDiplomaticContract createOrder = e.Order as OrderCreateDiplomaticContract;
		if (createOrder != null && e.Result == PostOrderResponse.Processed)
		{
			DiplomaticContract contract;
			Services.GetService<IDiplomaticContractRepositoryService>().TryGetValue(createOrder.ContractGUID, out contract);
			this.Contract = contract;
		}
		this.PostPendingTerms();
		this.PostProposal();
		this.Dirty = true;
	}
}
