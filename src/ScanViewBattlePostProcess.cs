/*
 * Full-screen effect that blits the camera image through Material, after giving it a 256x2 color
 * ramp built from animation curves: row 0 holds the default correction and row 1 the scan-view
 * correction. Awake builds the ramp and binds it to the shader property. OnValidate only refreshes
 * the texture's pixels, and that binding lasts because the same texture object is reused. IsUsed
 * is fixed to true, so the Material path is always taken.
 */
using UnityEngine;
using System;
using AnimationCurve = UnityEngine.AnimationCurve;

public class ScanViewBattlePostProcess : MonoBehaviour
{
    [Serializable]
    public struct ColorCorrectionSettings
    {
        public AnimationCurve Red;

        public AnimationCurve Green;

        public AnimationCurve Blue;
        
        /// <summary>
        /// Pixel i samples each curve at i/256, so inputs run from 0 to 255/256; i = 128 samples at
        /// 0.5. A width other than 256 only logs an error, and 256 pixels are still written.
        /// </summary>
        public void FillRampTexture(Texture2D tex, int rowIndex)
        {
            if (tex.width != 256)
            {
                Age.LogError("Invalid texture size");
            }

            var step = 1f / 256;

            for (var i = 0; i < 256; i++)
            {
                var a = i * step;
                var color = new Color(Red.Evaluate(a), Green.Evaluate(a), Blue.Evaluate(a));
                tex.SetPixel(i, rowIndex, color);
            }
        }
    }

    public Material Material;

    public ColorCorrectionSettings DefaultColorCorrection;
    public ColorCorrectionSettings ScanViewColorCorrection;
    
    private Texture2D colorCorrectionRamp;

    private static readonly string ColorCorrectionRampTextureShaderProperty = "_ColorCorrectionRamp";
    /// <summary>
    /// Cached once for all instances; -1 means the ID has not been looked up yet.
    /// </summary>
    private static int colorCorrectionRampTextureShaderPropertyHash = -1;

    public bool IsUsed
    {
        get
        {
            return true;
        }
    }

    public ScanViewBattlePostProcess()
    {
    }

    [ContextMenu("Apply Changes")]
    public void Apply()
    {
        CheckShadersProperties();

        GenerateColorCorrectionRampTexture();
        Material.SetTexture(colorCorrectionRampTextureShaderPropertyHash, colorCorrectionRamp);
    }

    /// <summary>
    /// Can run before Awake; it creates and fills the ramp but does not bind it to the Material.
    /// </summary>
    protected virtual void OnValidate()
    {
        GenerateColorCorrectionRampTexture(); 
    }

    protected virtual void Awake()
    {
        this.Apply();
    }

    protected virtual void OnRenderImage(RenderTexture source, RenderTexture destination)
    {
        if (!IsUsed)
        {
            Graphics.Blit(source, destination);
            return;
        }

        Graphics.Blit(source, destination, Material);
    }
    
    private void CheckShadersProperties()
    {
        if (colorCorrectionRampTextureShaderPropertyHash == -1)
        {
            colorCorrectionRampTextureShaderPropertyHash = Shader.PropertyToID(ColorCorrectionRampTextureShaderProperty);
        }
    }

    private void GenerateColorCorrectionRampTexture()
    {
        if (colorCorrectionRamp == null)
        {
            colorCorrectionRamp = new Texture2D(256, 2);
            // Bilinear filtering lets the shader interpolate between ramp entries, and clamping
            // keeps samples at the ends from wrapping to the other side.
            colorCorrectionRamp.filterMode = FilterMode.Bilinear;
            colorCorrectionRamp.wrapMode = TextureWrapMode.Clamp;
        }

        DefaultColorCorrection.FillRampTexture(colorCorrectionRamp, 0);
        ScanViewColorCorrection.FillRampTexture(colorCorrectionRamp, 1);

        // Uploads the SetPixel changes; without it the shader keeps seeing the old ramp.
        colorCorrectionRamp.Apply();
    }
}
