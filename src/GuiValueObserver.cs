/*
 * Base component that reacts to a GuiValueController. Bind registers a cached delegate to
 * OnValueChanged, which subclasses override, and Unbind removes that same delegate. Awake caches
 * the AgeTransform on this object.
 */
using UnityEngine;

public class GuiValueObserver : GuiBehaviour
{
	private GuiValueController.ValueChangedDelegate cachedOnValueChangedDelegate;

	public AgeTransform TargetAgeTransform { get; private set; }

	public GuiValueController ValueController { get; private set; }

	protected GuiValueController.ValueChangedDelegate CachedOnValueChangedDelegate
	{
		get
		{
			if (this.cachedOnValueChangedDelegate == null)
			{
				this.cachedOnValueChangedDelegate = new GuiValueController.ValueChangedDelegate(this.OnValueChanged);
			}
			return this.cachedOnValueChangedDelegate;
		}
	}

	public void Bind(GuiValueController valueController)
	{
		this.ValueController = valueController;
		this.ValueController.Combine(this.CachedOnValueChangedDelegate);
	}

	/// <summary>
	/// Needs a prior Bind, since ValueController is null otherwise.
	/// </summary>
	public void Unbind()
	{
		this.ValueController.Remove(this.CachedOnValueChangedDelegate);
		this.ValueController = null;
	}

	protected override void Awake()
	{
		base.Awake();
		this.TargetAgeTransform = base.GetComponent<AgeTransform>();
	}

	protected virtual void OnValueChanged(float value)
	{
	}
}
