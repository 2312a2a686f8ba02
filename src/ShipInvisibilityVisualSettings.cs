/*
 * Asset of tuning values for the ship invisibility shader effect, packed into four vectors and a
 * tint colour. LoadShaderPropertyIds must run before any apply method, because the cached ids
 * start at -1. After that, the same packed values can go to a material, a material property block
 * or global shader state. RevisionIndex counts OnEditionChange calls since the last OnDisable,
 * while AnimationDuration is exposed directly and never sent to the shader.
 */
using System;
using UnityEngine;

[CreateAssetMenu(fileName = "ShipInvisibilityVisualSettings", menuName = "Cyrotor/Graphics/ShipInvisibilityVisualSettings")]
public class ShipInvisibilityVisualSettings : ScriptableObject
{
    /// <summary>
    /// Names of the shader properties that the four packed vectors and the tint colour are written
    /// to.
    /// </summary>
    private static readonly string InvisibilitySettings0PropertyName = "_InvisibilitySettings0";

    private static readonly string InvisibilitySettings1PropertyName = "_InvisibilitySettings1";

    private static readonly string InvisibilitySettings2PropertyName = "_InvisibilitySettings2";

    private static readonly string InvisibilitySettings3PropertyName = "_InvisibilitySettings3";

    private static readonly string InvisibilityColorTintPropertyName = "_InvisibilityColorTint";

    /// <summary>
    /// Each id stays -1 until LoadShaderPropertyIds converts the names; the ids are static, so one
    /// call serves every instance.
    /// </summary>
    private static int invisibilitySettings0PropertyId = -1;

    private static int invisibilitySettings1PropertyId = -1;

    private static int invisibilitySettings2PropertyId = -1;

    private static int invisibilitySettings3PropertyId = -1;

    private static int invisibilityColorTintPropertyId = -1;

    [SerializeField]
    private float opacityCyrotor = 2f;

    [SerializeField]
    private float opacityFrequency = 1f;

    [SerializeField]
    private float opacitySpeed = 0.9f;

    [SerializeField]
    [Range(0f, 1f)]
    private float minOpacity = 0.2f;

    [SerializeField]
    [Range(0f, 1f)]
    private float maxOpacity = 0.9f;

    [Space]
    [SerializeField]
    [Range(0f, 1f)]
    private float cellFactor;

    [SerializeField]
    [Range(0f, 1f)]
    private float cellAnimationFactor = 1f;

    [SerializeField]
    private float cellMinScale = 2f;

    [SerializeField]
    private float cellMaxScale = 5f;

    [SerializeField]
    [Space]
    private float tintCyrotor = 4f;

    [SerializeField]
    private float tintFrequency = 1f;

    [SerializeField]
    private float tintSpeed = 0.6f;

    [SerializeField]
    private float tintIntensity = 1f;

    [SerializeField]
    private Color tintColor = new Color(0.427f, 0.627f, 0.949f, 0.7f);

    [Space]
    [SerializeField]
    private float animationDuration = 0.75f;

    /// <summary>
    /// NonSerialized keeps the counter out of the saved asset, so it starts at 0 after each load.
    /// </summary>
    [NonSerialized]
    private int revisionIndex;

    public int RevisionIndex
	{
		get{ 
			return this.revisionIndex; 
		}
	}
    
    public float AnimationDuration
	{
		get
		{
			return this.animationDuration;
		}
	}
    
    public static void LoadShaderPropertyIds()
    {
        ShipInvisibilityVisualSettings.invisibilitySettings0PropertyId = Shader.PropertyToID(ShipInvisibilityVisualSettings.InvisibilitySettings0PropertyName);
        ShipInvisibilityVisualSettings.invisibilitySettings1PropertyId = Shader.PropertyToID(ShipInvisibilityVisualSettings.InvisibilitySettings1PropertyName);
        ShipInvisibilityVisualSettings.invisibilitySettings2PropertyId = Shader.PropertyToID(ShipInvisibilityVisualSettings.InvisibilitySettings2PropertyName);
        ShipInvisibilityVisualSettings.invisibilitySettings3PropertyId = Shader.PropertyToID(ShipInvisibilityVisualSettings.InvisibilitySettings3PropertyName);
        ShipInvisibilityVisualSettings.invisibilityColorTintPropertyId = Shader.PropertyToID(ShipInvisibilityVisualSettings.InvisibilityColorTintPropertyName);
    }
    
    /// <summary>
    /// Writes into the material itself, which changes every renderer that shares that material.
    /// </summary>
    public void ApplyToMaterial(Material material)
    {
        material.SetVector(ShipInvisibilityVisualSettings.invisibilitySettings0PropertyId, this.GetSettings0());
        material.SetVector(ShipInvisibilityVisualSettings.invisibilitySettings1PropertyId, this.GetSettings1());
        material.SetVector(ShipInvisibilityVisualSettings.invisibilitySettings2PropertyId, this.GetSettings2());
        material.SetVector(ShipInvisibilityVisualSettings.invisibilitySettings3PropertyId, this.GetSettings3());
        material.SetColor(ShipInvisibilityVisualSettings.invisibilityColorTintPropertyId, this.tintColor);
    }

    /// <summary>
    /// Writes the same values into a property block, which overrides them per renderer without
    /// touching the shared material.
    /// </summary>
    public void ApplyToMaterialPropertyBlock(MaterialPropertyBlock materialPropertyBlock)
    {
        materialPropertyBlock.SetVector(ShipInvisibilityVisualSettings.invisibilitySettings0PropertyId, this.GetSettings0());
        materialPropertyBlock.SetVector(ShipInvisibilityVisualSettings.invisibilitySettings1PropertyId, this.GetSettings1());
        materialPropertyBlock.SetVector(ShipInvisibilityVisualSettings.invisibilitySettings2PropertyId, this.GetSettings2());
        materialPropertyBlock.SetVector(ShipInvisibilityVisualSettings.invisibilitySettings3PropertyId, this.GetSettings3());
        materialPropertyBlock.SetColor(ShipInvisibilityVisualSettings.invisibilityColorTintPropertyId, this.tintColor);
    }

    /// <summary>
    /// Sets the values as globals, which every shader that reads these properties sees unless a
    /// local value overrides them.
    /// </summary>
    public void SetGlobalShaderValues()
    {
        Shader.SetGlobalVector(ShipInvisibilityVisualSettings.invisibilitySettings0PropertyId, this.GetSettings0());
        Shader.SetGlobalVector(ShipInvisibilityVisualSettings.invisibilitySettings1PropertyId, this.GetSettings1());
        Shader.SetGlobalVector(ShipInvisibilityVisualSettings.invisibilitySettings2PropertyId, this.GetSettings2());
        Shader.SetGlobalVector(ShipInvisibilityVisualSettings.invisibilitySettings3PropertyId, this.GetSettings3());
        Shader.SetGlobalColor(ShipInvisibilityVisualSettings.invisibilityColorTintPropertyId, this.tintColor);
    }

    /// <summary>
    /// Increments the revision so that code comparing it with an earlier reading sees a change.
    /// </summary>
    public void OnEditionChange()
    {
        this.revisionIndex++;
    }
    
    /// <summary>
    /// Resets the counter to 0 whenever the asset is disabled.
    /// </summary>
    public void OnDisable()
    {
        this.revisionIndex = 0;
    }
    /// <summary>
    /// Packing order must match the shader: opacity cyrotor, frequency, speed, minimum opacity.
    /// </summary>
    private Vector4 GetSettings0()
    {
        // Vector4 is a struct, so assigning all four components fully initializes the local before
        // it is returned.
        Vector4 result;
        result.x = this.opacityCyrotor;
        result.y = this.opacityFrequency;
        result.z = this.opacitySpeed;
        result.w = this.minOpacity;
        return result;
    }
    
    /// <summary>
    /// Second vector, continuing the packing: maximum opacity, cell factor, cell animation factor
    /// and cell minimum scale.
    /// </summary>
    private Vector4 GetSettings1()
    {
        Vector4 result;
        result.x = this.maxOpacity;
        result.y = this.cellFactor;
        result.z = this.cellAnimationFactor;
        result.w = this.cellMinScale;
        return result;
    }
    
    /// <summary>
    /// Cell maximum scale, then the tint cyrotor, frequency and speed.
    /// </summary>
    private Vector4 GetSettings2()
    {
        Vector4 result;
        result.x = this.cellMaxScale;
        result.y = this.tintCyrotor;
        result.z = this.tintFrequency;
        result.w = this.tintSpeed;
        return result;
    }
    
    /// <summary>
    /// Only x carries a value, the tint intensity; y, z and w are sent as 0.
    /// </summary>
    private Vector4 GetSettings3()
    {
        Vector4 result;
        result.x = this.tintIntensity;
        result.y = 0f;
        result.z = 0f;
        result.w = 0f;
        return result;
    }
}
