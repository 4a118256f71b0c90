using System;
using System.Windows.Forms;
using RalraTor;

namespace SollaFen
{
    /// <summary>
    /// Main window: picks the log, the text file and the columns, then runs Process on them and
    /// shows its progress. The settings are kept in the registry between runs.
    /// </summary>
    public partial class frmMain : Form
    {
        // One selection bit for each item of clbColumns, in the same order.
        private static readonly ulong[] ColumnKeys = { WiMax.SK_HEADER, WiMax.SK_GPSDATE,
            WiMax.SK_GPSTIME, WiMax.SK_LATITUDE, WiMax.SK_LONGITUDE, WiMax.SK_GPS_STATUS,
            WiMax.SK_GPS_SPEED, WiMax.SK_GPS_ALTITUDE, WiMax.SK_WIMAX_FREQUENCY,
            WiMax.SK_WIMAX_TOTALRSSI, WiMax.SK_REFLEVEL, WiMax.SK_RESBW, WiMax.SK_SPECTRUM,
            WiMax.SK_WIMAX_SCAN_DETECT, WiMax.SK_PLACEHOLDER, WiMax.SK_INDWIMAX,
            WiMax.SK_RSSI_ONLY, WiMax.SK_IND_MP, WiMax.SK_IND_SPEC };

        // Indexed like the items of cboUnits and cboDelimiter.
        private static readonly byte[] UnitValues = { WiMax.UNITS_METRIC, WiMax.UNITS_ENGLISH };
        private static readonly string[] Delimiters = { "\t", "," };

        private Process process;

        public frmMain()
        {
            InitializeComponent();
            RestoreSettings();
        }

        /// <summary>
        /// With nothing stored, Header is checked, and Metric, Tab and base ID 0 are chosen.
        /// </summary>
        private void RestoreSettings()
        {
            txtInput.Text = Restore.Read("InputFile", "");
            txtOutput.Text = Restore.Read("OutputFile", "");

            UInt32 key = Restore.Read("SelectionKey", (UInt32)WiMax.SK_HEADER);
            for (int i = 0; i < ColumnKeys.Length; i++)
            {
                clbColumns.SetItemChecked(i, (key & ColumnKeys[i]) > 0);
            }

            cboUnits.SelectedIndex = Array.IndexOf(UnitValues, (byte)Restore.Read("Units", (UInt16)WiMax.UNITS_METRIC));
            // Mono's registry reads a lone tab back as an empty string, so what is not a comma is Tab.
            cboDelimiter.SelectedIndex = Math.Max(0, Array.IndexOf(Delimiters, Restore.Read("Delimiter", "\t")));
            nudBase.Value = Restore.Read("UseBase", (UInt16)0);
        }

        private void SaveSettings(ulong key)
        {
            Save.Write("InputFile", txtInput.Text);
            Save.Write("OutputFile", txtOutput.Text);
            Save.Write("SelectionKey", (UInt32)key);
            Save.Write("Units", (UInt16)UnitValues[cboUnits.SelectedIndex]);
            Save.Write("Delimiter", Delimiters[cboDelimiter.SelectedIndex]);
            Save.Write("UseBase", (UInt16)nudBase.Value);
        }

        private void btnInput_Click(object sender, EventArgs e)
        {
            using (OpenFileDialog dlg = new OpenFileDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    txtInput.Text = dlg.FileName;
                }
            }
        }

        private void btnOutput_Click(object sender, EventArgs e)
        {
            using (SaveFileDialog dlg = new SaveFileDialog())
            {
                if (dlg.ShowDialog(this) == DialogResult.OK)
                {
                    txtOutput.Text = dlg.FileName;
                }
            }
        }

        private void btnConvert_Click(object sender, EventArgs e)
        {
            // Mono's NumericUpDown can miss a typed value: take it from the text.
            ushort typed;
            if (UInt16.TryParse(nudBase.Text, out typed)) nudBase.Value = Math.Min(typed, nudBase.Maximum);
            if (txtInput.Text.Length == 0 || txtOutput.Text.Length == 0)
            {
                lblStatus.Text = "Choose the log and the text file first.";
                return;
            }

            ulong key = 0;
            foreach (int i in clbColumns.CheckedIndices)
            {
                key |= ColumnKeys[i];
            }
            SaveSettings(key);

            WiMax.UseBase = (ushort)nudBase.Value;
            process = new Process(txtInput.Text, txtOutput.Text);
            process.SelectionKey = key;
            process.Delimiter = Delimiters[cboDelimiter.SelectedIndex];
            process.Units = UnitValues[cboUnits.SelectedIndex];

            try
            {
                process.Start();
            }
            catch (Exception ex)
            {
                lblStatus.Text = ex.Message;
                return;
            }

            btnConvert.Enabled = false;
            btnCancel.Enabled = true;
            pbProgress.Value = 0;
            lblStatus.Text = "Converting...";
            tmrProgress.Start();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            process.Cancel();
        }

        private void tmrProgress_Tick(object sender, EventArgs e)
        {
            if (!process.Complete())
            {
                pbProgress.Value = process.GetPercentComplete();
                return;
            }

            tmrProgress.Stop();
            if (process.Abend())
            {
                lblStatus.Text = "Cancelled";
            }
            else
            {
                pbProgress.Value = 100;
                lblStatus.Text = "Done";
            }
            btnConvert.Enabled = true;
            btnCancel.Enabled = false;
        }
    }
}
