using Cyrotor;
using Cyrotor.Serialization;
using Cyrotor.Unity.Event;
using Cyrotor.Unity.Framework;

/// <summary>
/// The entity (fleet or system) that saw the event, kept by GUID and found again on demand.
/// </summary>
public class NotificationComponentWitness : NotificationComponent
{
	private GameEntityGUID witnessGuid = GameEntityGUID.Zero;

	private IGameEntityWithVision witness;

	public IGameEntityWithVision Witness
	{
		get
		{
			if (this.witness == null && this.witnessGuid != GameEntityGUID.Zero)
			{
				IGameEntityRepositoryService service = Services.GetService<IGameEntityRepositoryService>();
				IGameEntity gameEntity;
				if (service != null && service.TryGetValue(this.witnessGuid, out gameEntity))
				{
					this.witness = gameEntity as IGameEntityWithVision;
				}
			}
			return this.witness;
		}
	}

	public override bool Bind(GameEvent gameEvent)
	{
		IEventWitnessed eventWitnessed = gameEvent as IEventWitnessed;
		this.witness = (eventWitnessed != null) ? eventWitnessed.Witness : null;
		this.witnessGuid = (this.witness != null) ? this.witness.GUID : GameEntityGUID.Zero;
		return true;
	}

	public override void Unbind()
	{
		this.witness = null;
	}

	public override bool HasLocation()
	{
		return this.Witness is IGameEntityWithGalaxyPosition;
	}

	public override void ShowLocation()
	{
		IGameEntityWithGalaxyPosition entity = this.Witness as IGameEntityWithGalaxyPosition;
		if (entity != null)
		{
			Gui.GuiGameWindowService.RequestGalaxyOverviewViewLevel(entity);
		}
	}

	/// <summary>
	/// The suffix of the description key telling what saw the event; the witness name is given
	/// back as the extra argument (empty when there is no witness).
	/// </summary>
	public string BuildWitnessTypeSuffixe(out string argument)
	{
		argument = string.Empty;
		IGameEntityWithVision entity = this.Witness;
		if (entity == null)
		{
			return string.Empty;
		}
		ILocalizedNameProvider localizedNameProvider = entity as ILocalizedNameProvider;
		if (localizedNameProvider != null)
		{
			argument = Gui.HighlightText(localizedNameProvider.LocalizedName);
		}
		if (entity is Fleet)
		{
			return "ByFleet";
		}
		if (entity is ColonizedStarSystem)
		{
			return "BySystem";
		}
		return string.Empty;
	}

	public override void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
		base.SerializeElements(serializer, versionProvider);
		this.witnessGuid = serializer.SerializeElement<GameEntityGUID>("WitnessGUID", this.witnessGuid);
	}
}
