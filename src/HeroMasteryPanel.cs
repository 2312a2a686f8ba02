/*
 * Lists one mastery line per hero mastery definition for the bound hero, and rebuilds the list
 * whenever that hero reports a skill change. Bind moves the SkillsUpdated subscription from the
 * old hero to the new one. Unbind unbinds every child line and then drops the hero. Refresh loads
 * definition names from the database once, then reserves and refreshes one child line per name.
 */
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class HeroMasteryPanel : GuiBehaviour
{
	public Transform MasteryLinePrefab;

	public AgeTransform MasteryLinesContainer;

	private StaticString[] heroClassDefinitionNames;

	public GuiHero GuiHero { get; private set; }

	public void Bind(GuiHero guiHero)
	{
		// Unsubscribing first stops a previous hero from refreshing this panel, so Bind(null) only
		// unsubscribes.
		if (GuiHero != null && GuiHero.Hero != null)
		{
			GuiHero.Hero.SkillsUpdated -= Hero_SkillsUpdated;
		}
		GuiHero = guiHero;
		if (GuiHero != null && GuiHero.Hero != null)
		{
			GuiHero.Hero.SkillsUpdated += Hero_SkillsUpdated;
		}
	}

	public void Unbind()
	{
		HeroMasteryLine[] componentsInChildren = MasteryLinesContainer.GetComponentsInChildren<HeroMasteryLine>();
		for (int i = 0; i < componentsInChildren.Length; i++)
		{
			componentsInChildren[i].Unbind();
		}
		Bind(null);
	}

	public void Refresh()
	{
		// Names are cached on the first call, so definitions added to the database afterwards
		// never get a line.
		if (heroClassDefinitionNames == null)
		{
			IDatabase<HeroMasteryDefinition> database = Databases.GetDatabase<HeroMasteryDefinition>(false);
			HeroMasteryDefinition[] values = database.GetValues();
			heroClassDefinitionNames = new StaticString[values.Length];
			for (int i = 0; i < values.Length; i++)
			{
				heroClassDefinitionNames[i] = values[i].Name;
			}
		}
		MasteryLinesContainer.ReserveChildren(heroClassDefinitionNames.Length, MasteryLinePrefab, "HeroMasteryLine");
		MasteryLinesContainer.RefreshChildrenArray(heroClassDefinitionNames, RefreshMasteryLine);
	}

	private void RefreshMasteryLine(AgeTransform item, StaticString heroMasteryDefinition, int index)
	{
		HeroMasteryLine component = item.GetComponent<HeroMasteryLine>();
		if (component != null)
		{
			// Every refresh rebinds each line to the current hero before refreshing it.
			component.Bind(GuiHero, heroMasteryDefinition);
			component.Refresh();
		}
	}

	/// <summary>
	/// Any change to the skill collection reruns the full Refresh, whether or not the panel is
	/// shown.
	/// </summary>
	private void Hero_SkillsUpdated(object sender, CollectionChangeEventArgs e)
	{
		Refresh();
	}
}
