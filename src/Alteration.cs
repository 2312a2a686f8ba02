/// <summary>
/// One effect on a battle view entity, run by its AlterationController. The base keeps the entity
/// and the time it has run.
/// </summary>
public abstract class Alteration
{
	public IAlterable Owner { get; private set; }

	public float ElapsedTime { get; private set; }

	public virtual void Ignite(IAlterable owner)
	{
		this.Owner = owner;
		this.ElapsedTime = 0f;
	}

	public virtual void Update(float deltaTime)
	{
		this.ElapsedTime += deltaTime;
	}

	public virtual void HandleEvent(AlterationController.Events alterationEvent)
	{
	}

	public virtual void Release()
	{
		this.Owner = null;
	}
}
