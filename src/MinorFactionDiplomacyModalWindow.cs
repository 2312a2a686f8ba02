using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// The window where the player deals with a minor empire, opened on one of its nodes. It lists the
/// temporary effects on the minor's relation with the player's empire.
/// </summary>
public class MinorFactionDiplomacyModalWindow : GuiModalWindow
{
	public const string ColorNegativeRed = "ColorNegativeRed";

	public const string ColorPositiveGreen = "ColorPositiveGreen";

	// The temporary effect a minor empire shows while it praises a major empire.
	public static readonly StaticString MinorRelationWithMajorPraise = "MinorRelationWithMajorPraise";

	public AgeTransform ActionsTable;

	public Transform ActionButtonPrefab;

	public AgeTransform ModifiersTable;

	public Transform MinorRelationModifierLinePrefab;

	public MinorEmpire MinorEmpire { get; private set; }

	public GameNode GameNode { get; private set; }

	/// <summary>
	/// One button for each diplomatic action the game offers toward a minor empire, bound to the
	/// player's empire and this minor empire.
	/// </summary>
	public void Bind(MinorEmpire minorEmpire, GameNode gameNode)
	{
		this.MinorEmpire = minorEmpire;
		this.GameNode = gameNode;
		foreach (EmpireActionButtonMinorDiplomacy button in this.ActionsTable.GetChildren<EmpireActionButtonMinorDiplomacy>())
		{
			button.Unbind();
		}
		this.ActionsTable.DestroyAllChildren();
		foreach (EntityActionDefinition definition in Databases.GetDatabase<EntityActionDefinition>(false).GetValues())
		{
			EmpireDiplomaticActionDefinition empireDiplomaticActionDefinition = definition as EmpireDiplomaticActionDefinition;
			if (empireDiplomaticActionDefinition != null)
			{
				EmpireActionButtonMinorDiplomacy button = this.ActionsTable.InstantiateChild<EmpireActionButtonMinorDiplomacy>(this.ActionButtonPrefab, definition.Name);
				button.Load(empireDiplomaticActionDefinition);
				button.Bind(minorEmpire, Gui.PlayerEmpire, base.gameObject);
			}
		}
		this.Dirty = true;
	}

	protected override void Refresh()
	{
		base.Refresh();
		foreach (EmpireActionButtonMinorDiplomacy button in this.ActionsTable.GetChildren<EmpireActionButtonMinorDiplomacy>())
		{
			button.RefreshContent();
		}
		SimulationObjectWrapper relation = this.MinorEmpire.GetAgency<DepartmentOfForeignAffairs>().GetMinorRelationSimulationWrapper(Gui.PlayerEmpire);
		List<TemporaryEffect> effects = new List<TemporaryEffect>(this.MinorEmpire.GetAgency<DepartmentOfDevelopment>().ActiveTemporaryEffects).FindAll((TemporaryEffect effect) => effect.Context == relation);
		this.ModifiersTable.ReserveChildren(effects.Count, this.MinorRelationModifierLinePrefab, "MinorRelationModifierLine");
		this.ModifiersTable.RefreshChildrenIList(effects, this.RefreshModifierLine);
	}

	private void RefreshModifierLine(AgeTransform tableItem, TemporaryEffect temporaryEffect, int index)
	{
		tableItem.GetComponent<MinorRelationModifierLine>().Refresh(temporaryEffect, Gui.PlayerEmpire);
	}

	private void OnEntityActionStartedCb(EmpireActionButtonMinorDiplomacy button)
	{
		this.Dirty = true;
	}

	private void OnActionRefresh(EmpireActionButtonMinorDiplomacy button)
	{
		button.RefreshContent();
	}

	private void OnCloseCb(GameObject obj = null)
	{
		this.Hide(false);
	}

	/// <summary>
	/// Another modal window takes this one's place: it goes away at once.
	/// </summary>
	public void RemoveFromModalWindowsStack()
	{
		if (this.Shown || this.Showing)
		{
			this.Hide(true);
		}
	}
}
