namespace student.UI
{
    partial class ChooseRoom
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.l_auto = new System.Windows.Forms.Label();
            this.rmenu = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.deleteEntryToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.l_clue = new System.Windows.Forms.Label();
            this.worker = new System.ComponentModel.BackgroundWorker();
            this.timer = new System.Windows.Forms.Timer(this.components);
            this.button1 = new System.Windows.Forms.Button();
            this.p_list = new System.Windows.Forms.ListView();
            this.columnHeader1 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader2 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader3 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader4 = new System.Windows.Forms.ColumnHeader();
            this.columnHeader5 = new System.Windows.Forms.ColumnHeader();
            this.b_add = new System.Windows.Forms.Button();
            this.rmenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // l_auto
            // 
            this.l_auto.AutoSize = true;
            this.l_auto.ForeColor = System.Drawing.Color.DarkOrange;
            this.l_auto.Location = new System.Drawing.Point(265, 10);
            this.l_auto.Name = "l_auto";
            this.l_auto.Size = new System.Drawing.Size(0, 13);
            this.l_auto.TabIndex = 9;
            // 
            // rmenu
            // 
            this.rmenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.deleteEntryToolStripMenuItem});
            this.rmenu.Name = "rmenu";
            this.rmenu.Size = new System.Drawing.Size(138, 26);
            // 
            // deleteEntryToolStripMenuItem
            // 
            this.deleteEntryToolStripMenuItem.Name = "deleteEntryToolStripMenuItem";
            this.deleteEntryToolStripMenuItem.Size = new System.Drawing.Size(137, 22);
            this.deleteEntryToolStripMenuItem.Text = "Delete Entry";
            this.deleteEntryToolStripMenuItem.Click += new System.EventHandler(this.deleteEntryToolStripMenuItem_Click);
            // 
            // l_clue
            // 
            this.l_clue.AutoSize = true;
            this.l_clue.Font = new System.Drawing.Font("Microsoft Sans Serif", 12.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.l_clue.Location = new System.Drawing.Point(18, 10);
            this.l_clue.Name = "l_clue";
            this.l_clue.Size = new System.Drawing.Size(254, 20);
            this.l_clue.TabIndex = 7;
            this.l_clue.Text = "Pick which classroom you are in.";
            this.l_clue.Click += new System.EventHandler(this.l_clue_Click);
            // 
            // worker
            // 
            this.worker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.worker_DoWork);
            // 
            // timer
            // 
            this.timer.Enabled = true;
            this.timer.Interval = 1000;
            this.timer.Tick += new System.EventHandler(this.timer_Tick);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.Location = new System.Drawing.Point(271, 252);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(148, 26);
            this.button1.TabIndex = 11;
            this.button1.Text = "Connect / Join Selected";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // p_list
            // 
            this.p_list.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.p_list.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.columnHeader1,
            this.columnHeader2,
            this.columnHeader3,
            this.columnHeader4,
            this.columnHeader5});
            this.p_list.ContextMenuStrip = this.rmenu;
            this.p_list.FullRowSelect = true;
            this.p_list.Location = new System.Drawing.Point(21, 33);
            this.p_list.MultiSelect = false;
            this.p_list.Name = "p_list";
            this.p_list.Size = new System.Drawing.Size(398, 209);
            this.p_list.TabIndex = 12;
            this.p_list.UseCompatibleStateImageBehavior = false;
            this.p_list.View = System.Windows.Forms.View.Details;
            this.p_list.DrawColumnHeader += new System.Windows.Forms.DrawListViewColumnHeaderEventHandler(this.p_list_DrawColumnHeader);
            this.p_list.DrawItem += new System.Windows.Forms.DrawListViewItemEventHandler(this.p_list_DrawItem);
            this.p_list.SelectedIndexChanged += new System.EventHandler(this.p_list_SelectedIndexChanged);
            this.p_list.DoubleClick += new System.EventHandler(this.p_list_DoubleClick);
            this.p_list.DrawSubItem += new System.Windows.Forms.DrawListViewSubItemEventHandler(this.p_list_DrawSubItem);
            // 
            // columnHeader1
            // 
            this.columnHeader1.Text = "Classroom";
            this.columnHeader1.Width = 100;
            // 
            // columnHeader2
            // 
            this.columnHeader2.Text = "Teacher";
            this.columnHeader2.Width = 95;
            // 
            // columnHeader3
            // 
            this.columnHeader3.Text = "Details";
            this.columnHeader3.Width = 105;
            // 
            // columnHeader4
            // 
            this.columnHeader4.Text = "Host";
            this.columnHeader4.Width = 92;
            // 
            // columnHeader5
            // 
            this.columnHeader5.Text = "Joined";
            // 
            // b_add
            // 
            this.b_add.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.b_add.Location = new System.Drawing.Point(22, 252);
            this.b_add.Name = "b_add";
            this.b_add.Size = new System.Drawing.Size(90, 26);
            this.b_add.TabIndex = 13;
            this.b_add.Text = "Add Teacher";
            this.b_add.UseVisualStyleBackColor = true;
            this.b_add.Click += new System.EventHandler(this.b_add_Click);
            // 
            // ChooseRoom
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(443, 283);
            this.Controls.Add(this.b_add);
            this.Controls.Add(this.p_list);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.l_auto);
            this.Controls.Add(this.l_clue);
            this.Name = "ChooseRoom";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Choose ClassRoom";
            this.Load += new System.EventHandler(this.ChooseRoom_Load);
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.ChooseRoom_FormClosing);
            this.rmenu.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label l_auto;
        private System.Windows.Forms.Label l_clue;
        private System.ComponentModel.BackgroundWorker worker;
        private System.Windows.Forms.Timer timer;
        private System.Windows.Forms.ContextMenuStrip rmenu;
        private System.Windows.Forms.ToolStripMenuItem deleteEntryToolStripMenuItem;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ListView p_list;
        private System.Windows.Forms.ColumnHeader columnHeader1;
        private System.Windows.Forms.ColumnHeader columnHeader2;
        private System.Windows.Forms.ColumnHeader columnHeader3;
        private System.Windows.Forms.ColumnHeader columnHeader4;
        private System.Windows.Forms.Button b_add;
        private System.Windows.Forms.ColumnHeader columnHeader5;
    }
}
