// Stand-in for Azure Mobile Apps' Eventing namespace, which the app only imports: the event type
// that the client's event manager would publish.
namespace Microsoft.WindowsAzure.MobileServices.Eventing
{
    public interface IMobileServiceEvent
    {
        string Name { get; }
    }
}
