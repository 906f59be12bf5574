/*
 * Shows one event popup message in a list row. While the message is younger than m_FlashTime, an
 * ObjectCycler flashes the row. The list assigns data through SetListElementData. If the row is
 * inactive, the text and flash are applied later by OnEnable. Each flash is a coroutine that
 * starts the cycler, waits out the rest of the flash window and stops it. A new flash or a disable
 * stops any running flash first.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.EventPopUp
{
    public class EventPopUpListElementUi : ListElementUi<EventPopUpUi.EventPopUpMessage>
    {
        [Tooltip("Time to flash")]
        public float m_FlashTime =  3f;

        [Tooltip("Displays message text")]
        public Text m_MessageText;

        [Tooltip("Used for flashing")]
        public ObjectCycler m_ObjectCycler;

        /// <summary>
        /// Null means an empty row, which shows blank text.
        /// </summary>
        private  EventPopUpUi.EventPopUpMessage m_ListMessageData;		

        /// <summary>
        /// Handle of the running flash coroutine, or null when no flash is running.
        /// </summary>
        private Coroutine m_FlashRoutine;
        
        private void OnEnable()
        {
            UpdateUi();
        }

        private void UpdateUi()
        {
            if (m_ListMessageData != null)
            {
                m_MessageText.text = m_ListMessageData.MessageText;
                // Flashes only for the rest of the window. Example: with m_FlashTime 3 and an age
                // of 1.2, the row flashes for 1.8 seconds. An age of 3 or more gives no flash, so
                // rows re-enabled later don't flash again.
                float age = m_ListMessageData.Age;
                if (age < m_FlashTime)
                {
                    DoFlash(m_FlashTime - age);
                }
            }
            else
            {
                m_MessageText.text =  string.Empty;
            }
        }

        private void DoFlash(float flashTime)
        {
            // Stops any earlier flash first, so two coroutines never drive the same cycler.
            StopFlashRoutine();

            // A coroutine can't be started on an inactive GameObject, so no flash starts in that
            // case.
            if(gameObject.activeSelf)
            {
                m_FlashRoutine = StartCoroutine(FlashingRoutine(flashTime));
            }            
        }

        private IEnumerator FlashingRoutine(float flashTime)
        {
            m_ObjectCycler.StartCycler();
            yield return this.WaitForSeconds(flashTime);
            m_ObjectCycler.StopCycler();

            m_FlashRoutine = null;
        }

        private void OnDisable()
        {
            StopFlashRoutine();
        }

        /// <summary>
        /// StopCoroutine is called only while the object is active in the hierarchy. The handle is
        /// always cleared and the cycler always stopped, so a disabled row doesn't stay mid-flash.
        /// </summary>
        private void StopFlashRoutine()
        {
            if (m_FlashRoutine != null && gameObject.activeInHierarchy)
            {
                StopCoroutine(m_FlashRoutine);
            }

            m_FlashRoutine =  null;
            m_ObjectCycler.StopCycler();
        }

        public override void SetListElementData(EventPopUpUi.EventPopUpMessage listElementData)
        {
            m_ListMessageData = listElementData;
            // When the row is inactive, the data is stored and OnEnable applies it.
            if(gameObject.activeInHierarchy)
            {
                UpdateUi();
            }
        }

        public override EventPopUpUi.EventPopUpMessage GetItemData()
        {
            return m_ListMessageData;
        }
    }
}
