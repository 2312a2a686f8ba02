/*
 * Binds a cursor target to the galaxy entity component of type T on the same game object, found in
 * Awake and logged as an error when absent.
 */
using Cyrotor;
using Cyrotor.Unity.View;

public class GalaxyEntityCursorTarget<T> : CursorTarget where T : GalaxyEntity
{
    public T Entity { get; private set; }

    protected override void Awake()
    {
        base.Awake();
        this.Entity = base.GetComponent<T>();
        if (this.Entity == null)
        {
            Diagnostics.LogError("Cannot find a sibling galaxy entity component on game object '{0}'.", new object[] { base.gameObject.name });
        }
    }
}
