using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;

/// <summary>
/// The alliances (and teams) of the game, found by GUID or by member empire. Each alliance takes a
/// GUI element of its own for its name, and is locked while a contract involving it is proposed.
/// </summary>
public class AllianceRepository : GameAncillary, IAllianceRepositoryService
{
	private readonly List<Alliance> alliances = new List<Alliance>();

	private readonly Dictionary<GameEntityGUID, StaticString> allianceGuiElementNames = new Dictionary<GameEntityGUID, StaticString>();

	// The GUID of the pending contract that holds each locked alliance.
	private readonly Dictionary<GameEntityGUID, GameEntityGUID> lockingContracts = new Dictionary<GameEntityGUID, GameEntityGUID>();

	public event CollectionChangeEventHandler OnAllianceCollectionChange;

	public int AllianceCount
	{
		get
		{
			return this.alliances.Count;
		}
	}

	public int MaxEmpiresPerAlliance
	{
		get
		{
			return Alliance.DefaultMaxEmpireCount;
		}
	}

	// An alliance can be created while a GUI element is left to name it.
	public bool CanCreateAlliance
	{
		get
		{
			return !StaticString.IsNullOrEmpty(this.GetAllianceGuiElement());
		}
	}

	public override IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield return base.BindServices(serviceContainer);
		serviceContainer.AddService<IAllianceRepositoryService>(this);
	}

	public override void UnbindServices(IServiceContainer serviceContainer)
	{
		serviceContainer.RemoveService<IAllianceRepositoryService>();
		base.UnbindServices(serviceContainer);
	}

	// The alliances, and the GUI element that names each.
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		serializer.SerializeElement<Alliance>("Alliances", this.alliances, "Alliance");
		serializer.SerializeElement<GameEntityGUID, StaticString>("AllianceGuiElementNames", this.allianceGuiElementNames);
	}

	public Alliance FindAllianceOf(Cyrotor.Unity.Game.Empire empire)
	{
		Empire member = empire as Empire;
		if (member == null)
		{
			return null;
		}
		for (int index = 0; index < this.alliances.Count; index++)
		{
			if (this.alliances[index].Contains(member))
			{
				return this.alliances[index];
			}
		}
		return null;
	}

	public bool TryGetAlliance(GameEntityGUID guid, out Alliance alliance)
	{
		alliance = this.alliances.Find(item => item.GUID == guid);
		return alliance != null;
	}

	/// <summary>
	/// The name of the first alliance GUI element no alliance uses yet; null when every one is taken.
	/// </summary>
	public StaticString GetAllianceGuiElement()
	{
		IDatabase<AllianceGuiElement> database = Databases.GetDatabase<AllianceGuiElement>(false);
		if (database == null)
		{
			return null;
		}
		foreach (AllianceGuiElement allianceGuiElement in database)
		{
			if (!StaticString.IsNullOrEmpty(allianceGuiElement.Name) && !this.allianceGuiElementNames.ContainsValue(allianceGuiElement.Name))
			{
				return allianceGuiElement.Name;
			}
		}
		return null;
	}

	// A team (made from the lobby) is kept like any other alliance.
	public Alliance CreateAlliance(GameEntityGUID guid, AllianceGuiElement allianceGuiElement, bool isTeam, bool notify)
	{
		if (!guid.IsValid)
		{
			throw new ArgumentException("An alliance needs a valid GUID.", "guid");
		}
		Alliance existingAlliance;
		if (this.TryGetAlliance(guid, out existingAlliance))
		{
			global::Game.LogError("The alliance #{0} is already in the repository.", new object[]
			{
				guid
			});
			return existingAlliance;
		}
		string defaultLocalizedName = null;
		if (allianceGuiElement != null)
		{
			defaultLocalizedName = string.IsNullOrEmpty(allianceGuiElement.Title) ? allianceGuiElement.Name.ToString() : Gui.Localize(allianceGuiElement.Title);
		}
		Alliance alliance = new Alliance(guid, defaultLocalizedName);
		alliance.MaxEmpireCount = this.MaxEmpiresPerAlliance;
		this.alliances.Add(alliance);
		if (allianceGuiElement != null)
		{
			this.allianceGuiElementNames[guid] = allianceGuiElement.Name;
		}
		if (notify)
		{
			this.NotifyAllianceCollectionChange(CollectionChangeAction.Add, alliance);
		}
		return alliance;
	}

	public void DestroyAlliance(Alliance alliance, bool notify)
	{
		if (alliance == null || !this.alliances.Remove(alliance))
		{
			return;
		}
		this.allianceGuiElementNames.Remove(alliance.GUID);
		this.lockingContracts.Remove(alliance.GUID);
		if (notify)
		{
			this.NotifyAllianceCollectionChange(CollectionChangeAction.Remove, alliance);
		}
	}

	// Tells the listeners that the members of the alliance changed.
	public void RefreshAlliance(Alliance alliance)
	{
		this.NotifyAllianceCollectionChange(CollectionChangeAction.Refresh, alliance);
	}

	public bool IsAllianceLocked(DiplomaticContract contract)
	{
		foreach (Alliance alliance in this.GetAlliancesOf(contract))
		{
			GameEntityGUID lockingContractGUID;
			if (this.lockingContracts.TryGetValue(alliance.GUID, out lockingContractGUID) && lockingContractGUID != contract.GUID)
			{
				return true;
			}
		}
		return false;
	}

	// Alliances another contract already holds stay with that contract.
	public void GetLockOnAlliances(DiplomaticContract contract)
	{
		foreach (Alliance alliance in this.GetAlliancesOf(contract))
		{
			if (!this.lockingContracts.ContainsKey(alliance.GUID))
			{
				this.lockingContracts.Add(alliance.GUID, contract.GUID);
			}
		}
	}

	public void ReleaseLockOnAlliances(DiplomaticContract contract)
	{
		if (contract == null)
		{
			return;
		}
		List<GameEntityGUID> lockedAllianceGUIDs = new List<GameEntityGUID>();
		foreach (KeyValuePair<GameEntityGUID, GameEntityGUID> lockingContract in this.lockingContracts)
		{
			if (lockingContract.Value == contract.GUID)
			{
				lockedAllianceGUIDs.Add(lockingContract.Key);
			}
		}
		for (int index = 0; index < lockedAllianceGUIDs.Count; index++)
		{
			this.lockingContracts.Remove(lockedAllianceGUIDs[index]);
		}
	}

	public IEnumerator<Alliance> GetEnumerator()
	{
		return this.alliances.GetEnumerator();
	}

	IEnumerator IEnumerable.GetEnumerator()
	{
		return this.GetEnumerator();
	}

	protected override void Releasing()
	{
		this.alliances.Clear();
		this.allianceGuiElementNames.Clear();
		this.lockingContracts.Clear();
		base.Releasing();
	}

	// The alliances of the two empires of the contract, each once.
	private List<Alliance> GetAlliancesOf(DiplomaticContract contract)
	{
		List<Alliance> contractAlliances = new List<Alliance>();
		if (contract == null)
		{
			return contractAlliances;
		}
		Alliance proposingAlliance = this.FindAllianceOf(contract.EmpireWhichProposes);
		if (proposingAlliance != null)
		{
			contractAlliances.Add(proposingAlliance);
		}
		Alliance receivingAlliance = this.FindAllianceOf(contract.EmpireWhichReceives);
		if (receivingAlliance != null && receivingAlliance != proposingAlliance)
		{
			contractAlliances.Add(receivingAlliance);
		}
		return contractAlliances;
	}

	private void NotifyAllianceCollectionChange(CollectionChangeAction action, Alliance alliance)
	{
		if (this.OnAllianceCollectionChange != null)
		{
			this.OnAllianceCollectionChange(this, new CollectionChangeEventArgs(action, alliance));
		}
	}
}
