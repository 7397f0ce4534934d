/*
 * KitItem is an item whose price is derived from its components' selections rather than stored.
 * Both constructors run SetDefaults, so Components starts as an empty list and the kit starts
 * active and unloaded. Price walks every component's selections. GetPreComponent looks a component
 * up by Id within that list.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;

namespace FenneNix
{
    public class KitItem : Item
    {
        private decimal _price;

        public KitItem(SessionInfo session)
            : base(session)
        {
            SetDefaults();
        }

        public KitItem()
        {
            SetDefaults();
        }

        [Display(ResourceType = typeof(Resources.PropertyNames))]
        public virtual decimal Price
        {
            get
            {
                // Recomputed on every read, overwriting the backing field, so a value given to the
                // setter is lost at the next get. Only selections that are included and active,
                // under an active component, count. Example: an active component with included,
                // active selections 2 × 5.00 and 1 × 3.00 gives 13.00. With no components the sum
                // is 0.
                _price = this.Components
                    .SelectMany(c => c.Selections, (c, s) => new { c, s })
                    .Where(a => a.s.IsIncluded && a.s.IsActive && a.c.IsActive)
                    .Select(r => new { Ext = r.s.QuantityPer * r.s.PricePer })
                    .Sum(r => r.Ext);
                return _price;
            }
            set { _price = value; }
        }

        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromRole]
        [NCExcludeFromLayout]
        public List<KitComponent> Components { get; set; }

        public KitComponent GetPreComponent(int preComponentid)
        {
            var query = from c in Components
                        where c.Id == preComponentid
                        select c;
            // Returns the first component whose Id matches, or null when none does.
            if (query.Count() == 0) return null;
            return query.FirstOrDefault();

        }
        [NCExcludeFromSave]
        [NCExcludeFromLoad]
        [NCExcludeFromLayout]
        public ItemImage DefaultImage { get; set; }

        private void SetDefaults()
        {
            // Starting with an empty list lets Price return 0 and GetPreComponent return null
            // before any components are loaded.
            Components = new List<KitComponent>();
            DefaultImage = new ItemImage();
            Type = ItemTypeEnum.Kit;
            ItemGroupRef = new EntityRef();
            IsActive = true;
            IsLoaded = false;
        }
    }
}
