/*
 * Action context carrying a list of ships. It is written to a binary stream as a count followed by
 * each ship's GUID, and read back by resolving those GUIDs through the entity repository.
 */
#region Using Directives

using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;

using Cyrotor.Unity.Framework;

using UnityEngine;

#endregion

public class EntityActionContext_ShipList : EntityActionContext
{
    #region Constructors

    public EntityActionContext_ShipList()
    {
    }

    public EntityActionContext_ShipList(List<Ship> ships)
    {
        this.Ships = ships;
    }

    #endregion

    #region Properties

    public List<Ship> Ships { get; private set; }

    #endregion

    #region |    BinaryReader and BinaryWriter    |

    public override void Serialize(BinaryWriter writer)
    {
        // A null list is written as count 0, so it reads back as an empty list.
        writer.Write(this.Ships == null ? 0 : this.Ships.Count);
        if (this.Ships != null)
        {
            for (int i = 0; i < this.Ships.Count; i++)
            {
                writer.Write(this.Ships[i].GUID);
            }
        }
    }

    public override void Deserialize(BinaryReader reader)
    {
        int shipsCount = reader.ReadInt32();
        if (this.Ships == null)
        {
            // Capacity is preset from the stored count. An existing list is kept and the ships are
            // appended to it.
            this.Ships = new List<Ship>(shipsCount);
        }

        for (int i = 0; i < shipsCount; i++)
        {
            GameEntityGUID shipGUID = (GameEntityGUID)reader.ReadUInt64();
            IGameEntityRepositoryService gameEntityRepositoryService = Services.GetService<IGameEntityRepositoryService>();
            // When the repository service is unavailable, the GUIDs are still read, which keeps
            // the stream position correct, but no ships are added.
            if (gameEntityRepositoryService != null)
            {
                IGameEntity gameEntity;
                if (!gameEntityRepositoryService.TryGetValue(shipGUID, out gameEntity))
                {
                    // A GUID that is unknown, or that resolves to something other than a Ship,
                    // throws instead of being skipped.
                    throw new Cyrotor.Diagnostics.Exception("The game entity #{0} cannot be found.", shipGUID);
                }

                var ship = gameEntity as Ship;
                if (ship == null)
                {
                    throw new Cyrotor.Diagnostics.Exception("The game entity #{0} is not a Ship.", shipGUID);
                }

                Ships.Add(ship);
            }
        }
    }

    #endregion
}
