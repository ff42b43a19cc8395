/*
 * Route-editing types: an async navigation callback, plus options choosing waypoint icon or icon
 * style, on or off a route, and line or segment style.
 */
using System.Threading.Tasks;

namespace OMN3.UI
{
    public delegate Task GotoDelegate();

    public enum RouteEditingIconOption
    {
        WpIcon,
        WpIconOnRoute
    }

    public enum RouteEditingIconStyleOption
    {
        WpIconStyle,
        WpIconStyleOnRoute
    }

    public enum RouteEditingLineStyleOption
    {
        LineStyle,
        SegmentStyle
    }
}
