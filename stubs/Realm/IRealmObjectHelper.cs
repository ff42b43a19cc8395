// Stand-in for Realm: the helper interface that woven classes implement.
namespace Realms.Weaving
{
    public interface IRealmObjectHelper
    {
        /// <summary>Writes the unmanaged values of instance into the realm after it became managed.</summary>
        void CopyToRealm(RealmObject instance, bool update, bool skipDefaults);

        RealmObject CreateInstance();

        bool TryGetPrimaryKeyValue(RealmObject instance, out object value);
    }
}
