/*
 * Lets the player step through a fixed list of slot types with next and previous buttons. It shows
 * the current type's name and notifies an event receiver, found on a configured object, each time
 * the type changes. The index is clamped at both ends rather than wrapping, and Start announces
 * the first type so the receiver begins in step.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.LoadOut
{
    public class ItemTypeSelectorUi : MonoBehaviour
    {
        public Text m_TypeName;

        public Button m_Next;

        public Button m_Previous;
        
        public GameObject m_EventReceiverGameObject;

        /// <summary>
        /// The next and previous buttons step through entries in this order; index 0 is the type
        /// shown and announced at start.
        /// </summary>
        private readonly List<ItemSlotTypes> m_SelectableTypes = new List<ItemSlotTypes>
        {
            ItemSlotTypes.Gear,
            ItemSlotTypes.AugmentationHead,
            ItemSlotTypes.AugmentationBody,
            ItemSlotTypes.AugmentationArms,
            ItemSlotTypes.AugmentationLegs,
            ItemSlotTypes.AugmentationLegs,
            ItemSlotTypes.Weapon,
        };

        ITypeSelectorEvents m_TypeSelectorEvents;
        private int m_CurrentSlotTypeIdx;

        void Start()
        {
            m_TypeSelectorEvents = Utils.FindComponentAs<ITypeSelectorEvents>(m_EventReceiverGameObject);
            if (m_TypeSelectorEvents == null)
            {
                Debug.LogError("No receiver found for type selector");
            }

            OnTypeChanged();
        }

        void Update()
        {

        }

        public void OnTypeChanged()
        {
            m_TypeName.text = m_SelectableTypes[m_CurrentSlotTypeIdx].ToString();
            m_TypeSelectorEvents.OnTypeSelected(m_SelectableTypes[m_CurrentSlotTypeIdx]);
        }

        public void OnNext()
        {
            // At the last entry the index stays where it is, but OnTypeChanged still runs, so the
            // receiver is notified again with the same type; OnPrevious behaves the same at index
            // 0.
            if (m_CurrentSlotTypeIdx < m_SelectableTypes.Count - 1)
            {
                m_CurrentSlotTypeIdx++;
            }
            OnTypeChanged();
        }

        public void OnPrevious()
        {
            if (m_CurrentSlotTypeIdx > 0)
            {
                m_CurrentSlotTypeIdx--;
            }
            OnTypeChanged();
        }
    }
}
