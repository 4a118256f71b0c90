/*
 * Drives the main window through its named controls and checks the status label, the progress bar,
 * the written output file and the settings that a second window reloads. Find and Check locate
 * controls at any depth and set the column checkboxes. The conversion test pumps the message loop
 * until the status reads "Done", then waits on the form's private process before reading the
 * output. The settings test needs the first window to keep its values so that a new window's
 * constructor brings them back.
 */
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using RalraTor;
using Xunit;

namespace SollaFen.Tests
{
    /// <summary>
    /// Drives frmMain as a user does; needs a display (xvfb-run).
    /// </summary>
    public class WindowTests
    {
        static T Find<T>(Form f, string name) where T : Control
        {
            // Searches all nested children; if no control has the name, indexing the empty result
            // throws and the test fails.
            return (T)f.Controls.Find(name, true)[0];
        }

        static void Check(frmMain f, params string[] columns)
        {
            CheckedListBox clb = Find<CheckedListBox>(f, "clbColumns");
            for (int i = 0; i < clb.Items.Count; i++)
            {
                // Every item is set, and any item not named is unchecked, so checks left from
                // earlier runs cannot add columns.
                clb.SetItemChecked(i, columns.Contains((string)clb.Items[i]));
            }
        }

        [Fact]
        public void Convert_WritesTheCheckedColumnsAndSaysDone()
        {
            string output = Path.GetTempFileName();
            using (frmMain f = new frmMain())
            {
                f.Show();
                Find<TextBox>(f, "txtInput").Text = Logs.Write(Logs.Spectrum(-40, 160, -1000));
                Find<TextBox>(f, "txtOutput").Text = output;
                Check(f, "Header", "Ref Level", "Spectrum");
                // The expected output below is comma separated, and this selection has to produce
                // it.
                Find<ComboBox>(f, "cboDelimiter").SelectedIndex = 1;
                Find<Button>(f, "btnConvert").PerformClick();

                Label status = Find<Label>(f, "lblStatus");
                // Each pass handles pending window messages so status updates can arrive. 3000
                // passes of 10 ms allow about 30 seconds before the assertions run.
                for (int i = 0; i < 3000 && status.Text != "Done"; i++)
                {
                    Application.DoEvents();
                    System.Threading.Thread.Sleep(10);
                }
                Assert.Equal("Done", status.Text);
                Assert.Equal(100, Find<ProgressBarPlus>(f, "pbProgress").Value);
                Assert.True(Find<Button>(f, "btnConvert").Enabled);
                // The private "process" field is read by reflection and waited on before the
                // window is disposed and the file is read.
                Logs.Wait((Process)typeof(frmMain).GetField("process", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(f));
            }

            // The three expected rows are quoted column names, units and one data row.
            Assert.Equal(new[] {
                "\"Ref Level\",\"Center Frequency\",\"Span\",\"Start Frequency\",\"Readings\",\"Step\",Power",
                "(dBm),(MHz),(MHz),(MHz),#,(MHz),(dBm)",
                "-40,2425.0000,50.0000,2400.0000,1,0.0500,-62" }, File.ReadAllLines(output));
        }

        [Fact]
        public void ProgressBar_FillsFromMin()
        {
            using (ProgressBarPlus bar = new ProgressBarPlus())
            using (Bitmap bmp = new Bitmap(150, 43))
            {
                bar.Size = bmp.Size;
                bar.Min = 50;
                bar.Max = 150;
                bar.Value = 100;
                // The child panel paints the bar.
                bar.Controls[0].DrawToBitmap(bmp, new Rectangle(Point.Empty, bmp.Size));

                // The span is 100 (150 - 50), so Value 100 is half full and fills about 75 of 150
                // pixels: x 70 is blue and x 90 is not. Filling from zero would give 100/150,
                // about x 100, and x 90 would then be blue too.
                Assert.Equal(Color.Blue.ToArgb(), bmp.GetPixel(70, 3).ToArgb());
                Assert.NotEqual(Color.Blue.ToArgb(), bmp.GetPixel(90, 3).ToArgb());
            }
        }

        [Fact]
        public void Convert_WithoutAFileNameStartsNothing()
        {
            using (frmMain f = new frmMain())
            {
                f.Show();
                // An empty input name makes Convert stop at once with a message, and Cancel stays
                // disabled.
                Find<TextBox>(f, "txtInput").Text = "";
                Find<TextBox>(f, "txtOutput").Text = Path.GetTempFileName();
                Find<Button>(f, "btnConvert").PerformClick();

                Assert.Equal("Choose the log and the text file first.", Find<Label>(f, "lblStatus").Text);
                Assert.False(Find<Button>(f, "btnCancel").Enabled);
            }
        }

        [Fact]
        public void Settings_ComeBackInANewWindow()
        {
            string missing = Path.Combine(Path.GetTempPath(), "no-such-log.bin");
            string output = Path.GetTempFileName();
            using (frmMain f = new frmMain())
            {
                f.Show();
                Find<TextBox>(f, "txtInput").Text = missing;
                Find<TextBox>(f, "txtOutput").Text = output;
                Check(f, "GPS Time", "Scan Detect");
                Find<ComboBox>(f, "cboUnits").SelectedIndex = 1;
                Find<ComboBox>(f, "cboDelimiter").SelectedIndex = 0;
                // The value is typed into the spinner's inner edit box instead of being set
                // through Value. After two clicks the last typed value, 5, is the one the new
                // window must show.
                TextBox typed = Find<NumericUpDown>(f, "nudBase").Controls.OfType<TextBox>().First();
                typed.Text = "3";
                Find<Button>(f, "btnConvert").PerformClick();
                typed.Text = "5";
                Find<Button>(f, "btnConvert").PerformClick();

                // The log does not exist: Start throws, the window says why and nothing runs.
                Assert.Contains("no-such-log.bin", Find<Label>(f, "lblStatus").Text);
                Assert.True(Find<Button>(f, "btnConvert").Enabled);
            }

            // This window is never shown, so its constructor alone must load the saved settings.
            using (frmMain g = new frmMain())
            {
                Assert.Equal(missing, Find<TextBox>(g, "txtInput").Text);
                Assert.Equal(output, Find<TextBox>(g, "txtOutput").Text);
                // The checked items are compared in list order.
                Assert.Equal(new[] { "GPS Time", "Scan Detect" }, Find<CheckedListBox>(g, "clbColumns").CheckedItems.Cast<string>());
                Assert.Equal(1, Find<ComboBox>(g, "cboUnits").SelectedIndex);
                Assert.Equal(0, Find<ComboBox>(g, "cboDelimiter").SelectedIndex);
                Assert.Equal(5, Find<NumericUpDown>(g, "nudBase").Value);
            }
        }
    }
}
