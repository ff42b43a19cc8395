using System;

namespace VeldeLia
{
    /// <summary>
    /// Where a tile starts in a legacy map package; -1 marks a tile the package does not hold.
    /// </summary>
    [Serializable]
    public struct Index
    {
        public int Offset;
    }
}
