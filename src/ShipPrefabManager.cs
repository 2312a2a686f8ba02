/*
 * Audits and repairs the child hierarchy, components and layers of the ship prefab root that this
 * component sits on. Validate runs fourteen Check methods in a fixed order. They all append Issue
 * values to one shared list, which Validate then de-duplicates and stores with a timestamp.
 * CreateOrFix with no argument runs the matching Reset methods in an order where later steps rely
 * on objects that earlier steps create. CreateOrFix(Issue) runs only the step mapped to one issue,
 * and CanFix supplies the tooltip text for that issue. Children are found by fixed names through
 * GetChild, and missing pieces are built with CreateChild and filled from the AnimatorController,
 * CollisionMesh and ShieldData defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Cyrotor.Unity.Audio;
using UnityEngine;

public class ShipPrefabManager : MonoBehaviour
{
    /// <summary>
    /// The nine directional section names expected as direct children of Dummy_Root/Base.
    /// CheckSections, ResetSections and the MissingSections tooltip walk them in this order, while
    /// SectionHull is handled separately before each loop.
    /// </summary>
    private static readonly string[] Sections = new[]
    {
        "SectionFront",
        "SectionCore",
        "SectionBack",
        "SectionRight",
        "SectionLeft",
        "SectionFrontRight",
        "SectionFrontLeft",
        "SectionBackRight",
        "SectionBackLeft"
    };

    /// <summary>
    /// Set by Validate to the local time of its last run, and to "-" by Reset before any validation
    /// has happened.
    /// </summary>
    public string DateOfLastValidation;
    /// <summary>
    /// Result of the last Validate: each issue appears once, in the order it was first reported, or
    /// the array holds a single NoProblem when nothing was found. Reset sets it to a single
    /// NotChecked.
    /// </summary>
    public Issue[] LastValidationIssues;
    /// <summary>
    /// Only written by Reset, which sets it to "-".
    /// </summary>
    public string DateOfLastEdition;

    public bool EngineFXDone;
    public bool ShieldFXDone;
    public bool LightFXDone;
    public bool MiscellaneousFXDone;
    public bool HullExplosionDone;
    public bool HullFinalExplosionDone;
    public bool SectionsExtentsDone;
    public bool SectionsDamageDone;
    public bool SectionsDestructionDone;
    public bool UIDummiesDone;
    public bool FBTrajectoriesDone;
    public bool WeaponsDone;
    public bool AvoidanceColliderDone;
    public bool AudioEmittersDone;
    
    /// <summary>
    /// Default controller that ResetRootComponents assigns when the root Animator has none. Reset
    /// copies it from an Animator already on the root.
    /// </summary>
    public RuntimeAnimatorController AnimatorController;
    /// <summary>
    /// Default mesh given to the root, Base and collision HxFxColliders and to the MeshCollider,
    /// each only when its own mesh is empty. Reset takes it from the first HxFxCollider found from
    /// the root down, if it is not already set.
    /// </summary>
    public Mesh CollisionMesh;
    /// <summary>
    /// Default shield data. ResetCollisionChildren pushes it into GalaxyModuleShield on every run,
    /// but into the Module_SHIELD HxFxCollider only when that collider has none.
    /// </summary>
    public HxFxShieldData ShieldData;
    
    /// <summary>
    /// Set to Creation by Reset.
    /// </summary>
    public ManagerMode CurrentMode;
    
    /// <summary>
    /// Every Check method keeps the same contract: remember the list length, append issues, and
    /// return true only if nothing was appended. Here each of the five root components that is
    /// absent adds its own MissingRootComponents, so the list can hold repeats that Validate later
    /// collapses into one.
    /// </summary>
    private bool CheckRootComponents(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Animator animator = GetComponent<Animator>();
        if (animator == null)
        {
            issues.Add(Issue.MissingRootComponents);
        }
        else if (animator.runtimeAnimatorController == null)
        {
            issues.Add(Issue.InvalidRootComponents);
        }
        GalaxyModuleParticleSystemController galaxyModuleParticleSystemController = GetComponent<GalaxyModuleParticleSystemController>();
        if (galaxyModuleParticleSystemController == null)
        {
            issues.Add(Issue.MissingRootComponents);
        }
        HxFxCollider hxFxCollider = GetComponent<HxFxCollider>();
        if (hxFxCollider == null)
        {
            issues.Add(Issue.MissingRootComponents);
        }
        else if (hxFxCollider.RendererContextIndex != 1 || hxFxCollider.Mesh == null)
        {
            issues.Add(Issue.InvalidRootComponents);
        }
        MecanimEventData mecanimEventData = GetComponent<MecanimEventData>();
        if (mecanimEventData == null)
        {
            issues.Add(Issue.MissingRootComponents);
        }
        MecanimEventInterpreter mecanimEventInterpreter = GetComponent<MecanimEventInterpreter>();
        if (mecanimEventInterpreter == null)
        {
            issues.Add(Issue.MissingRootComponents);
        }
        
        return issues.Count == lastCount;
    }

    /// <summary>
    /// Dummy_Root must be a direct child with an identity local transform. Unity's != on Vector3
    /// and Quaternion is approximate, so tiny float noise is not flagged, but any real offset,
    /// rotation or non-unit scale adds DummyRootInvalid.
    /// </summary>
    private bool CheckDummyRoot(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform dummyRoot = GetChild("Dummy_Root");
        if (dummyRoot == null)
        {
            issues.Add(Issue.MissingDummyRoot);
        }
        else if (dummyRoot.localPosition != Vector3.zero || dummyRoot.localRotation != Quaternion.identity || dummyRoot.localScale != Vector3.one)
        {
            issues.Add(Issue.DummyRootInvalid);
        }
        
        return issues.Count == lastCount;
    }

    /// <summary>
    /// UI_Dummies needs at least one child and at least one GalaxyUISlotDummy somewhere in its
    /// subtree. GetComponentInChildren also looks at the container itself.
    /// </summary>
    private bool CheckUIDummies(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform uiDummies = GetChild("UI_Dummies");
        if (uiDummies == null)
        {
            issues.Add(Issue.MissingUIDummies);
        }
        else if (uiDummies.childCount == 0 || uiDummies.GetComponentInChildren<GalaxyUISlotDummy>() == null)
        {
            issues.Add(Issue.UIDummiesInvalid);
        }

        return issues.Count == lastCount;
    }

    /// <summary>
    /// Only the presence of the AudioEmitters child is tested here, not its contents.
    /// </summary>
    private bool CheckAudioEmitters(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform audioEmitters = GetChild("AudioEmitters");
        if (audioEmitters == null)
        {
            issues.Add(Issue.MissingAudioEmitters);
        }

        return issues.Count == lastCount;
    }
    
    /// <summary>
    /// A Collider of any subtype on AvoidanceCollider satisfies the check.
    /// </summary>
    private bool CheckAvoidanceCollider(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform avoidanceCollider = GetChild("AvoidanceCollider");
        if (avoidanceCollider == null)
        {
            issues.Add(Issue.MissingAvoidanceCollider);
        }
        else if (avoidanceCollider.GetComponent<Collider>() == null)
        {
            issues.Add(Issue.AvoidanceColliderInvalid);
        }

        return issues.Count == lastCount;
    }
    
    /// <summary>
    /// Only direct children of the root are searched, and only the first one carrying a
    /// SkinnedMeshRenderer is tested for a GalaxyModuleHull on the same object. A renderer nested
    /// deeper reports MissingSkinnedMeshRenderer, which ResetMesh handles by moving it up.
    /// </summary>
    private bool CheckMesh(List<Issue> issues)
    {
        int lastCount = issues.Count;

        SkinnedMeshRenderer skinnedMeshRenderer = GetComponentInImmediateChildren<SkinnedMeshRenderer>(transform);
        if (skinnedMeshRenderer == null)
        {
            issues.Add(Issue.MissingSkinnedMeshRenderer);
        }
        else if (skinnedMeshRenderer.GetComponent<GalaxyModuleHull>() == null)
        {
            issues.Add(Issue.SkinnedMeshRendererInvalid);
        }

        return issues.Count == lastCount;
    }

    /// <summary>
    /// Base can add BaseInvalid twice, once for its transform and once for its collider; Validate
    /// removes the repeat. The collider rule is the same one applied to the root.
    /// </summary>
    private bool CheckBase(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            issues.Add(Issue.MissingBase);
        }
        else
        {
            if (baseTransform.localPosition != Vector3.zero || baseTransform.localRotation != Quaternion.identity || baseTransform.localScale != Vector3.one)
            {
                issues.Add(Issue.BaseInvalid);
            }
            HxFxCollider hxFxCollider = baseTransform.GetComponent<HxFxCollider>();
            if (hxFxCollider == null)
            {
                issues.Add(Issue.BaseInvalid);
            }
            else if (hxFxCollider.RendererContextIndex != 1 || hxFxCollider.Mesh == null)
            {
                issues.Add(Issue.BaseInvalid);
            }
        }
        
        return issues.Count == lastCount;
    }
    
    /// <summary>
    /// If Dummy_Root or Base is missing, GetChild returns null here too, so MissingFBTrajectories
    /// is reported alongside MissingBase.
    /// </summary>
    private bool CheckFBTrajectories(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform fbTrajectories = GetChild("Dummy_Root/Base/FB Trajectories");
        if (fbTrajectories == null)
        {
            issues.Add(Issue.MissingFBTrajectories);
        }
        else if (fbTrajectories.childCount == 0 || fbTrajectories.GetComponentInChildren<GalaxySquadronAssaultTrajectory>() == null)
        {
            issues.Add(Issue.FBTrajectoriesInvalid);
        }
        
        return issues.Count == lastCount;
    }
    
    /// <summary>
    /// Same shape as the trajectories check: MainLogo under Base needs children and an
    /// HxFxParticleShooter somewhere in its subtree.
    /// </summary>
    private bool CheckMainLogo(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform mainLogo = GetChild("Dummy_Root/Base/MainLogo");
        if (mainLogo == null)
        {
            issues.Add(Issue.MissingMainLogo);
        }
        else if (mainLogo.childCount == 0 || mainLogo.GetComponentInChildren<HxFxParticleShooter>() == null)
        {
            issues.Add(Issue.MainLogoInvalid);
        }
        
        return issues.Count == lastCount;
    }

    private bool CheckCollision(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform baseTransform = GetChild("Dummy_Root/Base");
        // With no Base this returns false without adding anything, because CheckBase already
        // reported MissingBase. Validate ignores the return value, so no collision issue appears
        // in that case.
        if (baseTransform == null)
        {
            return false;
        }
        // The collision object is the first direct child of Base with a MeshCollider. It must also
        // carry an HxFxCollider and a GalaxyTarget, on itself or below.
        MeshCollider meshCollider = GetComponentInImmediateChildren<MeshCollider>(baseTransform);
        if (meshCollider == null)
        {
            issues.Add(Issue.MissingCollision);
        }
        else if (meshCollider.GetComponentInChildren<HxFxCollider>() == null || meshCollider.GetComponentInChildren<GalaxyTarget>() == null)
        {
            issues.Add(Issue.CollisionInvalid);
        }
        
        return issues.Count == lastCount;
    }
    
    /// <summary>
    /// SectionHull is tested first, then each of the nine names. With no Base, all ten lookups fail
    /// and add ten MissingSections, which Validate reduces to one.
    /// </summary>
    private bool CheckSections(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform sectionCore = GetChild("Dummy_Root/Base/SectionHull");
        if (sectionCore == null)
        {
            issues.Add(Issue.MissingSections);
        }
        else if (sectionCore.childCount == 0 || sectionCore.GetComponent<GalaxyModuleShipSection>() == null || sectionCore.GetComponentInChildren<HxFxParticleShooter>() == null)
        {
            issues.Add(Issue.SectionsInvalid);
        }
        for (int i = 0; i < Sections.Length; i++)
        {
            Transform section = GetChild("Dummy_Root/Base/" + Sections[i]);
            if (section == null)
            {
                issues.Add(Issue.MissingSections);
            }
            else if (section.childCount == 0 || section.GetComponent<GalaxyModuleShipSection>() == null || section.GetComponentInChildren<HxFxParticleShooter>() == null)
            {
                issues.Add(Issue.SectionsInvalid);
            }
        }
        
        return issues.Count == lastCount;
    }

    /// <summary>
    /// Only direct children of Base whose name contains "MDL_Wp" but not "BigWeapon" are treated as
    /// turrets. For example, "MDL_Wp_Left" is checked and "MDL_Wp_BigWeapon_01" is skipped.
    /// string.Contains is case-sensitive.
    /// </summary>
    private bool CheckWeapons(List<Issue> issues)
    {
        int lastCount = issues.Count;

        Transform baseTransform = GetChild("Dummy_Root/Base");
        // A missing Base is left to CheckBase to report, as in CheckCollision.
        if (baseTransform == null)
        {
            return false;
        }
        for (int i = 0; i < baseTransform.childCount; i++)
        {
            Transform child = baseTransform.GetChild(i);
            if (!child.name.Contains("MDL_Wp") || child.name.Contains("BigWeapon"))
            {
                continue;
            }
            GalaxyModuleTurretThreeAxis galaxyModuleTurretThreeAxis = child.GetComponent<GalaxyModuleTurretThreeAxis>();
            if (galaxyModuleTurretThreeAxis == null)
            {
                issues.Add(Issue.WeaponsInvalid);
                // The first turret lacking GalaxyModuleTurretThreeAxis ends the scan, so at most
                // one WeaponsInvalid is added however many turrets are bad.
                break;
            }
        }

        return issues.Count == lastCount;
    }

    private bool CheckCollisionChildren(List<Issue> issues)
    {
        int lastCount = issues.Count;

        // Needs both Base and its MeshCollider. If either is missing it returns false silently,
        // because CheckBase or CheckCollision already covers that case.
        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            return false;
        }
        MeshCollider meshCollider = GetComponentInImmediateChildren<MeshCollider>(baseTransform);
        if (meshCollider == null)
        {
            return false;
        }
        // Transform.Find with a plain name searches only direct children of the collision object.
        // Module_SHIELD must carry GalaxyModuleShield and HxFxCollider and have at least one
        // child; only the first failing condition adds CollisionChildrenInvalid.
        Transform child = meshCollider.transform.Find("Module_SHIELD");
        if (child == null)
        {
            issues.Add(Issue.MissingCollisionChildren);
        }
        else if (child.GetComponent<GalaxyModuleShield>() == null)
        {
            issues.Add(Issue.CollisionChildrenInvalid);
        }
        else if (child.GetComponent<HxFxCollider>() == null)
        {
            issues.Add(Issue.CollisionChildrenInvalid);
        }
        else if (child.childCount == 0)
        {
            issues.Add(Issue.CollisionChildrenInvalid);
        }
        // Each of the remaining three children only needs an HxFxParticleShooter on itself.
        child = meshCollider.transform.Find("FTL_DecalApparition");
        if (child == null)
        {
            issues.Add(Issue.MissingCollisionChildren);
        }
        else if (child.GetComponent<HxFxParticleShooter>() == null)
        {
            issues.Add(Issue.CollisionChildrenInvalid);
        }
        child = meshCollider.transform.Find("Fx_Engine");
        if (child == null)
        {
            issues.Add(Issue.MissingCollisionChildren);
        }
        else if (child.GetComponent<HxFxParticleShooter>() == null)
        {
            issues.Add(Issue.CollisionChildrenInvalid);
        }
        child = meshCollider.transform.Find("Fx_Light");
        if (child == null)
        {
            issues.Add(Issue.MissingCollisionChildren);
        }
        else if (child.GetComponent<HxFxParticleShooter>() == null)
        {
            issues.Add(Issue.CollisionChildrenInvalid);
        }

        return issues.Count == lastCount;
    }

    private bool CheckLayers(List<Issue> issues)
    {
        int lastCount = issues.Count;

        // NameToLayer returns -1 for a name not defined in the project. No GameObject layer equals
        // -1, so in that case the matching checks below fail.
        int battleEncounter = LayerMask.NameToLayer("Battle_Encounter");
        int defaultLayer = LayerMask.NameToLayer("Default");
        
        if (gameObject.layer != battleEncounter)
        {
            issues.Add(Issue.InvalidLayer);
        }
        // Each direct child sets the rule for its whole subtree: Default if the child itself has a
        // SkinnedMeshRenderer, otherwise Battle_Encounter.
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            GameObject childGO = gameObject.transform.GetChild(i).gameObject;
            // Unity's implicit object-to-bool conversion is true only when the component exists.
            if (childGO.GetComponent<SkinnedMeshRenderer>())
            {
                if (!CheckLayerRecursively(childGO, defaultLayer))
                {
                    issues.Add(Issue.InvalidRendererLayer);
                    // The break stops at the first failing child, so at most one of
                    // InvalidRendererLayer and InvalidChildLayer is reported per run, even when
                    // several children are wrong.
                    break;
                }
            }
            else
            {
                if (!CheckLayerRecursively(childGO, battleEncounter))
                {
                    issues.Add(Issue.InvalidChildLayer);
                    break;
                }
            }
        }

        return issues.Count == lastCount;
    }

    /// <summary>
    /// Depth-first test that returns false at the first object whose layer differs, and true only
    /// when the object and every descendant match.
    /// </summary>
    private bool CheckLayerRecursively(GameObject gameObject, int layer)
    {
        if (gameObject.layer != layer)
        {
            return false;
        }
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            if (!CheckLayerRecursively(gameObject.transform.GetChild(i).gameObject, layer))
            { 
                return false;
            }
        }
        return true;
    }
    
    /// <summary>
    /// Adds any missing root components but fills only empty values. The controller is assigned
    /// only when none is set, and the mesh only when none is set and CollisionMesh is not null. The
    /// context index is overwritten to 1 on every call. If AnimatorController or CollisionMesh is
    /// unset, the matching InvalidRootComponents can survive this call.
    /// </summary>
    private void ResetRootComponents()
    {
        Animator animator = GetOrAddComponent<Animator>(gameObject);
        if (animator.runtimeAnimatorController == null)
        {
            animator.runtimeAnimatorController = AnimatorController;
        }
        GalaxyModuleParticleSystemController galaxyModuleParticleSystemController = GetOrAddComponent<GalaxyModuleParticleSystemController>(gameObject);
        HxFxCollider hxFxCollider = GetOrAddComponent<HxFxCollider>(gameObject);
        hxFxCollider.SetRendererContextIndex(1);
        if (hxFxCollider.Mesh == null && CollisionMesh != null)
        {
            hxFxCollider.Mesh = CollisionMesh;
        }
        MecanimEventData mecanimEventData = GetOrAddComponent<MecanimEventData>(gameObject);
        MecanimEventInterpreter mecanimEventInterpreter = GetOrAddComponent<MecanimEventInterpreter>(gameObject);
    }

    /// <summary>
    /// Dummy_Root cannot be created here. Only its local transform is reset, which also moves
    /// everything beneath it, including Base.
    /// </summary>
    private void ResetDummyRoot()
    {
        Transform dummyRoot = GetChild("Dummy_Root");
        if (dummyRoot == null)
        {
            Data.LogError("This tool cannot generate the Dummy_Root element, it must be copied from the Ship Mesh.");
            return;
        }
        dummyRoot.localPosition = Vector3.zero;
        dummyRoot.localRotation = Quaternion.identity;
        dummyRoot.localScale = Vector3.one;
    }

    /// <summary>
    /// Creates the container under the root when it is missing. It then adds one placeholder child
    /// with GalaxyUISlotDummy when the subtree holds none, which is enough to pass CheckUIDummies.
    /// </summary>
    private void ResetUIDummies()
    {
        Transform uiDummies = GetChild("UI_Dummies");
        if (uiDummies == null)
        {
            uiDummies = CreateChild(transform, "UI_Dummies");
        }
        if (uiDummies.childCount == 0 || uiDummies.GetComponentInChildren<GalaxyUISlotDummy>() == null)
        {
            CreateChild(uiDummies, "UIDummyPlaceholder", typeof(GalaxyUISlotDummy));
        }
    }
    
    private void ResetAudioEmitters()
    {
        Transform audioEmitters = GetChild("AudioEmitters");
        if (audioEmitters == null)
        {
            audioEmitters = CreateChild(transform, "AudioEmitters"); 
        }
        // The container itself gets an AudioEmitter first. Because GetComponentInChildren also
        // sees the container, the second half of the next test is then false, so a placeholder
        // child is created only when the container has no children.
        AudioEmitter audioEmitter = GetOrAddComponent<AudioEmitter>(audioEmitters.gameObject);
        if (audioEmitters.childCount == 0 || audioEmitters.GetComponentInChildren<AudioEmitter>() == null)
        {
            audioEmitter = CreateChild(audioEmitters, "AudioEmitterPlaceholder", typeof(AudioEmitter)).GetComponent<AudioEmitter>();
        }
    }
    
    private void ResetAvoidanceCollider()
    {
        Transform avoidanceCollider = GetChild("AvoidanceCollider");
        if (avoidanceCollider == null)
        {
            avoidanceCollider = CreateChild(transform, "AvoidanceCollider");
        }
        // An existing collider of any type is kept. A CapsuleCollider is added only when there is
        // none.
        if (avoidanceCollider.GetComponent<Collider>() == null)
        {
            avoidanceCollider.gameObject.AddComponent<CapsuleCollider>();
        }
    }

    /// <summary>
    /// Ensures that a direct child of the root holds the renderer. When none does, the
    /// SkinnedMeshRenderers found under the root are gathered, the first becomes the main one, the
    /// others are parented to it, and the main one moves to the root. For example, with renderers A
    /// and B both under container C, B goes under A, A goes under the root, and C is destroyed.
    /// </summary>
    private void ResetMesh()
    {
        SkinnedMeshRenderer skinnedMeshRenderer = GetComponentInImmediateChildren<SkinnedMeshRenderer>(transform);
        if (skinnedMeshRenderer == null)
        {
            // GetComponentsInChildren without includeInactive skips inactive objects and also
            // looks at the root itself.
            SkinnedMeshRenderer[] skinnedMeshRenderers = GetComponentsInChildren<SkinnedMeshRenderer>();
            if (skinnedMeshRenderers.Length == 0)
            {
                Data.LogError("This tool cannot generate the SkinnedMeshRenderer, it must be copied from the Ship Mesh and placed directly as a child of the prefab.");
                return;
            }
            skinnedMeshRenderer = skinnedMeshRenderers[0];
            for (int i = 1; i < skinnedMeshRenderers.Length; i++)
            {
                skinnedMeshRenderers[i].transform.parent = skinnedMeshRenderer.transform;
            }
            // The old parent must be read before the main renderer is moved, because it is the
            // container to remove.
            GameObject invalidParent = skinnedMeshRenderer.transform.parent.gameObject;
            skinnedMeshRenderer.transform.parent = transform;
            if (invalidParent != gameObject)
            {
                Data.LogWarning("The SkinnedMeshRenderers were incorrectly placed and have been reorganized. Their container has been destroyed.");
                // DestroyImmediate removes the container together with anything still under it,
                // not just an empty shell.
                DestroyImmediate(invalidParent);
            }
        }
        // Whether found or moved, the renderer is normalized to zero offset, unit scale and a
        // rotation of -90 degrees about X, since Vector3.left * 90 is (-90, 0, 0).
        skinnedMeshRenderer.transform.parent = transform;
        skinnedMeshRenderer.transform.localPosition = Vector3.zero;
        skinnedMeshRenderer.transform.localEulerAngles = Vector3.left * 90f;
        skinnedMeshRenderer.transform.localScale = Vector3.one;
        GalaxyModuleHull galaxyModuleHull = GetOrAddComponent<GalaxyModuleHull>(skinnedMeshRenderer.gameObject);
        // Reset(name) runs only when the delay is 0, so a hull with a non-zero delay keeps its
        // settings across repeated runs.
        if (galaxyModuleHull.DisappearanceDelayAfterDestruction == 0)
        {
            galaxyModuleHull.Reset(gameObject.name);
        }
    }

    /// <summary>
    /// Base cannot be created here. An existing Base gets an identity local transform and a
    /// collider set up the same way as the root's.
    /// </summary>
    private void ResetBase()
    {
        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            Data.LogError("This tool cannot generate the Base element, it must be copied from the Ship Mesh.");
            return;
        }
        baseTransform.localPosition = Vector3.zero;
        baseTransform.localRotation = Quaternion.identity;
        baseTransform.localScale = Vector3.one;
        HxFxCollider hxFxCollider = GetOrAddComponent<HxFxCollider>(baseTransform.gameObject);
        hxFxCollider.SetRendererContextIndex(1);
        if (hxFxCollider.Mesh == null && CollisionMesh != null)
        {
            hxFxCollider.Mesh = CollisionMesh;
        }
    }

    /// <summary>
    /// Does nothing when Base is missing, leaving that case to the MissingBase error.
    /// </summary>
    private void ResetFBTrajectories()
    {
        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            return;
        }
        Transform fbTrajectories = GetChild("Dummy_Root/Base/FB Trajectories");
        if (fbTrajectories == null)
        {
            fbTrajectories = CreateChild(baseTransform, "FB Trajectories");
        }
        if (fbTrajectories.childCount == 0 || fbTrajectories.GetComponentInChildren<GalaxySquadronAssaultTrajectory>() == null)
        {
            CreateChild(fbTrajectories, "TrajectoryPlaceholder", typeof (GalaxySquadronAssaultTrajectory));
        }
    }
    
    /// <summary>
    /// Same pattern as the trajectories reset, with a MainLogo container and an HxFxParticleShooter
    /// placeholder.
    /// </summary>
    private void ResetMainLogo()
    {
        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            return;
        }
        Transform mainLogo = GetChild("Dummy_Root/Base/MainLogo");
        if (mainLogo == null)
        {
            mainLogo = CreateChild(baseTransform, "MainLogo");
        }
        if (mainLogo.childCount == 0 || mainLogo.GetComponentInChildren<HxFxParticleShooter>() == null)
        {
            CreateChild(mainLogo, "Hull_Decal_MainLogoPlaceholder", typeof (HxFxParticleShooter));
        }
    }

    private void ResetCollision()
    {
        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            return;
        }
        // When Base has no direct MeshCollider child, one named after the root plus "_Collision"
        // is created under Base. It takes the world rotation of the first SkinnedMeshRenderer
        // found from the root down. This assumes a renderer exists, which is why ResetMesh runs
        // before this step in CreateOrFix.
        MeshCollider meshCollider = GetComponentInImmediateChildren<MeshCollider>(baseTransform);
        if (meshCollider == null)
        {
            meshCollider = CreateChild(baseTransform, name + "_Collision", typeof(MeshCollider)).GetComponent<MeshCollider>();
            meshCollider.transform.rotation = GetComponentInChildren<SkinnedMeshRenderer>().transform.rotation;
        }
        // The collider mesh and the HxFxCollider mesh are filled only when empty. The context
        // index is always set to 1, and GalaxyTarget is added so that CheckCollision passes.
        if (meshCollider.sharedMesh == null && CollisionMesh != null)
        {
            meshCollider.sharedMesh = CollisionMesh;
        }
        HxFxCollider hxFxCollider = GetOrAddComponent<HxFxCollider>(meshCollider.gameObject);
        hxFxCollider.SetRendererContextIndex(1);
        if (hxFxCollider.Mesh == null && CollisionMesh != null)
        {
            hxFxCollider.Mesh = CollisionMesh;
        }
        GalaxyTarget galaxyTarget = GetOrAddComponent<GalaxyTarget>(meshCollider.gameObject);
    }

    /// <summary>
    /// Ensures SectionHull and the nine directional sections exist under Base. Reset on
    /// GalaxyModuleShipSection is called on every run, passing the section object's own name, not
    /// only when the component is newly added.
    /// </summary>
    private void ResetSections()
    {
        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            return;
        }
        Transform sectionHull = GetChild("Dummy_Root/Base/SectionHull");
        if (sectionHull == null)
        {
            sectionHull = CreateChild(baseTransform, "SectionHull");
        }
        GalaxyModuleShipSection galaxyModuleShipSection = GetOrAddComponent<GalaxyModuleShipSection>(sectionHull.gameObject);
        galaxyModuleShipSection.Reset(galaxyModuleShipSection.name);
        // Placeholders are created only when no shooter exists in the subtree. The hull gets three
        // and each directional section gets two; a section that already has one shooter anywhere
        // below gets none.
        if (sectionHull.childCount == 0 || sectionHull.GetComponentInChildren<HxFxParticleShooter>() == null)
        {
            CreateChild(sectionHull, "FX_Explosion", typeof (HxFxParticleShooter));
            CreateChild(sectionHull, "FX_Explosion_Finale", typeof (HxFxParticleShooter));
            CreateChild(sectionHull, "Hull_Decal_Disparition", typeof (HxFxParticleShooter));
        }
        for (int i = 0; i < Sections.Length; i++)
        {
            // The loop reuses the sectionHull and galaxyModuleShipSection variables for each
            // directional section in turn.
            sectionHull = GetChild("Dummy_Root/Base/" + Sections[i]);
            if (sectionHull == null)
            {
                sectionHull = CreateChild(baseTransform, Sections[i]);
            }
            galaxyModuleShipSection = GetOrAddComponent<GalaxyModuleShipSection>(sectionHull.gameObject);
            galaxyModuleShipSection.Reset(galaxyModuleShipSection.name);
            if (sectionHull.childCount == 0 || sectionHull.GetComponentInChildren<HxFxParticleShooter>() == null)
            {
                CreateChild(sectionHull, "FX_Explosion", typeof (HxFxParticleShooter));
                CreateChild(sectionHull, "Decal_Abrasion", typeof (HxFxParticleShooter));
            }
        }
    }
    
    private void ResetWeapons()
    {
        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            return;
        }
        // Uses the same name filter as CheckWeapons. ResetTurretType is called with the child's
        // name on every matching child on each run, including children that already had a turret
        // component.
        for (int i = 0; i < baseTransform.childCount; i++)
        {
            Transform child = baseTransform.GetChild(i);
            if (!child.name.Contains("MDL_Wp") || child.name.Contains("BigWeapon"))
            {
                continue;
            }
            GalaxyModuleTurretThreeAxis galaxyModuleTurretThreeAxis = GetOrAddComponent<GalaxyModuleTurretThreeAxis>(child.gameObject);
            galaxyModuleTurretThreeAxis.ResetTurretType(child.name);
        }
    }

    /// <summary>
    /// Depends on Base and on the MeshCollider that ResetCollision may create. If either is missing
    /// it returns without logging, so in CreateOrFix it must follow ResetCollision.
    /// </summary>
    private void ResetCollisionChildren()
    {
        Transform baseTransform = GetChild("Dummy_Root/Base");
        if (baseTransform == null)
        {
            return;
        }
        MeshCollider meshCollider = GetComponentInImmediateChildren<MeshCollider>(baseTransform);
        if (meshCollider == null)
        {
            return;
        }
        Transform collisionChildTransform = meshCollider.transform.Find("Module_SHIELD");
        if (collisionChildTransform == null)
        {
            collisionChildTransform = CreateChild(meshCollider.transform, "Module_SHIELD");
        }
        GalaxyModuleShield galaxyModuleShield = GetOrAddComponent<GalaxyModuleShield>(collisionChildTransform.gameObject);
        // The default shield data goes into GalaxyModuleShield on every run when it is set, but
        // the collider keeps its own data unless that data is empty.
        if (ShieldData != null)
        {
            galaxyModuleShield.SetDefaultShieldData(ShieldData);
        }
        HxFxCollider hxFxCollider = GetOrAddComponent<HxFxCollider>(collisionChildTransform.gameObject);
        hxFxCollider.SetRendererContextIndex(1);
        if (hxFxCollider.ShieldData == null && ShieldData != null)
        {
            hxFxCollider.ShieldData = ShieldData;
        }
        // The EMP placeholder is added only when the subtree holds no shooter. This also gives
        // Module_SHIELD the child that CheckCollisionChildren requires.
        if (collisionChildTransform.childCount == 0 ||
            collisionChildTransform.GetComponentInChildren<HxFxParticleShooter>() == null)
        {
            CreateChild(collisionChildTransform, "Fx_DisabledShield_EMP", typeof (HxFxParticleShooter));
        }
        // The same variable is reused for the remaining three children, each of which only needs
        // an HxFxParticleShooter on itself.
        collisionChildTransform = meshCollider.transform.Find("FTL_DecalApparition");
        if (collisionChildTransform == null)
        {
            collisionChildTransform = CreateChild(meshCollider.transform, "FTL_DecalApparition");
        }
        GetOrAddComponent<HxFxParticleShooter>(collisionChildTransform.gameObject);
        collisionChildTransform = meshCollider.transform.Find("Fx_Engine");
        if (collisionChildTransform == null)
        {
            collisionChildTransform = CreateChild(meshCollider.transform, "Fx_Engine");
        }
        GetOrAddComponent<HxFxParticleShooter>(collisionChildTransform.gameObject);
        collisionChildTransform = meshCollider.transform.Find("Fx_Light");
        if (collisionChildTransform == null)
        {
            collisionChildTransform = CreateChild(meshCollider.transform, "Fx_Light");
        }
        GetOrAddComponent<HxFxParticleShooter>(collisionChildTransform.gameObject);
    }

    /// <summary>
    /// Applies the same layer rules that CheckLayers tests. It runs last in CreateOrFix so that
    /// objects created by earlier steps, which copy the root's layer when created, are brought into
    /// line.
    /// </summary>
    private void ResetLayers()
    {
        int battleEncounter = LayerMask.NameToLayer("Battle_Encounter");
        int defaultLayer = LayerMask.NameToLayer("Default");
        
        gameObject.layer = battleEncounter;
        
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            GameObject child = gameObject.transform.GetChild(i).gameObject;
            if (child.GetComponent<SkinnedMeshRenderer>())
            {
                SetLayerRecursively(child, defaultLayer);
            }
            else
            {
                SetLayerRecursively(child, battleEncounter);
            }
        }
    }

    /// <summary>
    /// Assigns the layer first and then recurses, so the whole subtree ends up on one layer.
    /// </summary>
    private void SetLayerRecursively(GameObject gameObject, int layer)
    {
        gameObject.layer = layer;
        for (int i = 0; i < gameObject.transform.childCount; i++)
        {
            SetLayerRecursively(gameObject.transform.GetChild(i).gameObject, layer);
        }
    }

    /// <summary>
    /// Walks a slash-separated path from this transform one segment at a time and returns null at
    /// the first name not found among direct children. For example, "Dummy_Root/Base/MainLogo"
    /// makes three Find calls, and a missing Base returns null before MainLogo is looked up.
    /// </summary>
    public Transform GetChild(string path)
    {
        string[] names = path.Split('/');
        Transform child = transform;
        for (int i = 0; i < names.Length; i++)
        {
            child = child.Find(names[i]);
            if (child == null)
            {
                return null;
            }
        }
        return child;
    }
    
    /// <summary>
    /// Returns whether CreateOrFix(issue) can repair the issue, along with explanatory text.
    /// NoProblem, NotChecked, MissingDummyRoot and MissingBase return false, the last two because
    /// those elements cannot be generated; every other listed value returns true. An unlisted value
    /// throws NotImplementedException, so each new Issue member needs a case here.
    /// </summary>
    public bool CanFix(Issue issue, out string tooltip)
    {
        switch (issue)
        {
            case Issue.NoProblem:
            case Issue.NotChecked:
                tooltip = "Nothing to fix";
                return false;
            case Issue.InvalidLayer:
                tooltip = "The gameObject must be of Layer 'Battle_Encounter'";
                return true;
            case Issue.InvalidChildLayer:
                tooltip = "The children without a SkinnedMeshRenderer must be of Layer 'Battle_Encounter'";
                return true;
            case Issue.InvalidRendererLayer:
                tooltip = "The children with a SkinnedMeshRenderer must be of Layer 'Default'";
                return true;
            case Issue.MissingRootComponents:
                tooltip = "The root of the prefab is missing one or more components: Animator, GalaxyModuleParticleSystemController, HxFxCollider, MecanimEventData, MecanimEventInterpreter";
                return true;
            case Issue.InvalidRootComponents:
                tooltip = "The root of the prefab has some improperly configured components: Animator (needs controller), HxFxCollider (needs mesh & context Battle).";
                return true;
            case Issue.MissingDummyRoot:
                tooltip = "There is no child 'DummyRoot'. You must copy a Ship mesh which includes the correct children architecture.";
                return false;
            case Issue.DummyRootInvalid:
                tooltip = "Dummy_Root must be at position (0, 0, 0), rotation (0, 0, 0) and scale (1, 1, 1).";
                return true;
            case Issue.MissingUIDummies:
                tooltip = "There is no child named 'UI_Dummies'.";
                return true;
            case Issue.UIDummiesInvalid:
                tooltip = "UI_Dummies has no children or they are incorrectly configured.";
                return true;
            case Issue.MissingAudioEmitters:
                tooltip = "There is no child named 'AudioEmitters'.";
                return true;
            case Issue.AudioEmittersInvalid:
                tooltip = "AudioEmitters has no children or they are incorrectly configured.";
                return true;
            case Issue.MissingAvoidanceCollider:
                tooltip = "There is no child named 'AvoidanceCollider'.";
                return true; 
            case Issue.AvoidanceColliderInvalid:
                tooltip = "AvoidanceCollider has no Collider.";
                return true;
            case Issue.MissingSkinnedMeshRenderer:
                tooltip = "There is no SkinnedMeshRenderer as a direct child of the prefab.";
                return true;
            case Issue.SkinnedMeshRendererInvalid:
                tooltip = "The SkinnedMeshRenderer has no GalaxyModuleHull or it is improperly configured.";
                return true;
            case Issue.MissingBase:
                tooltip = "There is no DummyRoot or no child of DummyRoot named 'Base'. You must copy a Ship mesh which includes the correct children architecture.";
                return false;
            case Issue.BaseInvalid:
                tooltip = "Base must be at position (0, 0, 0), rotation (0, 0, 0) and scale (1, 1, 1), and must have a HxFxCollider with a mesh and context Battle.";
                return true;
            case Issue.MissingFBTrajectories:
                tooltip = "There is no Base or no child of Base named 'FB Trajectories'.";
                return true;
            case Issue.FBTrajectoriesInvalid:
                tooltip = "FBTrajectories must have children with a GalaxySquadronAssaultTrajectory component.";
                return true;
            case Issue.MissingMainLogo:
                tooltip = "There is no Base or no child of Base named 'MainLogo'.";
                return true;
            case Issue.MainLogoInvalid:
                tooltip = "MainLogo must have children with a HxFxParticleShooter component.";
                return true;
            case Issue.MissingCollision:
                tooltip = "There is no Base or no child of Base with a MeshCollider (ideally named " + name + "_Collision).";
                return true;
            case Issue.CollisionInvalid:
                tooltip = "Collision must have a MeshCollider, HxFxCollider, GalaxyTarget, and each must be configured properly (mesh set, context = battle).";
                return true;
            case Issue.MissingSections:
                tooltip = "There is no Base or Base does not contain ";
                // Each section name is appended in quotes followed by a comma and space. The text
                // therefore runs "...does not contain 'SectionFront', 'SectionCore', " through
                // 'SectionBackLeft', followed by the closing sentence.
                for (int i = 0; i < Sections.Length; i++)
                {
                    tooltip += "'" + Sections[i] + "', ";
                }
                tooltip += "or they are not properly configured(must contain HxFxParticleShooters).";
                return true;
            case Issue.SectionsInvalid:
                tooltip = "Sections must have a GalaxyModuleShipSection, must contain HxFxParticleShooters, and each must be configured properly (mesh set, context = battle).";
                return true;
            case Issue.WeaponsInvalid:
                tooltip = "Children of Base named 'MDL_Wp...' must have a GalaxyModuleTurrentThreeAxis and be correctly configured.";
                return true;
            case Issue.MissingCollisionChildren:
                tooltip = "There is no MeshCollider child of 'Base' or no child of this element is named 'FTL_DecalApparition', 'Fx_Engine', 'Fx_Light', and 'Module_SHIELD'.";
                return true;
            case Issue.CollisionChildrenInvalid:
                tooltip = "Children of the MeshCollider must have a HxFxParticleShooter component.";
                return true;
            default:
                throw new NotImplementedException(issue + " is not properly implemented.");
        }
    }
    
    /// <summary>
    /// Runs every repair in dependency order. ResetBase must precede the steps under Base,
    /// ResetMesh must place a renderer before ResetCollision reads its rotation,
    /// ResetCollisionChildren needs the collider from ResetCollision, and ResetLayers comes last. A
    /// step that cannot proceed logs or returns, and the later steps still run.
    /// </summary>
    public void CreateOrFix()
    {
        ResetRootComponents();
        ResetDummyRoot();
        ResetUIDummies();
        ResetAudioEmitters();
        ResetAvoidanceCollider();
        ResetMesh();
        ResetBase();
        ResetFBTrajectories();
        ResetMainLogo();
        ResetCollision();
        ResetSections();
        ResetWeapons();
        ResetCollisionChildren();
        ResetLayers();
    }

    /// <summary>
    /// Runs only the repair for one issue; the Missing and Invalid values of an area share the same
    /// step. MissingDummyRoot and MissingBase only log an error, and unlisted values do nothing.
    /// </summary>
    public void CreateOrFix(Issue issue)
    {
        switch (issue)
        {
            case Issue.NoProblem:
            case Issue.NotChecked:
                break;
            case Issue.MissingRootComponents:
            case Issue.InvalidRootComponents:
                ResetRootComponents();
                break;
            case Issue.MissingDummyRoot:
                Data.LogError("This tool cannot generate the Dummy_Root element, it must exist in the original Ship Mesh and be a direct child of the Prefab.");
                break;
            case Issue.DummyRootInvalid:
                ResetDummyRoot();
                break;
            case Issue.MissingUIDummies:
            case Issue.UIDummiesInvalid:
                ResetUIDummies();
                break;
            case Issue.MissingAudioEmitters:
            case Issue.AudioEmittersInvalid:
                ResetAudioEmitters();
                break;
            case Issue.MissingAvoidanceCollider:
            case Issue.AvoidanceColliderInvalid:
                ResetAvoidanceCollider();
                break;
            case Issue.MissingSkinnedMeshRenderer:
            case Issue.SkinnedMeshRendererInvalid:
                ResetMesh();
                break;
            case Issue.MissingBase:
                Data.LogError("This tool cannot generate the Base element, it must exist in the original Ship Mesh and be a direct child of Dummy_Root.");
                break;
            case Issue.BaseInvalid:
                ResetBase();
                break;
            case Issue.MissingFBTrajectories:
            case Issue.FBTrajectoriesInvalid:
                ResetFBTrajectories();
                break;
            case Issue.MissingMainLogo:
            case Issue.MainLogoInvalid:
                ResetMainLogo();
                break;
            case Issue.MissingCollision:
            case Issue.CollisionInvalid:
                ResetCollision();
                break;
            case Issue.MissingSections:
            case Issue.SectionsInvalid:
                ResetSections();
                break;
            case Issue.WeaponsInvalid:
                ResetWeapons();
                break;
            case Issue.MissingCollisionChildren:
            case Issue.CollisionChildrenInvalid:
                ResetCollisionChildren();
                break;
            case Issue.InvalidLayer:
            case Issue.InvalidChildLayer:
            case Issue.InvalidRendererLayer:
                ResetLayers();
                break;
        }
    }
    
    /// <summary>
    /// Every check writes into one list and its return value is ignored, so all areas are examined
    /// even after failures.
    /// </summary>
    public void Validate()
    {
        List<Issue> issues = new List<Issue>();
        
        CheckRootComponents(issues);
        CheckDummyRoot(issues);
        CheckUIDummies(issues);
        CheckAudioEmitters(issues);
        CheckAvoidanceCollider(issues);
        CheckMesh(issues);
        CheckBase(issues);
        CheckFBTrajectories(issues);
        CheckMainLogo(issues);
        CheckCollision(issues);
        CheckSections(issues);
        CheckWeapons(issues);
        CheckCollisionChildren(issues);
        CheckLayers(issues);
        
        // Removes later duplicates and keeps each first occurrence in place. The inner loop runs
        // from the end down to i+1, so RemoveAt(j) never shifts an index still to be visited. For
        // example, [A, B, A, A, C]: at i=0 the A's at 3 and 2 are removed, leaving [A, B, C], and
        // i=1 finds nothing.
        for (int i = 0; i < issues.Count - 1; i++)
        {
            for (int j = issues.Count - 1; j > i; j--)
            {
                if (issues[i] == issues[j])
                {
                    issues.RemoveAt(j);
                }
            }
        }
        
        // An empty result becomes NoProblem, so a clean run is distinct from the NotChecked state
        // that Reset sets.
        if (issues.Count == 0)
        {
            issues.Add(Issue.NoProblem);
        }
        
        LastValidationIssues = issues.ToArray();
        DateOfLastValidation = DateTime.Now.ToString("MM/dd/yyyy H:mm");
    }

    /// <summary>
    /// Unity calls Reset when the component is first added or reset from the editor. It puts the
    /// manager in Creation mode and marks it unchecked. It also captures defaults from the existing
    /// prefab: the controller from the root Animator, and the collision mesh from the first
    /// HxFxCollider found from the root down, if not already set.
    /// </summary>
    private void Reset()
    {
        CurrentMode = ManagerMode.Creation;
        LastValidationIssues = new[] {Issue.NotChecked};

        Animator animator = GetComponent<Animator>();
        if (animator != null)
        {
            AnimatorController = animator.runtimeAnimatorController;
        }

        HxFxCollider hxFxCollider = GetComponentInChildren<HxFxCollider>();
        if (hxFxCollider != null && CollisionMesh == null)
        {
            CollisionMesh = hxFxCollider.Mesh;
        }

        DateOfLastValidation = "-";
        DateOfLastEdition = "-";
    }

    private T GetOrAddComponent<T>(GameObject gameObject) where T : Component
    {
        T component = gameObject.GetComponent<T>();
        if (component == null)
        {
            component = gameObject.AddComponent<T>();
        }
        return component;
    }

    /// <summary>
    /// Searches only direct children, in sibling order, and never the given transform itself,
    /// unlike GetComponentInChildren. The parameter hides the component's own transform property
    /// inside this method.
    /// </summary>
    private T GetComponentInImmediateChildren<T>(Transform transform) where T : Component
    {
        for (int i = 0; i < transform.childCount; i++)
        {
            T component = transform.GetChild(i).GetComponent<T>();
            if (component != null)
            {
                return component;
            }
        }
        return null;
    }

    /// <summary>
    /// Setting parent keeps the new object's world pose, so the local transform is reset afterwards
    /// to sit exactly on the parent. The layer is copied from this root, and ResetLayers may later
    /// change it.
    /// </summary>
    private Transform CreateChild(Transform parent, string name, params Type[] components)
    {
        Transform child = new GameObject(name, components).transform;
        child.parent = parent;
        child.gameObject.layer = gameObject.layer;
        child.localPosition = Vector3.zero;
        child.localRotation = Quaternion.identity;
        child.localScale = Vector3.one;
        return child;
    }

    public enum ManagerMode
    {
        Creation,
        Edition,
        Validation,
    }

    /// <summary>
    /// Most values come in Missing and Invalid pairs per area, plus three layer values. NoProblem
    /// and NotChecked are status markers rather than problems. CanFix and CreateOrFix(Issue) both
    /// switch on these values.
    /// </summary>
    public enum Issue
    {
        NoProblem,

        NotChecked,

        MissingRootComponents,
        InvalidRootComponents,
        MissingDummyRoot,
        DummyRootInvalid,
        MissingUIDummies,
        UIDummiesInvalid,
        MissingAudioEmitters,
        AudioEmittersInvalid,
        MissingAvoidanceCollider,
        AvoidanceColliderInvalid,
        MissingSkinnedMeshRenderer,
        SkinnedMeshRendererInvalid,
        MissingBase,
        BaseInvalid,
        MissingFBTrajectories,
        FBTrajectoriesInvalid,
        MissingMainLogo,
        MainLogoInvalid,
        MissingCollision,
        CollisionInvalid,
        MissingSections,
        SectionsInvalid,
        WeaponsInvalid,
        MissingCollisionChildren,
        CollisionChildrenInvalid,
        
        InvalidLayer,
        InvalidChildLayer,
        InvalidRendererLayer
    }
}
