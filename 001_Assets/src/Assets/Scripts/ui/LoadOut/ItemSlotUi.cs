/*
 * Shows one loadout slot. It asks the loadout menu manager for the item equipped at its slot type
 * and index, then fills in the name, the prototype tag and the icon. It also fades itself through
 * a canvas group depending on whether the slot can be assigned, can be used but not yet assigned,
 * or neither. Content is refreshed on Awake, on enable, every frame in Update and whenever a new
 * events receiver is set, so changes made elsewhere appear without an explicit call. The optional
 * events receiver supplies the labels and receives slot clicks.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.LoadOut
{
    public class ItemSlotUi : MonoBehaviour
    {
        [Tooltip("Displays item name if any occupuying the slot")] public Text m_ItemName;
        [Tooltip("Hidden or shown if slot is selected or not")] public GameObject m_SelectedIndicator;
        [Tooltip("Displays slot name")] public Text m_Label;
        [Tooltip("Displays if item in slot is a prototype")] public Text m_Prototype;
        [Tooltip("Alpha when slot can be selected")] public float m_EnabledAlpha;
        [Tooltip("Alpha when slot is available but not yet selectable")] public float m_UnavailableAlpha;
        [Tooltip("Alpha when slot is not able to be used by the agent at all")] public float m_DisabledAlpha;
        [Tooltip("Button to use to receive slot clicks")] public UiPrefabContainer m_ButtonContainer;
        [Tooltip("Button will style this in response to mouse over, disabled etc")] public UiPrefabContainer m_ButtonHighlightContainer;
        [Tooltip("Displays the icon for the current item if any.")] public Image m_ItemImage;

        protected Button m_SlotButton;
        protected CanvasGroup m_CanvasGroup;
        protected bool m_Selected;
        protected IItemSlot m_SlotEvents;
        protected int m_ItemSlotIndex;
        protected ItemSlotTypes m_ItemSlotType;

        protected Button SlotButton
        {
            // Resolved lazily from the button container's instance and then cached, so Awake can
            // wire the click listener through it before anything else touches the button.
            get { return m_SlotButton ?? (m_SlotButton = m_ButtonContainer.GetComponentInInstance<Button>(false)); }
        }

        public ItemSlotTypes ItemSlotType
        {
            get { return m_ItemSlotType; }
            set { m_ItemSlotType = value; }
        }

        public int ItemSlotIndex
        {
            get { return m_ItemSlotIndex; }
            set { m_ItemSlotIndex = value; }
        }
        
        public ItemManager.ItemData ItemData
        {
            // Looked up again from the loadout menu manager on every read rather than cached, so
            // it reflects the current equipment for this slot type and index.
            get { return GetLoadoutMenuManager().GetEquippedItem(m_ItemSlotType, m_ItemSlotIndex); }
        }

        void Awake()
        {
            // The canvas group is added at runtime here; UpdateAlpha checks that it exists before
            // writing alpha.
            m_CanvasGroup = gameObject.AddComponent<CanvasGroup>();
            SlotButton.onClick.AddListener(OnClick);
            // The highlight graphic becomes the button's target graphic, so the button's hover and
            // disabled tinting is drawn on that graphic.
            SlotButton.targetGraphic = m_ButtonHighlightContainer.GetComponentInInstance<Graphic>(false);
            RefreshContent();
        }

        private void OnEnable()
        {
            RefreshContent();
        }

        private void UpdateAlpha()
        {
            if (m_CanvasGroup)
            {
                m_CanvasGroup.alpha = GetSlotAlpha();
            }
        }

        /// <summary>
        /// States are checked in order: an assignable slot is Enabled, a slot the agent can use but
        /// not yet assign is Unavailable, and anything else is Disabled.
        /// </summary>
        private SlotUiState GetSlotState()
        {
            if (IsEnabled())
            {
                return SlotUiState.Enabled;
            }

            if (GetLoadoutMenuManager().CanUseSlot(m_ItemSlotType, m_ItemSlotIndex))
            {
                return SlotUiState.Unavailable;
            }

            return SlotUiState.Disabled;
        }

        /// <summary>
        /// Maps the state to one of the three inspector alphas; Disabled's alpha is also the
        /// fallback for any other state value.
        /// </summary>
        private float GetSlotAlpha()
        {
            SlotUiState slotState = GetSlotState();

            switch (slotState)
            {
                case SlotUiState.Enabled:
                    return m_EnabledAlpha;
                case SlotUiState.Unavailable:
                    return m_UnavailableAlpha;
                default:
                    return m_DisabledAlpha;
            }
        }

        private void RefreshContent()
        {
            SetItem(GetLoadoutMenuManager().GetEquippedItem(m_ItemSlotType, m_ItemSlotIndex));
            UpdateAlpha();
            m_SelectedIndicator.SetActive(m_Selected);

            // Without an events receiver the label keeps whatever text it last had, for example
            // text set through SetLabel.
            if (m_SlotEvents != null)
            {
                m_Label.text = m_SlotEvents.GetSlotLabel(ItemSlotType, ItemSlotIndex);
            }
        }

        /// <summary>
        /// Refreshing every frame keeps the name, icon, alpha and selection indicator in step with
        /// the loadout menu manager without any change notifications.
        /// </summary>
        void Update()
        {
            RefreshContent();
        }

        public bool IsEnabled()
        {
            return GetLoadoutMenuManager().CanAssignToSlot(m_ItemSlotType, m_ItemSlotIndex);
        }

        protected void SetItem(ItemManager.ItemData itemData)
        {
            UpdateUiContent(itemData);
        }

        private void UpdateUiContent(ItemManager.ItemData itemData)
        {
            // Empty slots show the receiver's empty-slot label, or an empty string when no
            // receiver is set.
            m_ItemName.text = itemData != null ? itemData.m_LocName : GetEmptySlotLabel();
            // The prototype text is optional; when it is not assigned, prototype status is simply
            // not displayed.
            if (m_Prototype != null)
            {
                if (itemData != null && itemData.IsPrototype())
                {
                    m_Prototype.text = TextManager.GetLoc("PROTOTYPE");
                }
                else
                {
                    m_Prototype.text = string.Empty;
                }
            }
            UpdateItemImage();
        }

        private void UpdateItemImage()
        {
            // Reads the ItemData property, which queries the loadout menu manager again, rather
            // than the itemData passed to UpdateUiContent.
            if (ItemData == null)
            {
                m_ItemImage.sprite = null;
            }
            else
            {
                m_ItemImage.sprite = ItemData.m_UIIcon;
            }

            // The image object is hidden whenever no sprite results, whether the slot is empty or
            // the item has no icon.
            m_ItemImage.gameObject.SetActive(m_ItemImage.sprite != null);
        }

        private string GetEmptySlotLabel()
        {
            return m_SlotEvents != null
                    ? m_SlotEvents.GetEmptySlotLabel(ItemSlotType, ItemSlotIndex)
                    : string.Empty;
        }

        public void OnClick()
        {
            // Clicks on slots that cannot be assigned are ignored: no sound plays and no selection
            // event is sent.
            if (IsEnabled())
            {
                Manager.GetAudioManager().Play(Manager.GetAudioManager().m_SelectLoadoutSlot);
                if (m_SlotEvents != null)
                {
                    m_SlotEvents.OnSlotSelected(m_ItemSlotType, m_ItemSlotIndex);
                }
            }
        }

        public void SetLabel(string text)
        {
            m_Label.text = text;
        }

        public void SetSelected(bool selected)
        {
            // Only the flag changes here; the indicator follows on the next RefreshContent, which
            // Update runs each frame.
            m_Selected = selected;
        }

        public void SetEventsReceiver(IItemSlot iSlotEvents)
        {
            // Refreshes at once so the label and empty-slot text from the new receiver appear
            // without waiting for Update.
            m_SlotEvents = iSlotEvents;
            RefreshContent();
        }

        protected LoadoutMenuManager GetLoadoutMenuManager()
        {
            return Manager.GetUIManager().GetMainMenuManager().GetLoadoutMenuManager();
        }
    }
}
