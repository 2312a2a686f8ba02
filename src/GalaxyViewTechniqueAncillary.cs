using System;
using System.Collections;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// A part of a galaxy view technique (a renderer): it registers its services, then loads, and
/// unloads and unregisters them in reverse.
/// </summary>
public abstract class GalaxyViewTechniqueAncillary : MonoBehaviour
{
	public bool Loaded { get; private set; }

	public int LastErrorCode { get; private set; }

	public string LastErrorMessage { get; private set; }

	public virtual IEnumerator BindServices(IServiceContainer serviceContainer)
	{
		yield break;
	}

	public virtual void UnbindServices(IServiceContainer serviceContainer)
	{
	}

	public virtual IEnumerator Load()
	{
		this.Loaded = true;
		yield break;
	}

	public virtual void Unload()
	{
		this.Loaded = false;
	}

	protected void SetLastError(int errorCode, string message)
	{
		this.LastErrorCode = errorCode;
		this.LastErrorMessage = message;
	}

	// Waits for the service T to be registered, then hands it to the callback.
	protected IEnumerator BindService<T>(Action<T> callback) where T : class
	{
		yield return Services.WaitForService<T>(null);
		if (callback != null)
		{
			callback(Services.GetService<T>());
		}
	}
}
