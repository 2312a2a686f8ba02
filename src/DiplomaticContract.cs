/*
 * Holds a contract's options of terms, its state and both sides' investments. IsTransitionPossible
 * decides which state changes are allowed, and a signature needs the chosen option to have terms.
 * Terms change only through ApplyDiplomaticTermChange, and listeners are told by a separate call
 * to NotifyTermCollectionChange. EnumerateTerms walks every option's terms and feeds IsGift and
 * GetPropositionMethod, Clone copies each option, and Dispose empties the contract.
 */
using System.Collections.Generic;
using Cyrotor.Unity.Game;

/// <summary>
/// A contract between two empires: options of terms, one of which is signed. It goes from negotiation
/// to proposed, then to signed, refused or ignored, then to acknowledged.
/// </summary>
public class DiplomaticContract : IGameEntity, IDiplomaticContractManagement, IDiplomaticContractAIManagement, System.IDisposable
{
	/// <summary>
	/// EmpireWhichProposes starts as the initiator but can be reassigned later. The options array
	/// is copied into a new list, and -1 means no option is selected.
	/// </summary>
	public DiplomaticContract(GameEntityGUID guid, Empire empireWhichInitiated, Empire empireWhichReceives, DiplomaticOption[] options)
	{
		this.GUID = guid;
		this.EmpireWhichInitiated = empireWhichInitiated;
		this.EmpireWhichProposes = empireWhichInitiated;
		this.EmpireWhichReceives = empireWhichReceives;
		this.Options = (options != null) ? new List<DiplomaticOption>(options) : new List<DiplomaticOption>();
		this.State = DiplomaticContractState.Negotiation;
		this.SelectedOptionIndex = -1;
	}

	// In order of precedence: a contract takes the strongest method among its terms.
	public enum PropositionMethod
	{
		Negotiation,
		DirectSignature,
		Ultimatum,
		Declaration
	}

	public GameEntityGUID GUID { get; private set; }

	public Empire EmpireWhichInitiated { get; private set; }

	public Empire EmpireWhichProposes { get; set; }

	public Empire EmpireWhichReceives { get; set; }

	public List<DiplomaticOption> Options { get; private set; }

	public DiplomaticContractState State { get; set; }

	public int SelectedOptionIndex { get; set; }

	public float EmpireWhichProposesEmpirePointInvestment { get; set; }

	public float EmpireWhichReceivesEmpirePointInvestment { get; set; }

	public event System.EventHandler<System.ComponentModel.CollectionChangeEventArgs> TermCollectionChange;

	// The last evaluation each AI empire made of the contract, by empire index.
	private readonly Dictionary<int, float> aiEvaluations = new Dictionary<int, float>();

	/// <summary>
	/// Every term gives from the proposing empire only.
	/// </summary>
	public bool IsGift
	{
		get
		{
			// A contract with no terms is not a gift: hasTerm stays false, so the property returns
			// false.
			bool hasTerm = false;
			foreach (DiplomaticTerm term in this.EnumerateTerms())
			{
				if (!term.IsGift)
				{
					return false;
				}
				hasTerm = true;
			}
			return hasTerm;
		}
	}

	public DiplomaticContract.PropositionMethod GetPropositionMethod()
	{
		// Takes the highest enum value among all options' terms. For example, terms asking for
		// DirectSignature and Ultimatum give Ultimatum, and with no terms the result stays
		// Negotiation.
		DiplomaticContract.PropositionMethod method = DiplomaticContract.PropositionMethod.Negotiation;
		foreach (DiplomaticTerm term in this.EnumerateTerms())
		{
			if (term.PropositionMethod > method)
			{
				method = term.PropositionMethod;
			}
		}
		return method;
	}

	public bool IsTransitionPossible(DiplomaticContractState newState, int optionIndex)
	{
		// Signed, Refused and Ignored can only move on to Acknowledged or Inactive. Any state not
		// listed, such as Acknowledged or Inactive themselves, allows no transition at all.
		switch (this.State)
		{
		case DiplomaticContractState.Undefined:
			return newState == DiplomaticContractState.Negotiation;
		case DiplomaticContractState.Negotiation:
			// A contract in negotiation can be signed directly, without passing through Proposed,
			// if the option qualifies.
			return newState == DiplomaticContractState.Proposed || newState == DiplomaticContractState.Inactive || (newState == DiplomaticContractState.Signed && this.CanBeSigned(optionIndex));
		case DiplomaticContractState.Proposed:
			if (newState == DiplomaticContractState.Signed)
			{
				return this.CanBeSigned(optionIndex);
			}
			return newState == DiplomaticContractState.Refused || newState == DiplomaticContractState.Ignored || newState == DiplomaticContractState.AllianceReview || newState == DiplomaticContractState.Negotiation;
		case DiplomaticContractState.AllianceReview:
			return (newState == DiplomaticContractState.Signed && this.CanBeSigned(optionIndex)) || newState == DiplomaticContractState.Refused;
		case DiplomaticContractState.Signed:
		case DiplomaticContractState.Refused:
		case DiplomaticContractState.Ignored:
			return newState == DiplomaticContractState.Acknowledged || newState == DiplomaticContractState.Inactive;
		default:
			return false;
		}
	}

	public DiplomaticContract Clone()
	{
		// Passing null options gives the clone an empty list, which is filled below with a clone
		// of each option. Listeners and AI evaluations are not copied.
		DiplomaticContract clone = new DiplomaticContract(this.GUID, this.EmpireWhichInitiated, this.EmpireWhichReceives, null);
		clone.EmpireWhichProposes = this.EmpireWhichProposes;
		clone.State = this.State;
		clone.SelectedOptionIndex = this.SelectedOptionIndex;
		clone.EmpireWhichProposesEmpirePointInvestment = this.EmpireWhichProposesEmpirePointInvestment;
		clone.EmpireWhichReceivesEmpirePointInvestment = this.EmpireWhichReceivesEmpirePointInvestment;
		for (int index = 0; index < this.Options.Count; index++)
		{
			clone.Options.Add(this.Options[index].Clone());
		}
		return clone;
	}

	public void ChangeOptionCount(int optionCount)
	{
		// Pads with new empty options or trims from the end: with 3 options, a count of 1 removes
		// indexes 1 and 2. A negative count changes nothing.
		while (this.Options.Count < optionCount)
		{
			this.Options.Add(new DiplomaticOption());
		}
		if (optionCount >= 0 && this.Options.Count > optionCount)
		{
			this.Options.RemoveRange(optionCount, this.Options.Count - optionCount);
		}
	}

	public void ApplyDiplomaticTermChange(DiplomaticTermChange diplomaticTermChange)
	{
		// A null change, or an option index outside the list, is ignored without notice.
		if (diplomaticTermChange == null || diplomaticTermChange.OptionIndex < 0 || diplomaticTermChange.OptionIndex >= this.Options.Count)
		{
			return;
		}
		List<DiplomaticTerm> terms = this.Options[diplomaticTermChange.OptionIndex].Terms;
		// Only Add and Remove act. Remove drops the first equal term, and Add does not check for
		// duplicates.
		switch (diplomaticTermChange.Action)
		{
		case System.ComponentModel.CollectionChangeAction.Add:
			terms.Add(diplomaticTermChange.Term);
			break;
		case System.ComponentModel.CollectionChangeAction.Remove:
			terms.Remove(diplomaticTermChange.Term);
			break;
		}
	}

	public void NotifyTermCollectionChange(System.ComponentModel.CollectionChangeAction action, List<DiplomaticTermChange> diplomaticTermChanges)
	{
		// Only raises the event with the change list as its element; it does not apply the changes
		// itself.
		if (this.TermCollectionChange != null)
		{
			this.TermCollectionChange(this, new System.ComponentModel.CollectionChangeEventArgs(action, diplomaticTermChanges));
		}
	}

	public void Evaluate(Empire empireWhichEvaluates, int optionIndex, float evaluation, string evaluationAnnotations, Cyrotor.StaticString[] evaluatedTerms, bool suggestTermsSuccess, float suggestedTermsEvaluation, Cyrotor.StaticString[] suggestedTerms)
	{
		// Keeps only the latest evaluation per empire index, overwriting any earlier one. A null
		// empire is ignored.
		if (empireWhichEvaluates != null)
		{
			this.aiEvaluations[empireWhichEvaluates.Index] = evaluation;
		}
	}

	public void Dispose()
	{
		// After this, EnumerateTerms yields nothing, so IsGift is false and the proposition method
		// is Negotiation.
		this.Options.Clear();
		this.aiEvaluations.Clear();
		this.TermCollectionChange = null;
	}

	public IEnumerable<DiplomaticTerm> EnumerateTerms()
	{
		// Lazy: terms come option by option in list order. Changing an option's term list while
		// enumerating makes the List enumerator throw.
		for (int index = 0; index < this.Options.Count; index++)
		{
			foreach (DiplomaticTerm term in this.Options[index].Terms)
			{
				yield return term;
			}
		}
	}

	private bool CanBeSigned(int optionIndex)
	{
		// An option with no terms cannot be signed, and the default index -1 always fails.
		return optionIndex >= 0 && optionIndex < this.Options.Count && this.Options[optionIndex].Terms.Count > 0;
	}
}
