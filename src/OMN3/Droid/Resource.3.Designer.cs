#pragma warning disable 1591

namespace OMN3.Droid {
	
	
	/// <summary>
	/// Class providing access to application resources.
	/// </summary>
	public partial class Resource {
		
		public partial class Style {
			
			static Style() {
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}
			
			private Style() {
			}
		}
	}
}
#pragma warning restore 1591
