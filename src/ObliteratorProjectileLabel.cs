/*
 * Shows an obliterator projectile's remaining travel time and target, but only to the empire that
 * owns the projectile.
 */
using Cyrotor;
using Cyrotor.Unity.Gui;
using UnityEngine;

public class ObliteratorProjectileLabel : VisibleEntityLabel
{
	public override void Bind(IVisibleMovableGameEntityWithVision entity)
	{
		base.Bind(entity);
		this.obliteratorProjectile = (entity as ObliteratorProjectile);
		Gui.AssertNotNull(this.obliteratorProjectile);
	}

	public override void Unbind()
	{
		this.obliteratorProjectile = null;
		base.Unbind();
	}

	/// <summary>
	/// Marking Dirty on every placement makes the turn count follow the projectile as it moves.
	/// </summary>
	public override void RefreshPositionAndSize(Camera camera)
	{
		base.RefreshPositionAndSize(camera);
		this.Dirty = true;
	}

	/// <summary>
	/// remainingTurns is the distance to the destination divided by speed, rounded up: distance 10
	/// at speed 4 gives 3 turns. A speed of zero or less shows 99. Other empires get an empty
	/// tooltip and a hidden duration.
	/// </summary>
	protected override void Refresh()
	{
		base.Refresh();
		float magnitude = (this.obliteratorProjectile.GalaxyPosition - this.obliteratorProjectile.Destination.GalaxyPosition).Magnitude;
		int remainingTurns = (this.obliteratorProjectile.Speed > 0f) ? Mathf.CeilToInt(magnitude / this.obliteratorProjectile.Speed) : 99;
		if (this.obliteratorProjectile.Empire == Gui.PlayerEmpire)
		{
			this.Tooltip.Content = Gui.Localize("%ObliteratorProjectileLabelDescription", new object[]
			{
				remainingTurns,
				this.obliteratorProjectile.Destination.LocalizedName
			});
			this.DurationBackground.Visible = true;
			this.DurationLabel.Text = remainingTurns.ToString() + "[turn]";
		}
		else
		{
			this.Tooltip.Content = string.Empty;
			this.DurationBackground.Visible = false;
		}
	}

	public AgeTransform DurationBackground;

	public AgePrimitiveLabel DurationLabel;

	private ObliteratorProjectile obliteratorProjectile;
}
