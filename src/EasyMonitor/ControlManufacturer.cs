/*
 * Lists one radio button for all manufacturers, tagged 0, and one per row of DataSource, tagged
 * with its Manu, and reports the checked tag as Selection. A Selection set before CreateControls
 * is kept in nSelection and applied once the buttons exist. CheckChanged fires once per change,
 * from the button that became checked.
 */
using System;
using System.Data;
using System.Drawing;
using System.Windows.Forms;

namespace EasyMonitor
{
    /* Auswahl des Herstellers: ein RadioButton für alle Hersteller (Nummer 0) und einer je Zeile
     * der Hersteller-Tabelle (Nummer Manu)
     * */
    class ControlManufacturer : UserControl
    {
        private DataTable dataSource;
        /// <summary>
        /// -1 means no button checked; the value is only replayed by CreateControls.
        /// </summary>
        private int nSelection = -1;
        public event EventHandler<EventArgs> CheckChanged;

        public DataTable DataSource
        {
            get { return dataSource; }
            set { dataSource = value; }
        }

        /// <summary>
        /// Legt die RadioButtons aus der DataSource an; eine vorher gesetzte Selection wird hier übernommen.
        /// </summary>
        public void CreateControls()
        {
            // New buttons are appended to the existing Controls; nothing is removed first.
            SuspendLayout();
            AddRadioButton(0, Properties.Resources.AllManu);
            if (dataSource != null)
            {
                foreach (DataRow row in dataSource.Rows)
                {
                    // Manu is converted to int so each Tag is a boxed int, which the (int)
                    // unboxing in Selection requires.
                    AddRadioButton(Convert.ToInt32(row["Manu"]), row["Name"].ToString());
                }
            }
            ResumeLayout(false);
            Selection = nSelection;
        }

        private void AddRadioButton(int nManu, string strText)
        {
            RadioButton rb = new RadioButton();
            // Each button goes one row of 20 pixels below the previous: the first at 0, the second
            // at 20.
            rb.Location = new Point(0, Controls.Count * 20);
            rb.Size = new Size(Width, 20);
            rb.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            rb.Text = strText;
            rb.Tag = nManu;
            rb.CheckedChanged += new EventHandler(this.radio_CheckedChanged);
            Controls.Add(rb);
        }

        /// <summary>
        /// Wird beim Ab- und Anwählen gerufen; das Event nur einmal je Wechsel auslösen.
        /// </summary>
        private void radio_CheckedChanged(object sender, EventArgs e)
        {
            // The button being unchecked raises CheckedChanged too; only the newly checked one
            // passes on the event.
            if (((RadioButton)sender).Checked && CheckChanged != null)
            {
                CheckChanged(this, new EventArgs());
            }
        }

        public int Selection
        {
            get
            {
                foreach (Control ctrl in Controls)
                {
                    RadioButton rb = ctrl as RadioButton;
                    if (rb != null && rb.Checked)
                    {
                        return (int)rb.Tag;
                    }
                }
                // No checked button, or no buttons yet, reads as -1.
                return -1;
            }
            set
            {
                nSelection = value;
                foreach (Control ctrl in Controls)
                {
                    RadioButton rb = ctrl as RadioButton;
                    if (rb != null)
                    {
                        // Checking a button raises CheckChanged; a value with no matching tag
                        // unchecks all, so Selection then reads -1.
                        rb.Checked = (int)rb.Tag == value;
                    }
                }
            }
        }
    }
}
