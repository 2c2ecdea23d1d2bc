using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using classmon.Mon;
using FenneRo;
using student.UI;
using Xunit;

namespace Student.Tests
{
    /// <summary>
    /// The Windows Forms ChooseRoom dialog, run with its own message loop (under Xvfb) and
    /// driven through its controls against the stand-in teacher.
    /// </summary>
    [Collection("teacher")]
    public class ChooseRoomTests
    {
        TeacherFixture t;

        public ChooseRoomTests(TeacherFixture t)
        {
            this.t = t;
        }

        static ChooseRoom Open(out Thread thread)
        {
            ChooseRoom form = null;
            Exception error = null;
            thread = new Thread(() =>
            {
                try
                {
                    form = new ChooseRoom();
                    Application.Run(form);
                }
                catch (Exception e)
                {
                    error = e;
                }
            });
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
            Assert.True(TeacherFixture.WaitFor(() => form != null && form.IsHandleCreated && form.Visible, 30), "DISPLAY=" + Environment.GetEnvironmentVariable("DISPLAY") + " " + error);
            return form;
        }

        static T Find<T>(Form form, string name) where T : Control
        {
            return (T)form.Controls.Find(name, true)[0];
        }

        /// <summary>
        /// The list's row for a server, or null; called on the dialog's thread.
        /// </summary>
        static ListViewItem Row(ChooseRoom form, Server s)
        {
            foreach (ListViewItem i in Find<ListView>(form, "p_list").Items)
                if (i.Tag == s) return i;
            return null;
        }

        static bool Shows(ChooseRoom form, Server s)
        {
            return (bool)form.Invoke((Func<bool>)(() => Row(form, s) != null));
        }

        [Fact]
        public void ListsTheClassesAndJoinsTheSelectedOne()
        {
            // The teacher's class, not joined yet; the scan's announcements refresh this entry.
            Server s = new Server("Teacher", t.Host, TeacherFixture.Room, TeacherFixture.Id, true, false);
            // A joined class whose teacher is not there.
            Server gone = new Server("Gone", t.Host, "art", "gone@example.org", true, false);
            gone.joined = true;
            lock (Server.list) Server.list.AddRange(new[] { s, gone });
            Thread thread;
            ChooseRoom form = Open(out thread);
            Assert.True(TeacherFixture.WaitFor(() => (bool)form.Invoke((Func<bool>)(() =>
            {
                lock (Server.list)
                    return Server.list.TrueForAll(x => Row(form, x) != null);
            })), 10));

            // Connecting to it fails: the dialog says so and stays open, with no result.
            form.Invoke((Action)(() =>
            {
                Row(form, gone).Selected = true;
                Find<Button>(form, "button1").PerformClick();
            }));
            Form box = null;
            Assert.True(TeacherFixture.WaitFor(() => (box = (Form)form.Invoke((Func<Form>)(() => Application.OpenForms.OfType<Form>().FirstOrDefault(f => f != form && f.Visible)))) != null, 30));
            box.Invoke((Action)(() => box.Close()));
            Assert.Equal(DialogResult.None, form.DialogResult);
            Assert.True(thread.IsAlive);

            form.Invoke((Action)(() =>
            {
                Row(form, gone).Selected = false;
                ListViewItem row = Row(form, s);
                Assert.Equal(new[] { TeacherFixture.Room, "Teacher" }, new[] { row.Text, row.SubItems[1].Text });
                row.Selected = true;
                Find<Button>(form, "button1").PerformClick();
            }));
            Assert.True(TeacherFixture.WaitFor(() => MonClient.cur_server == s, 30));
            Assert.True(s.joined);
            Assert.Same(s, form.chosen);
            Assert.NotNull(t.WaitLine("cmd=join&student_name=Ann%20Lee&classname=home&code=" + s.mycode, 1));
            Assert.True(thread.Join(10000), "the dialog closes after the join");
            Assert.Equal(DialogResult.OK, form.DialogResult);
        }

        [Fact]
        public void DeleteEntryAndAddTeacher()
        {
            Server other = new Server("Other", "10.0.0.9:4080", "art", "other@example.org", true, false);
            lock (Server.list) Server.list.Add(other);
            Thread thread;
            ChooseRoom form = Open(out thread);
            Assert.True(TeacherFixture.WaitFor(() => Shows(form, other), 10));
            form.Invoke((Action)(() =>
            {
                Row(form, other).Selected = true;
                Find<ListView>(form, "p_list").ContextMenuStrip.Items["deleteEntryToolStripMenuItem"].PerformClick();
            }));
            Assert.False(Shows(form, other));
            lock (Server.list) Assert.DoesNotContain(other, Server.list);

            int before = Teacher.list.Count;
            Form add = null;
            foreach (string id in new[] { "", "added@example.org" })
            {
                IAsyncResult click = form.BeginInvoke((Action)(() => Find<Button>(form, "b_add").PerformClick()));
                // The dialog of the last round stays in OpenForms for a while, and may still say
                // it is visible.
                Form last = add;
                Assert.True(TeacherFixture.WaitFor(() => (add = (Form)form.Invoke((Func<Form>)(() => Application.OpenForms.OfType<AddTeacher>().FirstOrDefault(f => f != last && f.Visible)))) != null, 10));
                add.Invoke((Action)(() =>
                {
                    Find<TextBox>(add, "t_id").Text = id;
                    Find<Button>(add, "b_add").PerformClick();
                }));
                // The click ends when ShowDialog returns. Closing the form before that would be
                // handled in the dialog's own message loop, and the form's loop would never end.
                Assert.True(click.AsyncWaitHandle.WaitOne(10000));
            }
            Assert.Equal(before + 1, Teacher.list.Count);
            Assert.Equal("added@example.org", Teacher.list[before].username);
            Assert.Contains("added@example.org", File.ReadAllText(clib.work("teachers.dat")));
            Teacher.remove("added@example.org");

            form.Invoke((Action)(() => form.Close()));
            Assert.True(thread.Join(10000));
        }
    }
}
