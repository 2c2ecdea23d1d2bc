using System;
using System.Drawing;
using System.Windows.Forms;

using classmon.Mon;

namespace student.UI
{
    /// <summary>
    /// The dialog behind ChooseRoom's "Add Teacher": a teacher id, Add and Cancel. Add keeps the
    /// id as the Android Connect Teacher screen does; an empty id adds nothing.
    /// </summary>
    public class AddTeacher : Form
    {
        private System.Windows.Forms.Label l_id;
        private System.Windows.Forms.TextBox t_id;
        private System.Windows.Forms.Button b_add;
        private System.Windows.Forms.Button b_cancel;

        public AddTeacher()
        {
            this.l_id = new System.Windows.Forms.Label();
            this.t_id = new System.Windows.Forms.TextBox();
            this.b_add = new System.Windows.Forms.Button();
            this.b_cancel = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.l_id.AutoSize = true;
            this.l_id.Location = new System.Drawing.Point(12, 12);
            this.l_id.Name = "l_id";
            this.l_id.Text = "Teacher username:";

            this.t_id.Location = new System.Drawing.Point(15, 32);
            this.t_id.Name = "t_id";
            this.t_id.Size = new System.Drawing.Size(260, 20);
            this.t_id.TabIndex = 0;

            this.b_add.Location = new System.Drawing.Point(119, 62);
            this.b_add.Name = "b_add";
            this.b_add.Size = new System.Drawing.Size(75, 26);
            this.b_add.TabIndex = 1;
            this.b_add.Text = "Add";
            this.b_add.Click += new System.EventHandler(this.b_add_Click);

            this.b_cancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.b_cancel.Location = new System.Drawing.Point(200, 62);
            this.b_cancel.Name = "b_cancel";
            this.b_cancel.Size = new System.Drawing.Size(75, 26);
            this.b_cancel.TabIndex = 2;
            this.b_cancel.Text = "Cancel";
            this.b_cancel.Click += new System.EventHandler(this.b_cancel_Click);

            this.AcceptButton = this.b_add;
            this.CancelButton = this.b_cancel;
            this.ClientSize = new System.Drawing.Size(290, 100);
            this.Controls.Add(this.l_id);
            this.Controls.Add(this.t_id);
            this.Controls.Add(this.b_add);
            this.Controls.Add(this.b_cancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "AddTeacher";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add Teacher";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private void b_add_Click(object sender, EventArgs e)
        {
            string code = t_id.Text;
            if (code.Length > 0)
            {
                Teacher.add(code);
                Teacher.save();
                DialogResult = DialogResult.OK;
            }
            Close();
        }

        private void b_cancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
