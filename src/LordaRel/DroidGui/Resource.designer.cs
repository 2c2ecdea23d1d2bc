#pragma warning disable 1591

namespace LordaRel.DroidGui
{
	[System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Android.Build.Tasks", "1.0.0.0")]
	public partial class Resource
	{

		static Resource()
		{
			global::Android.Runtime.ResourceIdManager.UpdateIdValues();
		}

		public partial class Drawable
		{
			
			// aapt resource value: 0x7f02000e
			public static int button_cross = 2130837518;
			
			// aapt resource value: 0x7f020010
			public static int refresh_shadow = 2130837520;
			
			static Drawable()
			{
				global::Android.Runtime.ResourceIdManager.UpdateIdValues();
			}

			private Drawable()
			{
			}
		}
	}
}
#pragma warning restore 1591
