/*
 * Base for the minor-empire notifications. It holds the minor empire, a GUI wrapper for it and its
 * home system node. Only the empire index is serialized. Subclasses call InitializeMinorEmpire
 * with an empire during Bind. After a load, the first read of any of the three cached values calls
 * InitializeMinorEmpire with the stored index, which rebuilds all three together. No notification
 * window is assigned here; each subclass sets its own.
 */
using System;
using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Gui;
using UnityEngine;
public class NotificationMinorEmpireCommon : GuiNotification
{
	public NotificationMinorEmpireCommon()
	{
	}
	public int MinorEmpireIdx
	{
		get
		{
			return this.minorEmpireIdx;
		}
	}
	public MinorEmpire MinorEmpire
	{
		get
		{
			// Each getter tests only its own field, but the initializer refills all three cached
			// values at once.
			if (this.minorEmpire == null)
			{
				this.InitializeMinorEmpire(this.MinorEmpireIdx);
			}
			return this.minorEmpire;
		}
	}
	public GuiEmpire MinorGuiEmpire
	{
		get
		{
			if (this.minorGuiEmpire == null)
			{
				this.InitializeMinorEmpire(this.MinorEmpireIdx);
			}
			return this.minorGuiEmpire;
		}
	}
	public GameNode HomeSystem
	{
		get
		{
			if (this.homeSystem == null)
			{
				this.InitializeMinorEmpire(this.MinorEmpireIdx);
			}
			return this.homeSystem;
		}
	}
	public override bool HasLocation
	{
		get
		{
			return true;
		}
	}
	public override Texture2D GetImage()
	{
		// The Mood image of the minor empire is used as the notification image.
		return this.MinorGuiEmpire.GetImage(Gui.ImageSize.Mood);
	}
	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.minorEmpireIdx = serializer.SerializeElement<int>("MinorEmpireIdx", this.minorEmpireIdx);
	}
	public override void ShowLocation()
	{
		// Centers the galaxy overview on the home system's position, converted to Vector3.
		Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel((Vector3)this.HomeSystem.GalaxyPosition);
	}
	protected void InitializeMinorEmpire(int minorEmpireIdx)
	{
		this.minorEmpireIdx = minorEmpireIdx;
		IGameService service = Services.GetService<IGameService>();
		Game game = service.Game as Game;
		// The "as" cast gives null when that slot holds a non-minor empire; the assertion in the
		// other overload then reports it.
		MinorEmpire empire = game.Empires[this.minorEmpireIdx] as MinorEmpire;
		this.InitializeMinorEmpire(empire);
	}
	protected void InitializeMinorEmpire(MinorEmpire empire)
	{
		this.minorEmpire = empire;
		Game.AssertNotNull(this.minorEmpire);
		// The index is re-read from the empire so that the serialized value always matches the
		// cached empire.
		this.minorEmpireIdx = this.minorEmpire.Index;
		DepartmentOfTheInterior agency = this.minorEmpire.GetAgency<DepartmentOfTheInterior>();
		Game.AssertNotNull(agency);
		this.homeSystem = agency.HomeSystemNode;
		Game.AssertNotNull(this.homeSystem);
		// A new GuiEmpire is created directly instead of being obtained from
		// GuiWrapperProviderService.
		this.minorGuiEmpire = new GuiEmpire(this.minorEmpire);
	}
	private int minorEmpireIdx;
	private MinorEmpire minorEmpire;
	private GuiEmpire minorGuiEmpire;
	private GameNode homeSystem;
}
