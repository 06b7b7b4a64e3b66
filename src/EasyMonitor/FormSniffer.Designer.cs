namespace EasyMonitor
{
    partial class FormSniffer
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
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormSniffer));
            this.dgLog = new System.Windows.Forms.DataGridView();
            this.timeDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rawMsgDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rawAnswerDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.messageDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.answerDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.logBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.dataSetSniffer = new EasyMonitor.DataSetSniffer();
            this.toolStripSniffer = new System.Windows.Forms.ToolStrip();
            this.toolStripSplitButtonLog = new System.Windows.Forms.ToolStripSplitButton();
            this.toolStripMenuItemSelFile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripLabelTimeoutMS = new System.Windows.Forms.ToolStripLabel();
            this.toolStripComboBoxTimeout = new System.Windows.Forms.ToolStripComboBox();
            this.statusStripSniffer = new System.Windows.Forms.StatusStrip();
            this.toolStripStatusLabelLogfile = new System.Windows.Forms.ToolStripStatusLabel();
            this.toolStripContainerSniffer = new System.Windows.Forms.ToolStripContainer();
            this.timerSniffer = new System.Windows.Forms.Timer(this.components);
            System.Windows.Forms.ToolStripSeparator toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            ((System.ComponentModel.ISupportInitialize)(this.dgLog)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.logBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSetSniffer)).BeginInit();
            this.toolStripSniffer.SuspendLayout();
            this.statusStripSniffer.SuspendLayout();
            this.toolStripContainerSniffer.BottomToolStripPanel.SuspendLayout();
            this.toolStripContainerSniffer.ContentPanel.SuspendLayout();
            this.toolStripContainerSniffer.TopToolStripPanel.SuspendLayout();
            this.toolStripContainerSniffer.SuspendLayout();
            this.SuspendLayout();
            // 
            // dgLog
            // 
            this.dgLog.AllowUserToAddRows = false;
            this.dgLog.AllowUserToDeleteRows = false;
            this.dgLog.AllowUserToOrderColumns = true;
            this.dgLog.AllowUserToResizeRows = false;
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.FromArgb(((int)(((byte)(255)))), ((int)(((byte)(255)))), ((int)(((byte)(192)))));
            this.dgLog.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgLog.AutoGenerateColumns = false;
            this.dgLog.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgLog.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.timeDataGridViewTextBoxColumn,
            this.rawMsgDataGridViewTextBoxColumn,
            this.rawAnswerDataGridViewTextBoxColumn,
            this.messageDataGridViewTextBoxColumn,
            this.answerDataGridViewTextBoxColumn});
            this.dgLog.DataSource = this.logBindingSource;
            this.dgLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgLog.Location = new System.Drawing.Point(0, 0);
            this.dgLog.Name = "dgLog";
            this.dgLog.ReadOnly = true;
            this.dgLog.RowHeadersVisible = false;
            this.dgLog.Size = new System.Drawing.Size(807, 498);
            this.dgLog.TabIndex = 0;
            this.dgLog.RowsAdded += new System.Windows.Forms.DataGridViewRowsAddedEventHandler(this.dgLog_RowsAdded);
            // 
            // timeDataGridViewTextBoxColumn
            // 
            this.timeDataGridViewTextBoxColumn.DataPropertyName = "Time";
            dataGridViewCellStyle2.Format = "HH:mm:ss,ff";
            dataGridViewCellStyle2.NullValue = "?";
            this.timeDataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle2;
            this.timeDataGridViewTextBoxColumn.HeaderText = "Time";
            this.timeDataGridViewTextBoxColumn.Name = "timeDataGridViewTextBoxColumn";
            this.timeDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // rawMsgDataGridViewTextBoxColumn
            // 
            this.rawMsgDataGridViewTextBoxColumn.DataPropertyName = "RawMsg";
            this.rawMsgDataGridViewTextBoxColumn.HeaderText = "RawMsg";
            this.rawMsgDataGridViewTextBoxColumn.Name = "rawMsgDataGridViewTextBoxColumn";
            this.rawMsgDataGridViewTextBoxColumn.ReadOnly = true;
            this.rawMsgDataGridViewTextBoxColumn.Width = 120;
            // 
            // rawAnswerDataGridViewTextBoxColumn
            // 
            this.rawAnswerDataGridViewTextBoxColumn.DataPropertyName = "RawAnswer";
            this.rawAnswerDataGridViewTextBoxColumn.HeaderText = "RawAnswer";
            this.rawAnswerDataGridViewTextBoxColumn.Name = "rawAnswerDataGridViewTextBoxColumn";
            this.rawAnswerDataGridViewTextBoxColumn.ReadOnly = true;
            this.rawAnswerDataGridViewTextBoxColumn.Width = 80;
            // 
            // messageDataGridViewTextBoxColumn
            // 
            this.messageDataGridViewTextBoxColumn.DataPropertyName = "Message";
            this.messageDataGridViewTextBoxColumn.FillWeight = 200F;
            this.messageDataGridViewTextBoxColumn.HeaderText = "Message";
            this.messageDataGridViewTextBoxColumn.MinimumWidth = 50;
            this.messageDataGridViewTextBoxColumn.Name = "messageDataGridViewTextBoxColumn";
            this.messageDataGridViewTextBoxColumn.ReadOnly = true;
            this.messageDataGridViewTextBoxColumn.Width = 250;
            // 
            // answerDataGridViewTextBoxColumn
            // 
            this.answerDataGridViewTextBoxColumn.DataPropertyName = "Answer";
            this.answerDataGridViewTextBoxColumn.HeaderText = "Answer";
            this.answerDataGridViewTextBoxColumn.Name = "answerDataGridViewTextBoxColumn";
            this.answerDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // logBindingSource
            // 
            this.logBindingSource.DataMember = "Log";
            this.logBindingSource.DataSource = this.dataSetSniffer;
            // 
            // dataSetSniffer
            // 
            this.dataSetSniffer.DataSetName = "DataSetSniffer";
            this.dataSetSniffer.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // toolStripSniffer
            // 
            this.toolStripSniffer.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripSniffer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripSplitButtonLog,
            toolStripSeparator1,
            this.toolStripComboBoxTimeout,
            this.toolStripLabelTimeoutMS});
            this.toolStripSniffer.Location = new System.Drawing.Point(3, 0);
            this.toolStripSniffer.Name = "toolStripSniffer";
            this.toolStripSniffer.Size = new System.Drawing.Size(255, 25);
            this.toolStripSniffer.TabIndex = 1;
            this.toolStripSniffer.Text = "toolStripSniffer";
            // 
            // toolStripSplitButtonLog
            // 
            this.toolStripSplitButtonLog.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripSplitButtonLog.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItemSelFile});
            this.toolStripSplitButtonLog.Image = ((System.Drawing.Image)(resources.GetObject("toolStripSplitButtonLog.Image")));
            this.toolStripSplitButtonLog.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.toolStripSplitButtonLog.Name = "toolStripSplitButtonLog";
            this.toolStripSplitButtonLog.Size = new System.Drawing.Size(101, 22);
            this.toolStripSplitButtonLog.Text = "Start file logging";
            this.toolStripSplitButtonLog.ButtonClick += new System.EventHandler(this.toolStripSplitButtonLog_ButtonClick);
            // 
            // toolStripMenuItemSelFile
            // 
            this.toolStripMenuItemSelFile.Name = "toolStripMenuItemSelFile";
            this.toolStripMenuItemSelFile.Size = new System.Drawing.Size(155, 22);
            this.toolStripMenuItemSelFile.Text = "Choose log file";
            this.toolStripMenuItemSelFile.Click += new System.EventHandler(this.toolStripMenuItemSelFile_Click);
            // 
            // toolStripLabelTimeoutMS
            // 
            this.toolStripLabelTimeoutMS.Name = "toolStripLabelTimeoutMS";
            this.toolStripLabelTimeoutMS.Size = new System.Drawing.Size(61, 22);
            this.toolStripLabelTimeoutMS.Text = "ms Timeout";
            // 
            // toolStripComboBoxTimeout
            // 
            this.toolStripComboBoxTimeout.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.toolStripComboBoxTimeout.DropDownWidth = 40;
            this.toolStripComboBoxTimeout.Items.AddRange(new object[] {
            "4",
            "5",
            "6",
            "7",
            "8",
            "9",
            "10",
            "11",
            "12",
            "13",
            "14",
            "15",
            "16",
            "17",
            "18",
            "19",
            "20",
            "21",
            "22",
            "23",
            "24",
            "25"});
            this.toolStripComboBoxTimeout.Name = "toolStripComboBoxTimeout";
            this.toolStripComboBoxTimeout.Size = new System.Drawing.Size(75, 25);
            this.toolStripComboBoxTimeout.DropDownClosed += new System.EventHandler(this.toolStripComboBoxTimeout_DropDownClosed);
            // 
            // statusStripSniffer
            // 
            this.statusStripSniffer.Dock = System.Windows.Forms.DockStyle.None;
            this.statusStripSniffer.GripStyle = System.Windows.Forms.ToolStripGripStyle.Visible;
            this.statusStripSniffer.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripStatusLabelLogfile});
            this.statusStripSniffer.Location = new System.Drawing.Point(0, 0);
            this.statusStripSniffer.Name = "statusStripSniffer";
            this.statusStripSniffer.RenderMode = System.Windows.Forms.ToolStripRenderMode.ManagerRenderMode;
            this.statusStripSniffer.Size = new System.Drawing.Size(807, 22);
            this.statusStripSniffer.TabIndex = 2;
            // 
            // toolStripStatusLabelLogfile
            // 
            this.toolStripStatusLabelLogfile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.toolStripStatusLabelLogfile.Name = "toolStripStatusLabelLogfile";
            this.toolStripStatusLabelLogfile.Size = new System.Drawing.Size(0, 17);
            // 
            // toolStripContainerSniffer
            // 
            this.toolStripContainerSniffer.BottomToolStripPanel.Controls.Add(this.statusStripSniffer);
            this.toolStripContainerSniffer.ContentPanel.Controls.Add(this.dgLog);
            this.toolStripContainerSniffer.ContentPanel.Size = new System.Drawing.Size(807, 498);
            this.toolStripContainerSniffer.Dock = System.Windows.Forms.DockStyle.Fill;
            this.toolStripContainerSniffer.Location = new System.Drawing.Point(0, 0);
            this.toolStripContainerSniffer.Name = "toolStripContainerSniffer";
            this.toolStripContainerSniffer.Size = new System.Drawing.Size(807, 545);
            this.toolStripContainerSniffer.TabIndex = 4;
            this.toolStripContainerSniffer.Text = "toolStripContainer2";
            this.toolStripContainerSniffer.TopToolStripPanel.Controls.Add(this.toolStripSniffer);
            // 
            // timerSniffer
            // 
            this.timerSniffer.Interval = 20;
            this.timerSniffer.Tick += new System.EventHandler(this.timerSniffer_Tick);
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 25);
            // 
            // FormSniffer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(807, 545);
            this.Controls.Add(this.toolStripContainerSniffer);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "FormSniffer";
            this.Text = "SMI - Sniffer";
            this.Load += new System.EventHandler(this.FormSniffer_Load);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.FormSniffer_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.dgLog)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.logBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataSetSniffer)).EndInit();
            this.toolStripSniffer.ResumeLayout(false);
            this.toolStripSniffer.PerformLayout();
            this.statusStripSniffer.ResumeLayout(false);
            this.statusStripSniffer.PerformLayout();
            this.toolStripContainerSniffer.BottomToolStripPanel.ResumeLayout(false);
            this.toolStripContainerSniffer.BottomToolStripPanel.PerformLayout();
            this.toolStripContainerSniffer.ContentPanel.ResumeLayout(false);
            this.toolStripContainerSniffer.TopToolStripPanel.ResumeLayout(false);
            this.toolStripContainerSniffer.TopToolStripPanel.PerformLayout();
            this.toolStripContainerSniffer.ResumeLayout(false);
            this.toolStripContainerSniffer.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.DataGridView dgLog;
        private System.Windows.Forms.ToolStrip toolStripSniffer;
        private System.Windows.Forms.StatusStrip statusStripSniffer;
        private System.Windows.Forms.ToolStripStatusLabel toolStripStatusLabelLogfile;
        private System.Windows.Forms.BindingSource logBindingSource;
        private DataSetSniffer dataSetSniffer;
        private System.Windows.Forms.ToolStripContainer toolStripContainerSniffer;
        private System.Windows.Forms.DataGridViewTextBoxColumn timeDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rawMsgDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rawAnswerDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn messageDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn answerDataGridViewTextBoxColumn;
        private System.Windows.Forms.ToolStripSplitButton toolStripSplitButtonLog;
        private System.Windows.Forms.ToolStripMenuItem toolStripMenuItemSelFile;
        private System.Windows.Forms.ToolStripLabel toolStripLabelTimeoutMS;
        private System.Windows.Forms.ToolStripComboBox toolStripComboBoxTimeout;
        private System.Windows.Forms.Timer timerSniffer;
    }
}
