#pragma warning disable 1591

namespace GalveTro.Droid
{
	// Aapt-generated file defining resource identifiers.
	// This file should not be modified manually. Your changes may be overwritten.
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "13.2.2.120")]
	public partial class Resource
	{
		public partial class Style
		{
			static Style()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Style()
			{
			}
		}
	}
}
