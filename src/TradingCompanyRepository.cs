/*
 * Keeps the list of registered trading companies and, per empire index, a queue of trading company
 * definition names to hand out. Register and Unregister change the list and raise
 * TradingCompanyRepositoryChange only when the list actually changes. The name queue is refilled
 * from the shuffled definition database when it runs dry and drained one name at a time on the
 * hosting side. SerializeElements saves the queue, so the remaining order survives a save.
 * BindServices and UnbindServices publish and withdraw the instance as
 * ITradingCompanyRepositoryService, and Releasing empties both collections.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Session;

public class TradingCompanyRepository : GameAncillary, IRepositoryService<TradingCompany>, ITradingCompanyRepositoryService, IEnumerable<TradingCompany>, IEnumerable
{
	/// <summary>
	/// Starts with an empty handler so OnTradingCompanyRepositoryChange can invoke the event
	/// without checking for subscribers.
	/// </summary>
	public event EventHandler<TradingCompanyRepositoryChangeEventArgs> TradingCompanyRepositoryChange = new EventHandler<TradingCompanyRepositoryChangeEventArgs>((object a, TradingCompanyRepositoryChangeEventArgs b) =>
	{
		return;
	});

	private List<TradingCompany> tradingCompanies = new List<TradingCompany>();

	/// <summary>
	/// For each empire index, the names not yet handed out, in shuffled order; index 0 is the next
	/// name returned.
	/// </summary>
	private Dictionary<int, List<StaticString>> availableCompanyNamesByEmpireIndex = new Dictionary<int, List<StaticString>>();

	public TradingCompanyRepository()
	{
	}

	public override void SerializeAttributes(Cyrotor.Serialization.IAttributesSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeAttributes(serializer, versionProvider);
	}

	public override void SerializeElements(Cyrotor.Serialization.IElementsSerializer serializer, Cyrotor.Serialization.IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		// This method writes only the name queues, not the company list.
		serializer.SerializeElement<int, List<StaticString>>("AvailableCompanyNamesByEmpireIndex", this.availableCompanyNamesByEmpireIndex);
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<ITradingCompanyRepositoryService>(this);
	}

	/// <summary>
	/// Returns the maximum minus the current subsidiary count, both read from empire properties and
	/// cast to int; e.g. maximum 5 and current 3 gives 2. There is no clamping, so a current count
	/// above the maximum yields a negative value.
	/// </summary>
	public int GetAvailableNumberOfTradingCompanySubsidiaries(Empire empire)
	{
		int value = (int)empire.GetPropertyValue(SimulationProperties.Empire.NumberOfTradingCompanySubsidiaries);
		int maximumNumberOfTradingCompanySubsidiaries = (int)empire.GetPropertyValue(SimulationProperties.Empire.MaximumNumberOfTradingCompanySubsidiaries);
		return maximumNumberOfTradingCompanySubsidiaries - value;
	}

	public IEnumerator<TradingCompany> GetEnumerator()
	{
		return this.tradingCompanies.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.tradingCompanies.GetEnumerator();
	}

	public override IEnumerator Load(Cyrotor.IO.Archive archive)
	{
		yield return base.Load(archive);
	}

	void IRepositoryService<TradingCompany>.Register(TradingCompany tradingCompany)
	{
		if (tradingCompany == null)
		{
			throw new ArgumentNullException("instance");
		}
		// A company already in the list is ignored and raises no event.
		if (!this.tradingCompanies.Contains(tradingCompany))
		{
			this.tradingCompanies.Add(tradingCompany);
			this.OnTradingCompanyRepositoryChange(new TradingCompanyRepositoryChangeEventArgs(TradingCompanyRepositoryChangeAction.Add, tradingCompany));
		}
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		base.UnbindServices(serviceContainer);
		serviceContainer.RemoveService<ITradingCompanyRepositoryService>();
	}

	void IRepositoryService<TradingCompany>.Unregister(TradingCompany tradingCompany)
	{
		bool wasRemoved = this.tradingCompanies.Remove(tradingCompany);
		// The Remove event is raised only if the company was actually in the list.
		if (wasRemoved)
		{
			this.OnTradingCompanyRepositoryChange(new TradingCompanyRepositoryChangeEventArgs(TradingCompanyRepositoryChangeAction.Remove, tradingCompany));
		}
	}

	public bool TryGetNextTradingCompanyDefinitionName(int empireIndex, out StaticString tradingCompanyDefinitionName)
	{
		ISessionService service = Services.GetService<ISessionService>();
		Game.AssertNotNull(service);
		Game.AssertNotNull(service.Session);
		// Asserts that the session is hosting before any queue is touched.
		Game.Assert(service.Session.IsHosting, "Server-side function");
		if (!this.availableCompanyNamesByEmpireIndex.ContainsKey(empireIndex))
		{
			this.availableCompanyNamesByEmpireIndex[empireIndex] = new List<StaticString>();
		}
		List<StaticString> staticStrings = this.availableCompanyNamesByEmpireIndex[empireIndex];
		// An empty queue, whether new or exhausted, is refilled with every definition name in
		// shuffled order; e.g. with three definitions, three calls return each name once and the
		// fourth call reshuffles.
		if (staticStrings.Count == 0)
		{
			IDatabase<TradingCompanyDefinition> dataBase = Databases.GetDatabase<TradingCompanyDefinition>(true);
			IEnumerable<TradingCompanyDefinition> tradingCompanyDefinitions = dataBase.Shuffle();
			foreach (TradingCompanyDefinition tradingCompanyDefinition in tradingCompanyDefinitions)
			{
				staticStrings.Add(tradingCompanyDefinition.Name);
			}
		}
		// Still empty here only when the database holds no definitions.
		if (staticStrings.Count <= 0)
		{
			tradingCompanyDefinitionName = null;
			return false;
		}
		// Takes the front name and removes it, so it is not returned again until the next refill.
		tradingCompanyDefinitionName = staticStrings[0];
		staticStrings.RemoveAt(0);
		return true;
	}

	protected override void Releasing()
	{
		// Both collections are cleared before the base release runs.
		this.tradingCompanies.Clear();
		this.availableCompanyNamesByEmpireIndex.Clear();
		base.Releasing();
	}

	protected virtual void OnTradingCompanyRepositoryChange(TradingCompanyRepositoryChangeEventArgs e)
	{
		this.TradingCompanyRepositoryChange(this, e);
	}
}
