/*
 * Android entry activity that starts the shared Forms app. It sets the toolbar and tab layouts,
 * initializes Forms, the current-activity plugin and the ZXing scanner, then loads App. It keeps
 * itself in a static AndroidContext for platform code. It passes permission results to the ZXing
 * handler so the scanner's permission prompts can complete.
 */
using System.Diagnostics;
using Xamarin.Forms;
using Plugin.CurrentActivity;
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.OS;
using Xamarin.Auth;
using ZXing.Net.Mobile.Forms.Android;
using Android.Content.PM;
using Xamarin.Forms.Platform.Android;
using Plugin.Notifications;

namespace norvinex.Droid
{
	/// <summary>
	/// Orientation and screen-size changes are handled by the running activity instead of
	/// recreating it, so the Forms app is not reloaded on rotation.
	/// </summary>
	[Activity(Label = "BoxPointer", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.Orientation | ConfigChanges.ScreenSize)]
	public class MainActivity : FormsAppCompatActivity
	{
		public static Android.Content.Context AndroidContext { get; private set; }

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
			FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

			// Assigned before Forms starts so code run during LoadApplication can already reach
			// it; it always refers to the most recently created instance.
			AndroidContext = this;

			global::Xamarin.Forms.Forms.Init(this, bundle);
			CrossCurrentActivity.Current.Init(this, bundle);

			ZXing.Net.Mobile.Forms.Android.Platform.Init();
			// Scanner support is initialized before LoadApplication builds any page that may use
			// it.
			LoadApplication(new App());
		}

		public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Android.Content.PM.Permission[] grantResults)
		{
			// Only the ZXing handler receives the results; the base implementation is not called.
			global::ZXing.Net.Mobile.Android.PermissionsHandler.OnRequestPermissionsResult(requestCode, permissions, grantResults);
		}
	}
}
