/*
 * Serves display strings by key from one shared instance, which is created and filled by Load on
 * first access. GetMessage returns the key itself when no entry exists or the stored text is
 * empty.
 */
using System.Collections.Generic;

namespace TelreTra.Services
{
    public class MessagesService
    {
        public MessagesService(){}

        public virtual void Load()
        {
            // Dictionary.Add throws on a duplicate key, so a second Load on the same instance
            // fails; GetInstance calls Load only once.
            _stringResource.Add("InvalidEmail", "Invalid Email.");
            _stringResource.Add("FillAllFields", "All fields are required.");
            _stringResource.Add("InvalidEmailPassTryAgain", "Invalid Email or Password. Please try again.");
            _stringResource.Add("WaitContactingMelvatraCloud", "Please wait while contacting Melvatra Cloud.");
            _stringResource.Add("SideLoadRunningOn", "Running On");
            _stringResource.Add("SideLoadMapsFrom", "SideLoadMapsFrom");
            _stringResource.Add("MapNotFoundLocallyTryMapSync", "MapNotFoundLocallyTryMapSync");
            _stringResource.Add("EnterPlaceName", "Find Place");
            _stringResource.Add("FindPlaceString", "Please enter a place name to search for.");
        }

        public virtual string GetMessage(string key)
        {
            string _r;
            // For a missing key, TryGetValue sets _r to null, which the check below handles like
            // empty text; for example, GetMessage("Unknown") returns "Unknown".
            _stringResource.TryGetValue(key, out _r);
            if (string.IsNullOrEmpty(_r))
                return key;
            return _r;
        }

        readonly Dictionary<string, string> _stringResource = new Dictionary<string, string>();
        static MessagesService _instance;
        public static MessagesService GetInstance()
        {
            if (_instance != null)
                return _instance;
            // This creates the base type, so subclass overrides of Load or GetMessage are not used
            // through this accessor.
            _instance = new MessagesService();
            _instance.Load();
            return _instance;
        }
    }
}
