/*
 * Supplies the research list with items from the item manager's definitions. It keeps those that
 * pass an optional filter, are not equipped, and are either being researched or can be researched.
 * The list is rebuilt on enable and on RefreshData, then sorted so unfinished research comes
 * before completed research. Count, the indexer and Contains read this cached list, so they
 * reflect only the last rebuild.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Assets.Scripts.ui.Research
{
    public class ItemListComparer : IComparer<ItemManager.ItemData>
    {
        /// <summary>
        /// Orders by completion alone: incomplete before complete, and every other pair compares
        /// equal. List.Sort is unstable, so the order within each group may differ from the
        /// definition order.
        /// </summary>
        public int Compare( ItemManager.ItemData x, ItemManager.ItemData y )
        {
            if( x.ResearchComplete && !y.ResearchComplete )
            {
                return 1;
            }
            if( !x.ResearchComplete && y.ResearchComplete )
            {
                return -1;
            }

            return 0;
        }
    }

    public class ItemResearchListDataSource : MonoBehaviour, IListDataSource<ItemManager.ItemData>
    {
        private FilterDelegate m_FilterDelegate = null;
        private ItemListComparer m_ItemListComparer = new ItemListComparer( );

        /// <summary>
        /// The list is created when Unity constructs the component, so it already exists by the
        /// time OnEnable first rebuilds it.
        /// </summary>
        public ItemResearchListDataSource( )
        {
            this.AvailableResearchItems = new List<ItemManager.ItemData>( );
        }

        protected internal List<ItemManager.ItemData> AvailableResearchItems
        {
            get;
            private set;
        }

        public void SetFilter( FilterDelegate filterDelegate )
        {
            this.m_FilterDelegate = filterDelegate;
        }

        private void UpdateAvailableItemsList( )
        {
            // The list is cleared before the manager check, so with no item manager the source is
            // empty rather than holding stale items.
            this.AvailableResearchItems.Clear( );

            if( Manager.GetItemManager( ) == null )
            {
                return;
            }

            foreach( ItemManager.ItemData itemData in Manager.GetItemManager( ).m_ItemDefinitions.Where( this.DisplayInResearchList ) )
            {
                this.AvailableResearchItems.Add( itemData );
            }

            this.AvailableResearchItems.Sort( m_ItemListComparer );
        }

        private void OnEnable( )
        {
            this.UpdateAvailableItemsList( );
        }

        private bool DisplayInResearchList( ItemManager.ItemData itemData )
        {
            // The filter runs first, and a null filter admits every item.
            if( ( this.m_FilterDelegate != null ) && ( !this.m_FilterDelegate( itemData ) ) )
            {
                return false;
            }
            bool isEquipped = Manager.GetItemManager().IsEquipped( itemData );

            // Equipped items are excluded even while their research is underway.
            return !isEquipped && ( itemData.IsResearching() || itemData.CanBeResearch() );
        }

        public int Count
        {
            get
            {
                return this.AvailableResearchItems.Count;
            }
        }

        public ItemManager.ItemData this[ int _index ]
        {
            get
            {
                return this.AvailableResearchItems[ _index ];
            }
        }

        public void RefreshData()
        {
            this.UpdateAvailableItemsList();
        }

        public bool Contains( ItemManager.ItemData _t )
        {
            return this.AvailableResearchItems.Contains( _t );
        }
    }
}
