/*
 * Main window of a desktop tool that sends commands to devices over a serial line and shows their
 * answers. Buttons and timers build a Smi.Message, addressed by the chosen manufacturer and slave
 * selection, and hand it to SendMessage together with an answer handler and a context object. Only
 * one command is on the wire at a time: received bytes pile up in serialRXBuff until the one-shot
 * timer fires, timer_Elapsed passes them to msgQueue.Answer and then sends the next queued
 * command. Multi-step jobs chain themselves by having their handlers add follow-up commands to
 * msgQueue: reading a manufacturer's parameter list row by row, storing a position after reading
 * it, scanning slave addresses 0 to 15, and a bit-by-bit ID search per manufacturer. Results land
 * in the SMIData tables behind the two grids, and every command and answer is logged to lvLog.
 */
using System;
using System.Drawing;
using System.Collections;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using System.IO;
using System.IO.Ports;
using System.Globalization;
using System.Text;
using System.Threading;

namespace EasyMonitor
{
	/// <summary>
	/// Hauptfenster
	/// </summary>
	public class FormMain : System.Windows.Forms.Form
	{
		private System.Windows.Forms.MainMenu mainMenu;
		private System.Windows.Forms.MenuItem menuItemAbout;
		private System.Timers.Timer timer;
		private System.Windows.Forms.Label labelLog;
		private System.Windows.Forms.TabControl tabMain;
		private System.Windows.Forms.TabPage pageDrive;
		private System.Windows.Forms.Button btnDown;
		private System.Windows.Forms.Button btnStop;
		private System.Windows.Forms.Button btnUp;
		private System.Windows.Forms.TabPage pageConfig;
		private System.Windows.Forms.TabPage pageAdrConfig;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.ListView lvLog;
		private System.Windows.Forms.Label labelAuswahl;
		private System.Windows.Forms.Panel panelAddress;
		private ControlManufacturer controlManufacturer;
		private System.Windows.Forms.Splitter splitter2;
		private ControlSlaveAddr controlSlaveAddr;
		private System.Windows.Forms.ColumnHeader colDate;
		private System.Windows.Forms.ColumnHeader colMaster;
		private System.Windows.Forms.ColumnHeader colSlave;
		private System.Windows.Forms.GroupBox groupBoxGetPos;
		private System.Windows.Forms.CheckBox checkBoxGetPos;
		private System.Windows.Forms.GroupBox groupBoxInfo;
		private System.Windows.Forms.Splitter splitterLog;
		private System.Windows.Forms.StatusBar statusBar;
		private System.Windows.Forms.StatusBarPanel sBarPanelPortText;
		private System.Windows.Forms.StatusBarPanel sBarPanelPort;
		private System.Windows.Forms.GroupBox groupBoxDrive;
		private System.Windows.Forms.Button btnUpStep;
		private System.Windows.Forms.Button btnDownStep;
		private System.Windows.Forms.MenuItem menuItemOptions;
		/// <summary>
		/// Position word last read by EvalAnswerReadPos; the store-position handlers send it back
		/// inside their 0x03 or 0x04 block.
		/// </summary>
		private ushort nActualPos;
		private System.Windows.Forms.TextBox tbUpDegree;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox tbDownDegree;
		private System.Windows.Forms.Button btnPos1;
		private System.Windows.Forms.Button btnPos2Store;
		private System.Windows.Forms.Button btnPos1Store;
		private System.Windows.Forms.Button btnPos2;
		private System.Windows.Forms.Button btnDiag;
		private System.Windows.Forms.Button btnGotoPos;
		private System.Windows.Forms.TextBox tbReqPosition;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.Label label4;
		private System.Windows.Forms.TextBox tbTargetPos;
		/// <summary>
		/// Owns the menu, tooltip, serial port and, under Mono, the poll timer, so Dispose releases
		/// all of them together.
		/// </summary>
		private System.ComponentModel.IContainer components;
        private System.Timers.Timer timerGetPos;
        private System.Windows.Forms.MenuItem menuItemSaveLog;
        private System.Windows.Forms.MenuItem menuItemClearLog;
        private System.Windows.Forms.MenuItem menuItem7;
        private EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn dataGridColAddr;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridColName;
        private EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn dataGridColWert;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyleSMIParam;
        private System.Windows.Forms.DataGrid dataGridParam;
        private System.Windows.Forms.Button btnSaveParams;
        private System.Windows.Forms.TextBox tbDiagAnswer;
        private System.Windows.Forms.ToolTip toolTipHelp;
        private System.Windows.Forms.Button btnLoadParams;
        private System.Windows.Forms.Button btnReadParams;
        private System.Windows.Forms.Button btnSendParams;
        private System.Windows.Forms.Label labelManuSyn;
        private System.Windows.Forms.DataGrid dataGridAddr;
        private System.Data.DataView dataViewParams;
        private System.Windows.Forms.DataGridTableStyle dataGridTableStyleAddr;
        private SMIData smiData;
        private EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn dataGridColID;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridColManu;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridColType;
        private EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn dataGridColSlave;
        private System.Windows.Forms.DataGridTextBoxColumn dataGridColComment;
        private System.Data.DataView dataViewAddr;
        private System.Windows.Forms.Button btnResolveConflicts;
        private System.Windows.Forms.Button btnSearchSlaves;
        private System.Windows.Forms.ProgressBar progressAddr;
        private System.Windows.Forms.Button btnSaveAddrConfig;
        private System.Windows.Forms.Label labelProgressAddr;
        private System.Windows.Forms.MenuItem menuItemFile;
        private System.Windows.Forms.MenuItem menuItemExit;
        private System.Windows.Forms.MenuItem menuItemHelp;
        private System.Windows.Forms.Button btnSendSlaveAddresses;
        private System.Windows.Forms.Button btnPrintAddrConfig;
		private System.Windows.Forms.Label labelParamFile;
        /// <summary>
        /// Set up in InitializeComponent with 2400 baud, DTR on and 1 KB buffers; both of its
        /// events are moved onto the UI thread before they touch any state.
        /// </summary>
        private SerialPort serialPort;
        private System.Windows.Forms.MenuItem menuItemSniffer;

        /// <summary>
        /// Kommandos, die auf eine Antwort warten
        /// </summary>
        private Smi.MessageQueue msgQueue = new Smi.MessageQueue();

        /// <summary>
        /// Collects the bytes of the current answer from serialPort_DataReceived until
        /// timer_Elapsed copies them out; nSerialRXBuffIndex is the number of bytes held.
        /// </summary>
        private byte[] serialRXBuff = new byte[128 * 1024]; // 128k RX buffer
        private int nSerialRXBuffIndex = 0;

        /// <summary>
        /// Set by serialPort_ErrorReceived on a frame error while an answer is awaited, passed
        /// along with that answer in timer_Elapsed and then cleared.
        /// </summary>
        private bool bFramingError = false;

        /// <summary>
        /// Parameter file paths indexed by manufacturer number, filled at startup by
        /// Globals.FillDataSet and replaced when a CSV file is loaded; null entries have no file.
        /// </summary>
        private string[] saParamFiles;
        /// <summary>
        /// Null when the startup load went well; otherwise FormMain_Load shows this text once the
        /// window exists.
        /// </summary>
        private string strErrorParamFiles;

        /// <summary>
        /// Null while no sniffer window is open; while set, every received byte and every serial
        /// error is also handed to it.
        /// </summary>
        private FormSniffer _formSniffer;

        /// <summary>
        /// The caller decides whether the sniffer menu entry is offered; Main passes true only for
        /// the -sniffer argument.
        /// </summary>
        public FormMain(bool bShowSniffer)
		{
			//
			// Erforderlich für die Unterstützung des Windows Form-Designers
			//
			InitializeComponent();

            if (bShowSniffer)
            {
                menuItemSniffer.Visible = true;
            }

            // Eventhandler für die Datagrid-Spalten-Styles mit dynamischen Spaltenbreiten eintragen
            this.dataGridColWert.LengthData += new System.EventHandler<EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn.NumEventData>(this.ColWertLength);
			// The value column differs per parameter row in width, range and access, so it asks
			// these handlers for each row instead of using fixed settings.
			this.dataGridColWert.MinMaxData += new System.EventHandler<EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn.MinMaxEventData>(this.ColWertMinMax);
            this.dataGridColWert.Access += new System.EventHandler<EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn.NumEventData>(this.ColWertGetAccess);

			// Ziel-Position initial setzen
			float tpos = 50F;
			// Two decimals in the UI culture, e.g. "50,00" under de-DE or "50.00" under en-US, the
			// same format tbTargetPos_Validated produces and Validate_Percent parses.
			tbTargetPos.Text = tpos.ToString("N2", System.Threading.Thread.CurrentThread.CurrentUICulture);
				
			// Parameterdateien für die Hersteller (DS smiData) einlesen
			this.strErrorParamFiles = Globals.FillDataSet("CSV", this.smiData, out this.saParamFiles);

			// Drehflächengeber- und Koordinationshersteller
			controlManufacturer.CreateControls();

            // labelManuSyn.Tag holds the synchronized manufacturer as a boxed byte; 0 means none,
            // and the save and send parameter handlers do nothing in that state.
            this.labelManuSyn.Tag = (byte)0; // Manu == 0

            // Mono's SerialPort raises no DataReceived: there the port is polled on the UI thread
            if (Type.GetType("Mono.Runtime") != null)
            {
                // SerialDataReceivedEventArgs has no public constructor, so it is built by
                // reflection once and reused for every poll, carrying Chars so the handler's
                // event-type check lets it through.
                SerialDataReceivedEventArgs chars = (SerialDataReceivedEventArgs)Activator.CreateInstance(typeof(SerialDataReceivedEventArgs),
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic, null, new object[] { SerialData.Chars }, null);
                System.Windows.Forms.Timer timerMonoPoll = new System.Windows.Forms.Timer(this.components);
                // Ticks on the UI thread every 5 ms and calls the receive handler only when the
                // port is open and bytes are waiting.
                timerMonoPoll.Interval = 5;
                timerMonoPoll.Tick += delegate
                {
                    if (serialPort.IsOpen && serialPort.BytesToRead > 0)
                    {
                        serialPort_DataReceived(serialPort, chars);
                    }
                };
                timerMonoPoll.Start();

                // Mono's DataGrid misses rows that come into a list that was empty: have it rebuild its rows.
                // Setting its CurrentCell then throws and leaves the setter's re-entry guard set, so that no click
                // or key moves the current cell any more: clear the guard.
                System.Reflection.FieldInfo settingCurrentCell = typeof(DataGrid).GetField("setting_current_cell",
                    System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);
                foreach (DataGrid dg in new DataGrid[] { dataGridParam, dataGridAddr })
                {
                    // A fresh local per pass so each delegate captures its own grid rather than
                    // the shared loop variable.
                    DataGrid grid = dg;
                    DataView view = (DataView)grid.DataSource;
                    view.ListChanged += delegate(object sender, ListChangedEventArgs e)
                    {
                        // Only resets and added rows trigger the rebuild; BeginInvoke needs a
                        // window handle, hence the IsHandleCreated check, and it defers the
                        // refresh until the list change has finished.
                        if (IsHandleCreated && (e.ListChangedType == ListChangedType.Reset || e.ListChangedType == ListChangedType.ItemAdded))
                        {
                            BeginInvoke((MethodInvoker)delegate
                            {
                                ((CurrencyManager)BindingContext[view]).Refresh();
                                settingCurrentCell.SetValue(grid, false);
                            });
                        }
                    };
                }
            }
        }

        /// <summary>
        /// Die verwendeten Ressourcen bereinigen.
        /// </summary>
		protected override void Dispose( bool disposing )
		{
			// Disposing the container also disposes the serial port and timers it owns.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Vom Windows Form-Designer generierter Code
		/// <summary>
		/// Erforderliche Methode für die Designerunterstützung. 
		/// Der Inhalt der Methode darf nicht mit dem Code-Editor geändert werden.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormMain));
			this.mainMenu = new System.Windows.Forms.MainMenu(this.components);
            this.menuItemFile = new System.Windows.Forms.MenuItem();
            this.menuItemSaveLog = new System.Windows.Forms.MenuItem();
            this.menuItemClearLog = new System.Windows.Forms.MenuItem();
            this.menuItem7 = new System.Windows.Forms.MenuItem();
            this.menuItemExit = new System.Windows.Forms.MenuItem();
            this.menuItemOptions = new System.Windows.Forms.MenuItem();
            this.menuItemHelp = new System.Windows.Forms.MenuItem();
            this.menuItemAbout = new System.Windows.Forms.MenuItem();
            this.menuItemSniffer = new System.Windows.Forms.MenuItem();
            this.splitterLog = new System.Windows.Forms.Splitter();
            this.statusBar = new System.Windows.Forms.StatusBar();
            this.sBarPanelPortText = new System.Windows.Forms.StatusBarPanel();
            this.sBarPanelPort = new System.Windows.Forms.StatusBarPanel();
            this.labelLog = new System.Windows.Forms.Label();
            this.timer = new System.Timers.Timer();
            this.tabMain = new System.Windows.Forms.TabControl();
            this.pageDrive = new System.Windows.Forms.TabPage();
            this.groupBoxInfo = new System.Windows.Forms.GroupBox();
            this.tbDiagAnswer = new System.Windows.Forms.TextBox();
            this.btnDiag = new System.Windows.Forms.Button();
            this.groupBoxGetPos = new System.Windows.Forms.GroupBox();
            this.checkBoxGetPos = new System.Windows.Forms.CheckBox();
            this.tbReqPosition = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBoxDrive = new System.Windows.Forms.GroupBox();
            this.label4 = new System.Windows.Forms.Label();
            this.btnDownStep = new System.Windows.Forms.Button();
            this.tbUpDegree = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnStop = new System.Windows.Forms.Button();
            this.btnUp = new System.Windows.Forms.Button();
            this.tbDownDegree = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnPos1 = new System.Windows.Forms.Button();
            this.btnPos2Store = new System.Windows.Forms.Button();
            this.btnPos1Store = new System.Windows.Forms.Button();
            this.btnGotoPos = new System.Windows.Forms.Button();
            this.btnPos2 = new System.Windows.Forms.Button();
            this.btnUpStep = new System.Windows.Forms.Button();
            this.btnDown = new System.Windows.Forms.Button();
            this.tbTargetPos = new System.Windows.Forms.TextBox();
            this.pageConfig = new System.Windows.Forms.TabPage();
            this.labelParamFile = new System.Windows.Forms.Label();
            this.labelManuSyn = new System.Windows.Forms.Label();
            this.btnSendParams = new System.Windows.Forms.Button();
            this.btnReadParams = new System.Windows.Forms.Button();
            this.btnLoadParams = new System.Windows.Forms.Button();
            this.dataGridParam = new System.Windows.Forms.DataGrid();
            this.dataViewParams = new System.Data.DataView();
            this.smiData = new EasyMonitor.SMIData();
            this.dataGridTableStyleSMIParam = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridColAddr = new EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn();
            this.dataGridColName = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridColWert = new EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn();
            this.btnSaveParams = new System.Windows.Forms.Button();
            this.pageAdrConfig = new System.Windows.Forms.TabPage();
            this.btnPrintAddrConfig = new System.Windows.Forms.Button();
            this.btnSendSlaveAddresses = new System.Windows.Forms.Button();
            this.labelProgressAddr = new System.Windows.Forms.Label();
            this.btnSaveAddrConfig = new System.Windows.Forms.Button();
            this.dataGridAddr = new System.Windows.Forms.DataGrid();
            this.dataViewAddr = new System.Data.DataView();
            this.dataGridTableStyleAddr = new System.Windows.Forms.DataGridTableStyle();
            this.dataGridColID = new EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn();
            this.dataGridColManu = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridColType = new System.Windows.Forms.DataGridTextBoxColumn();
            this.dataGridColSlave = new EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn();
            this.dataGridColComment = new System.Windows.Forms.DataGridTextBoxColumn();
            this.btnResolveConflicts = new System.Windows.Forms.Button();
            this.btnSearchSlaves = new System.Windows.Forms.Button();
            this.progressAddr = new System.Windows.Forms.ProgressBar();
            this.panel1 = new System.Windows.Forms.Panel();
            this.splitter2 = new System.Windows.Forms.Splitter();
            this.panelAddress = new System.Windows.Forms.Panel();
            this.controlSlaveAddr = new ControlSlaveAddr();
            this.labelAuswahl = new System.Windows.Forms.Label();
            this.controlManufacturer = new ControlManufacturer();
            this.lvLog = new System.Windows.Forms.ListView();
            this.colDate = new System.Windows.Forms.ColumnHeader();
            this.colMaster = new System.Windows.Forms.ColumnHeader();
            this.colSlave = new System.Windows.Forms.ColumnHeader();
            this.timerGetPos = new System.Timers.Timer();
            this.toolTipHelp = new System.Windows.Forms.ToolTip(this.components);
            this.serialPort = new System.IO.Ports.SerialPort(this.components);
            ((System.ComponentModel.ISupportInitialize)(this.sBarPanelPortText)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.sBarPanelPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.timer)).BeginInit();
            this.tabMain.SuspendLayout();
            this.pageDrive.SuspendLayout();
            this.groupBoxInfo.SuspendLayout();
            this.groupBoxGetPos.SuspendLayout();
            this.groupBoxDrive.SuspendLayout();
            this.pageConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridParam)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataViewParams)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.smiData)).BeginInit();
            this.pageAdrConfig.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridAddr)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataViewAddr)).BeginInit();
            this.panel1.SuspendLayout();
            this.panelAddress.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.timerGetPos)).BeginInit();
            this.SuspendLayout();
            // 
            // mainMenu
            // 
            this.mainMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemFile,
            this.menuItemOptions,
            this.menuItemHelp,
            this.menuItemSniffer});
            // 
            // menuItemFile
            // 
            this.menuItemFile.Index = 0;
            this.menuItemFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemSaveLog,
            this.menuItemClearLog,
            this.menuItem7,
            this.menuItemExit});
            resources.ApplyResources(this.menuItemFile, "menuItemFile");
            // 
            // menuItemSaveLog
            // 
            this.menuItemSaveLog.Index = 0;
            resources.ApplyResources(this.menuItemSaveLog, "menuItemSaveLog");
            this.menuItemSaveLog.Click += new System.EventHandler(this.menuItemSaveLog_Click);
            // 
            // menuItemClearLog
            // 
            this.menuItemClearLog.Index = 1;
            resources.ApplyResources(this.menuItemClearLog, "menuItemClearLog");
            this.menuItemClearLog.Click += new System.EventHandler(this.menuItemClearLog_Click);
            // 
            // menuItem7
            // 
            this.menuItem7.Index = 2;
            resources.ApplyResources(this.menuItem7, "menuItem7");
            // 
            // menuItemExit
            // 
            this.menuItemExit.Index = 3;
            resources.ApplyResources(this.menuItemExit, "menuItemExit");
            this.menuItemExit.Click += new System.EventHandler(this.menuItemExit_Click);
            // 
            // menuItemOptions
            // 
            this.menuItemOptions.Index = 1;
            resources.ApplyResources(this.menuItemOptions, "menuItemOptions");
            this.menuItemOptions.Click += new System.EventHandler(this.menuItemOptions_Click);
            // 
            // menuItemHelp
            // 
            this.menuItemHelp.Index = 2;
            this.menuItemHelp.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuItemAbout});
            resources.ApplyResources(this.menuItemHelp, "menuItemHelp");
            // 
            // menuItemAbout
            // 
            this.menuItemAbout.Index = 0;
            resources.ApplyResources(this.menuItemAbout, "menuItemAbout");
            this.menuItemAbout.Click += new System.EventHandler(this.menuItemAbout_Click);
            // 
            // menuItemSniffer
            // 
            this.menuItemSniffer.Index = 3;
            resources.ApplyResources(this.menuItemSniffer, "menuItemSniffer");
            this.menuItemSniffer.Click += new System.EventHandler(this.menuItemSniffer_Click);
            // 
            // splitterLog
            // 
            this.splitterLog.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.splitterLog, "splitterLog");
            this.splitterLog.Name = "splitterLog";
            this.splitterLog.TabStop = false;
            // 
            // statusBar
            // 
            resources.ApplyResources(this.statusBar, "statusBar");
            this.statusBar.Name = "statusBar";
            this.statusBar.Panels.AddRange(new System.Windows.Forms.StatusBarPanel[] {
            this.sBarPanelPortText,
            this.sBarPanelPort});
            this.statusBar.ShowPanels = true;
            // 
            // sBarPanelPortText
            // 
            this.sBarPanelPortText.BorderStyle = System.Windows.Forms.StatusBarPanelBorderStyle.None;
            resources.ApplyResources(this.sBarPanelPortText, "sBarPanelPortText");
            // 
            // sBarPanelPort
            // 
            resources.ApplyResources(this.sBarPanelPort, "sBarPanelPort");
            // 
            // labelLog
            // 
            this.labelLog.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.labelLog.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.labelLog, "labelLog");
            this.labelLog.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.labelLog.Name = "labelLog";
            // 
            // timer
            // 
            this.timer.AutoReset = false;
            this.timer.SynchronizingObject = this;
            this.timer.Elapsed += new System.Timers.ElapsedEventHandler(this.timer_Elapsed);
            // 
            // tabMain
            // 
            this.tabMain.Controls.Add(this.pageDrive);
            this.tabMain.Controls.Add(this.pageConfig);
            this.tabMain.Controls.Add(this.pageAdrConfig);
            resources.ApplyResources(this.tabMain, "tabMain");
            this.tabMain.Name = "tabMain";
            this.tabMain.SelectedIndex = 0;
            this.tabMain.SelectedIndexChanged += new System.EventHandler(this.tabMain_SelectedIndexChanged);
            // 
            // pageDrive
            // 
            this.pageDrive.Controls.Add(this.groupBoxInfo);
            this.pageDrive.Controls.Add(this.groupBoxDrive);
            resources.ApplyResources(this.pageDrive, "pageDrive");
            this.pageDrive.Name = "pageDrive";
            this.pageDrive.UseVisualStyleBackColor = true;
            // 
            // groupBoxInfo
            // 
            this.groupBoxInfo.Controls.Add(this.tbDiagAnswer);
            this.groupBoxInfo.Controls.Add(this.btnDiag);
            this.groupBoxInfo.Controls.Add(this.groupBoxGetPos);
            resources.ApplyResources(this.groupBoxInfo, "groupBoxInfo");
            this.groupBoxInfo.Name = "groupBoxInfo";
            this.groupBoxInfo.TabStop = false;
            // 
            // tbDiagAnswer
            // 
            resources.ApplyResources(this.tbDiagAnswer, "tbDiagAnswer");
            this.tbDiagAnswer.Name = "tbDiagAnswer";
            this.tbDiagAnswer.ReadOnly = true;
            // 
            // btnDiag
            // 
            resources.ApplyResources(this.btnDiag, "btnDiag");
            this.btnDiag.Name = "btnDiag";
            this.btnDiag.Click += new System.EventHandler(this.btnDiag_Click);
            // 
            // groupBoxGetPos
            // 
            this.groupBoxGetPos.Controls.Add(this.checkBoxGetPos);
            this.groupBoxGetPos.Controls.Add(this.tbReqPosition);
            this.groupBoxGetPos.Controls.Add(this.label3);
            resources.ApplyResources(this.groupBoxGetPos, "groupBoxGetPos");
            this.groupBoxGetPos.Name = "groupBoxGetPos";
            this.groupBoxGetPos.TabStop = false;
            // 
            // checkBoxGetPos
            // 
            resources.ApplyResources(this.checkBoxGetPos, "checkBoxGetPos");
            this.checkBoxGetPos.Name = "checkBoxGetPos";
            this.checkBoxGetPos.CheckedChanged += new System.EventHandler(this.checkBoxGetPos_CheckedChanged);
            // 
            // tbReqPosition
            // 
            resources.ApplyResources(this.tbReqPosition, "tbReqPosition");
            this.tbReqPosition.Name = "tbReqPosition";
            this.tbReqPosition.ReadOnly = true;
            this.tbReqPosition.TabStop = false;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // groupBoxDrive
            // 
            this.groupBoxDrive.Controls.Add(this.label4);
            this.groupBoxDrive.Controls.Add(this.btnDownStep);
            this.groupBoxDrive.Controls.Add(this.tbUpDegree);
            this.groupBoxDrive.Controls.Add(this.label1);
            this.groupBoxDrive.Controls.Add(this.btnStop);
            this.groupBoxDrive.Controls.Add(this.btnUp);
            this.groupBoxDrive.Controls.Add(this.tbDownDegree);
            this.groupBoxDrive.Controls.Add(this.label2);
            this.groupBoxDrive.Controls.Add(this.btnPos1);
            this.groupBoxDrive.Controls.Add(this.btnPos2Store);
            this.groupBoxDrive.Controls.Add(this.btnPos1Store);
            this.groupBoxDrive.Controls.Add(this.btnGotoPos);
            this.groupBoxDrive.Controls.Add(this.btnPos2);
            this.groupBoxDrive.Controls.Add(this.btnUpStep);
            this.groupBoxDrive.Controls.Add(this.btnDown);
            this.groupBoxDrive.Controls.Add(this.tbTargetPos);
            resources.ApplyResources(this.groupBoxDrive, "groupBoxDrive");
            this.groupBoxDrive.Name = "groupBoxDrive";
            this.groupBoxDrive.TabStop = false;
            // 
            // label4
            // 
            resources.ApplyResources(this.label4, "label4");
            this.label4.Name = "label4";
            // 
            // btnDownStep
            // 
            resources.ApplyResources(this.btnDownStep, "btnDownStep");
            this.btnDownStep.Name = "btnDownStep";
            this.btnDownStep.Click += new System.EventHandler(this.DriveButton_Click);
            // 
            // tbUpDegree
            // 
            resources.ApplyResources(this.tbUpDegree, "tbUpDegree");
            this.tbUpDegree.Name = "tbUpDegree";
            this.tbUpDegree.Validating += new System.ComponentModel.CancelEventHandler(this.Validate_Degree);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // btnStop
            // 
            resources.ApplyResources(this.btnStop, "btnStop");
            this.btnStop.Name = "btnStop";
            this.btnStop.Click += new System.EventHandler(this.DriveButton_Click);
            // 
            // btnUp
            // 
            resources.ApplyResources(this.btnUp, "btnUp");
            this.btnUp.Name = "btnUp";
            this.btnUp.Click += new System.EventHandler(this.DriveButton_Click);
            // 
            // tbDownDegree
            // 
            resources.ApplyResources(this.tbDownDegree, "tbDownDegree");
            this.tbDownDegree.Name = "tbDownDegree";
            this.tbDownDegree.Validating += new System.ComponentModel.CancelEventHandler(this.Validate_Degree);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // btnPos1
            // 
            resources.ApplyResources(this.btnPos1, "btnPos1");
            this.btnPos1.Name = "btnPos1";
            this.btnPos1.Click += new System.EventHandler(this.DriveButton_Click);
            // 
            // btnPos2Store
            // 
            resources.ApplyResources(this.btnPos2Store, "btnPos2Store");
            this.btnPos2Store.Name = "btnPos2Store";
            this.btnPos2Store.Click += new System.EventHandler(this.btnPosStore_Click);
            // 
            // btnPos1Store
            // 
            resources.ApplyResources(this.btnPos1Store, "btnPos1Store");
            this.btnPos1Store.Name = "btnPos1Store";
            this.btnPos1Store.Click += new System.EventHandler(this.btnPosStore_Click);
            // 
            // btnGotoPos
            // 
            resources.ApplyResources(this.btnGotoPos, "btnGotoPos");
            this.btnGotoPos.Name = "btnGotoPos";
            this.btnGotoPos.Click += new System.EventHandler(this.DriveButton_Click);
            // 
            // btnPos2
            // 
            resources.ApplyResources(this.btnPos2, "btnPos2");
            this.btnPos2.Name = "btnPos2";
            this.btnPos2.Click += new System.EventHandler(this.DriveButton_Click);
            // 
            // btnUpStep
            // 
            resources.ApplyResources(this.btnUpStep, "btnUpStep");
            this.btnUpStep.Name = "btnUpStep";
            this.btnUpStep.Click += new System.EventHandler(this.DriveButton_Click);
            // 
            // btnDown
            // 
            resources.ApplyResources(this.btnDown, "btnDown");
            this.btnDown.Name = "btnDown";
            this.btnDown.Click += new System.EventHandler(this.DriveButton_Click);
            // 
            // tbTargetPos
            // 
            resources.ApplyResources(this.tbTargetPos, "tbTargetPos");
            this.tbTargetPos.Name = "tbTargetPos";
            this.tbTargetPos.Validated += new System.EventHandler(this.tbTargetPos_Validated);
            this.tbTargetPos.Validating += new System.ComponentModel.CancelEventHandler(this.Validate_Percent);
            // 
            // pageConfig
            // 
            this.pageConfig.Controls.Add(this.labelParamFile);
            this.pageConfig.Controls.Add(this.labelManuSyn);
            this.pageConfig.Controls.Add(this.btnSendParams);
            this.pageConfig.Controls.Add(this.btnReadParams);
            this.pageConfig.Controls.Add(this.btnLoadParams);
            this.pageConfig.Controls.Add(this.dataGridParam);
            this.pageConfig.Controls.Add(this.btnSaveParams);
            resources.ApplyResources(this.pageConfig, "pageConfig");
            this.pageConfig.Name = "pageConfig";
            this.pageConfig.UseVisualStyleBackColor = true;
            // 
            // labelParamFile
            // 
            resources.ApplyResources(this.labelParamFile, "labelParamFile");
            this.labelParamFile.Name = "labelParamFile";
            // 
            // labelManuSyn
            // 
            resources.ApplyResources(this.labelManuSyn, "labelManuSyn");
            this.labelManuSyn.Name = "labelManuSyn";
            // 
            // btnSendParams
            // 
            resources.ApplyResources(this.btnSendParams, "btnSendParams");
            this.btnSendParams.Name = "btnSendParams";
            this.toolTipHelp.SetToolTip(this.btnSendParams, resources.GetString("btnSendParams.ToolTip"));
            this.btnSendParams.Click += new System.EventHandler(this.btnSendParams_Click);
            // 
            // btnReadParams
            // 
            resources.ApplyResources(this.btnReadParams, "btnReadParams");
            this.btnReadParams.Name = "btnReadParams";
            this.toolTipHelp.SetToolTip(this.btnReadParams, resources.GetString("btnReadParams.ToolTip"));
            this.btnReadParams.Click += new System.EventHandler(this.btnReadParams_Click);
            // 
            // btnLoadParams
            // 
            resources.ApplyResources(this.btnLoadParams, "btnLoadParams");
            this.btnLoadParams.Name = "btnLoadParams";
            this.toolTipHelp.SetToolTip(this.btnLoadParams, resources.GetString("btnLoadParams.ToolTip"));
            this.btnLoadParams.Click += new System.EventHandler(this.btnLoadParams_Click);
            // 
            // dataGridParam
            // 
            this.dataGridParam.AllowSorting = false;
            resources.ApplyResources(this.dataGridParam, "dataGridParam");
            this.dataGridParam.DataMember = "";
            this.dataGridParam.DataSource = this.dataViewParams;
            this.dataGridParam.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridParam.Name = "dataGridParam";
            this.dataGridParam.RowHeadersVisible = false;
            this.dataGridParam.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyleSMIParam});
            // 
            // dataViewParams
            // 
            this.dataViewParams.AllowDelete = false;
            this.dataViewParams.AllowNew = false;
            this.dataViewParams.Table = this.smiData.Params;
            // 
            // smiData
            // 
            this.smiData.DataSetName = "SMIData";
            this.smiData.Locale = new System.Globalization.CultureInfo("de-DE");
            this.smiData.SchemaSerializationMode = System.Data.SchemaSerializationMode.IncludeSchema;
            // 
            // dataGridTableStyleSMIParam
            // 
            this.dataGridTableStyleSMIParam.AllowSorting = false;
            this.dataGridTableStyleSMIParam.AlternatingBackColor = System.Drawing.SystemColors.Info;
            this.dataGridTableStyleSMIParam.DataGrid = this.dataGridParam;
            this.dataGridTableStyleSMIParam.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridColAddr,
            this.dataGridColName,
            this.dataGridColWert});
            resources.ApplyResources(this.dataGridTableStyleSMIParam, "dataGridTableStyleSMIParam");
            this.dataGridTableStyleSMIParam.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyleSMIParam.MappingName = "Params";
            this.dataGridTableStyleSMIParam.RowHeadersVisible = false;
            // 
            // dataGridColAddr
            // 
            this.dataGridColAddr.Base = 16;
            this.dataGridColAddr.ColumnNameVisible = "";
            this.dataGridColAddr.Format = "";
            this.dataGridColAddr.FormatInfo = null;
            resources.ApplyResources(this.dataGridColAddr, "dataGridColAddr");
            this.dataGridColAddr.Length = 4;
            this.dataGridColAddr.MaxValue = ((long)(65535));
            this.dataGridColAddr.MinValue = ((long)(0));
            this.dataGridColAddr.ReadOnly = true;
            // 
            // dataGridColName
            // 
            this.dataGridColName.Format = "";
            this.dataGridColName.FormatInfo = null;
            resources.ApplyResources(this.dataGridColName, "dataGridColName");
            this.dataGridColName.ReadOnly = true;
            // 
            // dataGridColWert
            // 
            this.dataGridColWert.Base = 16;
            this.dataGridColWert.ColumnNameVisible = "Sichtbar";
            this.dataGridColWert.Format = "";
            this.dataGridColWert.FormatInfo = null;
            resources.ApplyResources(this.dataGridColWert, "dataGridColWert");
            this.dataGridColWert.Length = 2;
            this.dataGridColWert.MaxValue = ((long)(4294967295));
            this.dataGridColWert.MinValue = ((long)(0));
            // 
            // btnSaveParams
            // 
            resources.ApplyResources(this.btnSaveParams, "btnSaveParams");
            this.btnSaveParams.Name = "btnSaveParams";
            this.toolTipHelp.SetToolTip(this.btnSaveParams, resources.GetString("btnSaveParams.ToolTip"));
            this.btnSaveParams.Click += new System.EventHandler(this.btnSaveParams_Click);
            // 
            // pageAdrConfig
            // 
            this.pageAdrConfig.Controls.Add(this.btnPrintAddrConfig);
            this.pageAdrConfig.Controls.Add(this.btnSendSlaveAddresses);
            this.pageAdrConfig.Controls.Add(this.labelProgressAddr);
            this.pageAdrConfig.Controls.Add(this.btnSaveAddrConfig);
            this.pageAdrConfig.Controls.Add(this.dataGridAddr);
            this.pageAdrConfig.Controls.Add(this.btnResolveConflicts);
            this.pageAdrConfig.Controls.Add(this.btnSearchSlaves);
            this.pageAdrConfig.Controls.Add(this.progressAddr);
            resources.ApplyResources(this.pageAdrConfig, "pageAdrConfig");
            this.pageAdrConfig.Name = "pageAdrConfig";
            this.pageAdrConfig.UseVisualStyleBackColor = true;
            // 
            // btnPrintAddrConfig
            // 
            resources.ApplyResources(this.btnPrintAddrConfig, "btnPrintAddrConfig");
            this.btnPrintAddrConfig.Name = "btnPrintAddrConfig";
            this.btnPrintAddrConfig.Click += new System.EventHandler(this.btnPrintAddrConfig_Click);
            // 
            // btnSendSlaveAddresses
            // 
            resources.ApplyResources(this.btnSendSlaveAddresses, "btnSendSlaveAddresses");
            this.btnSendSlaveAddresses.Name = "btnSendSlaveAddresses";
            this.btnSendSlaveAddresses.Click += new System.EventHandler(this.btnSendSlaveAddresses_Click);
            // 
            // labelProgressAddr
            // 
            resources.ApplyResources(this.labelProgressAddr, "labelProgressAddr");
            this.labelProgressAddr.Name = "labelProgressAddr";
            // 
            // btnSaveAddrConfig
            // 
            resources.ApplyResources(this.btnSaveAddrConfig, "btnSaveAddrConfig");
            this.btnSaveAddrConfig.Name = "btnSaveAddrConfig";
            this.btnSaveAddrConfig.Click += new System.EventHandler(this.btnSaveAddrConfig_Click);
            // 
            // dataGridAddr
            // 
            resources.ApplyResources(this.dataGridAddr, "dataGridAddr");
            this.dataGridAddr.DataMember = "";
            this.dataGridAddr.DataSource = this.dataViewAddr;
            this.dataGridAddr.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridAddr.Name = "dataGridAddr";
            this.dataGridAddr.TableStyles.AddRange(new System.Windows.Forms.DataGridTableStyle[] {
            this.dataGridTableStyleAddr});
            this.dataGridAddr.SizeChanged += new System.EventHandler(this.dataGridAddr_SizeChanged);
            // 
            // dataViewAddr
            // 
            this.dataViewAddr.AllowDelete = false;
            this.dataViewAddr.AllowNew = false;
            this.dataViewAddr.Table = this.smiData.Addr;
            // 
            // dataGridTableStyleAddr
            // 
            this.dataGridTableStyleAddr.DataGrid = this.dataGridAddr;
            this.dataGridTableStyleAddr.GridColumnStyles.AddRange(new System.Windows.Forms.DataGridColumnStyle[] {
            this.dataGridColID,
            this.dataGridColManu,
            this.dataGridColType,
            this.dataGridColSlave,
            this.dataGridColComment});
            this.dataGridTableStyleAddr.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.dataGridTableStyleAddr.MappingName = "Addr";
            this.dataGridTableStyleAddr.RowHeadersVisible = false;
            // 
            // dataGridColID
            // 
            this.dataGridColID.Base = 16;
            this.dataGridColID.ColumnNameVisible = "";
            this.dataGridColID.Format = "";
            this.dataGridColID.FormatInfo = null;
            resources.ApplyResources(this.dataGridColID, "dataGridColID");
            this.dataGridColID.Length = 8;
            this.dataGridColID.MaxValue = ((long)(4294967295));
            this.dataGridColID.MinValue = ((long)(0));
            this.dataGridColID.ReadOnly = true;
            // 
            // dataGridColManu
            // 
            this.dataGridColManu.Format = "";
            this.dataGridColManu.FormatInfo = null;
            resources.ApplyResources(this.dataGridColManu, "dataGridColManu");
            this.dataGridColManu.ReadOnly = true;
            // 
            // dataGridColType
            // 
            this.dataGridColType.Format = "";
            this.dataGridColType.FormatInfo = null;
            resources.ApplyResources(this.dataGridColType, "dataGridColType");
            this.dataGridColType.ReadOnly = true;
            // 
            // dataGridColSlave
            // 
            this.dataGridColSlave.Base = 10;
            this.dataGridColSlave.ColumnNameVisible = "";
            this.dataGridColSlave.Format = "";
            this.dataGridColSlave.FormatInfo = null;
            resources.ApplyResources(this.dataGridColSlave, "dataGridColSlave");
            this.dataGridColSlave.Length = 0;
            this.dataGridColSlave.MaxValue = ((long)(15));
            this.dataGridColSlave.MinValue = ((long)(0));
            // 
            // dataGridColComment
            // 
            this.dataGridColComment.Format = "";
            this.dataGridColComment.FormatInfo = null;
            resources.ApplyResources(this.dataGridColComment, "dataGridColComment");
            // 
            // btnResolveConflicts
            // 
            resources.ApplyResources(this.btnResolveConflicts, "btnResolveConflicts");
            this.btnResolveConflicts.Name = "btnResolveConflicts";
            this.btnResolveConflicts.Click += new System.EventHandler(this.btnResolveConflicts_Click);
            // 
            // btnSearchSlaves
            // 
            resources.ApplyResources(this.btnSearchSlaves, "btnSearchSlaves");
            this.btnSearchSlaves.Name = "btnSearchSlaves";
            this.btnSearchSlaves.Click += new System.EventHandler(this.btnSearchSlaves_Click);
            // 
            // progressAddr
            // 
            resources.ApplyResources(this.progressAddr, "progressAddr");
            this.progressAddr.Maximum = 32;
            this.progressAddr.Name = "progressAddr";
            this.progressAddr.Step = 1;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabMain);
            this.panel1.Controls.Add(this.splitter2);
            this.panel1.Controls.Add(this.panelAddress);
            resources.ApplyResources(this.panel1, "panel1");
            this.panel1.Name = "panel1";
            // 
            // splitter2
            // 
            this.splitter2.BackColor = System.Drawing.SystemColors.Control;
            resources.ApplyResources(this.splitter2, "splitter2");
            this.splitter2.Name = "splitter2";
            this.splitter2.TabStop = false;
            // 
            // panelAddress
            // 
            this.panelAddress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelAddress.Controls.Add(this.controlSlaveAddr);
            this.panelAddress.Controls.Add(this.labelAuswahl);
            this.panelAddress.Controls.Add(this.controlManufacturer);
            resources.ApplyResources(this.panelAddress, "panelAddress");
            this.panelAddress.Name = "panelAddress";
            // 
            // controlSlaveAddr
            // 
            resources.ApplyResources(this.controlSlaveAddr, "controlSlaveAddr");
            this.controlSlaveAddr.Name = "controlSlaveAddr";
            this.controlSlaveAddr.Selection = -1;
            this.controlSlaveAddr.CheckCountChanged += new System.EventHandler<System.EventArgs>(this.controlSlaveAddr_CheckCountChanged);
            // 
            // labelAuswahl
            // 
            this.labelAuswahl.BackColor = System.Drawing.SystemColors.ActiveCaption;
            this.labelAuswahl.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            resources.ApplyResources(this.labelAuswahl, "labelAuswahl");
            this.labelAuswahl.ForeColor = System.Drawing.SystemColors.ActiveCaptionText;
            this.labelAuswahl.Name = "labelAuswahl";
            // 
            // controlManufacturer
            // 
            this.controlManufacturer.DataSource = this.smiData.Manufacturers;
            resources.ApplyResources(this.controlManufacturer, "controlManufacturer");
            this.controlManufacturer.Name = "controlManufacturer";
            this.controlManufacturer.Selection = 0;
            this.controlManufacturer.CheckChanged += new System.EventHandler<System.EventArgs>(this.controlManufacturer1_CheckChanged);
            // 
            // lvLog
            // 
            this.lvLog.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colDate,
            this.colMaster,
            this.colSlave});
            resources.ApplyResources(this.lvLog, "lvLog");
            this.lvLog.FullRowSelect = true;
            this.lvLog.GridLines = true;
            this.lvLog.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.Nonclickable;
            this.lvLog.Name = "lvLog";
            this.lvLog.UseCompatibleStateImageBehavior = false;
            this.lvLog.View = System.Windows.Forms.View.Details;
            // 
            // colDate
            // 
            resources.ApplyResources(this.colDate, "colDate");
            // 
            // colMaster
            // 
            resources.ApplyResources(this.colMaster, "colMaster");
            // 
            // colSlave
            // 
            resources.ApplyResources(this.colSlave, "colSlave");
            // 
            // timerGetPos
            // 
            this.timerGetPos.Interval = 500;
            this.timerGetPos.SynchronizingObject = this;
            this.timerGetPos.Elapsed += new System.Timers.ElapsedEventHandler(this.timerGetPos_Elapsed);
            // 
            // serialPort
            // 
            this.serialPort.BaudRate = 2400;
            this.serialPort.DtrEnable = true;
            this.serialPort.ReadBufferSize = 1024;
            this.serialPort.WriteBufferSize = 1024;
            this.serialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(this.serialPort_DataReceived);
            this.serialPort.ErrorReceived += new System.IO.Ports.SerialErrorReceivedEventHandler(this.serialPort_ErrorReceived);
            // 
            // FormMain
            // 
            resources.ApplyResources(this, "$this");
            this.Controls.Add(this.lvLog);
            this.Controls.Add(this.labelLog);
            this.Controls.Add(this.statusBar);
            this.Controls.Add(this.splitterLog);
            this.Controls.Add(this.panel1);
            this.Menu = this.mainMenu;
            this.Name = "FormMain";
            this.Load += new System.EventHandler(this.FormMain_Load);
            this.Closed += new System.EventHandler(this.FormMain_Closed);
            ((System.ComponentModel.ISupportInitialize)(this.sBarPanelPortText)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.sBarPanelPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.timer)).EndInit();
            this.tabMain.ResumeLayout(false);
            this.pageDrive.ResumeLayout(false);
            this.groupBoxInfo.ResumeLayout(false);
            this.groupBoxInfo.PerformLayout();
            this.groupBoxGetPos.ResumeLayout(false);
            this.groupBoxGetPos.PerformLayout();
            this.groupBoxDrive.ResumeLayout(false);
            this.groupBoxDrive.PerformLayout();
            this.pageConfig.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridParam)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataViewParams)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.smiData)).EndInit();
            this.pageAdrConfig.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dataGridAddr)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dataViewAddr)).EndInit();
            this.panel1.ResumeLayout(false);
            this.panelAddress.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.timerGetPos)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

		/// <summary>
		/// Der Haupteinstiegspunkt für die Anwendung.
		/// </summary>
		[STAThread]
		static void Main(string[] strArgs) 
		{
			// Ends the program before any window is shown when the check fails; the check has
			// already shown its message.
			if (!DemandSecurtiyPermissions())
			{
				return;
			}

			string language = null;
            bool bShowSniffer = false;
			// "-sniffer" anywhere switches the sniffer menu on; the first other argument is taken
			// as a culture name and later ones are ignored, so "de-DE -sniffer" gives German texts
			// plus the sniffer.
			foreach (string s in strArgs)
			{
                if (s == "-sniffer")
                {
                    bShowSniffer = true;
                }
                else if (String.IsNullOrEmpty(language))
				{
					language = s;
				}
			}
			// Sprache setzen?
			if (!String.IsNullOrEmpty(language))
			{
				try
				{
					CultureInfo ci = new CultureInfo(language);
					// A neutral culture such as "de" is refused with a message and the thread
					// keeps its current UI culture; this form formats and parses numbers with
					// CurrentUICulture.
					if (ci.IsNeutralCulture)
					{
						MessageBox.Show(Properties.Resources.NeutralCultureError, Properties.Resources.ParamError,
							MessageBoxButtons.OK, MessageBoxIcon.Error);
					}
					else
					{
						Thread.CurrentThread.CurrentUICulture = ci;
					}
				}
				catch (ArgumentException ae)
				{
					// An unknown culture name raises an ArgumentException; its text is shown and
					// the program still starts.
					MessageBox.Show(ae.Message, Properties.Resources.ParamError, MessageBoxButtons.OK, MessageBoxIcon.Error);
				}
			}

            Application.Run(new FormMain(bShowSniffer));
		}

		/// <summary>
		/// Überprüfe nötige Sicherheitsberechtigung
		/// </summary>
		/// <returns>false, falls nötige Sicherheitsberechtigung nicht vorhanden ist</returns>
		static private bool DemandSecurtiyPermissions()
		{
			// strError is set before each step, so the catch reports the text of the step that
			// threw.
			System.Security.Permissions.SecurityPermission secPermUnmanagedCode = new System.Security.Permissions.SecurityPermission(
				System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode);
			System.Security.Permissions.FileIOPermission secPermFileIO = new System.Security.Permissions.FileIOPermission(System.Security.Permissions.PermissionState.Unrestricted);

			string strError = String.Empty;
			try
			{
				strError = "Access on serial ports denied";
				// Demand throws a SecurityException when the code lacks permission to call
				// unmanaged code, which opening a serial port needs.
				secPermUnmanagedCode.Demand();

				strError = "Access on application directory and CSV directory denied";
				string s;
				s = AppDomain.CurrentDomain.BaseDirectory;
			}
			catch (System.Security.SecurityException)
			{
				MessageBox.Show(strError, "Error", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			return true;
		}

		#region Datagrid
        #region ColumnStyle-Events für dynamische Breite

        /// <summary>
        /// Berechnet die Länge der Spalte 'Wert' aus der Länge der Spalte 'Längen' der zugehörigen Zeile.
        /// </summary>
        private void ColWertLength(object sender, EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn.NumEventData e)
        {
            // e.CM.List is the DataView behind the grid and e.Row an index into that view, so the
            // row is found through the view with its current filter.
            DataView dv = (DataView)e.CM.List;
            SMIData.ParamsRow pr = (SMIData.ParamsRow)dv[e.Row].Row;
            // Länge is a byte count and each byte shows as two hex digits, so a 4-byte parameter
            // gets a width of 8.
            e.Num = pr.Länge * 2;
        }

        /// <summary>
        /// Min- und Max-Wert aus der aktuellen Zeile der übergebenen Tabelle für die Formatierung im Vorzeichen extrahieren
        /// </summary>
        private void ColWertMinMax(object sender, EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn.MinMaxEventData e)
        {
            DataView dv = (DataView)e.CM.List;
            SMIData.ParamsRow pr = (SMIData.ParamsRow)dv[e.Row].Row;
            // Each row carries its own range, so the column checks edits against that row's
            // limits.
            e.Min = pr.MinWert;
            e.Max = pr.MaxWert;
        }

        private void ColWertGetAccess(object sender, EasyMonitor.ColumnStyles.DataGridEXTextBoxColumn.NumEventData e)
        {
            DataView dv = (DataView)e.CM.List;
            SMIData.ParamsRow pr = (SMIData.ParamsRow)dv[e.Row].Row;
            // ReadWrite is a bit set: this form reads a parameter only when bit 0 is set and sends
            // it only when bit 1 is set.
            e.Num = pr.ReadWrite;
        }
        #endregion
        #endregion


        private void listView1_SelectedIndexChanged(object sender, System.EventArgs e)
		{
		}

		private void FormMain_Load(object sender, System.EventArgs e)
		{
			// Shown here rather than in the constructor so the message box has this window as its
			// owner.
			if (this.strErrorParamFiles != null)
			{
				MessageBox.Show(this, this.strErrorParamFiles, Properties.Resources.ParamFileLoadError, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Keine Parameter anzeigen
			dataViewParams.RowFilter = "Manu=0";

			// Sets the enable states for the initial selection before any port is opened.
			EnableControls();

			// With no stored port the first port the system reports is taken; with none present no
			// port is opened and every send is dropped.
			if (String.IsNullOrEmpty(Properties.Settings.Default.ComPort))
			{
				string[] names = SerialPort.GetPortNames();
				if (names.Length > 0)
				{
					Properties.Settings.Default.ComPort = names[0];
				}
			}
			if (!String.IsNullOrEmpty(Properties.Settings.Default.ComPort))
			{
				OpenPort(Properties.Settings.Default.ComPort);
			}
		}

		private Smi.Message CreateMsg(bool bRead, bool bStd)
		{
			// Selection -1 means no manufacturer is chosen and is treated like manufacturer 0.
			int nManu = controlManufacturer.Selection;
			if (nManu == -1)
			{
				nManu = 0;
			}
			return this.CreateMsg((byte)nManu, bRead, bStd);
		}

		private Smi.Message CreateMsg(byte nManu, bool bRead, bool bStd)
		{
			Smi.Message msg = new Smi.Message();

			msg.StartByte.Read = bRead;
			msg.StartByte.StdFormat = bStd;

			// Addressing rules: manufacturer 0 without a slave uses address 0, with one slave uses
			// that slave's address and the slave flag; several slaves, or any slave under another
			// manufacturer, add a block 0x00 carrying controlSlaveAddr.GroupKey.
			int nCount = controlSlaveAddr.Count;
			if (nManu == 0)
			{
				if (nCount == 0)
				{
					msg.StartByte.SlaveAddr = false;
					msg.StartByte.Addr = 0;
				}
				else if (nCount == 1)
				{
					msg.StartByte.SlaveAddr = true;
					msg.StartByte.Addr = (byte)controlSlaveAddr.Selection;
				}
				else
				{
					msg.StartByte.SlaveAddr = false;
					msg.StartByte.Addr = 0;
					// Callers add their own command block after this one, so the group block is
					// always the first block of the message.
					EasyMonitor.Smi.Message.Block msgBlock = msg.AddBlock(0x00);
					msgBlock.ParamWord = controlSlaveAddr.GroupKey;
				}
			}
			else if (nManu > 0)
			{
				if (nCount == 0)
				{
					msg.StartByte.SlaveAddr = false;
					// Without a slave selection the manufacturer number itself goes into the
					// address field, with the slave flag off.
					msg.StartByte.Addr = nManu;
				}
				else
				{
					msg.StartByte.SlaveAddr = false;
					msg.StartByte.Addr = nManu;
					EasyMonitor.Smi.Message.Block msgBlock = msg.AddBlock(0x00);
					msgBlock.ParamWord = controlSlaveAddr.GroupKey;
				}
			}

			return msg;
		}

		private void DriveButton_Click(object sender, System.EventArgs e)
		{
			// Every drive button shares this handler; sender picks the command block added to a
			// standard-format write.
			Smi.Message msg = CreateMsg(false, true);
			Smi.Message.Block msgBlock = null;
			if (sender == this.btnDown)
			{
				msgBlock = msg.AddBlock(0x02);
			}
			else if (sender == this.btnDownStep)
			{
				msgBlock = msg.AddBlock(0x02);
                // Degrees are halved into one byte: "300" becomes 150, and Validate_Degree limits
                // the text to 511, giving at most 255.
                msgBlock.Param = (byte)(Convert.ToUInt16(tbDownDegree.Text, Thread.CurrentThread.CurrentUICulture) / 2);
			}
			else if (sender == this.btnUp)
			{
				msgBlock = msg.AddBlock(0x01);
			}
			else if (sender == this.btnUpStep)
			{
				msgBlock = msg.AddBlock(0x01);
                msgBlock.Param = (byte)(Convert.ToUInt16(tbUpDegree.Text, Thread.CurrentThread.CurrentUICulture) / 2);
			}
			else if (sender == this.btnStop)
			{
				msgBlock = msg.AddBlock(0x00);
			}
			else if (sender == this.btnPos1)
			{
				msgBlock = msg.AddBlock(0x03);
			}
			else if (sender == this.btnPos2)
			{
				msgBlock = msg.AddBlock(0x04);
			}
			else if (sender == this.btnGotoPos)
			{
				msgBlock = msg.AddBlock(0x05);
                // Percent is scaled to the full 16-bit range: 50 gives 50 × 65535 / 100 = 32767.5,
                // truncated to 32767 by the cast.
                msgBlock.ParamWord = (ushort)(Convert.ToSingle(tbTargetPos.Text, Thread.CurrentThread.CurrentUICulture) * (float)(ushort.MaxValue) / 100.0F);
			}
			// A sender not matched above adds no block and nothing is sent.
			if (msgBlock != null)
			{
                SendMessage(msg, EvalAnswerAckNack, null);
			}
		}

		private void menuItemAbout_Click(object sender, System.EventArgs e)
		{
			FormAbout frm = new FormAbout();
			frm.ShowDialog(this);
		}

		private void menuItemHelpContents_Click(object sender, System.EventArgs e)
		{	
			Help.ShowHelp(this, "easyMonitor.chm");
		}

		private void controlManufacturer1_CheckChanged(object sender, System.EventArgs e)
		{
			EnableControls();
		}

		private void controlSlaveAddr_CheckCountChanged(object sender, System.EventArgs e)
		{
			EnableControls();
		}


		/// <summary>
		/// SMI Read-Kommandos
		/// </summary>
		private bool SMICanRead
		{
			get
			{
				// && binds tighter than ||: reading is allowed for manufacturer 0 with exactly one
				// slave, or for another manufacturer with no slave, the two cases CreateMsg
				// addresses without a group block.
				return 	controlManufacturer.Selection == 0 && controlSlaveAddr.Count == 1 ||
                        controlManufacturer.Selection != 0 && controlSlaveAddr.Count == 0;
			}
		}

		/// <summary>
		/// SMI Diagnosekommandos
		/// </summary>
		private bool SMICanDiag
		{
			get
			{
                // Diagnosis is allowed for manufacturer 0 with exactly one slave, or with no slave
                // checked whatever the manufacturer.
                return controlManufacturer.Selection == 0 && controlSlaveAddr.Count == 1 ||
                                                                        controlSlaveAddr.Count == 0;
			}
		}

		private void EnableControls()
		{
			// The locals shadow the properties so each condition is evaluated once for this
			// update.
			bool SMICanRead = this.SMICanRead;
			bool SMICanDiag = this.SMICanDiag;

			groupBoxInfo.Enabled = SMICanDiag;

			groupBoxGetPos.Enabled = SMICanRead;
			btnPos1Store.Enabled = SMICanRead;
			btnPos2Store.Enabled = SMICanRead; 

			int nSlaveCount = controlSlaveAddr.Count;
			// Same condition as SMICanRead; it governs the whole parameter page.
			bool bEnableParam = (controlManufacturer.Selection == 0 && nSlaveCount == 1) ||
				(controlManufacturer.Selection != 0 && nSlaveCount == 0);

			btnReadParams.Enabled = bEnableParam;
			btnSaveParams.Enabled = bEnableParam;
			btnSendParams.Enabled = bEnableParam;
			dataGridParam.Enabled = bEnableParam;

			// Resetting the synchronized manufacturer to 0 here makes the save and send handlers
			// refuse to act until a new synchronization succeeds.
			if (!bEnableParam)
			{
				// Hersteller synchronisieren
				labelManuSyn.Text = String.Empty;
				labelManuSyn.Tag = (byte)0; // Manu == 0
				labelParamFile.Text = String.Empty;

				// keine Parameter anzeigen
				dataViewParams.RowFilter = "Manu=0";
			}

			// Changing the selection while the parameter page is shown re-reads the parameters of
			// the new target at once.
			if (tabMain.SelectedTab == pageConfig)
			{
				if (bEnableParam)
				{
					// Parameter Synchronisieren, da diese Seite nicht mehr den Focus hat
					StartSyn();
				}
			}
		}

		private void checkBoxGetPos_CheckedChanged(object sender, System.EventArgs e)
		{
			// Timer-Ticks
			this.timerGetPos.Enabled = checkBoxGetPos.Checked;
		}

		/// <summary>
		/// Runs every 500 ms on the UI thread through SynchronizingObject; polling happens only
		/// while diagnosis is allowed and the drive page is shown, and a poll issued while an
		/// answer is pending simply waits in the queue.
		/// </summary>
		private void timerGetPos_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
			if (this.groupBoxInfo.Enabled && this.tabMain.SelectedTab == pageDrive)
			{
				Smi.Message msg = CreateMsg(true, true);
				msg.AddBlock(0x05);
                SendMessage(msg, EvalAnswerReadPos, null);
			}
		}

		/// <summary>
		/// Öffne die angegebene Schnittstelle, setze Parameter und zeige Fehlermeldungen an
		/// </summary>
		/// <param name="strPort">Schnittstelle</param>
		[System.Security.Permissions.SecurityPermission(
			 System.Security.Permissions.SecurityAction.Demand, 
			 Flags=System.Security.Permissions.SecurityPermissionFlag.UnmanagedCode)]
		private void OpenPort(string strPort)
		{
			// Does nothing when this port is already open; otherwise the old port is closed first,
			// since PortName cannot change while a port is open.
			if (strPort != serialPort.PortName || !serialPort.IsOpen)
			{
				if (serialPort.IsOpen)
				{
					serialPort.Close();
				}
				serialPort.PortName = strPort;
				try
				{
					// Each failure below shows its message, clears the status panel and leaves the
					// port closed.
					serialPort.Open();
				}
				catch(InvalidOperationException ioex)
				{
					MessageBox.Show(this, String.Format(CultureInfo.CurrentUICulture, Properties.Resources.SerialPortWasOpenError, strPort, ioex.Message));
					sBarPanelPort.Text = String.Empty;
					return;
				}
				catch(UnauthorizedAccessException uaex)
				{
					MessageBox.Show(this, String.Format(CultureInfo.CurrentUICulture, Properties.Resources.SerialPortCouldNotOpenError, strPort, uaex.Message));
					sBarPanelPort.Text = String.Empty;
					return;
				}
				catch(IOException ioex)
				{
					MessageBox.Show(this, String.Format(CultureInfo.CurrentUICulture, Properties.Resources.SerialPortCouldNotOpenError, strPort, ioex.Message));
					sBarPanelPort.Text = String.Empty;
					return;
				}							
				catch (System.Security.SecurityException secex) 
				{
					MessageBox.Show(this, String.Format(CultureInfo.CurrentUICulture, Properties.Resources.SerialPortCouldNotOpenError, strPort, secex.Message));
					sBarPanelPort.Text = String.Empty;
					return;
				}
				// The status bar shows the port only after a successful open.
				sBarPanelPort.Text = serialPort.PortName;
			}
		}

		private void FormMain_Closed(object sender, System.EventArgs e)
		{
			// Closes the port before the settings are written.
			serialPort.Close();
			Properties.Settings.Default.Save();
		}

		private void menuItemOptions_Click(object sender, System.EventArgs e)
		{
			FormOptions frm = new FormOptions();
			frm.Port = serialPort.PortName;
			// The chosen port is stored in the settings on OK even when OpenPort could not open
			// it.
			if (frm.ShowDialog() == DialogResult.OK)
			{
				OpenPort(frm.Port);
				Properties.Settings.Default.ComPort = frm.Port;
				Properties.Settings.Default.Save();
			}
		}

        /// <summary>
        /// Sendet und wartet auf Antwort oder startet ggf. auch einen Timer, falls noch nicht gestartet
        /// </summary>
        /// <param name="msg">zu sendendes Kommando</param>
        /// <param name="ad">die aufzurufende Methode nach Empfang der Kommando-Antwort</param>
        /// <param name="o">Kontext-Daten des Sende-Auftrags</param>
		private void SendMessage(EasyMonitor.Smi.Message msg, Smi.MessageQueue.AnswerData ad, object o)
		{
			// With the port closed the message is dropped and its answer handler is never called.
			if (!serialPort.IsOpen)
			{
				return;
			}
			// The message and its handler are queued before any bytes go out, so the answer always
			// finds its handler.
			msgQueue.Add(msg, ad, o); // pending messages
			// A running timer means an answer is still awaited; the new message then waits in the
			// queue and timer_Elapsed sends it through the parameterless overload.
			if (!timer.Enabled)
			{
				byte[] bytes = msgQueue.Send();
				try
				{
					serialPort.Write(bytes, 0, bytes.Length);
				}
				catch (Exception ex)
				{
					// A write failure is only reported; the timer is still started, so the queue
					// still gets its answer step.
					MessageBox.Show(this, ex.Message, Properties.Resources.SerialPortWriteError);
				}
				// log
				this.LogCommand(msg.ToString());
				// start receive timeout
				timer.Enabled = true;
			}
		}

        /// <summary>
        /// Sendet und wartet auf Antwort oder startet ggf. auch einen Timer, falls noch nicht gestartet
        /// </summary>
        private void SendMessage()
        {
            // Called after each answer to push the next queued command; with an empty queue the
            // chain simply stops.
            if (!serialPort.IsOpen || msgQueue.Count == 0)
            {
                return;
            }
            if (!timer.Enabled)
            {
                byte[] bytes = msgQueue.Send();
                // When the queue gives no bytes the timer stays off and nothing is logged.
                if (bytes != null)
                {
                    try
                    {
                        serialPort.Write(bytes, 0, bytes.Length);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(this, ex.Message, Properties.Resources.SerialPortWriteError);
                    }
                    // log
                    Smi.Message msg = msgQueue.Peek();
                    this.LogCommand(msg.ToString());
                    // start receive timeout
                    timer.Enabled = true;
                }
            }
        }

		/// <summary>
		/// Timeout in elapsed
		/// </summary>
		private void timer_Elapsed(object sender, System.Timers.ElapsedEventArgs e)
		{
            // Anwortpacket aus Receivebuffer bereitstellen
            if (nSerialRXBuffIndex == 0)
            {
                // The timer is one-shot, so it fires once per send; whatever arrived by then is
                // the whole answer, and null is passed when nothing arrived.
                msgQueue.Answer(null, bFramingError);
            }
            else
            {
			    // An exact-size copy gives the handler only this answer, and resetting the index
			    // makes the next answer start at the front of the buffer.
			    byte[] bytes = new byte[nSerialRXBuffIndex];
                Array.Copy(serialRXBuff, bytes, nSerialRXBuffIndex);
                nSerialRXBuffIndex = 0;
                msgQueue.Answer(bytes, bFramingError);
            }
			// Both flags are cleared before SendMessage, which starts the timer again if another
			// command is queued.
			timer.Enabled = false;
            bFramingError = false;
            SendMessage();
		}

		/// <summary>
		/// Eintrag des Kommandos in das Log
		/// </summary>
		/// <param name="strCmd">Kommando</param>
		private void LogCommand(string strCmd)
		{
			DateTime time = DateTime.Now;
            // hh is the 12-hour clock and ff hundredths of a second, so 14:05:09.37 logs as
            // "02:05:09:37".
            ListViewItem item = lvLog.Items.Add(time.ToString("dd.MM. hh:mm:ss:ff", Thread.CurrentThread.CurrentUICulture));
			// The command fills the second column; LogAnswer appends the answer texts after it.
			item.SubItems.Add(strCmd);
			item.EnsureVisible();
		}

		/// <summary>
		/// Antwort loggen
		/// </summary>
		private void LogAnswer(string strAnswer)
		{
			// An answer before any logged command has no row to attach to and is dropped.
			if (this.lvLog.Items.Count == 0)
			{
				return;
			}
			// Answers always go to the newest row, so several texts for one command become several
			// extra columns of that row.
			ListViewItem item = this.lvLog.Items[this.lvLog.Items.Count-1];
			item.SubItems.Add(strAnswer);
		}

		private void btnDiag_Click(object sender, System.EventArgs e)
		{
			// A read without the standard-format flag carrying block 0x00; EvalAnswerDiagAll
			// decodes the reply.
			Smi.Message msg = CreateMsg(true, false);
			msg.AddBlock(0x00);
            SendMessage(msg, EvalAnswerDiagAll, null);
		}

		private void btnPosStore_Click(object sender, System.EventArgs e)
		{
			// Storing is two steps: this reads the position with block 0x05, and the chosen
			// handler then queues the store command with the value read.
			Smi.Message msg = CreateMsg(true, true);
			msg.AddBlock(0x05);
			if (sender == this.btnPos1Store)
			{
				SendMessage(msg, EvalAnswerStorePos1, null);
			}
			else if (sender == this.btnPos2Store)
			{
                SendMessage(msg, EvalAnswerStorePos2, null);
			}
		}

		/// <summary>
		/// Überprüfe die Antriebszielbezeichnung
		/// </summary>
		private void Validate_Degree(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Pos-Wert validieren
			TextBox tb = sender as TextBox;
			if (tb != null)
			{
				try
				{
					// Parsed in the UI culture; text that is not a whole number throws
					// FormatException, and negative or over 65535 throws OverflowException, so
					// only 0 to 511 passes.
					ushort val = Convert.ToUInt16(tb.Text, Thread.CurrentThread.CurrentUICulture);
					if (val > 511)
					{
						// A cancelled Validating event keeps the focus in the box until the value
						// is fixed.
						e.Cancel = true;
					}
				}
				catch (FormatException)
				{
					e.Cancel = true;
				}
				catch (OverflowException)
				{
					e.Cancel = true;
				}
			}
			if (e.Cancel)
			{
                MessageBox.Show(String.Format(CultureInfo.CurrentUICulture, Properties.Resources.RangeHint, 0, 511),
					Properties.Resources.WrongInput, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}		
		}

		/// <summary>
		/// Überprüfe die Antriebszielposition
		/// </summary>
		private void Validate_Percent(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Pos-Wert validieren
			TextBox tb = sender as TextBox;
			if (tb != null)
			{
				try
				{
					// Only 0 to 100 passes, fractions included.
					float val = Convert.ToSingle(tb.Text, Thread.CurrentThread.CurrentUICulture);
					if (val > 100.0F || val < 0.0F)
					{
						e.Cancel = true;
					}
				}
				catch (FormatException)
				{
					e.Cancel = true;
				}
			}
			// Where '.' is not the decimal separator it is a group separator, so under de-DE "5.5"
			// would parse as 55 and pass the range check; any '.' is therefore refused.
			if (tb.Text.IndexOf('.') != -1 &&  Thread.CurrentThread.CurrentUICulture.NumberFormat.NumberDecimalSeparator != ".")
			{
				e.Cancel = true;
			}
			if (e.Cancel)
			{
                MessageBox.Show(String.Format(CultureInfo.CurrentUICulture, Properties.Resources.RangeHint, 0, 100),
					Properties.Resources.WrongInput, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}		
		}

		/// <summary>
		/// Formatiere die Eingabe der Zielposition durch zwei Nachkommastellen
		/// </summary>
		private void tbTargetPos_Validated(object sender, System.EventArgs e)
		{
			// Pos-Wert formatieren
			TextBox tb = sender as TextBox;
			if (tb != null)
			{
				try
				{
					// Runs only after Validate_Percent accepted the text and rewrites it with two
					// decimals, e.g. "7,5" becomes "7,50".
					float val = Convert.ToSingle(tb.Text, Thread.CurrentThread.CurrentUICulture);
					tb.Text = val.ToString("N2", System.Threading.Thread.CurrentThread.CurrentUICulture);
				}
				catch (FormatException)
				{
				}
			}		
		}

		/// <summary>
		/// Schreibe Text in Datei strPath
		/// </summary>
		/// <param name="strPath">Dateipfad</param>
		private void WriteLog(string strPath)
		{
			// ASCII encoding turns every non-ASCII character into '?'; each log row becomes one
			// line with its columns separated by single spaces.
			StreamWriter writer = new StreamWriter(strPath, false, System.Text.Encoding.ASCII);
			foreach(ListViewItem item in lvLog.Items)
			{
				bool bFirst = true;
				foreach(ListViewItem.ListViewSubItem subitem in item.SubItems)
				{
					if (!bFirst)
					{
						writer.Write(' ');
					}
					else
					{
						bFirst = false;
					}
					writer.Write(subitem.Text);
				}
				writer.WriteLine();
			}
			writer.Close();
		}

		/// <summary>
		/// Leere das Log
		/// </summary>
		public void ClearLog()
		{
			lvLog.Items.Clear();
		}

		private void menuItemClearLog_Click(object sender, System.EventArgs e)
		{
			ClearLog();
		}

		private void menuItemSaveLog_Click(object sender, System.EventArgs e)
		{
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.AddExtension = true;
			// With AddExtension on, a name typed without extension gets ".log" appended.
			dlg.DefaultExt = "log";
			dlg.OverwritePrompt = true;
			dlg.Filter = Properties.Resources.LogFileFilter;
            if (dlg.ShowDialog(this) == DialogResult.OK)
			{
				WriteLog(dlg.FileName);
			}
		}

		private void menuItemExit_Click(object sender, System.EventArgs e)
		{
			Close();
		}

        /// <summary>
        /// Loggt einen evt. Übertragungsfehler
        /// </summary>
        /// <param name="error">evt. Übertragungsfehler</param>
        /// <returns>Bei 'true' wird die weitere Bearbeitung abgebrochen</returns>
        private bool LogError(Smi.MessageQueue.TransmitError error)
        {
            // Only a checksum error returns false among the known errors; reflection, timeout and
            // framing errors return true and the calling handler stops.
            if (error == Smi.MessageQueue.TransmitError.ReflectionError)
            {
                LogAnswer("Reflection Error");
                return true;  // Abbruch, da ein weiterer Request evt. nicht mehr passt
            }
            else if (error == Smi.MessageQueue.TransmitError.Timeout)
            {
                LogAnswer("Timeout");
                return true;  // Abbruch, da kein Request mehr übertragen wird (ist dort rausgefallen)
            }
            else if (error == Smi.MessageQueue.TransmitError.ChecksumError)
            {
                LogAnswer("Checksum Error");
                return false; // Retry
            }
            else if (error == Smi.MessageQueue.TransmitError.Framing)
            {
                LogAnswer("Framing Error");
                return true;  // Abbruch, da ein weiterer Request evt. nicht mehr passt
            }
            return false; // kein Fehler, keine Abarbeitung
        }

        /// <summary>
        /// Analysiere Antwort der DIAG-ALL Anfrage
        /// </summary>
        private bool EvalAnswerDiagAll(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
		{
			if (this.LogError(error)) // loggt den Fehler evt. und die weitere Bearbeitung wird abgebrochen
			{
				return false;
			}

            // ACK and NACK bytes are named, others written as unpadded hex, so 0x0A appears as
            // "a".
            StringBuilder strAnswer = new StringBuilder(40);
            foreach (byte b in answer)
            {
                if (Smi.Message.IsACK(b))
                {
                    strAnswer.Append("ACK ");
                }
                else if (Smi.Message.IsNACK(b))
                {
                    strAnswer.Append("NACK ");
                }
                else
                {
                    strAnswer.Append(Convert.ToString(b, 16) + " ");
                }
            }
            LogAnswer(strAnswer.ToString());

			string strError = Properties.Resources.CommError;
			string strResult = "";
			// Only a 5-byte answer starting with ACK is decoded; any other length or first byte
			// yields the communication error text.
			if (answer.Length == 5 && Smi.Message.IsACK(answer[0]))
			{
				// Decision table: byte 4 NACK gives one motor error; byte 4 ACK with bytes 1 and 2
				// different gives one motor down (byte 1 ACK) or up (byte 1 NACK); bytes 1 and 2
				// both ACK give stop, or a protocol error when byte 3 is ACK too; otherwise all
				// directions.
				if (Smi.Message.IsNACK(answer[4]))
				{
					strResult = Properties.Resources.MotorsOneError;
				}
				else if (Smi.Message.IsACK(answer[4]))
				{
					// This if has no braces: the inner if/else-if/else chain is its body, and the
					// else-if two levels down pairs with this outer if.
					if (answer[1] != answer[2])
						if (Smi.Message.IsACK(answer[1]))
						{
							strResult = Properties.Resources.MotorsOneDown;
						}
						else if (Smi.Message.IsNACK(answer[1]))
						{
							strResult = Properties.Resources.MotorsOneUp;
						}
						else
						{
							strResult = strError;
						}
					else if (Smi.Message.IsACK(answer[1]))
					{
						if (Smi.Message.IsACK(answer[3]))
						{
							strResult = Properties.Resources.ProtocolError;
						}
						else
						{
							strResult = Properties.Resources.MotorsAllStop;
						}
					}
					else
					{
						strResult = Properties.Resources.MotorsAllDirs;
					}
				}
				else
				{
					strResult = strError;
				}
			}
			else
			{
				strResult = strError;
			} 

			this.tbDiagAnswer.Text = strResult;

            // Returns true whatever the decoded result, including the error text.
            return true;
		}

        /// <summary>
        /// Analysiere Antwort einer Gerätekommandos
        /// </summary>
        private bool EvalAnswerAckNack(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
		{
			if (this.LogError(error)) // loggt den Fehler evt. und die weitere Bearbeitung wird abgebrochen
			{
				return false;
			}

			// Bestätigung
			if (Smi.Message.IsACK(answer[0]))
			{
				this.LogAnswer("ACK");
                return true; // Request abgearbeitet
			}
			if (Smi.Message.IsNACK(answer[0]))
			{
				this.LogAnswer("NACK");
			}
            else
            {
                // Any other first byte is logged as two hex digits, e.g. 0x0A as "0a".
                LogAnswer(Convert.ToString(answer[0],16).PadLeft(2,'0'));
            }
            return false;
		}

        /// <summary>
        /// Analysiere Antwort auf Coordinaten-Anfrage
        /// </summary>
        private bool EvalAnswerReadPos(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
		{
			if (this.LogError(error)) // loggt den Fehler evt. und die weitere Bearbeitung wird abgebrochen
			{
				return false;
			}

			// Only an answer whose first byte is 0xEF is parsed as a message; its first block's
			// word is the position.
			if (answer[0] == (byte)0xEF)
			{
				Smi.Message aMsg = new Smi.Message();
				aMsg.SetBytes(answer);
				this.LogAnswer(aMsg.ToString());

				// Position
				nActualPos = aMsg[0].ParamWord;
				float drivePos = aMsg[0].ParamWord;
				drivePos *= 100.0F;
				// Raw word to percent: 32767 × 100 / 65535 gives 50.00.
				drivePos /= ushort.MaxValue;
                tbReqPosition.Text = drivePos.ToString("N2", Thread.CurrentThread.CurrentUICulture);

                return true; // Update CoordinateText fertig
			}
			else
			{
                // Any other answer is logged as padded hex bytes and the read counts as failed.
                StringBuilder strAnswer = new StringBuilder(10);
				foreach (byte b in answer)
				{
					strAnswer.Append(Convert.ToString(b, 16).PadLeft(2, '0') + " ");
				}
				this.LogAnswer(strAnswer.ToString());

                return false;
			}
		}

        /// <summary>
        /// Analysiere Antwort auf PosSpeicher1-Kommando
        /// </summary>
        private bool EvalAnswerStorePos1(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
        {
            if (this.LogError(error)) // loggt den Fehler evt. und die weitere Bearbeitung wird abgebrochen
            {
                return false;
            }

            // One handler serves both steps: the read with command 0x05 and the read flag goes
            // through EvalAnswerReadPos, and the later store write comes back here and falls
            // through to EvalAnswerAckNack.
            if (msg[0].Cmd == 0x05 && msg.StartByte.Read)
            {
                if (this.EvalAnswerReadPos(msg, answer, o, error))
                {
                    // The store message is addressed from the selection current when the answer
                    // arrives.
                    Smi.Message aMsg = CreateMsg(false, true);
                    Smi.Message.Block aMsgBlock = aMsg.AddBlock(0x03);
                    aMsgBlock.ParamWord = nActualPos;
                    // Only queued: timer_Elapsed calls SendMessage after this handler returns,
                    // which sends it.
                    msgQueue.Add(aMsg, new Smi.MessageQueue.AnswerData(EvalAnswerStorePos1), null);
                    return true;
                }
                return false;
            }
            return EvalAnswerAckNack(msg, answer, o, error);
        }

        /// <summary>
        /// Analysiere Antwort auf PosSpeicher2-Kommando
        /// </summary>
        private bool EvalAnswerStorePos2(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
        {
            if (this.LogError(error)) // loggt den Fehler evt. und die weitere Bearbeitung wird abgebrochen
            {
                return false;
            }

            // Same two-step flow as EvalAnswerStorePos1, storing with block 0x04 instead of 0x03.
            if (msg[0].Cmd == 0x05 && msg.StartByte.Read)
            {
                if (this.EvalAnswerReadPos(msg, answer, o, error))
                {
                    Smi.Message aMsg = CreateMsg(false, true);
                    Smi.Message.Block aMsgBlock = aMsg.AddBlock(0x04);
                    aMsgBlock.ParamWord = nActualPos;
                    msgQueue.Add(aMsg, new Smi.MessageQueue.AnswerData(EvalAnswerStorePos2), null);
                    return true;
                }
                return false;
            }
            return EvalAnswerAckNack(msg, answer, o, error);
        }

        /// <summary>
        /// Anwort der Device-Read-Param-Serie
        /// </summary>
        private bool EvalAnswerGetParameters(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
		{
            if (this.LogError(error)) // loggt den Fehler evt. und die weitere Bearbeitung wird abgebrochen
            {
                return false;
            }

			if (msg.StartByte.Read)
			{
				// Command 0x01 is the synchronization read started by StartSyn; command 0x1F is a
				// single parameter read queued by this handler or by btnSendParams_Click.
				if (msg[0].Cmd == 0x01)
				{
					if (answer[0] == (byte)0xEF)
					{
						Smi.Message aMsg = new Smi.Message();
						aMsg.SetBytes(answer);
						this.LogAnswer(aMsg.ToString());

                        ParamData param = new ParamData();
						// The low four bits of the first block's byte give the manufacturer, 0 to
						// 15; e.g. 0x23 gives 3.
						param.nManu = (byte)(aMsg[0].Param & 0x0F);

						// Stored as a byte so the later (byte) unboxing casts on Tag succeed.
						labelManuSyn.Tag = param.nManu;
						labelManuSyn.Text = Properties.Resources.Manu + param.nManu;

						// Parameterdatei
						if (saParamFiles[param.nManu] != null)
						{
							this.labelParamFile.Text = saParamFiles[param.nManu];
						}

						// Without a single slave the marker 255 is kept, and the parameter reads
						// then go to the manufacturer address without the slave flag.
						int nSlaveAddr = this.controlSlaveAddr.Selection;
						if (nSlaveAddr < 0)
						{
							param.nSlave = 255; // schlechter Default
						}
						else
						{
							param.nSlave = (byte)nSlaveAddr;
						}

						// nur die aktuellen Parameter des Herstellers anzeigen
						dataViewParams.RowFilter = "Manu=" + param.nManu;
						param.nRow = 0;

						// Parameter des Herstellers einlesen
						while (this.dataGridParam.Enabled && param.nRow < dataViewParams.Count)
						{
							DataRowView dr = dataViewParams[param.nRow];
							SMIData.ParamsRow pr = (SMIData.ParamsRow)dr.Row;

							if ((pr.ReadWrite & 0x01) != 0)
							{
								pr.ClearErrors();
								ushort adr = (ushort)pr.Adresse;
								int nLen = pr.Länge;
								// Address word layout: the length code sits in bits 13 to 15 with
								// 4 bytes coded as 3, so Adresse 0x012 with Länge 2 gives 0x4012
								// and with Länge 4 gives 0x6012.
								if (nLen == 4) // ein DWord entspricht der Länge 11b [= 3]
								{
									nLen = 3;
								}
								adr |= (ushort)(nLen << 13);
								Smi.Message msgAdr = new EasyMonitor.Smi.Message();
								msgAdr.StartByte.Read = true;
								msgAdr.StartByte.StdFormat = true;

                                // Reflections
                                if (param.nSlave != 255)
                                {
                                    msgAdr.StartByte.Addr = param.nSlave;
                                    msgAdr.StartByte.SlaveAddr = true;
                                }
                                else
                                {
                                    msgAdr.StartByte.Addr = param.nManu;
                                }
                                
                                Smi.Message.Block msgAdrBlock = msgAdr.AddBlock(0x1F);
								msgAdrBlock.ParamWord = adr;
                                // The same ParamData object travels with each request and returns
                                // as o, keeping the row position across the chain.
                                msgQueue.Add(msgAdr, new Smi.MessageQueue.AnswerData(EvalAnswerGetParameters), param);
								break;
							}
							param.nRow++;
						}
					}
					else // EF oder NACK?
					{
						// A synchronization answer not starting with 0xEF is logged and judged as
						// ACK/NACK.
						return EvalAnswerAckNack(msg, answer, o, error);
					}
				}
				else if (msg[0].Cmd == 0x1F)
				{
					if (answer[0] == (byte)0xEF)
					{
						ParamData param = (ParamData)o;
						// The view may have shrunk since the read was queued; with the row gone
						// the answer is dropped.
						if (param.nRow >= this.dataViewParams.Count)
						{
							return true;
						}
						DataRowView dr = dataViewParams[param.nRow];
						SMIData.ParamsRow pr = (SMIData.ParamsRow)dr.Row;

						Smi.Message aMsg = new EasyMonitor.Smi.Message();
						aMsg.SetBytes(answer);
						this.LogAnswer(aMsg.ToString());

						// The block's length picks the width; any other length leaves Wert
						// unchanged.
						switch (aMsg[0].Length)
						{
							case 1: pr.Wert = aMsg[0].Param; break;
							case 2: pr.Wert = (ushort)aMsg[0].ParamWord; break;
							case 4: pr.Wert = (uint) aMsg[0].ParamDWord; break;
						}
						// Marks the row unmodified so btnSendParams_Click does not resend it until
						// it is edited again.
						pr.AcceptChanges();
						// für Werte mit nicht zuschreibbaren Bits
						if (param.bValueSet && (long)param.nValue != pr.Wert)
						{
							pr.SetColumnError(this.smiData.Params.WertColumn, "Der Wert " + Convert.ToString(param.nValue, 16).PadLeft(pr.Länge * 2, '0') + "h wurde nicht übernommen.");
						}
						this.dataGridParam.Refresh();

						// Only a full list read moves on; a verify read covers just its own row.
						if (!param.bValueSet)
						{
							// nächsten Parameter einlesen
							param.nRow++;
							// Same scan as the first request: skip rows without bit 0 and queue a
							// read for the next readable row.
							while (param.nRow < dataViewParams.Count)
							{
								pr = (SMIData.ParamsRow)dataViewParams[param.nRow].Row;
								if ((pr.ReadWrite & 0x01) != 0)
								{
									pr.ClearErrors();
									ushort adr = (ushort)pr.Adresse;
									int nLen = pr.Länge;
									if (nLen == 4) // ein DWord entspricht der Länge 11b [= 3]
									{
										nLen = 3;
									}
									adr |= (ushort)(nLen << 13);
									Smi.Message msgAdr = new Smi.Message();
									msgAdr.StartByte.Read = true;
									msgAdr.StartByte.StdFormat = true;
									if (param.nSlave != 255)
									{
										msgAdr.StartByte.Addr = param.nSlave;
										msgAdr.StartByte.SlaveAddr = true;
									}
									else
									{
										msgAdr.StartByte.Addr = param.nManu;
									}
                                    Smi.Message.Block msgAdrBlock = msgAdr.AddBlock(0x1F);
									msgAdrBlock.ParamWord = adr;
                                    msgQueue.Add(msgAdr, new Smi.MessageQueue.AnswerData(EvalAnswerGetParameters), param);
									break;
								}
								param.nRow++;
							}
						}
					}
					else // EF oder NACK?
					{
						return EvalAnswerAckNack(msg, answer, o, error);
					}			
				}
			}
			return true;
		}

        /// <summary>
        /// Analysiert die Antwort von SetParameterValue
        /// </summary>
        private bool EvalAnswerSetParameter(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
		{
			if (this.LogError(error)) // loggt den Fehler evt. und die weitere Bearbeitung wird abgebrochen
			{
				return false;
			}

			// o is the view index passed by btnSendParams_Click, so it points at the row whose
			// value was sent.
			SMIData.ParamsRow pr = (SMIData.ParamsRow)dataViewParams[(int)o].Row;

            // Fall, dass OHNE VERIFY gesendet wurde
			if ((pr.ReadWrite & 0x01) == 0)
			{
				// Readable rows are confirmed later by their verify read; a row without bit 0 is
				// accepted on ACK here or else marked with an error.
				if (Smi.Message.IsACK(answer[0]))
				{
					pr.AcceptChanges();
					this.dataGridParam.Refresh();
				}
				else
				{
					pr.SetColumnError(this.smiData.Params.WertColumn, "Fehler beim Senden des Wertes");
				}
			}
            // Logging and the return value come from the shared ACK/NACK evaluation.
            return EvalAnswerAckNack(msg, answer, o, error);
		}

        /// <summary>
        /// Kontext-Daten beim Lesen und Schreiben von Parametern
        /// </summary>
        private class ParamData
        {
            /// <summary>
            /// Index into the filtered parameter view.
            /// </summary>
            public int nRow;
            public byte nManu;
            /// <summary>
            /// Slave address, or 255 when requests go to the manufacturer address instead.
            /// </summary>
            public byte nSlave;
            /// <summary>
            /// With bValueSet true, the value sent, which the verify read compares against.
            /// </summary>
            public uint nValue;
            public bool bValueSet;
        }

        /// <summary>
        /// Class for a complete slave search
        /// </summary>
        private class SearchSlaveData
        {
            public class SearchState
            {
                /// <summary>
                /// Collects, per command, the raw answers and the error counters of up to five
                /// tries on one slave.
                /// </summary>
                public byte nErrorCount;
                public byte nCount;
                public byte nTimeout;
                /// <summary>
                /// Raw answers of tries without a transmit error, oldest first.
                /// </summary>
                public ArrayList list = new ArrayList(5);

                public static bool Equals(byte[] b1, byte[] b2)
                {
                    // Byte-by-byte comparison; arrays of different length never match.
                    if (b1.Length != b2.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < b1.Length; i++)
                    {
                        if (b1[i] != b2[i])
                        {
                            return false;
                        }
                    }
                    return true;
                }
                /// <summary>
                /// three equal messages -> lowest index found
                /// </summary>
                /// <returns>lowest index or -1</returns>
                public int Index3Equal
                {
                    // Scans i from 2 upward and returns the index j of the second earlier answer
                    // equal to answer i; for [A, B, A, A] it returns 2. All three entries hold the
                    // same bytes, so any of them gives the same result. Returns -1 with fewer than
                    // three matches.
                    get
                    {
                        int count = list.Count;
                        if (count >= 3)
                        {
                            for (int i = 2; i < count; i++)
                            {
                                byte[] x = (byte[])list[i];
                                int found = 0;
                                for (int j = 0; j < i; j++)
                                {
                                    byte[] y = (byte[])list[j];
                                    if (SearchState.Equals(x, y))
                                    {
                                        found++;
                                        if (found == 2)
                                        {
                                            return j;
                                        }
                                    }
                                }
                            }
                        }
                        return -1;
                    }
                }
            }
            /// <summary>
            /// Slave address 0 to 15 being probed.
            /// </summary>
            public byte nSlave;
            public SearchState ssID = new SearchState();
            public SearchState ssSlave = new SearchState();

            public byte Syn
            {
                get
                {
                    // Needs three equal answers to command 0x01 whose first byte is 0xEF; the
                    // first block's byte is returned, otherwise 0.
                    int idx = this.ssSlave.Index3Equal;
                    if (idx < 0)
                    {
                        return 0x00;
                    }
                    byte[] answ = (byte[])ssSlave.list[idx];
                    if (answ[0] != 0xEF)
                    {
                        return 0x00;
                    }
                    Smi.Message sMsg = new Smi.Message();
                    sMsg.SetBytes(answ);
                    return sMsg[0].Param;
                }
            }

            public uint ID
            {
                get
                {
                    // Same rule for the answers to command 0x1D, returning the first block's
                    // 32-bit value, or 0.
                    int idx = this.ssID.Index3Equal;
                    if (idx < 0)
                    {
                        return (uint)0;
                    }
                    byte[] answ = (byte[])ssID.list[idx];
                    if (answ[0] != 0xEF)
                    {
                        return (uint)0;
                    }
                    Smi.Message sMsg = new Smi.Message();
                    sMsg.SetBytes(answ);
                    return sMsg[0].ParamDWord;
                }
            }
        }

        /// <summary>
        /// Analysiere Anwort auf SendSlaveAddresses und sende an gefundenes Gerät die Bitmustersuche, ...
        /// </summary>
        private bool EvalAnswerSearchAddr(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
        {
            // Per slave, command 0x01 is repeated up to five times until three answers agree, then
            // command 0x1D the same way; the slave is then recorded and the next slave started.
            SearchSlaveData ssd = (SearchSlaveData)o;
            if (msg[0].Cmd == 0x01)
            {
                ssd.ssSlave.nCount++;
                // Any nonzero error counts as a failed try; only checksum errors and timeouts are
                // also counted separately.
                if ((int)error != 0)
                {
                    this.LogError(error);
                    switch (error)
                    {
                        case Smi.MessageQueue.TransmitError.ChecksumError: ssd.ssSlave.nErrorCount++; break;
                        case Smi.MessageQueue.TransmitError.Timeout: ssd.ssSlave.nTimeout++; break;
                    }
                }
                else
                {
                    // Stored as a clone so the list keeps its own copy of the bytes.
                    ssd.ssSlave.list.Add(answer.Clone());

                    // zeige Empfang an
                    if (answer[0] == 0xEF)
                    {
                        Smi.Message aMsg = new Smi.Message(this.smiData.Manufacturers);
                        aMsg.SetBytes(answer);
                        this.LogAnswer(aMsg.ToString());
                    }
                    else
                    {
                        this.EvalAnswerAckNack(msg, answer, o, error);
                    }
                }
                // Five tries or three equal answers end the phase; each phase adds one progress
                // step, so 16 slaves × 2 phases fill the maximum of 32.
                if (ssd.ssSlave.nCount == 5 || ssd.ssSlave.Index3Equal >= 0)
                {
                    progressAddr.Value += 1;

                    // Lesen Herstellernummer des Slaves
                    Smi.Message msgAdr = new Smi.Message();
                    msgAdr.StartByte.Read = true;
                    msgAdr.StartByte.StdFormat = true;
                    msgAdr.StartByte.Addr = ssd.nSlave;
                    msgAdr.StartByte.SlaveAddr = true;
                    msgAdr.AddBlock(0x1D);
                    msgQueue.Add(msgAdr, new EasyMonitor.Smi.MessageQueue.AnswerData(EvalAnswerSearchAddr), ssd);
                }
                else
                {
                    // The same message is queued again for another try.
                    msgQueue.Add(msg, new EasyMonitor.Smi.MessageQueue.AnswerData(EvalAnswerSearchAddr), ssd);
                }
            }
            else if (msg[0].Cmd == 0x1D)
            {
                ssd.ssID.nCount++;
                if ((int) error != 0)
                {
                    this.LogError(error);
                    switch (error)
                    {
                        case Smi.MessageQueue.TransmitError.ChecksumError: ssd.ssID.nErrorCount++; break;
                        case Smi.MessageQueue.TransmitError.Timeout: ssd.ssID.nTimeout++; break;
                    }
                }
                else
                {
                    ssd.ssID.list.Add(answer.Clone());

                    // zeige Empfang an
                    if (answer[0] == 0xEF)
                    {
                        Smi.Message aMsg = new Smi.Message(this.smiData.Manufacturers);
                        aMsg.SetBytes(answer);
                        this.LogAnswer(aMsg.ToString());
                    }
                    else
                    {
                        this.EvalAnswerAckNack(msg, answer, o, error);
                    }
                }
                if (ssd.ssID.nCount == 5 || ssd.ssID.Index3Equal >= 0)
                {
                    progressAddr.Value += 1;

                    // A slave that timed out on all five tries of either phase is taken as absent
                    // and gets no row.
                    if (ssd.ssID.nTimeout < 5 && ssd.ssSlave.nTimeout < 5)
                    {
                        // A slave that answers without three equal answers in a phase becomes a
                        // row with ID 0 and the comment "Konflikt", which
                        // btnResolveConflicts_Click later looks for.
                        if (ssd.ssID.Index3Equal < 0 || ssd.ssSlave.Index3Equal < 0)
                        {
                            SMIData.AddrRow ar = this.smiData.Addr.AddAddrRow(0, ssd.nSlave, 0, 0, "Konflikt");
                            ar.AcceptChanges();
                        }
                        else
                        {
                            // The key's low nibble is the manufacturer and the high nibble the
                            // type, so 0x25 gives manufacturer 5, type 2; rows are added only when
                            // both ID and key are nonzero.
                            int key = ssd.Syn;
                            uint id = ssd.ID;
                            if (id != 0 && key != 0)
                            {
                                SMIData.AddrRow ar = this.smiData.Addr.AddAddrRow(id, ssd.nSlave, (byte)(key & 0x0F), (byte)(key >> 4), String.Empty);
                                ar.AcceptChanges();
                            }
                        }
                    }
                    // Slave 15 ends the scan; any other slave queues the first command for the
                    // next address.
                    if (ssd.nSlave == 15)
                    {
                        progressAddr.Value = 0;
                        labelProgressAddr.Text = String.Empty;
                    }
                    else
                    {
                        SearchSlaveData nextSSD = new SearchSlaveData();
                        nextSSD.nSlave = (byte)(ssd.nSlave + (byte)1);
                        Smi.Message msgAdr = new Smi.Message();
                        msgAdr.StartByte.Read = true;
                        msgAdr.StartByte.StdFormat = true;
                        msgAdr.StartByte.Addr = nextSSD.nSlave;
                        msgAdr.StartByte.SlaveAddr = true;
                        msgAdr.AddBlock(0x01);
                        msgQueue.Add(msgAdr, new EasyMonitor.Smi.MessageQueue.AnswerData(EvalAnswerSearchAddr), nextSSD);
                    }
                }
                else
                {
                    msgQueue.Add(msg, new EasyMonitor.Smi.MessageQueue.AnswerData(EvalAnswerSearchAddr), ssd);
                }
            }
            // Always true, since retries are done here by queuing the message again.
            return true;
        }


        /// <summary>
        /// Class for a herstellerbasierte ID search (bit by bit)
        /// </summary>
        private class SearchIDData
        {
            /// <summary>
            /// Manufacturer whose devices are being searched; it goes into the address field of
            /// every request.
            /// </summary>
            public byte nManu;
            /// <summary>
            /// Candidate ID built bit by bit from the top bit down.
            /// </summary>
            public uint nSuchvorgabe = 0x80000000;
            /// <summary>
            /// The bit currently being decided; 0 once all 32 bits are done.
            /// </summary>
            public uint nSuchmaske = 0x80000000;
            /// <summary>
            /// Times the mask has run out without a result; the search for this manufacturer is
            /// restarted while it stays below 3.
            /// </summary>
            public byte nErrorCount;

            public void InitSuche()
            {
                this.nSuchvorgabe = 0x80000000;
                this.nSuchmaske = 0x80000000;
            }
        }
        /// <summary>
        /// Analyze answer of SMI commands FindID and Set Slave Address plus start the next ID search if there is no answer
        /// </summary>
        private bool EvalAnswerSearchID(Smi.Message msg, byte[] answer, object o, Smi.MessageQueue.TransmitError error)
        {
            SearchIDData sid = (SearchIDData)o;

            // bTimeout ends the search for this manufacturer; bBreak marks a malformed answer that
            // should be tried again.
            bool bTimeout = false;
            bool bBreak = false;
            // A timeout, or any other error once msgQueue.MaxSentReached() is true, ends this
            // manufacturer; other errors are retried.
            if (this.LogError(error)) // loggt den Fehler evt. und die weitere Bearbeitung wird abgebrochen
            {
                if (error == Smi.MessageQueue.TransmitError.Timeout)
                {
                    bTimeout = true;
                }
                else if (msgQueue.MaxSentReached())
                {
                    bTimeout = true;
                }
                else
                {
                    // Retry with error byte
                    return false;
                }
            }

            if (bTimeout == false) // SMI FindID
            {
                StringBuilder strAnswer = new StringBuilder(40);
                // Any byte that is neither ACK nor NACK makes the answer malformed.
                foreach (byte b in answer)
                {
                    if (Smi.Message.IsACK(b))
                    {
                        strAnswer.Append("ACK ");
                    }
                    else if (Smi.Message.IsNACK(b))
                    {
                        strAnswer.Append("NACK ");
                    }
                    else
                    {
                        strAnswer.Append(Convert.ToString(b, 16) + " ");
                        bBreak = true;
                    }
                }
                LogAnswer(strAnswer.ToString());

                // A first byte NACK or fewer than 5 bytes also counts as malformed.
                if (Smi.Message.IsNACK(answer[0]) || answer.Length < 5)
                {
                    // Break -> Retry
                    bBreak = true;
                }
            }

            if (bBreak)
            {
                if (msgQueue.MaxSentReached())
                {
                    bTimeout = true;
                }
                else
                {
                    return false;  // Retry
                }
            }

            // Moves on to the next manufacturer; the progress bar shows the manufacturer number
            // against a maximum of 15.
            if (bTimeout)
            {
                progressAddr.Value = sid.nManu;
                // next manufacturerid
                if (sid.nManu < 15)
                {
                    this.SearchIDs(sid.nManu + 1);
                }
                else
                {
                    progressAddr.Value = 0;
                    labelProgressAddr.Text = String.Empty;
                }
                return true;
            }

            // answer.NACK readwrite/id + NAD + Classidx
            if (Smi.Message.IsNACK(answer[3]))
            {
                // The candidate ID is complete; when no row holds it yet, the device gets the
                // lowest free slave address from 1 to 15, e.g. 3 when 1 and 2 are taken.
                DataRow[] rows = smiData.Addr.Select("ID="+sid.nSuchvorgabe);
                if (rows == null || rows.Length == 0)
                {
                    // find next free SLAVE-ADR
                    byte nSlave = 0;
                    for (byte i = 1; i < 16; i++)
                    {
                        rows = smiData.Addr.Select("Slave=" + i);
                        if (rows.Length == 0)
                        {
                            nSlave = i; // free
                            break;
                        }
                    }

                    // With all fifteen addresses in use nothing further is queued, so the whole
                    // search ends here.
                    if (nSlave == 0x00)
                    {
                        // break, keine Slave-Adressen mehr verfügbar
                        return true;
                    }

                    // SMI Set Slave Address and ID
                    Smi.Message msgSID = new Smi.Message();
                    msgSID.StartByte.Read = false;
                    msgSID.StartByte.StdFormat = true;
                    msgSID.StartByte.Addr = sid.nManu;
                    msgSID.StartByte.SlaveAddr = false;
                    Smi.Message.Block msgSIDBlock = msgSID.AddBlock(0x1D); // ID+
                    msgSIDBlock.ParamDWord = sid.nSuchvorgabe;
                    msgSIDBlock = msgSID.AddBlock(0x1C); // NAD+
                    msgSIDBlock.Param = nSlave;
                    // The write with ID and new slave address is queued before the next search
                    // request, so the device gets its address first.
                    msgQueue.Add(msgSID, new EasyMonitor.Smi.MessageQueue.AnswerData(EvalAnswerAckNack), null);

                    // Erzeuge eine neue Zeile
                    SMIData.AddrRow ar = this.smiData.Addr.AddAddrRow(sid.nSuchvorgabe, nSlave, sid.nManu, 0, String.Empty);
                    ar.AcceptChanges();

                    // Restarts from the top bit for the same manufacturer to find its next device.
                    SearchIDs(sid.nManu);
                    return true;
                }
                else
                {
                    // The ID already has a row; the row is only marked with a comment and the
                    // answer is read further below.
                    SMIData.AddrRow ar = (SMIData.AddrRow)rows[0];
                    ar.Comment = "Fehler. ID nochmal gefunden.";
                    ar.AcceptChanges();
                }
            }

            // answer.ACK NAD + Classidx -> gleiche ID gefunden -> nächste Hersteller-ID
            if (Smi.Message.IsACK(answer[1]) && Smi.Message.IsACK(answer[2]))
            {
                // Bytes 1 and 2 both ACK end this manufacturer and start the next one.
                progressAddr.Value = sid.nManu;
                // next manufacturerid
                if (sid.nManu < 15)
                {
                    this.SearchIDs(sid.nManu + 1);
                }
                else
                {
                    progressAddr.Value = 0;
                    labelProgressAddr.Text = String.Empty;
                }
                return true;
            }

            // answer.NACK x
            if (Smi.Message.IsNACK(answer[1]))
            {
                // NACK on byte 1 clears the bit just tried: from 0x80000000 the candidate drops to
                // 0, while an ACK keeps the bit.
                sid.nSuchvorgabe -= sid.nSuchmaske; // subtrahieren
            }
            
            // Ende?
            if (sid.nSuchmaske == 0)
            {
                // The mask reaches 0 after the last bit; an answer still undecided here counts as
                // an error, and after three the manufacturer gets a row "Suchmaske=0" and the
                // search moves on.
                sid.nErrorCount++;
                if (sid.nErrorCount < 3)
                {
                    sid.InitSuche();
                }
                else
                {
                    smiData.Addr.AddAddrRow(0, 0, sid.nManu, 0, "Suchmaske=0").AcceptChanges();
                    // next manufacturerid
                    if (sid.nManu < 15)
                    {
                        SearchIDs(sid.nManu+1);
                    }
                    else
                    {
                        progressAddr.Value = 0;
                        labelProgressAddr.Text = String.Empty;
                    }
                    return true;
                }
            }
            else
            {
                // Tries the next lower bit set: mask 0x80000000 becomes 0x40000000, so candidate 0
                // becomes 0x40000000 and 0x80000000 becomes 0xC0000000.
                sid.nSuchmaske >>= 1;
                sid.nSuchvorgabe += sid.nSuchmaske; // addieren
            }

            // SMI Find ID
            Smi.Message msgFind = new Smi.Message();
            msgFind.StartByte.Read = true;
            msgFind.StartByte.StdFormat = false; // Bitmaske-Suchanfrage
            msgFind.StartByte.Addr = sid.nManu;
            msgFind.StartByte.SlaveAddr = false;
            Smi.Message.Block msgBlock = msgFind.AddBlock(0x1D);
            msgBlock.ParamDWord = sid.nSuchvorgabe;

            // Only queued; timer_Elapsed sends it once this handler has returned.
            msgQueue.Add(msgFind, new EasyMonitor.Smi.MessageQueue.AnswerData(EvalAnswerSearchID), sid);
            return true;
        }

        /// <summary>
        /// Auslesen Parameter
        /// </summary>
        public void StartSyn()
		{
			// Acts only while the parameter page's controls are enabled, i.e. under the SMICanRead
			// condition.
			if (this.btnReadParams.Enabled)
			{
                // Hersteller syn. zurücksetzen
                labelManuSyn.Tag = (byte)0; // Manu == 0
                labelManuSyn.Text = String.Empty;
				dataViewParams.RowFilter = "Manu=0"; // keine Parameter anzeigen
				labelParamFile.Text = String.Empty;

				// SMI Read Synchronizing Parameter
				Smi.Message msg = CreateMsg(true, true);
				// Block 0x01 as a read; its answer enters the synchronization branch of
				// EvalAnswerGetParameters, which then reads the list.
				msg.AddBlock(0x01);

                SendMessage(msg, EvalAnswerGetParameters, null);
			}
		}

		/// <summary>
		/// möglicherweise Wechseln Reiter
		/// </summary>
		private void tabMain_SelectedIndexChanged(object sender, System.EventArgs e)
		{
			if (tabMain.SelectedTab == this.pageConfig)
			{
                // groupBoxGetPos.Enabled follows SMICanRead, so synchronization starts only when a
                // read is possible.
                if (groupBoxGetPos.Enabled)
				{
					// Parameter Synchronisieren
					StartSyn(); // hier übertragen in Parameter-Seite
				}
			}
            // The address page builds its own addresses, so the selection controls are locked
            // while it is shown.
            controlManufacturer.Enabled = !(tabMain.SelectedTab == this.pageAdrConfig);
            controlSlaveAddr.Enabled = !(tabMain.SelectedTab == this.pageAdrConfig);
		}


		private void btnReadParams_Click(object sender, System.EventArgs e)
		{
            // Only with an empty queue, so repeated clicks do not start a second read chain
            // alongside the first.
            if (this.groupBoxGetPos.Enabled && msgQueue.Count == 0)
            {
                this.StartSyn();
            }
		}

		private void btnSaveParams_Click(object sender, System.EventArgs e)
		{
            // Without a synchronized manufacturer there is nothing to save.
            byte nManu = 0;
            if (labelManuSyn.Tag != null)
            {
                nManu = (byte)labelManuSyn.Tag;
            }
            if (nManu == 0)
            {
                return;
            }
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "CSV-Dateien (*.csv)|*.csv";
			dlg.OverwritePrompt = true;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				try
				{
					StreamWriter writer = new StreamWriter(dlg.FileName, false, Encoding.Default);
					// The first line holds only the manufacturer number followed by ';'.
					writer.WriteLine(nManu.ToString(Thread.CurrentThread.CurrentUICulture) + ";");
                    
                    foreach(DataRowView dr in dataViewParams)
                    {
                    	SMIData.ParamsRow pr = (SMIData.ParamsRow)dr.Row;
					
                        string strValue = "";
                        int nLen = pr.Länge;
                        byte nVisible = 0;
						
                        if (pr.Sichtbar)
                        {
							nVisible = 1;
                        }
						
                        // One line per row, hex in lower case: address 0x12, Länge 2, range 0 to
                        // 0xFFFF, value 0x1F, visible, ReadWrite 3 gives
                        // "012h;Name;2;0000h;ffffh;001fh;1;3"; a Wert of -1 leaves the value field
                        // empty, and length 4 is written as 3.
                        string strAddr = Convert.ToString(pr.Adresse, 16).PadLeft(3,'0');
                        string strMinValue = Convert.ToString(pr.MinWert, 16).PadLeft(nLen * 2, '0');
                        string strMaxValue = Convert.ToString(pr.MaxWert, 16).PadLeft(nLen * 2, '0');
                        if (pr.Wert != -1)
                        {
                            strValue = Convert.ToString(pr.Wert, 16).PadLeft(nLen * 2, '0') + 'h';
                        }
                        if(nLen == 4)
                        {
                            nLen = 3;
                        }
                        string strLine = String.Format(Thread.CurrentThread.CurrentUICulture, "{0}h;{1};{2};{3}h;{4}h;{5};{6};{7}", 
                       		strAddr, pr.Name, nLen, strMinValue, strMaxValue, strValue, nVisible, pr.ReadWrite);
						
                        writer.WriteLine(strLine);
                    }
					writer.Close();
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message);
					return;
				}
			}
		}

		private void btnLoadParams_Click(object sender, System.EventArgs e)
		{
			if (this.dataGridParam.DataSource == null)
			{
				return;
			}

			OpenFileDialog dlg = new OpenFileDialog();
			dlg.Filter = "CSV-Dateien (*.csv)|*.csv|Alle Dateien|*";
			dlg.CheckFileExists = true;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				// Globals.FillParamsTable fills the table from the file and reports the
				// manufacturer the file belongs to, or an error text.
				ArrayList all = Globals.ReadCSV(dlg.FileName);

                // überschreibt vorhandene Parameter
                byte nManu = 0;
                string strError = Globals.FillParamsTable(all, this.smiData.Params, out nManu);
				if (strError != null)
				{
					MessageBox.Show(this, strError, Properties.Resources.Formaterror, MessageBoxButtons.OK, MessageBoxIcon.Error);
					return;
				}
                // The path is kept for its manufacturer even when another one is synchronized; the
                // label changes only for the synchronized one.
                saParamFiles[nManu] = dlg.FileName;
                if (nManu != (byte)(labelManuSyn.Tag != null ? (byte)labelManuSyn.Tag : 0))
                {
                    MessageBox.Show(this, String.Format(CultureInfo.CurrentUICulture, Properties.Resources.ParamLoadMsg,
                                dlg.FileName, nManu), Properties.Resources.ParamFile, MessageBoxButtons.OK, MessageBoxIcon.Information);
                    return;
                }
                labelParamFile.Text = saParamFiles[nManu];
			}
		}

		private void btnSendParams_Click(object sender, System.EventArgs e)
		{
			// Sending needs a synchronized manufacturer, because its number addresses the messages
			// when no slave is selected.
			if (this.labelManuSyn.Tag == null || (byte)labelManuSyn.Tag == 0x00)
			{
				return; // Manu is not synchonized
			}

			for (int i = 0; i < dataViewParams.Count; i++)
			{
				DataRowView dr = dataViewParams[i];
				SMIData.ParamsRow pRow = (SMIData.ParamsRow)dr.Row;
				// Only writable rows (bit 1); they are sent when edited, and always when not
				// readable, since such rows cannot be read back.
				if ((pRow.ReadWrite & 0x02) != 0)
				{
                    if (pRow.RowState == DataRowState.Modified || (pRow.ReadWrite & 0x01) == 0)
					{
						pRow.ClearErrors();
						Smi.Message msg = new EasyMonitor.Smi.Message();
						msg.StartByte.Read = false;
						msg.StartByte.StdFormat = true;
						// A selected slave is addressed with the slave flag; otherwise the
						// synchronized manufacturer's number is used.
						int nSlave = controlSlaveAddr.Selection;
						if (nSlave >= 0)
						{
							msg.StartByte.Addr = (byte)nSlave;
							msg.StartByte.SlaveAddr = true;
						}
						else
						{
							msg.StartByte.Addr = (byte)labelManuSyn.Tag;
						}
                        Smi.Message.Block msgBlock = null;
						msgBlock = msg.AddBlock(0x1E); // N-ten Wert adressieren
						// Only the low byte of Adresse fits the block parameter, so 0x112 is sent
						// as 0x12.
						msgBlock.Param = (byte)pRow.Adresse;
                        msgBlock = msg.AddBlock(0x1F);
						// The value's width follows Länge; any other length leaves the block
						// parameter unset.
						switch (pRow.Länge)
						{
							case 1: msgBlock.Param = (byte)pRow.Wert; break;
							case 2: msgBlock.ParamWord = (ushort)pRow.Wert; break;
							case 4: msgBlock.ParamDWord = (uint)pRow.Wert; break;
						}
                        // The view index goes along as context so EvalAnswerSetParameter finds the
                        // row.
                        SendMessage(msg, this.EvalAnswerSetParameter, i);
						// mit Read-Verify
						if ((pRow.ReadWrite & 0x01) != 0)
						{
							Smi.Message msgRead = new EasyMonitor.Smi.Message();
							// Copies address and slave flag from the write, then switches to read,
							// so the verify goes to the same target.
							msgRead.StartByte.Byte = msg.StartByte.Byte;
							msgRead.StartByte.Read = true;
							msgBlock = msgRead.AddBlock(0x1F);
							ushort adr = (ushort)pRow.Adresse;
							int nLen = pRow.Länge;
							if (nLen == 4) // ein DWord entspricht der Länge 11b [= 3]
							{
								nLen = 3;
							}
							// Same length coding in bits 13 to 15 as the list read in
							// EvalAnswerGetParameters.
							adr |= (ushort)(nLen << 13);
							msgBlock.ParamWord = adr;
							ParamData param = new ParamData();
							param.bValueSet = true;
							param.nValue = (uint)pRow.Wert;
							param.nRow = i;
                            if (labelManuSyn.Tag != null)
                            {
                                param.nManu = (byte)labelManuSyn.Tag;
                            }
                            else
                            {
                                param.nManu = (byte)controlManufacturer.Selection;
                            }
                            // Queued right behind its write, so the read-back sees the new value;
                            // bValueSet makes EvalAnswerGetParameters compare it instead of moving
                            // to the next row.
                            SendMessage(msgRead, this.EvalAnswerGetParameters, param);
						}
					}
				}
			}
		}

		private void SearchSlaves()
		{
			labelProgressAddr.Text = Properties.Resources.SlaveSearch;
			progressAddr.Value = 0;
			progressAddr.Maximum = 32; // einmal mit Index 0x1D [=ID], einmal mit 0x01 [=Syn]
			progressAddr.Step = 1;

			// Earlier results are dropped so the table shows only this scan.
			smiData.Addr.Rows.Clear();

            SearchSlaveData ssd = new SearchSlaveData();
            ssd.nSlave = 0x00;
            Smi.Message msgAdr = new Smi.Message();
            msgAdr.StartByte.Read = true;
            msgAdr.StartByte.StdFormat = true;
            msgAdr.StartByte.Addr = 0x00;
            msgAdr.StartByte.SlaveAddr = true;
            Smi.Message.Block msgAdrBlock = msgAdr.AddBlock(0x01);
            // Starts at slave 0 with command 0x01; EvalAnswerSearchAddr drives every later step.
            SendMessage(msgAdr, EvalAnswerSearchAddr, ssd);
		}

		private void btnSearchSlaves_Click(object sender, System.EventArgs e)
		{
			SearchSlaves();
		}


		/// <summary>
		/// Behebung von Konflikten
		/// Setzen auf default-Adresse 0 unter der alle gleichen Adressen erreichbar sind
		/// Suche von allen SMIdrive über deren ID danach mit Programmierung der 
		/// 
		/// Konflikte sind einmal 2 Geräte mit gleicher Slave-Adresse, wobei nicht klar ist, welche ID haben,
		/// dh. welche ID sie nach dem Programmieren haben. Einfach alle Geräte nochmal suchen und die ID
		/// auf die Adressen holen.
		/// Bei gleichen Herstellernummern und gleichen IDs geht es nur, indem ein Gerät von der Suche ausgesperrt wird,
		/// da alle auf die Default-Adresse 0 reagieren. Dann holt man eine Adresse nach der anderen. Da man bei den Decodern
		/// nicht wissen kann, welche ID gewünscht ist, muss die Zuordnung "gesucht" werden.
		/// Erst wenn zur ID eine freie Adresse gefunden wurde, wird die Konflikt-Zeile gelöscht. Kommen keine Konflikt-Zeilen mehr hinzu,
		/// ist tesden.
		/// </summary>
		private void btnResolveConflicts_Click(object sender, EventArgs e)
		{
			// erst die 0er Default Adressen holen
			DataRow[] rows = smiData.Addr.Select("ID=0");
			if (rows.Length == 0)
			{
				MessageBox.Show(Properties.Resources.NoConflictsFound);
				return;
			}
			// Each conflict slave is told to take slave address 0 through block 0x1C, and its row
			// is removed; Select returns an array, so removing rows does not disturb this loop.
			foreach (DataRow r in rows)
			{
				SMIData.AddrRow ar = (SMIData.AddrRow)r;
				Smi.Message msg = new Smi.Message();
				msg.StartByte.Read = false;
				msg.StartByte.SlaveAddr = true;
				msg.StartByte.Addr = ar.Slave;
				msg.StartByte.StdFormat = true;
                Smi.Message.Block msgBlock = msg.AddBlock(0x1C);
				msgBlock.Param = 0;
                SendMessage(msg, EvalAnswerAckNack, 0);
				smiData.Addr.Rows.Remove(r);
			}

			// evt. Konflikte der Slave 0 entfernen, diese sind nicht (mehr) auffindbar
			rows = smiData.Addr.Select("Slave=0");
			// Rows left with slave address 0 are removed too, since the search below refills the
			// table.
			foreach (DataRow r in rows)
			{
				smiData.Addr.Rows.Remove(r);
			}
			smiData.Addr.AcceptChanges();

			// danach Herstellernummern einzeln durchgehen
			this.labelProgressAddr.Text = Properties.Resources.IdSearch;
			progressAddr.Value = 0;
			progressAddr.Maximum = 15;
			progressAddr.Step = 1;
			// Starts at manufacturer 1; each manufacturer's end queues the next one up to 15.
			this.SearchIDs(1); // zuerst ID 1 suchen

			// senden
			this.SendMessage();
		}

		/// <summary>
		/// IDs eines Herstellers suchen, startet mit nManu als Hersteller und bei Timeout das nächste Manu an (auch 15(Prototyp))
		/// </summary>
		void SearchIDs(int nManu)
		{
			// Every search starts with a fresh state at the top bit, 0x80000000.
			SearchIDData sid = new SearchIDData();
			sid.nManu = (byte)nManu;
			Smi.Message msg = new Smi.Message();
			msg.StartByte.Read = true;
			msg.StartByte.StdFormat = false;
			msg.StartByte.Addr = (byte)nManu;
			msg.StartByte.SlaveAddr = false;
			Smi.Message.Block msgBlock = msg.AddBlock(0x1D);
			msgBlock.ParamDWord = sid.nSuchvorgabe;
            // Added to the queue only; callers rely on a running chain or call SendMessage
            // themselves.
            msgQueue.Add(msg, this.EvalAnswerSearchID, sid);
		}

		/// <summary>
		/// Nächste zu druckende Zeile der Adresskonfiguration
		/// </summary>
		private int nPrintRow;

		private void btnPrintAddrConfig_Click(object sender, EventArgs e)
		{
			// Drucker wählen und drucken
			PrintDialog dlg = new PrintDialog();
			// The document is built before the dialog so the dialog's printer choice applies to
			// it.
			dlg.Document = CreateAddrConfigDocument();
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				try
				{
					dlg.Document.Print();
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message);
				}
			}
		}

		private System.Drawing.Printing.PrintDocument CreateAddrConfigDocument()
		{
			System.Drawing.Printing.PrintDocument doc = new System.Drawing.Printing.PrintDocument();
			doc.DocumentName = Text;
			// nPrintRow carries the position across pages, so it is reset at the start of each
			// print job.
			doc.BeginPrint += delegate { nPrintRow = 0; };
			doc.PrintPage += new System.Drawing.Printing.PrintPageEventHandler(this.printAddrConfig_PrintPage);
			return doc;
		}

		/// <summary>
		/// Eine Seite der Adresskonfiguration: Überschrift, dann die Zeilen wie in der CSV-Datei
		/// </summary>
		private void printAddrConfig_PrintPage(object sender, System.Drawing.Printing.PrintPageEventArgs e)
		{
			// The log's font is used; each page prints the heading and then rows while a whole
			// line still fits, e.g. with 20-unit lines and a 1000-unit margin area 49 rows follow
			// the heading.
			Font font = lvLog.Font;
			float fLine = font.GetHeight(e.Graphics);
			float y = e.MarginBounds.Top;
			e.Graphics.DrawString("ID;" + Properties.Resources.Manu + ";Typ;Slave;Kommentar", font, Brushes.Black, e.MarginBounds.Left, y);
			for (y += fLine; nPrintRow < dataViewAddr.Count && y + fLine <= e.MarginBounds.Bottom; y += fLine, nPrintRow++)
			{
				e.Graphics.DrawString(AddrConfigLine((SMIData.AddrRow)dataViewAddr[nPrintRow].Row), font, Brushes.Black, e.MarginBounds.Left, y);
			}
			// Another page is requested while rows remain, and it continues at nPrintRow.
			e.HasMorePages = nPrintRow < dataViewAddr.Count;
		}

		/// <summary>
		/// Zeile der Adresskonfiguration: ID (hex);Hersteller;Typ;Slave;Kommentar
		/// </summary>
		private static string AddrConfigLine(SMIData.AddrRow ar)
		{
			// ID as 8 hex digits in lower case plus 'h', then the remaining fields: ID 0x1234,
			// manufacturer 3, type 0, slave 2, no comment gives "00001234h;3;0;2;".
			string strID = Convert.ToString(ar.ID , 16).PadLeft( 8, '0');
			StringBuilder builder = new StringBuilder(strID);
			builder.Append( 'h').Append(';');
			builder.Append(ar.Manu).Append(';');
			builder.Append(ar.Type).Append(';');
			builder.Append(ar.Slave).Append(';');
			builder.Append(ar.Comment);
			return builder.ToString();
		}

		private void btnSaveAddrConfig_Click(object sender, EventArgs e)
		{
			// in CSV-Datei sichern
			SaveFileDialog dlg = new SaveFileDialog();
			dlg.Filter = "CSV-Dateien (*.csv)|*.csv";
			dlg.OverwritePrompt = true;
			if (dlg.ShowDialog() == DialogResult.OK)
			{
				try
				{
					// Same lines as the printout, without the heading, in the system's default
					// ANSI code page.
					StreamWriter writer = new StreamWriter(dlg.FileName, false, Encoding.Default);
                    foreach (DataRowView dr in dataViewAddr)
                    {
						writer.WriteLine(AddrConfigLine((SMIData.AddrRow)dr.Row));
                    }
					writer.Close();
				}
				catch (Exception ex)
				{
					MessageBox.Show(this, ex.Message);
					return;
				}
			}		
		}

		private void btnSendSlaveAddresses_Click(object sender, EventArgs e)
		{
			for (int i = 0; i < dataViewAddr.Count; i++)
			{
				DataRowView dr = dataViewAddr[i];
				SMIData.AddrRow pRow = (SMIData.AddrRow)dr.Row;
                // Only rows edited in the grid with a nonzero ID are sent; rows from the searches
                // were accepted on creation and count as unmodified.
                if (pRow.RowState == DataRowState.Modified && pRow.ID != 0)
				{
					Smi.Message msg = new Smi.Message();
					msg.StartByte.Read = false;
					msg.StartByte.StdFormat = true;
                    msg.StartByte.SlaveAddr = false;
                    // Addressed by manufacturer without the slave flag, since the device is picked
                    // by its ID in block 0x1D and gets its new address from block 0x1C.
                    msg.StartByte.Addr = pRow.Manu;
                    Smi.Message.Block msgBlock = msg.AddBlock(0x1D);
					msgBlock.ParamDWord = pRow.ID;
					msgBlock = msg.AddBlock(0x1C);
					msgBlock.Param = (byte)pRow.Slave;
                    SendMessage(msg, EvalAnswerAckNack, null);
					// Accepting right after queuing means the row is not sent again until edited
					// once more.
					pRow.AcceptChanges();
					dataGridAddr.Refresh();
				}
			}
		}

		private void dataGridAddr_SizeChanged(object sender, EventArgs e)
		{
            int nSize = 0;
            // The comment column takes the remaining width: a 500-wide grid with other columns of
            // 80, 60, 60 and 40 (each counted with 2 extra) leaves 500 - 248 = 252.
            foreach (DataGridColumnStyle col in dataGridTableStyleAddr.GridColumnStyles)
			{
				if (col != this.dataGridColComment)
				{
					nSize += col.Width + 2;
				}
			}
            int nClientWidth = dataGridAddr.ClientRectangle.Width;
            dataGridColComment.Width = nClientWidth - nSize;
        }

        private void serialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e)
        {
            // special Threatment for invokation to main thread needed
            if (this.InvokeRequired)
            {
                // The port raises this event on a worker thread; Invoke runs it on the UI thread
                // and waits, so the buffer and the queue are only touched there.
                SerialDataReceivedEventHandler del = new SerialDataReceivedEventHandler(serialPort_DataReceived);
                this.Invoke(del, new object[] { sender, e });
                return;
            }
            
            // Only the Chars event carries data; end-of-file events are ignored.
            if (e.EventType != SerialData.Chars)
            {
                return;
            }

            int nToRead = serialPort.BytesToRead;
            if (nToRead + nSerialRXBuffIndex > this.serialRXBuff.Length)
            {
                MessageBox.Show("Receive Overflow");
            }

            // Appends at the current fill position, so bytes from several events form one answer.
            serialPort.Read(serialRXBuff, nSerialRXBuffIndex, nToRead);
            if (this._formSniffer != null)
            {
                byte[] nByteRead = new byte[nToRead];
                Array.Copy(this.serialRXBuff, nSerialRXBuffIndex, nByteRead, 0, nToRead);
                // The sniffer gets its own copy of just the bytes read in this event.
                this._formSniffer.AddSerialData(nByteRead);
            }
            // Bytes that arrive while no request is pending belong to no answer and are not kept.
            if (msgQueue.Count > 0)
            {
                nSerialRXBuffIndex += nToRead;
            }
        }

        private void serialPort_ErrorReceived(object sender, System.IO.Ports.SerialErrorReceivedEventArgs e)
        {
            // Like the receive handler, this moves to the UI thread before touching shared state.
            if (this.InvokeRequired)
            {
                SerialErrorReceivedEventHandler del = new SerialErrorReceivedEventHandler(serialPort_ErrorReceived);
                this.Invoke(del, new object[] { sender, e });
                return;
            }

            if (this._formSniffer != null)
            {
                this._formSniffer.AddSerialError(e.EventType);
            }

            // Errors matter only while an answer is awaited; others go just to the sniffer.
            if (timer.Enabled)
            {
                if (e.EventType == SerialError.Frame)
                {
                    // FramingError tritt direkt vor datenanzeige auf, erst Daten verarbeiten und dann den Fehler zuweisen
                    bFramingError = true;
                    return;
                }
                // Other errors get their own log row: the fixed text as command and the error type
                // as answer.
                this.LogCommand("Fehler der seriellen Schnittstelle");
                this.LogAnswer(e.EventType.ToString());
            }
        }

        private void menuItemSniffer_Click(object sender, EventArgs e)
        {
            // The first click creates and shows the window; later clicks toggle its visibility.
            if (this._formSniffer == null)
            {
                this._formSniffer = new FormSniffer();
                this._formSniffer.Show();
                this._formSniffer.FormClosed += new FormClosedEventHandler(_formSniffer_FormClosed);
            }
            else
            {
                this._formSniffer.Visible = !this._formSniffer.Visible;
            }
        }

        void _formSniffer_FormClosed(object sender, FormClosedEventArgs e)
        {
            // Closing disposes the window and clears the field, so received data is no longer
            // copied and the next menu click creates a new window.
            this._formSniffer.Dispose();
            this._formSniffer = null;
        }
    }
}
