using System;

namespace VeldeLia
{
    /// <summary>
    /// Tile index of a legacy map package: one entry per tile column and row of the package.
    /// </summary>
    [Serializable]
    public class Indices
    {
        public Index[,] AllIndices;
    }
}
