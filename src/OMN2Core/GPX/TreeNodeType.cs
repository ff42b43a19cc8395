/*
 * Kinds of node in a GPX tree, from root down to track segment.
 */
namespace OMN2Core.GPX
{
    public enum TreeNodeType
    {
        Nothing,
        Root,
        Waypoints,
        Route,
        Track,
        TrackSeg
    }
}
