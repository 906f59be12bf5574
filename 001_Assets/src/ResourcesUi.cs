/*
 * Shows the player's current funds and researcher count on a HUD panel. Both labels refresh when
 * the funds value is broadcast, when progression resources or researched items change, when the
 * language changes, or when the panel is re-enabled. Awake registers every listener except the
 * language one, which follows enable and disable. OnDestroy removes the listeners Awake added. The
 * component also builds a hover tooltip with income, expenses and research progress, and its
 * button toggles the main menu only while a game is running.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;
using System.Globalization;
using Assets.Scripts.ui;

public class ResourcesUi : MonoBehaviour, ValueListener, IToolTipQuery {
    public UnityEngine.UI.Text m_Money, m_Researchers;
    public UnityEngine.UI.Button m_ToggleMainMenuButton;

    public Button ToggleMainMenuButton => m_ToggleMainMenuButton;

    void Awake(){
        m_Money.text = "";
        m_Researchers.text = "";
        m_ToggleMainMenuButton.onClick.AddListener(OnToggleMainMenu);

        // Only the float overload of ReceiveValueBroadcast refreshes the labels; int, string and
        // bool broadcasts on this ID are ignored.
        ValueBroadcaster._AddListener("PLAYER_CURRENT_FUNDS", this);

        UpdateValues();

        Manager.GetProgressionManager().OnResourcesChanged += OnResourcesChanged;
        Manager.GetItemManager().OnResearchedItemsChanged += OnResourcesChanged;
    }

    private void OnToggleMainMenu(){
        if (Manager.ptr.GameInProgress) {
            // Clears the current UI selection before the menu toggles, so the button is not left
            // selected.
            EventSystem.current.SetSelectedGameObject(null);
            Manager.GetUIManager().DoToggleMainMenu();
        }
    }

    void OnEnable(){
        UpdateValues();
        TextManager.LanguageChangedEvent += OnLanguageChanged;
    }
    void OnDisable(){
        TextManager.LanguageChangedEvent -= OnLanguageChanged;
    }

    void OnDestroy(){
        ValueBroadcaster._RemoveListener(ValueBroadcaster.GetIDIndex("PLAYER_CURRENT_FUNDS"), this);
        // The managers may already be gone while quitting.
        if (!Manager.ApplicationQuitting){
            Manager.GetProgressionManager().OnResourcesChanged -= OnResourcesChanged;
            Manager.GetItemManager().OnResearchedItemsChanged -= OnResourcesChanged;
        }
    }

    void OnLanguageChanged(){
        UpdateValues();
    }

    void OnResourcesChanged(){
        UpdateValues();
    }

    void UpdateValues(){
        // Funds refresh only when a money manager exists, but the researcher count always
        // refreshes. N2 uses the language's culture, so 1234.5 shows as "1,234.50" under an
        // English culture.
        if (Manager.GetMoneyManager() != null)
            m_Money.text = string.Format(TextManager.Get().CurrentCultureInfo, "{0:N2}", Manager.GetMoneyManager().GetCurrentFunds());

        m_Researchers.text = Manager.GetProgressionManager().GetResearcherCount().ToString(CultureInfo.InvariantCulture);
    }

    public void Show(bool show=true){
        gameObject.SetActive(show);
    }

    public void Hide(){
        gameObject.SetActive(false);
    }

    public void ReceiveValueBroadcast (float v, int id){
        UpdateValues();
    }
    
    public void ReceiveValueBroadcast (int v, int id){
    }
    
    public void ReceiveValueBroadcast (string v, int id){
    }

    public void ReceiveValueBroadcast (bool v, int id){
    }
    

    public string GetToolTipText(GameObject toolTipObject){
        string toRet = string.Empty;

        // change in funds
        toRet = toRet + MoneyManager.GetIncomeText() + "\n";
        toRet += MoneyManager.GetExpenseText();

        var researchedItems = Manager.GetItemManager().GetResearchedItems();
        // Adds the separator and research lines only when at least one item is researched, so no
        // trailing newline follows the expense text.
        if(researchedItems.Count > 0){ // if any researchable items were discovered, show %
            toRet += "\n";

            toRet += GetResearchDetailsTooltip(researchedItems);
        }
        
        return toRet;
    }

    private string GetResearchDetailsTooltip(List<ItemManager.ItemData> researchedItems){
        string toRet = string.Empty;
        foreach(var itemData in researchedItems){
            // Puts a newline before every item except the first.
            if(!string.IsNullOrEmpty(toRet)) {
                toRet += "\n";
            }
            // P0 shows the fraction as a whole percentage, so 0.456 becomes about 46%.
            toRet += $"{itemData.m_LocName} {itemData.ResearchProgressPct:P0}";
        }
        return toRet;
    }
}
