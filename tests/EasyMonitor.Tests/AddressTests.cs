/*
 * UI tests of slave search, conflict resolution and address sending on the address tab, each
 * against a MainWindow on a simulated bus. The expected rows show how each bus string maps:
 * "2:1:0x00012345:1" becomes ID 12345, Manu 2, Type 1, Slave 1. Search drives the tab and Rows
 * reads the Addr table sorted by slave, then ID.
 */
using System;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EasyMonitor.Tests
{
    public class AddressTests
    {
        /// <summary>Runs a slave search from the address tab; returns the rows as "ID/Manu/Type/Slave/Comment", by slave.</summary>
        private static string[] Search(MainWindow w)
        {
            // Index 2 selects the tab holding dataGridAddr.
            w.Get<TabControl>("tabMain").SelectedIndex = 2;
            w.Get<DataGrid>("dataGridAddr").Focus();
            w.Click("btnSearchSlaves");
            // Waits up to 60000 ms for the search to finish.
            w.WaitIdle(60000);
            return Rows(w);
        }

        private static string[] Rows(MainWindow w)
        {
            // Sorting by Slave, then ID, gives a fixed order; {0:x} prints the ID in hex without
            // leading zeros, so 0x0000000A gives "a".
            return w.Get<SMIData>("smiData").Addr.Select("", "Slave, ID").Cast<SMIData.AddrRow>()
                .Select(r => String.Format("{0:x}/{1}/{2}/{3}/{4}", r.ID, r.Manu, r.Type, r.Slave, r.Comment)).ToArray();
        }

        [Fact]
        public void SearchFindsMotorsAndConflicts()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1", "3:2:0x00054321:2", "2:1:0x0000000A:4", "2:1:0x0000000B:4"))
                {
                    // Two motors at slave 4 give one row with ID, Manu and Type 0 and the comment
                    // "Konflikt"; the grid shows those three rows.
                    Assert.Equal(new[] { "12345/2/1/1/", "54321/3/2/2/", "0/0/0/4/Konflikt" }, Search(w));
                    Assert.Equal(3, w.Get<DataGrid>("dataGridAddr").VisibleRowCount);
                }
            });
        }

        [Fact]
        public void ResolveConflictsGivesEachMotorItsOwnAddress()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1", "2:1:0x0000000A:4", "2:1:0x0000000B:4"))
                {
                    Search(w);
                    w.Click("btnResolveConflicts");
                    w.WaitIdle(60000);
                    // After resolution the two motors from slave 4 sit at slaves 2 and 3; both
                    // sides are sorted before the comparison.
                    Assert.Equal(new[] { "12345/2/1/1/", "a/2/1/2/", "b/2/1/3/" }.OrderBy(s => s), Search(w).OrderBy(s => s));
                }
            });
        }

        [Fact]
        public void ResolveConflictsEndsAfterTheLastManufacturer()
        {
            Ui.Run(() =>
            {
                // the motor at 0 has the ID of the one at 1: its search never gives it an address
                using (MainWindow w = new MainWindow("15:1:0x00000100:1", "15:1:0x00000100:2", "15:1:0x00000200:2"))
                {
                    Search(w);
                    w.Click("btnResolveConflicts");
                    w.WaitIdle(60000);
                    // The run still ends: the progress bar is back at 0 and the table keeps the
                    // rows the manufacturer 15 search left, including the one marked "Suchmaske=0"
                    // and the duplicate-ID error.
                    Assert.Equal(new[] { "0/15/0/0/Suchmaske=0", "100/15/1/1/Fehler. ID nochmal gefunden.", "200/15/0/2/" }, Rows(w));
                    Assert.Equal(0, w.Get<ProgressBar>("progressAddr").Value);
                }
            });
        }

        [Fact]
        public void SendSlaveAddressesMovesEditedMotor()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1", "3:2:0x00054321:2"))
                {
                    Search(w);
                    // Writes 7 into the Slave column of the second row, so sending moves motor
                    // 54321 from slave 2 to slave 7.
                    w.Type("dataGridAddr", 1, 3, "7");
                    w.Click("btnSendSlaveAddresses");
                    w.WaitIdle();
                    Assert.Equal(new[] { "12345/2/1/1/", "54321/3/2/7/" }, Search(w));
                }
            });
        }
    }
}
