/*
 * Manages labels for obliterator projectiles, taking them from the culling service's visible
 * GalaxyObliteratorProjectile entities. It marks itself dirty at each turn start so the displayed
 * turn counts are refreshed.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Cyrotor;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Gui;
using Cyrotor.Unity.View;
using UnityEngine;

public class ObliteratorProjectileLabelsWindow : VisibleEntityLabelsWindow
{
	public IEndTurnService EndTurnService
	{
		get
		{
			return this.endTurnService;
		}

		// Moves the state-change subscription from the old service to the new one, so setting null
		// on release detaches it.
		private set
		{
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange -= this.EndTurnService_GameClientStateChange;
			}
			this.endTurnService = value;
			if (this.endTurnService != null)
			{
				this.endTurnService.GameClientStateChange += this.EndTurnService_GameClientStateChange;
			}
		}
	}

	protected override Type EntityType
	{
		get
		{
			return typeof(ObliteratorProjectile);
		}
	}

	/// <summary>
	/// Returns an empty list when the culling service has no visible projectiles.
	/// </summary>
	protected override List<IGalaxyEntityWithCulling> GetVisibleEntities()
	{
		List<IGalaxyEntityWithCulling> result;
		if (this.galaxyEntityCullingService.TryGetVisibleEntities<GalaxyObliteratorProjectile>(out result))
		{
			return result;
		}
		return new List<IGalaxyEntityWithCulling>();
	}

	/// <summary>
	/// The end-turn service is assigned only once it becomes available, after base game setup.
	/// </summary>
	protected override IEnumerator OnGameCreated()
	{
		yield return base.OnGameCreated();
		yield return Gui.WaitForServiceThenAssign<IEndTurnService>(delegate(IEndTurnService service)
		{
			this.EndTurnService = service;
		});
	}

	protected override void OnGameReleasing()
	{
		this.EndTurnService = null;
		base.OnGameReleasing();
	}

	/// <summary>
	/// Only the turn-begin state refreshes labels, because remaining turns change once per turn.
	/// </summary>
	private void EndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
	{
		if (e.GameClientStateType == typeof(GameClientState_Turn_Begin))
		{
			this.Dirty = true;
		}
	}

	private IEndTurnService endTurnService;
}
