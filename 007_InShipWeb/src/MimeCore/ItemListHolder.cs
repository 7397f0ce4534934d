/*
 * Wraps one ObjectList, created with the holder and handed out by reference from GetItems.
 */
using System;

namespace MimeCore
{
    internal sealed class ItemListHolder : ICloneable
    {
        public ObjectList GetItems()
        {
	        return this.items;
        }

        public Object Clone()
        {
	        // Shallow copy, so every clone shares the same ObjectList instance.
	        return this.MemberwiseClone();
        }

        private ObjectList items = new ObjectList();
    }
}
