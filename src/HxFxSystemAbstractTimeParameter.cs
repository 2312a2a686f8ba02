// Stand-in for the effects system's clock: keeps the current time and the last frame's delta; subclasses say how they advance.
public abstract class HxFxSystemAbstractTimeParameter : HxFxBehaviour
{
	protected double currentTime;

	private float currentDeltaTime;

	public double CurrentTime
	{
		get
		{
			return this.currentTime;
		}
	}

	public float CurrentDeltaTime
	{
		get
		{
			return this.currentDeltaTime;
		}
	}

	public IHxFxSystem HxFxSystem { get; private set; }

	public virtual void Load(IHxFxSystem hxFxSystemManager)
	{
		this.HxFxSystem = hxFxSystemManager;
	}

	public void LateUpdate()
	{
		this.FillCurrentTimeAndDeltaTime(ref this.currentTime, ref this.currentDeltaTime);
	}

	protected abstract void FillCurrentTimeAndDeltaTime(ref double currentTime, ref float deltaTime);
}
