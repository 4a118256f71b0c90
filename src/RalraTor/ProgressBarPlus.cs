/*
 * A Windows Forms control that draws a progress bar on an inner panel: a blue fill proportional to
 * Value within Min..Max, with a centred percentage label. Setting Value, Min or Max stores the
 * number and invalidates the panel, so the next Paint uses it. The Resize handler keeps the panel
 * the same size as the control. Each constructor creates the three brushes once, and Dispose
 * releases them.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace RalraTor
{
    public class ProgressBarPlus : UserControl
    {
        private System.ComponentModel.IContainer components;
        private Panel pBar;
        private SolidBrush BlueBrush;
        private SolidBrush BlackBrush;
        private SolidBrush WhiteBrush;

        private ushort val;
        private ushort min;
        private ushort max = 100;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The brushes are released only on an explicit dispose, not on the finalizer path,
            // where disposing is false.
            if (disposing)
            {
                BlueBrush.Dispose();
                BlackBrush.Dispose();
                WhiteBrush.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The panel's Paint and the control's Resize handlers are wired here, so each constructor
        /// calls this first.
        /// </summary>
        private void InitializeComponent()
        {
            this.pBar = new System.Windows.Forms.Panel();
            this.SuspendLayout();
            // 
            // pBar
            // 
            this.pBar.Location = new System.Drawing.Point(3, 3);
            this.pBar.Name = "pBar";
            this.pBar.Size = new System.Drawing.Size(103, 37);
            this.pBar.TabIndex = 0;
            this.pBar.Paint += new System.Windows.Forms.PaintEventHandler(this.pBar_Paint);
            // 
            // ProgressBarPlus
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.pBar);
            this.Name = "ProgressBarPlus";
            this.Size = new System.Drawing.Size(150, 43);
            this.Resize += new System.EventHandler(this.ProgressBarPlus_Resize);
            this.ResumeLayout(false);

        }

        public UInt16 Value
        {
            set
            {
                // The value is stored as given, without clamping to Min..Max, and the redraw
                // happens on the next paint pass.
                val = value;
                pBar.Invalidate();
            }
            get
            {
                return(val);
            }
        }

        public UInt16 Min
        {
            set
            {
                min = value;
                pBar.Invalidate();
            }
            get
            {
                return (min);
            }
        }

        public UInt16 Max
        {
            set
            {
                max = value;
                pBar.Invalidate();
            }
            get
            {
                return (max);
            }
        }

        public ProgressBarPlus()
        {
            InitializeComponent();
            this.Visible = true;
            this.Enabled = true;
            // The brushes exist before any Paint runs, because painting only happens later in the
            // message loop.
            BlueBrush = new SolidBrush(System.Drawing.Color.Blue);
            BlackBrush = new SolidBrush(System.Drawing.Color.Black);
            WhiteBrush = new SolidBrush(System.Drawing.Color.White);
        }

        public ProgressBarPlus(Control c)
        {

            InitializeComponent();
            // Setting Parent adds this control to c's Controls collection.
            this.Parent = c;
            this.Visible = true;
            this.Enabled = true;
            BlueBrush = new SolidBrush(System.Drawing.Color.Blue);
            BlackBrush = new SolidBrush(System.Drawing.Color.Black);
            WhiteBrush = new SolidBrush(System.Drawing.Color.White);
        }

        private void pBar_Paint(object sender, PaintEventArgs e)
        {
            Font f = new Font(FontFamily.GenericSansSerif, 10f, FontStyle.Bold);
            // Width uses integer division by (max - min), counting val from min. With Width 150,
            // val 40 and range 0..100, the bar is 60 px; val 100 in range 50..150 fills half.
            e.Graphics.FillRectangle(BlueBrush, 0, 0, (this.Width * (val - min)) / (max - min), this.Height);
            // The label uses the same formula, so val 40 in 0..100 gives 40. If Max equals Min,
            // both divisions are by zero.
            int percent = ((val - min) * 100) / (max - min);

            // The label is measured so it can be centred. A 40 by 16 label in a 150 by 43 control
            // starts at x 75 - 20 = 55 and y 21 - 8 = 13.
            SizeF str = e.Graphics.MeasureString(percent.ToString() + "%", f);
            short y = (short)((this.Height / 2) - (str.Height / 2));
            short x = (short)((this.Width / 2) - (str.Width / 2));

            // From 50 percent the fill reaches the centre where the label sits, so the label
            // switches from black to white to stay readable on the blue.
            if (percent < 50)
                e.Graphics.DrawString(percent.ToString() + "%", f, BlackBrush, x, y);
            else
                e.Graphics.DrawString(percent.ToString() + "%", f, WhiteBrush, x, y);
            // A new Font is created on every paint and disposed here.
            f.Dispose();
        }

        private void ProgressBarPlus_Resize(object sender, EventArgs e)
        {
            // The panel must cover the whole control, because pBar_Paint sizes its drawing from
            // the control's own Width and Height.
            pBar.Width = this.Width;
            pBar.Height = this.Height;
        }
    }
}
