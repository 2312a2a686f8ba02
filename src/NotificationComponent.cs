using Cyrotor.Serialization;
using Cyrotor.Unity.Event;

/// <summary>
/// A part shared by several notifications (the witness of an event, its fleet...): bound to the
/// same event as its notification and saved with it.
/// </summary>
public abstract class NotificationComponent : ISerializable
{
	public virtual bool Bind(GameEvent gameEvent)
	{
		return true;
	}

	public virtual void Unbind()
	{
	}

	public virtual bool HasLocation()
	{
		return false;
	}

	public virtual void ShowLocation()
	{
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}
}
