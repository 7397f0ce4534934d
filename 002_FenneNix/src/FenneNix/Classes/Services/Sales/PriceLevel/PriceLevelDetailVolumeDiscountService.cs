/*
 * Lists volume breaks for display, ordering them by starting quantity and giving each one an upper
 * bound taken from the next break.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FenneNix
{
    public class PriceLevelDetailVolumeService : DataServiceAttributes<PriceLevelDetailVolume>
    {
        public PriceLevelDetailVolumeService(SessionInfo session)
            : base(session, "tblPriceLevelDetail", "PriceLevelDetailID", RecordTypeEnum.PriceLevelDetailVolume, true)
        {

        }

        public override List<PriceLevelDetailVolume> PagedList(Filter filter, Sort sort, Paging paging)
        {
            List<PriceLevelDetailVolume> list = base.PagedList(filter, sort, paging);
            // Sorting happens after the page is fetched, so the order and the bounds cover only
            // the rows on this page. For example, breaks from 1, 10 and 50 get To values 9, 49 and
            // the AndAbove text.
            list = list.OrderBy(i => i.FromQuantity).ToList();
            foreach (var item in list)
            {
                var next = Next(list, item);
                if (next != null)
                {
                    item.To = (next.FromQuantity - 1).ToString();
                }
                else
                {
                    item.To = Resources.EmailMsgs.AndAbove;
                }
            }
            return list;
        }

        private T Next<T>(IList<T> list, T item)
        {
            // Returns the item after the given one, or the type's default (null for these rows)
            // after the last one.
            int nextIndex = list.IndexOf(item) + 1;
            if (nextIndex == list.Count)
                return default(T);
            return list[nextIndex];
        }
    }
}
