/*
 * Keeps a grid of packed integer tile values, spread over child LumpData objects that each cover
 * LumpData.Columns × LumpData.Rows tiles and are indexed by lump coordinates in m_Lumps. Bit 0 of
 * a value marks the tile secure, bit 1 keeps civilians from teleporting onto it, and the bits from
 * BitShift upward hold an area ID. Editor brushes turn a tile coordinate into a lump index plus a
 * local offset, write m_BitData there, and rebuild the meshes of lumps whose m_Dirty flag is set.
 * Gameplay queries go from world position through WorldToTile and Get to flags or ID, then to the
 * CompoundArea registry. Lookups index lazily through Init, and the static instance is set by the
 * constructor and by Awake.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Networking;
using Random = UnityEngine.Random;

public class TileMap : MonoBehaviour
{
    /// <summary>
    /// Splits a tile value into flags below this bit and an area ID above it; for example ID 3 on a
    /// secure tile is (3 &lt;&lt; 16) | 1 = 196609.
    /// </summary>
    public const int BitShift = 16;

    /// <summary>
    /// Static instance returned by Get(); the constructor and Awake both overwrite it, so the most
    /// recently created or awakened map wins.
    /// </summary>
    [NonSerialized]
    static TileMap m_Inst;

    /// <summary>
    /// GetLumpData calls Init while this is false, so lookups made before Awake still see an
    /// indexed lump table.
    /// </summary>
    public bool m_Init = false;
    public bool m_DebugCoverGen = false;

    /// <summary>
    /// Start tile of the line preview that DrawGizmoLine draws when m_ShowLine is set.
    /// </summary>
    [HideInInspector]
    public int m_EditorLastX;
	[HideInInspector]
	public int m_EditorLastY;

    /// <summary>
    /// End tile of the line preview.
    /// </summary>
    [HideInInspector]
    public int m_EditorCurrentX;
	[HideInInspector]
	public int m_EditorCurrentY;

	[HideInInspector]
	public bool m_ShowLine = false;

    /// <summary>
    /// Diagonal brush mode: brush loops run one extra step on each axis and use rotated offsets
    /// instead of centred square offsets.
    /// </summary>
    public bool m_Diagonal = false;

    /// <summary>
    /// Area ID painted by the brush; Update shifts it into the upper bits of m_BitData.
    /// </summary>
    public int m_PaintingID = 0;

    [Tooltip("For Places we dont want civs to appear at when teleporting around their bubble like roads")]
    public bool m_NoCivTeleport = false;

    /// <summary>
    /// World-space brush centre used for the footprint gizmo and for the cover-generation debug
    /// bake.
    /// </summary>
    [HideInInspector]
    public Vector3 MarkerPosition;

    /// <summary>
    /// Count of lumps along z scanned by RefreshGrid and UpdateAlpha and used for the red bounds
    /// gizmo; lumps at indices outside 0..Rows-1 are not visited by those loops.
    /// </summary>
    [HideInInspector]
    public int Rows = 20;

    /// <summary>
    /// Count of lumps along x, with the same role as Rows.
    /// </summary>
    [HideInInspector]
    public int Columns = 20;

    /// <summary>
    /// World units per tile along x; WorldToTile divides by it and TileToWorld multiplies by it.
    /// </summary>
    [HideInInspector]
    public float TileWidth = 1.0f;

    [HideInInspector]
    public float TileHeight = 1.0f;

    [HideInInspector]
    public bool m_Hide = false;

    [HideInInspector]
    public bool m_Editing = false;

	[HideInInspector]
	GameObject[] m_MapData;

    /// <summary>
    /// Sets bit 0 of the painted value in Update.
    /// </summary>
    public bool m_Secure = true;

    [HideInInspector]
    public bool m_FloodFill = false;
    /// <summary>
    /// Registry from tile ID to area; created by the first RegisterCompoundArea, and
    /// GetCompoundArea reports an error and returns null before that.
    /// </summary>
    private Dictionary<ushort, CompoundArea> m_CompoundAreas;

    /// <summary>
    /// Starts at a value Update can never produce from the three toggles (those only give
    /// combinations of 0xFFFF0000, 1 and 2), so the first edit-mode Update always sees a change and
    /// rebuilds every mesh.
    /// </summary>
    private uint m_PrevMeshMask = 0x0FFFF000;
    /// <summary>
    /// Selects which bits of each tile value are passed to CreatePlaneMesh when lump meshes are
    /// built.
    /// </summary>
    uint m_MeshMask = 0x0FFFF000;

    /// <summary>
    /// Value the brush writes, rebuilt on every edit-mode Update; with secure on, no-civ off and
    /// painting ID 5 it is 1 | (5 &lt;&lt; 16) = 327681.
    /// </summary>
    [HideInInspector]
    public int m_BitData = 1;

    [HideInInspector]
    public static int m_RandomColorRandomiser = 127865519;

    /// <summary>
    /// Assigns the singleton as soon as the object is constructed, so Get() can return it before
    /// Awake has run.
    /// </summary>
    public TileMap()
    {
        m_Inst = this;
    }

	/// <summary>
	/// Brush width in tiles along x; the footprint is centred on the cursor tile.
	/// </summary>
	public int m_BrushSizeX = 1;
	/// <summary>
	/// Brush depth in tiles along z.
	/// </summary>
	public int m_BrushSizeZ = 1;

    /// <summary>
    /// Each toggle adds its bits to m_MeshMask in Update; changing one triggers a full mesh
    /// rebuild.
    /// </summary>
    public bool m_IncludeIDInMeshColour = true;
    public bool m_IncludeSecureInMeshColour = true;
    public bool m_IncludeNoCivInMeshColour = true;

    /// <summary>
    /// Pushed to the "_Alpha" property of each lump material by CreateGO and UpdateAlpha.
    /// </summary>
    [HideInInspector]
    public float m_Alpha = 0.5f;

    public static TileMap Get()
    {
        return m_Inst;
    }

    /// <summary>
    /// Lumps keyed by GetKey(lumpX, lumpZ); filled from child objects by Init and by CreateGO(int,
    /// int) when a write reaches an unpopulated lump.
    /// </summary>
    Dictionary<int, LumpData> m_Lumps = new Dictionary<int, LumpData>();

    /// <summary>
    /// Offsets both lump indices by 1024 so small negative indices become non-negative, and puts z
    /// in the upper 16 bits and x in the lower. For lump (-1, 2): (1026 &lt;&lt; 16) | 1023 =
    /// 67240959. Keys stay distinct while x + 1024 fits in 16 bits.
    /// </summary>
    private int GetKey(int x, int y)
    {
        int key = (((y+1024) << TileMap.BitShift) | (x + 1024));
        return key;
    }

    /// <summary>
    /// Last cursor tile handled by a brush method; OnDrawGizmosSelected turns it into a lump index
    /// to debug-draw.
    /// </summary>
    private int m_LastX;
    private int m_LastZ;

    /// <summary>
    /// Takes lump indices, not tile coordinates, and returns null when no lump is indexed under
    /// that key.
    /// </summary>
    private LumpData GetLumpData(int x, int y)
    {
        if (!m_Init)
        {
            Init();
        }

        int key = GetKey(x, y);
        if (m_Lumps.ContainsKey(key))
        {
            return m_Lumps[key];
        }

        return null;
    }

    /// <summary>
    /// Counts, per tile ID under each area's position, the compound areas that have no sub-area
    /// list, and hands the counts to every lump's mesh build through RebuildAll.
    /// </summary>
    public static void CheckCompoundAreas(TileMap t)
    {
        List<CompoundArea> ccd = new List<CompoundArea>(FindObjectsOfType<CompoundArea>());
        Dictionary<uint, int> compoundTable = new Dictionary<uint, int>();
        foreach (CompoundArea ca in ccd)
        {
            if (ca.m_Areas == null || ca.m_Areas.Count == 0)
            {
                uint id = t.GetTileID(ca.transform.position);

                if (compoundTable.ContainsKey(id))
                {
                    compoundTable[id]++;
                }
                else
                {
                    compoundTable.Add(id, 1);
                }
            }
        }
        t.RebuildAll(compoundTable);
    }

    /// <summary>
    /// Recomputes each child lump's index the same way Init does and only logs collisions; m_Lumps
    /// is left untouched.
    /// </summary>
    public static void CheckForDuplicateLumps(TileMap t)
    {
        Dictionary<int, LumpData> lumpTable = new Dictionary<int, LumpData>();
        LumpData[] lumps = t.GetComponentsInChildren<LumpData>();
        bool cleanExit = true;
        foreach (LumpData l in lumps)
        {
            int x;
            int z;

            Vector3 lp = l.transform.position;
            // Divides the world position by the tiles per lump and floors it, so a lump at x =
            // -0.5 * LumpData.Columns gets index -1 rather than 0.
            x = (int)(Math.Floor(lp.x / LumpData.Columns));
			z = (int)(Math.Floor(l.transform.position.z / LumpData.Rows));
            if (lumpTable.ContainsKey(t.GetKey(x,z)))
            {
                cleanExit = false;
                Debug.LogWarning("Merging lumps has found 2 for the same area... need to merge them somehow. Key: " + t.GetKey(x, z) + ", " + l.name, l.transform);
                Debug.LogWarning("Merging lump that already exists: " + lumpTable[t.GetKey(x, z)].name, lumpTable[t.GetKey(x, z)].transform);
            }
            else
            {
                lumpTable.Add(t.GetKey(x, z), l);
            }
        }
        if (cleanExit)
        {
            Debug.LogWarning("No dupes found! :D");
        }
    }
    
    /// <summary>
    /// Rebuilds the lump index from child LumpData components. When two children map to the same
    /// key, the first one found stays indexed and the other is only logged, so writes to that area
    /// never reach it.
    /// </summary>
    public void Init()
    {
        m_Init = true;
        m_Lumps.Clear();
        LumpData[] lumpData = GetComponentsInChildren<LumpData>();
        foreach (LumpData l in lumpData)
        {
            int x;
            int z;

            Vector3 lp = l.transform.position;
            x = (int)(Math.Floor(lp.x / LumpData.Columns));
            z = (int)(Math.Floor(l.transform.position.z / LumpData.Rows));

            if (m_Lumps.ContainsKey(GetKey(x, z)))
            {
                Debug.LogWarning("Merging lumps has found 2 for the same area... need to merge them somehow. Key: " + GetKey(x, z) + ", " + l.name, l.transform);
                Debug.LogWarning("Merging lump that already exists: " + m_Lumps[GetKey(x,z)].name, m_Lumps[GetKey(x, z)].transform);
            }
            else
            {
                m_Lumps.Add(GetKey(x, z), l);
            }
        }
    }

    /// <summary>
    /// Claims the singleton and indexes the existing child lumps before any other script queries
    /// the map at runtime.
    /// </summary>
    void Awake()
    {
        m_Inst = this;
        Debug.Log(" TileMap Awake " + GetInstanceID());

        Init();
    }

    public void GenerateIDs()
    {
        FloodFillTiles();
    }

    /// <summary>
    /// Tile coordinate queued by the flood fills.
    /// </summary>
    class CoOrd
    {
        public CoOrd(int _x, int _z)
        {
            x = _x;
            z = _z;
        }
        public int x;
        public int z;
    }

    /// <summary>
    /// Breadth-first fill from (_x, _z) that ORs _id into the ID bits of every reached tile that
    /// has no ID yet. A neighbour is queued only if it is secure (bit 0) and still has ID 0.
    /// Get(int, int) creates missing lumps, so the fill can add lumps as it spreads.
    /// </summary>
    void FloodFillTile(int _x, int _z, int _id)
    {
        int count = 0;
        Queue<CoOrd> q = new Queue<CoOrd>();
        q.Enqueue(new CoOrd(_x,_z));

        while (q.Count > 0)
        {
            CoOrd co = q.Dequeue();

            int val = Get(co.x, co.z);
            // A tile can be queued by two neighbours before it is processed; this check skips the
            // second visit once it has an ID.
            if (val >> TileMap.BitShift == 0)
            {
                count++;
                OrIn(co.x, co.z, _id << TileMap.BitShift);

                // If the OR left the ID at zero (for example when _id is 0), every neighbour would
                // still qualify forever; stopping here ends the fill after the first tile.
                int val2 = Get(co.x, co.z);
                if (val2 >> TileMap.BitShift == 0)
                {
                    break;
                }

                int v;
                v = Get(co.x + 1, co.z);
                if (((v & 1) != 0) && (v >> TileMap.BitShift) == 0)
                {
                    q.Enqueue(new CoOrd(co.x + 1, co.z));
                }
                v = Get(co.x - 1, co.z);
                if (((v & 1) != 0) && (v >> TileMap.BitShift) == 0)
                {
                    q.Enqueue(new CoOrd(co.x - 1, co.z));
                }
                v = Get(co.x, co.z + 1);
                if (((v & 1) != 0) && (v >> TileMap.BitShift) == 0)
                {
                    q.Enqueue(new CoOrd(co.x, co.z + 1));
                }
                v = Get(co.x, co.z - 1);
                if (((v & 1) != 0) && (v >> TileMap.BitShift) == 0)
                {
                    q.Enqueue(new CoOrd(co.x, co.z - 1));
                }
            }
        }
    }

    void FloodFillTiles()
    {
    }

    /// <summary>
    /// Breadth-first fill over 4-connected tiles whose whole value equals _maskOut, overwriting
    /// each one with _orIn through Set rather than ORing. The counter rises once per dequeue and
    /// once more per filled tile, so the loop stops after at most 300000 combined steps. If _orIn
    /// equals _maskOut, filled tiles keep matching and that cap is what ends the loop.
    /// </summary>
    public void FloodFillValue(int _x, int _z, int _orIn, int _maskOut)
    {
        Queue<CoOrd> q = new Queue<CoOrd>();

        q.Enqueue(new CoOrd(_x, _z));

        int id = 0;
        while (q.Count > 0 && id++ < 300000)
        {
            CoOrd co = q.Dequeue();

            int val = Get(co.x, co.z);
            if (val == _maskOut)
            {
                id++;
                Set(co.x, co.z, _orIn);

                if (val == _maskOut) q.Enqueue(new CoOrd(co.x + 1, co.z));
                if (val == _maskOut) q.Enqueue(new CoOrd(co.x - 1, co.z));
                if (val == _maskOut) q.Enqueue(new CoOrd(co.x, co.z + 1));
                if (val == _maskOut) q.Enqueue(new CoOrd(co.x, co.z - 1));
            }
        }

        // Rebuilds meshes of dirty lumps in the Columns × Rows range after the fill.
        RefreshGrid();
    }

    /// <summary>
    /// Re-indexes the children first so lumps added or removed in the hierarchy are picked up, then
    /// regenerates every mesh with the current mask; compounds is forwarded unchanged and is null
    /// unless CheckCompoundAreas supplies it.
    /// </summary>
    public void RebuildAll(Dictionary<uint, int> compounds = null)
    {
        Init();
        foreach (LumpData lump in m_Lumps.Values)
        {
            lump.CreatePlaneMesh(m_MeshMask, compounds);
        }
    }

	/// <summary>
	/// Destroys child lumps that report no data, then removes their keys from m_Lumps.
	/// </summary>
	public void EraseUnusedBlocks()
	{
		LumpData[] lumpData = GetComponentsInChildren<LumpData>();
		foreach(LumpData l in lumpData)
		{
			if(!l.HasData())
			{
				Debug.Log(" Delete no refed lump data " + l.name);
				DestroyImmediate(l.transform.gameObject);
			}
		}

		//clear up the lumps list too.
		List<int> keysToDelete = new List<int>();
		foreach(KeyValuePair<int, LumpData> pair in m_Lumps)
		{
			// A destroyed Unity object compares equal to null, so this finds the entries whose
			// lump was just destroyed above.
			if(pair.Value == null)
			{
				keysToDelete.Add(pair.Key);
			}
		}

		for(int i=0;i<keysToDelete.Count;i++)
		{
			m_Lumps.Remove( keysToDelete[i] );
		}
	}

    /// <summary>
    /// Edit-mode only; it returns at once while playing. Each call refreshes the mesh mask
    /// (rebuilding everything on a change), re-indexes if the table is empty, recomputes the paint
    /// value, rebuilds dirty lumps and applies m_Hide to every lump renderer.
    /// </summary>
    void Update()
    {
        if (Application.isPlaying)
        {
            return;
        }

        // With all three toggles on the mask is 0xFFFF0003: all ID bits plus the secure and no-civ
        // bits.
        m_MeshMask = 0u;
        if (m_IncludeIDInMeshColour)
        {
            m_MeshMask |= 0xFFFF0000;
        }
        if (m_IncludeSecureInMeshColour)
        {
            m_MeshMask |= 0x00000001;
        }
        if (m_IncludeNoCivInMeshColour)
        {
            m_MeshMask |= 0x00000002;
        }

        if (m_PrevMeshMask != m_MeshMask)
        {
            RebuildAll();
        }
        m_PrevMeshMask = m_MeshMask;
        
        // m_Lumps is a Dictionary, which Unity does not serialize, so after a script reload it
        // starts empty and is rebuilt here.
        if (m_Lumps.Count == 0)
        {
            Init();
        }

		m_BitData = 0;
        if(m_Secure)
            m_BitData |= 1;
        if(m_NoCivTeleport)
            m_BitData |= 2;

        // The painting ID goes above the flag bits, so the brush writes the ID and both flags in
        // one value.
        m_BitData |= m_PaintingID << TileMap.BitShift;

        foreach (LumpData lump in m_Lumps.Values)
        {
            if (lump.m_Dirty)
            {
                lump.CreatePlaneMesh(m_MeshMask);
            }
        }

        if (m_Hide)
        {
            foreach (LumpData lump in m_Lumps.Values)
            {
                    if (lump.transform.GetComponent<MeshRenderer>() != null)
                        lump.transform.GetComponent<MeshRenderer>().enabled = false;
            }
        }

        if (!m_Hide)
        {
            foreach (LumpData lump in m_Lumps.Values)
            {
                lump.transform.GetComponent<MeshRenderer>().enabled = true;
            }
        }
    }

    /// <summary>
    /// Creates a lump object with a renderer, mesh filter and LumpData, parents it under the map
    /// and gives it its own material.
    /// </summary>
    public LumpData CreateGO(Vector3 _tilePositionInLocalSpace)
    {
        GameObject lump = new GameObject();
        lump.AddComponent<MeshRenderer>();
		lump.AddComponent<MeshFilter>();
        lump.AddComponent<LumpData>();
  
        // The position is set before parenting, and assigning transform.parent keeps the world
        // position, so the lump ends up at the given coordinates in world space.
        lump.transform.position = _tilePositionInLocalSpace;
        lump.transform.localScale = new Vector3(1.0f,1.0f,1.0f);
        lump.transform.parent = this.transform;
        // Names the lump after its integer x and z coordinates, for example Tile_64_-32.
        lump.name = String.Format("Tile_{0}_{1}", (int)_tilePositionInLocalSpace.x, (int)_tilePositionInLocalSpace.z);

        // Each lump gets a new Material instance, so setting _Alpha on its sharedMaterial changes
        // only that lump.
        lump.GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Custom/TileMapShader"));
        lump.GetComponent<Renderer>().sharedMaterial.SetFloat("_Alpha", m_Alpha);

        return lump.GetComponent<LumpData>();
    }

    /// <summary>
    /// Draws a line of tile gizmos using Bresenham algorithm
    /// </summary>
    public void DrawGizmoLine(int x0, int y0, int x1, int y1)
    {
        Gizmos.color = Color.yellow;


        // Swapping axes for steep lines makes x the longer axis, so the loop places exactly one
        // tile per step along it with no gaps.
        bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

        int temp;
        if (steep)
        {
            temp = x0;
            x0 = y0;
            y0 = temp;
            temp = x1;
            x1 = y1;
            y1 = temp;
        }

        // Orders the endpoints so the loop always runs with increasing x; ystep carries the
        // direction along y.
        if (x0 > x1)
        {
            temp = x0;
            x0 = x1;
            x1 = temp;
            temp = y0;
            y0 = y1;
            y1 = temp;
        }

        int dx = x1 - x0;
        int dy = Math.Abs(y1 - y0);
        int error = dx / 2;

        int ystep = (y0 < y1) ? 1 : -1;
        int y_ = y0;

        for (int x_ = x0; x_ <= x1; ++x_)
        {
            // Maps the point back through the steep swap and shifts it by half a unit so the wire
            // cube sits on the tile rather than on its corner.
            Vector3 pp = TileToWorld(steep ? y_ : x_, steep ? x_ : y_) + Vector3.one * 0.5f;
            
            Gizmos.DrawWireCube(pp, new Vector3(TileWidth, 1, TileHeight));

            error -= dy;
            if (error < 0)
            {
                y_ += ystep;
                error += dx;
            };
        }
        RefreshGrid();
    }

    /// <summary>
    /// Runs Update so edit-mode refreshes also happen while the map is selected, optionally bakes
    /// cover at the marker for debugging, and while editing draws the nearby lump, the map bounds,
    /// the line preview and the brush footprint.
    /// </summary>
    void OnDrawGizmosSelected()
    {
        Update();
        if (m_DebugCoverGen)
        {
            // DEBUG COVER GENERATION
            Vector3 pp = MarkerPosition;
            CoverGen.Bake(Mathf.Floor(pp.x), Mathf.Floor(pp.z), 0.0f, null, true, 0.3f);
        }

        if (!m_Editing)
        {
            return;
        }


        for (int x = -1; x <= 1; x++)
        {
            for (int z = -1; z <= 1; z++)
            {
                // Floor division maps negative tiles to negative lumps; for example tile -1 falls
                // in lump -1.
                int bx = (int)(Math.Floor((double)m_LastX / LumpData.Columns));
                int bz = (int)(Math.Floor((double)m_LastZ / LumpData.Rows));
                if (GetLumpData(bx, bz) != null)
                {
                    GetLumpData(bx, bz).DebugDraw();
                }
            }
        }

        Gizmos.color = Color.red;
        // Outline of lumps 0..Columns-1 by 0..Rows-1 starting at the origin, centred at half its
        // extent.
        Gizmos.DrawWireCube(new Vector3((TileWidth * Columns * LumpData.Columns) * 0.5f, 1, (TileHeight * Rows * LumpData.Rows) * 0.5f), new Vector3(TileWidth * Columns * LumpData.Columns, 1, TileHeight * Rows * LumpData.Rows));

		if(m_ShowLine)
		{
			DrawGizmoLine(m_EditorLastX, m_EditorLastY, m_EditorCurrentX, m_EditorCurrentY);
		}

        Gizmos.color = Color.red;

        // Diagonal mode adds one extra step per axis; the same offset rules are repeated in
        // GetLumps, Set and Erase, so the gizmo matches the painted tiles.
        int empty = 0;
        if (m_Diagonal)
        {
            empty = 1;
        }
        for (int x = 0; x < m_BrushSizeX + empty; x++)
        {
            for (int z = 0; z < m_BrushSizeZ + empty; z++)
            {
                int offsetX;
                int offsetZ;

                if (m_Diagonal)
                {
                    // In diagonal mode the int casts truncate toward zero, so several loop steps
                    // can land on the same tile; with a brush of 1 all four steps give offset (0,
                    // 0).
                    offsetX = (int)((x - z) * 0.5f - (m_BrushSizeX * 0));          // diagonal offset code
                    offsetZ = (int)((z + x) * 0.5f - ((float)m_BrushSizeZ * 0.5f));  // diagonal offset code
                }
                else
                {
                    // Centres the brush on the cursor. For size 3 the offsets are round(-1.499),
                    // round(-0.499) and round(0.501), which give -1, 0 and 1. The 0.001 matters
                    // because Mathf.Round sends .5 to the even neighbour, which would turn -1.5
                    // into -2 and make the footprint uneven.
                    offsetX = (int)Mathf.Round(x - (float)m_BrushSizeX * 0.5f + 0.001f);
                    offsetZ = (int)Mathf.Round(z - (float)m_BrushSizeZ * 0.5f + 0.001f);
                }

                Gizmos.DrawWireCube(MarkerPosition + new Vector3(offsetX, 0, offsetZ), new Vector3(TileWidth, 1, TileHeight));
            }
        }
    }

    /// <summary>
    /// Collects the distinct lumps that the brush footprint at (x, z) touches, in first-touched
    /// order, and marks each one dirty so the next rebuild pass regenerates it. It also records the
    /// cursor tile.
    /// </summary>
    public LumpData[] GetLumps(int x, int z)
    {
        List<LumpData> ldl = new List<LumpData>();

        int empty = 0;
        if (m_Diagonal)
        {
            empty = 1;
        }

        for (int ox = 0; ox < m_BrushSizeX + empty; ox++)
        {
            for (int oz = 0; oz < m_BrushSizeZ + empty; oz++)
            {
                int offsetX;
                int offsetZ;

                if (m_Diagonal)
                {
                    offsetX = (int)((ox - oz) * 0.5f - (m_BrushSizeX * 0));          // diagonal offset code
                    offsetZ = (int)((oz + ox) * 0.5f - ((float)m_BrushSizeZ * 0.5f));  // diagonal offset code
                }
                else
                {
                    offsetX = (int)Mathf.Round(ox - (float)m_BrushSizeX * 0.5f + 0.001f);
                    offsetZ = (int)Mathf.Round(oz - (float)m_BrushSizeZ * 0.5f + 0.001f);
                }

                

                m_LastX = x;
                m_LastZ = z;

                int _mx = x + offsetX;
                int _mz = z + offsetZ;
                int bx = _mx / LumpData.Columns;
                int bz = _mz / LumpData.Rows;

				LumpData ld = GetLumpData(bx, bz);
                if (ld != null && !ldl.Contains(ld))
                {
                    ldl.Add(ld);
                    ld.m_Dirty = true;

                }
            }
        }

        LumpData[] ld2 = new LumpData[ldl.Count];
        for (int i = 0; i < ldl.Count; i++)
        {
            ld2[i] = ldl[i];
        }

        return ld2;
    }

    /// <summary>
    /// Uses the same line walk as DrawGizmoLine, but stamps the full brush at each point through
    /// Set(int, int), which also refreshes the grid each time.
    /// </summary>
    public void SetLine(int x0, int y0, int x1, int y1)
    {
        bool steep = Math.Abs(y1 - y0) > Math.Abs(x1 - x0);

        int temp;
        if (steep)
        {
            temp = x0;
            x0 = y0;
            y0 = temp;
            temp = x1;
            x1 = y1;
            y1 = temp;
        }

        if (x0 > x1)
        {
            temp = x0;
            x0 = x1;
            x1 = temp;
            temp = y0;
            y0 = y1;
            y1 = temp;
        }

        int dx = x1 - x0;
        int dy = Math.Abs(y1 - y0);
        int error = dx / 2;

        int ystep = (y0 < y1) ? 1 : -1;
        int y_ = y0;

        for (int x_ = x0; x_ <= x1; ++x_)
        {
            Set(steep ? y_ : x_, steep ? x_ : y_);

            error -= dy;
            if (error < 0)
            {
                y_ += ystep;
                error += dx;
            };
        }
        RefreshGrid();
    }

	/// <summary>
	/// Overwrites every tile in the brush footprint centred on (x, z) with m_BitData; unlike OrIn,
	/// existing flags and ID are replaced.
	/// </summary>
	public void Set(int x, int z)
	{
		int empty = 0;
		if (m_Diagonal)
		{
			empty = 1;
		}

		for(int ox = 0; ox < m_BrushSizeX + empty; ox++)
		{
			for(int oz = 0; oz < m_BrushSizeZ + empty; oz++)
			{
                int offsetX;
                int offsetZ;

                if (m_Diagonal)
                {
                    offsetX = (int)((ox - oz) * 0.5f - (m_BrushSizeX * 0));          // diagonal offset code
                    offsetZ = (int)((oz + ox) * 0.5f - ((float)m_BrushSizeZ * 0.5f));  // diagonal offset code
                }
                else
                {
                    offsetX = (int)Mathf.Round(ox - (float)m_BrushSizeX * 0.5f + 0.001f);
                    offsetZ = (int)Mathf.Round(oz - (float)m_BrushSizeZ * 0.5f + 0.001f);
                }
                

				m_LastX = x;
				m_LastZ = z;

				Set(x + offsetX, z + offsetZ, m_BitData);
			}
		}
		RefreshGrid();
	}
    /// <summary>
    /// Regenerates the meshes of dirty lumps with indices in 0..Columns-1 and 0..Rows-1; dirty
    /// lumps outside that range are rebuilt by Update's pass over every lump instead.
    /// </summary>
    public void RefreshGrid()
    {
        for (int x = 0; x < Columns; x++)
        {
            for (int z = 0; z < Rows; z++)
            {
                if (GetLumpData(x, z) != null && GetLumpData(x, z).m_Dirty)
                {
                    GetLumpData(x, z).CreatePlaneMesh(m_MeshMask);
                }
            }
        }
    }

    /// <summary>
    /// Pushes m_Alpha to lumps in the Columns × Rows range, creating the material first when a lump
    /// has none.
    /// </summary>
    public void UpdateAlpha()
    {
        for (int x = 0; x < Columns; x++)
        {
            for (int z = 0; z < Rows; z++)
            {
                if (GetLumpData(x, z) != null)
                {
                    if(GetLumpData(x, z).GetComponent<Renderer>() != null)
                    {
                        if(GetLumpData(x, z).GetComponent<Renderer>().sharedMaterial == null)
                        {
                            GetLumpData(x, z).GetComponent<Renderer>().sharedMaterial = new Material(Shader.Find("Custom/TileMapShader"));
                        }

                        GetLumpData(x, z).GetComponent<Renderer>().sharedMaterial.SetFloat("_Alpha", m_Alpha);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Unpopulated tiles read as 0, so their ID is 0.
    /// </summary>
    public ushort GetTileID(Vector3 pos)
    {
        Vector2 tilePos = WorldToTile(pos);
        return GetTileID(tilePos);
    }

    public ushort GetTileID(Vector2 tilePos)
    {
        int val = Get(tilePos);
        return (ushort)(val >> TileMap.BitShift);
    }

	/// <summary>
	/// Pulls the ID out of a packed value; 196609 gives 3.
	/// </summary>
	public ushort GetTileID(int tileVal)
	{
		return (ushort)(tileVal >> TileMap.BitShift);
	}
    public bool IsTileSecure(Vector3 worldPos)
    {
        Vector2 tilePos = WorldToTile(worldPos);
        return IsTileSecure(tilePos);
    }
    /// <summary>
    /// Secure when bit 0 is set.
    /// </summary>
    public bool IsTileSecure(Vector2 tilePos)
    {
        return (Get(tilePos) & 1) > 0;
    }
    public bool IsTileForCivs(Vector3 worldPos)
    {
        Vector2 tilePos = WorldToTile(worldPos);
        return IsTileForCivs(tilePos);
    }
    /// <summary>
    /// True when bit 1 is clear, which includes tiles in lumps that don't exist.
    /// </summary>
    public bool IsTileForCivs(Vector2 tilePos)
    {
        return (Get(tilePos) & 2) == 0;
    }

    /// <summary>
    /// ID 0 resolves to the global compound inside GetCompoundArea, so NONE comes back only for
    /// unregistered non-zero IDs.
    /// </summary>
    public District GetDistrict(Vector2 tilePos)
    {
        CompoundArea ca = GetCompoundArea(GetTileID(tilePos));

        if (ca == null)
        {
            return District.NONE;
        }

        return ca.GetDistrict();
    }
    /// <summary>
    /// Returns the low four flag bits, including bits 0 and 1; a value of 0x30003 gives 3.
    /// </summary>
    public int GetSecurity(Vector3 pos)
    {
        Vector2 tilePos = WorldToTile(pos);
        return Get(tilePos) & 0xF;
    }
	public int Get(Vector3 pos)
	{
		Vector2 tilePos = WorldToTile(pos);
		return Get(tilePos);
	}

    /// <summary>
    /// Floors tile coordinates into a lump index, so negative tiles map to negative lumps.
    /// </summary>
    public LumpData GetLumpData(Vector2 pos)
    {
        int x;
        int y;

        x = (int)Math.Floor((pos.x) / LumpData.Columns);
        y = (int)Math.Floor((pos.y) / LumpData.Rows);

        return GetLumpData(x, y);
    }

    /// <summary>
    /// Read-only lookup that returns 0 when the lump is missing. Floor division keeps negative
    /// tiles consistent: with C tiles per lump, tile x = -1 is in lump -1 at local column -1 - (-C)
    /// = C - 1.
    /// </summary>
    public int Get(Vector2 pos)
    {

        int x;
        int y;
        x = (int)Math.Floor((pos.x) / LumpData.Columns);
        y = (int)Math.Floor((pos.y) / LumpData.Rows);

        int ux = (int)(pos.x - (x * LumpData.Columns));
        int uy = (int)(pos.y - (y * LumpData.Rows));

        LumpData ld = GetLumpData(x, y);
		if (ld == null)
		{
			return 0;
		}

        return ld.Get(ux, uy);
    }

    /// <summary>
    /// Unlike the Vector2 overload, this reads through a lump it creates when missing, so a read at
    /// unpainted coordinates adds a child object.
    /// </summary>
    public int Get(int _mx, int _mz)
    {
        int x;
        int y;
        x = (int)Math.Floor((float)_mx / LumpData.Columns);
        y = (int)Math.Floor((float)_mz / LumpData.Rows);

        int ux = (int)(((float)_mx) - ((float)x * LumpData.Columns));
        int uy = (int)(((float)_mz) - ((float)y * LumpData.Rows));

        LumpData ld = GetLumpData(x, y);
        if (ld == null)
        {
            ld = CreateGO(x, y);
        }

        return ld.Get(ux, uy);
    }

    /// <summary>
    /// Creates the lump if needed, then ORs the bits into the existing value.
    /// </summary>
    public void OrIn(int _mx, int _mz, int _data)
    {
        int x;
        int y;
        x = (int)Math.Floor((float)_mx / LumpData.Columns);
        y = (int)Math.Floor((float)_mz / LumpData.Rows);

        int ux = (int)(((float)_mx) - ((float)x * LumpData.Columns));
        int uy = (int)(((float)_mz) - ((float)y * LumpData.Rows));

        if (GetLumpData(x, y) == null)
        {
            CreateGO(x, y);
        }

        GetLumpData(x, y).OrIn(ux, uy, _data);
    }

	/// <summary>
	/// Creates the lump if needed, then overwrites the whole tile value.
	/// </summary>
	public void Set(int _mx, int _mz, int _data)
    {
        int x;
		int y;
        x = (int)Math.Floor((float)_mx / LumpData.Columns);
        y = (int)Math.Floor((float)_mz / LumpData.Rows);

        int ux = (int)(((float)_mx) - ((float)x * LumpData.Columns));
        int uy = (int)(((float)_mz) - ((float)y * LumpData.Rows));			

		if(GetLumpData(x,y) == null)
		{
			CreateGO(x,y);
		}

		GetLumpData(x, y).Set(ux, uy, _data);
	}

	/// <summary>
	/// Does nothing when the lump doesn't exist; otherwise passes the local tile and _data to the
	/// lump's Erase.
	/// </summary>
	public void MaskOut(int _mx, int _mz, int _data)
	{
		int x;
		int y;
		x = (int)Math.Floor((float)_mx / LumpData.Columns);
		y = (int)Math.Floor((float)_mz / LumpData.Rows);
		
		int ux = (int)( ((float)_mx) - ((float)x*LumpData.Columns) );
		int uy = (int)( ((float)_mz) - ((float)y*LumpData.Rows) );	
		
		if(GetLumpData(x,y) == null)
		{
			return;
		}
		
		GetLumpData(x, y).Erase(ux, uy, _data);
		
	}
	/// <summary>
	/// Covers a (2 × size + 1)-tile square around (x, z), ORs m_BitData into each tile using
	/// integer division and % for lump and local coordinates, then rebuilds dirty lumps in the grid
	/// range.
	/// </summary>
	public void SetOld(int x, int z)
    {

        for (int ox = -m_BrushSizeX; ox <= m_BrushSizeX; ox++)
        {
            for (int oz = -m_BrushSizeZ; oz <= m_BrushSizeZ; oz++)
            {
                m_LastX = x;
                m_LastZ = z;

				int _mx = x + ox;
				int _mz = z + oz;
                int bx = _mx / LumpData.Columns;
                int bz = _mz / LumpData.Rows;
    
                if (GetLumpData(bx, bz) == null)
                {
                    CreateGO(bx, bz);
                }

				GetLumpData(bx, bz).OrIn(_mx % LumpData.Columns, _mz % LumpData.Rows , m_BitData);
            }
        }

        for (int x_ = 0; x_ < Columns; x_++)
        {
            for (int z_ = 0; z_ < Rows; z_++)
            {
                if (GetLumpData(x_, z_) != null && GetLumpData(x_, z_).m_Dirty)
                {
                    GetLumpData(x_, z_).CreatePlaneMesh(m_MeshMask);
                }
            }
        }
    }

	/// <summary>
	/// Writes 0 over the brush footprint, clearing flags and ID, then rebuilds every dirty lump in
	/// m_Lumps rather than only those in the Columns × Rows range.
	/// </summary>
	public void Erase(int x, int z)
	{
        int empty = 0;

        if (m_Diagonal)
        {
            empty = 1;
        }

		for(int ox = 0; ox < m_BrushSizeX + empty; ox++)
		{
			for(int oz = 0; oz < m_BrushSizeZ + empty; oz++)
			{
                int offsetX;
                int offsetZ;

                if (m_Diagonal)
                {
                    offsetX = (int)((ox - oz) * 0.5f - (m_BrushSizeX * 0));          // diagonal offset code
                    offsetZ = (int)((oz + ox) * 0.5f - ((float)m_BrushSizeZ * 0.5f));  // diagonal offset code
                }
                else
                {
                    offsetX = (int)Mathf.Round(ox - (float)m_BrushSizeX * 0.5f + 0.001f);
                    offsetZ = (int)Mathf.Round(oz - (float)m_BrushSizeZ * 0.5f + 0.001f);
                }
				m_LastX = x;
				m_LastZ = z;
				Set(x + offsetX, z + offsetZ, 0);
			}
		}

		foreach (LumpData lump in m_Lumps.Values)
		{
			if (lump.m_Dirty)
			{
				lump.CreatePlaneMesh(m_MeshMask);
			}
		}
	}



    /// <summary>
    /// Places lump (_x, _z) at _x × tiles-per-lump × TileWidth in x and the matching z, creates and
    /// indexes it only when absent, and returns whatever is indexed under that key.
    /// </summary>
    private LumpData CreateGO(int _x, int _z)
    {
        Vector3 tilePosInLocalSpace = new Vector3(_x * LumpData.Columns * TileWidth, 0, _z * LumpData.Rows * TileHeight);

        if (GetLumpData(_x, _z) == null)
        {
            LumpData ld = CreateGO(tilePosInLocalSpace);
            m_Lumps.Add(GetKey(_x, _z), ld);
        }
        return GetLumpData(_x, _z);
    }

    void OnDisable()
    {

    }
    
    /// <summary>
    /// Conversion of Device -> Tile space. Does not restrict to array bounds.
    /// MAKE SURE YOU DO THE BOUNDS CHECK YOURSELF!!
    /// </summary>
    public Vector2 WorldToTile(Vector3 _world)
    {
        Vector3 localPos = _world;
        Vector3 tilespace = new Vector3(localPos.x / TileWidth, 0, localPos.z / TileHeight);

        //round the numbers
        tilespace = new Vector3((int)Math.Round(tilespace.x, 5, MidpointRounding.ToEven), 0, (int)Math.Round(tilespace.z, 5, MidpointRounding.ToEven));
        int x = (int)tilespace.x;
        int z = (int)tilespace.z;

        return new Vector2(x, z);
    }

    /// <summary>
    /// Tile space to display world.
    /// Note -- No bounds checking!!!  
    /// </summary>
    public Vector3 TileToWorld(int _x, int _z)
    {
        Vector3 tp = new Vector3(); //tile position
        tp.x = _x * TileWidth;
        tp.y = 0;
        tp.z = _z * TileHeight;

        return tp;
    }

    public void Start()
    {
        Debug.Log(" TileMap Start " + GetInstanceID());
    }

    /// <summary>
    /// Shuffles the caller's list in place, then tries one random point per bubble centre at the
    /// radius, or at a random 5.._radius when _randomRadius is set. A point is accepted if its tile
    /// flags allow it, it isn't too close to another bubble, its area is under-populated, no
    /// scenery is below it, and it snaps to ground on the nav mesh. It returns that point and sets
    /// _success; otherwise it returns zero with _success false, and _interactPosOut keeps the last
    /// candidate's value.
    /// </summary>
    public Vector3 FindTeleport(List<Vector3> _bubbleMids, float _radius, out bool _success, bool _randomRadius, out Vector3 _interactPosOut)
    {
        _interactPosOut = Vector3.zero;

        Utils.Shuffle(_bubbleMids);

        foreach (Vector3 pp in _bubbleMids)
        {
            float a = Random.Range(0.0f, Mathf.PI * 2.0f);
            float ratiusType = _radius;
            if(_randomRadius)
            {
                ratiusType = Random.Range(5.0f, _radius);
            }

			Vector3 directionVector = new Vector3(Mathf.Cos(a), 0, -Mathf.Sin(a));
			// The interaction point lies on the same ray, 5 units further out than the candidate.
			_interactPosOut = (directionVector * (ratiusType + 5.0f)) + pp;

            directionVector = (directionVector * ratiusType) + pp;
            Vector2 posInTileSpace = WorldToTile(directionVector); //convert to tile pos
			int tileID = Get(posInTileSpace);

			//must not be secure.
			if ((tileID & 1) == 0 && tileID != 0 && (tileID & 2) == 0)
            {
                bool isTooCloseToGoal = false;
                if(!_randomRadius)
                {
                    foreach (Vector3 gg2 in _bubbleMids)
                    {
                        if (gg2 == pp)
                            continue; //don't compare to bubble we started at.

                        Vector3 postPos = directionVector - gg2;
                        postPos.y = 0;

                        // This distance check applies only with a fixed radius; a candidate within
                        // _radius - 5 of any other bubble centre is rejected.
                        if (postPos.magnitude < _radius - 5.0f) // note - lower value -- more bubbles.
                        {
                            isTooCloseToGoal = true;
                            break;
                        }
                    }
                }
                if (!isTooCloseToGoal)
                {
					// tileID here is the full packed value, so the int overload of GetTileID
					// extracts the area ID from it.
					CompoundArea ca = GetCompoundArea(GetTileID(tileID));

					if(ca == null ||
						ca.m_PopulationDensity == 0.0f)
					{
						continue;
					}
					else if(!AIWorld.Get().IsUnderPopulated(directionVector, ca.m_PopulationDensity))
					{
						continue;
					}

                    // The ray starts 300 units above the candidate and runs 600 units down, so it
                    // covers terrain within 300 units above or below it.
                    Ray ray = new Ray(directionVector + Vector3.up * 300.0f, Vector3.down);
                    RaycastHit rh;
                    if (Physics.Raycast(ray, out rh, 600.0f, AIWorld.m_SceneryMask))
					{
						if(DebugOptions.ms_DebugEnabled && VelleZo.ms_DebugLevel == 39)
						{
							VelleZo.DrawLineP(directionVector, directionVector + Vector3.up * 100.0f, Color.magenta, DebugLineType.TeleportBubble);
						}

                        continue; //no scenery points allowed.
                    }
					
                    if (Physics.Raycast(ray, out rh, 600.0f, AIWorld.m_GroundMask))
                    {
                        //check if we are close to the mesh, and then move it into the mesh
                        NavMeshHit nmh;
                        if (NavMesh.SamplePosition(rh.point, out nmh, 10.0f, 65535))
                        {
                            // Casts again from just above the nav-mesh point so the returned
                            // position sits on ground geometry, lifted by 0.1.
                            ray = new Ray(nmh.position + Vector3.up * 10.0f, Vector3.down);

                            if (Physics.Raycast(ray, out rh, 20.0f, AIWorld.m_GroundMask))
                            {
                                Vector3 vv = rh.point;

                                vv += Vector3.up * 0.1f;

								if(DebugOptions.ms_DebugEnabled && VelleZo.ms_DebugLevel == 39)
								{
                                    VelleZo.DrawLineP(vv, vv + Vector3.up * 100.0f, Color.green, DebugLineType.TeleportBubble, 1000);
									VelleZo.DrawSphereP(vv, 0.5f, Color.cyan, DebugLineType.TeleportBubble, 1000);
								}

                                _success = true;
                                return vv;
                            }
                        }
                    }
				}
				else
				{
					continue;
				}
			}

			// Reached when a candidate fails the flag check or finds no ground or nav mesh; it
			// draws the rejected point in red.
			if(DebugOptions.ms_DebugEnabled && VelleZo.ms_DebugLevel == 39)
			{
				VelleZo.DrawLineP(directionVector, directionVector + Vector3.up * 100.0f, Color.red, DebugLineType.TeleportBubble);
			}
        }
        _success = false;
        return Vector3.zero;
    }

    /// <summary>
    /// Finds the nearest tile by square ring inside 0..999 whose value shares any bit with _flags,
    /// and writes its coordinates out. Ring d scans rows y-d and y+d from x-d to x+d, then columns
    /// x-d and x+d for the rows between. For start (10,10), d = 1 visits all eight neighbours.
    /// Rings run from 0 to _maxDistance-1, and (0, 0) with false means nothing was found.
    /// </summary>
    public bool searchSpiral(int _x, int _y, int _maxDistance, int _flags, out int _rx, out int _ry)
    {
        int _searchValue = 0;
        int x = _x;
        int y = _y;

        //does the point have the vale

        if (y >= 0 && y < 1000 && x >= 0 && x < 1000 && (Get(x, y) & _flags) != _searchValue)
        {
            _rx = x;
            _ry = y;
            return true;
        }

        for (int d = 0; d < _maxDistance; d++)
        {
            // A row pair is scanned only when both rows y-d and y+d are in range, so near the map
            // edge those rows are skipped entirely rather than scanned on one side only.
            if (y - d >= 0 && y - d < 1000 && y + d >= 0 && y + d < 1000)
            {
                int minX = Mathf.Clamp(x - d, 0, 999);
                int maxX = Mathf.Clamp(x + d + 1, 0, 999);

                for (int i = minX; i < maxX; i++)
                {
                    if ((Get(i, (y - d)) & _flags) != _searchValue)
                    {
                        _rx = i;
                        _ry = (y - d);
                        return true;
                    }

                    if ((Get(i, (y + d)) & _flags) != _searchValue)
                    {
                        _rx = i;
                        _ry = (y + d);
                        return true;
                    }
                }
            }

            if (x - d >= 0 && x - d < 1000 && x + d >= 0 && x + d < 1000)
            {
                int minY = Mathf.Clamp(y - d + 1, 0, 999);
                int maxY = Mathf.Clamp(y + d, 0, 999);

                for (int i = minY; i < maxY; i++)
                {
                    if ((Get((x - d), i) & _flags) != _searchValue)
                    {
                        _rx = (x - d);
                        _ry = i;
                        return true;
                    }

                    if ((Get((x + d), i) & _flags) != _searchValue)
                    {
                        _rx = (x + d);
                        _ry = i;
                        return true;
                    }
                }
            }
        }
        _rx = 0;
        _ry = 0;
        return false;
    }

    /// <summary>
    /// Compares only the ID bits; 0x30001 and 0x30002 match because both carry ID 3.
    /// </summary>
    public bool CompareID(int flags1, int flags2)
    {
        return ((flags1 >> TileMap.BitShift) == (flags2 >> TileMap.BitShift));
    }

    /// <summary>
    /// Collects every ID present in any indexed lump, then returns the first of _start.._start+199
    /// not in use, or _start itself when all 200 are taken. Only the dictionary keys matter; the
    /// stored value is ignored.
    /// </summary>
    public int GetUniqueID(int _start)
    {
        Dictionary<int, int> ids = new Dictionary<int, int>();

        foreach (LumpData ld in m_Lumps.Values)
        {
            for (int x = 0; x < LumpData.Columns; x++)
            {
                for (int z = 0; z < LumpData.Rows; z++)
                {
                    int d = ld.Get(x, z) >> TileMap.BitShift;
                    ids[d] = 99;
                }
            }
        }

        for (int i = 0; i < 200; i++)
        {
            if (!ids.ContainsKey(_start + i))
            {
                return i + _start;
            }
        }
        return _start;

    }

    /// <summary>
    /// The area's ID is the tile ID under its transform. A second area on the same ID is logged and
    /// not stored, but its ID is still returned, so both areas hold the same ID.
    /// </summary>
    public ushort RegisterCompoundArea(CompoundArea ca)
    {
        if (m_CompoundAreas == null)
        {
            m_CompoundAreas = new Dictionary<ushort, CompoundArea>();
        }

        ushort id = GetTileID(ca.transform.position);

        if (m_CompoundAreas.ContainsKey(id))
        {
            Debug.LogError("Registering area that has already been regestered. " + id + " " + ca.name, ca.gameObject);
            Debug.LogError(" previously registered with compound " + m_CompoundAreas[id].name, m_CompoundAreas[id].gameObject);
        }
        else
        {
            m_CompoundAreas.Add(id, ca);
        }

        return id;
    }

    public void ReleaseCompoundArea(ushort id)
    {
        Debug.Log("Releasing area to TileMap " + id);
        m_CompoundAreas.Remove(id);
    }

    public CompoundArea GetCompoundArea(Vector3 worldPos)
    {
        return GetCompoundArea(GetTileID(worldPos));
    }

    /// <summary>
    /// An unregistered ID 0 falls back to the global compound from Manager, so unpainted or ID-less
    /// tiles still resolve to an area.
    /// </summary>
    public CompoundArea GetCompoundArea(ushort id)
    {
        if (m_CompoundAreas == null)
        {
            Debug.LogError("GetCompoundArea() before init! ");
            return null;
        }

        if (m_CompoundAreas.ContainsKey(id))
        {
            return m_CompoundAreas[id];
        }
        else
        {
            if (id == 0)
            {
                return Manager.GetGlobalCompound();
            }

            return null;
        }
    }

    /// <summary>
    /// Checks the entity's apparent group at its own position against its patrol list.
    /// </summary>
    public bool IsTrespassing(AIEntity aie, out GroupID _areaOwner)
    {
        return IsTrespassing(aie.m_UID.m_GroupLooksLike, aie.transform.position, aie.m_PatrolAreaIDs, out _areaOwner);
    }

	/// <summary>
	/// True when the tile ID at pos appears in the list; a null list gives false.
	/// </summary>
	public bool IsIDInList(Vector3 pos, List<uint> patrolAreaIDs)
	{
		ushort id = GetTileID(pos);
		if (patrolAreaIDs != null)
		{
			for (int i = 0; i < patrolAreaIDs.Count; i++)
			{
				if (patrolAreaIDs[i] == id)
				{
					return true;
				}
			}
		}

		return false;
	}

	/// <summary>
	/// Only secure tiles can be trespassed. Being on the patrol list or allied with the area's
	/// group clears the entity. A secure tile with no resolvable area is logged once and counts as
	/// trespassing, and _areaOwner stays Unknown unless an area is found.
	/// </summary>
	public bool IsTrespassing(GroupID group, Vector3 pos, List<uint> patrolAreaIDs, out GroupID _areaOwner)
    {
        _areaOwner = GroupID.Unknown;
		if(IsTileSecure(pos))
		{
			ushort id = GetTileID(pos);

			if (patrolAreaIDs != null)
			{
				for(int i=0;i<patrolAreaIDs.Count;i++)
				{
					if(patrolAreaIDs[i] == id)
						return false;
				}
			}

			CompoundArea ca = GetCompoundArea(id);

			if (ca != null)
			{
				_areaOwner = ca.GetGroup();
				if (FactionManager.Get().IsAlly(group, ca.GetGroup()))
				{
					return false;
				}
			}
			else
			{
                VelleZo.LogErrorOnce("Tile area " + id + " is secure but has not been assigned a compound area at " +
                    pos, null);
			}

			return true;
		}

		return false;
    }

    /// <summary>
    /// Returns None for unregistered IDs with no global-compound fallback, and expects the registry
    /// to exist already because it reads m_CompoundAreas directly.
    /// </summary>
    public GroupID GetGroup(Vector3 worldPos)
    {
        ushort id = GetTileID(worldPos);
        if (!m_CompoundAreas.ContainsKey(id))
        {
            return GroupID.None;
        }
        return m_CompoundAreas[id].GetGroup();
    }

    public District GetDistrict(Vector3 worldPos)
    {
        return GetDistrict(WorldToTile(worldPos));
    }


}
