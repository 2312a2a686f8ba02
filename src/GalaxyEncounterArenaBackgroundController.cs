/*
 * Provides the base arena background. On initialization it asks the mapping service for a skybox
 * matched to the orbit and hangs it on a serialized anchor, and Release destroys it again. Anchor
 * holds one attached object and tracks whether it is in use, which lets subclasses pick free
 * slots.
 */
#region Using directives

using Cyrotor.Unity.Framework;
using UnityEngine;

#endregion

public class GalaxyEncounterArenaBackgroundController : Cyrotor.Unity.Framework.Behaviour
{
    #region Fields

    #region Serialized Fields

    [SerializeField]
    protected Anchor skyboxAnchor;

    #endregion

    #endregion

    #region Methods

    /// <summary>
    /// Does nothing without a mapping service or an orbit. The orbit's resolved context, null if it
    /// cannot resolve, lets the service pick the skybox prefab.
    /// </summary>
    public virtual void InitBackgroundFromOrbit(GameNode orbit, Encounter encounter)
    {
        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();

        if (mappingService == null || orbit == null)
        {
            return;
        }

        if (this.skyboxAnchor != null)
        {
            InterpreterContext context = null;
            if (orbit != null)
            {
                orbit.TryResolve(out context);
            }

            GameObject skyboxGameObject = mappingService.Instantiate(
                "EncounterArenaBackground.Skybox",
                null,
                context);

            if (skyboxGameObject != null)
            {
                this.skyboxAnchor.Attach(skyboxGameObject);
            }
        }
    }

    /// <summary>
    /// The base background has no citadel position, so callers get null unless a subclass overrides
    /// this.
    /// </summary>
    public virtual Transform GetCitadelSpawnSpot()
    {
        return null;
    }

    public virtual void Release()
    {
        if (this.skyboxAnchor != null)
        {
            this.skyboxAnchor.Release();
        }
    }

    #endregion

    #region Nested Types

    [System.Serializable]
    public class Anchor
    {
        #region Fields

        #region Serialized Fields

        [SerializeField]
        private Transform anchorTransform;

        #endregion

        #endregion

        #region Fields

        private bool isUsed;

        private GameObject attachedGameObject;

        #endregion

        #region Properties

        public bool IsUsed
        {
            get { return this.isUsed; }
        }

        #endregion

        #region Methods

        /// <summary>
        /// A null object is ignored and leaves IsUsed unchanged. Otherwise the object is snapped to
        /// the anchor's local origin and rotation, and its scale is kept.
        /// </summary>
        public void Attach(GameObject gameObject)
        {
            if (gameObject != null)
            {
                this.attachedGameObject = gameObject;
                this.isUsed = true;

                this.attachedGameObject.transform.parent = this.anchorTransform;
                this.attachedGameObject.transform.localPosition = Vector3.zero;
                this.attachedGameObject.transform.localRotation = Quaternion.identity;
            }
        }

        /// <summary>
        /// Destroys the attached object and frees the anchor for reuse; an empty anchor is left as
        /// is.
        /// </summary>
        public void Release()
        {
            if (this.attachedGameObject != null)
            {
                GameObject.DestroyImmediate(this.attachedGameObject);
                this.attachedGameObject = null;
                this.isUsed = false;
            }
        }

        #endregion
    }

    #endregion
}
