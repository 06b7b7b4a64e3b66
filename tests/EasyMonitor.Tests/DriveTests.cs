/*
 * UI tests of start-up, the Optionen and Info dialogs, the drive commands and the sniffer, each
 * run through Ui.Run against a MainWindow on a simulated bus. Results are checked on controls and
 * fields fetched by name, on settings, and on w.Log, whose lines read "request | answer". Dialogs
 * are answered by handlers that Ui.OnDialog registers for a window title before the menu click
 * opens them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Xunit;

namespace EasyMonitor.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartListsManufacturersAndLoadsParameterFiles()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    ControlManufacturer cm = w.Get<ControlManufacturer>("controlManufacturer");
                    // Five radio buttons in the order CreateControls adds them: the
                    // all-manufacturers button, then one per manufacturer row; tag 0 is checked at
                    // start.
                    Assert.Equal(new[] { "Alle Hersteller", "Hersteller 1", "Hersteller 2", "Hersteller 3", "Hersteller 4" },
                        cm.Controls.Cast<Control>().Select(c => c.Text).ToArray());
                    Assert.Equal(0, cm.Selection);
                    SMIData data = w.Get<SMIData>("smiData");
                    // Manufacturer 2 has seven parameter rows, and entry 2 of saParamFiles names
                    // its file.
                    Assert.Equal(7, data.Params.Select("Manu=2").Length);
                    Assert.EndsWith("Parameter2.csv", w.Get<string[]>("saParamFiles")[2]);
                }
            });
        }

        [Fact]
        public void OptionsOpensAndSavesTheChosenPort()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                using (Bus other = new Bus("3:1:0x00000001:1"))
                {
                    // "Optionen" is FormOptions' title; the handler picks the other bus's port and
                    // answers OK.
                    Ui.OnDialog("Optionen", f => { ((FormOptions)f).Port = other.Port; f.DialogResult = DialogResult.OK; });
                    w.Get<MenuItem>("menuItemOptions").PerformClick();
                    // The chosen port reaches the status bar, the SerialPort and the saved ComPort
                    // setting.
                    Assert.Equal(other.Port, w.Get<StatusBarPanel>("sBarPanelPort").Text);
                    Assert.Equal(other.Port, w.Get<System.IO.Ports.SerialPort>("serialPort").PortName);
                    Assert.Equal(other.Port, Properties.Settings.Default.ComPort);
                }
            });
        }

        [Fact]
        public void AboutShowsNameAndVersion()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    string text = null;
                    // "Info" is FormAbout's title; its control texts are collected before it is
                    // closed.
                    Ui.OnDialog("Info", f =>
                    {
                        text = String.Join(" ", f.Controls.Cast<Control>().Select(c => c.Text));
                        f.DialogResult = DialogResult.OK;
                    });
                    w.Get<MenuItem>("menuItemAbout").PerformClick();
                    // Texts join in Controls.Add order: product label, version label, OK button.
                    Assert.Equal("EasyMonitor Version 2.0.0.0 OK", text);
                }
            });
        }
    }

    public class DriveTests
    {
        [Fact]
        public void DriveOneSlaveAndGroup()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1", "2:1:0x00054321:2"))
                {
                    // The first argument is the manufacturer selection, 0 for all, followed by the
                    // slaves to address.
                    w.Select(0, 1);
                    w.Click("btnUp");
                    w.WaitIdle();
                    w.Select(0, 1, 2);
                    w.Get<TextBox>("tbDownDegree").Text = "90";
                    // The 90 entered before this click is sent as 2d, which is 45.
                    w.Click("btnDownStep");
                    w.WaitIdle();
                    // One slave is addressed as "Slave 1"; two are sent together as a group key
                    // listing 1 and 2 under "Alle Hersteller".
                    Assert.Equal(new[] {
                        "Slave 1 [Angeschaltet] | ACK",
                        "Alle Hersteller  [GR_KEY (1,2)] [Abgeschaltet (2d)] | ACK" }, w.Log);
                }
            });
        }

        [Fact]
        public void CommandToEmptyAddressTimesOut()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    // No motor is at slave 5, so the command gets no answer and is logged as
                    // Timeout.
                    w.Select(0, 5);
                    w.Click("btnStop");
                    w.WaitIdle();
                    Assert.Equal("Slave 5 [STOP] | Timeout", w.Log[0]);
                }
            });
        }

        [Fact]
        public void WrongDegreeInputIsRefused()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    bool shown = false;
                    Ui.OnDialog(Properties.Resources.WrongInput, f => { shown = true; f.DialogResult = DialogResult.OK; });
                    TextBox tb = w.Get<TextBox>("tbUpDegree");
                    // Both 512 and -1 cancel Validate_Degree and show the WrongInput message;
                    // Ui.Call invokes the form's handler by name.
                    tb.Text = "512";
                    System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
                    Ui.Call(w.Form, "Validate_Degree", tb, e);
                    Assert.True(e.Cancel);
                    Assert.True(shown);
                    shown = false;
                    // The handler is registered again before the second attempt.
                    Ui.OnDialog(Properties.Resources.WrongInput, f => { shown = true; f.DialogResult = DialogResult.OK; });
                    tb.Text = "-1";
                    e = new System.ComponentModel.CancelEventArgs();
                    Ui.Call(w.Form, "Validate_Degree", tb, e);
                    Assert.True(e.Cancel);
                    Assert.True(shown);
                    tb.Text = "90";
                }
            });
        }

        [Fact]
        public void PercentInputFollowsTheUICulture()
        {
            Ui.Run(() =>
            {
                System.Globalization.CultureInfo culture = System.Threading.Thread.CurrentThread.CurrentCulture;
                System.Globalization.CultureInfo uiCulture = System.Threading.Thread.CurrentThread.CurrentUICulture;
                try
                {
                    // A de-DE formatting culture with an en-US UI culture separates the two: the
                    // box shows "50.00", and Validate_Percent accepts that text without cancelling
                    // or showing a message.
                    System.Threading.Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
                    System.Threading.Thread.CurrentThread.CurrentUICulture = new System.Globalization.CultureInfo("en-US");
                    using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                    {
                        TextBox tb = w.Get<TextBox>("tbTargetPos");
                        Assert.Equal("50.00", tb.Text);
                        bool shown = false;
                        System.ComponentModel.CancelEventArgs e = new System.ComponentModel.CancelEventArgs();
                        // Disposing the value OnDialog returns ends the registration after the
                        // call.
                        using (Ui.OnDialog(Properties.Resources.WrongInput, f => { shown = true; f.DialogResult = DialogResult.OK; }))
                            Ui.Call(w.Form, "Validate_Percent", tb, e);
                        tb.Text = "50";
                        Assert.False(e.Cancel);
                        Assert.False(shown);
                    }
                }
                finally
                {
                    // The thread's cultures are restored even when an assertion fails.
                    System.Threading.Thread.CurrentThread.CurrentCulture = culture;
                    System.Threading.Thread.CurrentThread.CurrentUICulture = uiCulture;
                }
            });
        }

        [Fact]
        public void StorePos1StoresThePositionRead()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    w.Select(0, 1);
                    w.Click("btnGotoPos");
                    w.WaitIdle();
                    w.Click("btnPos1Store");
                    w.WaitIdle();
                    // The start value of the target box, 50.00, goes out as 7fff; Pos1 storing
                    // reads the position back with %POS_R and writes that same 7fff as POS1_W.
                    Assert.Equal(new[] {
                        "Slave 1 [%POS_W (7fff)] | ACK",
                        "Slave 1 [%POS_R] | STX [%POS_R (7fff)]",
                        "Slave 1 [POS1_W (7fff)] | ACK" }, w.Log);
                }
            });
        }

        [Fact]
        public void DiagnosisShowsMotorOffAndOn()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    w.Select(0, 1);
                    w.Click("btnDiag");
                    w.WaitIdle();
                    // Before btnUp the motor reports off; after it, on.
                    Assert.Equal(Properties.Resources.MotorsOneDown, w.Get<TextBox>("tbDiagAnswer").Text);
                    w.Click("btnUp");
                    w.Click("btnDiag");
                    w.WaitIdle();
                    Assert.Equal(Properties.Resources.MotorsOneUp, w.Get<TextBox>("tbDiagAnswer").Text);
                    // One DIAG_ALL request is logged with five answers.
                    Assert.Equal("Slave 1 [DIAG_ALL] | ACK ACK NACK NACK ACK ", w.Log[0]);
                }
            });
        }

        [Fact]
        public void CyclicPositionReadShowsPercent()
        {
            Ui.Run(() =>
            {
                using (MainWindow w = new MainWindow("2:1:0x00012345:1"))
                {
                    w.Select(0, 1);
                    w.Get<TextBox>("tbTargetPos").Text = "25";
                    w.Click("btnGotoPos");
                    w.WaitIdle();
                    w.Get<CheckBox>("checkBoxGetPos").Checked = true;
                    TextBox tb = w.Get<TextBox>("tbReqPosition");
                    // Cyclic reading fills tbReqPosition; the test waits up to 3000 ms for any
                    // text.
                    Ui.PumpUntil(() => tb.Text.Length > 0, 3000);
                    // The expected text is formatted with the current culture, so 25 reads "25.00"
                    // or "25,00".
                    Assert.Equal(25.0F.ToString("N2"), tb.Text);
                }
            });
        }

        [Fact]
        public void SnifferListsEachExchange()
        {
            Ui.Run(() =>
            {
                // The true argument makes the sniffer menu item visible.
                using (MainWindow w = new MainWindow(true, "2:1:0x00012345:1"))
                {
                    Assert.True(w.Get<MenuItem>("menuItemSniffer").Visible);
                    w.Get<MenuItem>("menuItemSniffer").PerformClick();
                    FormSniffer sniffer = w.Get<FormSniffer>("_formSniffer");
                    DataSetSniffer.LogDataTable log = Ui.Get<DataSetSniffer>(sniffer, "dataSetSniffer").Log;
                    string file = System.IO.Path.GetTempFileName();
                    // The log file is set before the first button click turns logging on; the
                    // second click turns it off and clears the Logging setting.
                    Properties.Settings.Default.LogFile = file;
                    ToolStripSplitButton logging = Ui.Get<ToolStripSplitButton>(sniffer, "toolStripSplitButtonLog");
                    logging.PerformButtonClick();
                    w.Select(0, 1);
                    w.Click("btnUp");
                    w.WaitIdle();
                    Ui.PumpUntil(() => log.Rows.Count > 0);
                    // Raw bytes are hex pairs each followed by a space; Message and Answer hold
                    // the decoded request and answer.
                    Assert.Equal(new object[] { "51 01 AE ", "18 ", "Slave 1 [Angeschaltet]", "ACK " },
                        new[] { log.Rows[0]["RawMsg"], log.Rows[0]["RawAnswer"], log.Rows[0]["Message"], log.Rows[0]["Answer"] });
                    logging.PerformButtonClick();
                    Assert.False(Properties.Settings.Default.Logging);
                    // Only the end of the file is checked: raw message, raw answer, message and
                    // answer separated by semicolons, after whatever fields come first.
                    Assert.EndsWith(";51 01 AE ;18 ;Slave 1 [Angeschaltet];ACK ", System.IO.File.ReadAllText(file).TrimEnd('\r', '\n'));
                }
            });
        }
    }
}
