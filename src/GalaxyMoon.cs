/*
 * Builds a moon's orbit display under a planet in the galaxy view. On Start the moon registers
 * with the enclosing GalaxyPlanet and draws its orbit circle. It then places its own planetoid
 * renderer on that orbit with a random tilt and copies sun and color settings from the parent
 * planetoid renderer. OnDestroy unregisters from the planet, so an AddMoon is paired with a
 * RemoveMoon.
 */
using System;
using UnityEngine;
using Cyrotor;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Framework;

public class GalaxyMoon : HxFxBehaviour
{
    #region Fields.
    /// <summary>
    /// Orbit radius in local units, used both for the circle and for the planetoid's x offset.
    /// </summary>
    [SerializeField]
    float orbitDistance = 0.4f;

    /// <summary>
    /// The management view settings are only exposed here through their read-only accessors.
    /// </summary>
    [SerializeField]
    float managementViewOrbitDistance = 0.4f;

    [SerializeField]
    float managementViewOrbitAngle;

    CircleRenderer circleRenderer;
    PlanetoidRenderer planetoidRenderer;
    GalaxyPlanet galaxyPlanet;
    #endregion

    #region Properties and Accessors.
    public float OrbitDistance
    {
        get { return this.orbitDistance; }
    }
    
    public float ManagementViewOrbitDistance
    {
        get { return this.managementViewOrbitDistance; }
    }

    public float ManagementViewOrbitAngle
    {
        get { return this.managementViewOrbitAngle; }
    }
    #endregion

    #region MonoBehaviour Methods.
    public void Start()
    {
        // A parent planet is optional; without one the moon still draws but is never added or
        // removed.
        this.galaxyPlanet = this.transform.GetComponentInParent<GalaxyPlanet>();
        if (this.galaxyPlanet != null)
        {
            this.galaxyPlanet.AddMoon(this);
        }

        // This local is the renderer found from this object upward, not the moon's own child
        // renderer stored in the field later. It supplies color and lighting.
        PlanetoidRenderer planetoidRenderer = this.transform.GetComponentInParent<PlanetoidRenderer>();
        if (planetoidRenderer == null)
        {
            // This only logs a warning; the setup below still runs, just without copied colors or
            // lighting.
            Diagnostics.LogWarning("Wrong usage of GalaxyMoon without a [{0}] in their parent.", typeof(PlanetoidRenderer));
        }

        // A random orientation of the orbit plane gives each moon a different orbit.
        this.transform.rotation = Quaternion.Euler(UnityEngine.Random.Range(-30f, 30f), UnityEngine.Random.Range(0f, 360f), UnityEngine.Random.Range(-30f, -30f));

        this.circleRenderer = this.GetComponentInChildren<CircleRenderer>();
        if (this.circleRenderer != null)
        {
            if (planetoidRenderer != null)
            {
                this.circleRenderer.Color = planetoidRenderer.EncodedInfoColor;
            }

            // The circle is centred on the local origin with radius OrbitDistance (0.4 by
            // default), matching where the planetoid is placed below.
            this.circleRenderer.Draw(Vector3.zero, this.OrbitDistance);
            this.circleRenderer.Hidden = false;
        }


        this.planetoidRenderer = this.GetComponentInChildren<PlanetoidRenderer>();
        if (this.planetoidRenderer != null)
        {
            // Puts the moon on the orbit circle along local x, tilted randomly by up to 15 degrees
            // on x and z.
            this.planetoidRenderer.transform.localPosition = new Vector3(this.OrbitDistance, 0f, 0f);
            this.planetoidRenderer.transform.localRotation = Quaternion.Euler(UnityEngine.Random.Range(-15f, 15f), 0f, UnityEngine.Random.Range(-15f, 15f));
            // Lighting and the encoded info color come from the parent renderer so the moon is
            // shaded like its planet. The moon is unhidden only in this case.
            if (planetoidRenderer != null)
            {
                this.planetoidRenderer.SunPosition = planetoidRenderer.SunPosition;
                this.planetoidRenderer.SunColor = planetoidRenderer.SunColor;
                this.planetoidRenderer.SunIntensity = planetoidRenderer.SunIntensity;
                this.planetoidRenderer.EncodedInfoColor = planetoidRenderer.EncodedInfoColor;
                this.planetoidRenderer.Hidden = false;
            }
        }
    }

    public void StartAlignment(float duration)
    {
    }

    public void StopAlignment(float duration)
    {
    }

    public void OnMoonFocused(bool focused)
    {
    }

    /// <summary>
    /// Clears renderer references and unregisters from the planet. Because galaxyPlanet is then
    /// null, a repeated call does nothing further.
    /// </summary>
    public void OnDestroy()
    {
        this.circleRenderer = null;
        this.planetoidRenderer = null;

        if (this.galaxyPlanet != null)
        {
            this.galaxyPlanet.RemoveMoon(this);
            this.galaxyPlanet = null;
        }
    }
    #endregion
}
