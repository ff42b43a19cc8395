/*
 * Abstract GPBase subclass that adds no members of its own.
 */
using OMN2.Grids;

namespace OMN2.Grids.GPs
{
    public abstract class GPBaseGeodesic : GPBase
    {
        
    }
}
