using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace VPrintServer.Printers
{
    public partial class frmTests : global::System.Windows.Forms.Form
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
            cmdTest = new Button();
            txtToSerialize = new TextBox();
            comboBoxCut = new ComboBox();
            this.SuspendLayout();
            // 
            // cmdTest
            // 
            cmdTest.Location = new Point(148, 293);
            cmdTest.Name = "cmdTest";
            cmdTest.Size = new Size(190, 50);
            cmdTest.TabIndex = 0;
            cmdTest.Text = "Run test";
            cmdTest.UseVisualStyleBackColor = true;
            cmdTest.Click += cmdTest_Click;
            // 
            // txtToSerialize
            // 
            txtToSerialize.Location = new Point(135, 97);
            txtToSerialize.Name = "txtToSerialize";
            txtToSerialize.Size = new Size(218, 20);
            txtToSerialize.TabIndex = 1;
            // 
            // comboBoxCut
            // 
            comboBoxCut.DropDownStyle = ComboBoxStyle.DropDownList;
            comboBoxCut.FormattingEnabled = true;
            comboBoxCut.Items.AddRange(new object[] {
            "0",
            "1"});
            comboBoxCut.Location = new Point(138, 166);
            comboBoxCut.Name = "comboBoxCut";
            comboBoxCut.Size = new Size(214, 21);
            comboBoxCut.TabIndex = 2;
            // 
            // frmTests
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new Size(484, 392);
            Controls.Add(comboBoxCut);
            Controls.Add(txtToSerialize);
            Controls.Add(cmdTest);
            Name = "frmTests";
            Text = "frmTests";
            ResumeLayout(false);
            PerformLayout();

        }

        private global::System.ComponentModel.IContainer components;

        private global::System.Windows.Forms.Button cmdTest;

        private global::System.Windows.Forms.TextBox txtToSerialize;
        private ComboBox comboBoxCut;
    }
}
