// Stand-in for Forms9Patch.Droid: the app only imports the namespace, so this holds its settings type alone.
namespace Forms9Patch.Droid
{
    public static class Settings
    {
    }
}
