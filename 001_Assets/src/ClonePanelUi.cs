/*
 * Lets the player choose a cloneable, clothing palette, wardrobe type, accessory style and trim
 * color for the selected agent, preview the result and apply it. At awake the panel wires several
 * list UIs to its own gameObject, so it serves as their data source and receives their selection
 * events. Selections are kept in fields seeded from the agent's pending "Next" values, and
 * IsAgentDirty compares them against those values to decide whether Apply is shown and whether
 * switching agents or closing asks for confirmation. Agents that received an Apply are collected
 * and respawned in place when the panel is disabled, and a changed trim color is saved at that
 * time as well.
 */
using Assets.Scripts.ui.LoadOut;
using Assets.Standard_Assets.Scripts.Utility_Scripts;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public class ClonePanelUi : LoadOutPanelUi, IListEvents<CloneableData>, IListDataSource<WardrobeManager.ColorPallet>, IListEvents<WardrobeManager.ColorPallet>, IListDataSource<WardrobeManager.WardrobeType>, IListEvents<WardrobeManager.WardrobeType>, IListEvents<string>, IListEvents<Color>
{
    /// <summary>
    /// When true, the preview shows the selected cloneable unmodified instead of the composed
    /// clone; each outfit edit handler sets it back to false.
    /// </summary>
    protected bool m_ShowingOriginalCloneable = false;
    /// <summary>
    /// When true, the current agent's actual wardrobe takes priority over every other preview and
    /// title case.
    /// </summary>
    protected bool m_ShowingCurrentAgent = false;
    /// <summary>
    /// Backs the palette list's data source. It starts as the shared empty array, so the list
    /// reports zero items until an agent is selected.
    /// </summary>
    protected WardrobeManager.ColorPallet[] m_ClothingColorPalettes = m_EmptyColorPallets;
    /// <summary>
    /// Only the id is stored; SelectedCloneable resolves it through the clone manager on each read,
    /// so it returns null once that cloneable is gone.
    /// </summary>
    protected int m_SelectedCloneableId;
    protected WardrobeManager.ColorPallet m_SelectedColorPalette;
    protected WardrobeManager.WardrobeType m_SelectedWardrobeType;
    private WardrobeManager.AccessoryOptions m_SelectedAccessoryOptions;
    protected CloneableInfoUi m_AvailableItemInfoUi;
    protected CloneableListUi m_ListUi;
    /// <summary>
    /// Snapshot of the user's trim color taken on enable, compared on disable to decide whether to
    /// save.
    /// </summary>
    protected Color m_OriginalTrimColor;
    protected AgentAI m_CurrentAgent;
    /// <summary>
    /// Agents that had changes sent by OnAssign since the panel was enabled. The list is cleared on
    /// enable and walked by ApplyAssignedChanges on disable, and entries are added through
    /// AddUnique.
    /// </summary>
    protected readonly List<AgentAI> m_DirtyAgents = new List<AgentAI>();
    protected static WardrobeManager.ColorPallet[] m_EmptyColorPallets = new WardrobeManager.ColorPallet[0];

    [Tooltip("DataSource for cloneables list")]
    public CloneablesDataSource m_CloneablesDataSource;
    [Tooltip("Displays title for preview model")]
    public Text m_ModelTitle;
    [Tooltip("Contains outfit configuration ui")]
    public UiPrefabContainer m_OutfitConfigurationContainer;
    [Tooltip("Where to find cloneables list")]
    public UiPrefabContainer m_ListUiContainer;
    [Tooltip("Where to locate the clone info ui")]
    public UiPrefabContainer m_CloneInfoPanelContainer;

    /// <summary>
    /// Any change to the cloneable list re-checks that the selected id still resolves.
    /// </summary>
    void IListEvents<CloneableData>.OnListModified()
    {
        ValidateSelectedCloneable();
    }

    int IListDataSource<WardrobeManager.ColorPallet>.Count
    {
        get { return m_ClothingColorPalettes.Length; }
    }

    /// <summary>
    /// AvailableWardrobeTypes builds a new array on every call, so Count and the indexer each query
    /// the agent class again.
    /// </summary>
    int IListDataSource<WardrobeManager.WardrobeType>.Count
    {
        get { return AvailableWardrobeTypes().Count(); }
    }

    WardrobeManager.WardrobeType IListDataSource<WardrobeManager.WardrobeType>.this[int _index]
    {
        get { return AvailableWardrobeTypes()[_index]; }
    }

    void IListEvents<WardrobeManager.ColorPallet>.OnListModified()
    {
    }

    void IListEvents<WardrobeManager.WardrobeType>.OnListModified()
    {
    }

    void IListEvents<string>.OnListModified()
    {
    }

    void IListEvents<Color>.OnListModified()
    {
    }

    /// <summary>
    /// Looked up in the container's instance on every access, including inactive objects.
    /// </summary>
    protected CloneableInfoUi CloneableInfoUi { get { return m_CloneInfoPanelContainer.GetComponentInInstance<CloneableInfoUi>(true); } }

    public ColorPalletListUi ColorPaletteList
    {
        get { return OutfitConfigurationUi.m_ColorPaletteList; }
    }

    private ColorListUi TrimColorList
    {
        get { return OutfitConfigurationUi.m_TrimColorListUi; }
    }

    public UiPrefabContainer ColorPaletteScrollbarContainer
    {
        get { return OutfitConfigurationUi.m_ColorPaletteScrollbarContainer; }
    }

    public StringListUi StyleListUi
    {
        get { return OutfitConfigurationUi.m_StyleListUi; }
    }

    public StringListUi AccessoryItemsListUi
    {
        get { return OutfitConfigurationUi.m_AccessoryItemsListUi; }
    }

    public WardrobeTypeListUi WardrobeTypeListUi
    {
        get { return OutfitConfigurationUi.m_WardrobeTypeList; }
    }

    public Image SelectedPrimaryColor
    {
        get { return OutfitConfigurationUi.m_SelectedPrimaryColor; }
    }

    public Image SelectedSecondaryColor
    {
        get { return OutfitConfigurationUi.m_SelectedSecondaryColor; }
    }

    public Text SelectedStyleText
    {
        get { return OutfitConfigurationUi.m_SelectedStyleText; }
    }

    public Text SelectedOutfitText
    {
        get { return OutfitConfigurationUi.m_SelectedOutfitText; }
    }

    public RectTransform WardrobeTypeOptions
    {
        get { return OutfitConfigurationUi.m_WardrobeTypeOptions; }
    }

    public Scrollbar ColorListScrollbar
    {
        get
        {
            return ColorPaletteScrollbarContainer.GetComponentInInstance<Scrollbar>(false);
        }
    }

    public IListDataSource<CloneableData> CloneableDataSource
    {
        get
        {
            // The data source is fetched as an interface from the component's gameObject rather
            // than used as a concrete type.
            return m_CloneablesDataSource.gameObject.GetInterface<IListDataSource<CloneableData>>();
        }
    }

    public CloneableListUi CloneableListUi
    {
        get
        {
            // Looked up once from the list container's instance and then cached in m_ListUi.
            return m_ListUi ?? ( m_ListUi = m_ListUiContainer.UiPrefabInstance.GetComponentInChildren<CloneableListUi>() );
        }
    }

    public OutfitConfigurationUi OutfitConfigurationUi
    {
        get { return m_OutfitConfigurationContainer.GetComponentInInstance<OutfitConfigurationUi>( true ); }
    }

    public Button AssignButton
    {
        get { return CloneableInfoUi.AssignButton; }
    }


    public Text AssignButtonText
    {
        get { return AssignButton.gameObject.GetComponentInChildren<Text>(true); }
    }

    public bool ShowingOriginalCloneable
    {
        get { return m_ShowingOriginalCloneable; }
        set { m_ShowingOriginalCloneable = value; }
    }

    /// <summary>
    /// The events target is assigned after the data refresh so the list's selection callbacks reach
    /// this panel.
    /// </summary>
    private void ConstructList()
    {
        CloneableListUi.DataSource = CloneableDataSource;
        CloneableListUi.DataSource.RefreshData();
        CloneableListUi.m_ListEventsGameObject = gameObject;
    }

    /// <summary>
    /// Hooks the Apply button and points every list on the outfit UI at this panel before the base
    /// awake runs.
    /// </summary>
    protected override void MenuPanelAwake()
    {
        AssignButton.onClick.AddListener(OnAssign);

        ConstructList();

        ColorPaletteList.VerticalScrollBar = ColorListScrollbar;
        // The palette and wardrobe type lists use this panel as both data source and event
        // receiver; the style, trim color and accessory lists use it only for events.
        ColorPaletteList.m_DataSourceGameObject = ColorPaletteList.m_ListEventsGameObject = gameObject;

        StyleListUi.m_ListEventsGameObject = gameObject;
        WardrobeTypeListUi.m_DataSourceGameObject = WardrobeTypeListUi.m_ListEventsGameObject = gameObject;

        TrimColorList.m_ListEventsGameObject = gameObject;

        AccessoryItemsListUi.m_ListEventsGameObject = gameObject;

        base.MenuPanelAwake();
    }

    /// <summary>
    /// Picks one preview by priority: the agent's current wardrobe, then the original cloneable,
    /// then the cloneable combined with the selected wardrobe type, palette index and accessories.
    /// When none of these applies, no preview call is made.
    /// </summary>
    protected override void UpdatePreviewModel()
    {
        SetPreviewModelTitle();

        if (CurrentAgent != null && m_ShowingCurrentAgent)
        {
            Manager.GetUIManager().GetModelPreviewManager().PreviewWardrobeInstance(CurrentAgent.m_Wardrobe);
        }
        else if (SelectedCloneable != null && ShowingOriginalCloneable)
        {
            Manager.GetUIManager().GetModelPreviewManager().PreviewCloneable(SelectedCloneable);
        }
        else if (SelectedCloneable != null && CurrentAgent != null)
        {
            Manager.GetUIManager().GetModelPreviewManager().PreviewClone(
                CurrentAgent.m_Wardrobe, m_SelectedWardrobeType, SelectedCloneable, Manager.GetWardrobeManager().GetColorPaletteIndex( m_SelectedColorPalette ), m_SelectedAccessoryOptions);
        }
    }

    /// <summary>
    /// Selecting a cloneable drops the current agent view, then refreshes the preview and the Apply
    /// button.
    /// </summary>
    public void OnItemSelected(CloneableData listItem, ListUi<CloneableData> sourceList)
    {
        m_SelectedCloneableId = listItem.Id;
        CloneableInfoUi.SetSelectedCloneId(listItem.Id);
		m_ShowingCurrentAgent = false;
        UpdatePreviewModel();
        UpdateAssignedButton();
    }

    /// <summary>
    /// A null agent can never be assigned, and a dead agent always can, whoever controls it.
    /// Otherwise the local player must control the agent's class and the agent must be conscious
    /// and not in danger.
    /// </summary>
    private bool CanAssign()
    {
        if ( CurrentAgent == null )
        {
            return false;
        }
        else if( CurrentAgent.m_Dead ) // Anyone can dress a dead agent
        {
            return true;
        }
        else if ( LocalPlayer == null || !LocalPlayer.IsController( CurrentAgent.GetClass() ) )
        {
            return false;
        }
        return CurrentAgent.m_Concious && !CurrentAgent.IsInDanger;
    }

    private static IGamePlayer LocalPlayer
    {
        get { return Manager.LocalPlayer; }
    }

    /// <summary>
    /// The clone assignment is sent only when it differs from the agent's pending cloneable, while
    /// the wardrobe assignment is always sent. The agent is then queued for respawn when the panel
    /// closes.
    /// </summary>
    public void OnAssign()
    {
        if ( CanAssign() )
        {
            if ( SelectedCloneable != null && CurrentAgent.NextCloneableId != SelectedCloneable.m_ID )
            {
                LocalPlayer.ClientAssignCloneToAgent( SelectedCloneable.m_ID, SelectedAgentClass );
            }

            // With no palette selected, -1 is sent as the palette index.
            int colorPaletteIndex = m_SelectedColorPalette != null ? Manager.GetWardrobeManager().GetColorPaletteIndex( m_SelectedColorPalette ) : -1;
            LocalPlayer.ClientAssignWardrobeToAgent( colorPaletteIndex, SelectedAgentClass, m_SelectedWardrobeType, m_SelectedAccessoryOptions );
            m_DirtyAgents.AddUnique( CurrentAgent );
            UpdateAssignedButton();

            CloneableInfoUi.UpdateDetails();
        }
        else
        {
            // Shows a localized warning popup instead of applying.
            Manager.GetUIManager().ShowWarningPopup(TextManager.GetLoc("WARNING_CANNOT_ASSIGN_CLONE"), 3f);
        }
    }

    private AgentAI.AgentClass SelectedAgentClass
    {
        get { return CurrentAgent.m_Class; }
    }

    /// <summary>
    /// Returns the button of the last list element found among this panel's children, or null when
    /// there are none.
    /// </summary>
    public UnityEngine.UI.Button GetLastCloneListItem()
    {
        ListElementUi<Cloneable>[] listElements = GetComponentsInChildren<ListElementUi<Cloneable>>();
        if( listElements != null && listElements.Length > 0 )
        {
            return listElements[ listElements.Length - 1 ].m_Button;
        }
        
        return null;      
    }

    public bool IsListItemSelected(CloneableData listItem, ListUi<CloneableData> sourceList)
    {
        return m_SelectedCloneableId == listItem.Id;
    }

    /// <summary>
    /// An agent selector is enabled only when an agent exists for that class.
    /// </summary>
    public override bool IsAgentSelectorEnabled( AgentAI.AgentClass agent )
    {
        return AgentAI.GetAgent(agent) != null;
    }

    protected override void SetSelectedAgent()
    {
        base.SetSelectedAgent();

        // The loadout manager's selection becomes the current agent, which also moves the
        // clone-change listener over to it.
        CurrentAgent = GetLoadoutMenuManager().GetSelectedAgentAI();
        if (CurrentAgent != null)
        {
            OnSelectedAgentChanged();
        }
    }

    /// <summary>
    /// Discards any unapplied edits by reloading every selection from the agent's pending values,
    /// then refreshes all dependent UI. It dereferences CurrentAgent, so it needs an agent.
    /// </summary>
    private void OnSelectedAgentChanged()
    {
        m_SelectedCloneableId = CurrentAgent.NextCloneableId;
        CloneableInfoUi.SetAgent( CurrentAgent );
        CloneableInfoUi.SetSelectedCloneId( m_SelectedCloneableId );

        m_SelectedColorPalette = Manager.GetWardrobeManager().GetColorPalette( CurrentAgent.NextClothingPalette );
        m_SelectedWardrobeType = CurrentAgent.NextWardrobeType;
        m_SelectedAccessoryOptions = CurrentAgent.NextAccessoryOptions;

        // Palettes are refreshed before the colors and texts that show the selection.
        UpdateAvailableClothingColorPalettes();
        UpdateSelectedPaletteColors();
        UpdateSelectedStyle();
        UpdateSelectedOutfit();

        UpdatePreviewModel();
        UpdateAssignedButton();

        // Redraws list elements so the highlighted item follows the reset id.
        CloneableListUi.UpdateListElements();
    }

    /// <summary>
    /// Falls back to the agent's pending clone when the selection no longer exists. Nothing is
    /// changed when no agent is selected.
    /// </summary>
    private void ValidateSelectedCloneable()
    {
        if (CurrentAgent != null && (SelectedCloneable == null || !Manager.GetCloneManager().CloneableExists(SelectedCloneable)))
        {
            m_SelectedCloneableId = CurrentAgent.NextCloneableId;
            UpdatePreviewModel();
        }
    }

    protected override void OnMenuPanelEnable()
    {
        // Each enum value is turned into its label through StyleName. Every value other than
        // Default and None shows the same SOURCE label, so the list can contain repeated strings.
        AccessoryItemsListUi.Strings = Enum.GetValues(typeof(WardrobeManager.AccessoryOptions)).Cast<WardrobeManager.AccessoryOptions>().Select( option => StyleName( option ) ).ToList();

        AssignButtonText.text = TextManager.GetLoc("APPLY");

        // The trim color snapshot and the cleared dirty list must be in place before base enable
        // and later UI updates run.
        SaveOriginalTrimColor();

        m_DirtyAgents.Clear();

        base.OnMenuPanelEnable();

        UpdateTrimColorUiVisibility();

        UpdateAvailableClothingColorPalettes();
		UpdateWardrobeTypeOptions();
        UpdateAssignedButton();
        UpdateSelectedOutfit();
        RegisterAIListeners();

        // Unsubscribed again in OnMenuPanelDisable.
        Manager.GetCloneManager().OnCloneablesChanged += OnCloneablesChanged;
    }

    private void UpdateTrimColorUiVisibility()
    {
        // The trim color controls are visible only when the local player is the default
        // controller.
        OutfitConfigurationUi.m_TrimColorParent.gameObject.SetActive( Manager.LocalPlayer.IsDefaultController() );
    }

    /// <summary>
    /// Rebuilds the list from the changed data, falls back to the agent's pending clone when the
    /// selection is gone, and passes the final id to the info panel.
    /// </summary>
    private void OnCloneablesChanged()
    {
        CloneableListUi.RefreshDataSource();
        CloneableListUi.UpdateListElements();

        ValidateSelectedCloneable();
        CloneableInfoUi.SetSelectedCloneId( m_SelectedCloneableId );
    }

    private void SaveOriginalTrimColor()
    {
        m_OriginalTrimColor = SaveGame.CurrentUser.UserConfiguration.UserColor;
    }

    private void UpdateWardrobeTypeOptions()
    {
        // The wardrobe type options are shown only when backer skins are available.
        WardrobeTypeOptions.gameObject.SetActive( Manager.ptr.BackerSkinsAvailable() );
    }

    /// <summary>
    /// While the application is quitting, unsubscribing, applying changes and deregistering
    /// listeners are skipped, but the trim color check still runs.
    /// </summary>
    protected override void OnMenuPanelDisable()
    {
        if (!Manager.ApplicationQuitting)
        {
            if (Manager.GetCloneManager())
            {
                Manager.GetCloneManager().OnCloneablesChanged -= OnCloneablesChanged;
            }

            // Respawns the agents changed during this session before the panel goes away.
            ApplyAssignedChanges();

            DeregisterAIListeners();
        }

        CheckAndSaveTrimColor();

        base.OnMenuPanelDisable();
    }

    /// <summary>
    /// Acts only when the user's color differs from the snapshot. It saves only persistent users
    /// but always applies the color as every agent's trim.
    /// </summary>
    private void CheckAndSaveTrimColor()
    {
        if (SaveGame.CurrentUser != null && m_OriginalTrimColor != SaveGame.CurrentUser.UserConfiguration.UserColor)
        {
            if (SaveGame.CurrentUser.Persistent)
            {
                SaveGame.CurrentUser.Save();
            }

            WardrobeManager.SetAllTrimColor(SaveGame.CurrentUser.UserConfiguration.UserColor);
        }
    }

    /// <summary>
    /// Shows palette colors 0 and 1 as primary and secondary, keeping each image's own alpha.
    /// Nothing changes when no palette is selected.
    /// </summary>
    protected void UpdateSelectedPaletteColors()
    {
        if (m_SelectedColorPalette != null)
        {
            Utils.SetColorIgnoreAlpha(SelectedPrimaryColor, m_SelectedColorPalette.GetColor( 0 ) );
            Utils.SetColorIgnoreAlpha(SelectedSecondaryColor, m_SelectedColorPalette.GetColor( 1 ) );
        }
    }

    protected void UpdateSelectedStyle()
    {
        SelectedStyleText.text = GetSelectedStyleName();
    }

    private string GetSelectedStyleName()
    {
        return StyleName( m_SelectedAccessoryOptions );            
    }

    /// <summary>
    /// Default and None get their own labels; every other option maps to the shared SOURCE label.
    /// </summary>
    public static string StyleName( WardrobeManager.AccessoryOptions selectedAccessoryOptions )
    {
        switch( selectedAccessoryOptions )
        {
            case WardrobeManager.AccessoryOptions.Default:
                return TextManager.GetLoc( "DEFAULT" );

            case WardrobeManager.AccessoryOptions.None:
                return TextManager.GetLoc( "NONE" );

            default:
                return TextManager.GetLoc( "SOURCE" );
        }
    }

    protected void UpdateSelectedOutfit()
    {
        SelectedOutfitText.text = GetSelectedOutfitName();
    }

    private string GetSelectedOutfitName()
    {
        return OutfitName( m_SelectedWardrobeType );
    }

    /// <summary>
    /// The four backer wardrobe types share the backer label; any other type shows the default
    /// outfit label.
    /// </summary>
    public static string OutfitName( WardrobeManager.WardrobeType selectedWardrobeType )
    {
        switch( selectedWardrobeType )
        {
            case WardrobeManager.WardrobeType.AgentSoldierBacker:
            case WardrobeManager.WardrobeType.AgentSupportBacker:
            case WardrobeManager.WardrobeType.AgentAssassinBacker:
            case WardrobeManager.WardrobeType.AgentHackerBacker:
                return TextManager.GetLoc("OUTFIT_BACKER");

            default:
            return TextManager.GetLoc("OUTFIT_DEFAULT");
        }
    }

    /// <summary>
    /// Only living agents controlled on this machine are respawned in place and announced with a
    /// clone-applied popup event.
    /// </summary>
    private void ApplyAssignedChanges()
    {
        foreach (AgentAI agent in m_DirtyAgents)
        {
            if (agent.IsLocallyControlled() && !agent.m_Dead)
            {
                LocalPlayer.ClientRespawnAtCurrentLocation(agent.GetClass());
                NetworkEventPopupManager.Get().ClientCloneAppliedEvent(agent.m_Class);
            }
        }
    }

    /// <summary>
    /// Follows the same priority as UpdatePreviewModel, except that NEW_CLONE is shown whenever a
    /// cloneable is selected, even with no agent. With no selection the title is cleared.
    /// </summary>
    public void SetPreviewModelTitle()
    {
        if (m_ShowingCurrentAgent)
        {
            m_ModelTitle.text = TextManager.GetLoc("CURRENT_AGENT");
        }
        else if (ShowingOriginalCloneable)
        {
            m_ModelTitle.text = TextManager.GetLoc("ORIGINAL_CLONEABLE");
        }
        else if (SelectedCloneable != null)
        {
            m_ModelTitle.text = TextManager.GetLoc("NEW_CLONE");
        }
        else
        {
            m_ModelTitle.text = string.Empty;
        }
    }

    /// <summary>
    /// Flips between the original cloneable and the composed clone, and always leaves the current
    /// agent view.
    /// </summary>
    public void OnToggleOriginal()
    {
        ShowingOriginalCloneable = !ShowingOriginalCloneable;
		m_ShowingCurrentAgent = false;
        UpdatePreviewModel();
    }

    private Wardrobe GetSelectedAgentWardrobe()
    {
        return CurrentAgent.m_Wardrobe;
    }

    protected void UpdateAvailableClothingColorPalettes()
    {
        // Palettes are filtered by the agent's current wardrobe type, not by
        // m_SelectedWardrobeType.
        m_ClothingColorPalettes = CurrentAgent == null ? m_EmptyColorPallets : Manager.GetWardrobeManager().GetClothingColorPalettes( CurrentAgent.m_Wardrobe.m_WardrobeType );
    }

    /// <summary>
    /// Selection goes through a coroutine so pending edits can be confirmed before the switch.
    /// </summary>
    public override void OnAgentSelected( AgentAI.AgentClass agent )
    {
        base.OnAgentSelected( agent );

        DoSelectAgentRoutine( agent );
    }

    public void RefreshData()
    {
    }

    private WardrobeManager.WardrobeType[] AvailableWardrobeTypes()
    {
        // With no agent, an empty array is returned, so the wardrobe type list shows nothing.
        return CurrentAgent == null ? new WardrobeManager.WardrobeType[ 0 ] : AgentAI.AvailableWardrobeTypes( CurrentAgent.GetClass() );
    }

    public int Count { get; private set; }

    /// <summary>
    /// Reads the filtered palette array directly, so an index outside it throws.
    /// </summary>
    public WardrobeManager.ColorPallet this[ int _index ]
    {
        get { return m_ClothingColorPalettes[_index]; }
    }

    /// <summary>
    /// The preview is refreshed only when the agent's wardrobe has body data.
    /// GetSelectedAgentWardrobe dereferences CurrentAgent, so an agent must be selected.
    /// </summary>
    public void OnItemSelected(WardrobeManager.ColorPallet selectedColorPalette, ListUi<WardrobeManager.ColorPallet> sourceList )
    {
        m_ShowingCurrentAgent = false;
        ShowingOriginalCloneable = false;
        m_SelectedColorPalette = selectedColorPalette;
        UpdateSelectedPaletteColors();

        Wardrobe wardrobe = GetSelectedAgentWardrobe();
        if ( wardrobe != null && wardrobe.GetBodyData() != null )
        {
            UpdatePreviewModel();
        }

        UpdateAssignedButton();
    }

    public bool IsListItemSelected(WardrobeManager.ColorPallet listItem, ListUi<WardrobeManager.ColorPallet> sourceList )
    {
        return m_SelectedColorPalette == listItem;
    }

    /// <summary>
    /// Membership is limited to the wardrobe types allowed for the current agent's class.
    /// </summary>
    public bool Contains( WardrobeManager.WardrobeType _t )
    {
        return AvailableWardrobeTypes().Contains( _t );
    }

    /// <summary>
    /// This checks the manager's full palette set, not the agent's filtered
    /// m_ClothingColorPalettes.
    /// </summary>
    public bool Contains( WardrobeManager.ColorPallet _t )
    {
        return Manager.GetWardrobeManager().m_ClothesColorPallets.Contains( _t );
    }

    public void OnItemSelected( WardrobeManager.WardrobeType listItem, ListUi<WardrobeManager.WardrobeType> sourceList )
    {
        m_SelectedWardrobeType = listItem;

        ShowingOriginalCloneable = false;
        UpdatePreviewModel();
        UpdateSelectedOutfit();
        UpdateAssignedButton();
    }

    public bool IsListItemSelected(WardrobeManager.WardrobeType listItem, ListUi<WardrobeManager.WardrobeType> sourceList )
    {
        return m_SelectedWardrobeType == listItem;
    }

    /// <summary>
    /// Reverses StyleName by returning the first enum value whose label matches, or None when
    /// nothing matches. Because several options share the SOURCE label, picking it yields the first
    /// of them in enum order.
    /// </summary>
    protected WardrobeManager.AccessoryOptions AccessoryOptionsFromName( string name )
    {
        IEnumerable<WardrobeManager.AccessoryOptions> options = Enum.GetValues( typeof( WardrobeManager.AccessoryOptions ) ).Cast<WardrobeManager.AccessoryOptions>();
        foreach( WardrobeManager.AccessoryOptions option in options )
       {
            if ( StyleName( option ) == name )
            {
                return option;
            }
        }

        return WardrobeManager.AccessoryOptions.None;
    }

    /// <summary>
    /// The style list also sends its string events here, but only accessory list selections change
    /// anything.
    /// </summary>
    public void OnItemSelected(string listItem, ListUi<string> sourceList )
    {
        if (sourceList == AccessoryItemsListUi)
        {
            m_SelectedAccessoryOptions = AccessoryOptionsFromName( listItem );
            ShowingOriginalCloneable = false;
            UpdatePreviewModel();
            UpdateSelectedStyle();
            UpdateAssignedButton();
        }
    }

    public bool IsListItemSelected(string listItem, ListUi<string> sourceList )
    {
        return sourceList == AccessoryItemsListUi && StyleName(m_SelectedAccessoryOptions) == listItem;
    }

    /// <summary>
    /// The trim color is written straight to the user configuration. It is not counted by
    /// IsAgentDirty and is saved by CheckAndSaveTrimColor on disable.
    /// </summary>
    public void OnItemSelected(Color listItem, ListUi<Color> sourceList)
    {
		if (SaveGame.CurrentUser.UserConfiguration.UserColor == listItem)
		{
			return;
		}
		SaveGame.CurrentUser.UserConfiguration.UserColor = listItem;
		UpdatePreviewModel();
		UpdateAssignedButton();
    }

    /// <summary>
    /// While visible with unapplied edits, it starts the confirmation coroutine and reports false,
    /// so the caller has to ask again once that finishes.
    /// </summary>
    public override bool CanClose
    {
        get
        {
            if ( IsVisible() )
            {
                if( IsAgentDirty() )
                {
                    StartCoroutine( ConfirmApplyChangesRoutine() );
                    return false;
                }
            }           
            return base.CanClose;
        }
    }

    protected CloneableData SelectedCloneable
    {
        get
        {
            // Returns null when the clone manager is missing, checked through Unity's object bool
            // conversion.
            return !Manager.GetCloneManager() ? null : Manager.GetCloneManager().GetCloneableData( m_SelectedCloneableId );
        }
    }

    protected AgentAI CurrentAgent
    {
        get
        {
            return m_CurrentAgent;
        }

        // Assigning a different agent moves the NextCloneableIdChanged subscription from the old
        // agent to the new one; assigning the same agent does nothing.
        set
        {
            if( m_CurrentAgent != value )
            {
                DeregisterAIListeners();

                m_CurrentAgent = value;

                RegisterAIListeners();
            }
        }
    }

    /// <summary>
    /// Deregisters first so that repeated calls, such as on each enable, never attach the handler
    /// twice.
    /// </summary>
    private void RegisterAIListeners()
    {
        DeregisterAIListeners();

        if (m_CurrentAgent)
        {
            m_CurrentAgent.NextCloneableIdChanged += OnNextCloneableChanged;
        }
    }

    private void DeregisterAIListeners()
    {
        if( m_CurrentAgent )
        {
            m_CurrentAgent.NextCloneableIdChanged -= OnNextCloneableChanged;
        }
    }

    /// <summary>
    /// Only redraws the list so it reflects the agent's new pending clone.
    /// </summary>
    private void OnNextCloneableChanged()
    {
        CloneableListUi.UpdateListElements();
    }

    /// <summary>
    /// With unapplied edits, the base close runs only after the confirmation coroutine completes.
    /// </summary>
    public override Coroutine DoCloseRoutine()
    {
        if (IsAgentDirty())
        {
            return WaitThenInvoke(StartCoroutine(ConfirmApplyChangesRoutine()), base.DoCloseRoutine);
        }
        else
        {
            return base.DoCloseRoutine();
        }
    }

    public Coroutine DoSelectAgentRoutine( AgentAI.AgentClass agent )
    {
        return StartCoroutine( SelectAgentRoutine( agent ) );
    }

    /// <summary>
    /// Prompts about unapplied edits before the switch, then loads the new agent's pending values.
    /// RoutineBegin and RoutineEnd bracket the whole routine.
    /// </summary>
    private IEnumerator SelectAgentRoutine( AgentAI.AgentClass agent = AgentAI.AgentClass.NONE, bool closing = false )
    {
        RoutineBegin();

        if( IsAgentDirty() )
        {
            yield return StartCoroutine( ConfirmApplyChangesRoutine() );
        }

        CurrentAgent = AgentAI.GetAgent( agent );
        OnSelectedAgentChanged();

        RoutineEnd();
    }

    /// <summary>
    /// When the agent cannot be assigned, edits are reverted without asking. Otherwise a yes/no box
    /// decides between OnAssign and revert. The yield sits outside the try because C# does not
    /// allow yield return inside a try block that has a catch, and exceptions are logged so that
    /// RoutineEnd is still reached.
    /// </summary>
    private IEnumerator ConfirmApplyChangesRoutine()
    {
        RoutineBegin();

        if( CanAssign() )
        {
            yield return Manager.GetUIManager().DoModalMessageBox( TextManager.GetLoc("APPLY_CLONE_CHANGES_TITLE"), TextManager.GetLoc("APPLY_CLONE_CHANGES_MSG"), InputBoxUi.InputBoxTypes.MbOkcancel, TextManager.GetLoc("YES"), TextManager.GetLoc("NO"));
           
            try
            {
                if ( Manager.GetUIManager().InputOk() )
                {
                    OnAssign();
                }
                else
                {
                    RevertChanges();
                }
            }
            catch ( Exception ex )
            {
                Debug.LogError( "Exception in ConfirmApplyChangesRoutine " + ex );
            }
        }
        else
        {
            RevertChanges();
        }

        RoutineEnd();
    }

    /// <summary>
    /// Reverting means reloading every selection from the agent's pending values.
    /// </summary>
    private void RevertChanges()
    {
        OnSelectedAgentChanged();
    }

    /// <summary>
    /// The agent is dirty when the cloneable, palette index, wardrobe type or accessory options
    /// differ from its pending values; the trim color is not checked. A null selected cloneable or
    /// palette is not counted. For example, NextClothingPalette 2 with a selected palette at index
    /// 3 makes it dirty.
    /// </summary>
    private bool IsAgentDirty()
    {
        if ( CurrentAgent == null )
        {
            return false;
        }
        if ( SelectedCloneable != null && CurrentAgent.NextCloneableId != SelectedCloneable.m_ID )
        {
            return true;
        }
        if ( m_SelectedColorPalette != null && CurrentAgent.NextClothingPalette != Manager.GetWardrobeManager().GetColorPaletteIndex( m_SelectedColorPalette ) )
        {
            return true;
        }
        if ( CurrentAgent.NextWardrobeType != m_SelectedWardrobeType ) 
        {
            return true;
        }
        if ( CurrentAgent.NextAccessoryOptions != m_SelectedAccessoryOptions )
        {
            return true;
        }

        return false;
    }

    public bool IsListItemSelected(Color listItem, ListUi<Color> sourceList)
    {
        return SaveGame.CurrentUser.UserConfiguration.UserColor == listItem;
    }

    /// <summary>
    /// Queues every agent returned by AgentAI.GetAgents for respawn on disable, skipping ones
    /// already in the list.
    /// </summary>
    protected void DirtyAllAgents()
    {
        List<AgentAI> agents = AgentAI.GetAgents();
        foreach( AgentAI agent in agents )
        {
            m_DirtyAgents.AddUnique( agent );
        }
    }

    protected void UpdateAssignedButton()
    {
        // Apply is visible only for a locally controlled agent with unapplied edits.
        AssignButton.gameObject.SetActive( CurrentAgent != null && CurrentAgent.IsLocallyControlled() && IsAgentDirty());
    }

    public void ShowClone( AgentAI.AgentClass agentClass )
    {

    }

    /// <summary>
    /// Re-evaluated on every panel update so Apply tracks changes in the agent's state.
    /// </summary>
    protected override void UpdateMenuPanel()
    {
        base.UpdateMenuPanel();

        this.UpdateAssignedButton();
    }
}
