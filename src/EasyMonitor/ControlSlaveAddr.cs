/*
 * Presents sixteen stacked check boxes labelled 0 to 15 and reads their state as a count, a single
 * selected number or a 16-bit mask. Every box's CheckedChanged goes to one handler that raises
 * CheckCountChanged, so listeners can re-read Count, Selection or GroupKey after any toggle. All
 * three properties scan the Controls collection and parse each box's Text as its number, so the
 * labels carry the data.
 */
using System;
using System.Drawing;
using System.Threading;
using System.Windows.Forms;

namespace EasyMonitor
{
    class ControlSlaveAddr : UserControl
    {
        private System.Windows.Forms.CheckBox check11;
        private System.Windows.Forms.CheckBox check12;
        private System.Windows.Forms.CheckBox check13;
        private System.Windows.Forms.CheckBox check14;
        private System.Windows.Forms.CheckBox check15;
        private System.Windows.Forms.CheckBox check5;
        private System.Windows.Forms.CheckBox check6;
        private System.Windows.Forms.CheckBox check10;
        private System.Windows.Forms.CheckBox check9;
        private System.Windows.Forms.CheckBox check8;
        private System.Windows.Forms.CheckBox check1;
        private System.Windows.Forms.CheckBox check2;
        private System.Windows.Forms.CheckBox check3;
        private System.Windows.Forms.CheckBox check4;
        private System.Windows.Forms.CheckBox check7;
        private System.Windows.Forms.CheckBox check0;
        private System.ComponentModel.Container components;
        /// <summary>
        /// Raised once for each box whose Checked state flips, including flips made by the
        /// Selection setter.
        /// </summary>
        public event EventHandler<EventArgs> CheckCountChanged;

        public ControlSlaveAddr()
        {
            InitializeComponent();
        }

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
            this.check11 = new System.Windows.Forms.CheckBox();
            this.check12 = new System.Windows.Forms.CheckBox();
            this.check13 = new System.Windows.Forms.CheckBox();
            this.check14 = new System.Windows.Forms.CheckBox();
            this.check15 = new System.Windows.Forms.CheckBox();
            this.check5 = new System.Windows.Forms.CheckBox();
            this.check6 = new System.Windows.Forms.CheckBox();
            this.check10 = new System.Windows.Forms.CheckBox();
            this.check9 = new System.Windows.Forms.CheckBox();
            this.check8 = new System.Windows.Forms.CheckBox();
            this.check1 = new System.Windows.Forms.CheckBox();
            this.check2 = new System.Windows.Forms.CheckBox();
            this.check3 = new System.Windows.Forms.CheckBox();
            this.check4 = new System.Windows.Forms.CheckBox();
            this.check7 = new System.Windows.Forms.CheckBox();
            this.check0 = new System.Windows.Forms.CheckBox();
            this.SuspendLayout();
            // 
            // check11
            // 
            this.check11.Location = new System.Drawing.Point(0, 220);
            this.check11.Name = "check11";
            this.check11.Size = new System.Drawing.Size(40, 20);
            this.check11.TabIndex = 11;
            this.check11.Text = "11";
            this.check11.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check12
            // 
            this.check12.Location = new System.Drawing.Point(0, 240);
            this.check12.Name = "check12";
            this.check12.Size = new System.Drawing.Size(40, 20);
            this.check12.TabIndex = 12;
            this.check12.Text = "12";
            this.check12.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check13
            // 
            this.check13.Location = new System.Drawing.Point(0, 260);
            this.check13.Name = "check13";
            this.check13.Size = new System.Drawing.Size(40, 20);
            this.check13.TabIndex = 13;
            this.check13.Text = "13";
            this.check13.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check14
            // 
            this.check14.Location = new System.Drawing.Point(0, 280);
            this.check14.Name = "check14";
            this.check14.Size = new System.Drawing.Size(40, 20);
            this.check14.TabIndex = 14;
            this.check14.Text = "14";
            this.check14.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check15
            // 
            this.check15.Location = new System.Drawing.Point(0, 300);
            this.check15.Name = "check15";
            this.check15.Size = new System.Drawing.Size(40, 20);
            this.check15.TabIndex = 15;
            this.check15.Text = "15";
            this.check15.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check5
            // 
            this.check5.Location = new System.Drawing.Point(0, 100);
            this.check5.Name = "check5";
            this.check5.Size = new System.Drawing.Size(40, 20);
            this.check5.TabIndex = 5;
            this.check5.Text = "5";
            this.check5.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check6
            // 
            this.check6.Location = new System.Drawing.Point(0, 120);
            this.check6.Name = "check6";
            this.check6.Size = new System.Drawing.Size(40, 20);
            this.check6.TabIndex = 6;
            this.check6.Text = "6";
            this.check6.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check10
            // 
            this.check10.Location = new System.Drawing.Point(0, 200);
            this.check10.Name = "check10";
            this.check10.Size = new System.Drawing.Size(40, 20);
            this.check10.TabIndex = 10;
            this.check10.Text = "10";
            this.check10.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check9
            // 
            this.check9.Location = new System.Drawing.Point(0, 180);
            this.check9.Name = "check9";
            this.check9.Size = new System.Drawing.Size(40, 20);
            this.check9.TabIndex = 9;
            this.check9.Text = "9";
            this.check9.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check8
            // 
            this.check8.Location = new System.Drawing.Point(0, 160);
            this.check8.Name = "check8";
            this.check8.Size = new System.Drawing.Size(40, 20);
            this.check8.TabIndex = 8;
            this.check8.Text = "8";
            this.check8.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check1
            // 
            this.check1.Location = new System.Drawing.Point(0, 20);
            this.check1.Name = "check1";
            this.check1.Size = new System.Drawing.Size(40, 20);
            this.check1.TabIndex = 1;
            this.check1.Text = "1";
            this.check1.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check2
            // 
            this.check2.Location = new System.Drawing.Point(0, 40);
            this.check2.Name = "check2";
            this.check2.Size = new System.Drawing.Size(40, 20);
            this.check2.TabIndex = 2;
            this.check2.Text = "2";
            this.check2.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check3
            // 
            this.check3.Location = new System.Drawing.Point(0, 60);
            this.check3.Name = "check3";
            this.check3.Size = new System.Drawing.Size(40, 20);
            this.check3.TabIndex = 3;
            this.check3.Text = "3";
            this.check3.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check4
            // 
            this.check4.Location = new System.Drawing.Point(0, 80);
            this.check4.Name = "check4";
            this.check4.Size = new System.Drawing.Size(40, 20);
            this.check4.TabIndex = 4;
            this.check4.Text = "4";
            this.check4.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check7
            // 
            this.check7.Location = new System.Drawing.Point(0, 140);
            this.check7.Name = "check7";
            this.check7.Size = new System.Drawing.Size(40, 20);
            this.check7.TabIndex = 7;
            this.check7.Text = "7";
            this.check7.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // check0
            // 
            this.check0.Location = new System.Drawing.Point(0, 0);
            this.check0.Name = "check0";
            this.check0.Size = new System.Drawing.Size(40, 20);
            this.check0.TabIndex = 0;
            this.check0.Text = "0";
            this.check0.CheckedChanged += new System.EventHandler(this.check0_CheckedChanged);
            // 
            // ControlSlaveAddr
            // 
            this.Controls.Add(this.check11);
            this.Controls.Add(this.check12);
            this.Controls.Add(this.check13);
            this.Controls.Add(this.check14);
            this.Controls.Add(this.check15);
            this.Controls.Add(this.check5);
            this.Controls.Add(this.check6);
            this.Controls.Add(this.check10);
            this.Controls.Add(this.check9);
            this.Controls.Add(this.check8);
            this.Controls.Add(this.check1);
            this.Controls.Add(this.check2);
            this.Controls.Add(this.check3);
            this.Controls.Add(this.check4);
            this.Controls.Add(this.check7);
            this.Controls.Add(this.check0);
            this.Name = "ControlSlaveAddr";
            this.Size = new System.Drawing.Size(40, 320);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// All sixteen boxes share this handler; the sender is ignored and listeners receive this
        /// control as the source.
        /// </summary>
        private void check0_CheckedChanged(object sender, EventArgs e)
        {
            if (CheckCountChanged != null)
            {
                CheckCountChanged(this, new EventArgs());
            }
        }

        public int Count
        {
            get
            {
                int count = 0;
                // Controls that are not check boxes are skipped.
                foreach (Control ctrl in Controls)
                {
                    CheckBox cb = ctrl as CheckBox;
                    if (cb != null && cb.Checked)
                    {
                        count++;
                    }
                }
                return count;
            }
        }

        public int Selection
        {
            get
            {
                // Zero or several checked boxes give -1; with exactly one, its label is parsed,
                // e.g. only box 7 checked returns 7.
                if (Count != 1)
                {
                    return -1;
                }
                foreach (Control ctrl in Controls)
                {
                    CheckBox cb = ctrl as CheckBox;
                    if (cb != null && cb.Checked)
                    {
                        return Convert.ToInt16(cb.Text, Thread.CurrentThread.CurrentUICulture);
                    }
                }
                return -1;
            }
            set
            {
                // Checks the box whose label equals the value and unchecks the rest; a value
                // outside 0 to 15 matches none and clears every box. One assignment can raise
                // CheckCountChanged twice, once for the unchecked box and once for the checked
                // one.
                foreach (Control ctrl in Controls)
                {
                    CheckBox cb = ctrl as CheckBox;
                    if (cb != null)
                    {
                        cb.Checked = cb.Text == value.ToString(Thread.CurrentThread.CurrentUICulture);
                    }
                }
            }
        }

        public ushort GroupKey
        {
            get
            {
                ushort key = 0;
                foreach (Control ctrl in Controls)
                {
                    CheckBox cb = ctrl as CheckBox;
                    if (cb != null && cb.Checked)
                    {
                        // Bit n is set for checked box n, e.g. boxes 0 and 3 give 1 | 8 = 9;
                        // labels stop at 15, so the result fits in 16 bits.
                        key |= (ushort)(1 << Convert.ToByte(cb.Text, Thread.CurrentThread.CurrentUICulture));
                    }
                }
                return key;
            }
        }
    }
}
