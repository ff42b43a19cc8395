/*
 * Async callback signatures for item taps, refreshes, folder refreshes and show-on-map changes;
 * this ItemTappedDelegate takes a GMItem, unlike the Track-based one in OMN2.Map.
 */
using System.Threading.Tasks;

namespace OMN3.Models
{
    public delegate Task ItemTappedDelegate(GMItem item);

    public delegate Task RefreshDelegate();

    public delegate Task RefreshFolderDelegate(GMItem gmItem);

    public delegate Task ShowOnMapChangeDelegate(GMItem item);
}
