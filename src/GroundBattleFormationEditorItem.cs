using Cyrotor.Unity.Framework;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class GroundBattleFormationEditorItem : global::Cyrotor.Unity.Framework.Behaviour
{
    public enum AttackPhaseIndex
    {
        First,
        Second,
        Third,
    }

    [SerializeField]
    private UnityEngine.Object GroundBattleZoneItemPrefab;

    [SerializeField]
    private AttackPhaseIndex InfantryAttackPhase = AttackPhaseIndex.First;

    [SerializeField]
    private AttackPhaseIndex TankAttackPhase;

    [SerializeField]
    private AttackPhaseIndex PlaneAttackPhase;

    private GroundBattleFormationDefinition formationDefinition;

    public void Ignite(GroundBattleFormationDefinition formationDefinition)
    {
        View.AssertNotNull(this.GroundBattleZoneItemPrefab);
        this.formationDefinition = formationDefinition;

        if (this.formationDefinition != null)
        {
            for (int j = 0; j < formationDefinition.FormationZones.Length; j++)
            {
                GameObject formationDefinitionGO = UnityEngine.Object.Instantiate(this.GroundBattleZoneItemPrefab, this.transform) as GameObject;
                GroundBattleFormationDefinition.ZoneDefinition zoneDefinition = formationDefinition.FormationZones[j];

                formationDefinitionGO.transform.position = new Vector3(zoneDefinition.MinimumX, 0f, zoneDefinition.MinimumZ);

                GroundBattleFormationZoneItem formationZoneItem = formationDefinitionGO.GetComponent<GroundBattleFormationZoneItem>();
                if (formationZoneItem != null)
                {
                    formationZoneItem.Ignite(formationDefinition, zoneDefinition);
                }
            }

            if (formationDefinition.AttackPhases != null)
            {
                InfantryAttackPhase = (AttackPhaseIndex)formationDefinition.AttackPhases[0].phaseIndex;
                TankAttackPhase = (AttackPhaseIndex)formationDefinition.AttackPhases[1].phaseIndex;
                PlaneAttackPhase = (AttackPhaseIndex)formationDefinition.AttackPhases[2].phaseIndex;
            }
        }
    }

    public GroundBattleFormationDefinition GenerateDefinition()
    {
        GroundBattleFormationDefinition formationDefinition = new GroundBattleFormationDefinition();

        formationDefinition.XmlSerializableName = this.name;
        
        formationDefinition.AttackPhases = new GroundBattleFormationDefinition.AttackPhase[GroundBattle.TroopTypeCount];
        formationDefinition.AttackPhases[0].TroopType = GroundBattleTroopType.Infantry;
        formationDefinition.AttackPhases[0].phaseIndex = (int)InfantryAttackPhase;

        formationDefinition.AttackPhases[1].TroopType = GroundBattleTroopType.Tank;
        formationDefinition.AttackPhases[1].phaseIndex = (int)TankAttackPhase;

        formationDefinition.AttackPhases[2].TroopType = GroundBattleTroopType.Plane;
        formationDefinition.AttackPhases[2].phaseIndex = (int)PlaneAttackPhase;

        GroundBattleFormationZoneItem[] zoneItems = base.GetComponentsInChildren<GroundBattleFormationZoneItem>(true);
        formationDefinition.FormationZones = new GroundBattleFormationDefinition.ZoneDefinition[zoneItems.Length];
        for (int i = 0; i < zoneItems.Length; i++)
        {
            GroundBattleFormationZoneItem zoneItem = zoneItems[i];

            GroundBattleFormationDefinition.ZoneDefinition zoneDefinition = zoneItem.GenerateDefinition();
            formationDefinition.FormationZones[i] = zoneDefinition;
        }

        return formationDefinition;
    }

    public void RespawnSlots()
    {
        GroundBattleFormationZoneItem[] zoneItems = base.GetComponentsInChildren<GroundBattleFormationZoneItem>(true);
        for (int i = 0; i < zoneItems.Length; i++)
        {
            zoneItems[i].RespawnSlots();
        }
    }

    public void ReindexSlots()
    {
        GroundBattleFormationZoneItem[] zoneItems = base.GetComponentsInChildren<GroundBattleFormationZoneItem>(true);
        for (int i = 0; i < zoneItems.Length; i++)
        {
            zoneItems[i].ReindexSlots();
        }
    }

    public bool PreSaveCheck()
    {
        GroundBattleFormationZoneItem[] zoneItems = base.GetComponentsInChildren<GroundBattleFormationZoneItem>(true);
        for (int i = 0; i < zoneItems.Length; i++)
        {
            if (!zoneItems[i].PreSaveCheck())
            {
                return false;
            }
        }
        return true;
    }
}
