/*
 * Tests the parameter tab against one motor on slave 1. Switching to the tab synchronises with the
 * motor and reads its values; edits in the value column are checked against each row's range and
 * flags; Send writes the changed values and reads them back. OpenParameterTab returns a window
 * already idle on that tab, and each test disposes it. Shown and Edit reach the value column's
 * style through the form's CurrencyManager and call its protected members by reflection, as the
 * DataGrid itself would.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using EasyMonitor.ColumnStyles;
using Xunit;

namespace EasyMonitor.Tests
{
    public class ParameterTests
    {
        /// <summary>The value column's text for each row of the grid, as the column style shows it.</summary>
        private static string[] Shown(MainWindow w)
        {
            DataGrid grid = w.Get<DataGrid>("dataGridParam");
            // The form's binding context hands back the same CurrencyManager the grid uses, so
            // index i here is grid row i after the row filter.
            CurrencyManager cm = (CurrencyManager)w.Form.BindingContext[grid.DataSource, grid.DataMember];
            DataGridEXTextBoxColumn col = w.Get<DataGridEXTextBoxColumn>("dataGridColWert");
            // GetColumnValueAtRow returns the text the column style formats, not the raw Wert.
            return Enumerable.Range(0, cm.Count).Select(i => (string)Ui.Call(col, "GetColumnValueAtRow", cm, i)).ToArray();
        }

        private static MainWindow OpenParameterTab()
        {
            MainWindow w = new MainWindow("2:1:0x00012345:1");
            w.Select(0, 1);
            w.Get<TabControl>("tabMain").SelectedIndex = 1;
            w.Get<DataGrid>("dataGridParam").Focus();
            // WaitIdle lets the synchronisation and every read finish before the test looks at
            // values.
            w.WaitIdle();
            return w;
        }

        [Fact]
        public void SwitchingToTabSynchronisesAndReadsParameters()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = OpenParameterTab())
                {
                    // After synchronising, the label's Tag holds manufacturer 2, the one of the
                    // motor given, and the view shows only that manufacturer's rows.
                    Assert.Equal((byte)2, w.Get<Label>("labelManuSyn").Tag);
                    Assert.Equal("Manu=2", w.Get<DataView>("dataViewParams").RowFilter);
                    // Laufzeit, Drehrichtung, Endlage oben, Betriebsstunden, Seriennummer, Reset-Code (write only), Kalibrierwert (hidden)
                    Assert.Equal(new[] { "0010", "12", "0014", "00000020", "00000030", "", "" }, Shown(w));
                    // All seven rows, the hidden one included, are in the grid; only its value is
                    // blanked.
                    Assert.Equal(7, w.Get<DataGrid>("dataGridParam").VisibleRowCount);
                    Assert.Equal("Slave 1 [SYN] | STX [SYN (12)]", w.Log[0]);
                }
            });
        }

        [Fact]
        public void SendWritesEditedValuesAndMarksValuesNotTaken()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = OpenParameterTab())
                {
                    DataView dv = w.Get<DataView>("dataViewParams");
                    SMIData.ParamsRow laufzeit = (SMIData.ParamsRow)dv[0].Row;
                    SMIData.ParamsRow drehrichtung = (SMIData.ParamsRow)dv[1].Row;
                    // one byte on the wire: the motor keeps 0xff
                    drehrichtung.Wert = 0x1ff;
                    // The typed "123" is shown padded to the word's four digits.
                    w.Type("dataGridParam", 0, 2, "123");
                    Assert.Equal("0123", Shown(w)[0]);
                    w.Click("btnSendParams");
                    w.WaitIdle();
                    // Each write is followed by a read of the same parameter; the value read
                    // matches, so laufzeit becomes Unchanged with no error, while the read for
                    // drehrichtung differs and gets an error naming the value sent in hex.
                    Assert.Contains("Slave 1 [PAR_ADR (10)] [Wert zum schreiben (0123)] | ACK", w.Log);
                    Assert.Contains("Slave 1 [Wert zum Lesen (4010)] | STX [Wert zum Lesen (0123)]", w.Log);
                    Assert.Equal(DataRowState.Unchanged, laufzeit.RowState);
                    Assert.Equal("", laufzeit.GetColumnError("Wert"));
                    Assert.Equal("Der Wert 1ffh wurde nicht übernommen.", drehrichtung.GetColumnError("Wert"));
                    w.Click("btnReadParams");
                    w.WaitIdle();
                    // Reading again shows ff, the value the motor kept.
                    Assert.Equal(new[] { "0123", "ff" }, Shown(w).Take(2).ToArray());
                }
            });
        }

        /// <summary>Edits the value cell of the row as the grid does and types text; true if the column took it.</summary>
        private static bool Edit(MainWindow w, int row, string text)
        {
            DataGrid grid = w.Get<DataGrid>("dataGridParam");
            CurrencyManager cm = (CurrencyManager)w.Form.BindingContext[grid.DataSource, grid.DataMember];
            DataGridEXTextBoxColumn col = w.Get<DataGridEXTextBoxColumn>("dataGridColWert");
            // The arguments follow DataGridColumnStyle.Edit: row bounds, not read-only, no first
            // character and a visible cell.
            Ui.Call(col, "Edit", cm, row, new System.Drawing.Rectangle(0, 0, 80, 16), false, null, true);
            DataGridTextBox tb = (DataGridTextBox)col.TextBox;
            // Read-only is taken before typing, and a cell counts as edited only if the box was
            // writable and Commit succeeded.
            bool bEditable = !tb.ReadOnly;
            // Leaving navigate mode marks the box as edited, so Commit parses the text rather than
            // keeping the old value.
            tb.IsInEditOrNavigateMode = false;
            tb.Text = text;
            return (bool)Ui.Call(col, "Commit", cm, row) && bEditable;
        }

        [Fact]
        public void ValueColumnRefusesEditsOutOfRangeReadOnlyOrHidden()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = OpenParameterTab())
                {
                    DataView dv = w.Get<DataView>("dataViewParams");
                    // The text is parsed as hex, so "abcd" becomes 0xabcd.
                    Assert.True(Edit(w, 0, "abcd"));
                    Assert.Equal(0xabcd, ((SMIData.ParamsRow)dv[0].Row).Wert);
                    Assert.False(Edit(w, 1, "2"));      // Drehrichtung: 00h..01h
                    Assert.False(Edit(w, 0, "xyz"));    // no hex number
                    Assert.False(Edit(w, 3, "1"));      // Betriebsstunden: read only
                    Assert.False(Edit(w, 6, "1"));      // Kalibrierwert: not visible
                    // The refused edits left their rows untouched; 0x50, the hidden value, never
                    // appears in the grid.
                    Assert.Equal(new long[] { 0xabcd, 0x12, 0x20, 0x50 },
                        new[] { 0, 1, 3, 6 }.Select(i => ((SMIData.ParamsRow)dv[i].Row).Wert).ToArray());
                }
            });
        }
    }
}
