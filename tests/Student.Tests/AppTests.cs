using System;
using System.Drawing;
using System.IO;
using LordaRel.DroidGui;
using Xunit;

namespace Student.Tests
{
    /// <summary>
    /// The app's start-up, each run in its own host against the stand-in teacher.
    /// </summary>
    [Collection("teacher")]
    public class AppStartTests
    {
        TeacherFixture teacher;

        public AppStartTests(TeacherFixture teacher)
        {
            this.teacher = teacher;
        }

        /// <summary>
        /// Saves the name on the name screen and answers where the face photo comes from; the
        /// camera then waits for its picture.
        /// </summary>
        static void NameThenPhotoFrom(HostApp app, string name, string source)
        {
            app.TypeInto("#editText1", name);
            app.Tap("\"Save\"");
            Assert.True(app.WaitPrinted("[" + source + "]"));
            app.Type("dialog " + source);
            Assert.True(app.WaitPrinted("camera: waiting"));
        }

        [Fact]
        public void StartUpTakesNameAndFaceThenJoinsFromTheConnectScreen()
        {
            using (var app = new HostApp(null))
            {
                app.WaitScreen("EditNameScreen");
                app.Tap("\"Save\"");
                Assert.True(app.WaitPrinted("dialog: Please enter name first"));
                app.Type("dialog OK");
                NameThenPhotoFrom(app, "Cy Doe", "Camera");
                string photo = Path.Combine(app.Home, "photo.png");
                using (var bmp = new Bitmap(40, 30))
                    bmp.Save(photo);
                app.Type("camera " + photo);

                app.Type("row " + app.RowOf(teacher.Host));
                app.WaitScreen("page: Blackboard");
                Assert.NotNull(teacher.WaitLine("face-Cy_Doe.jpg", 20));
                // The face was made to fit 200 pixels and turned: 40x30 becomes 150x200.
                using (var face = new Bitmap(Path.Combine(teacher.Dir, "face-Cy_Doe.jpg")))
                    Assert.Equal(new Size(150, 200), face.Size);
            }
        }

        [Fact]
        public void WithoutAPictureTheStartUpGoesOnToTheClasses()
        {
            using (var app = new HostApp(null))
            {
                app.WaitScreen("EditNameScreen");
                NameThenPhotoFrom(app, "Hal Jo", "Photo Library");
                app.Type("back");
                app.WaitScreen("ConnectScreen");
                Assert.False(File.Exists(Path.Combine(app.Home, "face_send.jpg")));
            }
        }

        [Fact]
        public void TeacherIdIsSavedAndLookedUpAndNoClassShowsNotConnected()
        {
            int mark = teacher.Mark();
            using (var app = new HostApp("Dee Fox"))
            {
                app.WaitScreen("ConnectScreen");
                app.Tap("Search by Teacher ID");
                app.WaitScreen("ConnectTeacherScreen");
                app.TypeInto("#editText1", TeacherFixture.Id);
                app.Tap("\"Add\"");
                app.WaitScreen("Also searching online for classes by: " + TeacherFixture.Id);
                Assert.Contains(TeacherFixture.Id, File.ReadAllText(Path.Combine(app.Home, "teachers.dat")));

                app.Tap("\"Cancel\"");
                app.WaitScreen("page: Not Connected to Class");
                // The next Connect screen looks the saved id up; a screen opens at most every 4 s.
                Assert.True(TeacherFixture.WaitFor(() => { app.Type("menu Class"); return app.Show().Contains("ConnectScreen"); }, 20));
                Assert.NotNull(teacher.WaitLine("lookup.cgi?cmd=connect&teacher=" + TeacherFixture.Id, 20, mark));
            }
        }

        [Fact]
        public void ACrashLeftBehindIsOfferedAsAReportOnce()
        {
            using (var app = new HostApp("Eve Gil", "System.Exception: left behind"))
            {
                Assert.True(app.WaitPrinted("Crashed? | Please report this"));
                app.Type("dialog OK");
                Assert.True(app.WaitPrinted("mail: cancelled"));
                Assert.Contains("mail: to crash-support@", app.Printed());
                Assert.Contains("System.Exception: left behind", app.Printed());
                Assert.True(TeacherFixture.WaitFor(() => !File.Exists(Path.Combine(app.Home, "crash_last.txt")), 10));
            }
        }

        [Fact]
        public void TheAddressBoxTakesAnAddressOrASearch()
        {
            var omnibox = new OmniboxControl(null);
            omnibox.views(null);
            omnibox.set_text("example.org/a");
            Assert.Equal("http://example.org/a", omnibox.ResolveInput());
            omnibox.set_text("cats and dogs");
            Assert.Equal("http://google.com/search?q=cats+and+dogs", omnibox.ResolveInput());
            omnibox.set_text("https://example.org");
            Assert.Equal("https://example.org", omnibox.ResolveInput());
        }
    }

    /// <summary>
    /// One app, joined to the stand-in teacher's class from its Connect screen, for the tests
    /// of a running app.
    /// </summary>
    public class JoinedApp : IDisposable
    {
        public HostApp App;

        public HostApp Start()
        {
            if (App != null) return App;
            App = new HostApp("Fay Hu");
            App.Type("row " + App.RowOf("127.0.0.1:" + TeacherFixture.Port));
            App.WaitScreen("page: Blackboard");
            return App;
        }

        public void Dispose()
        {
            if (App != null) App.Dispose();
        }
    }

    [Collection("teacher")]
    public class JoinedAppTests : IClassFixture<JoinedApp>
    {
        TeacherFixture teacher;
        HostApp app;

        public JoinedAppTests(TeacherFixture teacher, JoinedApp joined)
        {
            this.teacher = teacher;
            app = joined.Start();
        }

        [Fact]
        public void TabsShowTheTeachersPagesAndFollowItsChanges()
        {
            app.Type("tab 0");
            teacher.Type("board Quiz at ten");
            string screen = app.WaitScreen("page: Blackboard Quiz at ten");
            Assert.Contains("\"Blackboard\" #ff0000", screen);
            app.Type("tab 0");
            app.WaitScreen("\"Blackboard\" #ffffff");

            int mark = teacher.Mark();
            app.Tap("@refresh");
            Assert.NotNull(teacher.WaitLine("GET /student/blackboard", 10, mark));

            teacher.Type("lesson Read page four");
            app.Type("tab 1");
            app.WaitScreen("page: Lesson Read page four");
        }

        [Fact]
        public void ChatGoesToTheClassAndToTheTeacherAndEmptyTextSendsNothing()
        {
            app.Type("tab 3");
            app.WaitScreen("page: Discussion");
            int mark = teacher.Mark();
            app.Tap("\"Post\"");
            app.TypeInto("EditText", "hello class");
            app.Tap("\"Post\"");
            app.WaitScreen("Fay Hu: hello class");
            Assert.Single(teacher.Lines(mark), l => l.Contains("cmd=dis_send"));
            Assert.NotNull(teacher.WaitLine("to=*&msg=hello+class", 1, mark));

            app.Type("tab 4");
            app.WaitScreen("page: Teacher");
            app.TypeInto("EditText", "a question");
            app.Tap("\"Post\"");
            Assert.NotNull(teacher.WaitLine("to=Teacher&msg=a+question", 20, mark));
        }

        [Fact]
        public void TheBrowserReportsVisitsGoesBackAndFollowsThePushedUrl()
        {
            string site = "http://127.0.0.1:" + TeacherFixture.Port + "/student/";
            app.Type("tab 2");
            app.WaitScreen("@favourites");
            string box = app.Number("EditText");
            app.Type("type " + box + " 127.0.0.1:" + TeacherFixture.Port + "/student/lessonmodule");
            app.Type("enter " + box);
            app.WaitScreen("page: Lesson");
            Assert.NotNull(teacher.WaitLine("Fay Hu navigating: " + site + "lessonmodule", 20));

            teacher.Type("url " + site + "teacher");
            app.WaitScreen("WebView " + site + "teacher");
            app.Tap("@back");
            app.WaitScreen("WebView " + site + "lessonmodule");
        }

        [Fact]
        public void AScreenshotOnRequestAndTheAppInFrontReachTheTeacher()
        {
            Assert.NotNull(teacher.WaitLine("Fay Hu active: n:android:org.example.student", 20));
            int mark = teacher.Mark();
            teacher.Type("shot");
            string saved = teacher.WaitLine("saved ", 20, mark);
            Assert.NotNull(saved);
            using (var shot = new Bitmap(saved.Substring(6)))
                Assert.Equal(new Size(480, 800), shot.Size);
        }

        [Fact]
        public void TheMenuOpensStatusSettingsTheLogAndTheClasses()
        {
            app.Type("menu Status");
            Assert.True(app.WaitPrinted("dialog: Connection: loggedin"));
            app.Type("dialog OK");

            app.Type("menu Settings");
            app.WaitScreen("\"Version: 1.40 ( 1.40 )\"");
            app.Tap("View Debug Log");
            app.WaitScreen("LogScreen");
            app.Tap("\"Email\"");
            Assert.True(app.WaitPrinted("mail: to support@mailhost.example"));
            app.Type("back");
            app.Type("back");

            int mark = teacher.Mark();
            app.WaitScreen("AppActivity");
            app.Type("menu Class");
            app.Type("row " + app.RowOf("joined | Teacher: Teacher (" + TeacherFixture.Id + ")"));
            app.WaitScreen("AppActivity");
            Assert.NotNull(teacher.WaitLine("cmd=login&student_name=Fay%20Hu", 20, mark));
        }
    }
}
