/*
 * Keeps the plug-in's baskets in Store._PartsStore and the subcategories of KSP's "Filter by
 * Function" category in step, pairing basket PanelId with subcategory index. AutoPutFiltres
 * creates a KSP basket for each index that lacks one, copying the stock filter's name, message,
 * test, label and icon, and on pass 2 applies every basket back through Refresh. Refresh puts a
 * basket's label and icon on its subcategory and makes the subcategory ask the store which parts
 * pass. AddAddonFilter adds a MOD basket at index RDBaskets.Count together with a new subcategory.
 */
using System.Collections.Generic;
using KSP.UI.Screens;
using RUI.Icons.Selectable;
using UnityEngine;

namespace SuperFilter
{
    // Stands the baskets one to one, by PanelId, on the subcategories of the "Filter by Function" filter.
    public class AutoSubsterer
    {
        private Store _settings;

        public AutoSubsterer(Store set)
        {
            _settings = set;
        }

        private PartCategorizer.Category FunctionFilter()
        {
            return PartCategorizer.Instance.filters.Find((PartCategorizer.Category f) => f.button.categoryName == "Filter by Function");
        }

        private RDBasket Basket(int panelId)
        {
            return _settings._PartsStore.RDBaskets.Find((RDBasket f) => f.PanelId == panelId);
        }

        public void AutoPutFiltres(int pass)
        {
            List<PartCategorizer.Category> subcategories = FunctionFilter().subcategories;
            for (int i = 0; i < subcategories.Count; i++)
            {
                // A basket that already exists, such as one loaded from the save, is left as it
                // is.
                if (Basket(i) == null)
                {
                    _settings._PartsStore.CreateNewBasket(i);
                    RDBasket basket = Basket(i);
                    basket.filterType = RDBasket.FilterType.KSP;
                    basket.ID = subcategories[i].exclusionFilter.filterName;
                    basket.criteriaFailMessage = subcategories[i].exclusionFilter.criteriaFailMessage;
                    // The stock test is kept in the basket, because Refresh replaces the
                    // subcategory's own criteria with one that asks the store.
                    basket.TrueFilter = subcategories[i].exclusionFilter.criteria;
                    basket.buttonCategoryName = subcategories[i].button.categoryName;
                    basket.buttonIcon = subcategories[i].button.icon;
                    basket.buttoncolor = Color.white;
                }
                if (pass == 2)
                {
                    Refresh(i);
                }
            }
        }

        public void Refresh(int panelId)
        {
            List<PartCategorizer.Category> subcategories = FunctionFilter().subcategories;
            RDBasket basket = Basket(panelId);
            // Returns without change when there is no basket for the index or no subcategory at
            // it.
            if (basket == null || panelId >= subcategories.Count)
            {
                return;
            }
            subcategories[panelId].button.categoryName = basket.buttonCategoryName;
            subcategories[panelId].button.icon = basket.buttonIcon;
            // The lambda captures panelId, so each subcategory asks the store about its own
            // basket.
            subcategories[panelId].exclusionFilter.criteria = (AvailablePart part) => _settings._PartsStore.PanelFilterReturn(panelId, part);
        }

        public RDBasket AddAddonFilter(string name, Icon icon, Color color)
        {
            // The new basket's index is the basket count; with 12 baskets, for example, it gets
            // 12.
            int position = _settings._PartsStore.RDBaskets.Count;
            _settings._PartsStore.CreateNewBasket(position);
            RDBasket basket = Basket(position);
            basket.filterType = RDBasket.FilterType.MOD;
            basket.buttonCategoryName = name;
            basket.buttonIcon = icon;
            basket.buttoncolor = color;
            PartCategorizer.AddCustomSubcategoryFilter(FunctionFilter(), name, icon, (AvailablePart part) => _settings._PartsStore.PanelFilterReturn(position, part));
            Refresh(position);
            return basket;
        }
    }
}
