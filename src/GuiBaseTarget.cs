/*
 * Manages one registration key for a GUI element, kept with a registry that subclasses reach
 * through DoRegister and DoUnregister. TargetKey is the shared state: a non-empty key means
 * registered. Every registration path unregisters the old key first, so at most one key is held at
 * a time. Auto-registering elements register after the base Start coroutine finishes, using
 * TargetBaseName as is. The others call Specify, which fills TargetBaseName's format placeholders,
 * so "Item{0}" with "A" gives "ItemA". Destroying the element unregisters it before base cleanup.
 */
using System.Collections;
using Cyrotor;
using UnityEngine;

public abstract class GuiBaseTarget : GuiBehaviour
{
    #region Public properties

    public StaticString TargetKey { get; protected set; }

    public abstract string TargetBaseName { get; }

    public bool IsRegistered
    {
        get { return !StaticString.IsNullOrEmpty(TargetKey); }
    }

    public abstract bool AutoRegisterOnStart { get; }
    #endregion

    #region Public methods

    public void Register()
    {
        Register(TargetBaseName);
    }

    public void Specify(string str)
    {
        Gui.Assert(!AutoRegisterOnStart, "[GuiTarget] Unexpected key forging");
        Register(string.Format(TargetBaseName, str));
    }

    public void Specify(string str1, string str2)
    {
        Gui.Assert(!AutoRegisterOnStart, "[GuiTarget] Unexpected key forging");
        Register(string.Format(TargetBaseName, str1, str2));
    }

    public void Specify(string str1, string str2, string str3)
    {
        Gui.Assert(!AutoRegisterOnStart, "[GuiTarget] Unexpected key forging");
        Register(string.Format(TargetBaseName, str1, str2, str3));
    }

    public void Specify(string str1, string str2, string str3, string str4)
    {
        Gui.Assert(!AutoRegisterOnStart, "[GuiTarget] Unexpected key forging");
        Register(string.Format(TargetBaseName, str1, str2, str3, str4));
    }

    public void Unregister()
    {
        // When DoUnregister reports failure the key is kept, so the element still counts as
        // registered.
        if (IsRegistered && DoUnregister(TargetKey))
        {
            TargetKey = null;
        }
    }
    #endregion

    #region GuiElement implementation

    protected override IEnumerator Start()
    {
        // Waiting on the base coroutine lets base startup finish before any key is registered.
        yield return base.Start();

        if (AutoRegisterOnStart)
        {
            Register();
        }
    }

    protected override void OnDestroy()
    {
        Unregister();

        base.OnDestroy();
    }

    protected abstract bool DoRegister(StaticString actualKey);

    protected abstract bool DoUnregister(StaticString actualKey);

    #endregion
    #region Private methods

    private void Register(string highlightName)
    {
        // Clearing the previous key first keeps one key per element; a failed DoRegister resets
        // TargetKey to null, so IsRegistered stays false.
        Unregister();
        Gui.Assert(!IsRegistered);

        TargetKey = new StaticString(highlightName);

        if (!DoRegister(TargetKey))
        {
            Gui.LogWarning("[TutorialHighlight] Could not register key {0}", TargetKey);
            TargetKey = null;
        }
    }
    #endregion
}
