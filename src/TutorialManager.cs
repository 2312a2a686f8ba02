using System;
using System.Collections.Generic;
using Cyrotor;

/// <summary>
/// The tutorial keys the screens hold while the player sees what they name. A key is held once: a
/// window shown again while shown adds nothing, and one removal releases it.
/// </summary>
public class TutorialManager : ITutorialManagementService
{
	private readonly List<StaticString> activeKeys = new List<StaticString>();

	public event EventHandler KeyCollectionUpdated;

	public StaticString[] ActiveKeys
	{
		get
		{
			return this.activeKeys.ToArray();
		}
	}

	public void AddKey(StaticString key)
	{
		if (!this.activeKeys.Contains(key))
		{
			this.activeKeys.Add(key);
			this.OnKeyCollectionUpdated();
		}
	}

	public bool RemoveKey(StaticString key)
	{
		if (!this.activeKeys.Remove(key))
		{
			return false;
		}
		this.OnKeyCollectionUpdated();
		return true;
	}

	public void ClearKey(StaticString key)
	{
		if (this.activeKeys.RemoveAll(activeKey => activeKey == key) > 0)
		{
			this.OnKeyCollectionUpdated();
		}
	}

	// No tutorial asks for a notification to pop up.
	public bool ForceAutoPopup(GuiNotification notification)
	{
		return false;
	}

	private void OnKeyCollectionUpdated()
	{
		if (this.KeyCollectionUpdated != null)
		{
			this.KeyCollectionUpdated(this, EventArgs.Empty);
		}
	}
}
