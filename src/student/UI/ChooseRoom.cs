/*
 * Lets the user pick a classroom server from the shared Server.list, filled by the scan that
 * MonClient runs, and join or connect to it. The constructor starts that scan and fills the list
 * view. A one-second timer then drives everything on the UI thread: it rebuilds the rows when
 * Server.version changes, refreshes each row's state and host, shows the status text and, on its
 * first tick, starts a lookup for each saved teacher. Choosing a row ends the scan and runs the
 * connection on a BackgroundWorker, which only writes fields that the timer reads; the picked
 * server stays in the public chosen field.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;



using classmon;
using classmon.Mon;

namespace student.UI
{
    public partial class ChooseRoom : Form
    {
        /// <summary>
        /// Records the time of the first init call that saw a non-empty server list; foundone keeps
        /// later calls from moving it.
        /// </summary>
        DateTime foundwhen;
        bool foundone = false;

        string failed_message;

        string current_status = "";
        bool can_close = false;
        /// <summary>
        /// Server.version as of the last rebuild; timer_Tick compares against it to decide between
        /// a full rebuild and an in-place refresh.
        /// </summary>
        int ver;

        public ChooseRoom()
        {
            InitializeComponent();
            MonClient.scan_servers_begin();
            init();
            this.SetStyle(
                ControlStyles.AllPaintingInWmPaint |
                ControlStyles.OptimizedDoubleBuffer, true);
        }

        private void init() {
            // The version is taken before the rows are built, so a change made while building
            // still differs from ver on the next tick and triggers another rebuild.
            ver = Server.version;
            if (Server.list.Count == 0) {
                current_status = "None available, check wifi/network or add teacher username";
                l_clue.ForeColor = Color.Red;
            } else {
                l_clue.ForeColor = Color.Green;
                current_status = "Visible Classrooms, click to choose one";
                if (!foundone) {
                    foundone = true;
                    foundwhen = DateTime.Now;
                }
            }
            p_list.Items.Clear();
            lock (Server.list) {
                foreach (Server s in Server.list) {
                    // With mode_join set, servers already joined are left out, so the view lists
                    // only rooms that can still be joined.
                    if (mode_join &&
                        s.joined) continue;
                    add_item(s);
                }
            }
            ResizeListViewColumns(p_list);
        }

        void ResizeListViewColumns(ListView lv) {
            foreach (ColumnHeader c in lv.Columns) {
                // A width of -2 asks the ListView to size each column to fit, and the last column
                // stretches to fill the rest of the control.
                c.Width = -2;
            }
        }
        /// <summary>
        /// Updates rows in place from the Server held in each item's Tag; it writes only colour,
        /// state (sub-item 2) and host (sub-item 3), so teacher and joined change only when init
        /// rebuilds.
        /// </summary>
        private void update_items() {
            Server s;
            foreach (ListViewItem i in p_list.Items) {
                s = (Server)i.Tag;
                if (s.visible()) i.ForeColor = Color.Green;
                else i.ForeColor = Color.Black;
                i.SubItems[2].Text = s.state();
                i.SubItems[3].Text = s.host();
            }
            ResizeListViewColumns(p_list);
            p_list.Refresh();
        }
        

        /// <summary>
        /// Builds one row whose sub-items follow the header order: classroom, teacher, state, host,
        /// joined. The Server goes in every Tag so handlers can reach it from either the item or a
        /// cell.
        /// </summary>
        private void add_item(Server s) {
            ListViewItem i = new ListViewItem();
            ListViewItem.ListViewSubItem si;
            i.Tag = s;
            i.Text = s.classroom;
            if (s.visible()) i.ForeColor = Color.Green;

            si = new ListViewItem.ListViewSubItem();
            si.Text = s.teachername;
            si.Tag = s;
            i.SubItems.Add(si);

            si = new ListViewItem.ListViewSubItem();
            si.Text = s.state();
            si.Tag = s;
            i.SubItems.Add(si);

            si = new ListViewItem.ListViewSubItem();
            si.Text = s.host();
            si.Tag = s;
            i.SubItems.Add(si);

            si = new ListViewItem.ListViewSubItem();
            si.Text = s.joined ? "Yes" : "";
            si.Tag = s;
            i.SubItems.Add(si);

            p_list.Items.Add(i);
        }

        private void clist_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        public Server chosen = null;

        private void b_join_Click(object sender, EventArgs e)
        {
            mode_join = !mode_join;
            init();
        }

        bool mode_join = false;

        /// <summary>
        /// Passed to MonClient as a status callback and run on the worker thread; it only stores
        /// the text, and the next timer tick copies it into l_clue.
        /// </summary>
        void cb_status(string x) {
            current_status = x;
        }

        /// <summary>
        /// Runs on the worker thread. It only sets fields (current_status through cb_status,
        /// failed_message, can_close), and timer_Tick applies them on the UI thread within a
        /// second, setting DialogResult to OK when it closes the form.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // A server not yet joined gets a join started and the dialog closes without waiting
            // for its outcome; a joined server is opened, and only a false return keeps the dialog
            // open, with the reason left in failed_message.
            if (!chosen.joined)
            {
                failed_message = null;
                MonClient.join_classroom_start(chosen, cb_status);
                can_close = true;
            }
            else
            {
                string fail;
                if (!MonClient.open_server(chosen, out fail, cb_status, true))
                {
                    failed_message = fail;
                }
                else
                {
                    can_close = true;
                }
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            l_clue.Text = current_status;
            if (can_close)
            {
                // Set here, on the UI thread, and only for a choice that worked.
                DialogResult = DialogResult.OK;
                Close();
            }
            else
            {
                if (failed_message != null)
                {
                    // The field is cleared before the modal box, so a tick that fires while the
                    // box is open does not show the same failure twice; the worker is idle again,
                    // so the user can retry.
                    string fail = failed_message;
                    failed_message = null;
                    MessageBox.Show("Choose: Unable to connect: " + fail);
                    current_status = "Connecting... (failed) " + fail;
                    this.Cursor = Cursors.Default;
                }
                // BeginUpdate holds repainting until EndUpdate, so a full rebuild and the refresh
                // that follows show up as one redraw.
                p_list.BeginUpdate();
                if (ver != Server.version) {
                    init();
                }
                update_items();
                ver = Server.version;

                // Runs only on the first tick of this form; a teacher saved later through b_add
                // gets no lookup from this instance.
                if (!scanned)
                {
                    scanned = true;
                    foreach (Teacher t in Teacher.list)
                    {
                        Server.find_by_teacher_start(t.username);
                    }
                }
                p_list.EndUpdate();
            }
        }

        private void l_clue_Click(object sender, EventArgs e)
        {

        }

        private void ChooseRoom_Load(object sender, EventArgs e)
        {

        }

        private void deleteEntryToolStripMenuItem_Click(object sender, EventArgs e)
        {
            // Removes the row from the shared list through Server.remove and then from the view,
            // so the next rebuild does not bring it back.
            if (p_list.SelectedItems.Count == 0) return ;
            Server s;
            s = (Server)p_list.SelectedItems[0].Tag;
            if (s == null) return;
            Server.remove(s);
            p_list.Items.Remove(p_list.SelectedItems[0]);
        }

        private void clist_MouseDown(object sender, MouseEventArgs e)
        {

        }

        private void clist_Click(object sender, EventArgs e)
        {

        }

        private void clist_MouseDoubleClick(object sender, MouseEventArgs e)
        {
            do_join();
        }

        /// <summary>
        /// Each path ends the scan and shows the wait cursor before the busy check. Chosen is set
        /// before RunWorkerAsync because worker_DoWork reads it.
        /// </summary>
        void do_join() {
            if (p_list.SelectedItems.Count == 0) return;

            MonClient.scan_servers_end();
            current_status = "Connecting... (please wait)";
            this.Cursor = Cursors.WaitCursor;
            // While a connection is running, another click does not start a second worker, nor
            // change the server that it connects.
            if (worker.IsBusy) return;
            chosen = (Server)p_list.SelectedItems[0].Tag;
            worker.RunWorkerAsync();
        }

        private void button1_Click(object sender, EventArgs e)
        {
            do_join();
        }

        private void clist_SelectedIndexChanged_1(object sender, EventArgs e)
        {

        }

        private void p_list_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void p_list_DrawSubItem(object sender, DrawListViewSubItemEventArgs e)
        {
            // Column 0 is left to p_list_DrawItem; the other cells get a default background and
            // text, in green when the server is active.
            if (e.ColumnIndex > 0) {
                Server s = (Server)e.Item.Tag;
                e.DrawBackground();
                if (s.isactive) e.Item.ForeColor = Color.Green;
                e.DrawText();
            }
        }

        private void p_list_DrawItem(object sender, DrawListViewItemEventArgs e)
        {
            e.DrawBackground();
            if ((e.State & ListViewItemStates.Selected) == ListViewItemStates.Selected)
            {
                // Draw the background for a selected item.
                Rectangle rect = new Rectangle(e.Bounds.Left + 4, e.Bounds.Top,
                     TextRenderer.MeasureText(e.Item.Text, e.Item.Font).Width, e.Bounds.Height);
                e.Graphics.FillRectangle(SystemBrushes.Highlight, rect);
                e.Item.ForeColor = SystemColors.HighlightText;
            }
            else
            {
                e.Item.ForeColor = SystemColors.WindowText;
            }

                e.DrawText();

            // Draws the focus rectangle around the selected item. 
            e.DrawFocusRectangle();
        }

        private void p_list_DrawColumnHeader(object sender, DrawListViewColumnHeaderEventArgs e)
        {
            // Headers keep the standard look; only items and cells use custom drawing.
            e.DrawDefault = true;
        }

        private void p_list_DoubleClick(object sender, EventArgs e)
        {
            do_join();
        }

        private void ChooseRoom_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Runs on every close path, including after do_join has already ended the scan.
            MonClient.scan_servers_end();
        }

        private void b_add_Click(object sender, EventArgs e)
        {
            AddTeacher x = new AddTeacher();
            x.ShowDialog();
        }

        bool scanned = false;
    }
}
