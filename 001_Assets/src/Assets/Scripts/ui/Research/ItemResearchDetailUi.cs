/*
 * Shows the detail panel for one research item: its name, description, progress, time and cost to
 * completion, and a breakdown of in-house and outsourced researchers with their per-second costs.
 * The panel also has add and remove researcher buttons. All display work goes through UpdateUi,
 * which runs on enable, when the item manager reports a change in researched items, after either
 * button action, and when SetItemData receives a different item. With no item selected, the fields
 * are blanked and the details container is hidden. The panel also answers tooltip queries with the
 * cost of one more researcher.
 */
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using UnityEngine;
using UnityEngine.UI;

namespace Assets.Scripts.ui.Research
{
    public class ItemResearchDetailUi : MonoBehaviour, IToolTipQuery
    {
        public Text m_NameField;
        public Text m_TimeToCompletionField;
        public Text m_ResearchProgressField;
        public Text m_CompletionCostField;
        public Text m_TotalCost;
        public Text m_ItemDescriptionField;
        public Text m_ResearchersRequired;
        public Text m_ResearchersOnStaff;
        public Text m_ResearchersAvailable;
        public Text m_ActiveStaffCount;
        public Text m_ActiveStaffCostPerSec;
        public Text m_ActiveOutsourcedCostPerSec;
        public Text m_ActiveOutsourcedCount;
        public Text m_TotalResearchCostPerSec;
        public Text m_TotalResearcherCount;
        public Button m_AddResearcherButton;
        public Button m_RemoveResearcherButton;
        public Slider m_ProgressSlider;
        public Image m_ProgressSliderImage;
        public Image m_IconImage;
        public PrefabButton m_ResearchButton;
        /// <summary>
        /// UpdateUi activates this container only while ResearchItemData is non-null.
        /// </summary>
        [Tooltip( "Show and hide depending on if there is any details available." )]
        public RectTransform m_DetailsParent;

        /// <summary>
        /// The item currently shown. Null means nothing is selected, and UpdateUi then uses its
        /// empty state.
        /// </summary>
        protected ItemManager.ItemData m_ResearchItemData;
        protected ScrollRect m_ScrollRect;

        public Button ResearchButton
        {
            get { return this.m_ResearchButton.Button; }
        }

        public Text ResearchButtonText
        {
            get { return this.m_ResearchButton.ButtonText; }
        }

        /// <summary>
        /// Unlike SetItemData, this setter neither resets the scroll position nor refreshes the
        /// fields. The display catches up on the next OnEnable, research-change event or button
        /// action.
        /// </summary>
        public ItemManager.ItemData ResearchItemData
        {
            get { return this.m_ResearchItemData; }
            set { this.m_ResearchItemData = value; }
        }

        public Scrollbar VerticalScrollbar
        {
            set { ScrollRect.verticalScrollbar = value; }
        }

        /// <summary>
        /// On first use, finds the first ScrollRect among the children, including inactive ones,
        /// and caches it. If none exists, the field stays null and the search repeats on every
        /// access.
        /// </summary>
        ScrollRect ScrollRect
        {
            get
            {
                return m_ScrollRect == null ? m_ScrollRect = gameObject.GetComponentInChildren<ScrollRect>( true ) : m_ScrollRect;
            }
        }

        /// <summary>
        /// Wires both button listeners and the item-manager change event once, so later refreshes
        /// happen without polling.
        /// </summary>
        void Awake()
        {
            this.m_AddResearcherButton.onClick.AddListener( OnAddResearcher );
            this.m_RemoveResearcherButton.onClick.AddListener( OnRemoveResearcher );
            Manager.GetItemManager().OnResearchedItemsChanged += new ItemManager.OnResearchedItemsChangedDelegate( OnResearchItemsChanged );
        }

        void OnResearchItemsChanged()
        {
            UpdateUi();
        }

        void OnEnable()
        {
            UpdateUi();
        }

        /// <summary>
        /// Requests one extra researcher through the local player rather than through the item
        /// manager, plays the add sound, then refreshes. It reads ResearchItemData.m_ID, so it
        /// expects an item to be selected.
        /// </summary>
        public void OnAddResearcher()
        {
            Manager.LocalPlayer.ClientResearchItem( ResearchItemData.m_ID, 1 );
            Manager.GetAudioManager().Play( Manager.GetAudioManager().m_AddResearcher );
            UpdateUi();
        }

        /// <summary>
        /// Removal goes straight to the item manager. The remove button is interactable only when
        /// UpdateResearcherButtons finds the item under research and removable.
        /// </summary>
        public void OnRemoveResearcher()
        {
            Manager.GetItemManager().RemoveResearcher( ResearchItemData.m_ID );
            UpdateUi();
        }

        /// <summary>
        /// Uses a reference comparison, so passing the same item again does nothing. A different
        /// item, or null, scrolls back to the top and redraws.
        /// </summary>
        public void SetItemData( ItemManager.ItemData itemData )
        {
            if( this.m_ResearchItemData != itemData )
            {
                this.m_ResearchItemData = itemData;
                OnDataChanged();
            }
        }

        void OnDataChanged()
        {
            if( ScrollRect != null )
            {
                // A value of 1 is the top of the vertical range, so a newly selected item starts
                // at the beginning of its description.
                ScrollRect.verticalNormalizedPosition = 1f;
            }
            UpdateUi();
        }

        protected void UpdateResearcherButtons()
        {
            // Only the remove button's state is managed here; the add button's interactable state
            // is left unchanged.
            m_RemoveResearcherButton.interactable = IsResearchingSelectedItem() && Manager.GetItemManager().CanRemoveResearcher( ResearchItemData.m_ID );
        }

        protected bool IsResearchingSelectedItem()
        {
            // The null check lets UpdateUi call UpdateResearcherButtons before it has branched on
            // an empty selection.
            return ResearchItemData != null && Manager.GetItemManager().IsResearchingItem( ResearchItemData.m_ID );
        }

        public string GetToolTipText( GameObject go )
        {
            // Only the add button gets a tooltip; every other queried object gets an empty string.
            // The cost is formatted as currency with no decimals in the UI culture, and ToNbs is
            // applied before the result goes into the localized template.
            if( go == m_AddResearcherButton.gameObject )
            {
                string cost = Manager.GetItemManager().GetAdditionalResearcherCost( ResearchItemData.m_ID ).ToString( "C0", TextManager.Get().CurrentCultureInfo ).ToNbs();

                return string.Format( TextManager.GetLoc( "RESEARCHER_COST" ), cost );
            }
            else
            {
                return string.Empty;
            }
        }

        void UpdateUi()
        {
            // The order is button state first, then visibility of the details container, then each
            // field is filled or blanked.
            UpdateResearcherButtons();

            m_DetailsParent.gameObject.SetActive( ResearchItemData != null );

            if ( ResearchItemData == null )
            {
                m_NameField.text = string.Empty;
                m_ResearchProgressField.text = string.Empty;
                // When nothing is selected, the description field carries the empty-state message
                // instead of being blanked.
                m_ItemDescriptionField.text = TextManager.GetLoc( "RESEARCH_NO_ACTIVE_RESEARCH" );
                m_TimeToCompletionField.text = string.Empty;
                m_CompletionCostField.text = string.Empty;
                m_TotalCost.text = string.Empty;
                m_ResearchersRequired.text = string.Empty;
                m_ResearchersOnStaff.text = string.Empty;
                m_ResearchersAvailable.text = string.Empty;
                m_ActiveStaffCostPerSec.text = string.Empty;
                m_ActiveStaffCount.text = string.Empty;
                m_ActiveOutsourcedCostPerSec.text = string.Empty;
                m_ActiveOutsourcedCount.text = string.Empty;
                m_TotalResearchCostPerSec.text = string.Empty;
                m_TotalResearcherCount.text = string.Empty;
                m_ProgressSlider.value = 0f;
                m_IconImage.sprite = null;
            }
            else
            {
                // Researchers
                float costToStaffInSec = Manager.GetItemManager().GetActiveResearcherCost( ResearchItemData.m_ID, false );
                // The boolean picks the cost group: false for in-house staff, true for outsourced.
                // The totals below are sums of the two groups, so 40 and 60 per second show as a
                // total of 100/SEC.
                float costToOutSourcedInSec = Manager.GetItemManager().GetActiveResearcherCost( ResearchItemData.m_ID, true );
                int internalResearcherCount = Manager.GetItemManager().GetInternalResearcherCount( ResearchItemData.m_ID );
                int externalResearcherCount = Manager.GetItemManager().GetExternalResearcherCount( ResearchItemData.m_ID );

                // Every count and cost goes through FormatString with the quest highlight style.
                m_ResearchersRequired.text = TextManager.FormatString( string.Format( "{0}", m_ResearchItemData.GetResearchersRequired() ), TextManager.FormatType.questTextHighlight );
                m_ResearchersOnStaff.text = TextManager.FormatString( string.Format( "{0}", Manager.GetProgressionManager().GetResearcherCount() ), TextManager.FormatType.questTextHighlight );
                m_ResearchersAvailable.text = TextManager.FormatString( string.Format( "{0}", Manager.GetItemManager().GetAvailableInHouseResearchers() ), TextManager.FormatType.questTextHighlight );
                m_ActiveStaffCostPerSec.text = TextManager.FormatString( string.Format( "{0}/SEC", costToStaffInSec.ToString( "C0", TextManager.Get().CurrentCultureInfo ) ).ToNbs(), TextManager.FormatType.questTextHighlight );
                m_ActiveStaffCount.text = TextManager.FormatString( string.Format( "{0}", internalResearcherCount ), TextManager.FormatType.questTextHighlight );
                m_ActiveOutsourcedCostPerSec.text = TextManager.FormatString( string.Format( "{0}/SEC", costToOutSourcedInSec.ToString( "C0", TextManager.Get().CurrentCultureInfo ) ).ToNbs(), TextManager.FormatType.questTextHighlight );
                m_ActiveOutsourcedCount.text = TextManager.FormatString( string.Format( "{0}", externalResearcherCount ), TextManager.FormatType.questTextHighlight );
                m_TotalResearchCostPerSec.text = TextManager.FormatString( string.Format( "{0}/SEC", (costToStaffInSec + costToOutSourcedInSec).ToString( "C0", TextManager.Get().CurrentCultureInfo ) ).ToNbs(), TextManager.FormatType.questTextHighlight );
                m_TotalResearcherCount.text = TextManager.FormatString( string.Format( "{0}", internalResearcherCount + externalResearcherCount ), TextManager.FormatType.questTextHighlight );

                m_NameField.text = ResearchItemData.m_LocName;
                m_ItemDescriptionField.text = ResearchItemData.GetDescription();
                // ResearchProgressPct is used as a fraction: 0.4567 shows as 45.67%, while the
                // slider receives the raw 0.4567.
                m_ResearchProgressField.text = TextManager.FormatString( string.Format( "{0:F2}%", ResearchItemData.ResearchProgressPct * 100f ), TextManager.FormatType.questTextHighlight );
                m_ProgressSlider.value = ResearchItemData.ResearchProgressPct;
                m_ProgressSliderImage.color = ItemResearchUi.GetProgressColor( ResearchItemData );

                ItemManager itemMgr = Manager.GetItemManager();
                float completionTimeInSecs = itemMgr.GetRemainingResearchTimeSec( ResearchItemData );

                // A negative remaining time means no completion is projected, and the field shows
                // the localized NEVER text instead.
                if( completionTimeInSecs >= 0 )
                {
                    System.TimeSpan researchTime = new System.TimeSpan( 0, 0, 0, (int)completionTimeInSecs );
                    // Fractional seconds are truncated and minutes are not rolled into hours, so
                    // 3725 seconds shows as " 62:05", padded to three characters before the colon.
                    m_TimeToCompletionField.text = TextManager.FormatString( string.Format( "{0,3:D2}:{1,2:D2}", (int)researchTime.TotalMinutes, researchTime.Seconds ), TextManager.FormatType.questTextHighlight );
                }
                else
                {
                    m_TimeToCompletionField.text = TextManager.FormatString( TextManager.GetLoc( "NEVER" ), TextManager.FormatType.questTextHighlight );
                }

                m_CompletionCostField.text = TextManager.FormatString( itemMgr.GetRemainingResearchCost( ResearchItemData ).ToString( "C0", TextManager.Get().CurrentCultureInfo ).ToNbs(), TextManager.FormatType.questTextHighlight );
                m_TotalCost.text = TextManager.FormatString( Manager.GetItemManager().GetExpectedFinalCost( ResearchItemData ).ToString( "C0", TextManager.Get().CurrentCultureInfo ).ToNbs(), TextManager.FormatType.questTextHighlight );
                m_IconImage.sprite = ResearchItemData.m_UIIcon;
            }

            // Hides the icon whenever no sprite is set, which covers both the empty state and
            // items that have no icon.
            m_IconImage.gameObject.SetActive( m_IconImage.sprite != null );
        }
    }
}
