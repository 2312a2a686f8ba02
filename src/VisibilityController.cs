/*
 * Tracks what each major empire has explored and what every empire currently sees. Exploration is
 * one 512×512 byte signed-distance field per major empire: circle and capsule stamps raise it
 * (RevealAround, RevealBetween, and fog-of-war providers through ClientUpdate), IsExplored samples
 * it, and Save and Load store it as PNG images in the archive. Visibility is recomputed only on
 * the host. Repository, diplomacy and turn events, dirty flags and ForceRefresh accumulate
 * NeedRefreshBits. ServerUpdate then runs RefreshVisibility over every viewer and visible entity,
 * applies the hacking, traitor and fleet-sight rules, and posts the result through the "server"
 * player controller as a throttled OrderUpdateVisibility. Load must run before any fog query or
 * stamp, because it allocates the fields and sets the galaxy-to-grid mapping.
 */
#pragma warning disable 1591

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Cyrotor;
using Cyrotor.IO;
using Cyrotor.Unity;
using Cyrotor.Unity.Audio;
using Cyrotor.Unity.Framework;
using Cyrotor.Unity.Game;
using Cyrotor.Unity.Game.Orders;
using Cyrotor.Unity.Simulation;
using Cyrotor.Unity.Session;

using UnityEngine;

using Diagnostics = Cyrotor.Diagnostics;
using Debug = Cyrotor.Unity.Debug;

/// <summary>
/// Registers itself as IVisibilityService at the end of BindServices and removes that registration
/// in UnbindServices. The lists and empire arrays below are filled by Load and by the repository
/// events, and Releasing clears them.
/// </summary>
public class VisibilityController : GameAncillary, IVisibilityService, IService, IDumpable
{
    /// <summary>
    /// Movement record of a fog-of-war provider between two refreshes. RefreshFogOfWar sweeps a
    /// capsule from the last position to the new one when PositionChanged is true, and stamps a
    /// circle at the new position when RadiusChanged is true.
    /// </summary>
    public struct FogOfWarDiff
    {
        public float LastFogOfWarRadius;
        public GalaxyPosition LastGalaxyPosition;
        public float NewFogOfWarRadius;
        public GalaxyPosition NewGalaxyPosition;
        public FogOfWarDiff(float lastFogOfWarRadius, float newFogOfWarRadius, GalaxyPosition lastPosition, GalaxyPosition newPosition)
        {
            this.NewFogOfWarRadius = newFogOfWarRadius;
            this.LastFogOfWarRadius = lastFogOfWarRadius;
            this.NewGalaxyPosition = newPosition;
            this.LastGalaxyPosition = lastPosition;
        }

        public bool PositionChanged
        {
            // Compares each axis against float.Epsilon, so practically any nonzero change counts:
            // an X that moves from 3 to 3.0001 reports a change.
            get { return System.Math.Abs(this.NewGalaxyPosition.X - this.LastGalaxyPosition.X) > float.Epsilon || System.Math.Abs(this.NewGalaxyPosition.Y - this.LastGalaxyPosition.Y) > float.Epsilon; }
        }

        public bool RadiusChanged
        {
            get { return System.Math.Abs(this.NewFogOfWarRadius - this.LastFogOfWarRadius) > float.Epsilon; }
        }
    }

    /// <summary>
    /// Archive entry name, where {0} is an empire index. In the RGB24 format it is the index of the
    /// first of the three empires packed into that image.
    /// </summary>
    public const string FogOfWarDistanceFieldFileName = "Endless Space 2/Fog of War/Empire {0}.png";
    /// <summary>
    /// One-byte archive entry holding a FogOfWarSerializationTextureFormat value. When the entry is
    /// absent, LoadFogOfWar falls back to Default.
    /// </summary>
    public const string FogOfWarTextureFormatFileName = "Endless Space 2/Fog of War/.format";
    /// <summary>
    /// Cells per side of each distance field. Every field holds Resolution*Resolution bytes, and
    /// cell (x, y) is stored at index x + y*Resolution.
    /// </summary>
    public const int Resolution = 512;
    public const float SpreadFactor = 1f;

    /// <summary>
    /// Scratch buffers sized for one whole field. byteBuffer receives PNG bytes during an RGB24
    /// load, colorBuffer feeds SetPixels32 during a save, and buffer holds up to three packed
    /// empire bytes per cell.
    /// </summary>
    private readonly byte[] byteBuffer = new byte[Resolution * Resolution];
    private readonly Color32[] colorBuffer = new Color32[Resolution * Resolution];
    private readonly int[] buffer = new int[Resolution * Resolution];
    /// <summary>
    /// GalaxyBounds spans this many times the galaxy size and is centred on the origin, so the fog
    /// cells also cover space around the galaxy.
    /// </summary>
    private const float GalaxyBoundsScaleFactor = 2.5f;
    private const float ErrorMargin = 0.05f;

    /// <summary>
    /// Allocated once in Awake and reused by every save instead of being created per call.
    /// </summary>
    private Texture2D textureRGB24;
    private Texture2D textureAlpha8;

    /// <summary>
    /// caseSize is the galaxy-space size of one cell, GalaxyBounds.size / Resolution.
    /// distanceFieldRange is the length of that cell's diagonal; a signed distance of this size
    /// moves a stored byte by half of its range.
    /// </summary>
    private Vector2 caseSize;
    private float distanceFieldRange;
    /// <summary>
    /// One field per entry of fogOfWarEmpires, looked up by Empire.Index. A byte near 127 marks the
    /// edge of an explored area, larger values lie inside it, and 0 means unexplored or far
    /// outside.
    /// </summary>
    private byte[][] fogOfWarDistanceFieldByEmpire;
    /// <summary>
    /// Value of NeedRefreshBits that asks for every empire's visibility to be recomputed.
    /// </summary>
    private const long AllRefreshBitsOn = ~0L;
    private const double SendOrderFrequency = 2.0;
    /// <summary>
    /// Minimum time ServerUpdate leaves between two posted visibility orders.
    /// </summary>
    private readonly TimeSpan deltaSendOrder = TimeSpan.FromSeconds(0.5);
    private IGameEntityRepositoryService gameEntityRepositoryService;
    private IPlayerControllerRepositoryService playerControllerRepositoryService;
    private Galaxy galaxy;
    private Empire[] empires;
    private MajorEmpire[] majorEmpires;
    private Empire[] fogOfWarEmpires;
    /// <summary>
    /// gameEntitiesWithVision holds the viewers. visibleEntities and entityVisibilities are
    /// parallel lists: entry i of the second is the Visibility of entry i of the first.
    /// AddVisibleEntity and RemoveVisibleEntity keep them aligned, and fleets mirrors the Fleet
    /// subset of visibleEntities.
    /// </summary>
    private List<IGameEntityWithVision> gameEntitiesWithVision = new List<IGameEntityWithVision>();
    private List<IVisibleEntity> visibleEntities = new List<IVisibleEntity>();
    private List<EntityVisibility> entityVisibilities = new List<EntityVisibility>();
    private List<Fleet> fleets = new List<Fleet>();
    private bool galaxyLoaded = false;
    private bool gameLoaded = false;
    /// <summary>
    /// Position cache reused by RefreshVisibility, so each visible entity's position is read once
    /// per pass rather than once per viewer.
    /// </summary>
    private Vector2[] entityPositions = new Vector2[100];
    /// <summary>
    /// Gate for posting visibility orders. AllowSendOrders sets it, and the start of each main turn
    /// phase turns it on.
    /// </summary>
    private bool canSendOrder = false;
    private DateTime lastSendOrder = DateTime.Now;
    /// <summary>
    /// Order that ServerPostRefreshVisibility calls fill in. ServerUpdate creates it on demand and
    /// sets it back to null once it has been posted.
    /// </summary>
    private OrderUpdateVisibility orderUpdateVisibility;
    private bool isHosting;

    public Rect GalaxyBounds { get; private set; }

    /// <summary>
    /// Stamps the provider's pending movement into its empire's field and clears its dirty flag,
    /// without waiting for ClientUpdate.
    /// </summary>
    public void ForceRefreshFogOfWar(IFogOfWarProviderEntity fogOfWarProviderEntity)
    {
        RefreshFogOfWar(fogOfWarProviderEntity);
    }

    /// <summary>
    /// Returns the stored array itself rather than a copy, so a caller's writes change what
    /// IsExplored, CombineFogOfWar and the next save see. Throws on a null empire.
    /// </summary>
    public byte[] GetFogOfWarDistanceField(Empire empire)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }

        Game.AssertNotNull(this.fogOfWarDistanceFieldByEmpire);
        return this.fogOfWarDistanceFieldByEmpire[empire.Index];
    }

    /// <summary>
    /// A zero signed distance asks whether the point itself lies inside the explored area.
    /// </summary>
    public bool IsExplored(Empire empire, GalaxyPosition galaxyPosition)
    {
        return IsExplored(empire, galaxyPosition, 0f);
    }

    /// <summary>
    /// Samples the empire's field at a galaxy position by bilinear interpolation of the four cells
    /// around it, then compares the result with a threshold derived from
    /// signedDistanceFromFogOfWar. A positive distance lowers the threshold, so points slightly
    /// outside still count; a negative distance demands points further inside.
    /// </summary>
    public bool IsExplored(Empire empire, GalaxyPosition galaxyPosition, float signedDistanceFromFogOfWar)
    {
        if (empire == null)
        {
            throw new ArgumentNullException("empire");
        }

        Game.AssertNotNull(this.fogOfWarDistanceFieldByEmpire);
        var distanceField = this.fogOfWarDistanceFieldByEmpire[empire.Index];

        Vector2 xzPosition = galaxyPosition;
        // Cell (x, y) is centred at offset + caseSize*(x, y). Subtracting offset and flooring
        // therefore finds the lower-left cell of the four that surround the point.
        var offset = this.GalaxyBounds.position + this.caseSize * 0.5f;
        Vector2 tPosition = xzPosition - offset;
        int x = Mathf.Clamp(Mathf.FloorToInt(tPosition.x / this.caseSize.x), 0, VisibilityController.Resolution);
        int y = Mathf.Clamp(Mathf.FloorToInt(tPosition.y / this.caseSize.y), 0, VisibilityController.Resolution);
        var c0 = new Vector2(this.caseSize.x * x, this.caseSize.y * y) + offset;
        var c1 = new Vector2(this.caseSize.x * (x + 1), this.caseSize.y * (y + 1)) + offset;
        // tx and ty are the fractions 0..1 of the way across the cell from c0 to c1. A point a
        // quarter of a cell past c0 in x gives tx = 0.25.
        float tx = (xzPosition.x - c0.x) / (c1.x - c0.x);
        float ty = (xzPosition.y - c0.y) / (c1.y - c0.y);
        var v00 = distanceField[x + y * VisibilityController.Resolution];
        var v01 = distanceField[x + (y + 1) * VisibilityController.Resolution];
        var v10 = distanceField[x + 1 + y * VisibilityController.Resolution];
        var v11 = distanceField[x + 1 + (y + 1) * VisibilityController.Resolution];
        // Interpolates along x on the lower and upper rows, then along y between those two
        // results.
        float im0 = v00 + tx * (v10 - v00);
        float im1 = v01 + tx * (v11 - v01);
        float i = im0 + ty * (im1 - im0);
        // With a signed distance of 0 the threshold is 128*1 - 6.4 = 121.6, just under the byte of
        // about 127 that an edge cell stores. A distance equal to distanceFieldRange gives -6.4,
        // which every byte passes; minus that range gives 249.6.
        float s = (128f * (1f - (signedDistanceFromFogOfWar / this.distanceFieldRange))) - 6.4f;

        return i >= s;
    }

    /// <summary>
    /// Reveals a capsule along the segment [center0, center1] with the given radius for the empire.
    /// </summary>
    /// <param name="center0">The starting point of the segment.</param>
    /// <param name="center1">The ending point of the segment.</param>
    /// <param name="radius">The radius to reveal.</param>
    /// <param name="empire">The empire for which to reveal.</param>
    public void RevealBetween(Vector2 center0, Vector2 center1, float radius, Empire empire)
    {
        // Only major empires have fields, so stamps for any other empire are dropped without
        // notice.
        if (!(empire is MajorEmpire))
        {
            return;
        }

        this.AddCapsule(center0, center1, radius, empire.Index);

        // When the empire belongs to the active player, the stamp is mirrored on the fog renderer
        // and VisibilityRevision is bumped. For other empires only the gameplay field changes.
        var activePlayerController = Gui.GetActivePlayerController();
        if (activePlayerController != null && empire == activePlayerController.Empire)
        {
            var fowRenderer = Services.GetService<IFOWRendererService>();
            if (fowRenderer != null)
            {
                fowRenderer.AddCapsule(center0, center1, radius);
            }
            this.VisibilityRevision++;
        }
    }

    /// <summary>
    /// Reveals a circle with the given influence radius around the provided position for the given major empire.
    /// </summary>
    /// <param name="center">The position to reveal.</param>
    /// <param name="radius">The radius to reveal.</param>
    /// <param name="empire">The empire for which to reveal.</param>
    public void RevealAround(Vector2 center, float radius, Cyrotor.Unity.Game.Empire empire)
    {
        if (!(empire is MajorEmpire))
        {
            return;
        }

        // Forwards after the major-empire check, because the index overload does not check the
        // empire's type.
        this.RevealAround(center, radius, empire.Index);
    }

    /// <summary>
    /// Reveals a circle with the given influence radius around the provided position for the given major empire.
    /// </summary>
    /// <param name="center">The position to reveal.</param>
    /// <param name="radius">The radius to reveal.</param>
    /// <param name="empireIndex">The index of the empire for which to reveal.</param>
    public void RevealAround(Vector2 center, float radius, int empireIndex)
    {
        if (empireIndex < 0 && empireIndex >= this.fogOfWarEmpires.Length)
        {
            return;
        }

        // AddCircle itself returns early for an index outside fogOfWarEmpires or for a radius at
        // or below float.Epsilon.
        this.AddCircle(center, radius, empireIndex);

        var activePlayerController = Gui.GetActivePlayerController();
        if (activePlayerController != null && empireIndex == activePlayerController.Empire.Index)
        {
            var fowRenderer = Services.GetService<IFOWRendererService>();
            if (fowRenderer != null)
            {
                fowRenderer.AddCircle(center, radius);
            }
            this.VisibilityRevision++;
        }
    }

    /// <summary>
    /// Merges the provider's exploration into the receiver's by taking the maximum of each cell, so
    /// the receiver gains every explored area and loses none; the provider's field is not changed.
    /// Equal indexes log a warning and return, and out-of-range indexes throw.
    /// </summary>
    public void CombineFogOfWar(int providerEmpireIndex, int receiverEmpireIndex)
    {
        if (providerEmpireIndex == receiverEmpireIndex)
        {
            Game.LogWarning("CombineFogOfWar requires 2 distinct empires");
            return;
        }

        if (providerEmpireIndex >= this.fogOfWarEmpires.Length || providerEmpireIndex < 0)
        {
            throw new System.ArgumentException("providerEmpireIndex");
        }

        if (receiverEmpireIndex >= this.fogOfWarEmpires.Length || receiverEmpireIndex < 0)
        {
            throw new System.ArgumentException("receiverEmpireIndex");
        }

        var providerOfWDistanceField = this.fogOfWarDistanceFieldByEmpire[providerEmpireIndex];
        var receiverOfWDistanceField = this.fogOfWarDistanceFieldByEmpire[receiverEmpireIndex];
        for (int i = 0; i < providerOfWDistanceField.Length && i < receiverOfWDistanceField.Length; i++)
        {
            if (providerOfWDistanceField[i] > receiverOfWDistanceField[i])
            {
                receiverOfWDistanceField[i] = providerOfWDistanceField[i];
            }
        }

        // Only the active player's display is rebuilt from the merged data, but VisibilityRevision
        // is bumped whichever empire receives.
        if (this.playerControllerRepositoryService.ActivePlayerController != null && receiverEmpireIndex == this.playerControllerRepositoryService.ActivePlayerController.Empire.Index)
        {
            var fowRenderer = Services.GetService<IFOWRendererService>();
            if (fowRenderer != null)
            {
                fowRenderer.RefreshFogOfWarFromGameplayData(this.fogOfWarEmpires[receiverEmpireIndex]);
            }
        }
        this.VisibilityRevision++;
    }
    
    #region MonoBehaviour stuff
    
    protected override void Awake()
    {
        base.Awake();

        // we alloc the texture once for serialization
        this.textureRGB24 = new Texture2D(Resolution, Resolution, TextureFormat.RGB24, false);
        this.textureAlpha8 = new Texture2D(Resolution, Resolution, TextureFormat.Alpha8, false);
    }

    #endregion

    #region FOW manipulation methods (edition)

    /// <summary>
    /// Reveals a capsule along the segment [center0, center1] with the given radius for the given empire.
    /// </summary>
    /// <param name="center0">The starting point of the segment.</param>
    /// <param name="center1">The ending point of the segment.</param>
    /// <param name="radius">The radius to reveal.</param>
    /// <param name="empireIndex">The index of the empire.</param>
    private void AddCapsule(Vector2 center0, Vector2 center1, float radius, int empireIndex)
    {
        // A zero or negative radius would reveal nothing, so the field is left untouched.
        if (radius <= float.Epsilon)
        {
            return;
        }

        Game.AssertNotNull(this.fogOfWarDistanceFieldByEmpire);
        byte[] distanceField = this.fogOfWarDistanceFieldByEmpire[empireIndex];
        Game.AssertNotNull(distanceField);

        float distanceFieldRange = this.distanceFieldRange;
        var offset = this.GalaxyBounds.position + this.caseSize * 0.5f;
        var delta = center1 - center0;
        float baseLength = delta.magnitude;
        float halfBaseLength = baseLength * 0.5f; // Distance from center0 to the middle of the new base.
        // When center0 equals center1, the length is zero and the x axis is used as the direction,
        // so the capsule reduces to a circle of the given radius around that point.
        var baseDirection = (baseLength > 0f) ? delta / baseLength : new Vector2(1f, 0f);
        var baseNormal = new Vector2(-baseDirection.y, baseDirection.x);
        var centralLocation = (center1 + center0) * 0.5f;

        // Compute the boundaries of the rectangle that contains the capsule.
        var minCorner = new Vector2(Math.Min(center0.x, center1.x), Math.Min(center0.y, center1.y));
        var maxCorner = new Vector2(Math.Max(center0.x, center1.x), Math.Max(center0.y, center1.y));
        // Pads the segment's bounding box by radius plus distanceFieldRange, so cells in the
        // falloff band just outside the radius are written as well.
        var tMin = minCorner - (Vector2.one * (radius + distanceFieldRange)) - offset;
        var tMax = maxCorner + (Vector2.one * (radius + distanceFieldRange)) - offset;

        // Compute the rectangle in the texture (plus a margin of size the distanceFieldRange).
        int minx = Math.Max(0, (int)Math.Floor(tMin.x / this.caseSize.x));
        // Lower bounds are clamped to 0 and upper bounds to Resolution. The loops stop before the
        // upper bound, so x and y stay within 0..Resolution-1 even for stamps that reach past
        // GalaxyBounds.
        int maxx = Math.Min(VisibilityController.Resolution, (int)Math.Ceiling(tMax.x / this.caseSize.x));
        int miny = Math.Max(0, (int)Math.Floor(tMin.y / this.caseSize.y));
        int maxy = Math.Min(VisibilityController.Resolution, (int)Math.Ceiling(tMax.y / this.caseSize.y));
        for (int y = miny; y < maxy; y++)
        {
            for (int x = minx; x < maxx; x++)
            {
                // Compute the position in real (or "galaxy") space.
                var xzPosition = new Vector2(this.caseSize.x * x, this.caseSize.y * y) + offset;
                var delta2 = xzPosition - centralLocation;

                // Projects the cell onto the segment's axis (longitude) and its normal (latitude).
                // outsideLongitude is how far the cell lies past either end, so distanceToSegment
                // is the perpendicular distance beside the segment and the distance to the nearest
                // endpoint beyond it.
                float pLongitude = Vector2.Dot(delta2, baseDirection);
                float pLatitude = Vector2.Dot(delta2, baseNormal);
                float outsideLongitude = Math.Max(0, Math.Abs(pLongitude) - halfBaseLength);
                float distanceToSegment = new Vector2(outsideLongitude, pLatitude).magnitude;
                float signedDistanceField = radius - distanceToSegment;
                // Maps the signed distance to a byte: (0.5*sd/range + 0.5)*255, truncated and
                // clamped. With radius 10 and range 2, a cell at distance 10 gives 0.5 → 127,
                // distance 9 gives 0.75 → 191, distance 8 or less gives 255, and distance 12 or
                // more gives 0.
                float normalizedSignedDistanceField = (0.5f * signedDistanceField / distanceFieldRange) + 0.5f;
                byte conversion = (byte)Math.Max(0, Math.Min(255, (int)(normalizedSignedDistanceField * 255)));
                int index = x + y * VisibilityController.Resolution;
                byte currentValue = distanceField[index];

                // Only ever raises a cell, so overlapping stamps accumulate and explored area
                // never shrinks.
                if (conversion > currentValue)
                {
                    distanceField[index] = conversion;
                }
            }
        }
    }

    /// <summary>
    /// Stamps a disk with the same byte encoding and raise-only rule as AddCapsule. Unlike
    /// AddCapsule, it checks the empire index itself.
    /// </summary>
    private void AddCircle(Vector2 center, float radius, int empireIndex)
    {
        if (empireIndex < 0 || empireIndex >= this.fogOfWarEmpires.Length)
        {
            return;
        }
        if (radius <= float.Epsilon)
        {
            return;
        }

        Game.AssertNotNull(this.fogOfWarDistanceFieldByEmpire);
        byte[] distanceField = this.fogOfWarDistanceFieldByEmpire[empireIndex];
        Game.AssertNotNull(distanceField);

        float distanceFieldRange = this.distanceFieldRange;
        var offset = this.GalaxyBounds.position + this.caseSize * 0.5f;
        // The box around the disk is padded by the radius plus the falloff range. A centre at
        // (0,0) with radius 10 and range 2 covers galaxy space from -12 to 12 on both axes before
        // it is converted to cells.
        var margin = Vector2.one * (radius + distanceFieldRange);
        var tMin = center - margin - offset;
        var tMax = center + margin - offset;
        int minx = Math.Max(0, (int)Math.Floor(tMin.x / this.caseSize.x));
        int maxx = Math.Min(VisibilityController.Resolution, (int)Math.Ceiling(tMax.x / this.caseSize.x));
        int miny = Math.Max(0, (int)Math.Floor(tMin.y / this.caseSize.y));
        int maxy = Math.Min(VisibilityController.Resolution, (int)Math.Ceiling(tMax.y / this.caseSize.y));
        for (int y = miny; y < maxy; y++)
        {
            for (int x = minx; x < maxx; x++)
            {
                var xzPosition = new Vector2(this.caseSize.x * x, this.caseSize.y * y) + offset;
                float distanceToCenter = radius - (xzPosition - center).magnitude;
                float normalizedSignedDistanceField = 0.5f * distanceToCenter / distanceFieldRange + 0.5f;
                byte conversion = (byte)Math.Max(0, Math.Min(255, (int)(normalizedSignedDistanceField * 255)));
                int index = x + y * VisibilityController.Resolution;
                byte currentValue = distanceField[index];

                if (conversion > currentValue)
                {
                    distanceField[index] = conversion;
                }
            }
        }
    }

    #endregion

    #region FOW monster methods

    /// <summary>
    /// Value stored in the .format archive entry. Default (0) is what LoadFogOfWar uses when that
    /// entry is missing, and it is read the same way as Alpha8.
    /// </summary>
    private enum FogOfWarSerializationTextureFormat : byte
    {
        Default = default(byte),
        Alpha8 = 1,
        RGB24 = 2,
    }

    /// <summary>
    /// Builds fogOfWarDistanceFieldByEmpire from the archive. When the archive is null or an
    /// empire's entry is missing, the field stays all zero. Afterwards it sets GalaxyBounds,
    /// caseSize and distanceFieldRange from the galaxy, which every stamp and IsExplored depend on.
    /// </summary>
    private void LoadFogOfWar(Archive archive)
    {
        // Decode target for the PNG entries. LoadImage replaces its contents with each decoded
        // image in turn.
        var texture = new Texture2D(Resolution, Resolution, TextureFormat.RGBA32, false);
        this.fogOfWarDistanceFieldByEmpire = new byte[this.fogOfWarEmpires.Length][];
        var byteMapLength = VisibilityController.Resolution * VisibilityController.Resolution;

        var format = FogOfWarSerializationTextureFormat.Default;
        MemoryStream memoryStream;
        if (archive != null && archive.TryGet(FogOfWarTextureFormatFileName, out memoryStream))
        {
            format = (FogOfWarSerializationTextureFormat)((byte)memoryStream.ReadByte());
        }

        Diagnostics.Log("Fog of war texture format: {0}.", format);
        switch (format)
        {
            case FogOfWarSerializationTextureFormat.Default:
            case FogOfWarSerializationTextureFormat.Alpha8:
                for (int i = 0; i < this.fogOfWarEmpires.Length; i++)
                {
                    this.fogOfWarDistanceFieldByEmpire[i] = new byte[byteMapLength];

                    var fieldByte = this.fogOfWarDistanceFieldByEmpire[i];
                    MemoryStream buffer;
                    // Alpha8: the PNG bytes are read into the field array itself as staging, then
                    // overwritten cell by cell with the alpha channel of the decoded image.
                    if (archive != null && archive.TryGet(string.Format(VisibilityController.FogOfWarDistanceFieldFileName, (object)i), out buffer))
                    {
                        buffer.Read(fieldByte, 0, byteMapLength);
                        texture.LoadImage(fieldByte);
                        var pixels = texture.GetPixels32();
                        for (int j = 0; j < pixels.Length; j++)
                        {
                            fieldByte[j] = pixels[j].a;
                        }
                    }
                }
                break;
            case FogOfWarSerializationTextureFormat.RGB24:
                for (int i = 0; i < this.fogOfWarEmpires.Length; i++)
                {
                    this.fogOfWarDistanceFieldByEmpire[i] = new byte[byteMapLength];
                }

                for (int i = 0; i < this.empires.Length; i += 3)
                {
                    Array.Clear(this.buffer, 0, this.buffer.Length);

                    MemoryStream buffer;
                    if (archive != null && archive.TryGet(string.Format(VisibilityController.FogOfWarDistanceFieldFileName, i), out buffer))
                    {
                        buffer.Read(this.byteBuffer, 0, byteMapLength);
                        texture.LoadImage(this.byteBuffer);
                        var pixels = texture.GetPixels32();
                        for (int j = 0; j < pixels.Length; j++)
                        {
                            // Each RGB24 image carries three empires: red for i, green for i+1,
                            // blue for i+2. The pixel is reassembled into an int, and byte k goes
                            // to empire i+k. The k bound skips channels past the last empire; with
                            // 4 empires, the image for i = 3 fills only empire 3, from red.
                            int rgb = pixels[j].r | (pixels[j].g << 8) | (pixels[j].b << 16);
                            for (int k = 0; k < 3 && i + k < this.fogOfWarEmpires.Length; k++)
                            {
                                this.fogOfWarDistanceFieldByEmpire[i + k][j] = (byte)((rgb >> (8 * k)) & 0xff);
                            }
                        }
                    }
                }
                break;
            default:
                throw new ArgumentOutOfRangeException(format.ToString());
        }

        Game.AssertNotNull(this.galaxy);
        // The rectangle is centred on the origin and is 2.5 times the galaxy's X and Z sizes. A
        // 200 by 200 galaxy gives a rect at (-250, -250) of size 500, caseSize 500/512 ≈ 0.977 and
        // distanceFieldRange ≈ 1.381.
        this.GalaxyBounds = new UnityEngine.Rect(
            this.galaxy.Size.x / -2f * GalaxyBoundsScaleFactor,
            this.galaxy.Size.z / -2f * GalaxyBoundsScaleFactor,
            this.galaxy.Size.x * GalaxyBoundsScaleFactor,
            this.galaxy.Size.z * GalaxyBoundsScaleFactor);
        this.caseSize = GalaxyBounds.size / Resolution;
        this.distanceFieldRange = this.caseSize.magnitude * SpreadFactor;
    }

    /// <summary>
    /// Chooses the image layout. Default writes Alpha8, and Save always asks for RGB24.
    /// </summary>
    private void SaveFogOfWar(IArchiveJobData archiveJobData, FogOfWarSerializationTextureFormat format)
    {
        switch (format)
        {
            case FogOfWarSerializationTextureFormat.Default:
            case FogOfWarSerializationTextureFormat.Alpha8:
                SaveFogOfWar_Alpha8(archiveJobData);
                break;
            case FogOfWarSerializationTextureFormat.RGB24:
                SaveFogOfWar_RGB24(archiveJobData);
                break;
            default:
                throw new ArgumentOutOfRangeException("format", format, null);
        }
    }

    /// <summary>
    /// Packs the empires in groups of three into one RGB image each with opaque alpha, PNG-encodes
    /// it, and adds an archive operation named after the group's first index. The .format entry is
    /// added after all images.
    /// </summary>
    private void SaveFogOfWar_RGB24(IArchiveJobData archiveJobData)
    {
        using (new Debug.UnityProfilerSample("SaveFogOfWar"))
        {
            int byteMapLength = VisibilityController.Resolution * VisibilityController.Resolution;

            for (int i = 0; i < this.fogOfWarEmpires.Length; i += 3)
            {
                using (new Debug.UnityProfilerSample("BufferOperations"))
                {
                    // Cleared for each group because bytes are ORed in; otherwise an unused
                    // channel in the last group would keep the previous group's byte.
                    Array.Clear(this.buffer, 0, this.buffer.Length);

                    for (int j = 0; j < 3 && i + j < this.fogOfWarEmpires.Length; j++)
                    {
                        int empireIndex = i + j;
                        var fowData = this.fogOfWarDistanceFieldByEmpire[empireIndex];

                        for (int k = 0; k < byteMapLength; k++)
                        {
                            byte v = fowData[k];
                            // Empire j of the group goes into bits 8*j, which become red, green or
                            // blue below.
                            this.buffer[k] |= v << (j * 8);
                        }
                    }

                    for (int j = 0; j < byteMapLength; j++)
                    {
                        this.colorBuffer[j] = new Color32((byte)(this.buffer[j] & 0xff), (byte)((this.buffer[j] >> 8) & 0xff), (byte)((this.buffer[j] >> 16) & 0xff), 0xff);
                    }
                }

                byte[] pngBuffer = null;
                this.textureRGB24.SetPixels32(this.colorBuffer);
                using (new Debug.UnityProfilerSample("EncodeToPNG"))
                {
                    pngBuffer = this.textureRGB24.EncodeToPNG();
                }
                
                // Each image gets its own stream from the job data, because that stream is handed
                // to AddOperation.
                var memoryStream = archiveJobData.GetStream();
                memoryStream.Write(pngBuffer, 0, pngBuffer.Length);
                archiveJobData.AddOperation(string.Format(FogOfWarDistanceFieldFileName, i), memoryStream);
            }

            var textureFormat = archiveJobData.GetStream();
            textureFormat.WriteByte((byte)FogOfWarSerializationTextureFormat.RGB24);
            archiveJobData.AddOperation(FogOfWarTextureFormatFileName, textureFormat);
        }
    }

    /// <summary>
    /// Writes one image per empire with the field byte copied into all four channels. LoadFogOfWar
    /// reads back only the alpha channel.
    /// </summary>
    private void SaveFogOfWar_Alpha8(IArchiveJobData archiveJobData)
    {
        using (new Debug.UnityProfilerSample("SaveFogOfWar"))
        {
            int byteMapLength = VisibilityController.Resolution * VisibilityController.Resolution;

            for (int i = 0; i < this.fogOfWarEmpires.Length; i++)
            {
                var fieldByte = this.fogOfWarDistanceFieldByEmpire[i];

                for (int j = 0; j < byteMapLength; j++)
                {
                    var fieldValue = fieldByte[j];
                    this.colorBuffer[j] = new Color32(fieldValue, fieldValue, fieldValue, fieldValue);
                }

                byte[] pngBuffer = null;
                using (new Debug.UnityProfilerSample("SetPixels32"))
                {
                    this.textureAlpha8.SetPixels32(this.colorBuffer);
                }

                using (new Debug.UnityProfilerSample("EncodeToPNG"))
                {
                    pngBuffer = this.textureAlpha8.EncodeToPNG();
                }

                var memoryStream = archiveJobData.GetStream();
                memoryStream.Write(pngBuffer, 0, pngBuffer.Length);
                archiveJobData.AddOperation(string.Format(FogOfWarDistanceFieldFileName, i), memoryStream);
            }

            var textureFormat = archiveJobData.GetStream();
            textureFormat.WriteByte((byte) FogOfWarSerializationTextureFormat.Alpha8);
            archiveJobData.AddOperation(FogOfWarTextureFormatFileName, textureFormat);
        }
    }

    /// <summary>
    /// Throws on null. Providers that do not belong to a major empire get their dirty flag cleared
    /// without a stamp, so ClientUpdate does not visit them again until they become dirty again.
    /// </summary>
    private void RefreshFogOfWar(IFogOfWarProviderEntity fogOfWarProviderEntity)
    {
        if (fogOfWarProviderEntity == null)
        {
            throw new System.ArgumentNullException("fogOfWarProviderEntity");
        }

        if (!(fogOfWarProviderEntity.Empire is MajorEmpire))
        {
            fogOfWarProviderEntity.FogOfWarDirty = false;
            return;
        }

        var fowDiff = fogOfWarProviderEntity.FogOfWarDiffData;
        if (fowDiff.PositionChanged)
        {
            // The sweep uses the last radius and covers the path from the last position to the new
            // one. A new radius is applied only by the circle below, so a move at constant radius
            // is fully handled by the capsule.
            this.AddCapsule(fowDiff.LastGalaxyPosition, fowDiff.NewGalaxyPosition, fowDiff.LastFogOfWarRadius, fogOfWarProviderEntity.Empire.Index);
        }

        if (fowDiff.RadiusChanged)
        {
            this.AddCircle(fowDiff.NewGalaxyPosition, fowDiff.NewFogOfWarRadius, fogOfWarProviderEntity.Empire.Index);
        }

        // Cleared even when neither position nor radius changed, so an unchanged provider stops
        // being refreshed.
        fogOfWarProviderEntity.FogOfWarDirty = false;
    }

    #endregion

    #region Dump Methods

    /// <summary>
    /// Writes three text sections: viewers, visible entities, and explorable entities. The viewer
    /// list is sorted in place with GameEntityWithVisionCompare. Visible entities are sorted on a
    /// copy, because the real list must stay index-aligned with entityVisibilities.
    /// </summary>
    public void DumpAsText(System.Text.StringBuilder content, string indent = "")
    {
        this.gameEntitiesWithVision.Sort(VisibilityController.GameEntityWithVisionCompare);
        var visibleEntitiesCopy = new List<IVisibleEntity>(this.visibleEntities);
        visibleEntitiesCopy.Sort((IVisibleEntity left, IVisibleEntity right) => left.GUID.CompareTo(right.GUID));

        content.AppendFormat("{0}[VisionEntities]\r\n", indent);
        for (int i = 0; i < this.gameEntitiesWithVision.Count; i++)
        {
            var gameEntityWithVision = this.gameEntitiesWithVision[i];
            // {0,-4} pads the GUID to four characters, left-aligned, and the "R" format writes the
            // floats so they round-trip.
            var line = string.Format("#{0,-4} {4,-40}  @({1}, {2}) Radius={3}", gameEntityWithVision.GUID, gameEntityWithVision.GalaxyPosition.X.ToString("R"), gameEntityWithVision.GalaxyPosition.Y.ToString("R"), gameEntityWithVision.VisionRange.ToString("R"), gameEntityWithVision.GetType());
            content.AppendFormat("{0}  {1}\r\n", indent, line);
        }

        content.AppendFormat("{0}[VisibleEntities]\r\n", indent);
        for (int i = 0; i < visibleEntitiesCopy.Count; i++)
        {
            var gameEntityWithVision = visibleEntitiesCopy[i];
            var line = string.Format("#{0,-4} {4,-16} {5,-24} @({1}, {2}, {3})", gameEntityWithVision.GUID, gameEntityWithVision.GalaxyPosition.X.ToString("R"), gameEntityWithVision.GalaxyPosition.Y.ToString("R"), gameEntityWithVision.VisibilityRadius.ToString("R"), gameEntityWithVision.Visibility.ToString(), gameEntityWithVision.GetType());
            content.AppendFormat("{0}  {1}\r\n", indent, line);
        }

        content.AppendFormat("{0}[ExplorableEntities]\r\n", indent);
        for (int i = 0; i < visibleEntitiesCopy.Count; i++)
        {
            var gameEntityWithVision = visibleEntitiesCopy[i];
            var explorableEntity = gameEntityWithVision as IExplorableEntity;
            if (explorableEntity == null)
            {
                continue;
            }

            var line = string.Format("#{0,-4} {1,-16} {2,-24}", gameEntityWithVision.GUID, explorableEntity.Exploration.ToString(), explorableEntity.GetType());
            content.AppendFormat("{0}  {1}\r\n", indent, line);
        }
    }

    /// <summary>
    /// Binary form of the same three sections in the same order. Each record starts with the GUID
    /// as a ulong; no counts or separators are written between sections.
    /// </summary>
    public byte[] DumpAsBytes()
    {
        var stream = new System.IO.MemoryStream();
        using (var writer = new System.IO.BinaryWriter(stream))
        {
            this.gameEntitiesWithVision.Sort(VisibilityController.GameEntityWithVisionCompare);
            var visibleEntitiesCopy = new List<IVisibleEntity>(this.visibleEntities);
            visibleEntitiesCopy.Sort((IVisibleEntity left, IVisibleEntity right) => left.GUID.CompareTo(right.GUID));

            for (int i = 0; i < this.gameEntitiesWithVision.Count; i++)
            {
                var gameEntityWithVision = this.gameEntitiesWithVision[i];
                writer.Write((ulong)gameEntityWithVision.GUID);
                writer.Write(gameEntityWithVision.GalaxyPosition.X);
                writer.Write(gameEntityWithVision.GalaxyPosition.Y);
                writer.Write(gameEntityWithVision.VisionRange);
                writer.Write(gameEntityWithVision.GetType().ToString());
            }

            for (int i = 0; i < visibleEntitiesCopy.Count; i++)
            {
                var gameEntityWithVision = visibleEntitiesCopy[i];
                writer.Write((ulong)gameEntityWithVision.GUID);
                writer.Write(gameEntityWithVision.GalaxyPosition.X);
                writer.Write(gameEntityWithVision.GalaxyPosition.Y);
                writer.Write(gameEntityWithVision.VisibilityRadius);
                writer.Write(gameEntityWithVision.Visibility.ToString());
                writer.Write(gameEntityWithVision.Visibility.GetType().ToString());
            }

            for (int i = 0; i < visibleEntitiesCopy.Count; i++)
            {
                var gameEntityWithVision = visibleEntitiesCopy[i];
                var explorableEntity = gameEntityWithVision as IExplorableEntity;
                if (explorableEntity == null)
                {
                    continue;
                }

                writer.Write((ulong)gameEntityWithVision.GUID);
                writer.Write(explorableEntity.Exploration.ToString());
                writer.Write(explorableEntity.GetType().ToString());
            }
        }

        // MemoryStream.ToArray still returns the buffer after the disposed BinaryWriter has closed
        // the stream.
        var bytes = stream.ToArray();
        stream.Close();
        return bytes;
    }

    /// <summary>
    /// Orders by GUID, then X, then Y, so dumps come out in a stable order even when two viewers
    /// share a GUID.
    /// </summary>
    private static int GameEntityWithVisionCompare(IGameEntityWithVision left, IGameEntityWithVision right)
    {
        int compare = left.GUID.CompareTo(right.GUID);
        if (compare == 0)
        {
            compare = left.GalaxyPosition.X.CompareTo(right.GalaxyPosition.X);
            if (compare == 0)
            {
                compare = left.GalaxyPosition.Y.CompareTo(right.GalaxyPosition.Y);
            }
        }

        return compare;
    }

    #endregion

    #region IVisibilityService

    /// <summary>
    /// VisibilityRefreshed is raised by NotifyVisibilityHasChanged. ServerVisibilityUpdated is
    /// raised after each ServerUpdate that ran RefreshVisibility.
    /// </summary>
    public event VisibilityRefreshedEventHandler VisibilityRefreshed;

    public event System.Action ServerVisibilityUpdated;

    /// <summary>
    /// Bumped whenever the active player's fog or any computed visibility changes; Load resets it
    /// to 0.
    /// </summary>
    public int VisibilityRevision { get; set; }

    /// <summary>
    /// Bitmask of empire bits whose vision must be recomputed. RefreshVision skips viewers whose
    /// empire's VisionSharingBits do not overlap it, and RefreshVisibility resets it to 0 when it
    /// finishes.
    /// </summary>
    public long NeedRefreshBits { get; private set; }

    /// <summary>
    /// Binds the session service (caching whether this instance hosts) and the two repositories,
    /// then subscribes to the repositories' change events. The subscriptions come after the binds
    /// because they use the bound services. Registration as IVisibilityService comes last.
    /// </summary>
    public override IEnumerator BindServices(IServiceContainer serviceContainer)
    {
        yield return base.BindServices(serviceContainer);
        yield return base.BindService<ISessionService>(delegate(ISessionService service)
        {
            this.isHosting = service.Session.IsHosting;
        });
        yield return base.BindService<IGameEntityRepositoryService>(delegate(IGameEntityRepositoryService service)
        {
            this.gameEntityRepositoryService = service;
        });
        yield return base.BindService<IPlayerControllerRepositoryService>(delegate(IPlayerControllerRepositoryService service)
        {
            this.playerControllerRepositoryService = service;
        });
        this.gameEntityRepositoryService.GameEntityRepositoryChange += new EventHandler<GameEntityRepositoryChangeEventArgs>(this.GameEntityRepositoryService_GameEntityRepositoryChange);
        this.playerControllerRepositoryService.ActivePlayerControllerChange += new EventHandler<ActivePlayerControllerChangeEventArgs>(this.PlayerControllerRepositoryService_ActivePlayerControllerChange);
        serviceContainer.AddService<IVisibilityService>((IVisibilityService)this);
    }

    public override void UnbindServices(IServiceContainer serviceContainer)
    {
        base.UnbindServices(serviceContainer);
        serviceContainer.RemoveService<IVisibilityService>();
    }

    /// <summary>
    /// Adds the empire's sharing bits to the pending refresh and raises VisibilityRefreshed
    /// immediately, before any recompute has run.
    /// </summary>
    public void NotifyVisibilityHasChanged(Empire empire)
    {
        Game.AssertNotNull(empire);
        this.NeedRefreshBits |= empire.VisionSharingBits;
        this.OnVisibilityRefreshed(empire);
    }

    /// <summary>
    /// Clears pending refresh bits and sets galaxyLoaded, which Update needs before doing anything.
    /// It then starts WaitAndRefresh to subscribe to turn changes once the end-turn service exists.
    /// </summary>
    public override IEnumerator OnGalaxyLoaded(Galaxy galaxy)
    {
        yield return base.OnGalaxyLoaded(galaxy);
        this.galaxy = galaxy;
        this.NeedRefreshBits = 0L;
        this.galaxyLoaded = true;
        UnityCoroutine.StartCoroutine(this, this.WaitAndRefresh(), null);
    }

    /// <summary>
    /// fogOfWarEmpires is the major-empire array, so field slots follow major-empire order while
    /// every lookup uses Empire.Index; those two must agree. The fields are then loaded and
    /// VisibilityRevision is reset.
    /// </summary>
    public override IEnumerator Load(Archive archive)
    {
        yield return base.Load(archive);

        this.empires = this.Game.Empires;
        this.majorEmpires = this.Game.EnumerableMajorEmpires.ToArray();
        this.fogOfWarEmpires = this.majorEmpires;

        Game.Assert(this.empires != null && this.empires.Length > 0);

        this.LoadFogOfWar(archive);
        this.VisibilityRevision = 0;
    }

    /// <summary>
    /// Subscribes to each major empire's diplomatic ability changes. gameLoaded tells Releasing
    /// that these subscriptions exist and must be removed.
    /// </summary>
    public override IEnumerator LoadGame(Game game)
    {
        yield return base.LoadGame(game);
        foreach (var majorEmpire in this.majorEmpires)
        {
            var departmentOfForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
            Game.AssertNotNull(departmentOfForeignAffairs);
            departmentOfForeignAffairs.OnDiplomaticAbilityChanged += DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
        }
        this.gameLoaded = true;
    }

    /// <summary>
    /// Fog of war is always saved in the packed RGB24 layout.
    /// </summary>
    public override void Save(IArchiveJobData archiveJobData)
    {
        base.Save(archiveJobData);
        this.SaveFogOfWar(archiveJobData, FogOfWarSerializationTextureFormat.RGB24);
    }

    /// <summary>
    /// Adds the viewer even when its empire is null, which is only logged; in that case no refresh
    /// bits are added. The list does not check for duplicates.
    /// </summary>
    public void AddGameEntityWithVision(IGameEntityWithVision gameEntityWithVision)
    {
        this.gameEntitiesWithVision.Add(gameEntityWithVision);
        var empire = gameEntityWithVision.Empire;
        if (empire == null)
        {
            Diagnostics.LogWarning("Game entity {0} ({1}) implement IGameEntityWithVision but doesn't provide any empire.", gameEntityWithVision.GUID, gameEntityWithVision.ToString());
            return;
        }

        this.NeedRefreshBits |= empire.VisionSharingBits;
    }

    /// <summary>
    /// List.Remove drops the first matching entry. The empire's bits are flagged even when the
    /// viewer was not in the list.
    /// </summary>
    public void RemoveGameEntityWithVision(IGameEntityWithVision gameEntityWithVision)
    {
        this.gameEntitiesWithVision.Remove(gameEntityWithVision);
        var empire = gameEntityWithVision.Empire;
        if (empire == null)
        {
            Diagnostics.LogWarning("Game entity {0} ({1}) implement IGameEntityWithVision but doesn't provide any empire.", gameEntityWithVision.GUID, gameEntityWithVision.ToString());
            return;
        }

        this.NeedRefreshBits |= empire.VisionSharingBits;
    }

    /// <summary>
    /// Turns order posting on or off for ServerUpdate. RefreshVision also receives this flag
    /// through OnServerSeeEntity.
    /// </summary>
    void IVisibilityService.AllowSendOrders(bool allow)
    {
        this.canSendOrder = allow;
        Game.Log("IVisibilityService.AllowSendOrders({0})", allow);
    }

    /// <summary>
    /// Adds the requested bits and runs one Update right away. forceOrder sets the last send time
    /// to DateTime.MinValue, so the 0.5-second gap in ServerUpdate is already met.
    /// </summary>
    void IVisibilityService.ForceRefresh(long additionalRefreshBits, bool forceOrder)
    {
        this.NeedRefreshBits |= additionalRefreshBits;

        // ensure order is sent as soon as possible
        if (forceOrder)
            lastSendOrder = DateTime.MinValue;

        this.Update();
    }

    /// <summary>
    /// Posts the pending order immediately, ignoring both the send gap and canSendOrder. If no
    /// "server" controller exists, it logs an error and keeps the order.
    /// </summary>
    void IVisibilityService.ServerFlushUpdateOrder()
    {
        if (this.orderUpdateVisibility != null && this.orderUpdateVisibility.Operations.Count > 0)
        {
            var playerController = ((IPlayerControllerRepositoryControl)this.playerControllerRepositoryService).GetPlayerControllerById("server");
            if (playerController == null)
            {
                Game.LogError("IVisibilityService.ServerFlushUpdateOrder() has been called, but no server PlayerController is available.");
                return;
            }

            playerController.PostOrder(this.orderUpdateVisibility);
            this.orderUpdateVisibility = null;
            this.lastSendOrder = DateTime.Now;
        }
    }

    #endregion

    /// <summary>
    /// Removes the diplomacy subscriptions only when LoadGame ran, then the repository and end-turn
    /// subscriptions, and drops the empire arrays and entity lists. After this, Update returns at
    /// once until a galaxy is loaded again.
    /// </summary>
    protected override void Releasing()
    {
        if (this.gameLoaded
            && this.Game != null
            && this.Game.Empires != null)
        {
            foreach (var majorEmpire in this.Game.EnumerableMajorEmpires)
            {
                var departmentOfForeignAffairs = majorEmpire.GetAgency<DepartmentOfForeignAffairs>();
                Game.AssertNotNull(departmentOfForeignAffairs);
                departmentOfForeignAffairs.OnDiplomaticAbilityChanged -= DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged;
            }
        }
        base.Releasing();

        if (this.gameEntityRepositoryService != null)
        {
            this.gameEntityRepositoryService.GameEntityRepositoryChange -= this.GameEntityRepositoryService_GameEntityRepositoryChange;
        }
        if (this.playerControllerRepositoryService != null)
        {
            this.playerControllerRepositoryService.ActivePlayerControllerChange -= this.PlayerControllerRepositoryService_ActivePlayerControllerChange;
        }
        if (Services.GetService<IEndTurnService>() != null)
        {
            Services.GetService<IEndTurnService>().GameClientStateChange -= this.IEndTurnService_GameClientStateChange;
        }
        this.galaxy = null;
        this.empires = null;
        this.majorEmpires = null;
        this.fogOfWarEmpires = null;
        this.gameEntitiesWithVision.Clear();
        this.visibleEntities.Clear();
        this.entityVisibilities.Clear();
        this.fleets.Clear();
        this.gameEntityRepositoryService = null;

        this.gameLoaded = false;
        this.galaxyLoaded = false;
    }

    /// <summary>
    /// Does nothing before OnGalaxyLoaded. The host recomputes visibility first, then every
    /// instance, host included, applies dirty fog-of-war providers.
    /// </summary>
    private void Update()
    {
        if (!this.galaxyLoaded)
        {
            return;
        }

        if (this.isHosting)
        {
            this.ServerUpdate();
        }

        this.ClientUpdate();
    }

    /// <summary>
    /// Refreshes the fog only for viewers whose fog is both active and dirty. RefreshFogOfWar
    /// clears the dirty flag, so each movement is stamped once.
    /// </summary>
    private void ClientUpdate()
    {
        var gameEntities = this.gameEntitiesWithVision;
        int count = gameEntities.Count;
        for (int i = 0; i < count; i++)
        {
            var gameEntity = gameEntities[i];
            if (gameEntity.FogOfWarActive && gameEntity.FogOfWarDirty)
            {
                this.RefreshFogOfWar(gameEntity);
            }
        }
    }

    /// <summary>
    /// Scans dirty flags only when no refresh is already pending. A dirty viewer adds its empire's
    /// bits; a dirty visible entity has its flag cleared and forces a refresh for every empire. The
    /// order is posted only when it holds operations, canSendOrder is true, and more than
    /// deltaSendOrder has passed since the last post.
    /// </summary>
    private void ServerUpdate()
    {
        if (this.NeedRefreshBits == 0L)
        {
            var gameEntities = this.gameEntitiesWithVision;
            int count = gameEntities.Count;
            for (int i = 0; i < count; i++)
            {
                var gameEntity = gameEntities[i];
                var empire = gameEntity.Empire;
                if (empire == null)
                {
                    Diagnostics.LogError("IGameEntityWithVision '{0}' empire is null", gameEntity.ToString());
                    continue;
                }

                if (gameEntity.VisionActive && gameEntity.VisionDirty)
                {
                    this.NeedRefreshBits |= empire.VisionSharingBits;
                }
            }

            var visibleEntities = this.visibleEntities;
            count = visibleEntities.Count;
            for (int i = 0; i < count; i++)
            {
                var visibleEntity = visibleEntities[i];
                if (visibleEntity.VisibilityDirty)
                {
                    visibleEntity.VisibilityDirty = false;
                    this.NeedRefreshBits = ~0L;
                }
            }
        }

        if (this.orderUpdateVisibility == null)
        {
            this.orderUpdateVisibility = new OrderUpdateVisibility();
        }

        bool updateDone = false;
        if (this.NeedRefreshBits != 0L)
        {
            this.RefreshVisibility();
            updateDone = true;
        }

        // order can only be sent at a certain rate, so could wait until that timer passes to send it
        if (this.orderUpdateVisibility.Operations.Count > 0)
        {
            if (DateTime.Now - lastSendOrder > this.deltaSendOrder && this.canSendOrder)
            {
                var playerController = ((IPlayerControllerRepositoryControl)this.playerControllerRepositoryService).GetPlayerControllerById("server");
                playerController.PostOrder(this.orderUpdateVisibility);
                this.orderUpdateVisibility = null;
                this.lastSendOrder = DateTime.Now;
            }
        }

        // visibility update event
        if (updateDone && this.ServerVisibilityUpdated != null)
        {
            this.ServerVisibilityUpdated();
        }

        return;
    }

    /// <summary>
    /// One full host pass. It caches positions, opens each active visibility for the pending bits,
    /// lets every viewer mark what it sees, applies the hacking, traitor and fleet-sight rules,
    /// then closes each visibility into the pending order. Finally it bumps the revision and clears
    /// the bits.
    /// </summary>
    private void RefreshVisibility()
    {
        long needRefreshBits = this.NeedRefreshBits;
        Galaxy galaxy = this.Game.Galaxy;
        var entityVisibilities = this.entityVisibilities;
        int entityCount = entityVisibilities.Count;
        var gameEntitiesWithVision = this.gameEntitiesWithVision;
        int gameEntityCount = gameEntitiesWithVision.Count;
        var visibleEntities = this.visibleEntities;
        int visibleEntityCount = visibleEntities.Count;
        var entityPositions = this.entityPositions;
        // When there are more visible entities than the cache holds, this pass uses a local array
        // twice the needed size.
        if (entityPositions.Length < visibleEntityCount)
        {
            entityPositions = new Vector2[visibleEntityCount * 2];
        }
        for (int i = 0; i < visibleEntityCount; i++)
        {
            entityPositions[i] = visibleEntities[i].GalaxyPosition;
        }

        for (int i = 0; i < entityCount; i++)
        {
            var entityVisibility = entityVisibilities[i];
            // Missing visibility entries are filled lazily from the matching visible entity, which
            // relies on the two lists being index-aligned.
            if (entityVisibility == null)
            {
                entityVisibility = entityVisibilities[i] = visibleEntities[i].Visibility;
            }

            // Opening each active visibility with the pending bits has to happen before any viewer
            // sets layers, and the matching post-refresh at the end is what emits the changes.
            if (visibleEntities[i].VisibilityActive)
            {
                entityVisibility.ServerPreRefreshVisibility(needRefreshBits);
            }
        }

        for (int i = 0; i < gameEntityCount; i++)
        {
            this.RefreshVision(gameEntitiesWithVision[i], needRefreshBits, visibleEntities, entityPositions);
        }

        // Is there any hacking operation passing through a locked node?
        for (int i = 0; i < galaxy.GameNodes.Length; i++)
        {
            var gameNode = galaxy.GameNodes[i];
            for (int j = 0; j < gameNode.HackingOperationsPassingThrough.Count; j++)
            {
                var hackingOperation = gameNode.HackingOperationsPassingThrough[j];
                var hackingOperationEmpire = this.Game.Empires[hackingOperation.EmpireIndex];
                if (!gameNode.VisibilityActive)
                {
                    continue;
                }

                // A hacking operation lifts the node to Visible with sharing on. Docked entities
                // follow, except those with positive anti-vision strength, which stay hidden.
                if (gameNode.Visibility.ServerGetLayer(hackingOperationEmpire) >= EntityVisibility.Layer.Visible)
                {
                    continue;
                }

                // The hacking operation has revealed the node.
                gameNode.Visibility.ServerSetLayer(hackingOperationEmpire, hackingOperationEmpire.Index, EntityVisibility.Layer.Visible, true);
                for (int k = 0; k < gameNode.DockedEntities.Count; k++)
                {
                    var dockedEntity = gameNode.DockedEntities[k];
                    if (!dockedEntity.VisibilityActive)
                    {
                        continue;
                    }

                    if (dockedEntity.AntiVisionStrength > 0f)
                    {
                        continue;
                    }

                    if (dockedEntity.Visibility.ServerGetLayer(hackingOperationEmpire) >= EntityVisibility.Layer.Visible)
                    {
                        continue;
                    }

                    // The hacking operation has revealed the docked entity of the node.
                    dockedEntity.Visibility.ServerSetLayer(hackingOperationEmpire, hackingOperationEmpire.Index, EntityVisibility.Layer.Visible, true);
                }
            }

            // Some empires are traitors and can reveal a node, and its fleets if the blackout from the owner of the node is not active.
            var colonizedStarSystem = gameNode as StarSystemNode;
            // Traitors reveal a star system only while it is not blacked out. They lift the node
            // and its non-cloaked docked entities to Visible for the traitor's empire, as hacking
            // does.
            if (colonizedStarSystem != null
                && colonizedStarSystem.EmpiresWithTraitors.Count > 0
                && !colonizedStarSystem.IsBlackedOut)
            {
                for (int j = 0; j < colonizedStarSystem.EmpiresWithTraitors.Count; j++)
                {
                    var empire = colonizedStarSystem.EmpiresWithTraitors[j];
                    if (!gameNode.VisibilityActive)
                    {
                        continue;
                    }

                    if (gameNode.Visibility.ServerGetLayer(empire) >= EntityVisibility.Layer.Visible)
                    {
                        continue;
                    }

                    // The linked traitors has revealed the node.
                    gameNode.Visibility.ServerSetLayer(empire, empire.Index, EntityVisibility.Layer.Visible, true);
                    for (int k = 0; k < gameNode.DockedEntities.Count; k++)
                    {
                        var dockedEntity = gameNode.DockedEntities[k];
                        if (!dockedEntity.VisibilityActive)
                        {
                            continue;
                        }

                        if (dockedEntity.AntiVisionStrength > 0f)
                        {
                            continue;
                        }

                        if (dockedEntity.Visibility.ServerGetLayer(empire) >= EntityVisibility.Layer.Visible)
                        {
                            continue;
                        }

                        // The linked traitors have revealed the docked entity of the node.
                        dockedEntity.Visibility.ServerSetLayer(empire, empire.Index, EntityVisibility.Layer.Visible, true);
                    }
                }
            }
        }

        // Some empires are traitors and can reveal a fleet is moving through a lane.
        for (int i = 0; i < this.fleets.Count; i++)
        {
            var fleet = this.fleets[i];
            for (int j = 0; j < fleet.EmpiresWithTraitors.Count; j++)
            {
                var empire = fleet.EmpiresWithTraitors[j];
                if (!fleet.VisibilityActive)
                {
                    continue;
                }

                if (fleet.Visibility.ServerGetLayer(empire) >= EntityVisibility.Layer.Visible)
                {
                    continue;
                }

                // A traitor's empire sees the fleet as Visible. When the fleet sits on a valid
                // node, that node is only raised to Known, never lowered.
                fleet.Visibility.ServerSetLayer(empire, empire.Index, EntityVisibility.Layer.Visible, true);

                if (fleet.NodePosition.IsValid)
                {
                    var gameNode = galaxy.GameNodes[(int)fleet.NodePosition];
                    if (gameNode.VisibilityActive
                        && gameNode.Visibility.ServerGetLayer(empire) < EntityVisibility.Layer.Known)
                    {
                        gameNode.Visibility.ServerSetLayer(empire, empire.Index, EntityVisibility.Layer.Known, true);
                    }
                }
            }
        }

        // Empires equipped with special skill and diplomatic effect can see all announced or all reachable fleets.
        for (int i = 0; i < this.majorEmpires.Length; i++)
        {
            var empire = this.majorEmpires[i];
            // Empires with neither fleet-sight ability are skipped. For the others, their own
            // fleets, inactive fleets, cloaked fleets and fleets already Visible are skipped
            // below.
            if (empire == null || !empire.SeesAllFleets && !empire.SeesSomeEnemyFleets)
            {
                continue;
            }

            var allFleets = this.fleets;
            int allFleetCount = allFleets.Count;
            for (int j = 0; j < allFleetCount; j++)
            {
                var fleet = allFleets[j];
                Game.AssertNotNull(fleet.Empire);
                if (fleet.Empire == empire)
                {
                    continue;
                }

                if (!fleet.VisibilityActive)
                {
                    continue;
                }

                if (fleet.AntiVisionStrength > 0f)
                {
                    continue;
                }

                var visibility = fleet.Visibility;
                var position = fleet.Position;
                if (visibility.ServerGetLayer(empire) >= EntityVisibility.Layer.Visible)
                {
                    continue;
                }

                // Is the empire seeing only the fleets of empires with which she has a diplomatic effect?
                if (!empire.SeesAllFleets)
                {
                    var otherEmpire = fleet.Empire as MajorEmpire;
                    if (otherEmpire == null || !otherEmpire.FleetsCanBeSeenByEnemies)
                    {
                        continue;
                    }

                    var departmentOfForeignAffairs = empire.GetAgency<DepartmentOfForeignAffairs>();
                    Game.AssertNotNull(departmentOfForeignAffairs);
                    var diplomaticEmpire = departmentOfForeignAffairs.GetDiplomaticEmpireSimulationObject(otherEmpire.Index);
                    Game.AssertNotNull(diplomaticEmpire);
                    var seesAllFleetsProperty = diplomaticEmpire.GetPropertyValue(SimulationProperties.Diplomacy.SeesAllFleets);

                    // No diplomatic effect from the other empire.
                    if (seesAllFleetsProperty < 1f)
                    {
                        continue;
                    }

                    visibility.ServerSetLayer(empire, i, EntityVisibility.Layer.Visible, false);
                    if (position.IsInOrbit)
                    {
                        var targetedGameNode = fleet.GetGameNode();
                        Game.AssertNotNull(targetedGameNode);
                        if (targetedGameNode.VisibilityActive)
                        {
                            targetedGameNode.Visibility.ServerSetLayer(empire, i, EntityVisibility.Layer.Known, false);
                        }
                    }
                }
                else
                {
                    // Empire sees all the announced fleets
                    visibility.ServerSetLayer(empire, i, EntityVisibility.Layer.Marked, false);
                    if (position.IsInOrbit)
                    {
                        var targetedGameNode = fleet.GetGameNode();
                        Game.AssertNotNull(targetedGameNode);
                        if (targetedGameNode.VisibilityActive)
                        {
                            targetedGameNode.Visibility.ServerSetLayer(empire, i, EntityVisibility.Layer.Marked, false);
                            if (targetedGameNode.Exploration[empire] >= EntityExploration.State.Identified)
                            {
                                visibility.ServerSetLayer(empire, i, EntityVisibility.Layer.Visible, false);
                                targetedGameNode.Visibility.ServerSetLayer(empire, i, EntityVisibility.Layer.Visible, false);
                            }
                        }
                    }
                    else
                    {
                        Game.AssertNotNull(position.Movement);
                        var link = galaxy.GetLink(position.Movement.Start, position.Movement.Goal);
                        if (link != null && link.Exploration[empire] >= EntityExploration.State.Identified)
                        {
                            visibility.ServerSetLayer(empire, i, EntityVisibility.Layer.Visible, false);
                        }
                    }
                }
            }
        }

        // Post update if necessary
        for (int i = 0; i < entityCount; i++)
        {
            if (visibleEntities[i].VisibilityActive)
            {
                entityVisibilities[i].ServerPostRefreshVisibility(this.orderUpdateVisibility);
            }
        }

        // Useful for multiplayer renderers to refresh the qt
        this.VisibilityRevision++;
        // Clearing the bits lets the next ServerUpdate scan dirty flags again.
        this.NeedRefreshBits = 0L;
    }

    /// <summary>
    /// Marks, for one viewer, every visible entity within reach as seen by the viewer's empire.
    /// Returns early for inactive viewers and for viewers whose empire's bits are not in
    /// needRefreshBits.
    /// </summary>
    private void RefreshVision(IGameEntityWithVision gameEntityWithVision, long needRefreshBits, List<IVisibleEntity> visibleEntities, Vector2[] visibleEntitiesGalaxyPosition)
    {
        if (!gameEntityWithVision.VisionActive)
        {
            return;
        }

        var empire = gameEntityWithVision.Empire;
        View.AssertNotNull(empire);
        int empireIndex = empire.Index;

        if ((needRefreshBits & empire.VisionSharingBits) == 0L)
        {
            return;
        }

        // Cleared before the range check, so viewers with zero range also stop asking for
        // refreshes.
        gameEntityWithVision.VisionDirty = false;

        float visionRange = gameEntityWithVision.VisionRange;
        if (visionRange <= 0f)
        {
            return;
        }

        var position = gameEntityWithVision.GalaxyPosition;
        var movementGameEntityWithVision = gameEntityWithVision as IMovableGameEntityWithVision;
        bool move = false;
        Vector2 unit = Vector2.zero;
        Vector2 beginPosition = Vector2.zero;
        float norm = 0f;
        if (movementGameEntityWithVision != null)
        {
            var beginTargetPosition = movementGameEntityWithVision.PreviousGalaxyPosition;
            float dx = position.X - beginTargetPosition.X;
            float dy = position.Y - beginTargetPosition.Y;
            // norm is the squared length of the move since the last refresh. When it is nonzero,
            // distances below are measured to the swept segment rather than to the current point.
            norm = dx * dx + dy * dy;
            move = Math.Abs(norm) > float.Epsilon;
            if (move)
            {
                unit = new Vector2(dx, dy);
                beginPosition = new Vector2(beginTargetPosition.X, beginTargetPosition.Y);
            }
        }

        bool isColonizedStarSystemGhost = gameEntityWithVision is ColonizedStarSystem && ((ColonizedStarSystem)gameEntityWithVision).State == StarSystemState.Ghost;
        int visibleEntityCount = visibleEntities.Count;
        for (int i = 0; i < visibleEntityCount; i++)
        {
            var visibleEntity = visibleEntities[i];
            if (!visibleEntity.VisibilityActive)
            {
                continue;
            }

            var entityVisibility = visibleEntity.Visibility;
            float visibilityRadius;
            float currentDistance;
            // The viewer always sees itself: both values are 0, and the positive vision range
            // passes the strict comparison below.
            if (gameEntityWithVision == visibleEntity)
            {
                visibilityRadius = currentDistance = 0f;
            }
            else
            {
                // Ghost star systems on the same node see each other regardless of distance,
                // anti-vision or invisibility.
                if (isColonizedStarSystemGhost && visibleEntity is ColonizedStarSystem && ((ColonizedStarSystem)visibleEntity).State == StarSystemState.Ghost && ((ColonizedStarSystem)visibleEntity).NodePosition == ((ColonizedStarSystem)gameEntityWithVision).NodePosition)
                {
                    visibilityRadius = currentDistance = 0f;
                }
                else
                {
                    // Entities whose anti-vision beats this viewer's vision strength, or that are
                    // invisible to this empire, are skipped entirely.
                    if (gameEntityWithVision.VisionStrength < visibleEntity.AntiVisionStrength)
                    {
                        continue;
                    }
                    if (entityVisibility.IsInvisible(empireIndex))
                    {
                        continue;
                    }

                    // reducing dynamic allocations
                    var targetPosition = visibleEntitiesGalaxyPosition[i];

                    visibilityRadius = visibleEntity.VisibilityRadius;
                    if (move)
                    {
                        // Projects the target onto the move, clamped to its ends. A move from
                        // (0,0) to (10,0) with a target at (5,3) gives t = 50/100 = 0.5,
                        // projection (5,0), distance 3.
                        float t = Mathf.Clamp01(Vector2.Dot(targetPosition - beginPosition, unit) / norm);
                        Vector2 projectiveVector = beginPosition + t * unit;
                        currentDistance = Vector2.Distance(targetPosition, projectiveVector);
                    }
                    else
                    {
                        float dx = position.X - targetPosition.x;
                        float dy = position.Y - targetPosition.y;
                        currentDistance = (float)Math.Sqrt(dx * dx + dy * dy);
                    }
                }
            }
            // Seen when vision range plus the target's own radius exceeds the distance. Range 5
            // and radius 1 see a target at distance 5.9 but not at 6.
            if (visionRange + visibilityRadius > currentDistance)
            {
                gameEntityWithVision.OnServerSeeEntity(visibleEntity, this.canSendOrder);

                // The flag passed as the last argument is true when the viewer cannot share
                // vision, or when the seen entity belongs to the viewer's own empire.
                bool shareVisionToEmpire = !gameEntityWithVision.CanShareVision;

                if (!shareVisionToEmpire && gameEntityWithVision != visibleEntity && visibleEntity is IEmpireProvider)
                {
                    shareVisionToEmpire |= gameEntityWithVision.Empire == ((IEmpireProvider)visibleEntity).Empire;
                }

                // A system exposes its own node to its empire, and so does a fleet in orbit there; no
                // later viewer lowers that.
                ColonizedStarSystem viewingSystem = gameEntityWithVision as ColonizedStarSystem;
                Fleet viewingFleet = gameEntityWithVision as Fleet;
                bool exposed = (viewingSystem != null && viewingSystem.Node == visibleEntity) || (viewingFleet != null && viewingFleet.Position.IsInOrbit && visibleEntity is GameNode && ((GameNode)visibleEntity).NodePosition == viewingFleet.Position.NodePosition);
                EntityVisibility.Layer layer = exposed ? EntityVisibility.Layer.Exposed : EntityVisibility.Layer.Visible;
                // The chosen layer is only an upper candidate: when the empire already has a
                // higher layer, that layer is kept.
                if (entityVisibility.ServerGetLayer(empire) > layer)
                {
                    layer = entityVisibility.ServerGetLayer(empire);
                }
                entityVisibility.ServerSetLayer(empire, empireIndex, layer, shareVisionToEmpire);
            }
        }

        if (movementGameEntityWithVision != null)
        {
            // Saved after the loop, so the next refresh sweeps from where this one ended.
            movementGameEntityWithVision.PreviousGalaxyPosition = position;
        }
    }

    private void OnVisibilityRefreshed(Empire empire)
    {
        if (this.VisibilityRefreshed != null)
        {
            this.VisibilityRefreshed(this, new VisibilityRefreshedEventArgs(empire));
        }
    }

    /// <summary>
    /// Appends to both parallel lists together, and adds fleets to the fleet list as well.
    /// </summary>
    private void AddVisibleEntity(IVisibleEntity visibleEntity)
    {
        this.visibleEntities.Add(visibleEntity);
        this.entityVisibilities.Add(visibleEntity.Visibility);
        var fleet = visibleEntity as Fleet;
        if (fleet != null)
        {
            this.fleets.Add(fleet);
        }
    }

    /// <summary>
    /// Removes the same index from both parallel lists, keeping them aligned.
    /// </summary>
    private void RemoveVisibleEntity(IVisibleEntity visibleEntity)
    {
        int position = this.visibleEntities.IndexOf(visibleEntity);
        this.visibleEntities.RemoveAt(position);
        this.entityVisibilities.RemoveAt(position);
        var fleet = visibleEntity as Fleet;
        if (fleet != null)
        {
            this.fleets.Remove(fleet);
        }
    }

    /// <summary>
    /// On Add, the entity is looked up and registered as a viewer and/or a visible entity; a new
    /// visible entity forces a refresh for every empire. On Remove, only the first viewer and first
    /// visible entity with that GUID are removed.
    /// </summary>
    private void GameEntityRepositoryService_GameEntityRepositoryChange(object sender, GameEntityRepositoryChangeEventArgs e)
    {
        switch (e.Action)
        {
            case GameEntityRepositoryChangeAction.Add:
                {
                    IGameEntity gameEntity;
                    if (!this.gameEntityRepositoryService.TryGetValue((GameEntityGUID)e.GameEntityGuid, out gameEntity))
                    {
                        Game.LogError("Game entity {0} not found in repository.", e.GameEntityGuid);
                        break;
                    }

                    var gameEntityWithVision = gameEntity as IGameEntityWithVision;
                    if (gameEntityWithVision != null)
                    {
                        this.AddGameEntityWithVision(gameEntityWithVision);
                    }

                    var visibleEntity = gameEntity as IVisibleEntity;
                    if (visibleEntity != null)
                    {
                        this.AddVisibleEntity(visibleEntity);
                        this.NeedRefreshBits = ~0L;
                    }
                    break;
                }
            case GameEntityRepositoryChangeAction.Remove:
                {
                    for (int i = 0; i < this.gameEntitiesWithVision.Count; i++)
                    {
                        if (this.gameEntitiesWithVision[i].GUID == (GameEntityGUID)e.GameEntityGuid)
                        {
                            this.RemoveGameEntityWithVision(this.gameEntitiesWithVision[i]);
                            break;
                        }
                    }

                    for (int i = 0; i < this.visibleEntities.Count; i++)
                    {
                        if (this.visibleEntities[i].GUID == (GameEntityGUID)e.GameEntityGuid)
                        {
                            this.RemoveVisibleEntity(this.visibleEntities[i]);
                            this.NeedRefreshBits = ~0L;
                            break;
                        }
                    }
                    break;
                }
        }
    }

    private void PlayerControllerRepositoryService_ActivePlayerControllerChange(object sender, ActivePlayerControllerChangeEventArgs e)
    {
        // The newly active player's empire, and every empire it shares vision with, get
        // recomputed.
        this.NeedRefreshBits |= ((Empire)e.ActivePlayerController.Empire).VisionSharingBits;
    }

    /// <summary>
    /// Polls once per coroutine step until the end-turn service exists, then subscribes. Releasing
    /// removes the subscription.
    /// </summary>
    private IEnumerator WaitAndRefresh()
    {
        var endTurnService = Services.GetService<IEndTurnService>();
        while (endTurnService == null)
        {
            yield return null;
            endTurnService = Services.GetService<IEndTurnService>();
        }

        endTurnService.GameClientStateChange += this.IEndTurnService_GameClientStateChange;
    }

    private void IEndTurnService_GameClientStateChange(object sender, GameClientStateChangeEventArgs e)
    {
        // At each turn's main phase it requests a full refresh and allows orders to be sent: the
        // refresh's event docks the fleets made since the last one (the start's, a turn end's).
        if (e.GameClientStateType == typeof(GameClientState_Turn_Main))
        {
            this.NeedRefreshBits = ~0L;
            this.canSendOrder = true;
        }
    }

    /// <summary>
    /// Only vision-sharing changes matter. Add ORs in the other empire's bits. Any other action
    /// toggles them with exclusive-or, which clears bits that were set. Either way, every empire is
    /// recomputed.
    /// </summary>
    private void DepartmentOfForeignAffairs_OnDiplomaticAbilityChanged(object sender, DiplomaticAbilityChangeEventArgs e)
    {
        if (e.DiplomaticAbilityDefinition.Name != DiplomaticAbilityDefinition.Names.VisionSharing)
        {
            return;
        }

        if (e.Action == DiplomaticAbilityChangeEventArgs.ChangeAction.Add)
        {
            e.Empire.VisionSharingBits |= (e.EmpireWithWhichTheAbilityChanged.Bits);
        }
        else
        {
            e.Empire.VisionSharingBits ^= (e.EmpireWithWhichTheAbilityChanged.Bits);
        }

        this.NeedRefreshBits = AllRefreshBitsOn;
    }

    #region Debug / Gizmos

    /// <summary>
    /// Draws the galaxy bounds as a rectangle on the XZ plane at height 0, and only for the camera
    /// with the given name.
    /// </summary>
    private void OnDrawGizmos()
    {
        var camera = Camera.current;
        if (camera.name == "Default Camera")
        {
            float minx = this.GalaxyBounds.position.x;
            float miny = this.GalaxyBounds.position.y;
            float width = this.GalaxyBounds.width;
            float height = this.GalaxyBounds.height;
            UnityEngine.Gizmos.DrawLine(new UnityEngine.Vector3(minx, 0f, miny), new UnityEngine.Vector3(minx + width, 0f, miny));
            UnityEngine.Gizmos.DrawLine(new UnityEngine.Vector3(minx + width, 0f, miny), new UnityEngine.Vector3(minx + width, 0f, miny + height));
            UnityEngine.Gizmos.DrawLine(new UnityEngine.Vector3(minx + width, 0f, miny + height), new UnityEngine.Vector3(minx, 0f, miny + height));
            UnityEngine.Gizmos.DrawLine(new UnityEngine.Vector3(minx, 0f, miny + height), new UnityEngine.Vector3(minx, 0f, miny));
        }
    }

    #endregion
}
