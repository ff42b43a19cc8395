/*
 * Pairs a display name with an integer index, set through the two-argument constructor or later
 * through the properties.
 */
using System;


namespace OMN3.Utils
{
    public class ComboItem
    {
        public ComboItem() { }
        public ComboItem(string aName, int aIndex)
        {
            this.Name = aName;
            this.Index = aIndex;
        }

        public string Name { get; set; }
        public int Index { get; set; }
    }

}
