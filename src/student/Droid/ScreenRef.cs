using Android.App;
using student.UI;

namespace Student.Droid
{
    /// <summary>
    /// A screen of the shared GUI code, on Android: the activity that shows it.
    /// </summary>
    public class ScreenRef : GenericScreenRef
    {
        public Activity activity;

        public ScreenRef(Activity activity)
        {
            this.activity = activity;
        }
    }
}
