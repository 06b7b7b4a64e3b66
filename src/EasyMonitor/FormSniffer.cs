using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using EasyMonitor.Properties;
namespace EasyMonitor
{
    
    public partial class FormSniffer : Form
    {
        private List<byte> _buffReceive = new List<byte>(128);
        private DateTime _dtReceivedFirstByte;
        private SniffState _sniffState;
        private StreamWriter _swLog;

        /// <summary>
        /// Neues Sniffer-Formular erzeugen
        /// </summary>
        public FormSniffer()
        {
            InitializeComponent();
            toolStripComboBoxTimeout.Text = Settings.Default.SniffTimeout.ToString();
        }
        /// <summary>
        /// Schaltfläche Starten/Logging zum Öffnen/Schließen des Logfiles
        /// Unbedingt aktualisieren, wenn sich die Beschriftung des Buttons ändert
        /// </summary>
        /// <param name="sender">Variable nicht ausgewertet.</param>
        /// <param name="e">Variable nicht ausgewertet.</param>
        private void toolStripSplitButtonLog_ButtonClick(object sender, EventArgs e)
        {
            if (Settings.Default.Logging) 
            {//Log ist aktiviert 
                Settings.Default.Logging = false;
                toolStripSplitButtonLog.Text = "Start file logging";
                CloseLog();
            }
            else
            {//Log ist nicht aktiviert, soll eingeschaltet werden
                // The Logging setting only becomes true if the file could be opened. OpenLog
                // leaves _swLog null on failure or when no path is set.
                OpenLog();
                if (_swLog != null)
                {//Log konnte geöffnet werden
                    Settings.Default.Logging = true;
                    toolStripSplitButtonLog.Text = "Stop file logging";
                }
            }
        }
        /// <summary>
        /// Neue Log-Datei auswählen
        /// </summary>
        /// <param name="sender">Variable nicht ausgewertet.</param>
        /// <param name="e">Variable nicht ausgewertet.</param>
        private void toolStripMenuItemSelFile_Click(object sender, EventArgs e)
        {
            OpenFileDialog ofd = new OpenFileDialog();
            ofd.CheckFileExists = false;
            ofd.CheckPathExists = true;
            ofd.Multiselect = false;
            ofd.Title = "Choose log file";
            if (ofd.ShowDialog(this) == DialogResult.OK) 
            {
                Settings.Default.LogFile = ofd.FileName;
                // While logging is on, choosing another file switches the writer to the new path
                // at once.
                if (Settings.Default.Logging) 
                {
                    OpenLog();
                    // A file that cannot be opened ends the logging.
                    if (_swLog == null)
                    {
                        Settings.Default.Logging = false;
                        toolStripSplitButtonLog.Text = "Start file logging";
                    }
                }
            }
        }
        /// <summary>
        /// Scrolle bei hinzugefügter Zeile diese in den sichtbaren Bereich der Tabelle
        /// </summary>
        /// <param name="sender">Variable nicht ausgewertet.</param>
        /// <param name="e">Variable nicht ausgewertet.</param>
        private void dgLog_RowsAdded(object sender, DataGridViewRowsAddedEventArgs e)
        {
            dgLog.FirstDisplayedScrollingRowIndex = e.RowIndex;
        }
        /// <summary>
        /// Speicher den eingestellten Timeout für die Sniffer-Funktion ab
        /// </summary>
        /// <param name="sender">Variable nicht ausgewertet.</param>
        /// <param name="e">Variable nicht ausgewertet.</param>
        private void toolStripComboBoxTimeout_DropDownClosed(object sender, EventArgs e)
        {
            if (toolStripComboBoxTimeout.SelectedItem != null)
            {
                // The items are whole-millisecond strings, so the conversion cannot fail for a
                // selected item.
                Settings.Default.SniffTimeout = Convert.ToInt32(toolStripComboBoxTimeout.SelectedItem.ToString());
            }
        }
        /// <summary>
        /// Hier kommen ankommende Daten in den Sniffer-Modus
        /// </summary>
        /// <param name="data"></param>
        public void AddSerialData(byte[] data)
        {
            // Restarting the timer on every chunk means a telegram ends only after SniffTimeout ms
            // with no new bytes, so request and reply bytes that arrive close together are
            // gathered into one buffer.
            timerSniffer.Enabled = false;
            timerSniffer.Interval = Settings.Default.SniffTimeout;
            timerSniffer.Enabled = true;
            if (_sniffState == SniffState.ReceiveMsg) 
            {
                _buffReceive.AddRange(data);
            }
            else
            {
                _buffReceive.Clear();
                _buffReceive.AddRange(data);
                _sniffState = SniffState.ReceiveMsg;
                _dtReceivedFirstByte = DateTime.Now;
            }
        }
        /// <summary>
        /// Hier kommen ankommende Serialfehler an
        /// </summary>
        /// <param name="sError"></param>
        public void AddSerialError(SerialError sError)
        {
            // A serial error drops the capture in progress. A pending tick then returns early, and
            // the next data starts a fresh buffer.
            _sniffState = SniffState.Idle;
        }
        /// <summary>
        /// Nach Ablauf des Sniffer-Timeouts das empfangene Telegramm auswerten und protokollieren
        /// </summary>
        /// <param name="sender">Variable nicht ausgewertet.</param>
        /// <param name="e">Variable nicht ausgewertet.</param>
        private void timerSniffer_Tick(object sender, EventArgs e)
        {
            timerSniffer.Enabled = false;
            // The timer can still fire after AddSerialError has reset the state, so there is
            // nothing to evaluate here.
            if (_sniffState == SniffState.Idle) { return; }
            Smi.Message msg = new Smi.Message();

            byte[] buffReceive = _buffReceive.ToArray();
            int bytesUsedMsg = msg.SetBytes(buffReceive);

            // The checksum byte is taken to follow the bytes consumed by SetBytes, so the check
            // covers bytesUsedMsg + 1 bytes.
            bool blChkError = !Smi.Message.TestCheckSum(buffReceive, bytesUsedMsg+1);
            StringBuilder sbRawMsg = new StringBuilder(_buffReceive.Count*2);
            // The raw request also shows the byte after the parsed part, but only if the buffer
            // holds it. Example: 7 bytes received, SetBytes uses 4, so RawMsg shows 5 bytes and
            // the reply gets 2.
            int MsgByte2Copy = bytesUsedMsg;
            if (buffReceive.Length > bytesUsedMsg) { MsgByte2Copy++; }
            for(int i=0;i<MsgByte2Copy;i++) 
            {
               sbRawMsg.Append(buffReceive[i].ToString("X2")).Append(" ");
            }
            byte[] restMsg;
            // Everything after the request and its checksum is treated as the reply. With 7 bytes
            // and 4 used, restMsg has 7 - 4 - 1 = 2 bytes.
            if (buffReceive.Length > bytesUsedMsg + 1) {
                restMsg = new byte[buffReceive.Length - bytesUsedMsg - 1];
                Array.Copy(buffReceive, bytesUsedMsg + 1, restMsg, 0, buffReceive.Length - bytesUsedMsg - 1);            
            }
            else {
                restMsg = new byte[0];            
            }

            StringBuilder sbRawAnswer = new StringBuilder(restMsg.Length*2);
            for(int i=0;i<restMsg.Length;i++) 
            {
               sbRawAnswer.Append(restMsg[i].ToString("X2")).Append(" ");
            }

            StringBuilder sbAnswer = new StringBuilder(80);
            // A write telegram expects a single ACK or NACK byte. A first byte that is neither
            // adds no text, and any extra byte is reported as too long.
            if (!msg.StartByte.Read) 
            {//Es ist ein schreibendes Telegramm gekommen
                if (restMsg.Length > 0) 
                {// Antwort wurde angefügt
                    if (Smi.Message.IsACK(restMsg[0])) {
                        sbAnswer.Append("ACK ");
                    }
                    else if (Smi.Message.IsNACK(restMsg[0])) {
                        sbAnswer.Append("NACK ");
                    }
                    if (restMsg.Length > 1) {
                        sbAnswer.Append("Reply too long");
                    }
                }
            }
            else
            {
                if (!msg.StartByte.StdFormat) 
                {//kein Standardformat
                    // A read that is not in standard format must be answered by exactly 5 bytes.
                    // Each byte is then classified on its own.
                    if (restMsg.Length < 5)
                    {
                        sbAnswer.Append("Reply too short");
                    }
                    else
                    {
                        if (restMsg.Length > 5)
                        {
                            sbAnswer.Append("Reply too long");
                        }
                        else
                        {
                            foreach (byte b in restMsg) 
                            {
                                if (Smi.Message.IsACK(b))
                                {
                                    sbAnswer.Append("ACK ");
                                }
                                else
                                {
                                    if (Smi.Message.IsNACK(b))
                                    {
                                        sbAnswer.Append("NACK ");
                                    }
                                    else
                                    {
                                        sbAnswer.Append("??? ");
                                    }
                                }
                            }
                        }
                    }
                }
                else
                {//Standardformat
                    // A standard-format reply is parsed as a message with its own checksum.
                    // bytesUsedMsg is reused here and now counts reply bytes.
                    if (restMsg.Length > 0) 
                    {
                        Smi.Message msgAnswer = new Smi.Message();
                        bytesUsedMsg = msgAnswer.SetBytes(restMsg);
                        sbAnswer.Append(msgAnswer);
                        if (!Smi.Message.TestCheckSum(restMsg, bytesUsedMsg+1)){
                            sbAnswer.Append(" Checksum error");
                        }
                        // More bytes than the parsed reply plus its checksum means extra data.
                        // Example: 6 reply bytes with 4 used gives 4 < 5, so it is too long.
                        if (bytesUsedMsg < restMsg.Length - 1){
                            sbAnswer.Append(" Reply too long");
                        }
                    }
                }
            }
            
            DataSetSniffer.LogRow lr = dataSetSniffer.Log.AddLogRow(
                _dtReceivedFirstByte, 
                sbRawMsg.ToString(), 
                sbRawAnswer.ToString(), 
                msg.ToString() + (blChkError ? " Checksum error" : string.Empty),
                sbAnswer.ToString()
                );
            // Going back to Idle makes the next AddSerialData clear the buffer and take a new
            // first-byte time.
            _sniffState = SniffState.Idle;
            lr.AcceptChanges();
            if (_swLog != null)//geht es in eine Textdatei mit
            {
                StringBuilder sbLog = new StringBuilder(256);
                // The file line is separated by semicolons: first-byte time, raw request, raw
                // reply, request text, reply text.
                sbLog.Append(_dtReceivedFirstByte.ToString("dd.MM.yy HH:mm:ss.ff")).Append(';').Append(lr.RawMsg);
                sbLog.Append(';').Append(lr.RawAnswer).Append(';').Append(lr.Message).Append(';').Append(lr.Answer);
                _swLog.WriteLine(sbLog.ToString());
            }

        }
        /// <summary>
        /// Textdatei zum Logging öffnen
        /// </summary>
        private void OpenLog()
        {
            // With an empty path nothing is opened and the current writer is kept.
            if (Settings.Default.LogFile.Length > 0)
            {
                // The previous writer is closed first so only one file handle is held.
                if (_swLog != null) { CloseLog(); }
                try
                {
                    // The file is opened in append mode, so earlier entries are kept. The system
                    // ANSI code page is used.
                    _swLog = new StreamWriter(Settings.Default.LogFile, true, Encoding.Default);
                    toolStripStatusLabelLogfile.Text = Settings.Default.LogFile;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message, "Error on opening log", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    _swLog = null;
                    toolStripStatusLabelLogfile.Text = string.Empty;
                }
            }
        }
        /// <summary>
        /// Textdatei schließen
        /// </summary>
        private void CloseLog()
        {
            if (_swLog != null)
            {
                _swLog.Close();
                _swLog.Dispose();
                _swLog = null;
                toolStripStatusLabelLogfile.Text = string.Empty;
            }
        }
        
        /// <summary>
        /// Bereite Text-Log und Button vor, falls Startup-Logging gewünscht ist
        /// </summary>
        /// <param name="sender">Variable nicht ausgewertet.</param>
        /// <param name="e">Variable nicht ausgewertet.</param>
        private void FormSniffer_Load(object sender, EventArgs e)
        {
            if (Settings.Default.Logging) 
            {//logging is requested in the settings
                OpenLog();
                // The button text changes only when the file really opened.
                if (_swLog != null)
                {//logging is enabled
                    toolStripSplitButtonLog.Text = "Stop file logging";
                }
                else
                {
                    Settings.Default.Logging = false;
                }
            }
        }
        /// <summary>
        /// Sobald das Formular geschlossen wurde, schließe auch ggf. das Log
        /// </summary>
        /// <param name="sender">Variable nicht ausgewertet.</param>
        /// <param name="e">Variable nicht ausgewertet.</param>
        private void FormSniffer_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing the form releases the log file handle.
            CloseLog();
        }
        /// <summary>
        /// Hier die möglichen Zustände für den Sniffer
        /// </summary>
        private enum SniffState
        {
            Idle, ReceiveMsg
        }
    }
}
