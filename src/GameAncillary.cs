using System;
using System.Collections;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Serialization;
using Cyrotor.Unity.Framework;
using UnityEngine;

/// <summary>
/// Base of the game's own services (repositories and managers): they bind the services they need
/// and add their own, are loaded with a save and with the game, then released.
/// </summary>
public abstract class GameAncillary : MonoBehaviour, ISerializable
{
	private Game game;

	// An ancillary whose LoadGame doesn't call the base still reaches the game the game service holds.
	public Game Game
	{
		get
		{
			if (this.game == null)
			{
				IGameService gameService = Services.GetService<IGameService>();
				return (gameService != null) ? (gameService.Game as Game) : null;
			}
			return this.game;
		}
		private set
		{
			this.game = value;
		}
	}

	public virtual IEnumerator BindServices(IServiceContainer serviceContainer = null)
	{
		yield break;
	}

	public virtual void UnbindServices(IServiceContainer serviceContainer)
	{
	}

	public virtual IEnumerator Ignite(IServiceContainer serviceContainer)
	{
		yield break;
	}

	public virtual IEnumerator Load(Archive archive)
	{
		yield break;
	}

	public virtual IEnumerator LoadGame(Game game)
	{
		this.Game = game;
		yield break;
	}

	public virtual IEnumerator OnGalaxyLoaded(Galaxy galaxy)
	{
		yield break;
	}

	public virtual void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
	{
	}

	public virtual void PreRelease()
	{
	}

	// Writes what the ancillary keeps into the save being made.
	public virtual void Save(IArchiveJobData archiveJobData)
	{
	}

	public void Release()
	{
		this.Releasing();
		this.Game = null;
	}

	protected virtual void Awake()
	{
	}

	protected virtual void Releasing()
	{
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

	// Waits for the service T to be registered, then hands a weak reference to it to the callback.
	protected IEnumerator BindService<T>(Action<Cyrotor.WeakReference<T>> callback) where T : class
	{
		yield return Services.WaitForService<T>(null);
		if (callback != null)
		{
			callback(Services.GetServiceWeakRef<T>());
		}
	}
}
