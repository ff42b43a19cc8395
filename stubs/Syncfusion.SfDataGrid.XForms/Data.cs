// Stand-in for Syncfusion.Data (Syncfusion.Data.Portable): the grid's collection view.
namespace Syncfusion.Data
{
    /// <summary>The grid's view of its ItemsSource; BeginInit defers row updates until EndInit.</summary>
    public interface ICollectionViewAdv
    {
        void BeginInit(bool deferRefresh);

        void EndInit();
    }
}

namespace Syncfusion.Data.Extensions
{
    /// <summary>Syncfusion's data helpers; the app imports the namespace and calls none of them.</summary>
    public static class FunctionalExtensions
    {
    }
}
