using System;
using System.Collections.Generic;
using LordaRel.DroidLib;
using LordaRel.DroidGui;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using classmon.Mon;
using student.UI;
using Environment = System.Environment;
using Android.Net.Wifi;  
using Android.Text.Format;
using Android.Provider;
using Android.Database;



namespace Student.Droid
{
    [Activity(Label = "Search by Teacher")]
    public class ConnectTeacherScreen : ActivityBase
    {
        public ConnectTeacherScreen()
        {

        }

        EditText editTextBox;
        ListView teachersList;
        Button  addButton;
        Button cancelButton;
        TextView teachersLabel;



        GenericGui gc = GenericGui.Instance;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.teach_connect);

            editTextBox = FindViewById<EditText>(Resource.Id.editText1);
            addButton = FindViewById<Button>(Resource.Id.button2);
            cancelButton = FindViewById<Button>(Resource.Id.button1);
            teachersLabel = FindViewById<TextView>(Resource.Id.textView2);
            teachersList = FindViewById<ListView>(Resource.Id.lsv);

            addButton.Click += delegate
            {
                string code = editTextBox.Text;
                // An empty code skips saving, but the screen still closes either way.
                if (code.Length>0) {
                    // The code is stored and written at once; nothing here checks for duplicates
                    // or whitespace-only codes.
                    Teacher.add(code);
                    Teacher.save();
                }
                Finish(); 
            };
            cancelButton.Click += delegate { Finish (); };



            
            List<string> usernames = new List<string>();

            foreach (Teacher teacher in Teacher.list)
            {
                usernames.Add(teacher.username);
                
            }
            // With no saved teachers the label is blanked so no heading shows over an empty list.
            if (usernames.Count == 0)
            {
                teachersLabel.Text = string.Empty;
            }else {
                // Empty header and footer views are added only when there are rows, giving the
                // list blank ends around the entries.
                teachersList.AddHeaderView(new View(this));
                teachersList.AddFooterView(new View(this));
            }
            // Rows show each teacher's username in list order; the adapter holds this snapshot and
            // is not refreshed after adding.
            teachersList.Adapter = new ArrayAdapter<string>(this, Resource.Layout.teachers_row_layout, usernames);
            
            
        }




    }
}
