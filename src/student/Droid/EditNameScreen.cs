using System.Linq;
using LordaRel.DroidLib;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using classmon.Mon;
using student.UI;
using Android.Provider;




namespace Student.Droid
{
    [Activity(Label = @"EyeStudy Setup")]
    public class EditNameScreen : Activity
    {
        private string student_name = string.Empty;
        public EditNameScreen() {       

        }

        EditText editTextBox;
        Button saveButton;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            SetContentView(Resource.Layout.username);

            // Get our UI controls from the loaded layout:
            editTextBox = FindViewById<EditText>(Resource.Id.editText1);
            saveButton = FindViewById<Button>(Resource.Id.button2); 

            editTextBox.Text = Intent.GetStringExtra("FirstData");
            saveButton.Click += delegate {
                show_next();
            };

        }//OnCreate

        void show_next()
        {
            student_name = editTextBox.Text;
            // Only an exactly empty string is refused; a name of spaces alone passes and is saved.
            if (student_name == string.Empty)
            {
                var builder = new AlertDialog.Builder(this);
                builder.SetMessage("Please enter name first");
                builder.SetPositiveButton("OK", delegate { });
                builder.Show();
                return;
            }

            
            // The name is persisted before the result is set, so it survives even if the caller
            // never reads the result.
            Ini.do_set(En.student_name, student_name);
            Ini.save();
            Intent resultData = new Intent();
            resultData.PutExtra("NameResult", student_name);
            SetResult(Result.Ok, resultData);

            // The photo choice is asked one second later; until a button is pressed the activity
            // stays open.
            XTimer.SetTimeout(1000, () =>
                              {
                                  var builder = new AlertDialog.Builder(this);
                                  builder.SetMessage("Great, now add an image of your face as your identity");
                                  builder.SetPositiveButton("Photo Library", delegate
                                  {                                      
                                      // This extra is added to the same intent already passed to
                                      // SetResult, so the caller sees it when the activity
                                      // finishes.
                                      resultData.PutExtra("UsingCamera", false);
                                      this.Finish();
                                  });

                                  // The negative button is used for Camera, so "Photo Library"
                                  // reports false and "Camera" true.
                                  builder.SetNegativeButton("Camera", delegate
                                  {
                                      resultData.PutExtra("UsingCamera", true);
                                      this.Finish();
                                  });
                                  builder.Show();
                              });



        }//show_next

    }//EditName
}
