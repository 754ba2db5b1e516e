/*
 * Pairs a sequence of items with its range; the protected constructor starts with an empty
 * sequence, while a null sequence passed to the public one leaves Items null.
 */
using System.Collections.Generic;
using System.Linq;

namespace ImageVault.EPiServer.UI.Stores
{
    public class RangedItems<T>
    {
        public IEnumerable<T> Items { get; protected set; }
        public IvItemRange Range { get; protected set; }

        protected RangedItems()
        {
            Items = Enumerable.Empty<T>();
        }
        public RangedItems(IEnumerable<T> items, IvItemRange range) 
        {
            if (items != null)
            {
                Items = items;
            }
            Range = range;
        }
    }
}
