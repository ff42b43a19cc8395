/*
 * Refreshes Android resource ID values once, when the Resource class is first used.
 */
#pragma warning disable 1591

namespace OMN3.Droid
{
	[global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
        static Resource()
        {
            // The static constructor runs this once, before any member of Resource is accessed.
            global::Android.Runtime.ResourceIdManager.UpdateIdValues();
        }
	}
}
#pragma warning restore 1591
