/*
 * Switches the galaxy view among the level components found under this object, and holds the
 * selected node, the focused entity and the current drawing technique. A level change request
 * looks up the first child level of the requested type, inactive ones included, and runs the
 * switch at once. The previous level loses focus and deactivates; the next one becomes current,
 * gets this view as its host, activates with the request parameters and takes focus. The
 * transition made for the switch is ended before the method returns, so fleet orders are blocked
 * only while a transition is still running.
 */
using System;
using UnityEngine;

/// <summary>
/// The 3D view of the galaxy: it holds the view levels (found among its children), the current
/// level and the transition running between two levels.
/// </summary>
public class GalaxyView : MonoBehaviour
{
	[SerializeField]
	private GalaxyViewTechnique currentGalaxyViewTechnique;

	public event EventHandler<GalaxyViewTechniqueChangeEventArgs> GalaxyViewTechniqueChange;

	public GalaxyViewLevel GalaxyViewLevelCurrent { get; private set; }

	public GalaxyViewLevelTransition GalaxyViewLevelTransitionCurrent { get; private set; }

	public GalaxyViewTechnique CurrentGalaxyViewTechnique
	{
		get
		{
			return this.currentGalaxyViewTechnique;
		}
		set
		{
			// Setting the same technique again raises no event; a real change notifies
			// subscribers, such as the focused level, with the new technique.
			if (this.currentGalaxyViewTechnique != value)
			{
				this.currentGalaxyViewTechnique = value;
				if (this.GalaxyViewTechniqueChange != null)
				{
					this.GalaxyViewTechniqueChange(this, new GalaxyViewTechniqueChangeEventArgs(value));
				}
			}
		}
	}

	public bool CanFleetMovementBeOrdered
	{
		get
		{
			// True when no transition has been made yet or the last one has ended;
			// ChangeGalaxyViewLevel ends its transition within the same call.
			return this.GalaxyViewLevelTransitionCurrent == null || !this.GalaxyViewLevelTransitionCurrent.IsRunning;
		}
	}

	public GameNode SelectedGameNode { get; private set; }

	public IGalaxyEntityWithFocus FocusedGalaxyEntity { get; private set; }

	public void RequestGalaxyViewLevelChange(Type galaxyViewLevelType, params object[] parameters)
	{
		// Passing true includes inactive levels; the first level in hierarchy order whose type is
		// the requested one or derives from it wins.
		GalaxyViewLevel[] galaxyViewLevels = this.GetComponentsInChildren<GalaxyViewLevel>(true);
		for (int index = 0; index < galaxyViewLevels.Length; index++)
		{
			if (galaxyViewLevelType.IsInstanceOfType(galaxyViewLevels[index]))
			{
				this.ChangeGalaxyViewLevel(galaxyViewLevels[index], parameters);
				return;
			}
		}

		// When nothing matches, the current level and transition stay as they are.
		View.LogWarning("No galaxy view level of type {0}.", galaxyViewLevelType);
	}

	// A selected star system is focused: the view goes to its level, with its windows.
	public void SelectGameNode(GameNode gameNode)
	{
		this.SelectedGameNode = gameNode;
		if (gameNode is StarSystemNode && Gui.GuiGameWindowServiceAvailable)
		{
			Gui.GuiGameWindowService.RequestStarSystemManagementViewLevel(gameNode.GUID);
		}
	}

	public void ZoomInOnNode(GameNode gameNode)
	{
		this.SelectedGameNode = gameNode;
		// The overview level receives true and then the node as its activation parameters, in that
		// order.
		this.RequestGalaxyViewLevelChange(typeof(GalaxyViewLevel_GalaxyOverview), true, gameNode);
	}

	public void SetFocusedGalaxyEntity(IGalaxyEntityWithFocus galaxyEntity)
	{
		this.FocusedGalaxyEntity = galaxyEntity;
	}

	public void PlayPlanetDestruction(GalaxyPlanet galaxyPlanet, Ship destroyer)
	{
		if (galaxyPlanet != null)
		{
			// The planet's object is only deactivated, and a null planet is ignored.
			galaxyPlanet.gameObject.SetActive(false);
		}
	}

	private void ChangeGalaxyViewLevel(GalaxyViewLevel next, object[] parameters)
	{
		GalaxyViewLevel previous = this.GalaxyViewLevelCurrent;
		// Zero duration: the transition counts as running from here until End is called below.
		this.GalaxyViewLevelTransitionCurrent = new GalaxyViewLevelTransition(previous, next, 0f);
		// Requesting the level that is already current skips its deactivation, so it is refocused
		// and reactivated without first losing focus.
		if (previous != null && previous != next)
		{
			previous.Focus(false);
			this.StartCoroutine(previous.ActivateAsync(false));
		}

		next.BeginTransition(previous, next, 0f);
		this.GalaxyViewLevelCurrent = next;
		// Done before activation so the level is subscribed to this view's technique-change event
		// before it starts.
		next.OnGalaxyViewFocus(this);
		this.StartCoroutine(next.ActivateAsync(true, parameters));
		// Focusing applies the level's layer, so it must follow the switch of the current level.
		next.Focus(true);
		this.GalaxyViewLevelTransitionCurrent.End();
		if (Gui.GuiGameWindowServiceAvailable)
		{
			// The window service learns of the new level with a zero duration.
			Gui.GuiGameWindowService.SetGalaxyViewLevel(next, 0f);
		}
	}
}
