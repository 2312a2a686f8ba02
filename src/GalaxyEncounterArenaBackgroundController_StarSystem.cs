/*
 * Dresses a star-system arena background with the orbit's own star, planets and pirate lair, on
 * top of the base skybox. Initialization instantiates each piece through the mapping service and
 * attaches it to a serialized anchor. The first sun renderer found is handed to the planet and
 * anomaly renderers as their light reference. Planets are ranked by a score, so when there are
 * more planets than planet anchors the highest-ranked ones are shown. Release empties the anchors
 * and only then lets the base release the skybox.
 */
#region Using directives

using System;
using System.Collections.Generic;

using Cyrotor;
using Cyrotor.Extensions;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Simulation;

using UnityEngine;

#endregion

public class GalaxyEncounterArenaBackgroundController_StarSystem : GalaxyEncounterArenaBackgroundController
{
    #region Fields
    /// <summary>
    /// Layer given to every object of an instantiated planet anomaly.
    /// </summary>
    private static int battleBackgroundLayer = 10;

    /// <summary>
    /// Tag that adds 100 to a planet's score.
    /// </summary>
    private static StaticString planetAnomalyWonderId = new StaticString("PlanetAnomalyWonder");

    #region Serialized Fields

    [SerializeField]
    private Anchor sunAnchor;

    [SerializeField]
    private Anchor[] planetAnchors;

    [SerializeField]
    private Anchor pirateLairsAnchor;

    /// <summary>
    /// Returned as the citadel spawn spot; initialization places nothing here.
    /// </summary>
    [SerializeField]
    private Transform citadelAnchor;

    #endregion Serialized Fields

    #endregion

    #region Methods

    public override Transform GetCitadelSpawnSpot()
    {
        return this.citadelAnchor;
    }
    /// <summary>
    /// The base skybox setup runs first. The same guard on mapping service and orbit then stops the
    /// star, planets and pirate lair.
    /// </summary>
    public override void InitBackgroundFromOrbit(GameNode orbit, Encounter encounter)
    {
        base.InitBackgroundFromOrbit(orbit, encounter);

        IGalaxyEntityMappingService mappingService = Services.GetService<IGalaxyEntityMappingService>();
        if (mappingService == null || orbit == null)
        {
            return;
        }

        InterpreterContext context = null;
        if (orbit != null)
        {
            orbit.TryResolve(out context);
        }

        GameObject sunGo = null;
        if (this.sunAnchor != null)
        {
            GameObject sunGameObject = mappingService.Instantiate(
                "EncounterArenaBackground.Star",
                null,
                context);

            if (sunGameObject != null)
            {
                this.sunAnchor.Attach(sunGameObject);

                // The search includes inactive children. sunGo stays null when no star was made or
                // it has no SunRenderer, and then no renderer's Sun is assigned.
                SunRenderer[] sunRenderers = sunGameObject.GetComponentsInChildren<SunRenderer>(true);
                if (sunRenderers != null && sunRenderers.Length > 0)
                {
                    sunGo = sunRenderers[0].gameObject;
                }
            }
        }

        if (this.planetAnchors != null)
        {
            // Display no-planet maps only on StarSystem orbit
            StarSystemNode orbitStarSystem = orbit as StarSystemNode;
            // Any other orbit type gets no planets.
            if (orbitStarSystem != null)
            {
                // Never display terra-like maps on a hidden (all players) system.
                bool displayPlanets = true;
                // With no encounter, the planets are shown. They are hidden only when the colony
                // repository knows the system, the system is hidden, and at least one contender's
                // empire sees it below Visible; one such contender is enough.
                if (encounter != null)
                {
                    IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
                    View.AssertNotNull(colonizedStarSystemRepositoryService);
                    ColonizedStarSystem colonizedStarSystem;
                    if (colonizedStarSystemRepositoryService.TryGetColony(orbitStarSystem.NodePosition, out colonizedStarSystem)
                        && colonizedStarSystem.IsHiddenSystem)
                    {
                        foreach (EncounterContender contender in encounter.GetContenders())
                        {
                            if (colonizedStarSystem.Visibility[contender.Empire] < EntityVisibility.Layer.Visible)
                            {
                                displayPlanets = false;
                                break;
                            }
                        }
                    }
                }

                if (displayPlanets)
                {
                    // Sorting is by descending score, and the loop stops at the first planet with
                    // no free anchor, so only the top-ranked planets up to the anchor count
                    // appear. Example: three anchors and five planets show the three highest
                    // scores.
                    Planet[] planets = orbitStarSystem.Planets.ToArray();
                    Array.Sort<Planet>(planets, PlanetComparer);
                    for (int i = 0; i < planets.Length; i++)
                    {
                        Planet planet = planets[i];

                        // Planets that yield no mapping override are skipped and use no anchor.
                        IGalaxyEntityMappingOverride planetAsOverride = planet;
                        if (planetAsOverride == null)
                        {
                            continue;
                        }

                        Anchor planetAnchor = this.GetFreePlanetAnchor();
                        if (planetAnchor == null)
                        {
                            // No free planet anchor.
                            break;
                        }

                        // This data is for mapping/prefab selection.
                        planetAsOverride.TryResolve(out context);

                        // context now holds this planet's data, so the planet prefab and its
                        // anomalies are picked from it.
                        GameObject planetGameObject = mappingService.Instantiate(
                            "EncounterArenaBackground.Planet",
                            null,
                            context);

                        if (planetGameObject != null)
                        {
                            PlanetoidRenderer planetRenderer = planetGameObject.GetComponentInChildren<PlanetoidRenderer>();
                            if (planetRenderer != null)
                            {
                                GalaxyEncounterArenaPlanetConfiguration planetConfiguration = planetGameObject.GetComponentInChildren<GalaxyEncounterArenaPlanetConfiguration>();
                                if (planetConfiguration != null)
                                {
                                    // This config will allow us to normalize size (because planet size is a text only descriptor).
                                    int hash = orbitStarSystem.GalaxyPosition.GetHashCode();
                                    // The low byte of the hash keeps the factor within 0..1.
                                    // Example: hash 300 gives 44/255 =
                                    // 0.173, so the radius is 3000*0.827 + 9000*0.173, about 4035.
                                    float hashNormalized = (hash & 0xFF) / (float)(255.0f);

                                    // The hash is the star system's, so every planet of one system
                                    // gets the same radius.
                                    float planetRadius = (planetConfiguration.MinPlanetRadius * (1.0f - hashNormalized)) + (planetConfiguration.MaxPlanetRadius * hashNormalized);

                                    planetRenderer.Radius = planetRadius;
                                }

                                if (sunGo != null)
                                {
                                    // the frontend use a real sun as reference
                                    planetRenderer.Sun = sunGo;
                                }

                                // Planet anomalies
                                List<StaticString> descriptorNameList = new List<StaticString>();
                                // A fresh list for each planet collects its anomaly descriptor
                                // names.
                                planet.FillDescriptorNameListFromType(GalaxyPlanet.PlanetAnomalyDescriptorType, ref descriptorNameList);

                                int planetAnomalyCount = descriptorNameList.Count;
                                for (int j = 0; j < planetAnomalyCount; j++)
                                {
                                    // Empty names carry no anomaly to map.
                                    if (descriptorNameList[j] == StaticString.Empty)
                                    {
                                        continue;
                                    }

                                    InterpreterContext planetAnomalyContext = context;
                                    planetAnomalyContext.Register("PlanetAnomaly", descriptorNameList[j]);

                                    // The registered anomaly name lets the mapping service pick
                                    // that anomaly's battle prefab for this planet.
                                    GameObject anomalyPrefab = mappingService.GetPrefab(planet, "ClassPlanet.Anomaly.Battle", planetAnomalyContext);
                                    if (anomalyPrefab != null)
                                    {
                                        // With worldPositionStays false, the anomaly keeps its
                                        // prefab's local placement relative to the planet
                                        // renderer.
                                        GameObject anomalyGo = GameObject.Instantiate(anomalyPrefab, planetRenderer.transform, false) as GameObject;
                                        anomalyGo.name = descriptorNameList[j];

                                        anomalyGo.SetLayerRecursively(GalaxyEncounterArenaBackgroundController_StarSystem.battleBackgroundLayer);

                                        PlanetoidRenderer[] anomalyPlanetRenderer = anomalyGo.GetComponentsInChildren<PlanetoidRenderer>();

                                        int planetRendererCount = (anomalyPlanetRenderer != null) ? anomalyPlanetRenderer.Length : 0;
                                        for (int k = 0; k < planetRendererCount; k++)
                                        {
                                            // the planet-planet-anomaly us a real sun as reference
                                            if (sunGo != null)
                                            {
                                                anomalyPlanetRenderer[k].Sun = sunGo;
                                            }
                                        }

                                        // Activated only after name, layer and sun are set, so a
                                        // prefab saved inactive appears already configured.
                                        anomalyGo.SetActive(true);
                                    }
                                }
                            }

                            // The planet is attached even without a PlanetoidRenderer, so it still
                            // takes the anchor.
                            planetAnchor.Attach(planetGameObject);
                        }
                    }
                }
            }
        }

        if (this.pirateLairsAnchor != null)
        {
            // Display no-planet maps only on StarSystem orbit
            StarSystemNode orbitStarSystem = orbit as StarSystemNode;
            // Only the first pirate lair at the node's position is shown, since the anchor holds
            // one object. The loop stops there even if instantiation returned null.
            if (orbitStarSystem != null)
            {
                IColonizedStarSystemRepositoryService colonizedStarSystemRepositoryService = Services.GetService<IColonizedStarSystemRepositoryService>();
                IEnumerable<ColonizedStarSystem> colonizedStarSystems = colonizedStarSystemRepositoryService.GetValues(orbitStarSystem.NodePosition);
                foreach (ColonizedStarSystem colonizedStarSystem in colonizedStarSystems)
                {
                    if (colonizedStarSystem is PirateLair)
                    {
                        GameObject pirateLairGameObject = mappingService.Instantiate(
                            "PirateLair",
                            null,
                            context);

                        if (pirateLairGameObject != null)
                        {
                            this.pirateLairsAnchor.Attach(pirateLairGameObject);
                        }

                        break;
                    }
                }
            }
        }
    }

    public override void Release()
    {
        if (this.sunAnchor != null)
        {
            this.sunAnchor.Release();
        }

        if (this.planetAnchors != null)
        {
            // Every planet anchor is released, used or not, since Anchor.Release leaves empty
            // anchors alone.
            for (int i = 0; i < this.planetAnchors.Length; i++)
            {
                this.planetAnchors[i].Release();
            }
        }

        if (this.pirateLairsAnchor != null)
        {
            this.pirateLairsAnchor.Release();
        }

        // This is done after most important anchor has been released since this function releases the skybox anchor.
        // Please don't change this order, or be sure not to have animations on planets.
        base.Release();
    }

    /// <summary>
    /// Comparing right's score to left's sorts higher scores first. Example: left 1000 and right 20
    /// give 20.CompareTo(1000), which is negative, so left comes first.
    /// </summary>
    private static int PlanetComparer(Planet left, Planet right)
    {
        int leftScore = ComputePlanetScore(left);
        return ComputePlanetScore(right).CompareTo(leftScore);
    }

    /// <summary>
    /// Unique adds 1000 and the wonder tag adds 100. Size tiers count only for the fake planet
    /// type, where colonized adds 10 only if no size tier matched, and each anomaly adds 1.
    /// Example: a non-unique, untagged fake medium planet with two anomalies scores 22, and a
    /// unique tagged one without anomalies scores 1100.
    /// </summary>
    private static int ComputePlanetScore(Planet planet)
    {
        int score = 0;

        if (planet.IsUnique)
        {
            score += 1000;
        }

        if (planet.SimulationObject.Tags.Contains(planetAnomalyWonderId))
        {
            score += 100;
        }

        if (planet.Type == Planet.PlanetTypeFake)
        {
            StaticString currentPlanetSize = planet.Size;
            if (currentPlanetSize == Planet.PlanetSizeHuge)
            {
                score += 40;
            }
            else if (currentPlanetSize == Planet.PlanetSizeLarge)
            {
                score += 30;
            }
            else if (currentPlanetSize == Planet.PlanetSizeMedium)
            {
                score += 20;
            }
            else if (planet.IsColonized)
            {
                score += 10;
            }
        }

        score += planet.Anomalies.Count;

        return score;
    }

    /// <summary>
    /// Returns the first empty anchor in array order, or null when all are used; planetAnchors must
    /// not be null.
    /// </summary>
    private Anchor GetFreePlanetAnchor()
    {
        for (int i = 0; i < this.planetAnchors.Length; i++)
        {
            if (!this.planetAnchors[i].IsUsed)
            {
                return this.planetAnchors[i];
            }
        }

        return null;
    }

    #endregion
}
