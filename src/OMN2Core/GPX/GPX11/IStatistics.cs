/*
 * Internal contract for GPX objects that compute their own distance.
 */
namespace OMN2Core.GPX.GPX11
{
    internal interface IStatistics
    {
        double CalculateDistance();
    }
}
