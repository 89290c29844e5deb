/*
 * Android launcher activity: it starts Xamarin.Essentials and Xamarin.Forms for itself, then hands
 * its screen to the shared App.
 */
using Android.App;
using Android.OS;
using Xamarin.Forms.Platform.Android;

namespace NORVATEC.Droid
{
    [Activity(Label = "NORVATEC", Icon = "@drawable/norvateclogo", Theme = "@style/MainTheme", MainLauncher = true)]
    public class MainActivity : FormsAppCompatActivity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            Xamarin.Essentials.Platform.Init(this, savedInstanceState);
            Xamarin.Forms.Forms.Init(this, savedInstanceState);
            // Forms.Init has to come before this, because building Xamarin.Forms pages needs it.
            LoadApplication(new App());
        }
    }
}
