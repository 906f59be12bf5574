/*
 * Holds level chunk data for the inspector: parallel name and path arrays, ChunkData entries with
 * integer grid coordinates, a loaded-chunk list and a grid size that defaults to 10 by 10. It also
 * runs in edit mode.
 */
using System;
using UnityEngine;
using System.Collections.Generic;

[ExecuteInEditMode]
public class LevelChunkManager : MonoBehaviour
{
    public string[]            m_chunkNames;
    public string[]            m_chunkPaths;

    public ChunkData[]         m_ChunkData;

    public List<CityLoaderChunk> m_LoadedChunks = new List<CityLoaderChunk>();

    public int m_Width = 10;
    public int m_Height = 10;

    [System.Serializable]
    public class ChunkData
    {
        public string name;
        public string path;
        public int    x;
        public int    y;
    }

    void Awake()
    {
    }
}
