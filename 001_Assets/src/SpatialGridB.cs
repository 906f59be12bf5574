/*
 * Buckets Unity components into a grid of lists over the x/z plane, centred on a midpoint, so
 * nearby ones can be found without scanning them all. Add, Remove and Find all map positions to
 * cells through calcArrayPos. Remove looks an entity up by its current position, so an entity
 * should be removed before it changes cell and added again afterwards. m_Count tracks the total,
 * and VerifyCount checks it against the lists.
 */
using UnityEngine;
using System.Linq;
using System.Collections.Generic;

[System.Serializable]
public class SpatialGridB<T> where T : UnityEngine.Component 
{
    public int m_Count;

    public delegate bool CheckValid( T _uid);
    [SerializeField]
	private List<T>[,]	m_Grid;
    private float		m_ScaleX;
    private float		m_ScaleZ;
    private float		m_Width;
    private float		m_Height;
    private Vector3		m_Mid;

    public SpatialGridB(int _gridWidth, int _gridDepth, float _cellSize, Vector3 _mid)
    {
        m_Width = _gridWidth;
        m_Height = _gridDepth;
        m_ScaleX = _cellSize; 
        m_ScaleZ = _cellSize;
        m_Mid = _mid;

        m_Count = 0;

        // Width and depth are cell counts, so the grid spans width*cellSize by depth*cellSize
        // world units around _mid.
        m_Grid = new List<T>[(int)m_Width,(int)m_Height];
    }

    public void VerifyCount()
    {
		int c = 0;
		foreach( List<T> j in m_Grid)
		{
			if( j != null)
			{
                c += j.Count;
            }
		}
        if( c != m_Count)
        {
            Debug.LogError(" Count Error in spatial, should be " + m_Count + " actual " + c );
        }
    }

    public void Remove( T _ent, bool _validate = true)
    {
        Vector3 arrayPos = calcArrayPos(_ent.transform.position);

		bool removed = false;
        if (m_Grid[(int)arrayPos.x, (int)arrayPos.z] != null)
        {
            if( m_Grid[(int)arrayPos.x, (int)arrayPos.z].Remove(_ent) )
            {
				removed = true;
                m_Count -= 1;
            }else
            {
                Debug.LogError(" removing object from render bubble thats not there " + _ent.name, _ent);
            }
        }
		// Falls back to the eight surrounding cells, which finds an entity that has moved slightly
		// past a cell edge since it was added.
		if( !removed)
		{
			for (int dx = -1; dx < 2; dx++)
			{
				for (int dz = -1; dz < 2; dz++)
				{
					if( dx == 0 && dz == 0)
					{
						continue;
					}
					int x =  dx + (int)arrayPos.x ;
					int z =  dz + (int)arrayPos.z ;

					if ( x >=0 && z >= 0  && x < m_Width && z < m_Height && m_Grid[x, z] != null && m_Grid[x, z].Remove(_ent) )
					{
						m_Count -= 1;
						Debug.LogError("RenderBubble: remove from spatial failed Emergcy fix at " + dx + " dz " + dz + " " + _ent.name, _ent);
						return;
					}
				}
			}
		}

		if( !removed)
		{
			Debug.LogError(" removing object from render bubble thats not there AND searching adjacent didnt find it" + _ent.name, _ent);
		}
    }

    public Vector3 calcArrayPos( Vector3 _pos)
    {
        Vector3 arrayPos;

        arrayPos.y = 0;

        _pos = _pos - m_Mid;
        // Example: with width 10, cell size 2 and mid at the origin, x = 3 gives 3/2 + 5 = 6.5,
        // which floors to cell 6.
        arrayPos.x = (_pos.x / m_ScaleX) + (m_Width*0.5f);
        arrayPos.z = (_pos.z / m_ScaleZ) + (m_Height*0.5f);

        // A position more than ten cells outside the grid throws. Anything nearer is clamped onto
        // the edge cells.
        if( arrayPos.x < -10 || arrayPos.x > m_Width+10 || arrayPos.z < -10 || arrayPos.z > m_Height+10)
        {
            throw( new System.Exception());
        }

        // can enter this area when entering world
        arrayPos.x = Mathf.Floor(Mathf.Clamp(arrayPos.x, 0, m_Width-1));
        arrayPos.z = Mathf.Floor(Mathf.Clamp(arrayPos.z, 0, m_Height-1));

        return arrayPos;
    }

    public Vector3 Add( T _ent, bool _verify = false)
    {
        Vector3 arrayPos = calcArrayPos(_ent.transform.position);

        if (m_Grid[(int)arrayPos.x, (int)arrayPos.z] == null)
        {
            m_Grid[(int)arrayPos.x, (int)arrayPos.z] = new List<T>();
        }

        m_Grid[(int)arrayPos.x, (int)arrayPos.z].Add(_ent);
        m_Count += 1;

        return arrayPos;
    }

    public List<T> Find(Vector3 _pos, float _minDist, float _radius, CheckValid _validate = null)
    {
        float calcRad = _radius;
        float rad2 = calcRad * calcRad;

        float mindist2 = _minDist* _minDist;

        List<T> res = new List<T>();

        // The search box's corners are clamped to the grid, but a radius reaching over ten cells
        // past an edge throws.
        Vector3 offpos = _pos - new Vector3( _radius, 0, _radius);
        Vector3 aoffpos = _pos + new Vector3( _radius, 0, _radius);
        offpos = calcArrayPos(offpos);
        aoffpos = calcArrayPos(aoffpos);

        for( int x = (int)offpos.x; x <= (int)aoffpos.x; x++)
        {
            for (int z = (int)offpos.z; z <= (int)aoffpos.z; z++)
            {
                if( m_Grid[x,z] != null)
                {
                    foreach( T i in m_Grid[x,z])
                    {
						// Cells are chosen on x and z only, but this distance is full 3D, so
						// height also counts against the radius.
						float dsq = (_pos - i.transform.position).sqrMagnitude;

						if ( dsq < rad2 && dsq >= mindist2) 
						{
							if( _validate!= null)
							{
								if( _validate(i))
								{
									res.Add(i);
								}

							}else
							{
								res.Add(i);
							}
						}
                    }
                }
            }
        }
    
        return res;
    }
}
