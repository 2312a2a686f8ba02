/*
 * Builds and drives the galaxy-view visuals of one simulation planet: an orbit object placed under
 * its star system, a body model chosen by the galaxy entity mapping service from the player's
 * exploration state, plus anomaly, citadel, orbital station, pirate lair, restoration, scan view
 * and galaxy life objects attached to it. Ignite must run first, because it caches the transform,
 * the player controller repository and the orbit that most other members read, and Release undoes
 * its event subscriptions. Simulation and exploration events call the CreateOrRegenerate…IFN
 * methods, which compare the newly mapped prefab with the stored one and rebuild only when it
 * differs. Each frame Update advances the revolution, rotation, distance and scale lerps, then
 * places and scales the planet from the layer shader parameter before refreshing the citadel, the
 * stations and the lairs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Simulation;
using UnityEngine;
using Services = Cyrotor.Unity.Framework.Services;
using UnityRandom = UnityEngine.Random;

public class GalaxyPlanet : AbstractGalaxyPlanet
{
    /// <summary>
    /// Serialized tuning for orbital stations: the instance count per population unit, the altitude
    /// step between stations, the prefab scale and the range for the random spin speed.
    /// </summary>
    [SerializeField]
    private OrbitalStationConfiguration orbitalStationConfiguration;

    /// <summary>
    /// Descriptor type passed to Planet.FillDescriptorNameListFromType to list the planet's anomaly
    /// descriptors.
    /// </summary>
    public static readonly string PlanetAnomalyDescriptorType = "PlanetAnomaly";
    /// <summary>
    /// Compared with each view-technique ancillary's ShaderParamName in FindLayerIndexInterpolated
    /// to find the layer controller.
    /// </summary>
    private static readonly string LayerIndexShaderParamName = "_LayerIndex";
    /// <summary>
    /// Upper bound on the layer controller's CurrentValue.x for anomaly objects to stay active. Any
    /// value above it makes UpdateAnomalyGameObjectState deactivate them.
    /// </summary>
    private static readonly float MaxLayerAnomalyVisibility = 3.01f;

    /// <summary>
    /// Masks that split a color-slot index into a low and a high byte. For example, index 0x0102
    /// gives 0x02 and 0x01.
    /// </summary>
    public static int LowBits = 0xFF;
    public static int HighBits = 0xFF00;
    /// <summary>
    /// Shader property ids shared by all instances. The value -1 means they have not been looked up
    /// yet, and Awake fills them on its first run.
    /// </summary>
    private static int layerIndexPropertyId = -1;
    private static int scanViewIntensityPropertyId = -1;
    /// <summary>
    /// Table shared by all planets, with one row per planet count: row n-1 holds the n revolution
    /// angles used when a star system has n planets. RetrievePlanetSpreadAnglesIFN fills it once
    /// from the registry.
    /// </summary>
    private static readonly List<float[]> PlanetSpreadAngles = new List<float[]>();
    /// <summary>
    /// Scratch list shared by all instances. CreateOrRegenerateAnomalyObjectIFN clears it before
    /// and after each use, so it never holds data between calls.
    /// </summary>
    private static List<StaticString> planetAnomalyDescriptorNames;

    /// <summary>
    /// Aligned by index with the planet's anomaly descriptor names: slot i keeps the prefab mapped
    /// for descriptor i and the object spawned from it. The field is null whenever there are no
    /// anomalies.
    /// </summary>
    private List<AnomalyPrefabAndObject> anomalies;
    /// <summary>
    /// Found lazily by FindLayerIndexInterpolated. Its CurrentValue.x decides whether anomaly
    /// objects are shown.
    /// </summary>
    private LayerDependantShaderValueController layerIndexInterpolated;

    /// <summary>
    /// This is a struct, so entries read from the list are copies. Any change has to be written
    /// back into the list slot to take effect.
    /// </summary>
    private struct AnomalyPrefabAndObject
    {
        public GameObject AnomalyPrefab;
        public GameObject AnomalyGameObject;
    }

    #region for scan view

    private const string scanViewTexturePropertyName = "_ScanView";
    private const string scanViewPlanetMaskTexturePropertyName = "_ScanViewPlanetMask";
    /// <summary>
    /// Per-instance ids, left at -1 until the first SetupScanViewObject call resolves them.
    /// </summary>
    private int scanViewPlanetMaskTexturePropertyId = -1;
    private int scanViewTexturePropertyId = -1;
    private GameObject scanViewObject;
    private HxFxParticleShooter scanViewObjectParticleShooter;
    private HxFxCollider scanViewObjectCollider;

    /// <summary>
    /// Seconds that must pass with no GUI notification on screen before the terraformation timeline
    /// advances. OnPlanetTypeChange sets it to 2, and ApplyTerraformation sets it back to 2 while
    /// any notification shows.
    /// </summary>
    private float timeRemainingAfterNotification;

    #endregion

    #region for GalaxyPlanetCitadel

    [SerializeField]
    private CitadelConfiguration citadelConfiguration;
    /// <summary>
    /// Null while no citadel is shown. UpdateCitadel creates it when the star system gains a
    /// citadel and destroys it when the citadel is gone.
    /// </summary>
    private GalaxyPlanetCitadel galaxyPlanetCitadel;
    /// <summary>
    /// Blend factor between ManagementViewConfiguration (0) and OrbitalViewConfiguration (1), used
    /// for the citadel's altitude and scale. UpdateCitadel moves it toward its target every frame.
    /// </summary>
    private float transitionT;

    [Serializable]
    private struct CitadelConfiguration
    {
        public float MinRotationSpeed;
        public float MaxRotationSpeed;
        public float AxisMaxXAngle;
        public bool LookAtPlanet;
        public bool HideStations;
        public bool NoAxisRotation;
        public CitadelViewLevelConfiguration ManagementViewConfiguration;
        public CitadelViewLevelConfiguration OrbitalViewConfiguration;
        /// <summary>
        /// Seconds for transitionT to travel the full range from 0 to 1. A value of zero or less
        /// makes the change instant.
        /// </summary>
        public float TransitionTime;
    }

    [Serializable]
    private struct CitadelViewLevelConfiguration
    {
        public float Altitude;
        public float Scale;
    }

    /// <summary>
    /// GameObject holds the "CitadelAnchor" object that UpdateCitadel moves, with the mapped
    /// citadel prefab instance as its child.
    /// </summary>
    private class GalaxyPlanetCitadel
    {
        public GameObject GameObject;
        public float OrbitAltitude;
        public Vector3 RotationAxis;
        public float RotationSpeed;
        public float currentScale;
        public float currentAltitude;
    }

    /// <summary>
    /// True only when the configuration asks for hidden stations and a citadel currently exists.
    /// UpdateOrbitalStations then deactivates every station.
    /// </summary>
    private bool HideStations
    {
        get
        {
            return citadelConfiguration.HideStations && galaxyPlanetCitadel != null;
        }
    }

    private void UpdateCitadelViewLevel(bool isManagementViewLevel)
    {
    }

    /// <summary>
    /// Called every frame from Update. It creates or destroys the citadel to match the simulation,
    /// then places it on a circular orbit whose altitude and scale blend between the two view
    /// configurations.
    /// </summary>
    private void UpdateCitadel()
    {
        // UPDATE VIS CITADEL
        bool visible = true;

        // update the visibility of the citadel, if needed
        bool systemLevel = starSystemPlanetoidQualityLevel >= 2;

        if (visible)
        {
            ColonizedPlanet colonizedPlanet = this.Planet.ColonizedPlanet;
            // A citadel is wanted only for a colonized planet whose colonized star system has a
            // non-null Citadel.
            bool shouldHaveCitadel = colonizedPlanet != null ? (colonizedPlanet.ColonizedStarSystem.Citadel != null) : false;
            Transform anchor = fakePlanetOrbiterParent != null ? fakePlanetOrbiterParent.transform : null;
            // The planetoid renderer's transform overrides the fake orbiter parent when both
            // exist. With neither, no citadel is created, although an existing one is still
            // updated.
            anchor = planetoidRenderer != null ? planetoidRenderer.transform : anchor;

            if (shouldHaveCitadel && galaxyPlanetCitadel == null && anchor != null)
            {
                IGalaxyEntityMappingService galaxyEntityMappingService = Services.GetService<IGalaxyEntityMappingService>();
                var empire = colonizedPlanet.Empire;
                var className = "AffinityMapping";
                // The empire's descriptor name for this type begins with the class name, and
                // Substring strips that prefix. For example, "AffinityMappingX" yields "X", which
                // is registered as the mapping's Faction variable.
                string factionSuffix = (string)empire.GetDescriptorNameFromType(className);
                string faction = factionSuffix.Substring(className.Length);

                InterpreterContext context = new InterpreterContext();
                context.Register("Faction", faction);
                GameObject citadelGameObject = galaxyEntityMappingService.Instantiate("ClassPlanet.Citadel", null, context);
                Game.AssertNotNull(citadelGameObject);

                GalaxyPlanetCitadel planetCitadel = new GalaxyPlanetCitadel();

                // Random orbit axis: a yaw of 0 to 360 degrees around up, applied to up after a
                // tilt between AxisMaxXAngle and 180 − AxisMaxXAngle around right. With
                // AxisMaxXAngle = 30, the axis ends up 30 to 150 degrees from vertical.
                Vector3 axis = Quaternion.AngleAxis(UnityRandom.Range(0.0f, 360.0f), Vector3.up) * Quaternion.AngleAxis(UnityRandom.Range(citadelConfiguration.AxisMaxXAngle, 180.0f - citadelConfiguration.AxisMaxXAngle), Vector3.right) * Vector3.up;
                // The integer overload of Range excludes its maximum, so this yields 0 or 1 and
                // flips the axis half of the time.
                if (UnityRandom.Range(0, 2) > 0)
                {
                    axis = -axis;
                }
                planetCitadel.RotationAxis = axis;
                planetCitadel.RotationSpeed = UnityRandom.Range(citadelConfiguration.MinRotationSpeed, citadelConfiguration.MaxRotationSpeed);

                // The anchor takes the per-frame position and rotation, so the spawned prefab
                // keeps the local transform it was authored with. SetParent with false keeps the
                // anchor's local values as they are.
                GameObject citadelAnchor = new GameObject("CitadelAnchor");
                citadelAnchor.transform.SetParent(anchor, false);

                planetCitadel.GameObject = citadelAnchor;

                citadelGameObject.transform.SetParent(citadelAnchor.transform, false);
                galaxyPlanetCitadel = planetCitadel;
            }
            else if (!shouldHaveCitadel && galaxyPlanetCitadel != null)
            {
                // Destroying the anchor also destroys the citadel prefab instance parented under
                // it.
                GameObject.Destroy(galaxyPlanetCitadel.GameObject);
                galaxyPlanetCitadel = null;
            }

            if (galaxyPlanetCitadel != null)
            {
                var citadelGameObject = galaxyPlanetCitadel.GameObject;
                Game.AssertNotNull(citadelGameObject);

                // The angle in degrees grows with game time. For example, a RotationSpeed of 10 at
                // Time.time = 3 gives 30 degrees.
                float angle = (Time.time * galaxyPlanetCitadel.RotationSpeed);

                float targetT;
                if (systemLevel)
                {
                    targetT = 0f;
                }
                else
                {
                    targetT = 1f;
                }
                // The blend moves 1/TransitionTime per second toward the target. With
                // TransitionTime 0.5 and 0.02-second frames, it steps 0.04 per frame and takes 25
                // frames to go from 0 to 1.
                if (transitionT != targetT)
                {
                    if (citadelConfiguration.TransitionTime > 0f)
                    {
                        float delta = Time.deltaTime / citadelConfiguration.TransitionTime;
                        if (transitionT < targetT)
                        {
                            transitionT += delta;
                        }
                        else
                        {
                            transitionT -= delta;
                        }
                    }
                    else
                    {
                        transitionT = targetT;
                    }

                    // The target is always 0 or 1, so clamping turns an overshoot into an exact
                    // hit and the inequality test stops moving it on the next frame.
                    transitionT = Mathf.Clamp01(transitionT);
                }

                AxisRotation axisRotation = citadelGameObject.GetComponentInChildren<AxisRotation>(true);
                if (axisRotation != null)
                {
                    // Any AxisRotation inside the prefab, inactive ones included, is switched off
                    // when NoAxisRotation is set.
                    axisRotation.enabled = !citadelConfiguration.NoAxisRotation;
                }

                float orbitAltitude = Mathf.Lerp(citadelConfiguration.ManagementViewConfiguration.Altitude, citadelConfiguration.OrbitalViewConfiguration.Altitude, transitionT);
                float scale = Mathf.Lerp(citadelConfiguration.ManagementViewConfiguration.Scale, citadelConfiguration.OrbitalViewConfiguration.Scale, transitionT);

                // The altitude is an offset added to 1. For example, a blended altitude of 0.5
                // puts the anchor 1.5 units from the centre in the parent's local space.
                galaxyPlanetCitadel.OrbitAltitude = 1f + orbitAltitude;

                Quaternion rotationAxis = Quaternion.LookRotation(galaxyPlanetCitadel.RotationAxis);
                Quaternion rotationY = Quaternion.AngleAxis(angle, Vector3.up);

                // The Vector3 is widened to a Vector4 with w = 0, and it converts back to Vector3
                // for the quaternion product and the localPosition assignment.
                Vector4 v = Vector3.forward * galaxyPlanetCitadel.OrbitAltitude;
                // The point starts on local forward, circles local up by angle, and the whole
                // circle is then turned by LookRotation(RotationAxis). The radius stays
                // OrbitAltitude while the orbit plane depends on the random axis.
                v = rotationAxis * rotationY * v;
                citadelGameObject.transform.localPosition = v;
                if (citadelConfiguration.LookAtPlanet)
                {
                    // LookAt faces the planet's root object, using world right as the up hint.
                    // Otherwise the world rotation is reset to identity regardless of the parent's
                    // orientation.
                    citadelGameObject.transform.LookAt(base.gameObject.transform, Vector3.right);
                }
                else
                {
                    citadelGameObject.transform.rotation = Quaternion.identity;
                }
                citadelGameObject.transform.localScale = scale * Vector3.one;
            }
        }

        if (galaxyPlanetCitadel != null)
        {
            galaxyPlanetCitadel.GameObject.SetActive(visible);
        }
    }

    /// <summary>
    /// Callable from the Inspector context menu. If the citadel is still wanted, the next
    /// UpdateCitadel builds a new one with a fresh random axis and speed.
    /// </summary>
    [ContextMenu("InvalidateCitadel")]
    private void InvalidateCitadel()
    {
        if (galaxyPlanetCitadel != null)
        {
            GameObject.Destroy(galaxyPlanetCitadel.GameObject);
            galaxyPlanetCitadel = null;
        }
    }

    #endregion
    #region for PlanetDestruction

    /// <summary>
    /// Exposes the material the planetoid renderer had just before a destruction event, as captured
    /// by Planet_OnPlanetDestroyed.
    /// </summary>
    public Material PreDestructionPlanetMaterial
    {
        get {
            return preDestructionPlanetMaterial;
        }
    }

    private Material preDestructionPlanetMaterial;

    /// <summary>
    /// The current material is captured before OnPlanetTypeChange starts, because that flow can
    /// swap the model and its renderer.
    /// </summary>
    private void Planet_OnPlanetDestroyed(object sender, EventArgs e)
    {
        if (this.planetoidRenderer != null)
        {
            preDestructionPlanetMaterial = this.planetoidRenderer.Material;
            OnPlanetTypeChange();
        }
    }

    #endregion

    #region for Galaxy life

    /// <summary>
    /// galaxyLifeRendererManager is the GalaxyView-scoped renderer service. registeredShips holds
    /// the ship command indices it returned, and galaxyLifeIsOn records whether ships are currently
    /// registered.
    /// </summary>
    private GalaxyLifeRendererManager galaxyLifeRendererManager;
    private List<int> registeredShips;
    private bool galaxyLifeLoaded;
    private bool galaxyLifeIsOn;

    /// <summary>
    /// Guarded by galaxyLifeLoaded, so only the first call allocates the list and looks up the
    /// manager.
    /// </summary>
    protected void LoadGalaxyLife()
    {
        if (galaxyLifeLoaded)
        {
            return;
        }

        registeredShips = new List<int>();
        galaxyLifeRendererManager = Cyrotor.Unity.Graphics.Services.GetService<GalaxyLifeRendererManager>(GameServiceID.GalaxyView);

        galaxyLifeLoaded = true;
    }

    /// <summary>
    /// Unregisters everything while the manager is still referenced, then drops the list and the
    /// manager.
    /// </summary>
    protected void ReleaseGalaxyLife()
    {
        ClearGalaxyLife();
        registeredShips = null;
        galaxyLifeRendererManager = null;
    }

    /// <summary>
    /// Galaxy life is wanted when either quality level is above 0. The method acts only when that
    /// differs from galaxyLifeIsOn, so repeated calls with the same levels do nothing.
    /// </summary>
    protected void UpdateGalaxyLife()
    {
        bool shouldHaveGalaxyLife = internalPlanetoidQualityLevel > 0 || starSystemPlanetoidQualityLevel > 0 ;
        if (shouldHaveGalaxyLife != galaxyLifeIsOn)
        {
            if (shouldHaveGalaxyLife)
            {
                if (!galaxyLifeLoaded)
                {
                    LoadGalaxyLife();
                }

                InitGalaxyLife();
            }
            else
            {
                ClearGalaxyLife();
            }
        }
    }

    /// <summary>
    /// Anchor handle returned by RegisterAnchor, with -1 meaning none is registered.
    /// </summary>
    private int anchorIndex = -1;

    /// <summary>
    /// Unregistering happens only while the manager exists and reports Loaded. galaxyLifeIsOn is
    /// cleared in every case, so a later InitGalaxyLife can pass its assertions.
    /// </summary>
    private void ClearGalaxyLife()
    {
        if ((galaxyLifeRendererManager != null) && galaxyLifeRendererManager.Loaded)
        {
            int count = registeredShips.Count;
            for (int i = 0; i < count; i++)
            {
                galaxyLifeRendererManager.UnregisterShipCommand(registeredShips[i]);
            }

            registeredShips.Clear();

            if (anchorIndex >= 0)
            {
                galaxyLifeRendererManager.UnregisterAnchor(anchorIndex);
                anchorIndex = -1;
            }
        }

        galaxyLifeIsOn = false;
    }

    /// <summary>
    /// Requires galaxy life to be off, the manager loaded and no anchor registered.
    /// </summary>
    private void InitGalaxyLife()
    {
        View.Assert(!galaxyLifeIsOn);
        View.Assert(galaxyLifeRendererManager != null);
        View.Assert(anchorIndex == -1);

        // spread the galaxy life ships according to infos in the ColonizedPlanet class

        ColonizedPlanet colonizedPlanet = this.Planet.ColonizedPlanet;
        if ((colonizedPlanet != null) && (planetoidRenderer != null))
        {
            var orbit = this.Planet.Orbit;
            var populationCount = colonizedPlanet.PopulationCount;

            // The anchor is tied to the renderer's transform, its scaled radius and the planet's
            // Orbit value. Every ship command below is attached to this anchor.
            anchorIndex = galaxyLifeRendererManager.RegisterAnchor(planetoidRenderer.transform, planetoidRenderer.ScaledRadius, orbit);

            // One ship command per population unit, each carrying ShipCountPerShipCommand ships.
            // For example, a population of 3 registers 3 commands.
            for (int i = 0; i < populationCount; i++)
            {
                var shipCommandIndex = galaxyLifeRendererManager.RegisterShipCommand(anchorIndex, galaxyLifeRendererManager.ShipCountPerShipCommand);
                registeredShips.Add(shipCommandIndex);
            }
        }

        // The flag is set even when nothing was registered, so UpdateGalaxyLife does not retry
        // until the quality drops to 0 and rises again.
        galaxyLifeIsOn = true;
    }

    /// <summary>
    /// Null means no moons. The moon loops below treat null as zero moons.
    /// </summary>
    private GalaxyMoon[] galaxyMoons;

    /// <summary>
    /// Grows the array by exactly one slot, copying the old entries. Two calls on an empty planet
    /// give arrays of length 1 and then 2, in call order.
    /// </summary>
    public void AddMoon(GalaxyMoon galaxyMoon)
    {
        if (galaxyMoons == null)
        {
            galaxyMoons = new GalaxyMoon[1];
        }
        else
        {
            GalaxyMoon[] enlargedMoons = new GalaxyMoon[galaxyMoons.Length + 1];
            galaxyMoons.CopyTo(enlargedMoons, 0);
            galaxyMoons = enlargedMoons;
        }

        galaxyMoons[galaxyMoons.Length - 1] = galaxyMoon;
    }

    /// <summary>
    /// A one-element array is replaced by null. Otherwise every entry that is not equal to the
    /// given moon is copied into an array one shorter.
    /// </summary>
    public void RemoveMoon(GalaxyMoon galaxyMoon)
    {
        if (galaxyMoons.Length == 1)
        {
            galaxyMoons = null;
        }
        else
        {
            GalaxyMoon[] remainingMoons = new GalaxyMoon[galaxyMoons.Length - 1];
            int j = 0;
            for (int i = 0; i < galaxyMoons.Length; i++)
            {
                if (!(galaxyMoons[i] == galaxyMoon))
                {
                    remainingMoons[j] = galaxyMoons[i];
                    j++;
                }
            }
            galaxyMoons = remainingMoons;
        }
    }

    #endregion

    #region for OrbitalStations (aka GalaxyStations)

    /// <summary>
    /// GameObject is the "SpaceStationAnchor" that gets moved each frame, or null when the mapping
    /// returned no prefab.
    /// </summary>
    private class OrbitalStation
    {
        public GameObject GameObject;
        public float OrbitAltitude;
        public Vector3 RotationAxis;
        public float RotationSpeed;
    }

    [Serializable]
    private struct OrbitalStationConfiguration
    {
        public float MinRotationSpeed;
        public float MaxRotationSpeed;
        public bool LookAtPlanet;
        public float Altitude;
        public float InstanceCountPerPopulation;
        public float Scale;
    }

    /// <summary>
    /// Ordered by altitude: entry i was created at 1 + (i + 1) × Altitude, so removing from the end
    /// drops the highest station.
    /// </summary>
    private List<OrbitalStation> orbitalStations = new List<OrbitalStation>();

    /// <summary>
    /// Rounds population × InstanceCountPerPopulation. For example, a population of 3 with 0.5
    /// gives RoundToInt(1.5) = 2, and an uncolonized planet needs 0.
    /// </summary>
    private int OrbitalStationNeededCount()
    {
        ColonizedPlanet colonizedPlanet = this.Planet.ColonizedPlanet;
        if (colonizedPlanet != null)
        {
            var populationCount = colonizedPlanet.PopulationCount;
            return Mathf.RoundToInt(populationCount * orbitalStationConfiguration.InstanceCountPerPopulation);
        }
        return 0;
    }

    /// <summary>
    /// The faction is derived the same way as for the citadel: the empire's AffinityMapping
    /// descriptor name with the class-name prefix removed.
    /// </summary>
    private void AddOrbitalStation(IGalaxyEntityMappingService mappingService, Transform planetTransform)
    {
        // spawn the prefab
        var empire = Planet.ColonizedPlanet.Empire;
        var className = "AffinityMapping";
        var factionSuffix = (string) empire.GetDescriptorNameFromType(className);
        var faction = factionSuffix.Substring(className.Length);

        var context = new InterpreterContext();
        context.Register("Faction", faction);
        GameObject orbitalStationGameObject = mappingService.Instantiate("ClassPlanet.OrbitalStation", null, context);

        // make some space in memory
        var orbitalStation = new OrbitalStation();
        // Each new station sits one step above the previous one. With Altitude 0.2, the first is
        // at 1.2, the second at 1.4, and so on.
        orbitalStation.OrbitAltitude = 1.0f + (orbitalStations.Count + 1) * orbitalStationConfiguration.Altitude;
        orbitalStation.RotationAxis = UnityRandom.onUnitSphere;
        orbitalStation.RotationSpeed = UnityRandom.Range(orbitalStationConfiguration.MinRotationSpeed, orbitalStationConfiguration.MaxRotationSpeed);
        // The entry is added even when no prefab was instantiated, so the list count matches the
        // required count and the spawn is not retried every frame.
        orbitalStations.Add(orbitalStation);

        // parent the stations to a euler-transformed rotation object (see fakePlanetOrbiterParent)
        if (orbitalStationGameObject)
        {
            GameObject stationAnchor = new GameObject("SpaceStationAnchor");
            // The anchor goes under the transform chosen by UpdateOrbitalStations, and the prefab
            // instance goes under the anchor with the configured uniform scale.
            stationAnchor.transform.SetParent(planetTransform, false);

            orbitalStation.GameObject = stationAnchor;

            orbitalStationGameObject.transform.SetParent(stationAnchor.transform, false);
            orbitalStationGameObject.transform.localScale = orbitalStationConfiguration.Scale * Vector3.one;
        }
    }

    /// <summary>
    /// Pops the last, highest station and destroys its anchor together with the prefab instance
    /// under it.
    /// </summary>
    private void RemoveOrbitalStation()
    {
        var orbitalStation = orbitalStations[orbitalStations.Count - 1];
        GameObject.Destroy(orbitalStation.GameObject);
        orbitalStations.RemoveAt(orbitalStations.Count - 1);
    }

    /// <summary>
    /// Runs every frame from Update. It does nothing until a renderer or fake orbiter parent
    /// exists, then reconciles the station count and places each station on its orbit.
    /// </summary>
    private void UpdateOrbitalStations()
    {
        Transform anchor = fakePlanetOrbiterParent != null ? fakePlanetOrbiterParent.transform : null;
        anchor = planetoidRenderer != null ? planetoidRenderer.transform : anchor;

        if (anchor == null)
        {
            return;
        }

        // Stations are wanted at any quality above 0 unless HideStations hides them for a citadel.
        bool shouldHaveOrbitalStations = (internalPlanetoidQualityLevel > 0 || starSystemPlanetoidQualityLevel > 0) && !HideStations;
        if (shouldHaveOrbitalStations)
        {
            int requiredStationCount = OrbitalStationNeededCount();
            // Adds or removes stations one at a time until the count matches. For example, going
            // from 1 to 3 required adds two, at altitudes 2 and 3 steps up.
            if (requiredStationCount != orbitalStations.Count)
            {
                if (requiredStationCount > orbitalStations.Count)
                {
                    var mappingService = Services.GetService<IGalaxyEntityMappingService>();
                    var count = requiredStationCount - orbitalStations.Count;
                    for (int i = 0; i < count; i++)
                    {
                        AddOrbitalStation(mappingService, anchor);
                    }
                }
                else
                {
                    var count = orbitalStations.Count - requiredStationCount;
                    for (int i = 0; i < count; i++)
                    {
                        RemoveOrbitalStation();
                    }
                }
            }

            foreach (var stationInfo in orbitalStations)
            {
                if (stationInfo.GameObject != null)
                {
                    // Same orbit construction as the citadel: forward at OrbitAltitude, circled
                    // around local up, then turned by LookRotation of the random axis.
                    float angle = (Time.time * stationInfo.RotationSpeed);

                    Quaternion rotationAxis = Quaternion.LookRotation(stationInfo.RotationAxis);
                    Quaternion rotationY = Quaternion.AngleAxis(angle, Vector3.up);

                    Vector4 v = Vector3.forward * stationInfo.OrbitAltitude;
                    v = rotationAxis * rotationY * v;
                    stationInfo.GameObject.transform.localPosition = v;
                    if (orbitalStationConfiguration.LookAtPlanet)
                    {
                        stationInfo.GameObject.transform.LookAt(gameObject.transform, Vector3.right);
                    }
                }
            }
        }

        // set
        foreach (var stationInfo in orbitalStations)
        {
            if (stationInfo.GameObject)
            {
                stationInfo.GameObject.SetActive(shouldHaveOrbitalStations);
            }
        }
    }

    /// <summary>
    /// Inspector action that destroys every station. The next UpdateOrbitalStations respawns as
    /// many as the population requires, with new random axes and speeds.
    /// </summary>
    [ContextMenu("InvalidateOrbitalStations")]
    private void InvalidateOrbitalStations()
    {
        foreach (var stationInfo in orbitalStations)
        {
            GameObject.Destroy(stationInfo.GameObject);
        }
        orbitalStations.Clear();
    }

    #endregion

    #region For Pirate Lairs

    [SerializeField] [ResourceReference(typeof(GameObject))]
    private ResourceReferencePath pirateLairsPrefabPath;
    private bool pirateLairsSpawned;
    private GameObject pirateLairsAnchor; // we build the prefab under an empty object that we can rotate to match the star orientation
    private GameObject pirateLairsObject;

    /// <summary>
    /// Spawns or destroys the lairs only when the requested state differs from pirateLairsSpawned.
    /// Repeated calls with the same value do nothing.
    /// </summary>
    public void UpdatePirateLairs(bool pirateLairsShouldBeVisible)
    {
        if (pirateLairsShouldBeVisible != pirateLairsSpawned)
        {
            if (pirateLairsShouldBeVisible)
            {
                GameObject pirateLairsPrefab = pirateLairsPrefabPath.Resolve<GameObject>();
                pirateLairsAnchor = new GameObject("PirateLairsAnchor");
                // The rotation is set while the anchor has no parent, and SetParent with false
                // keeps local values. The −25 degree yaw therefore ends up relative to the orbit
                // transform.
                pirateLairsAnchor.transform.rotation = Quaternion.Euler(0f, -25f, 0f);
                pirateLairsAnchor.transform.SetParent(OrbitTransform, false);
                pirateLairsObject = UnityEngine.Object.Instantiate(pirateLairsPrefab, pirateLairsAnchor.transform, false);
                pirateLairsSpawned = true;

                // Places the lairs at the stored orbit distance at once. After that, Update moves
                // them to the displayed distance every frame.
                UpdatePirateLairsPosition(OrbitDistance);

                var playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
                ShowOrHidePirateLairAccordingToExploration(playerEmpire);
            }
            else
            {
                // Destroying the anchor also destroys the lair object under it, and both
                // references are cleared so a later spawn starts fresh.
                UnityEngine.Object.Destroy(pirateLairsAnchor);
                UnityEngine.Object.Destroy(pirateLairsObject);
                pirateLairsObject = null;
                pirateLairsAnchor = null;
            }
            pirateLairsSpawned = pirateLairsShouldBeVisible;
        }
    }

    /// <summary>
    /// The lairs are shown only if the star system's exploration for this empire is Revealed or
    /// beyond. Without a star system they are hidden.
    /// </summary>
    private void ShowOrHidePirateLairAccordingToExploration(MajorEmpire playerEmpire)
    {
        var isExplored = GalaxyStarSystem != null ? GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire] >= EntityExploration.State.Revealed : false;
        if (pirateLairsSpawned)
        {
            pirateLairsAnchor.SetActive(isExplored);
        }
    }

    /// <summary>
    /// Update passes the layer-scaled distance here, so the lairs move along the anchor's forward
    /// axis together with the planet's displayed position.
    /// </summary>
    private void UpdatePirateLairsPosition(float orbitDistance)
    {
        if (pirateLairsSpawned)
        {
            var localPosition = pirateLairsObject.transform.localPosition;
            localPosition.z = orbitDistance;
            pirateLairsObject.transform.localPosition = localPosition;
        }
    }

    #endregion

    #region for ScanView

    /// <summary>
    /// Focusing spawns the scan view prefab on the planetoid renderer and publishes the planet's
    /// scan mask as a global texture. Unfocusing sets the mask back to black and lets the particles
    /// fade before the object is destroyed.
    /// </summary>
    private void SetupScanViewObject(bool focused)
    {
        if (planetoidRenderer == null)
        {
            return;
        }

        // The property ids are resolved once per instance, on the first call.
        if (this.scanViewPlanetMaskTexturePropertyId == -1)
        {
            this.scanViewPlanetMaskTexturePropertyId = HxGlobalShaderState.PropertyToId(scanViewPlanetMaskTexturePropertyName);
            this.scanViewTexturePropertyId = HxGlobalShaderState.PropertyToId(scanViewTexturePropertyName);
        }

        if (focused)
        {
            scanViewObject = Instantiate(this.planetScanViewPrefab) as GameObject;
            scanViewObjectParticleShooter = this.scanViewObject.GetComponentInChildren<HxFxParticleShooter>();
            scanViewObjectCollider = this.scanViewObject.GetComponentInChildren<HxFxCollider>();
            scanViewObject.gameObject.name = this.Transform.name + scanViewTexturePropertyName;
            scanViewObject.transform.SetParent(this.planetoidRenderer.transform, false);

            Material material = this.planetoidRenderer.Material;
            // The material's _ScanView texture becomes the global planet mask. When the material
            // has none, a black texture is used instead.
            Texture texture = material.GetTexture(this.scanViewTexturePropertyId);
            if (texture)
            {
                HxGlobalShaderState.SetGlobalTexture(this.scanViewPlanetMaskTexturePropertyId, texture);
            }
            else
            {
                HxGlobalShaderState.SetGlobalTexture(this.scanViewPlanetMaskTexturePropertyId, Texture2D.blackTexture);
            }

            // The particle size scales with the planet's scaled radius, so larger planets get
            // proportionally larger particles.
            scanViewObjectParticleShooter.SizeMultiplier = this.planetoidRenderer.ScaledRadius;
        }
        else
        {
            scanViewObjectCollider.AddFlags(2); // make the particles start to decelerate away, then cleanup
            HxGlobalShaderState.SetGlobalTexture(this.scanViewPlanetMaskTexturePropertyId, Texture2D.blackTexture);

            // The object stays alive for 0.5 seconds while its particles fade. The field is
            // cleared now, so the next focus spawns a new object.
            DestroyObject(scanViewObject, 0.5f);
            scanViewObject = null;
        }
    }

    #endregion

    #region for PlanetTypeChange

    /// <summary>
    /// Rebuilds the body model and the anomaly objects at once, with no terraformation animation.
    /// </summary>
    public void OnStarObliterated()
    {
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);

        var playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;

        CreateOrRegeneratePlanetTypeIFN(mappingService, playerEmpire);
        CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);
    }

    /// <summary>
    /// Durations in seconds. planetTypeChangeRemaningDuration counts down during
    /// ApplyTerraformation.
    /// </summary>
    private float terraformationDuration = 10.0f;
    private float planetTypeChangeDuration = 10.0f;
    private float planetTypeChangeRemaningDuration = 10.0f;

    /// <summary>
    /// Any terraformation goes through the animated type change.
    /// </summary>
    private void Planet_OnTerraformed(object sender, PlanetTerraformationEventArgs e)
    {
        OnPlanetTypeChange();
    }

    private void Planet_OnPlanetConstructionStatusChanged(object sender, EventArgs e)
    {
        RefreshRestorationVisual();
    }

    /// <summary>
    /// Loads the terraformation anomaly for the planet's new type, attaches the type-change effect
    /// and picks an animation duration. It then either swaps the model at once or starts
    /// ApplyTerraformationCoroutine to blend before the swap.
    /// </summary>
    private void OnPlanetTypeChange()
    {
        // get model and anomaly
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);

        List<string> resourcePathList = new List<string>();

        // get mapping for terraformation
        InterpreterContext context = new InterpreterContext();
        context.Register("Type", this.Planet.Type);
        // The mapping may return several candidate paths. The loop below keeps the first one that
        // loads as a PlanetoidAnomaly.
        mappingService.FillAssetPath(this.Planet, "ClassPlanet.Terraformation", context, resourcePathList);

        // load the asset for terraformation
        PlanetoidAnomaly terraformationAsset = null;
        for (int i = 0; i < resourcePathList.Count; i++)
        {
            var resourceRequest = ResourceManager.LoadAsync(resourcePathList[i]);
            terraformationAsset = resourceRequest.Asset as PlanetoidAnomaly;
            if (terraformationAsset != null)
            {
                break;
            }
        }
        resourcePathList.Clear();

        // Add special anomaly fx
        planetTypeChangeFxPrefab = mappingService.GetPrefab(this.Planet, "ClassPlanet.TypeChangeFx");
        // The effect needs both a mapped prefab and a current model to attach to. Any previous
        // effect is destroyed first, so only one exists at a time.
        if (planetTypeChangeFxPrefab != null && planetTypeObject != null)
        {
            if (planetTypeChangeFxObject != null)
            {
                DestroyImmediate(this.planetTypeChangeFxObject);
            }

            this.planetTypeChangeFxObject = Instantiate(this.planetTypeChangeFxPrefab) as GameObject;

            var transform = this.planetTypeChangeFxObject.transform;
            transform.parent = this.planetTypeObject.transform;
            transform.localPosition = Vector3.zero;
            transform.localScale = Vector3.one;
        }

        // animate 
        if (terraformationAsset == null)
        {
            Diagnostics.LogWarning("Planet terraformation to {0} not found.", this.Planet.Type);
        }

        // With no terraformation asset or no renderer, there is nothing to blend, so the duration
        // starts at zero.
        if (terraformationAsset == null || this.planetoidRenderer == null)
        {
            planetTypeChangeDuration = 0.0f;
        }
        else
        {
            planetTypeChangeDuration = this.terraformationDuration;
        }

        if (planetTypeChangeFxObject != null)
        {
            GalaxyPlanetTypeChangeFxCompanion companion = planetTypeChangeFxObject.GetComponent<GalaxyPlanetTypeChangeFxCompanion>();
            float d = companion != null ? companion.DelayBeforeTypeChange : 0.0f;
            // The effect's DelayBeforeTypeChange can lengthen the wait. For example, a duration of
            // 10 with a delay of 12 gives 12, and a duration of 0 with a delay of 3 gives 3.
            planetTypeChangeDuration = Mathf.Max(planetTypeChangeDuration, d);
        }

        // A zero duration swaps the model in this same call.
        if (planetTypeChangeDuration <= 0.0f)
        {
            var playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;

            CreateOrRegeneratePlanetTypeIFN(mappingService, playerEmpire);
            CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);
        }
        else
        {
            planetTypeChangeRemaningDuration = planetTypeChangeDuration;
            timeRemainingAfterNotification = 2.0f;

            if (this.planetoidRenderer != null)
            {
                // The anomaly starts at strength 0, and ApplyTerraformation raises it toward 1 as
                // the timer runs down.
                this.planetoidRenderer.AnomalyStrength = 0.0f;
                this.planetoidRenderer.Anomaly = terraformationAsset;
            }

            StartCoroutine(ApplyTerraformationCoroutine());
        }
    }

    /// <summary>
    /// Calls ApplyTerraformation once per frame until it returns false.
    /// </summary>
    IEnumerator ApplyTerraformationCoroutine()
    {
        while (ApplyTerraformation())
        {
            yield return null;
        }
    }

    /// <summary>
    /// Advances the type-change timer one frame and returns true while the blend continues. It
    /// returns false after swapping the model.
    /// </summary>
    private bool ApplyTerraformation()
    {
        // Frame time is capped at 0.05 seconds, so a slow frame of 0.5 seconds advances the timer
        // by only 0.05.
        var deltaTime = Math.Min(0.05f, Time.deltaTime);

        if (Gui.GuiNotificationService.CurrentGuiNotification != null)
        {
            // We consider this case as if the notification was just activated.
            // And like if it was activated, we leave it 2 seconds before the transition.
            timeRemainingAfterNotification = 2.0f;
        }
        else if (timeRemainingAfterNotification > 0)
        {
            // Counting back until allowing to move forward in the timeline.
            timeRemainingAfterNotification -= deltaTime;
        }
        else
        {
            // Hmm, nothing in progress, let's move forward in the timeline.
            planetTypeChangeRemaningDuration -= deltaTime;
        }

        // When the timer passes zero, the anomaly is removed from the renderer and the model is
        // regenerated.
        if (planetTypeChangeRemaningDuration < 0.0f)
        {
            if (this.planetoidRenderer != null)
            {
                this.planetoidRenderer.AnomalyStrength = 0.0f;
                this.planetoidRenderer.Anomaly = null;
            }

            // The old model's world rotation is saved and then applied to the new model, so the
            // swap does not visibly turn the planet.
            Quaternion previousPlanetTypeObjectRotation = Quaternion.identity;
            if (this.planetTypeObject != null)
            {
                previousPlanetTypeObjectRotation = this.planetTypeObject.transform.rotation;
            }

            // The effect is moved under this object first, so that destroying the old model in
            // CreateOrRegeneratePlanetTypeIFN does not destroy the effect with it.
            if (this.planetTypeChangeFxObject != null)
            {
                this.planetTypeChangeFxObject.transform.parent = this.Transform;
            }

            var mappingService = Services.GetService<IGalaxyEntityMappingService>();
            Game.AssertNotNull(mappingService);

            var playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;

            CreateOrRegeneratePlanetTypeIFN(mappingService, playerEmpire);
            CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);

            if (this.planetTypeObject != null)
            {
                this.planetTypeObject.transform.rotation = previousPlanetTypeObjectRotation;

                if (this.planetTypeChangeFxObject != null)
                {
                    var transform = this.planetTypeChangeFxObject.transform;
                    transform.parent = this.planetTypeObject.transform;
                    transform.localPosition = Vector3.zero;
                    transform.localScale = Vector3.one;
                }
            }

            return false;
        }
        else
        {
            // Strength rises linearly. For example, a duration of 10 with 2.5 seconds remaining
            // gives 1 − 0.25 = 0.75.
            float anomalyStrength = 1.0f - (planetTypeChangeRemaningDuration / planetTypeChangeDuration);
            if (this.planetoidRenderer != null)
            {
                this.planetoidRenderer.AnomalyStrength = anomalyStrength;
            }
            return true;
        }
    }

    /// <summary>
    /// Keeps one anomaly object per anomaly descriptor of the planet, reusing slots whose mapped
    /// prefab is unchanged. Nothing happens unless the star system is explored and a body model
    /// exists.
    /// </summary>
    protected void CreateOrRegenerateAnomalyObjectIFN(IGalaxyEntityMappingService mappingService, MajorEmpire playerEmpire)
    {
        GameObject anomalyPrefab = null;

        var isExplored = this.GalaxyStarSystem != null ? this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire] >= EntityExploration.State.Revealed : false;
        // The DisableVisualAnomaly preference suppresses anomaly objects by treating the system as
        // unexplored.
        if (Cyrotor.Unity.Framework.Application.Preferences.DisableVisualAnomaly)
        {
            isExplored = false;
        }

        var hasPlanet = planetTypeObject != null;

        // When the system is unexplored or there is no model, neither branch runs, so existing
        // anomaly objects stay as they are.
        if (isExplored && hasPlanet)
        {
            if (planetAnomalyDescriptorNames == null)
            {
                planetAnomalyDescriptorNames = new List<StaticString>();
            }
            planetAnomalyDescriptorNames.Clear();

            this.Planet.FillDescriptorNameListFromType(PlanetAnomalyDescriptorType, ref planetAnomalyDescriptorNames);
            var anomalyCount = planetAnomalyDescriptorNames.Count;

            var hasAnomalies = anomalyCount > 0;
            if (hasAnomalies)
            {
                InterpreterContext context = new InterpreterContext();

                if (this.anomalies == null)
                {
                    this.anomalies = new List<AnomalyPrefabAndObject>();
                }

                for (int i = 0; i < anomalyCount; i++)
                {
                    // PLANET TYPE
                    // get prefab mapping for the new type
                    context.Register("Planet", this.Planet.SimulationObject);
                    context.Register("PlanetAnomaly", planetAnomalyDescriptorNames[i]);
                    anomalyPrefab = mappingService.GetPrefab(this.Planet, "ClassPlanet.Anomaly", context);
                    context.Clear();

                    // Pads the list with empty slots until index i exists.
                    while (this.anomalies.Count <= i)
                    {
                        this.anomalies.Add(new AnomalyPrefabAndObject()
                        {
                            AnomalyGameObject = null,
                            AnomalyPrefab = null
                        });
                    }

                    // Rebuilds a slot only when its mapped prefab changed. If the prefab changed
                    // to null, the old object is destroyed and the slot keeps no object.
                    if (this.anomalies[i].AnomalyPrefab != anomalyPrefab)
                    {
                        var anomalyPrefabAndObject = this.anomalies[i];

                        if (anomalyPrefabAndObject.AnomalyGameObject != null)
                        {
                            DestroyImmediate(anomalyPrefabAndObject.AnomalyGameObject);
                            anomalyPrefabAndObject.AnomalyGameObject = null;
                        }

                        anomalyPrefabAndObject.AnomalyPrefab = anomalyPrefab;

                        if (anomalyPrefab != null)
                        {
                            // The prefab asset itself is deactivated, so the clone starts
                            // inactive. UpdateAnomalyGameObjectState then decides whether it is
                            // shown.
                            if (anomalyPrefab.activeSelf)
                            {
                                anomalyPrefab.SetActive(false);
                            }

                            // instanciate the anomaly gameobject
                            anomalyPrefabAndObject.AnomalyGameObject = Instantiate(anomalyPrefab) as GameObject;
                            anomalyPrefabAndObject.AnomalyGameObject.name = mappingService.LastInstanciedObjectAssetName;

                            var anomalyTransform = (Transform) anomalyPrefabAndObject.AnomalyGameObject.transform;
                            anomalyTransform.parent = planetTypeObject.transform; // it will move with the planet and rotate with the planet, but keep its own rotation
                            anomalyTransform.localPosition = Vector3.zero;
                            anomalyTransform.localScale = Vector3.one;
                            // The clone is created without a parent, so its local values are set
                            // after parenting. The prefab's local rotation is copied so the
                            // anomaly keeps its authored orientation on the planet.
                            anomalyTransform.localRotation = anomalyPrefab.transform.localRotation;
                        }

                        // Writes the modified struct copy back into the list.
                        this.anomalies[i] = anomalyPrefabAndObject;
                    }
                }

                // Slots beyond the current descriptor count are destroyed and then cut from the
                // list. For example, going from 3 descriptors to 1 removes slots 1 and 2.
                for (int i = anomalyCount; i < this.anomalies.Count; i++)
                {
                    if (this.anomalies[i].AnomalyGameObject != null)
                    {
                        DestroyImmediate(this.anomalies[i].AnomalyGameObject);
                    }
                }

                if (anomalyCount < this.anomalies.Count)
                {
                    this.anomalies.RemoveRange(anomalyCount, this.anomalies.Count - anomalyCount);
                }

                if (this.anomalies.Count == 0)
                {
                    this.anomalies = null;
                }

                UpdateAnomalyGameObjectState();
            }
            else
            {
                DestroyAnomalyGameObjects();
            }

            planetAnomalyDescriptorNames.Clear();
        }
    }

    /// <summary>
    /// Shows or hides every anomaly object together, based on the layer controller. Objects are
    /// toggled only when their state differs.
    /// </summary>
    protected void UpdateAnomalyGameObjectState()
    {
        if (anomalies != null)
        {
            if (layerIndexInterpolated == null)
            {
                this.FindLayerIndexInterpolated();
            }

            // With no layer controller, anomalies stay hidden. With one, they show while
            // CurrentValue.x is at most 3.01.
            var shouldBeVisible = layerIndexInterpolated != null && layerIndexInterpolated.CurrentValue.x <= MaxLayerAnomalyVisibility;

            int count = anomalies.Count;
            for (int i = 0; i < count; ++i)
            {
                var anomalyGameObject = anomalies[i].AnomalyGameObject;
                if (anomalyGameObject != null)
                {
                    if (anomalyGameObject.activeSelf != shouldBeVisible)
                    {
                        anomalyGameObject.SetActive(shouldBeVisible);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Scans the current galaxy view technique's ancillaries for a
    /// LayerDependantShaderValueController driving _LayerIndex. If none is found, the field stays
    /// null and the search runs again on the next call.
    /// </summary>
    private void FindLayerIndexInterpolated()
    {
        var viewService = Services.GetService<IViewService>();
        var galaxyView = viewService.CurrentView as GalaxyView;
        var galaxyViewTechnique = galaxyView.CurrentGalaxyViewTechnique;
        for (int i = 0, count = galaxyViewTechnique.Ancillaries.Length; i < count; ++i)
        {
            var layerDependantShaderValueController = galaxyViewTechnique.Ancillaries[i] as LayerDependantShaderValueController;
            if (layerDependantShaderValueController != null && layerDependantShaderValueController.ShaderParamName == LayerIndexShaderParamName)
            {
                layerIndexInterpolated = layerDependantShaderValueController;
                return;
            }
        }
        Diagnostics.LogWarning("Unable to find a ancilliary of type [{0}] with ShaderParamName = |{1}]", typeof(LayerDependantShaderValueController), LayerIndexShaderParamName);
    }

    /// <summary>
    /// Clears the list without destroying anything. DestroyPlanetType uses it after destroying the
    /// model the anomaly objects were parented under.
    /// </summary>
    private void ForgetAnomalyGameObjects()
    {
        if (this.anomalies != null)
        {
            anomalies.Clear();
        }
    }

    /// <summary>
    /// Destroys every spawned anomaly object immediately and sets the list to null.
    /// </summary>
    private void DestroyAnomalyGameObjects()
    {
        if (this.anomalies != null)
        {
            for (int i = 0, count = this.anomalies.Count; i < count; ++i)
            {
                var anomalyGameObject = this.anomalies[i].AnomalyGameObject;
                if (anomalyGameObject != null)
                {
                    DestroyImmediate(anomalyGameObject);
                }
            }
            this.anomalies.Clear();
            this.anomalies = null;
        }
    }

    /// <summary>
    /// A Refresh action rebuilds all anomaly objects from scratch. Other actions reconcile the
    /// existing slots index by index.
    /// </summary>
    private void Planet_AnomaliesCollectionChanged(object sender, CollectionChangeEventArgs e)
    {
        if (e.Action == CollectionChangeAction.Refresh)
        {
            this.DestroyAnomalyGameObjects();
        }

        var playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();

        CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);
    }

    #endregion

    #region for Restoration

    [SerializeField] private GameObject restorationPrefab;

    private GameObject restorationObject;

    /// <summary>
    /// Shows the restoration effect on the model while a restoration-type terraformation is in
    /// progress, and hides it otherwise. Without a model, it does nothing.
    /// </summary>
    public void RefreshRestorationVisual()
    {
        if (planetTypeObject == null)
        {
            return;
        }

        if (this.Planet.TerraformationInProgress != null && this.Planet.TerraformationInProgress.IsRestoration)
        {
            if (!restorationObject)
            {
                restorationObject = GameObject.Instantiate<GameObject>(this.restorationPrefab, this.Transform.position, this.Transform.rotation, this.planetTypeObject.transform);
                restorationObject.transform.localScale = Vector3.one;
            }

            restorationObject.SetActive(true);
            // The object is re-parented here because DestroyPlanetType moves it under this object
            // before destroying the old model.
            restorationObject.transform.parent = this.planetTypeObject.transform;
            restorationObject.transform.localScale = Vector3.one;
        }
        else if (restorationObject != null && restorationObject.activeInHierarchy)
        {
            restorationObject.SetActive(false);
        }
    }

    #endregion

    #region For more panache

    /// <summary>
    /// Spin-speed multipliers: 0.2 during alignments and 0.25 while the planet is focused.
    /// </summary>
    private const float RotSpeedFactorSystemManagement = 0.2f;
    private const float RotSpeedFactorPlanetOverview = 0.25f;

    /// <summary>
    /// Revolution, orbit distance and scale saved before an alignment, so StopAlignment can blend
    /// back to them.
    /// </summary>
    private Quaternion lastRevolutionRotation;
    private float lastOrbitDistance;
    private Vector3 lastScale;

    public void SetRotationSpeed(float speed)
    {
        rotationSpeedRY = speed;
    }

    /// <summary>
    /// Set while an alignment overrides the orbit. It keeps lastRevolutionRotation from being
    /// overwritten by chained alignments.
    /// </summary>
    private bool isPositionOverriden = false;

    /// <summary>
    /// Blends the revolution and the orbit distance to new values over duration seconds. The speed
    /// is 1/duration, so a duration of 0.5 gives a speed of 2.
    /// </summary>
    public void SetCustomRevolution(float duration, Vector3 eulerAngles, float orbitRadius)
    {
        if (!isPositionOverriden)
        {
            // A revolution lerp in progress is saved by its target rather than its current value,
            // so StopAlignment returns to where the planet was heading.
            if (revolutionLerpInfo.Enabled)
            {
                lastRevolutionRotation = revolutionLerpInfo.To;
            }
            else
            {
                lastRevolutionRotation = Orbit.transform.rotation;
            }
        }

        LerpRevolution(Quaternion.Euler(eulerAngles), 1f / duration);

        // Unlike the revolution, the orbit distance is saved again on every call, even while an
        // override is active.
        if (orbitDistanceLerpInfo.Enabled)
        {
            lastOrbitDistance = orbitDistanceLerpInfo.To;
        }
        else
        {
            lastOrbitDistance = OrbitDistance;
        }

        LerpOrbitDistance(orbitRadius, 1f / duration);

        isPositionOverriden = true;
    }

    /// <summary>
    /// Saves the current or in-progress target scale, then blends to the given scale over duration
    /// seconds.
    /// </summary>
    public void SetCustomScale(float duration, Vector3 scale)
    {
        if (scaleLerpInfo.Enabled)
        {
            lastScale = scaleLerpInfo.To;
        }
        else
        {
            lastScale = Scale;
        }

        LerpScale(scale, 1f / duration);
    }

    /// <summary>
    /// Lines the planet up at a revolution of 270 degrees, with its initial distance and scale, a
    /// random x tilt and slowed spin. It stops the revolution animation and aligns every moon.
    /// </summary>
    public override void StartAlignment(float duration)
    {
        SetCustomRevolution(duration, Vector3.up * 270.0f, InitialOrbitDistance);
        SetCustomScale(duration, initialScale);

        // The integer overload returns 0 to 359, which is used as the x Euler angle of the target
        // rotation.
        var axisZ = UnityRandom.Range(0, 360);
        LerpRotation(Quaternion.Euler(axisZ, 0f, 270f), 1f / duration);
        playRevolutionAnimation = false;

        SetRotationSpeed(initialRotationSpeedRY * RotSpeedFactorSystemManagement);

        var moonCount = galaxyMoons != null ? galaxyMoons.Length : 0;
        for (int i = 0; i < moonCount; i++)
        {
            galaxyMoons[i].StartAlignment(duration);
        }
    }

    /// <summary>
    /// Blends the revolution, distance and scale back to the saved values, restores the spin speed
    /// and both animations, and releases the moons.
    /// </summary>
    public override void StopAlignment(float duration)
    {
        LerpRevolution(lastRevolutionRotation, 1f / duration);
        circleRenderer.Width = 0.02f;
        LerpOrbitDistance(lastOrbitDistance, 1f / duration);
        SetCustomScale(duration, lastScale);
        if (allowRotationAnimation)
        {
            LerpRotation(initialRotation, 1f / duration);
        }
        playRevolutionAnimation = true;
        playRotationAnimation = true;

        // This restores the speed recorded in CreateOrbit, which also discards any focus
        // multiplier applied by OnPlanetFocused.
        rotationSpeedRY = initialRotationSpeedRY;

        var moonCount = galaxyMoons != null ? galaxyMoons.Length : 0;
        for (int i = 0; i < moonCount; i++)
        {
            galaxyMoons[i].StopAlignment(duration);
        }
        isPositionOverriden = false;
    }

    /// <summary>
    /// Gives each planet of the star system its own revolution angle from the spread table, chosen
    /// by planet count and by the planet's index in the system.
    /// </summary>
    public override void SpreadAlignment(float duration)
    {
        RetrievePlanetSpreadAnglesIFN();

        int planetCount = this.Planet.StarSystemNode.Planets.Count;

        var index = 0;
        // The loop does not break, so the last matching index is used.
        for (int i = 0; i < planetCount; i++)
        {
            if (this.Planet.StarSystemNode.Planets[i] == this.Planet)
            {
                index = i;
            }
        }

        if (allowRotationAnimation)
        {
            LerpRotation(initialRotation, 1f / duration);
        }

        View.Assert(planetCount <= PlanetSpreadAngles.Count, "Not enough Planet Spread alignment angles in Registry");
        View.Assert(PlanetSpreadAngles[planetCount - 1].Length > index, "Not enough Planet Spread alignment angles in Registry");
        // For example, with 3 planets this reads row 2, and the planet at index 1 takes that row's
        // second angle.
        var spreadAngle = PlanetSpreadAngles[planetCount - 1][index];
        SetCustomRevolution(duration, Vector3.up * spreadAngle, InitialOrbitDistance);
        SetCustomScale(duration, initialScale);
        playRevolutionAnimation = false;
        playRotationAnimation = true;

        SetRotationSpeed(initialRotationSpeedRY * RotSpeedFactorSystemManagement);

        var moonCount = galaxyMoons != null ? galaxyMoons.Length : 0;
        for (int i = 0; i < moonCount; i++)
        {
            galaxyMoons[i].StartAlignment(duration);
        }
        isPositionOverriden = true;
    }

    /// <summary>
    /// Focusing multiplies the spin by 0.25 and unfocusing multiplies it by 4, so a focus followed
    /// by an unfocus restores it. For example, 8 becomes 2 and then 8 again.
    /// </summary>
    public override void OnPlanetFocused(bool focused)
    {
        // Rotation
        if (focused)
        {
            rotationSpeedRY *= RotSpeedFactorPlanetOverview;
        }
        else
        {
            rotationSpeedRY *= 4.0f;
        }

        var moonCount = galaxyMoons != null ? galaxyMoons.Length : 0;
        for (int i = 0; i < moonCount; i++)
        {
            galaxyMoons[i].OnMoonFocused(focused);
        }

        // Scan view
        SetupScanViewObject(focused);
    }

    /// <summary>
    /// Splits the registry's flat angle array into rows of 1, 2, 3, … entries. For a length of 7,
    /// the rows take elements [0], [1,2] and [3,4,5], and the last element is left over because a
    /// fourth row would need 4.
    /// </summary>
    private void RetrievePlanetSpreadAnglesIFN()
    {
        if (PlanetSpreadAngles.Count > 0)
        {
            return;
        }

        var planetAngles = Cyrotor.Unity.Runtime.Runtime.Registry.GetArrayValue<float>("View/Galaxy/StarSystemOverview/PlanetAngles", "0");
        for (int i = 1, j = 0; (planetAngles.Length - j) >= i; j += i, i++)
        {
            float[] value = new float[i];
            PlanetSpreadAngles.Add(value);
            for (int k = 0; k < i; k++)
            {
                value[k] = planetAngles[j + k];
            }
        }
    }

    #endregion

    /// <summary>
    /// Base orbit radius. Update displays a layer-scaled version of it, and RefreshOrbit and the
    /// distance lerp read it.
    /// </summary>
    public override float OrbitDistance { get; set; }
    /// <summary>
    /// Target local scale. Update applies a layer-scaled version of it to the transform.
    /// </summary>
    public Vector3 Scale { get; private set; }

    #region Animations

    private bool playRevolutionAnimation;

    public bool PlayRevolutionAnimation
    {
        get
        {
            return playRevolutionAnimation;
        }
        set
        {
            playRevolutionAnimation = value;
        }
    }

    private bool playRotationAnimation;

    /// <summary>
    /// revolutionSpeedRY is the orbit's revolution speed in degrees per second, before the star
    /// system multiplier. rotationSpeedRY is the planetoid's self-spin speed in degrees per second.
    /// </summary>
    private float revolutionSpeedRY;
    private float rotationSpeedRY;

    /// <summary>
    /// Each lerp stores its from and to values, start time and speed. Update evaluates them every
    /// frame while Enabled is set.
    /// </summary>
    private LerpInfo<Quaternion> revolutionLerpInfo;
    private LerpInfo<Quaternion> rotationLerpInfo;
    private LerpInfo<float> orbitDistanceLerpInfo;
    private LerpInfo<Vector3> scaleLerpInfo;

    #endregion

    private float initialRotationSpeedRY;

    /// <summary>
    /// The setter detaches the exploration and planet-visibility handlers from the old star system
    /// node before the change and attaches them to the new one afterwards, so events reach only the
    /// current system.
    /// </summary>
    public override GalaxyStarSystem GalaxyStarSystem
    {
        get
        {
            return base.GalaxyStarSystem;
        }
        set
        {
            if (this.GalaxyStarSystem != null && this.GalaxyStarSystem.StarSystemNode != null) 
            {
                this.GalaxyStarSystem.StarSystemNode.Exploration.OnStateChanged -= EntityExploration_OnStateChanged;
                this.GalaxyStarSystem.StarSystemNode.OnPlanetsVisibilityChanged -= StarSystemNode_OnPlanetsVisibilityChanged;
            }
            base.GalaxyStarSystem = value;
            if (this.GalaxyStarSystem != null && this.GalaxyStarSystem.StarSystemNode != null) 
            {
                this.GalaxyStarSystem.StarSystemNode.Exploration.OnStateChanged += EntityExploration_OnStateChanged;
                this.GalaxyStarSystem.StarSystemNode.OnPlanetsVisibilityChanged += StarSystemNode_OnPlanetsVisibilityChanged;
            }
        }
    }

    private Transform Transform { get; set; }
    private Transform OrbitTransform { get; set; }

    private GameObject orbit;

    /// <summary>
    /// Assigning the orbit also updates OrbitTransform, so the two never disagree.
    /// </summary>
    private GameObject Orbit
    {
        get
        {
            return orbit;
        }

        set
        {
            orbit = value;
            if (value != null)
            {
                OrbitTransform = value.transform;
            }
            else
            {
                OrbitTransform = null;
            }
        }
    }

    private CircleRenderer circleRenderer;
    private PlanetoidRenderer planetoidRenderer;
    private FakePlanetObriterParent fakePlanetOrbiterParent;
    private IGPUColorEvolutionService colorEvolutionService;
    /// <summary>
    /// Low and high bytes of orbitColorIndex, written into the red and green channels of the
    /// renderer's encoded color.
    /// </summary>
    private byte lowOrbitColorBytes;
    private byte highOrbitColorBytes;

    private GameObject planetTypeObject;
    private GameObject planetTypePrefab;
    private GameObject planetTypeChangeFxObject;
    private GameObject planetTypeChangeFxPrefab;
    /// <summary>
    /// Quality levels set by the star system and by the view. Several features use the larger of
    /// the two or treat any value above 0 as shown.
    /// </summary>
    private int starSystemPlanetoidQualityLevel;
    private int internalPlanetoidQualityLevel;

    private GameObject cameraAnchorsObject;
    private GameObject cameraAnchorsPrefab;

    /// <summary>
    /// Weak reference to the player controller repository. Release unsubscribes only while it is
    /// alive, then drops it.
    /// </summary>
    private Cyrotor.WeakReference<IPlayerControllerRepositoryService> playerControllerRepository;

    [SerializeField] private UnityEngine.Object planetOrbitPrefab;
    [SerializeField] private UnityEngine.Object planetScanViewPrefab;

    private Vector3 initialScale;
    private Quaternion initialRotation;

    [SerializeField] private bool allowRotationAnimation = true;

    /// <summary>
    /// Packs the orbit color slot into red and green and the star system status slot into blue and
    /// alpha, using low and high bytes. For example, an orbit index of 300 (0x012C) gives red 44
    /// and green 1.
    /// </summary>
    public Color32 GetEncodedInfoColor()
    {
        int statusColorIndex = this.GalaxyStarSystem != null ? this.GalaxyStarSystem.StatusColorIndex : 0;
        int lowBits = 0xFF;
        int highBits = 0xFF00;
        Color32 encodedInfoColor = new Color32((byte) (orbitColorIndex & lowBits), (byte) ((orbitColorIndex & highBits) >> 8), (byte) (statusColorIndex & lowBits), (byte) ((statusColorIndex & highBits) >> 8));
        return encodedInfoColor;
    }

    /// <summary>
    /// Color slot from the GPU color evolution service. The value -1 means no slot has been
    /// registered yet.
    /// </summary>
    private int orbitColorIndex = -1;

    /// <summary>
    /// Sets up the planet after the base ignition: it caches the transform and scale, subscribes to
    /// the player and planet events, builds the orbit and then creates the body, anomaly and camera
    /// anchor objects.
    /// </summary>
    public override IEnumerator Ignite(IGameEntity gameEntity)
    {
        yield return base.Ignite(gameEntity);

        // Common
        Transform = transform;
        Scale = Transform.localScale;
        initialScale = Scale;

        playerControllerRepository = Services.GetServiceWeakRef<IPlayerControllerRepositoryService>();
        Game.Assert(playerControllerRepository != null && playerControllerRepository.IsAlive);

        colorEvolutionService = Cyrotor.Unity.Graphics.Services.GetService<IGPUColorEvolutionService>(ViewTechniqueServiceID.StarSystem);
        playerControllerRepository.Target.ActivePlayerControllerChange += IPlayerControllerRepositoryService_ActivePlayerControllerChange;

        planetoidRenderer = Transform.GetComponentInChildren<PlanetoidRenderer>();

        View.AssertNotNull(this.Planet);
        this.Planet.OnTerraformed += Planet_OnTerraformed;
        this.Planet.OnPlanetDestroyed += Planet_OnPlanetDestroyed;
        this.Planet.AnomaliesCollectionChanged += Planet_AnomaliesCollectionChanged;
        this.Planet.OnPlanetConstructionStatusChanged += Planet_OnPlanetConstructionStatusChanged;
        this.Planet.OnColonizedPlanetChanged += Planet_OnColonizedPlanetChanged;

        // CreateOrbit reads Transform and planetoidRenderer, so both must be set before it runs.
        CreateOrbit();

        playRevolutionAnimation = true;
        playRotationAnimation = true;

        var playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;

        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);

        CreateOrRegeneratePlanetTypeIFN(mappingService, playerEmpire);
        CreateOrRegenerateAnomalyObjectIFN(mappingService, playerEmpire);
        CreateOrRegeneratePlanetCameraAnchorsIFN();
    }

    /// <summary>
    /// Undoes Ignite. Clearing GalaxyStarSystem runs the setter, which detaches the star system
    /// node handlers, and the planet handlers are removed before the base release.
    /// </summary>
    public override void Release(GalaxyEntity.UnbindType unbindType)
    {
        if (this.GalaxyStarSystem != null)
        {
            this.GalaxyStarSystem = null;
        }

        if (this.Planet != null)
        {
            this.Planet.OnTerraformed -= this.Planet_OnTerraformed;
            this.Planet.OnPlanetDestroyed -= this.Planet_OnPlanetDestroyed;
            this.Planet.AnomaliesCollectionChanged -= this.Planet_AnomaliesCollectionChanged;
            this.Planet.OnPlanetConstructionStatusChanged -= this.Planet_OnPlanetConstructionStatusChanged;
            this.Planet.OnColonizedPlanetChanged -= this.Planet_OnColonizedPlanetChanged;
        }

        base.Release(unbindType);

        if (playerControllerRepository.IsAlive)
        {
            playerControllerRepository.Target.ActivePlayerControllerChange -= IPlayerControllerRepositoryService_ActivePlayerControllerChange;
        }
        playerControllerRepository = null;

        // The color slot is returned to the service only if one was registered.
        if (orbitColorIndex != -1)
        {
            colorEvolutionService.FreeColorSlot(orbitColorIndex);
        }

        ReleaseGalaxyLife();

        DestroyAnomalyGameObjects();

        colorEvolutionService = null;
        circleRenderer = null;

        if (Orbit != null)
        {
            Destroy(Orbit);
            Orbit = null;
        }

        galaxyMoons = null;

        Transform = null;
    }

    /// <summary>
    /// Moves the planet to OrbitDistance along the orbit's forward axis, redraws the circle, and
    /// derives the revolution speed from the distance.
    /// </summary>
    public override void RefreshOrbit()
    {
        Transform.localPosition = Vector3.forward * OrbitDistance;
        circleRenderer.Draw(Vector3.zero, OrbitDistance);

        if (OrbitDistance > 0.0f)
        {
            // The speed falls with distance to the power 1.5. For example, a distance of 4 gives
            // 1/8 = 0.125 degrees per second, and a non-positive distance leaves the previous
            // speed.
            revolutionSpeedRY = 1.0f / (float) Math.Pow(OrbitDistance, 1.5);
        }
    }

    /// <summary>
    /// Stores the level, then refreshes the renderer settings, galaxy life and anomaly visibility
    /// for it.
    /// </summary>
    public override void SetStarSystemQualityLevel(int qualityLevel)
    {
        base.SetStarSystemQualityLevel(qualityLevel);
        this.starSystemPlanetoidQualityLevel = qualityLevel;
        UpdatePlanetoidToRender();
        UpdateGalaxyLife();
        UpdateAnomalyGameObjectState();
    }

    public override void SetInternalQualityLevel(int qualityLevel)
    {
        base.SetInternalQualityLevel(qualityLevel);
        this.internalPlanetoidQualityLevel = qualityLevel;
        UpdatePlanetoidToRender();
        UpdateGalaxyLife();
        UpdateAnomalyGameObjectState();
    }

    /// <summary>
    /// Culling only hides the renderer and the orbit circle. Other child objects are left as they
    /// are.
    /// </summary>
    public override void SetStarSystemCullingVisibility(bool visibility)
    {
        if (planetoidRenderer != null)
        {
            planetoidRenderer.Hidden = !visibility;
        }
        if (circleRenderer != null)
        {
            circleRenderer.Hidden = !visibility;
        }
    }

    /// <summary>
    /// The ids are static, so the first instance to wake resolves them for all later ones.
    /// </summary>
    protected override void Awake()
    {
        if (layerIndexPropertyId == -1)
        {
            layerIndexPropertyId = HxGlobalShaderState.PropertyToId("_LayerIndex");
            scanViewIntensityPropertyId = HxGlobalShaderState.PropertyToId("_ScanViewIntensity");
        }
    }

    /// <summary>
    /// Runs once a star system is assigned. It registers the orbit color slot, moves the orbit
    /// under the star system, refreshes the renderer and then applies the exploration-dependent
    /// visuals.
    /// </summary>
    protected override void OnGalaxyStarSystemSetted()
    {
        if (this.GalaxyStarSystem == null)
        {
            return;
        }

        // obtain orbit color index in GPUColorEvolutionService;
        if (orbitColorIndex == -1)
        {
            // The slot starts fully transparent. UpdateVisualAccordingToExplorationAndLayer later
            // changes it to the star system's orbit color.
            orbitColorIndex = colorEvolutionService.RegisterColorSlot(new Color(0.0f, 0.0f, 0.0f, 0.0f));
            lowOrbitColorBytes = (byte) (orbitColorIndex & LowBits);
            highOrbitColorBytes = (byte) ((orbitColorIndex & HighBits) >> 8);
        }

        // Assigning a parent keeps the world transform and so changes the local scale. The saved
        // local scale is restored afterwards.
        Vector3 scale = OrbitTransform.localScale;
        OrbitTransform.parent = this.GalaxyStarSystem.gameObject.transform;
        OrbitTransform.localScale = scale;

        // update the planetoid type and generate moons
        starSystemPlanetoidQualityLevel = this.GalaxyStarSystem.PlanetoidQualityLevel;
        UpdatePlanetoidToRender();

        Color32 encodedInfoColor = GetEncodedInfoColor();
        if (circleRenderer != null)
        {
            circleRenderer.Color = encodedInfoColor;
        }

        MajorEmpire playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        // This switch takes no action for any known state, but any other value throws
        // ArgumentOutOfRangeException.
        switch (this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire])
        {
            case EntityExploration.State.Unrevealed:
                break;

            case EntityExploration.State.Localized:
            case EntityExploration.State.Identified:
            case EntityExploration.State.PartiallyRevealed:
                break;

            case EntityExploration.State.Revealed:
            case EntityExploration.State.Owned:
                break;

            default:
                throw new ArgumentOutOfRangeException();
        }

        // star system orbit management
        UpdateVisualAccordingToExplorationAndLayer();
    }

    /// <summary>
    /// Inserts a freshly instantiated orbit object between this planet and its parent at the star
    /// system's galaxy position, gives it a random orientation, and sets up the initial spin speeds
    /// and tilt.
    /// </summary>
    private void CreateOrbit()
    {
        if (planetOrbitPrefab == null)
        {
            // The orbit prefab and its CircleRenderer are required, and setup throws if either is
            // absent.
            throw new NullReferenceException("planetOrbitPrefab");
        }

        Orbit = Instantiate(planetOrbitPrefab) as GameObject;
        Orbit.name = Transform.name + "_Orbit";

        // The orbit takes the planet's old parent and becomes the planet's parent, so rotating the
        // orbit revolves the planet around the star system position.
        OrbitTransform.parent = Transform.parent;
        Transform.parent = OrbitTransform;
        OrbitTransform.position = this.Planet.StarSystemNode.GalaxyPosition;

        circleRenderer = Orbit.GetComponent<CircleRenderer>();

        if (circleRenderer == null)
        {
            throw new MissingComponentException("circleRenderer");
        }

        // A random yaw of 0 to 360 degrees with a small x tilt of up to 5 degrees either way.
        OrbitTransform.rotation = Quaternion.Euler(UnityRandom.Range(-5.0f, 5.0f), UnityRandom.Range(0.0f, 360.0f), UnityRandom.Range(-5.0f, -5.0f));

        if (allowRotationAnimation)
        {
            // The spin speed grows with the orbit number. For example, Orbit 3 gives (1.2 + 0.6) ×
            // 5 = 9 degrees per second, plus a random 0 to 1.5.
            this.rotationSpeedRY = (1.2f + this.Planet.Orbit * RotSpeedFactorSystemManagement) * 5 + UnityRandom.Range(0.0f, 1.5f);
            this.initialRotationSpeedRY = this.rotationSpeedRY;

            if (planetoidRenderer != null)
            {
                // Random axial tilt of up to 15 degrees on x and z. StopAlignment and
                // SpreadAlignment blend back to it.
                initialRotation = Quaternion.Euler(UnityRandom.Range(-15.0f, 15.0f), 0.0f, UnityRandom.Range(-15.0f, 15.0f));
                planetoidRenderer.transform.localRotation = initialRotation;
            }
        }

        UpdatePlanetoidToRender();
        RefreshOrbit();
    }

    /// <summary>
    /// Advances any active lerps, otherwise plays the revolution and spin animations. It then
    /// places and scales the planet from the layer shader value and refreshes the citadel, the
    /// stations and the lairs.
    /// </summary>
    private void Update()
    {
        // revolution lerp
        if (revolutionLerpInfo.Enabled && OrbitTransform != null)
        {
            // Slerp clamps its parameter to 1, so the rotation holds at the target until the
            // elapsed time passes 1/Speed and the lerp turns off.
            float revolutionElapsedTime = Time.time - revolutionLerpInfo.StartTime;
            OrbitTransform.rotation = Quaternion.Slerp(revolutionLerpInfo.From, revolutionLerpInfo.To, revolutionElapsedTime * revolutionLerpInfo.Speed);
            if (revolutionElapsedTime > 1.0f / revolutionLerpInfo.Speed)
            {
                revolutionLerpInfo.Enabled = false;
            }
        }
        else if (playRevolutionAnimation && this.GalaxyStarSystem != null)
        {
            // Rotate star system orbits follow revolution speed in function of their distance
            OrbitTransform.Rotate(Vector3.up * revolutionSpeedRY * this.GalaxyStarSystem.PlanetRevolutionSpeedMultiplier * Time.deltaTime);
        }

        if (allowRotationAnimation)
        {
            // rotation lerp
            if (rotationLerpInfo.Enabled)
            {
                float rotationElapsedTime = Time.time - rotationLerpInfo.StartTime;
                if (planetoidRenderer != null)
                {
                    planetoidRenderer.transform.localRotation = Quaternion.Slerp(rotationLerpInfo.From, rotationLerpInfo.To, rotationElapsedTime * rotationLerpInfo.Speed);
                }

                if (rotationElapsedTime > 1.0f / rotationLerpInfo.Speed)
                {
                    rotationLerpInfo.Enabled = false;
                }
            }
            else if (playRotationAnimation && planetoidRenderer != null)
            {
                // rotate the planet (by simple selfrotation since it's not on any orbit around anything)
                planetoidRenderer.transform.Rotate(Vector3.up * rotationSpeedRY * Time.deltaTime);
            }
        }

        // orbit distance lerp
        if (orbitDistanceLerpInfo.Enabled)
        {
            // The position and circle written here keep the stored distance current. The layer
            // formula below overwrites the position in the same frame.
            float orbitDistanceElapsedTime = Time.time - orbitDistanceLerpInfo.StartTime;
            OrbitDistance = Mathf.Lerp(orbitDistanceLerpInfo.From, orbitDistanceLerpInfo.To, orbitDistanceElapsedTime * orbitDistanceLerpInfo.Speed);
            Transform.localPosition = Vector3.forward * OrbitDistance;

            circleRenderer.Draw(Vector3.zero, OrbitDistance);
            if (orbitDistanceElapsedTime > 1.0f / orbitDistanceLerpInfo.Speed)
            {
                orbitDistanceLerpInfo.Enabled = false;
            }
        }

        // scale lerp
        if (scaleLerpInfo.Enabled)
        {
            float scaleElapsedTime = Time.time - scaleLerpInfo.StartTime;
            Scale = Vector3.Lerp(scaleLerpInfo.From, scaleLerpInfo.To, scaleElapsedTime * scaleLerpInfo.Speed);
            Transform.localScale = Scale;
            if (scaleElapsedTime > 1.0f / scaleLerpInfo.Speed)
            {
                scaleLerpInfo.Enabled = false;
            }
        }

        // interpolate the position according to layer shader parameter (this is a kind of formula, not a real interpolation)
        float orbitDistanceTemp = OrbitDistance;

        Vector4 globalVector = HxGlobalShaderState.GetGlobalVector(layerIndexPropertyId, true);
        float scanViewIntensity = HxGlobalShaderState.GetGlobalFloat(scanViewIntensityPropertyId, true);

        // t0 is 1 for x between −0.01 and 3.99 and fades to 0 by 4.99. t1 is 1 up to x = 1 and
        // fades to 0 by 2. For example, at x = 1.5, t0 = 1 and t1 = 0.5, and a scan intensity of 1
        // then gives t = 0.5.
        float t0 = Mathf.Clamp01(globalVector.x + 1.01f) * Mathf.Clamp01(4.99f - globalVector.x);
        float t1 = Mathf.Clamp01(globalVector.x + 1.01f) * Mathf.Clamp01(2.0f - globalVector.x);
        float t = Mathf.Lerp(t0, t1, scanViewIntensity);
        orbitDistanceTemp = Mathf.Lerp(0.0f, OrbitDistance, t);
        Transform.localPosition = Vector3.forward * orbitDistanceTemp;
        // Applied after the scale lerp, so this is the scale that is actually shown. A t of 0
        // shrinks the planet to nothing at the centre.
        Transform.localScale = Vector3.Lerp(Vector3.zero, Scale, t);

        UpdatePlanetoidToRender();

        if (anomalies != null)
        {
            UpdateAnomalyGameObjectState();
        }

        UpdateCitadel();
        UpdateOrbitalStations();
        UpdatePirateLairsPosition(orbitDistanceTemp);
    }

    /// <summary>
    /// Each Lerp helper starts from the current value at the current time and sets Enabled, which
    /// replaces any lerp of the same kind in progress.
    /// </summary>
    private void LerpScale(Vector3 to, float speed = 2.0f)
    {
        scaleLerpInfo.To = to;
        scaleLerpInfo.From = Scale;
        scaleLerpInfo.StartTime = Time.time;
        scaleLerpInfo.Speed = speed;
        scaleLerpInfo.Enabled = true;
    }

    private void LerpOrbitDistance(float to, float speed = 2.0f)
    {
        orbitDistanceLerpInfo.To = to;
        orbitDistanceLerpInfo.From = OrbitDistance;
        orbitDistanceLerpInfo.StartTime = Time.time;
        orbitDistanceLerpInfo.Speed = speed;
        orbitDistanceLerpInfo.Enabled = true;
    }

    private void LerpRevolution(Quaternion to, float speed = 2.0f)
    {
        revolutionLerpInfo.To = to;
        revolutionLerpInfo.From = OrbitTransform.rotation;
        revolutionLerpInfo.StartTime = Time.time;
        revolutionLerpInfo.Speed = speed;
        revolutionLerpInfo.Enabled = true;
    }

    private void LerpRotation(Quaternion to, float speed = 2.0f)
    {
        // Without a renderer, the rotation lerp starts from identity.
        rotationLerpInfo.To = to;

        if (planetoidRenderer != null)
        {
            rotationLerpInfo.From = planetoidRenderer.transform.localRotation;
        }
        else
        {
            rotationLerpInfo.From = Quaternion.identity;
        }

        rotationLerpInfo.StartTime = Time.time;
        rotationLerpInfo.Speed = speed;
        rotationLerpInfo.Enabled = true;
    }

    /// <summary>
    /// Pushes the population ratio, quality level, encoded color and star lighting to the renderer.
    /// Update calls it every frame.
    /// </summary>
    private void UpdatePlanetoidToRender()
    {
        if (planetoidRenderer == null)
        {
            return;
        }

        ColonizedPlanet colonizedPlanet = this.Planet.ColonizedPlanet;
        if (colonizedPlanet != null)
        {
            // The maximum population is floored at 0.1 to avoid dividing by zero, and the ratio is
            // capped at 1. For example, 3 of 8 gives 0.375, and 10 of 8 gives 1.
            float planetMaxPopulation = Math.Max(0.1f, (float) colonizedPlanet.CachedMaxPopulation);
            float planetPopulationCount = colonizedPlanet.CachedPopulationCount;
            float populationRatio = Math.Min(1.0f, planetPopulationCount / planetMaxPopulation);
            planetoidRenderer.PopulationRatio = populationRatio;
        }
        else
        {
            planetoidRenderer.PopulationRatio = 0.0f;
        }

        planetoidRenderer.QualityLevel = Math.Max(internalPlanetoidQualityLevel, starSystemPlanetoidQualityLevel);

        GalaxyStarSystem galaxyStarSystem = this.GalaxyStarSystem;
        if (galaxyStarSystem != null)
        {
            planetoidRenderer.EncodedInfoColor = new Color32(lowOrbitColorBytes, highOrbitColorBytes, galaxyStarSystem.LowStatusColorBytes, galaxyStarSystem.HighStatusColorBytes);

            // for common planet....
            planetoidRenderer.SunPosition = galaxyStarSystem.Position;
            planetoidRenderer.SunColor = galaxyStarSystem.SunColor;
            planetoidRenderer.SunIntensity = galaxyStarSystem.SunIntensity;
        }
        else
        {
            // Without a star system, the status bytes are zero.
            planetoidRenderer.EncodedInfoColor = new Color32(lowOrbitColorBytes, highOrbitColorBytes, 0, 0);
        }
    }

    /// <summary>
    /// Keeps one camera anchors object matching the mapped prefab. It returns early when the prefab
    /// is unchanged, and leaves none when the mapping returns null.
    /// </summary>
    private void CreateOrRegeneratePlanetCameraAnchorsIFN()
    {
        var mappingService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(mappingService);

        GameObject cameraAnchorsPrefab = mappingService.GetPrefab(this.Planet, "ClassPlanet.CameraAnchors");

        if (cameraAnchorsPrefab == this.cameraAnchorsPrefab)
        {
            return;
        }

        if (this.cameraAnchorsObject != null)
        {
            DestroyPlanetCameraAnchors();

            // DestroyPlanetCameraAnchors clears both fields, which these assertions confirm before
            // any rebuild.
            Game.Assert(this.cameraAnchorsObject == null);
            Game.Assert(this.cameraAnchorsPrefab == null);
        }

        if (cameraAnchorsPrefab == null)
        {
            return;
        }

        this.cameraAnchorsPrefab = cameraAnchorsPrefab;

        this.cameraAnchorsObject = GameObject.Instantiate<GameObject>(this.cameraAnchorsPrefab);
        Game.AssertNotNull(this.cameraAnchorsObject);

        this.cameraAnchorsObject.name = mappingService.LastInstanciedObjectAssetName;
        // Placed at this planet's origin with identity local rotation, and left at the local scale
        // it was instantiated with.
        this.cameraAnchorsObject.transform.parent = this.Transform;
        this.cameraAnchorsObject.transform.localPosition = Vector3.zero;
        this.cameraAnchorsObject.transform.localRotation = Quaternion.identity;
    }

    private void DestroyPlanetCameraAnchors()
    {
        if (this.cameraAnchorsObject != null)
        {
            DestroyImmediate(this.cameraAnchorsObject);

            this.cameraAnchorsObject = null;
            this.cameraAnchorsPrefab = null;
        }
    }

    /// <summary>
    /// Rebuilds the body model when the mapped prefab changes. The mapping is used only once the
    /// star system is Revealed or beyond and this empire's planet visibility flag is set; otherwise
    /// the prefab is null and the current model is removed.
    /// </summary>
    private void CreateOrRegeneratePlanetTypeIFN(IGalaxyEntityMappingService mappingService, MajorEmpire playerEmpire)
    {
        // PLANET TYPE
        // get prefab mapping for the new type
        var isStarDiscovered = this.GalaxyStarSystem != null
            && this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire] >= EntityExploration.State.Revealed 
            && this.GalaxyStarSystem.StarSystemNode.PlanetsVisibility[playerEmpire.Index];

        GameObject planetPrefab = isStarDiscovered ? mappingService.GetPrefab(this.Planet, "ClassPlanet.Body") : null;

        if (planetPrefab == this.planetTypePrefab)
        {
            return;
        }

        if (this.planetTypePrefab != null)
        {
            DestroyPlanetType();

            Game.Assert(this.planetTypeObject == null);
            Game.Assert(this.planetTypePrefab == null);
        }

        if (planetPrefab == null)
        {
            return;
        }

        // The prefab is recorded before OnGalaxyStarSystemSetted runs. That method calls back into
        // this one, and the re-entrant call then finds the same prefab and returns early.
        this.planetTypePrefab = planetPrefab;

        // instanciate the planetType gameobject
        this.planetTypeObject = Instantiate(planetTypePrefab) as GameObject;
        Game.AssertNotNull(this.planetTypeObject);
        this.planetTypeObject.name = this.Planet.ToString();

        var planetTypeCustomTransform = planetTypeObject.transform;
        planetTypeCustomTransform.parent = this.Transform;
        planetTypeCustomTransform.localPosition = Vector3.zero;
        planetTypeCustomTransform.localScale = Vector3.one;

        // The renderer and fake orbiter parent are looked up again inside the new model, and the
        // renderer gets a fresh random tilt of up to 15 degrees.
        fakePlanetOrbiterParent = planetTypeObject.transform.GetComponentInChildren<FakePlanetObriterParent>();
        planetoidRenderer = planetTypeObject.transform.GetComponentInChildren<PlanetoidRenderer>();
        if (planetoidRenderer != null)
        {
            planetoidRenderer.transform.localRotation = Quaternion.Euler(UnityRandom.Range(-15.0f, 15.0f), 0.0f, UnityRandom.Range(-15.0f, 15.0f));
        }

        UpdatePlanetoidToRender();

        if (this.GalaxyStarSystem != null)
        {
            this.OnGalaxyStarSystemSetted();
        }

        RefreshRestorationVisual();
    }

    /// <summary>
    /// Destroys the current model and drops every reference to objects created under it. The
    /// restoration effect is first moved out, so it survives for reuse.
    /// </summary>
    private void DestroyPlanetType()
    {
        if (this.planetTypeObject != null)
        {
            if (restorationObject != null)
            {
                this.restorationObject.transform.parent = this.Transform;
                this.restorationObject.SetActive(false);
            }

            DestroyImmediate(this.planetTypeObject);

            this.planetTypeObject = null;
            this.planetTypePrefab = null;
            this.planetoidRenderer = null;

            // Anomaly objects were parented to the model destroyed above, so only the list is
            // cleared here.
            ForgetAnomalyGameObjects();

            // Setting the reference to null lets UpdateCitadel create a new citadel on the new
            // model on a later frame.
            galaxyPlanetCitadel = null;

            // Station anchors were also children of the destroyed model.
            orbitalStations.Clear();
        }
    }

    /// <summary>
    /// Exploration changes of other empires are ignored. Only the active player's empire affects
    /// what is shown.
    /// </summary>
    private void EntityExploration_OnStateChanged(object sender, EntityExplorationStateChangedEventArgs e)
    {
        var playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        if (e.Empire != playerEmpire)
        {
            return;
        }

        UpdateVisualAccordingToExplorationAndLayer();
    }

    private void IPlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        UpdateVisualAccordingToExplorationAndLayer();
    }

    private void StarSystemNode_OnPlanetsVisibilityChanged(object sender, PlanetsVisibilityChangedEventArgs e)
    {
        UpdateVisualAccordingToExplorationAndLayer();
    }

    /// <summary>
    /// Runs the animated type change only if the body prefab mapped for the current state differs
    /// from the stored one.
    /// </summary>
    private void Planet_OnColonizedPlanetChanged(object sender, ColonizedPlanetChangedArgs e)
    {
        // PLANET TYPE
        // get prefab mapping for the new type
        var mappingPlanetService = Services.GetService<IGalaxyEntityMappingService>();
        View.AssertNotNull(mappingPlanetService);

        var playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;
        View.AssertNotNull(playerEmpire);

        var isStarDiscovered = this.GalaxyStarSystem != null
            && this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire] >= EntityExploration.State.Revealed 
            && this.GalaxyStarSystem.StarSystemNode.PlanetsVisibility[playerEmpire.Index];

        GameObject planetPrefab = isStarDiscovered ? mappingPlanetService.GetPrefab(this.Planet, "ClassPlanet.Body") : null;
        if (planetPrefab == this.planetTypePrefab)
        {
            return;
        }

        OnPlanetTypeChange();
    }

    /// <summary>
    /// Recomputes the body, anomalies and lairs for the active player's empire, then fades the
    /// orbit circle's color slot in or out to match planet visibility.
    /// </summary>
    private void UpdateVisualAccordingToExplorationAndLayer()
    {
        var galaxyEntityService = Services.GetService<IGalaxyEntityMappingService>();
        Game.AssertNotNull(galaxyEntityService);
        MajorEmpire playerEmpire = playerControllerRepository.Target.ActivePlayerController.Empire as MajorEmpire;

        CreateOrRegeneratePlanetTypeIFN(galaxyEntityService, playerEmpire);
        CreateOrRegenerateAnomalyObjectIFN(galaxyEntityService, playerEmpire);

        ShowOrHidePirateLairAccordingToExploration(playerEmpire);

        // Planet visibility starts from this empire's flag, but any exploration state below
        // Revealed forces it off.
        var planetVisibility = this.Planet.StarSystemNode.PlanetsVisibility[playerEmpire.Index];
        switch (this.GalaxyStarSystem.StarSystemNode.Exploration[playerEmpire])
        {
            case EntityExploration.State.Unrevealed:
            case EntityExploration.State.Localized:
            case EntityExploration.State.Identified:
            case EntityExploration.State.PartiallyRevealed:
                planetVisibility = false;
                break;

            case EntityExploration.State.Revealed:
            case EntityExploration.State.Owned:
                break;

            default:
                break;
        }

        var orbitColor = this.GalaxyStarSystem.OrbitColor;
        // A hidden planet keeps the star system's orbit color but with zero alpha, so the circle
        // becomes transparent.
        if (!planetVisibility)
        {
            orbitColor.a = 0.0f;
        }

        colorEvolutionService.ChangeColorSlot(orbitColorIndex, orbitColor, 0.05f);
        RefreshOrbit();
    }
}
