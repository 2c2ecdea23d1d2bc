// The one short example of the Windows Forms ChooseRoom dialog: it sets up the back end the way
// the app does, shows the dialog, prints the class chosen and whether the login worked, and ends
// the back end's threads when the dialog closes. Run it under Xvfb or on a desktop.

using System;
using System.Threading;
using System.Windows.Forms;
using classmon.Mon;
using FenneRo;
using student.UI;

namespace ChooseRoomExample
{
    internal static class Program
    {
        [STAThread]
        static void Main()
        {
            Ini.init(clib.work("student.ini"));
            Server.load();
            Teacher.load();
            Misc.init();
            string name = Ini.getstring(En.student_name);
            MonClient.sd.name = string.IsNullOrEmpty(name) ? "Student" : name;
            MonClient.start_thread();

            ChooseRoom dialog = new ChooseRoom();
            Application.Run(dialog);
            Server s = dialog.chosen;
            if (s != null)
            {
                Console.WriteLine("Chosen: {0} of {1} ({2})", s.classroom, s.teachername, s.username);
                // A join goes on in the background after the dialog closes; wait for its login.
                for (int i = 0; i < 300 && MonClient.cur_server != s; i++)
                    Thread.Sleep(100);
                Console.WriteLine(MonClient.cur_server == s ? "Logged in to {0} at {1}" : "Not logged in to {0}", s.classroom, s.host());
            }
            clib.set_exit();
        }
    }
}
