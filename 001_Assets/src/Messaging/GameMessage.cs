using UnityEngine;

namespace Messaging {
    /// <summary>
    /// Attach to each GameObject that should be displayed as an in-game message.
    /// </summary>
    public class GameMessage : MonoBehaviour
    {
        public string m_MessageHeadingToken;
        public string m_MessageToken;

        [HideInInspector, SerializeField]
        protected int m_MessageId = -1;

        public int MessageId
        {
            get { return m_MessageId; }
            set { m_MessageId = value; }
        }
    }
}
