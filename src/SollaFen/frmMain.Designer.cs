namespace SollaFen
{
    partial class frmMain
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.lblInput = new System.Windows.Forms.Label();
            this.txtInput = new System.Windows.Forms.TextBox();
            this.btnInput = new System.Windows.Forms.Button();
            this.lblOutput = new System.Windows.Forms.Label();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.btnOutput = new System.Windows.Forms.Button();
            this.clbColumns = new System.Windows.Forms.CheckedListBox();
            this.lblBase = new System.Windows.Forms.Label();
            this.nudBase = new System.Windows.Forms.NumericUpDown();
            this.lblUnits = new System.Windows.Forms.Label();
            this.cboUnits = new System.Windows.Forms.ComboBox();
            this.lblDelimiter = new System.Windows.Forms.Label();
            this.cboDelimiter = new System.Windows.Forms.ComboBox();
            this.btnConvert = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.pbProgress = new RalraTor.ProgressBarPlus();
            this.lblStatus = new System.Windows.Forms.Label();
            this.tmrProgress = new System.Windows.Forms.Timer(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.nudBase)).BeginInit();
            this.SuspendLayout();
            // 
            // lblInput
            // 
            this.lblInput.Location = new System.Drawing.Point(12, 15);
            this.lblInput.Name = "lblInput";
            this.lblInput.Size = new System.Drawing.Size(62, 13);
            this.lblInput.TabIndex = 0;
            this.lblInput.Text = "Log file:";
            // 
            // txtInput
            // 
            this.txtInput.Location = new System.Drawing.Point(80, 12);
            this.txtInput.Name = "txtInput";
            this.txtInput.Size = new System.Drawing.Size(300, 20);
            this.txtInput.TabIndex = 1;
            // 
            // btnInput
            // 
            this.btnInput.Location = new System.Drawing.Point(386, 10);
            this.btnInput.Name = "btnInput";
            this.btnInput.Size = new System.Drawing.Size(30, 23);
            this.btnInput.TabIndex = 2;
            this.btnInput.Text = "...";
            this.btnInput.Click += new System.EventHandler(this.btnInput_Click);
            // 
            // lblOutput
            // 
            this.lblOutput.Location = new System.Drawing.Point(12, 44);
            this.lblOutput.Name = "lblOutput";
            this.lblOutput.Size = new System.Drawing.Size(62, 13);
            this.lblOutput.TabIndex = 3;
            this.lblOutput.Text = "Text file:";
            // 
            // txtOutput
            // 
            this.txtOutput.Location = new System.Drawing.Point(80, 41);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.Size = new System.Drawing.Size(300, 20);
            this.txtOutput.TabIndex = 4;
            // 
            // btnOutput
            // 
            this.btnOutput.Location = new System.Drawing.Point(386, 39);
            this.btnOutput.Name = "btnOutput";
            this.btnOutput.Size = new System.Drawing.Size(30, 23);
            this.btnOutput.TabIndex = 5;
            this.btnOutput.Text = "...";
            this.btnOutput.Click += new System.EventHandler(this.btnOutput_Click);
            // 
            // clbColumns
            // 
            this.clbColumns.CheckOnClick = true;
            this.clbColumns.Items.AddRange(new object[] {
            "Header",
            "GPS Date",
            "GPS Time",
            "Latitude",
            "Longitude",
            "GPS Status",
            "Speed",
            "Altitude",
            "WiMax Frequency",
            "WiMax Total Rssi",
            "Ref Level",
            "Res BW",
            "Spectrum",
            "Scan Detect",
            "Frequency Placeholder",
            "Individual Base",
            "RSSI Only",
            "Multipath",
            "Individual Spectrum"});
            this.clbColumns.Location = new System.Drawing.Point(12, 70);
            this.clbColumns.Name = "clbColumns";
            this.clbColumns.Size = new System.Drawing.Size(200, 289);
            this.clbColumns.TabIndex = 6;
            // 
            // lblBase
            // 
            this.lblBase.Location = new System.Drawing.Point(230, 73);
            this.lblBase.Name = "lblBase";
            this.lblBase.Size = new System.Drawing.Size(62, 13);
            this.lblBase.TabIndex = 7;
            this.lblBase.Text = "Base ID:";
            // 
            // nudBase
            // 
            this.nudBase.Location = new System.Drawing.Point(298, 70);
            this.nudBase.Maximum = new decimal(new int[] {
            15,
            0,
            0,
            0});
            this.nudBase.Name = "nudBase";
            this.nudBase.Size = new System.Drawing.Size(60, 20);
            this.nudBase.TabIndex = 8;
            // 
            // lblUnits
            // 
            this.lblUnits.Location = new System.Drawing.Point(230, 103);
            this.lblUnits.Name = "lblUnits";
            this.lblUnits.Size = new System.Drawing.Size(62, 13);
            this.lblUnits.TabIndex = 9;
            this.lblUnits.Text = "Units:";
            // 
            // cboUnits
            // 
            this.cboUnits.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboUnits.Items.AddRange(new object[] {
            "Metric",
            "English"});
            this.cboUnits.Location = new System.Drawing.Point(298, 100);
            this.cboUnits.Name = "cboUnits";
            this.cboUnits.Size = new System.Drawing.Size(100, 21);
            this.cboUnits.TabIndex = 10;
            // 
            // lblDelimiter
            // 
            this.lblDelimiter.Location = new System.Drawing.Point(230, 133);
            this.lblDelimiter.Name = "lblDelimiter";
            this.lblDelimiter.Size = new System.Drawing.Size(62, 13);
            this.lblDelimiter.TabIndex = 11;
            this.lblDelimiter.Text = "Delimiter:";
            // 
            // cboDelimiter
            // 
            this.cboDelimiter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboDelimiter.Items.AddRange(new object[] {
            "Tab",
            "Comma"});
            this.cboDelimiter.Location = new System.Drawing.Point(298, 130);
            this.cboDelimiter.Name = "cboDelimiter";
            this.cboDelimiter.Size = new System.Drawing.Size(100, 21);
            this.cboDelimiter.TabIndex = 12;
            // 
            // btnConvert
            // 
            this.btnConvert.Location = new System.Drawing.Point(230, 336);
            this.btnConvert.Name = "btnConvert";
            this.btnConvert.Size = new System.Drawing.Size(80, 23);
            this.btnConvert.TabIndex = 13;
            this.btnConvert.Text = "Convert";
            this.btnConvert.Click += new System.EventHandler(this.btnConvert_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Enabled = false;
            this.btnCancel.Location = new System.Drawing.Point(336, 336);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 23);
            this.btnCancel.TabIndex = 14;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // pbProgress
            // 
            this.pbProgress.Location = new System.Drawing.Point(12, 370);
            this.pbProgress.Name = "pbProgress";
            this.pbProgress.Size = new System.Drawing.Size(404, 43);
            this.pbProgress.TabIndex = 15;
            // 
            // lblStatus
            // 
            this.lblStatus.Location = new System.Drawing.Point(12, 420);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(404, 13);
            this.lblStatus.TabIndex = 16;
            // 
            // tmrProgress
            // 
            this.tmrProgress.Interval = 100;
            this.tmrProgress.Tick += new System.EventHandler(this.tmrProgress_Tick);
            // 
            // frmMain
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(428, 445);
            this.Controls.Add(this.lblInput);
            this.Controls.Add(this.txtInput);
            this.Controls.Add(this.btnInput);
            this.Controls.Add(this.lblOutput);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.btnOutput);
            this.Controls.Add(this.clbColumns);
            this.Controls.Add(this.lblBase);
            this.Controls.Add(this.nudBase);
            this.Controls.Add(this.lblUnits);
            this.Controls.Add(this.cboUnits);
            this.Controls.Add(this.lblDelimiter);
            this.Controls.Add(this.cboDelimiter);
            this.Controls.Add(this.btnConvert);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.pbProgress);
            this.Controls.Add(this.lblStatus);
            this.Name = "frmMain";
            this.Text = "SollaFen";
            ((System.ComponentModel.ISupportInitialize)(this.nudBase)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label lblInput;
        private System.Windows.Forms.TextBox txtInput;
        private System.Windows.Forms.Button btnInput;
        private System.Windows.Forms.Label lblOutput;
        private System.Windows.Forms.TextBox txtOutput;
        private System.Windows.Forms.Button btnOutput;
        private System.Windows.Forms.CheckedListBox clbColumns;
        private System.Windows.Forms.Label lblBase;
        private System.Windows.Forms.NumericUpDown nudBase;
        private System.Windows.Forms.Label lblUnits;
        private System.Windows.Forms.ComboBox cboUnits;
        private System.Windows.Forms.Label lblDelimiter;
        private System.Windows.Forms.ComboBox cboDelimiter;
        private System.Windows.Forms.Button btnConvert;
        private System.Windows.Forms.Button btnCancel;
        private RalraTor.ProgressBarPlus pbProgress;
        private System.Windows.Forms.Label lblStatus;
        private System.Windows.Forms.Timer tmrProgress;
    }
}
