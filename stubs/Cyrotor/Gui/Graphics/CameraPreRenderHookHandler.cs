// Stand-in for the framework's rendering: the per-context hook that owns the world camera and its pre-render callbacks.
using System;
using UnityEngine;

public class CameraPreRenderHookHandler
{
	public event Action<Camera> OnPreRenderHook;

	public event Action<Camera> OnPreRenderHookAutoClear;

	public event Action<Camera> OnPreCullHook;

	public Camera WorldCamera { get; set; }

	public bool Loaded { get; set; }
}
