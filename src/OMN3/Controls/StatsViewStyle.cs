/*
 * Two display styles for a stats view, numbered from 1, not 0.
 */
namespace OMN3.Controls
{
    public enum StatsViewStyle
    {
        Compact = 1,
        Full = 2
    }
}
