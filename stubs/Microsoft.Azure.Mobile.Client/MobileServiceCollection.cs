// Stand-in for Azure Mobile Apps' MobileServiceCollection: the observable list that
// ToCollectionAsync fills with the query's results.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace Microsoft.WindowsAzure.MobileServices
{
    public class MobileServiceCollection<TTable, TCol> : ObservableCollection<TCol>
    {
        internal MobileServiceCollection(IEnumerable<TCol> items) : base(items)
        {
        }
    }
}
