namespace FindFTDIRegKeys
{
    partial class Form1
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form1));
            this.btnGetRegKeys = new System.Windows.Forms.Button();
            this.txtResults = new System.Windows.Forms.TextBox();
            this.btnOptSelPort = new System.Windows.Forms.Button();
            this.cboPort = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnRefresh = new System.Windows.Forms.Button();
            this.btnSelPortDefault = new System.Windows.Forms.Button();
            this.btnOptAllPorts = new System.Windows.Forms.Button();
            this.btnAllPortsDef = new System.Windows.Forms.Button();
            this.btnExit = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // btnGetRegKeys
            // 
            this.btnGetRegKeys.Location = new System.Drawing.Point(12, 250);
            this.btnGetRegKeys.Name = "btnGetRegKeys";
            this.btnGetRegKeys.Size = new System.Drawing.Size(153, 40);
            this.btnGetRegKeys.TabIndex = 0;
            this.btnGetRegKeys.Text = "Get Reg Keys";
            this.btnGetRegKeys.UseVisualStyleBackColor = true;
            this.btnGetRegKeys.Click += new System.EventHandler(this.btnGetRegKeys_Click);
            // 
            // txtResults
            // 
            this.txtResults.Location = new System.Drawing.Point(12, 9);
            this.txtResults.Multiline = true;
            this.txtResults.Name = "txtResults";
            this.txtResults.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtResults.Size = new System.Drawing.Size(471, 232);
            this.txtResults.TabIndex = 1;
            this.txtResults.TextAlign = System.Windows.Forms.HorizontalAlignment.Center;
            // 
            // btnOptSelPort
            // 
            this.btnOptSelPort.Location = new System.Drawing.Point(12, 296);
            this.btnOptSelPort.Name = "btnOptSelPort";
            this.btnOptSelPort.Size = new System.Drawing.Size(153, 40);
            this.btnOptSelPort.TabIndex = 2;
            this.btnOptSelPort.Text = "Optimize Selected Port";
            this.btnOptSelPort.UseVisualStyleBackColor = true;
            this.btnOptSelPort.Click += new System.EventHandler(this.btnOptSelPort_Click);
            // 
            // cboPort
            // 
            this.cboPort.FormattingEnabled = true;
            this.cboPort.Location = new System.Drawing.Point(330, 269);
            this.cboPort.Name = "cboPort";
            this.cboPort.Size = new System.Drawing.Size(151, 21);
            this.cboPort.TabIndex = 11;
            // 
            // label1
            // 
            this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(347, 253);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(118, 13);
            this.label1.TabIndex = 12;
            this.label1.Text = "Select Port To Optimize";
            // 
            // btnRefresh
            // 
            this.btnRefresh.Location = new System.Drawing.Point(171, 250);
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Size = new System.Drawing.Size(153, 40);
            this.btnRefresh.TabIndex = 13;
            this.btnRefresh.Text = "Refresh";
            this.btnRefresh.UseVisualStyleBackColor = true;
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // btnSelPortDefault
            // 
            this.btnSelPortDefault.Location = new System.Drawing.Point(12, 342);
            this.btnSelPortDefault.Name = "btnSelPortDefault";
            this.btnSelPortDefault.Size = new System.Drawing.Size(153, 40);
            this.btnSelPortDefault.TabIndex = 14;
            this.btnSelPortDefault.Text = "Set Selected Port toDefault";
            this.btnSelPortDefault.UseVisualStyleBackColor = true;
            this.btnSelPortDefault.Click += new System.EventHandler(this.btnSelPortDefault_Click);
            // 
            // btnOptAllPorts
            // 
            this.btnOptAllPorts.Location = new System.Drawing.Point(171, 296);
            this.btnOptAllPorts.Name = "btnOptAllPorts";
            this.btnOptAllPorts.Size = new System.Drawing.Size(153, 40);
            this.btnOptAllPorts.TabIndex = 15;
            this.btnOptAllPorts.Text = "Optimize All FTDI Ports";
            this.btnOptAllPorts.UseVisualStyleBackColor = true;
            this.btnOptAllPorts.Click += new System.EventHandler(this.btnOptAllPorts_Click);
            // 
            // btnAllPortsDef
            // 
            this.btnAllPortsDef.Location = new System.Drawing.Point(171, 342);
            this.btnAllPortsDef.Name = "btnAllPortsDef";
            this.btnAllPortsDef.Size = new System.Drawing.Size(153, 40);
            this.btnAllPortsDef.TabIndex = 16;
            this.btnAllPortsDef.Text = "Set All FTDI Ports to Default";
            this.btnAllPortsDef.UseVisualStyleBackColor = true;
            this.btnAllPortsDef.Click += new System.EventHandler(this.btnAllPortsDef_Click);
            // 
            // btnExit
            // 
            this.btnExit.Location = new System.Drawing.Point(330, 296);
            this.btnExit.Name = "btnExit";
            this.btnExit.Size = new System.Drawing.Size(153, 86);
            this.btnExit.TabIndex = 17;
            this.btnExit.Text = "Exit";
            this.btnExit.UseVisualStyleBackColor = true;
            this.btnExit.Click += new System.EventHandler(this.btnExit_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(493, 390);
            this.Controls.Add(this.btnExit);
            this.Controls.Add(this.btnAllPortsDef);
            this.Controls.Add(this.btnOptAllPorts);
            this.Controls.Add(this.btnSelPortDefault);
            this.Controls.Add(this.btnRefresh);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cboPort);
            this.Controls.Add(this.btnOptSelPort);
            this.Controls.Add(this.txtResults);
            this.Controls.Add(this.btnGetRegKeys);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(509, 429);
            this.MinimumSize = new System.Drawing.Size(509, 429);
            this.Name = "Form1";
            this.Text = "USB Magnetometer COM Port Utility";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btnGetRegKeys;
        private System.Windows.Forms.TextBox txtResults;
        private System.Windows.Forms.Button btnOptSelPort;
        private System.Windows.Forms.ComboBox cboPort;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnRefresh;
        private System.Windows.Forms.Button btnSelPortDefault;
        private System.Windows.Forms.Button btnOptAllPorts;
        private System.Windows.Forms.Button btnAllPortsDef;
        private System.Windows.Forms.Button btnExit;
    }
}
