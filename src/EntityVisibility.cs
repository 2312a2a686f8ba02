/*
 * Tracks, per empire, the visibility layer each empire has on one entity and whether the entity is
 * invisible to it. Two copies of the layers are kept: local layers that raise OnLayerChanged, and
 * server layers kept when this session hosts. Deserialization reads the server layers and seeds
 * the local ones from them. Load must run before SetLayer or ServerSetLayer, since it caches the
 * game's empires and the hosting flag, and allocates the pre-refresh buffer only when hosting.
 * ServerPreRefreshVisibility snapshots the server layers and ServerPostRefreshVisibility diffs
 * against that snapshot, so they run as a pair with Pre first.
 */
using Cyrotor.Serialization;
using Cyrotor.Unity.Game;
using System;
using System.Text;
using UnityEngine;

[SerializationVersion(1)]
public class EntityVisibility : ISerializable
{
    public enum Layer : byte
    {
        Unknown,
        Known,
        Marked,
        Visible,
        Exposed,
    }

    private IVisibleEntity gameEntity;

    /// <summary>
    /// Cached by Load from the game and indexed by empire index; SetLayer(int, ...) depends on it.
    /// </summary>
    private Empire[] gameEmpires;

    private int gameEmpiresLength;

    private Layer[] layers;

    private bool[] invisibles;

    /// <summary>
    /// Fast path for IsInvisible. It becomes true once any flag is set, and SetInvisible never
    /// resets it, so clearing every flag still leaves it true.
    /// </summary>
    private bool anyInvisible;

    private bool isHosting;

    private Layer[] serverLayers;

    /// <summary>
    /// Snapshot of serverLayers taken by ServerPreRefreshVisibility. Only Load allocates it, and
    /// only when hosting.
    /// </summary>
    private Layer[] serverPreRefreshLayers;

    private bool isLoaded;

    public event EventHandler<EntityVisibilityLayerChangedEventArgs> OnLayerChanged;

    public event EventHandler<EntityInvisibilityChangedEventArgs> OnInvisibilityChanged;

    public EntityVisibility(int empireCount)
    {
        this.invisibles = new bool[empireCount];
        this.anyInvisible = false;
        this.layers = new Layer[empireCount];
        this.serverLayers = new Layer[empireCount];
    }

    /// <summary>
    /// Copies the three per-empire arrays and anyInvisible, but not the entity, cached empires,
    /// hosting flag, loaded state or pre-refresh buffer, so the copy needs its own Load before
    /// SetLayer.
    /// </summary>
    public EntityVisibility(EntityVisibility source)
    {
        this.layers = new Layer[source.layers.Length];
        this.serverLayers = new Layer[source.serverLayers.Length];
        this.invisibles = new bool[source.invisibles.Length];
        this.anyInvisible = source.anyInvisible;
        for (int i = 0; i < this.layers.Length; i++) this.layers[i] = source.layers[i];
        for (int i = 0; i < this.serverLayers.Length; i++) this.serverLayers[i] = source.serverLayers[i];
        for (int i = 0; i < this.invisibles.Length; i++) this.invisibles[i] = source.invisibles[i];
    }

    protected EntityVisibility()
    {
    }

    public void SerializeAttributes(IAttributesSerializer serializer, IVersionProvider versionProvider)
    {
    }

    public void SerializeElements(IElementsSerializer serializer, IVersionProvider versionProvider)
    {
        // Only the server layers are stored; on read, the local layers start as an exact copy of
        // them.
        this.serverLayers = serializer.SerializeElement<Layer>("Layers", this.serverLayers, "Layer");
        if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read)
        {
            this.layers = new Layer[this.serverLayers.Length];
            Array.Copy(this.serverLayers, this.layers, this.serverLayers.Length);
        }

        // serialize undiscoverables 
        var version = versionProvider.GetVersionNumber();
        // Data older than version 1 has no invisibility flags, so it gets one false flag per
        // layer.
        if (version >= 1)
        {
            this.invisibles = serializer.SerializeElement<bool>("Undiscoverables", this.invisibles, "Undiscoverable");
            if (serializer.Mode == Cyrotor.Serialization.Serializer.SerializationMode.Read && this.invisibles != null)
            {
                for (int i = 0; i < this.invisibles.Length; i++)
                {
                    // A single true flag sets anyInvisible. The field is not reset first, so an
                    // earlier true value survives.
                    this.anyInvisible |= this.invisibles[i];
                }
            }
        }
        else
        {
            this.invisibles = new bool[this.layers.Length];
            this.anyInvisible = false;
        }
    }

    public EntityVisibility.Layer this[Empire empire]{ get { return this.GetLayer(empire); } }

    public void Load(IVisibleEntity gameEntity)
    {
        this.gameEntity = gameEntity;
        IGameService gameService = Cyrotor.Unity.Framework.Services.GetService<IGameService>();
        Game game = gameService.Game as Game;
        this.gameEmpires = game.Empires;
        this.gameEmpiresLength = game.Empires.Length;
        Cyrotor.Unity.Session.ISessionService sessionService = Cyrotor.Unity.Framework.Services.GetService<Cyrotor.Unity.Session.ISessionService>();
        this.isHosting = sessionService.Session.IsHosting;
        if (this.isHosting)
        {
            // Sized from layers, so Load must follow construction or deserialization.
            this.serverPreRefreshLayers = new Layer[this.layers.Length];
        }
        this.isLoaded = true;
    }

    public void Release()
    {
        this.gameEntity = null;
        this.gameEmpires = null;
        this.isLoaded = false;
    }

    public EntityVisibility.Layer GetLayer(Empire empire)
    {
        Game.AssertNotNull(this.layers);
        Game.Assert(empire.Index < this.layers.Length);
        return this.layers[empire.Index];
    }

    public void SetLayer(int empireIndex, Layer layer, bool silent = false, bool ignoreVisionSharing = false)
    {
        // Indexes the cached empire array, so this overload only works after Load.
        Empire majorEmpire = this.gameEmpires[empireIndex];
        this.SetLayer(majorEmpire, layer, silent, ignoreVisionSharing);
    }

    public void SetLayer(Empire empire, Layer layer, bool silent = false, bool ignoreVisionSharing = false)
    {
        Game.Assert(this.isLoaded);
        Game.AssertNotNull(this.layers);
        Game.Assert(empire.Index < this.layers.Length);
        var empireIndex = empire.Index;
        // Passes true so ServerSetLayer does not spread the layer itself. The recursive SetLayer
        // calls below reach ServerSetLayer for each sharing empire instead, and they can also
        // lower those empires' server layers.
        if (this.isHosting)
            this.ServerSetLayer(empire, empireIndex, layer, true);

        // Spreads the layer to every other empire whose VisionSharingBits include this empire's
        // bits and whose layer is lower. The recursive calls pass ignoreVisionSharing, so
        // spreading goes only one step. Example: empire 0 sets Visible while empire 2 shares with
        // 0 at Known, so empire 2 is raised to Visible; had empire 2 been at Exposed, it would be
        // left alone.
        if (!ignoreVisionSharing)
        {
            long EmpireBits = empire.Bits;
            for (int i = 0; i < this.gameEmpiresLength; i++)
            {
                if (i == empireIndex)
                    continue;

                // Verify that empire[i] has vision sharing with Empire[empireIndex]
                if ((this.gameEmpires[i].VisionSharingBits & EmpireBits) == 0)
                    continue;

                // Don't downgrade a visibility to respect non-established vision sharing.
                if (this.layers[i] >= layer)
                    continue;
                
                this.SetLayer(i, layer, silent, ignoreVisionSharing: true);
            }
        }

        // This runs after spreading, so sharing empires are raised even when this empire's own
        // layer is unchanged. Unlike the sharing empires, this empire's own layer can go down as
        // well as up.
        if (this.layers[empireIndex] == layer)
            return;

        var previousLayer = this.layers[empireIndex];
        this.layers[empireIndex] = layer;
        // silent suppresses only the event; the layer still changes.
        if (this.OnLayerChanged != null && silent == false)
            this.OnLayerChanged(this, new EntityVisibilityLayerChangedEventArgs(this.gameEntity, empire, previousLayer, layer));
    }

    public bool IsInvisible(Cyrotor.Unity.Game.Empire empire)
    {
        return this.IsInvisible(empire.Index);
    }

    public bool IsInvisible(int empireIndex)
    {
        // Returns false for every empire until some flag has been set, without touching the array.
        if (!this.anyInvisible)
            return false;

        return this.invisibles[empireIndex];
    }

    public void SetInvisible(int empireIndex, bool undiscoverable)
    {
        Game.AssertNotNull(this.invisibles);
        Game.Assert(empireIndex >= 0 && empireIndex < this.invisibles.Length);

        // The event fires only on a real change, but anyInvisible is set by any true request, even
        // a repeated one.
        if (undiscoverable != this.invisibles[empireIndex])
        {
            this.invisibles[empireIndex] = undiscoverable;
            if(this.OnInvisibilityChanged != null)
            {
                this.OnInvisibilityChanged(this, new EntityInvisibilityChangedEventArgs(this.gameEntity, empireIndex, undiscoverable));
            }
        }

        if (undiscoverable)
        {
            this.anyInvisible = true;
        }
    }

    public EntityVisibility.Layer ServerGetLayer(Empire empire)
    {
        Game.AssertNotNull(this.serverLayers);
        Game.Assert(empire.Index < this.serverLayers.Length);
        return this.serverLayers[empire.Index];
    }

    public void ServerSetLayer(Empire empire, int empireIndex, Layer layer, bool ignoreVisionSharing = false)
    {
        Game.Assert(this.isLoaded);
        Game.AssertNotNull(this.layers);
        Game.Assert(empireIndex < this.layers.Length);
        Game.Assert(empireIndex == empire.Index);
        
        // Written unconditionally and without an event, so the caller's server layer can go down;
        // sharing empires below are only ever raised.
        this.serverLayers[empireIndex] = layer;
        if (!ignoreVisionSharing)
        {
            long EmpireBits = empire.Bits;
            for (int i = 0; i < this.gameEmpiresLength; i++)
            {
                if (i == empireIndex)
                    continue;

                // Verify that empire[i] has vision sharing with Empire[empireIndex]
                if ((this.gameEmpires[i].VisionSharingBits & EmpireBits) == 0)
                    continue;

                // Don't downgrade a visibility to respect non-established vision sharing.
                if (this.serverLayers[i] >= layer)
                    continue;

                this.serverLayers[i] = layer;
            }
        }
    }

    public void ServerPreRefreshVisibility(long neededRefreshBits)
    {
        // Bit i of neededRefreshBits selects empire index i. For example, with bits 0b101, empires
        // 0 and 2 drop to Known unless they are Unknown, while empire 1 keeps its layer.
        for (int i = 0; i < this.serverLayers.Length; i++)
        {
            this.serverPreRefreshLayers[i] = this.serverLayers[i];
            if ((neededRefreshBits & (1L << i)) != 0)
            {
                if (this.serverLayers[i] != Layer.Unknown)
                {
                    this.serverLayers[i] = Layer.Known;
                }
            }
        }
    }

    public void ServerPostRefreshVisibility(OrderUpdateVisibility order)
    {
        Game.Assert(this.isLoaded);
        // Compares against the Pre snapshot; an empire lowered to Known and then raised back to
        // its old layer produces no operation.
        Layer[] refreshedLayers = this.serverLayers;
        for (int i = 0; i < refreshedLayers.Length; i++)
        {
            if (refreshedLayers[i] != this.serverPreRefreshLayers[i])
            {
                // Each operation carries the entity GUID, the empire index and the new layer;
                // unchanged empires add nothing.
                order.Operations.Add(new OrderUpdateVisibility.VisibilityOperation(this.gameEntity.GUID, i, refreshedLayers[i]));
            }
        }
    }

    public override string ToString()
    {
        // Writes the first letter of each layer, a slash, then T or F per invisibility flag; for
        // example, two empires at Known and Visible, neither invisible, gives KV/FF.
        StringBuilder stringBuilder = new StringBuilder();

        for (int i = 0; i < this.layers.Length; i++)
        {
            stringBuilder.Append(this.layers[i].ToString()[0]);
        }
        stringBuilder.Append("/");
        for (int i = 0; i < this.invisibles.Length; i++)
        {
            stringBuilder.Append(this.invisibles[i].ToString()[0]);
        }

        return stringBuilder.ToString();
    }

    public long GetNotVisibleBits()
    {
        long mask = 0;
        for (int i = 0; i < this.layers.Length; i++)
        {
            // Bit i is set when empire i sees less than Visible; for example, layers Known,
            // Exposed, Unknown give 0b101, which is 5.
            if(this.layers[i] < EntityVisibility.Layer.Visible)
            {
                mask |= 1L << i;
            }
        }
        return mask;
    }
}


/// <summary>
/// Event data for a local layer change, giving the empire and both the previous and new layer.
/// </summary>
public class EntityVisibilityLayerChangedEventArgs : IVisibleEntityEventArgs
{
    public EntityVisibilityLayerChangedEventArgs(IVisibleEntity gameEntity, Empire majorEmpire, EntityVisibility.Layer previousLayer, EntityVisibility.Layer layer)
        : base(gameEntity)
    {
        this.MajorEmpire = majorEmpire;
        this.Layer = layer;
        this.PreviousLayer = previousLayer;
    }

    public Empire MajorEmpire { get; private set; }

    public EntityVisibility.Layer Layer { get; private set; }

    public EntityVisibility.Layer PreviousLayer { get; private set; }
}

/// <summary>
/// Event data for a real change of one empire's invisibility flag.
/// </summary>
public class EntityInvisibilityChangedEventArgs : IVisibleEntityEventArgs
{
    public EntityInvisibilityChangedEventArgs(IVisibleEntity gameEntity, int empireIndex, bool invisible)
        : base(gameEntity)
    {
        this.EmpireIndex = empireIndex;
        this.Invisible = invisible;
    }

    public int EmpireIndex { get; private set; }

    public bool Invisible { get; private set; }
}


/// <summary>
/// Base event data carrying the entity; CanSendOrders stays false unless the two-argument
/// constructor is used.
/// </summary>
public class IVisibleEntityEventArgs: EventArgs
{
	public IVisibleEntityEventArgs(IVisibleEntity gameEntity)
	{
		this.GameEntity = gameEntity;
	}

	public IVisibleEntityEventArgs(IVisibleEntity gameEntity, bool canSendOrders) : this(gameEntity)
	{
		this.CanSendOrders = canSendOrders;
	}

	public IVisibleEntity GameEntity { get; private set; }
	public bool CanSendOrders { get; private set; }
}
