/*
 * Represents one basket in the part filter: a named, iconed button with a panel position and a
 * list of parts. BasketFilterFunction decides membership. MOD baskets accept only parts listed in
 * RDParts. KSP baskets accept those parts and also any part their TrueFilter accepts, unless the
 * Store reports the part as moved. UnSet baskets accept nothing. Save writes the fields marked
 * Save_DefV plus one "part" value per listed part. Load reads them back, leaving the part names in
 * RDParts_prox rather than RDParts.
 */
using System;
using System.Collections.Generic;
using KSP.UI.Screens;
using RUI.Icons.Selectable;
using UnityEngine;
using UnityEngine.UI;



namespace SuperFilter
{
    public class RDBasket
    {
        public enum FilterType { KSP, MOD, UnSet };
        private Store _settings;
        public Texture OnTexture;
        public Texture OffTexture;

        [Save_DefV(true, false, "")]
        public string ID;
        [Save_DefV(true, false, "")]
        public string criteriaFailMessage;
        public List<AvailablePart> RDParts = new List<AvailablePart>();
        [Save_DefV(true, false, "")]
        public string buttonCategoryName;
        [Save_DefV(true, false, null)]
        public Icon buttonIcon;
        [Save_DefV(true, false, -1)]
        public int PanelId = -1;
        [Save_DefV(true, false, null)]
        public Color buttoncolor;
        [Save_DefV(true, false, FilterType.UnSet)]
        public FilterType filterType = FilterType.UnSet;


        internal List<string> RDParts_prox;
        internal int marker = -1;
        public Func<AvailablePart, bool> TrueFilter;

        private RDBasket() { }

        /// <summary>
        /// The textures start null so the work window builds them from buttonIcon on its first
        /// draw.
        /// </summary>
        public RDBasket(Store set)
        {
            OnTexture = OffTexture = null;
            _settings = set;
        }

        /// <summary>
        /// Example: a part listed in RDParts passes for KSP and MOD baskets. An unlisted part
        /// passes only a KSP basket whose TrueFilter accepts it and that the store does not report
        /// as moved.
        /// </summary>
        public bool BasketFilterFunction(AvailablePart avPart)
        {
            bool testMOD = this.MODTest(avPart);

            bool testKSP = false;
            // With no TrueFilter, a KSP basket behaves like a MOD basket and matches only listed
            // parts.
            if(this.filterType == FilterType.KSP && this.TrueFilter != null)
            {
                testKSP = KSPTest(avPart);
            }

            if (this.filterType == FilterType.KSP && testKSP == true)
            {
                return true;
            }

            if (this.filterType == FilterType.KSP && testMOD == true)
            {
                return true;
            }

            if (this.filterType == FilterType.MOD && testMOD == true)
            {
                return true;
            }


            return false;
        }


        private bool MODTest(AvailablePart avPart)
        {
            // Parts are matched by name, not by object identity.
            return RDParts.Exists(f => f.name == avPart.name);
        }

        /// <summary>
        /// Calls TrueFilter directly, so the caller must ensure it is set.
        /// </summary>
        public bool KSPTest(AvailablePart avPart)
        {
            if (!TrueFilter(avPart))
            {
                return false;
            }

            // Without a Store, no moved-part check is made and the TrueFilter result stands.
            if(_settings == null)
            {
                return true;
            }

            // A part reported as moved is excluded from this default filter even when TrueFilter
            // accepts it.
            if (_settings._PartsStore.MovedPartTest(avPart))
            {
                return false;
            }

            return true;
        }

        internal ConfigNode Save()
        {
            SaveLoad SL = new SaveLoad("[SuperFilter:RDBasket]", this);

            ConfigNode CN = new ConfigNode("Item");
            SL.PutValuesToSave(CN);

            // Each part is stored by name as a repeated "part" value.
            RDParts.ForEach(f => CN.AddValue("part", f.name));

            return CN;
        }

        internal void Load(ConfigNode CN)
        {
            SaveLoad SL = new SaveLoad("[SuperFilter:RDBasket]", this);
            SL.GetValuesFromSave(CN);

            String[] valueNames = CN.GetValues("part");
            // RDParts_prox is rebuilt on every Load, while RDParts is left untouched.
            RDParts_prox = new List<string>();
            foreach (String p in valueNames)
            {
                RDParts_prox.AddUnique(p);
            }
        }
    }
}
