/// <summary>
/// Holds a chunk's file path, a minimap-bake flag and an Inspector-hidden editable flag.
/// </summary>
[UnityEngine.ExecuteInEditMode]
public class CityLoaderChunk : Lockable
{
    public string m_FilePath = string.Empty;
    public bool m_BakesMinimap = true;

    [UnityEngine.HideInInspector]
    public bool m_IsEditable = false;
}
