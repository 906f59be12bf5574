using UnityEngine;

public partial class AIEntity
{
    /// <summary>
    /// The saved state of an entity: where it stands and which way it faces. Subclasses (such as
    /// the agents') add their own state.
    /// </summary>
    public class SaveStateAIEntity : SaveComponentBase
    {
        public Vector3 m_Position;
        public Quaternion m_Rotation;

        public SaveStateAIEntity()
        {
        }

        public SaveStateAIEntity(AIEntity _aie)
        {
            m_Position = _aie.transform.position;
            m_Rotation = _aie.transform.rotation;
        }
    }
}
