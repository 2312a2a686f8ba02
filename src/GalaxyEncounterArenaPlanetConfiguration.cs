/*
 * Holds the editor-set radius bounds, 3000 to 9000 by default, between which the star-system
 * background interpolates a battle planet's radius.
 */
#region Using directives

using UnityEngine;

#endregion

public class GalaxyEncounterArenaPlanetConfiguration : MonoBehaviour
{
    #region Fields

    [SerializeField]
    private float minPlanetRadius = 3000f;

    [SerializeField]
    private float maxPlanetRadius = 9000f;

    #endregion

    #region Properties

    public float MinPlanetRadius
    {
        get { return this.minPlanetRadius; }
    }

    public float MaxPlanetRadius
    {
        get { return this.maxPlanetRadius; }
    }

    #endregion
}
