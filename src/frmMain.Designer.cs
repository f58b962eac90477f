using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VPrintServer
{
    public partial class frmMain : global::System.Windows.Forms.Form
    {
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
            cmbAddress = new ComboBox();
            txtPort = new TextBox();
            cmbPrinter = new ComboBox();
            txtComPort = new TextBox();
            chkLog = new CheckBox();
            cmdSave = new Button();
            cmdTests = new Button();
            lblStatus = new Label();
            this.SuspendLayout();
            // 
            // cmbAddress
            // 
            cmbAddress.Location = new Point(12, 12);
            cmbAddress.Name = "cmbAddress";
            cmbAddress.Size = new Size(200, 21);
            cmbAddress.TabIndex = 0;
            // 
            // txtPort
            // 
            txtPort.Location = new Point(224, 12);
            txtPort.Name = "txtPort";
            txtPort.Size = new Size(80, 20);
            txtPort.TabIndex = 1;
            // 
            // cmbPrinter
            // 
            cmbPrinter.Location = new Point(12, 44);
            cmbPrinter.Name = "cmbPrinter";
            cmbPrinter.Size = new Size(200, 21);
            cmbPrinter.TabIndex = 2;
            // 
            // txtComPort
            // 
            txtComPort.Location = new Point(224, 44);
            txtComPort.Name = "txtComPort";
            txtComPort.Size = new Size(80, 20);
            txtComPort.TabIndex = 3;
            // 
            // chkLog
            // 
            chkLog.Location = new Point(12, 76);
            chkLog.Name = "chkLog";
            chkLog.Size = new Size(200, 24);
            chkLog.TabIndex = 4;
            chkLog.Text = "Вести лог-файл";
            chkLog.UseVisualStyleBackColor = true;
            // 
            // cmdSave
            // 
            cmdSave.Location = new Point(12, 108);
            cmdSave.Name = "cmdSave";
            cmdSave.Size = new Size(200, 30);
            cmdSave.TabIndex = 5;
            cmdSave.Text = "Сохранить и перезапустить";
            cmdSave.UseVisualStyleBackColor = true;
            cmdSave.Click += cmdSave_Click;
            // 
            // cmdTests
            // 
            cmdTests.Location = new Point(224, 108);
            cmdTests.Name = "cmdTests";
            cmdTests.Size = new Size(80, 30);
            cmdTests.TabIndex = 6;
            cmdTests.Text = "Тесты";
            cmdTests.UseVisualStyleBackColor = true;
            cmdTests.Click += cmdTests_Click;
            // 
            // lblStatus
            // 
            lblStatus.Location = new Point(12, 148);
            lblStatus.Name = "lblStatus";
            lblStatus.Size = new Size(292, 40);
            lblStatus.TabIndex = 7;
            // 
            // frmMain
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(316, 196);
            Controls.Add(lblStatus);
            Controls.Add(cmdTests);
            Controls.Add(cmdSave);
            Controls.Add(chkLog);
            Controls.Add(txtComPort);
            Controls.Add(cmbPrinter);
            Controls.Add(txtPort);
            Controls.Add(cmbAddress);
            Name = "frmMain";
            Text = "VPrintServer";
            FormClosing += frmMain_FormClosing;
            Load += frmMain_Load;
            ResumeLayout(false);
            PerformLayout();

        }

        private global::System.ComponentModel.IContainer components;

        private global::System.Windows.Forms.ComboBox cmbAddress;
        private global::System.Windows.Forms.TextBox txtPort;
        private global::System.Windows.Forms.ComboBox cmbPrinter;
        private global::System.Windows.Forms.TextBox txtComPort;
        private global::System.Windows.Forms.CheckBox chkLog;
        private global::System.Windows.Forms.Button cmdSave;
        private global::System.Windows.Forms.Button cmdTests;
        private global::System.Windows.Forms.Label lblStatus;
    }
}
