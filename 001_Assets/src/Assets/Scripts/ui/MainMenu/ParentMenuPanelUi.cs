/*
 * Shows one child page at a time inside this panel and keeps a row of selection buttons in step
 * with the pages. Child pages come either from the immediate children of m_Root or, when no root
 * is set, from the panels the selection buttons point at. Switching pages runs a coroutine that
 * first closes every visible child, waiting on any child that returns a close routine, and then
 * activates the chosen page. Busy and close checks cover the children as well as this panel, so a
 * busy or unclosable child blocks switching and closing.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.ui.MainMenu
{
    public class ParentMenuPanelUi : MenuPanelUi
    {
        [Tooltip("Set this to default page")]
        public MenuPanelUi m_DefaultPage;
        [Tooltip("Contains buttons used for selecting current child menu")]
        public RectTransform m_MenuSelectionButtonPanelTransform;
        [Tooltip("Returns to last child panel that was opened when this panel re-opens")]
        public bool m_RememberLastPage = true;
        [Tooltip("Set the parent of child menus, all immediate children of root are child menus.")]
        public RectTransform m_Root;

        /// <summary>
        /// Filled lazily by MenuSelectionButtons and never rebuilt afterwards, so each button's
        /// handler is attached only once and buttons added later are not picked up.
        /// </summary>
        protected MenuSelectionButton[] m_MenuSelectionButtons;

        public MenuSelectionButton[] MenuSelectionButtons
        {
            get
            {
                if (m_MenuSelectionButtons == null)
                {
                    // Inactive buttons are included; with no button panel assigned the cache
                    // becomes an empty array instead of staying null.
                    m_MenuSelectionButtons = m_MenuSelectionButtonPanelTransform != null ? m_MenuSelectionButtonPanelTransform.GetComponentsInChildren<MenuSelectionButton>(true) : new MenuSelectionButton[0];
                    foreach (MenuSelectionButton menuSelectionButton in m_MenuSelectionButtons)
                    {
                        // Clicking a button routes its panel to ShowPage, so a button with no
                        // panel leads to ShowPage(null), which only closes the visible children.
                        menuSelectionButton.MenuSelectionAction += ShowPageAction;
                    }
                }
                return m_MenuSelectionButtons;
            }
        }

        private void ShowPageAction(MenuPanelUi menuPanel)
        {
            ShowPage(menuPanel);
        }

        public override bool IsBusy
        {
            get { return base.IsBusy || AnyChildBusy; }
        }

        public bool AnyChildBusy
        {
            get
            {
                return ChildMenuPanels.Any(childMenuPanel => childMenuPanel.IsBusy);
            }
        }

        public override bool CanClose
        {
            get { return base.CanClose && AllChildrenCanClose; }
        }

        public bool AllChildrenCanClose
        {
            get
            {
                return ChildMenuPanels.All(childMenuPanel => childMenuPanel.CanClose);
            }
        }

        public List<MenuPanelUi> ChildMenuPanels
        {
            get
            {
                // A new list is built on every access: with m_Root unset it is the buttons'
                // non-null panels in button order, otherwise every MenuPanelUi directly under the
                // root, inactive ones included.
                return !m_Root
                    ? MenuSelectionButtons
                    .Select(menuSelectionButton => menuSelectionButton.MenuPanel)
                    .Where(childMenuPanelUi => childMenuPanelUi != null)
                    .ToList()
                    : m_Root.gameObject.GetComponentsInImmediateChildren<MenuPanelUi>(true).ToList();
            }
        }

        public MenuPanelUi CurrentMenuPanel
        {
            get
            {
                // Null when no child GameObject is active, for example before the first page has
                // been shown.
                return ChildMenuPanels.FirstOrDefault(childMenuPanel => childMenuPanel.gameObject.activeSelf);
            }
        }

        protected override void MenuPanelAwake()
        {
            // Subscribes to the children found at awake time, so enabling any of them is re-raised
            // through this panel's own event.
            foreach (MenuPanelUi childMenuPanelUi in ChildMenuPanels)
            {
                childMenuPanelUi.MenuPanelEnabledAction += OnChildEnabled;
            }

            base.MenuPanelAwake();
        }

        protected virtual void OnChildEnabled(MenuPanelUi obj)
        {
            if(MenuPanelEnabledAction != null)
            {
                MenuPanelEnabledAction(obj);
            }
        }

        protected override void OnMenuPanelEnable()
        {
            // Runs before the button refresh, but ShowPage only starts a coroutine, so the
            // highlight set here can lag until the coroutine refreshes the buttons again.
            ShowDefaultPage();
            UpdateMenuSelectionButtons();
            base.OnMenuPanelEnable();
        }

        public void ShowDefaultPage()
        {
            if(m_DefaultPage.IsAvailable())
            {
                ShowPage(m_DefaultPage);
            }
            else
            {
                // Falls back to the first button whose panel is available; if there is none this
                // is null and ShowPage only closes the visible children.
                MenuPanelUi firstMenuPanel = GetFirstAvailable();
                ShowPage(firstMenuPanel);
            }
        }

        public virtual bool ShowPage(int index)
        {
            // An index equal to or past the end returns false, e.g. ShowPage(3) with three
            // children.
            if (ChildMenuPanels.Count <= index)
            {
                return false;
            }

            return ShowPage(ChildMenuPanels[index]);
        }

        public virtual bool ShowPage(MenuPanelUi menuPage)
        {
            // Refuses while this panel or any child is busy, so two page switches cannot overlap.
            if(IsBusy)
            {
                return false;
            }

            // The parent is shown first, so it can end up visible even when the check below
            // refuses the switch.
            if(!IsVisible())
            {
                Show(true);
            }

            // A current page whose CanClose is false blocks the switch and no coroutine starts.
            if (CurrentMenuPanel != null && CurrentMenuPanel.CanClose == false)
            {
                return false;
            }

            StartCoroutine(ShowPageCoroutine(menuPage));
            // True only means the switch was started; the page becomes active later in the
            // coroutine.
            return true;
        }

        private IEnumerator ShowPageCoroutine(MenuPanelUi menuPage)
        {
            // Paired with the RoutineEnd at the end of the coroutine, bracketing the whole switch.
            RoutineBegin();

            Coroutine closeChildrenRoutine = DoCloseChildren();

            if (closeChildrenRoutine != null)
            {
                yield return closeChildrenRoutine;
            }

            if (menuPage != null)
            {
                menuPage.gameObject.SetActive(true);

                Manager.GetAudioManager().Play(Manager.GetAudioManager().m_SelectMenuPanel);

                if(m_RememberLastPage)
                {
                    // With m_RememberLastPage set, the shown page replaces the default, so the
                    // next enable reopens it through ShowDefaultPage.
                    m_DefaultPage = menuPage;
                }
            }

            // Refreshed after the page is activated so the matching button's highlight reflects
            // the new page.
            UpdateMenuSelectionButtons();

            RoutineEnd();
        }

        public Coroutine DoCloseChildren()
        {
            // Children without a close routine are deactivated on the spot; at the first child
            // that returns one, the rest of the work is handed to CloseChildrenRoutine. Null means
            // every visible child was already closed synchronously.
            foreach (MenuPanelUi childMenuPanelUi in ChildMenuPanels)
            {
                if (childMenuPanelUi.IsVisible())
                {
                    Coroutine closeChildRoutine = childMenuPanelUi.DoCloseRoutine();

                    if (closeChildRoutine == null)
                    {
                        childMenuPanelUi.gameObject.SetActive(false);
                    }
                    else
                    {
                        return StartCoroutine(CloseChildrenRoutine(closeChildRoutine, childMenuPanelUi.gameObject));
                    }
                }
            }

            return null;
        }

        public override Coroutine DoCloseRoutine()
        {
            Coroutine closeChildRoutine = DoCloseChildren();

            // When a child needs time to close, this panel's own close routine starts only after
            // the children have finished.
            return closeChildRoutine != null ? WaitThenInvoke(closeChildRoutine, base.DoCloseRoutine) : base.DoCloseRoutine();
        }

        private IEnumerator CloseChildrenRoutine(Coroutine waitRoutine, GameObject waitObject)
        {
            RoutineBegin();
            // CloseChildrenRoutine has its own RoutineBegin and RoutineEnd pair, so it also
            // brackets the wait on the children.
            yield return waitRoutine;

            waitObject.gameObject.SetActive(false);

            // Rescans every child after the awaited one is deactivated, waiting on each remaining
            // visible child in turn.
            foreach (MenuPanelUi childMenuPanelUi in ChildMenuPanels)
            {
                if (childMenuPanelUi.IsVisible())
                {
                    // These children are deactivated after their close routines are
                    // awaited.
                    Coroutine closeChildRoutine = childMenuPanelUi.DoCloseRoutine();
                    if (closeChildRoutine != null)
                        yield return closeChildRoutine;
                    childMenuPanelUi.gameObject.SetActive(false);
                }
            }
            
            RoutineEnd();
        }

        private IEnumerable<MenuPanelUi> GetChildMenuPanels()
        {
            List<MenuPanelUi> menuPanels = new List<MenuPanelUi>();
            // Also collects MenuPanelUi components on this GameObject itself and on inactive
            // descendants at any depth.
            gameObject.GetComponentsInChildren(true, menuPanels);
            return menuPanels;
        }

        private MenuPanelUi GetFirstAvailable()
        {
            // Button order decides which page wins, and a page with no button is never chosen
            // here.
            return MenuSelectionButtons.Where(menuSelectionButton => menuSelectionButton.MenuPanel != null)
                .Where(menuSelectionButton => menuSelectionButton.MenuPanel.IsAvailable())
                .Select(menuSelectionButton => menuSelectionButton.MenuPanel).FirstOrDefault();    
        }

        private void UpdateMenuSelectionButtons()
        {
            foreach (MenuSelectionButton menuSelectionButton in MenuSelectionButtons)
            {
                // Buttons without a panel are left as they are; the others are shown and
                // highlighted while their page is active, or hidden when the page is unavailable.
                if (menuSelectionButton.MenuPanel != null)
                {
                    if (menuSelectionButton.MenuPanel.IsAvailable())
                    {
                        menuSelectionButton.gameObject.SetActive(true);
                        menuSelectionButton.Highlight(menuSelectionButton.MenuPanel.gameObject.activeSelf);
                    }    
                    else
                    {
                        menuSelectionButton.gameObject.SetActive(false);
                    }
                }
            }
        }
    }
}
