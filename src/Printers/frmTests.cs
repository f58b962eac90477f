/*
 * Test form whose button opens a Datecs printer on the configured fiscal COM port, sends the
 * picked drop-down value ("0" or "1") to SetHeaderNFooter with 67, then closes the printer.
 */
using System;
using System.Windows.Forms;

namespace VPrintServer.Printers
{
    public partial class frmTests : Form
    {
        public frmTests()
        {
            InitializeComponent();
        }

        private void cmdTest_Click(object sender, EventArgs e)
        {
            // int.Parse throws on a non-numeric port before the try, so nothing needs closing
            // then.
            DatecsPrinter printer = new DatecsPrinter(int.Parse(AutPrint.VprintConfig.FiscalComPort));
            try
            {
                // The list is DropDownList, so Text stays empty until an item is picked.
                if (comboBoxCut.Text != "")
                {
                    printer.SetHeaderNFooter(comboBoxCut.Text, 67);
                }
                else
                {
                    MessageBox.Show("Select value!");
                }
            }
            finally
            {
                // Runs even if SetHeaderNFooter throws, releasing the port.
                printer.Close();
            }
        }
    }
}
