/*
 * Tests the main window's file actions end to end: saving and reloading parameter CSV files,
 * saving and printing the address configuration, and saving, clearing and closing with the log.
 * Each test runs inside Ui.Run on the shared window thread and opens a MainWindow with one motor
 * on slave 1, so the serial port is already open when the steps begin. A file dialog is modal and
 * blocks the click that opens it, so Ui.OnFileDialog must be set up before that click; its timer
 * then fills in the path and confirms. TempFile gives each test its own file name.
 */
using System;
using System.Data;
using System.Drawing.Printing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EasyMonitor.Tests
{
    public class FileTests
    {
        private static string TempFile(string ext)
        {
            // A GUID in "N" format is 32 hex digits with no dashes, so the names don't collide
            // between tests or runs; the file is only named here and is not created.
            return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);
        }

        [Fact]
        public void SavedParametersLoadBackIntoTheSameRows()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    // Choosing the slave first makes the tab switch read that motor's parameters,
                    // and WaitIdle lets every read finish so the rows hold the motor's values
                    // before they are saved.
                    w.Select(0, 1);
                    w.Get<TabControl>("tabMain").SelectedIndex = 1;
                    w.WaitIdle();
                    DataView dv = w.Get<DataView>("dataViewParams");
                    // Each row is flattened to its fields joined by ';', so whole rows can be
                    // compared as strings before and after the reload.
                    Func<string[]> rows = () => dv.Cast<DataRowView>().Select(r => String.Join(";", r.Row.ItemArray)).ToArray();
                    string[] before = rows();
                    string file = TempFile(".csv");
                    Ui.OnFileDialog("Save As", file);
                    w.Click("btnSaveParams");
                    // Index 1 skips the first line, which the load step reads as the manufacturer;
                    // values are written in hex with an h suffix, as the loader parses them.
                    Assert.Equal("010h;Laufzeit;2;0000h;ffffh;0010h;1;3", File.ReadAllLines(file)[1]);

                    // Zeroing every Wert first means matching rows after the load can only come
                    // from the file.
                    foreach (DataRowView r in dv)
                        ((SMIData.ParamsRow)r.Row).Wert = 0;
                    Ui.OnFileDialog("Open", file);
                    w.Click("btnLoadParams");
                    // The last field of each row is cut off before comparing, so only the fields
                    // before it must equal the rows saved.
                    Assert.Equal(before.Select(r => r.Substring(0, r.LastIndexOf(';'))), rows().Select(r => r.Substring(0, r.LastIndexOf(';'))));
                    Assert.Equal(file, w.Get<Label>("labelParamFile").Text);
                }
            });
        }

        /// <summary>
        /// Rows go straight into the window's dataset and no bus traffic is involved: addresses
        /// count up from 0x12340, the second value cycles 0 to 15, and only the first row gets the
        /// text "Konflikt".
        /// </summary>
        private static void AddRows(MainWindow w, int count)
        {
            SMIData.AddrDataTable addr = w.Get<SMIData>("smiData").Addr;
            for (int i = 0; i < count; i++)
                addr.AddAddrRow((uint)(0x12340 + i), (byte)(i % 16), 2, 1, i == 0 ? "Konflikt" : "");
        }

        [Fact]
        public void SaveAddressConfiguration()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    AddRows(w, 2);
                    w.Get<TabControl>("tabMain").SelectedIndex = 2;
                    string file = TempFile(".csv");
                    Ui.OnFileDialog("Save As", file);
                    w.Click("btnSaveAddrConfig");
                    // The saved field order differs from the AddAddrRow argument order: address as
                    // eight hex digits with h, then 2 and 1, then i % 16, then the text, so row 1
                    // ends in an empty field; no manufacturer line comes first.
                    Assert.Equal(new[] { "00012340h;2;1;0;Konflikt", "00012341h;2;1;1;" }, File.ReadAllLines(file));
                }
            });
        }

        [Fact]
        public void PrintedPagesHoldEveryRow()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    AddRows(w, 150);
                    // The document's factory is not public, so it is reached by reflection;
                    // PreviewPrintController renders the pages into memory, so no printer is
                    // needed.
                    PrintDocument doc = (PrintDocument)Ui.Call(w.Form, "CreateAddrConfigDocument");
                    PreviewPrintController preview = new PreviewPrintController();
                    doc.PrintController = preview;
                    doc.Print();
                    Assert.True(preview.GetPreviewPageInfo().Length > 1);
                    // nPrintRow counts the rows printed so far; after the last page it equals the
                    // 150 rows added.
                    Assert.Equal(150, w.Get<int>("nPrintRow"));
                    // a second run starts again with the first row
                    doc.Print();
                    Assert.Equal(150, w.Get<int>("nPrintRow"));
                }
            });
        }

        [Fact]
        public void LogIsSavedClearedAndWindowExits()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    w.Select(0, 1);
                    w.Click("btnStop");
                    // WaitIdle lets the STOP request get its ACK and reach the log before the log
                    // is saved.
                    w.WaitIdle();
                    string file = TempFile(".log");
                    Ui.OnFileDialog("Save As", file);
                    w.Get<MenuItem>("menuItemSaveLog").PerformClick();
                    Assert.EndsWith(" Slave 1 [STOP] ACK", File.ReadAllText(file).TrimEnd());
                    w.Get<MenuItem>("menuItemClearLog").PerformClick();
                    Assert.Empty(w.Log);
                    w.Get<MenuItem>("menuItemExit").PerformClick();
                    // Exit only hides the form here; the using block still closes and disposes it
                    // and stops the bus process.
                    Assert.False(w.Form.Visible);
                }
            });
        }
    }
}
