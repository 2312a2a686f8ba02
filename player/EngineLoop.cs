using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;

/// <summary>
/// The engine's frame loop: calls the magic methods (Awake, Start, FixedUpdate, Update, LateUpdate, OnApplicationQuit) of the
/// MonoBehaviours of active GameObjects by name, and steps the coroutines each MonoBehaviour keeps.
/// </summary>
public class EngineLoop
{
	private const BindingFlags MagicMethodFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

	private static EngineLoop current;

	private readonly List<GameObject> roots = new List<GameObject>();

	private readonly HashSet<MonoBehaviour> started = new HashSet<MonoBehaviour>();

	private readonly HashSet<MonoBehaviour> awake = new HashSet<MonoBehaviour>();

	private readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

	private readonly List<MonoBehaviour> components = new List<MonoBehaviour>();

	private readonly List<Coroutine> stepping = new List<Coroutine>();

	// The magic methods found on each behaviour type, by name (null where the type has none).
	private readonly Dictionary<Type, Dictionary<string, MethodInfo>> magicMethods = new Dictionary<Type, Dictionary<string, MethodInfo>>();

	// What each running coroutine is inside (nested routines it yielded) and what it waits for.
	private readonly Dictionary<Coroutine, CoroutineFrame> frames = new Dictionary<Coroutine, CoroutineFrame>();

	private readonly HashSet<Coroutine> finishedCoroutines = new HashSet<Coroutine>();

	// Set by the engine stand-in for a copy's scripts, which wake within Instantiate.
	private readonly FieldInfo awokenField = typeof(MonoBehaviour).GetField("awoken", BindingFlags.Instance | BindingFlags.NonPublic);

	private readonly FieldInfo coroutinesField = typeof(MonoBehaviour).GetField("coroutines", BindingFlags.Instance | BindingFlags.NonPublic);

	private readonly PropertyInfo routineProperty = typeof(Coroutine).GetProperty("Routine", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);

	public EngineLoop(float deltaTime)
	{
		this.DeltaTime = deltaTime;
		// One engine runs in a process: a loop started after another (a host's games one after the
		// other) ends the earlier one, which quits as at its process's end, and gives back what its
		// game held before the next game begins, as the engine does when it changes scenes.
		if (EngineLoop.current != null)
		{
			EngineLoop.current.Quit();
			GC.Collect();
		}
		EngineLoop.current = this;
		// The engine runs a started coroutine up to its first yield within StartCoroutine.
		typeof(MonoBehaviour).GetField("firstStep", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, new Action<MonoBehaviour, Coroutine>(this.StepCoroutine));
	}

	public float DeltaTime { get; private set; }

	public int FrameCount { get; private set; }

	/// <summary>
	/// False when the engine stand-in does not keep started coroutines where the loop can step them.
	/// </summary>
	public bool CanStepCoroutines
	{
		get
		{
			return this.coroutinesField != null && this.routineProperty != null;
		}
	}

	/// <summary>
	/// A GameObject of the scene; its children are reached through its Transform.
	/// </summary>
	public void AddRoot(GameObject gameObject)
	{
		this.roots.Add(gameObject);
	}

	/// <summary>
	/// Awake on the new behaviours, as the engine does when a component is added to an active object.
	/// </summary>
	public void AwakeNewBehaviours()
	{
		foreach (MonoBehaviour behaviour in this.ActiveBehaviours())
		{
			// The behaviours already seen awake are kept aside: reading the stand-in's flag boxes it.
			if (this.awake.Add(behaviour) && !(bool)this.awokenField.GetValue(behaviour))
			{
				this.awokenField.SetValue(behaviour, true);
				this.Invoke(behaviour, "Awake");
			}
		}
	}

	/// <summary>
	/// One frame: Awake and Start of the behaviours met for the first time, Update, the coroutines,
	/// then LateUpdate.
	/// </summary>
	public void RunFrame()
	{
		bool quitAsked = Cyrotor.Unity.Framework.Application.IsQuitting;
		this.FrameCount++;
		Time.frameCount = this.FrameCount;
		Time.deltaTime = this.DeltaTime * Time.timeScale;
		Time.smoothDeltaTime = Time.deltaTime;
		Time.time += Time.deltaTime;
		Time.timeSinceLevelLoad += Time.deltaTime;
		Time.realtimeSinceStartup += this.DeltaTime;
		this.AwakeNewBehaviours();
		List<MonoBehaviour> behaviours = this.ActiveBehaviours();
		foreach (MonoBehaviour behaviour in behaviours)
		{
			if (this.started.Add(behaviour))
			{
				object result = this.Invoke(behaviour, "Start");
				IEnumerator routine = result as IEnumerator;
				if (routine != null)
				{
					behaviour.StartCoroutine(routine);
				}
			}
		}
		// The frame in which the game asked to quit is its last: nothing more runs in it.
		if (!quitAsked && Cyrotor.Unity.Framework.Application.IsQuitting)
		{
			return;
		}
		// One physics step a frame.
		foreach (MonoBehaviour behaviour in behaviours)
		{
			if (behaviour.isActiveAndEnabled)
			{
				this.Invoke(behaviour, "FixedUpdate");
			}
		}
		foreach (MonoBehaviour behaviour in behaviours)
		{
			if (behaviour.isActiveAndEnabled)
			{
				this.Invoke(behaviour, "Update");
			}
		}
		if (this.CanStepCoroutines)
		{
			foreach (MonoBehaviour behaviour in behaviours)
			{
				this.StepCoroutines(behaviour);
			}
		}
		foreach (MonoBehaviour behaviour in behaviours)
		{
			if (behaviour.isActiveAndEnabled)
			{
				this.Invoke(behaviour, "LateUpdate");
			}
		}
	}

	// OnApplicationQuit on the active behaviours, as the engine does before its process ends.
	private void Quit()
	{
		foreach (MonoBehaviour behaviour in this.ActiveBehaviours())
		{
			this.Invoke(behaviour, "OnApplicationQuit");
		}
	}

	private object Invoke(MonoBehaviour behaviour, string methodName)
	{
		Type type = behaviour.GetType();
		Dictionary<string, MethodInfo> methods;
		if (!this.magicMethods.TryGetValue(type, out methods))
		{
			methods = new Dictionary<string, MethodInfo>();
			this.magicMethods.Add(type, methods);
		}
		MethodInfo method;
		if (!methods.TryGetValue(methodName, out method))
		{
			method = type.GetMethod(methodName, EngineLoop.MagicMethodFlags, null, Type.EmptyTypes, null);
			methods.Add(methodName, method);
		}
		if (method == null)
		{
			return null;
		}
		try
		{
			return method.Invoke(behaviour, null);
		}
		catch (TargetInvocationException exception)
		{
			Debug.LogError(string.Format("{0}.{1}: {2}", behaviour.GetType().Name, methodName, exception.InnerException));
			return null;
		}
	}

	// The list is kept from frame to frame: thousands of behaviours would otherwise take new large
	// arrays each frame, which the collector leaves piling up.
	private List<MonoBehaviour> ActiveBehaviours()
	{
		this.behaviours.Clear();
		foreach (GameObject root in this.roots)
		{
			if (root != null && root.activeInHierarchy)
			{
				this.CollectBehaviours(root);
			}
		}
		return this.behaviours;
	}

	private void CollectBehaviours(GameObject gameObject)
	{
		if (!gameObject.activeSelf)
		{
			return;
		}
		gameObject.GetComponents(this.components);
		this.behaviours.AddRange(this.components);
		for (int index = 0; index < gameObject.transform.childCount; index++)
		{
			this.CollectBehaviours(gameObject.transform.GetChild(index).gameObject);
		}
	}

	private void StepCoroutines(MonoBehaviour behaviour)
	{
		IList kept = this.coroutinesField.GetValue(behaviour) as IList;
		if (kept == null || kept.Count == 0)
		{
			return;
		}
		// Coroutines started during this step, their first step run, go on in the next frame, as in the engine.
		this.stepping.Clear();
		for (int index = 0; index < kept.Count; index++)
		{
			this.stepping.Add((Coroutine)kept[index]);
		}
		foreach (Coroutine coroutine in this.stepping)
		{
			if (kept.Contains(coroutine))
			{
				this.StepCoroutine(behaviour, coroutine);
			}
		}
	}

	// Once a frame at most.
	private void StepCoroutine(MonoBehaviour behaviour, Coroutine coroutine)
	{
		CoroutineFrame frame;
		if (!this.frames.TryGetValue(coroutine, out frame))
		{
			frame = new CoroutineFrame((IEnumerator)this.routineProperty.GetValue(coroutine));
			this.frames.Add(coroutine, frame);
		}
		if (frame.LastSteppedFrame == this.FrameCount)
		{
			return;
		}
		frame.LastSteppedFrame = this.FrameCount;
		bool finished;
		try
		{
			finished = !this.Step(frame);
		}
		catch (Exception exception)
		{
			Debug.LogError(string.Format("Coroutine of {0}: {1}", behaviour.GetType().Name, exception));
			finished = true;
		}
		if (finished)
		{
			this.frames.Remove(coroutine);
			this.finishedCoroutines.Add(coroutine);
			behaviour.StopCoroutine(coroutine);
		}
	}

	// False once the outermost routine has ended.
	private bool Step(CoroutineFrame frame)
	{
		if (!this.IsWaitOver(frame))
		{
			return true;
		}
		frame.Waiting = null;
		while (frame.Routines.Count > 0)
		{
			IEnumerator routine = frame.Routines.Peek();
			if (routine == null || !routine.MoveNext())
			{
				frame.Routines.Pop();
				continue;
			}
			object yielded = routine.Current;
			IEnumerator nested = yielded as IEnumerator;
			if (nested != null)
			{
				frame.Routines.Push(nested);
				continue;
			}
			frame.Waiting = yielded;
			frame.StartTime = Time.time;
			frame.StartRealtime = Time.realtimeSinceStartup;
			return true;
		}
		return false;
	}

	private bool IsWaitOver(CoroutineFrame frame)
	{
		WaitForSeconds waitForSeconds = frame.Waiting as WaitForSeconds;
		if (waitForSeconds != null)
		{
			return Time.time - frame.StartTime >= waitForSeconds.Seconds;
		}
		WaitForSecondsRealtime waitForSecondsRealtime = frame.Waiting as WaitForSecondsRealtime;
		if (waitForSecondsRealtime != null)
		{
			return Time.realtimeSinceStartup - frame.StartRealtime >= waitForSecondsRealtime.waitTime;
		}
		Coroutine coroutine = frame.Waiting as Coroutine;
		if (coroutine != null)
		{
			return this.finishedCoroutines.Contains(coroutine);
		}
		return true;
	}

	private class CoroutineFrame
	{
		public CoroutineFrame(IEnumerator routine)
		{
			this.Routines = new Stack<IEnumerator>();
			this.Routines.Push(routine);
		}

		public Stack<IEnumerator> Routines { get; private set; }

		public object Waiting { get; set; }

		public float StartTime { get; set; }

		public float StartRealtime { get; set; }

		public int LastSteppedFrame { get; set; }
	}
}
