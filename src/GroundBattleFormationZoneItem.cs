using Cyrotor.Unity.Framework;
using UnityEngine;

#if UNITY_EDITOR
using UnityEditor;
#endif

public class GroundBattleFormationZoneItem : global::Cyrotor.Unity.Framework.Behaviour
{
    private const float GizmoDrawHeight = 0.1f;

    [SerializeField]
    private Color InfantryZoneColor = Color.yellow;

    [SerializeField]
    private Color TankZoneColor = Color.blue;

    [SerializeField]
    private Color PlaneZoneColor = Color.red;

    [SerializeField]
    private Color MoveArrowColor = Color.green;

    [SerializeField]
    private UnityEngine.Object GroundBattleZoneSlotPrefab;

    public Transform BaseCorner;
    public Transform OtherCorner;
    public Transform AttackMovementEnd;

    public Transform SlotsContainer;

    public GroundBattleFormationDefinition.ZoneDefinition.GridType GridType;
    public GroundBattleTroopType TroopType;
    public float Noise;
    public float GridSpacingX;
    public float GridSpacingZ;

    private GroundBattleFormationDefinition formationDefinition;
    private GroundBattleFormationDefinition.ZoneDefinition zoneDefinition;

    private GroundBattleTroopType oldTroopType;

    public void Ignite(GroundBattleFormationDefinition formationDefinition, GroundBattleFormationDefinition.ZoneDefinition zoneDefinition)
    {
        View.AssertNotNull(GroundBattleZoneSlotPrefab);

        this.formationDefinition = formationDefinition;
        this.zoneDefinition = zoneDefinition;

        if (this.formationDefinition != null && this.zoneDefinition != null && this.zoneDefinition.Slots != null)
        {
            if (!string.IsNullOrEmpty(zoneDefinition.Name))
            {
                this.name = zoneDefinition.Name;
            }

            this.OtherCorner.position = new Vector3(this.zoneDefinition.MaximumX, 0f, this.zoneDefinition.MaximumZ);
            this.BaseCorner.position = new Vector3(this.zoneDefinition.MinimumX, 0f, this.zoneDefinition.MinimumZ);
            this.TroopType = zoneDefinition.TroopType;
            this.GridType = zoneDefinition.Type;

            this.Noise = zoneDefinition.Noise;

            this.GridSpacingX = zoneDefinition.GridSpacingX;
            this.GridSpacingZ = zoneDefinition.GridSpacingZ;

            Vector3 center = 0.5f * (this.BaseCorner.position + this.OtherCorner.position);
            this.AttackMovementEnd.position = center + (Vector3)zoneDefinition.AttackMovement;

            for (int i = 0; i < zoneDefinition.Slots.Length; i++)
            {
                this.SpawnSlot((Vector3)zoneDefinition.Slots[i] + this.BaseCorner.position, i, this.TroopType);
            }
        }

        oldTroopType = TroopType;
    }

    public GroundBattleFormationDefinition.ZoneDefinition GenerateDefinition()
    {
        GroundBattleFormationDefinition.ZoneDefinition zoneDefinition = new GroundBattleFormationDefinition.ZoneDefinition();

        zoneDefinition.Name = this.name;
        zoneDefinition.MinimumX = this.BaseCorner.transform.position.x;
        zoneDefinition.MinimumZ = this.BaseCorner.transform.position.z;
        zoneDefinition.MaximumX = this.OtherCorner.transform.position.x;
        zoneDefinition.MaximumZ = this.OtherCorner.transform.position.z;
        zoneDefinition.TroopType = this.TroopType;
        zoneDefinition.Type = this.GridType;

        zoneDefinition.Noise = this.Noise;

        zoneDefinition.GridSpacingX = this.GridSpacingX;
        zoneDefinition.GridSpacingZ = this.GridSpacingZ;

        Vector3 center = 0.5f * (this.BaseCorner.position + this.OtherCorner.position);
        zoneDefinition.AttackMovement = (global::Cyrotor.Serialization.SerializableVector3)(this.AttackMovementEnd.position - center);

        GroundBattleFormationZoneSlotItem[] slots = this.GetComponentsInChildren<GroundBattleFormationZoneSlotItem>(true);

        zoneDefinition.Slots = new global::Cyrotor.Serialization.SerializableVector3[slots.Length];
        for (int i = 0; i < slots.Length; ++i)
        {
            zoneDefinition.Slots[i] = (global::Cyrotor.Serialization.SerializableVector3)(slots[i].transform.position - this.BaseCorner.transform.position);
        }

        return zoneDefinition;
    }

    public void SpawnSlot(Vector3 position, int index, GroundBattleTroopType troopType)
    {
        GameObject zoneSlot = UnityEngine.Object.Instantiate(this.GroundBattleZoneSlotPrefab, this.SlotsContainer) as GameObject;
        GroundBattleFormationZoneSlotItem formationZoneSlot = zoneSlot.GetComponent<GroundBattleFormationZoneSlotItem>();

        zoneSlot.transform.position = position;
        formationZoneSlot.SetIndex(index);
        formationZoneSlot.SetTroopType(this.TroopType);
    }

    public void RespawnSlots()
    {
        if(this.GridSpacingX <= 0 || this.GridSpacingZ <= 0)
        {
            View.LogError("Grid spacing must be strictly positive !");
            return;
        }

        GroundBattleFormationZoneSlotItem[] zoneSlots = this.SlotsContainer.GetComponentsInChildren<GroundBattleFormationZoneSlotItem>(true);

        this.SlotsContainer.DetachChildren();

        for (int i = 0; i < zoneSlots.Length; ++i)
        {
            UnityEngine.Object.Destroy(zoneSlots[i].gameObject);
        }

        Vector3 minimumA = this.BaseCorner.position;
        Vector3 maximumA = this.OtherCorner.position;

        Vector3 centerA = 0.5f * (minimumA + maximumA);
        float upZA = centerA.z;
        float downZA = centerA.z;


        float rightXA = centerA.x;
        float leftXA = centerA.x;

        bool spawnUp = false;
        bool spawnRight = false;
        bool rowExpansionY = false;
        bool rowExpansionX = false;
        int gridCordSpawnedX = 0;
        int rowsCountSpawnedZ = 0;
        int rowsSpawnedZ = 0;

        Vector3 spawnPosition = centerA;
        Vector3 noise = Vector3.zero;
        int slotIndex = 0;
        float gridSpacingX = this.GridSpacingX;
        float gridSpacingZ = this.GridSpacingZ;

        while (true)
        {
            noise.x = Random.Range(-this.Noise, this.Noise);
            noise.z = Random.Range(-this.Noise, this.Noise);

            if (spawnPosition.x >= minimumA.x && spawnPosition.x <= maximumA.x && spawnPosition.z >= minimumA.z && spawnPosition.z <= maximumA.z)
            {
                this.SpawnSlot(spawnPosition + noise, slotIndex, this.TroopType);
                ++slotIndex;
            }

            rowExpansionY = downZA - gridSpacingZ < minimumA.z && upZA + gridSpacingZ > maximumA.z;
            rowExpansionX = leftXA - gridSpacingX < minimumA.x && rightXA + gridSpacingX > maximumA.x;

            if (rowExpansionX && rowExpansionY)
            {
                break;
            }

            if (!rowExpansionY)
            {
                if ((spawnUp && upZA + gridSpacingZ > maximumA.z) || (!spawnUp && downZA - gridSpacingZ < minimumA.z))
                {
                    spawnUp = !spawnUp;
                }

                if (spawnUp)
                {
                    upZA += gridSpacingZ;
                    spawnPosition.z = upZA;
                }
                else
                {
                    downZA -= gridSpacingZ;
                    spawnPosition.z = downZA;
                }

                spawnUp = !spawnUp;
            }
            else
            {
                spawnPosition.z = centerA.z;

                if ((spawnRight && rightXA + gridSpacingX > maximumA.x) || (!spawnRight && leftXA - gridSpacingX < minimumA.x))
                {
                    spawnRight = !spawnRight;
                }

                if (spawnRight)
                {
                    ++rowsCountSpawnedZ;
                    rowsSpawnedZ = rowsCountSpawnedZ;
                    rightXA += gridSpacingX;
                    spawnPosition.x = rightXA;
                }
                else
                {
                    --gridCordSpawnedX;
                    rowsSpawnedZ = gridCordSpawnedX;
                    leftXA -= gridSpacingX;
                    spawnPosition.x = leftXA;
                }

                if (this.GridType == GroundBattleFormationDefinition.ZoneDefinition.GridType.Quincunx)
                {
                    if (rowsSpawnedZ % 2 != 0)
                    {
                        spawnPosition.z += gridSpacingZ / 2;
                    }
                }

                upZA = spawnPosition.z;
                downZA = spawnPosition.z;

                spawnRight = !spawnRight;
            }
        }
    }

    public void ReindexSlots()
    {
        GroundBattleFormationZoneSlotItem[] zoneSlots = base.GetComponentsInChildren<GroundBattleFormationZoneSlotItem>(true);
        for(int i = 0; i < zoneSlots.Length; ++i)
        {
            zoneSlots[i].SetIndex(i);
        }
    }

    public void Update()
    {
        Vector3 v = this.BaseCorner.position;
        if (v.y != 0)
        {
            v.y = 0f;
            this.BaseCorner.position = v;
        }

        v = this.OtherCorner.position;
        if (v.y != 0)
        {
            v.y = 0f;
            this.OtherCorner.position = v;
        }

        if (v.x < this.BaseCorner.position.x)
        {
            v.x = this.BaseCorner.position.x;
            this.OtherCorner.position = v;
        }

        if (v.z < this.BaseCorner.position.z)
        {
            v.z = this.BaseCorner.position.z;
            this.OtherCorner.position = v;
        }

        v = transform.position;
        if (v.y != 0)
        {
            v.y = 0f;
            transform.position = v;
        }

        v = AttackMovementEnd.position;
        if (v.y != 0)
        {
            v.y = 0f;
            AttackMovementEnd.position = v;
        }

        if (this.oldTroopType != this.TroopType)
        {
            this.oldTroopType = this.TroopType;

            GroundBattleFormationZoneSlotItem[] slotItems = this.GetComponentsInChildren<GroundBattleFormationZoneSlotItem>(true);
            for (int i = 0; i < slotItems.Length; ++i)
            {
                slotItems[i].SetTroopType(this.TroopType);
            }
        }
    }

    public bool PreSaveCheck()
    {
        return true;
    }

    public void OnDrawGizmos()
    {
        switch(this.TroopType)
        {
            case GroundBattleTroopType.Infantry:
                Gizmos.color = InfantryZoneColor;
                break;

            case GroundBattleTroopType.Tank:
                Gizmos.color = TankZoneColor;
                break;

            case GroundBattleTroopType.Plane:
                Gizmos.color = PlaneZoneColor;
                break;
        }
        
        Vector3 p0 = BaseCorner.position;
        p0.y = GizmoDrawHeight;

        Vector3 p1 = OtherCorner.position;

        float sizeX = p1.x - p0.x;
        float sizeZ = p1.z - p0.z;

        Gizmos.DrawLine(p0, p0 + Vector3.right   * sizeX);
        Gizmos.DrawLine(p0, p0 + Vector3.forward * sizeZ);

        Gizmos.DrawLine(p0 + Vector3.right   * sizeX, p0 + Vector3.right   * sizeX + Vector3.forward * sizeZ);
        Gizmos.DrawLine(p0 + Vector3.forward * sizeZ, p0 + Vector3.right   * sizeX + Vector3.forward * sizeZ);

        Vector3 baseCornerPosition = 0.5f * (this.BaseCorner.position + this.OtherCorner.position);
        Vector3 attackMovementEndPosition = this.AttackMovementEnd.position;

        baseCornerPosition.y = GizmoDrawHeight;
        attackMovementEndPosition.y = GizmoDrawHeight;

        Vector3 direction = attackMovementEndPosition - baseCornerPosition;
        if (direction.sqrMagnitude > 0.01)
        {
            direction.Normalize();

            Quaternion q0 = Quaternion.AngleAxis(30.0f, Vector3.up);
            Quaternion q1 = Quaternion.AngleAxis(-30.0f, Vector3.up);

            Gizmos.color = Color.green;
            Gizmos.DrawLine(baseCornerPosition, this.AttackMovementEnd.position);
            Gizmos.DrawLine(attackMovementEndPosition, attackMovementEndPosition + q0 * (-direction * 3f));
            Gizmos.DrawLine(attackMovementEndPosition, attackMovementEndPosition + q1 * (-direction * 3f));
        }
    }
}
