/*
 * Copies a texture from a material property to a global shader texture through HxGlobalShaderState
 * and keeps that global in step with the inspector settings. Start computes the property ids and
 * exports the texture. Update compares the current names and material with the snapshots taken at
 * the last export and, when one differs, resets the old global before exporting again. OnDestroy
 * resets the global and clears the snapshots.
 */
#region #USINGS

using System;

using UnityEngine;

using Cyrotor;
using Cyrotor.Unity.Graphics;
using Cyrotor.Unity.Runtime;
using Cyrotor.Unity.Simulation;

#endregion

public class ExportGlobalShaderProperty : MonoBehaviour
{
    #region Editor Data

    [SerializeField]
    private string shaderPropertyName = string.Empty;

    [SerializeField]
    private string materialPropertyName = string.Empty;

    [SerializeField]
    private Material material;

    #endregion

    #region Fields

    /// <summary>
    /// Stays -1 until InitPropertyIdAndMaterial computes the id.
    /// </summary>
    [NonSerialized]
    private int shaderPropertyId = -1;
    
    [NonSerialized]
    private int materialPropertyId = -1;

    /// <summary>
    /// Snapshot of the name behind shaderPropertyId; Update compares it to detect inspector edits.
    /// </summary>
    [NonSerialized]
    private string shaderPropertyIdNameUsed = string.Empty;

    [NonSerialized]
    private string materialPropertyNameUsed = string.Empty;

    /// <summary>
    /// True only after this component has set the global, so a reset never clears a texture it did
    /// not set.
    /// </summary>
    [NonSerialized]
    private bool propertyExported = false;

    [NonSerialized]
    private Material materialUsed;

    #endregion

    #region MonoBehaviour

    public void Start()
    {
        this.InitPropertyIdAndMaterial();
        this.ExportPropertyIFP();
    }

    public void Update()
    {
        if(this.shaderPropertyIdNameUsed != this.shaderPropertyName ||
           this.materialPropertyNameUsed != this.materialPropertyName || 
           this.materialUsed != this.material)
        {
            // The reset runs before the ids are recomputed, so it clears the global this component
            // exported, not the one under the new name.
            this.UnExportPropertyIFN();
            this.InitPropertyIdAndMaterial();
            this.ExportPropertyIFP();
        }
    }

    public void OnDestroy()
    {
        this.UnExportPropertyIFN();

        this.materialUsed = null;

        this.shaderPropertyIdNameUsed = string.Empty;
        this.materialPropertyNameUsed = string.Empty;

        this.shaderPropertyId = -1;
        this.materialPropertyId = -1;
    }

    #endregion

    #region Privates

    private void InitPropertyIdAndMaterial()
    {
        this.shaderPropertyId = HxGlobalShaderState.PropertyToId(this.shaderPropertyName);
        this.materialPropertyId = HxGlobalShaderState.PropertyToId(this.materialPropertyName);

        this.shaderPropertyIdNameUsed = this.shaderPropertyName;
        this.materialPropertyNameUsed = this.materialPropertyName;

        this.materialUsed = this.material;
    }

    private void UnExportPropertyIFN()
    {
        // Resets the global under the id that was used for the export.
        if (this.propertyExported == true)
        {
            HxGlobalShaderState.ResetGlobalTexture(this.shaderPropertyId);

            this.propertyExported = false;
        }
    }

    private void ExportPropertyIFP()
    {
        // Exports only when a material is assigned and it has the property; otherwise the flag
        // stays false and nothing is reset later.
        if (this.material != null &&
            this.material.HasProperty(this.materialPropertyId))
        {
            var texture = this.material.GetTexture(this.materialPropertyId);

            HxGlobalShaderState.SetGlobalTexture(this.shaderPropertyId, texture);

            this.propertyExported = true;
        }
    }

    #endregion
}
