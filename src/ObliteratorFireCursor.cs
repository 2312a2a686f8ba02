/*
 * Provides a galaxy cursor for aiming an obliterator fleet at a star system. Activation expects
 * exactly one Fleet parameter and loads the fire-obliterator entity action. GetValidTarget builds
 * the action context for the hovered star system node and returns the node only if the action can
 * execute. Hovering shows an estimated projectile travel time, the weighted star types the
 * destruction may produce, and any obliterator defense warning. A left click on a valid node posts
 * the order, plays sounds and returns to the plain GalaxyCursor; a right click returns without
 * firing.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Cyrotor;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.View;
using UnityEngine;

public class ObliteratorFireCursor : GalaxyCursor
{
	private Fleet obliteratorFleet;

	private EntityActionDefinition actionDefinition;

	/// <summary>
	/// Reused reason list that GetValidTarget fills while hovering and that is then passed to the
	/// GUI.
	/// </summary>
	private List<FailureInfo> failureInfos = new List<FailureInfo>();

	/// <summary>
	/// Reused builder for the hover text; its length is reset on each valid hover.
	/// </summary>
	private StringBuilder stringBuilder = new StringBuilder();

	public override bool HasUserInstructions
	{
		get
		{
			return true;
		}
	}

	public override string UserInstructions
	{
		get
		{
			return Gui.Localize("%UserIntructionCaptionObliteratorFireTitle", new object[0]);
		}
	}

	public override bool ValidateHighlight(CursorTarget cursorTarget)
	{
		// A target is highlighted only where the action could execute; no reasons are collected.
		return !(this.GetValidTarget(new CursorTarget[]
		{
			cursorTarget
		}, null) == null);
	}

	public override bool ValidateSelection(CursorTarget cursorTarget)
	{
		return false;
	}

	protected override void OnCursorActivate(bool activate, params object[] parameters)
	{
		base.OnCursorActivate(activate, parameters);
		if (activate)
		{
			View.Assert(parameters.Length == 1);
			View.Assert(parameters[0] is Fleet);
			this.obliteratorFleet = (Fleet)parameters[0];
			this.actionDefinition = EntityActionDefinition.GetEntityActionDefinition(FireObliteratorFleetAction.ActionDefinitionReference);
			View.AssertNotNull(this.actionDefinition);
		}
		else
		{
			// Deactivation clears the hover text and drops the fleet and the action definition.
			IGuiService service = Services.GetService<IGuiService>();
			Game.AssertNotNull(service);
			service.ClearFailureInfos();
			this.obliteratorFleet = null;
			this.actionDefinition = null;
		}
	}

	protected override void OnCursorClick(MouseButton mouseButton, CursorTarget[] cursorTargets)
	{
		if (mouseButton == MouseButton.Left)
		{
			StarSystemNode targetNode = this.GetValidTarget(cursorTargets, null);
			if (targetNode == null)
			{
				return;
			}
			Empire empire = this.obliteratorFleet.Empire;
			View.AssertNotNull(empire);
			EntityActionContext entityActionContext = this.actionDefinition.BuildEntityActionContext(this.obliteratorFleet, new object[]
			{
				targetNode
			});
			// The context is rebuilt and checked again at click time; a null context also cancels
			// the click.
			if (entityActionContext == null || !this.actionDefinition.CanBeExecuted(this.obliteratorFleet, entityActionContext, null, null))
			{
				return;
			}
			OrderEntityAction order = new OrderEntityAction(empire.Index, this.actionDefinition, this.obliteratorFleet, entityActionContext);
			empire.PlayerControllers.Client.PostOrder(order);
			IAudioService audioService = Services.GetService<IAudioService>();
			View.AssertNotNull(audioService);
			// Plays a 2D event, then a positional event on the fleet's AudioEmitter if the fleet
			// has a game object, loading the emitter first when it is not initialized.
			audioService.Post2DEvent(4244732026u);
			IGalaxyEntityFactoryService galaxyEntityFactoryService = Services.GetService<IGalaxyEntityFactoryService>();
			View.AssertNotNull(galaxyEntityFactoryService);
			GameObject gameObject;
			if (galaxyEntityFactoryService.TryGetValue(this.obliteratorFleet.GUID, out gameObject))
			{
				AudioEmitter component = gameObject.GetComponent<AudioEmitter>();
				if (!component.Initialized)
				{
					component.Load();
				}
				component.PostEvent(99735488u);
			}
			// This cursor passes itself as the parameter when handing back to GalaxyCursor.
			CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
			{
				this
			});
		}
		if (mouseButton == MouseButton.Right)
		{
			CursorService.ChangeCursor(typeof(GalaxyCursor), new object[]
			{
				this
			});
		}
	}

	protected override void OnCursorEnter(CursorTarget[] cursorTargets)
	{
		base.OnCursorEnter(cursorTargets);
		IGuiService guiService = Services.GetService<IGuiService>();
		Game.AssertNotNull(guiService);
		this.failureInfos.Clear();
		StarSystemNode starSystemNode = this.GetValidTarget(cursorTargets, this.failureInfos);
		if (starSystemNode != null)
		{
			this.stringBuilder.Length = 0;
			// The estimated turns are the distance divided by the projectile speed, rounded down.
			// For example, distance 25 at speed 10 gives 2.5, which becomes 2.
			float d = GalaxyPosition.Distance(starSystemNode.GalaxyPosition, this.obliteratorFleet.GalaxyPosition);
			int estimatedTurns = (int)Math.Floor((double)(d / this.obliteratorFleet.GetPropertyValue(SimulationProperties.Fleet.ObliteratorProjectileSpeed)));
			this.stringBuilder.AppendFormat(AgeLocalizer.Instance.LocalizeString("%ObliteratorFireProjectileEstimatedTurnsAndTypes"), new object[]
			{
				estimatedTurns
			});
			IDatabase<StarDestructionDefinition> database = Databases.GetDatabase<StarDestructionDefinition>(false);
			Game.AssertNotNull(database);
			StarDestructionDefinition value;
			// With no destruction definition for the star type, it logs an error and returns
			// before any text is set on the GUI.
			if (!database.TryGetValue(starSystemNode.Type, out value))
			{
				View.LogError("Could not retrieve StarDestructionDefinition {0}", new object[]
				{
					starSystemNode.Type
				});
				return;
			}
			string format = AgeLocalizer.Instance.LocalizeString("%ObliteratorFireProjectileEstimatedTypesList");
			// Adds one line per destruction option, showing the localized destination star type
			// and that option's weight.
			for (int i = 0; i < value.StarDestructionOptions.Length; i++)
			{
				StarDestructionDefinition.StarDestructionOption starDestructionOption = value.StarDestructionOptions[i];
				this.stringBuilder.AppendLine();
				this.stringBuilder.AppendFormat(format, new object[]
				{
					Gui.GetLocalizedTitle(starDestructionOption.DestinationStarType, false),
					starDestructionOption.Weight
				});
			}
			IColonizedStarSystemRepositoryService systemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
			Game.AssertNotNull(systemRepositoryService);
			ColonizedStarSystem colonizedStarSystem;
			// The super-defense warning takes precedence over the regular defense warning; at most
			// one is added.
			if (systemRepositoryService.TryGetColony(starSystemNode.NodePosition, out colonizedStarSystem))
			{
				if (colonizedStarSystem.HasObliteratorSuperDefense)
				{
					this.stringBuilder.AppendLine();
					this.stringBuilder.Append(AgeLocalizer.Instance.LocalizeString("%WarningSystemIsSuperProtectedAgainstObliteratorDescription"));
				}
				else if (colonizedStarSystem.HasObliteratorDefense)
				{
					this.stringBuilder.AppendLine();
					this.stringBuilder.Append(AgeLocalizer.Instance.LocalizeString("%WarningSystemIsProtectedAgainstObliteratorDescription"));
				}
			}
			guiService.SetFailureInfos(this.stringBuilder.ToString(), this.failureInfos);
			return;
		}
		// Without a valid node only the failure reasons are shown.
		guiService.SetFailureInfos(this.failureInfos);
	}

	protected override void OnCursorExit(CursorTarget[] cursorTargets)
	{
		base.OnCursorExit(cursorTargets);
		// Leaving the target clears path data as well as the hover text.
		IPathRendererService pathRendererService = Services.GetService<IPathRendererService>();
		Game.AssertNotNull(pathRendererService);
		pathRendererService.ClearPathData();
		IGuiService guiService = Services.GetService<IGuiService>();
		Game.AssertNotNull(guiService);
		guiService.ClearFailureInfos();
	}

	/// <summary>
	/// Only the first hovered star system is considered; failureInfos may be null when no reasons
	/// are wanted.
	/// </summary>
	private StarSystemNode GetValidTarget(CursorTarget[] cursorTargets, List<FailureInfo> failureInfos = null)
	{
		GalaxyStarSystemCursorTarget firstHoveredCursorTarget = this.GetFirstHoveredCursorTarget<GalaxyStarSystemCursorTarget>(cursorTargets);
		if (firstHoveredCursorTarget == null)
		{
			return null;
		}
		StarSystemNode starSystemNode = firstHoveredCursorTarget.GalaxyStarSystem.StarSystemNode;
		EntityActionContext entityActionContext = this.actionDefinition.BuildEntityActionContext(this.obliteratorFleet, new object[]
		{
			starSystemNode
		});
		if (!this.actionDefinition.CanBeExecuted(this.obliteratorFleet, entityActionContext, failureInfos, null))
		{
			return null;
		}
		return starSystemNode;
	}
}
