using Android.OS;
using Android.App;
using Android.Content.PM;

namespace Student.Droid
{
    /// <summary>
    /// NoHistory keeps the splash off the back stack, so pressing Back from the main screen does
    /// not return here.
    /// </summary>
    [Activity(Label = "EyeStudy", MainLauncher = true,  NoHistory = true, Icon = "@drawable/icon")]
    public class SplashActivity : Activity
    {
        public SplashActivity()
        {
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.StartActivity(typeof(AppActivity));
        }

    } // SplashActivity
}
