using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Microsoft.Reporting.WinForms;

namespace Report1
{
    partial class Form1
    {
        /// <summary>
        /// Menu and tool strip on top, then a split container: the user panel on the left; the
        /// grid and the report view (with the summary panel below it) on the right.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            this.menuStrip1 = new MenuStrip();
            this.meterToolStripMenuItem = new ToolStripMenuItem();
            this.toolStripMenuItem1 = new ToolStripMenuItem();
            this.toolStripSeparator1 = new ToolStripSeparator();
            this.menuConnect = new ToolStripMenuItem();
            this.menuLoad = new ToolStripMenuItem();
            this.menuClear = new ToolStripMenuItem();
            this.menuTestgen = new ToolStripMenuItem();
            this.reportToolStripMenuItem = new ToolStripMenuItem();
            this.menuViewGrid = new ToolStripMenuItem();
            this.menuViewPie = new ToolStripMenuItem();
            this.menuViewAvg = new ToolStripMenuItem();
            this.menuLine = new ToolStripMenuItem();
            this.menuHourly = new ToolStripMenuItem();
            this.menuTestFreq = new ToolStripMenuItem();
            this.menuDistribution = new ToolStripMenuItem();
            this.menuAvgSummary = new ToolStripMenuItem();
            this.toolStripSeparator4 = new ToolStripSeparator();
            this.menuPrintPrev = new ToolStripMenuItem();
            this.toolStripMenuItem2 = new ToolStripMenuItem();
            this.menuOption = new ToolStripMenuItem();
            this.toolStripMenuItem3 = new ToolStripMenuItem();
            this.menuAbout = new ToolStripMenuItem();
            this.toolStrip1 = new ToolStrip();
            this.btnConnect = new ToolStripButton();
            this.btnDownLoad = new ToolStripButton();
            this.btnClear = new ToolStripButton();
            this.toolStripSeparator2 = new ToolStripSeparator();
            this.btnViewGrid = new ToolStripButton();
            this.btnViewPie = new ToolStripButton();
            this.btnViewAvg = new ToolStripButton();
            this.btnViewDayLine = new ToolStripButton();
            this.btnViewHourly = new ToolStripButton();
            this.btnViewTestFreq = new ToolStripButton();
            this.btnViewDistribution = new ToolStripButton();
            this.btnViewSummary = new ToolStripButton();
            this.toolStripSeparator3 = new ToolStripSeparator();
            this.btnPrint = new ToolStripButton();
            this.DeviceLogo = new ToolStripButton();
            this.splitContainer1 = new SplitContainer();
            this.label11 = new Label();
            this.picUser = new PictureBox();
            this.btnUser = new Button();
            this.btnOption = new Button();
            this.label1 = new Label();
            this.lbUserName = new Label();
            this.label2 = new Label();
            this.lbID = new Label();
            this.label4 = new Label();
            this.lbDateInterval = new Label();
            this.label5 = new Label();
            this.lbStartDate = new Label();
            this.lbNumberOfDays = new Label();
            this.label6 = new Label();
            this.label7 = new Label();
            this.lbHypo = new Label();
            this.label8 = new Label();
            this.lbPreMeal = new Label();
            this.label9 = new Label();
            this.lbPostMeal = new Label();
            this.label10 = new Label();
            this.dg1 = new DataGridView();
            this.panelView = new Panel();
            this.reportViewer1 = new ReportViewer();
            this.panelSummary = new Panel();
            this.label3 = new Label();
            this.dgSummaryAvg = new DataGridView();
            this.dgSummaryRaw = new DataGridView();
            this.backgroundWorker1 = new BackgroundWorker();
            this.backWorkInsertData = new BackgroundWorker();
            this.backWorkRecordBuf = new BackgroundWorker();
            this.backWorkerInsertDataUSB = new BackgroundWorker();
            this.serialPort1 = new SerialPort(this.components);
            this.timer1 = new Timer(this.components);
            this.timerEnumBluetooth = new Timer(this.components);
            this.imageDevices = new ImageList(this.components);
            this.imageDeviceV2 = new ImageList(this.components);
            this.imageUsers = new ImageList(this.components);
            this.menuStrip1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((ISupportInitialize)(this.splitContainer1)).BeginInit();
            this.splitContainer1.Panel1.SuspendLayout();
            this.splitContainer1.Panel2.SuspendLayout();
            this.splitContainer1.SuspendLayout();
            ((ISupportInitialize)(this.picUser)).BeginInit();
            ((ISupportInitialize)(this.dg1)).BeginInit();
            this.panelView.SuspendLayout();
            this.panelSummary.SuspendLayout();
            ((ISupportInitialize)(this.dgSummaryAvg)).BeginInit();
            ((ISupportInitialize)(this.dgSummaryRaw)).BeginInit();
            this.SuspendLayout();
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new ToolStripItem[] {
            this.meterToolStripMenuItem,
            this.reportToolStripMenuItem,
            this.toolStripMenuItem2,
            this.toolStripMenuItem3});
            this.menuStrip1.Location = new Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new Size(1000, 24);
            this.menuStrip1.TabIndex = 0;
            // 
            // meterToolStripMenuItem
            // 
            this.meterToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.toolStripMenuItem1,
            this.toolStripSeparator1,
            this.menuConnect,
            this.menuLoad,
            this.menuClear,
            this.menuTestgen});
            this.meterToolStripMenuItem.Name = "meterToolStripMenuItem";
            this.meterToolStripMenuItem.Text = "&Meter";
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Text = "&User...";
            this.toolStripMenuItem1.Click += new EventHandler(this.btnUser_Click);
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.menuConnect.Name = "menuConnect";
            this.menuConnect.Text = "&Connect";
            this.menuConnect.Click += new EventHandler(this.btnConnect_Click);
            this.menuLoad.Name = "menuLoad";
            this.menuLoad.Text = "&Download";
            this.menuLoad.Click += new EventHandler(this.btnDownLoad_Click);
            this.menuClear.Name = "menuClear";
            this.menuClear.Text = "&Erase Memory";
            this.menuClear.Click += new EventHandler(this.btnClear_Click);
            this.menuTestgen.Name = "menuTestgen";
            this.menuTestgen.Text = "&Test Data";
            this.menuTestgen.Click += new EventHandler(this.menuTestgen_Click);
            // 
            // reportToolStripMenuItem
            // 
            this.reportToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuViewGrid,
            this.menuViewPie,
            this.menuViewAvg,
            this.menuLine,
            this.menuHourly,
            this.menuTestFreq,
            this.menuDistribution,
            this.menuAvgSummary,
            this.toolStripSeparator4,
            this.menuPrintPrev});
            this.reportToolStripMenuItem.Name = "reportToolStripMenuItem";
            this.reportToolStripMenuItem.Text = "&Report";
            this.menuViewGrid.Name = "menuViewGrid";
            this.menuViewGrid.Text = "&Grid";
            this.menuViewGrid.Click += new EventHandler(this.btnViewGrid_Click);
            this.menuViewPie.Name = "menuViewPie";
            this.menuViewPie.Text = "&Pie";
            this.menuViewPie.Click += new EventHandler(this.btnViewPie_Click);
            this.menuViewAvg.Name = "menuViewAvg";
            this.menuViewAvg.Text = "&Average";
            this.menuViewAvg.Click += new EventHandler(this.btnViewAvg_Click);
            this.menuLine.Name = "menuLine";
            this.menuLine.Text = "Daily &Line";
            this.menuLine.Click += new EventHandler(this.btnDailyLine_Click);
            this.menuHourly.Name = "menuHourly";
            this.menuHourly.Text = "&Hourly";
            this.menuHourly.Click += new EventHandler(this.btnViewHourly_Click);
            this.menuTestFreq.Name = "menuTestFreq";
            this.menuTestFreq.Text = "Test &Frequency";
            this.menuTestFreq.Click += new EventHandler(this.btnViewTestFreq_Click);
            this.menuDistribution.Name = "menuDistribution";
            this.menuDistribution.Text = "&Distribution";
            this.menuDistribution.Click += new EventHandler(this.btnViewDistribution_Click);
            this.menuAvgSummary.Name = "menuAvgSummary";
            this.menuAvgSummary.Text = "&Summary";
            this.menuAvgSummary.Click += new EventHandler(this.btnViewSummary_Click);
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.menuPrintPrev.Name = "menuPrintPrev";
            this.menuPrintPrev.Text = "Print Pre&view";
            this.menuPrintPrev.Click += new EventHandler(this.btnPrint_Click);
            // 
            // toolStripMenuItem2, toolStripMenuItem3
            // 
            this.toolStripMenuItem2.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuOption});
            this.toolStripMenuItem2.Name = "toolStripMenuItem2";
            this.toolStripMenuItem2.Text = "&Option";
            this.menuOption.Name = "menuOption";
            this.menuOption.Text = "&Option...";
            this.menuOption.Click += new EventHandler(this.menuOption_Click);
            this.toolStripMenuItem3.DropDownItems.AddRange(new ToolStripItem[] {
            this.menuAbout});
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Text = "&Help";
            this.menuAbout.Name = "menuAbout";
            this.menuAbout.Text = "&About...";
            this.menuAbout.Click += new EventHandler(this.menuAbout_Click);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new ToolStripItem[] {
            this.btnConnect,
            this.btnDownLoad,
            this.btnClear,
            this.toolStripSeparator2,
            this.btnViewGrid,
            this.btnViewPie,
            this.btnViewAvg,
            this.btnViewDayLine,
            this.btnViewHourly,
            this.btnViewTestFreq,
            this.btnViewDistribution,
            this.btnViewSummary,
            this.toolStripSeparator3,
            this.btnPrint,
            this.DeviceLogo});
            this.toolStrip1.Location = new Point(0, 24);
            this.toolStrip1.Font = new Font("Microsoft Sans Serif", 7F);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new Size(1000, 25);
            this.toolStrip1.TabIndex = 1;
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Text = "Connect";
            this.btnConnect.Click += new EventHandler(this.btnConnect_Click);
            this.btnDownLoad.Name = "btnDownLoad";
            this.btnDownLoad.Text = "Load";
            this.btnDownLoad.ToolTipText = "Download";
            this.btnDownLoad.Click += new EventHandler(this.btnDownLoad_Click);
            this.btnClear.Name = "btnClear";
            this.btnClear.Text = "Erase";
            this.btnClear.Click += new EventHandler(this.btnClear_Click);
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.btnViewGrid.Name = "btnViewGrid";
            this.btnViewGrid.Text = "Grid";
            this.btnViewGrid.Click += new EventHandler(this.btnViewGrid_Click);
            this.btnViewPie.Name = "btnViewPie";
            this.btnViewPie.Text = "Pie";
            this.btnViewPie.Click += new EventHandler(this.btnViewPie_Click);
            this.btnViewAvg.Name = "btnViewAvg";
            this.btnViewAvg.Text = "Avg";
            this.btnViewAvg.ToolTipText = "Average";
            this.btnViewAvg.Click += new EventHandler(this.btnViewAvg_Click);
            this.btnViewDayLine.Name = "btnViewDayLine";
            this.btnViewDayLine.Text = "Line";
            this.btnViewDayLine.ToolTipText = "Daily Line";
            this.btnViewDayLine.Click += new EventHandler(this.btnDailyLine_Click);
            this.btnViewHourly.Name = "btnViewHourly";
            this.btnViewHourly.Text = "Hour";
            this.btnViewHourly.ToolTipText = "Hourly";
            this.btnViewHourly.Click += new EventHandler(this.btnViewHourly_Click);
            this.btnViewTestFreq.Name = "btnViewTestFreq";
            this.btnViewTestFreq.Text = "Freq";
            this.btnViewTestFreq.ToolTipText = "Test Frequency";
            this.btnViewTestFreq.Click += new EventHandler(this.btnViewTestFreq_Click);
            this.btnViewDistribution.Name = "btnViewDistribution";
            this.btnViewDistribution.Text = "Dist";
            this.btnViewDistribution.ToolTipText = "Distribution";
            this.btnViewDistribution.Click += new EventHandler(this.btnViewDistribution_Click);
            this.btnViewSummary.Name = "btnViewSummary";
            this.btnViewSummary.Text = "Sum";
            this.btnViewSummary.ToolTipText = "Summary";
            this.btnViewSummary.Click += new EventHandler(this.btnViewSummary_Click);
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.btnPrint.Name = "btnPrint";
            this.btnPrint.Text = "Print";
            this.btnPrint.Click += new EventHandler(this.btnPrint_Click);
            this.DeviceLogo.Name = "DeviceLogo";
            this.DeviceLogo.Visible = false;
            // 
            // splitContainer1
            // 
            this.splitContainer1.Dock = DockStyle.Fill;
            this.splitContainer1.FixedPanel = FixedPanel.Panel1;
            this.splitContainer1.Location = new Point(0, 49);
            this.splitContainer1.Name = "splitContainer1";
            this.splitContainer1.Panel1.Controls.Add(this.label11);
            this.splitContainer1.Panel1.Controls.Add(this.picUser);
            this.splitContainer1.Panel1.Controls.Add(this.btnUser);
            this.splitContainer1.Panel1.Controls.Add(this.btnOption);
            this.splitContainer1.Panel1.Controls.Add(this.label1);
            this.splitContainer1.Panel1.Controls.Add(this.lbUserName);
            this.splitContainer1.Panel1.Controls.Add(this.label2);
            this.splitContainer1.Panel1.Controls.Add(this.lbID);
            this.splitContainer1.Panel1.Controls.Add(this.label4);
            this.splitContainer1.Panel1.Controls.Add(this.lbDateInterval);
            this.splitContainer1.Panel1.Controls.Add(this.label5);
            this.splitContainer1.Panel1.Controls.Add(this.lbStartDate);
            this.splitContainer1.Panel1.Controls.Add(this.lbNumberOfDays);
            this.splitContainer1.Panel1.Controls.Add(this.label6);
            this.splitContainer1.Panel1.Controls.Add(this.label7);
            this.splitContainer1.Panel1.Controls.Add(this.lbHypo);
            this.splitContainer1.Panel1.Controls.Add(this.label8);
            this.splitContainer1.Panel1.Controls.Add(this.lbPreMeal);
            this.splitContainer1.Panel1.Controls.Add(this.label9);
            this.splitContainer1.Panel1.Controls.Add(this.lbPostMeal);
            this.splitContainer1.Panel1.Controls.Add(this.label10);
            this.splitContainer1.Panel2.Controls.Add(this.dg1);
            this.splitContainer1.Panel2.Controls.Add(this.panelView);
            this.splitContainer1.Size = new Size(1000, 631);
            this.splitContainer1.SplitterDistance = 300;
            this.splitContainer1.TabIndex = 2;
            // 
            // user panel
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new Point(12, 10);
            this.label11.Name = "label11";
            this.label11.Text = "Current User";
            this.picUser.BorderStyle = BorderStyle.FixedSingle;
            this.picUser.Location = new Point(12, 32);
            this.picUser.Name = "picUser";
            this.picUser.Size = new Size(96, 96);
            this.picUser.SizeMode = PictureBoxSizeMode.Zoom;
            this.picUser.TabStop = false;
            this.btnUser.Location = new Point(124, 32);
            this.btnUser.Name = "btnUser";
            this.btnUser.Size = new Size(100, 30);
            this.btnUser.TabIndex = 0;
            this.btnUser.Text = "User";
            this.btnUser.Click += new EventHandler(this.btnUser_Click);
            this.btnOption.Location = new Point(124, 70);
            this.btnOption.Name = "btnOption";
            this.btnOption.Size = new Size(100, 30);
            this.btnOption.TabIndex = 1;
            this.btnOption.Text = "Option";
            this.btnOption.Click += new EventHandler(this.menuOption_Click);
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 142);
            this.label1.Name = "label1";
            this.label1.Text = "Name";
            this.lbUserName.AutoSize = true;
            this.lbUserName.Location = new Point(80, 142);
            this.lbUserName.Name = "lbUserName";
            this.lbUserName.Text = "------";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 166);
            this.label2.Name = "label2";
            this.label2.Text = "ID";
            this.lbID.AutoSize = true;
            this.lbID.Location = new Point(80, 166);
            this.lbID.Name = "lbID";
            this.lbID.Text = "------";
            this.label4.AutoSize = true;
            this.label4.Location = new Point(12, 198);
            this.label4.Name = "label4";
            this.label4.Text = "Date Interval";
            this.lbDateInterval.AutoSize = true;
            this.lbDateInterval.Location = new Point(12, 220);
            this.lbDateInterval.Name = "lbDateInterval";
            this.lbDateInterval.Text = "------";
            this.label5.AutoSize = true;
            this.label5.Location = new Point(12, 252);
            this.label5.Name = "label5";
            this.label5.Text = "Summary";
            this.lbStartDate.AutoSize = true;
            this.lbStartDate.Location = new Point(12, 274);
            this.lbStartDate.Name = "lbStartDate";
            this.lbStartDate.Text = "------";
            this.lbNumberOfDays.AutoSize = true;
            this.lbNumberOfDays.Location = new Point(12, 296);
            this.lbNumberOfDays.Name = "lbNumberOfDays";
            this.lbNumberOfDays.Text = "------";
            this.label6.AutoSize = true;
            this.label6.Location = new Point(12, 328);
            this.label6.Name = "label6";
            this.label6.Text = "Target";
            this.label7.AutoSize = true;
            this.label7.Location = new Point(12, 350);
            this.label7.Name = "label7";
            this.label7.Text = "Hypo";
            this.lbHypo.AutoSize = true;
            this.lbHypo.Location = new Point(80, 350);
            this.lbHypo.Name = "lbHypo";
            this.lbHypo.Text = "------";
            this.label8.AutoSize = true;
            this.label8.Location = new Point(12, 372);
            this.label8.Name = "label8";
            this.label8.Text = "Pre-meal";
            this.lbPreMeal.AutoSize = true;
            this.lbPreMeal.Location = new Point(80, 372);
            this.lbPreMeal.Name = "lbPreMeal";
            this.lbPreMeal.Text = "------";
            this.label9.AutoSize = true;
            this.label9.Location = new Point(12, 394);
            this.label9.Name = "label9";
            this.label9.Text = "Post-meal";
            this.lbPostMeal.AutoSize = true;
            this.lbPostMeal.Location = new Point(80, 394);
            this.lbPostMeal.Name = "lbPostMeal";
            this.lbPostMeal.Text = "------";
            this.label10.Dock = DockStyle.Bottom;
            this.label10.Location = new Point(0, 601);
            this.label10.Name = "label10";
            this.label10.Size = new Size(300, 30);
            this.label10.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // dg1
            // 
            this.dg1.AllowUserToAddRows = false;
            this.dg1.AllowUserToDeleteRows = false;
            this.dg1.Dock = DockStyle.Fill;
            this.dg1.Location = new Point(0, 0);
            this.dg1.Name = "dg1";
            this.dg1.Size = new Size(696, 631);
            this.dg1.TabIndex = 0;
            this.dg1.CellContentClick += new DataGridViewCellEventHandler(this.dg1_CellContentClick);
            this.dg1.CellValueChanged += new DataGridViewCellEventHandler(this.dg1_CellValueChanged);
            // 
            // panelView
            // 
            this.panelView.Controls.Add(this.reportViewer1);
            this.panelView.Controls.Add(this.panelSummary);
            this.panelView.Dock = DockStyle.Fill;
            this.panelView.Location = new Point(0, 0);
            this.panelView.Name = "panelView";
            this.panelView.Size = new Size(696, 631);
            this.panelView.TabIndex = 1;
            this.panelView.Visible = false;
            // 
            // reportViewer1
            // 
            this.reportViewer1.Dock = DockStyle.Fill;
            this.reportViewer1.Location = new Point(0, 0);
            this.reportViewer1.Name = "reportViewer1";
            this.reportViewer1.Size = new Size(696, 371);
            this.reportViewer1.TabIndex = 0;
            this.reportViewer1.RenderingBegin += new CancelEventHandler(this.reportViewer1_RenderingBegin);
            this.reportViewer1.RenderingComplete += new RenderingCompleteEventHandler(this.reportViewer1_RenderingComplete);
            // 
            // panelSummary
            // 
            this.panelSummary.Controls.Add(this.dgSummaryRaw);
            this.panelSummary.Controls.Add(this.dgSummaryAvg);
            this.panelSummary.Controls.Add(this.label3);
            this.panelSummary.Dock = DockStyle.Bottom;
            this.panelSummary.Location = new Point(0, 371);
            this.panelSummary.Name = "panelSummary";
            this.panelSummary.Size = new Size(696, 260);
            this.panelSummary.TabIndex = 1;
            this.panelSummary.Visible = false;
            this.label3.Dock = DockStyle.Top;
            this.label3.Name = "label3";
            this.label3.Size = new Size(696, 24);
            this.label3.TextAlign = ContentAlignment.MiddleCenter;
            this.dgSummaryAvg.AllowUserToAddRows = false;
            this.dgSummaryAvg.Dock = DockStyle.Top;
            this.dgSummaryAvg.Location = new Point(0, 24);
            this.dgSummaryAvg.Name = "dgSummaryAvg";
            this.dgSummaryAvg.ReadOnly = true;
            this.dgSummaryAvg.Size = new Size(696, 110);
            this.dgSummaryAvg.TabIndex = 0;
            this.dgSummaryRaw.AllowUserToAddRows = false;
            this.dgSummaryRaw.Dock = DockStyle.Fill;
            this.dgSummaryRaw.Location = new Point(0, 134);
            this.dgSummaryRaw.Name = "dgSummaryRaw";
            this.dgSummaryRaw.ReadOnly = true;
            this.dgSummaryRaw.Size = new Size(696, 126);
            this.dgSummaryRaw.TabIndex = 1;
            // 
            // workers, serial port, timers
            // 
            this.backgroundWorker1.DoWork += new DoWorkEventHandler(this.backgroundWorker1_DoWork);
            this.backgroundWorker1.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backgroundWorker1_RunWorkerCompleted);
            this.backWorkInsertData.DoWork += new DoWorkEventHandler(this.backWorkInsertData_DoWork);
            this.backWorkInsertData.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backWorkInsertData_RunWorkerCompleted);
            this.backWorkRecordBuf.DoWork += new DoWorkEventHandler(this.backWorkRecordBuf_DoWork);
            this.backWorkRecordBuf.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backWorkRecordBuf_RunWorkerCompleted);
            this.backWorkerInsertDataUSB.DoWork += new DoWorkEventHandler(this.backWorkerInsertDataUSB_DoWork);
            this.backWorkerInsertDataUSB.RunWorkerCompleted += new RunWorkerCompletedEventHandler(this.backWorkerInsertDataUSB_RunWorkerCompleted);
            this.serialPort1.DataReceived += new SerialDataReceivedEventHandler(this.serialPort1_DataReceived);
            this.timer1.Tick += new EventHandler(this.timer1_Tick);
            this.timerEnumBluetooth.Tick += new EventHandler(this.timerEnumBluetooth_Tick);
            // 
            // image lists: blank placeholders (meter photos by index, user photo)
            // 
            this.imageDevices.ImageSize = new Size(48, 48);
            for (int i = 0; i < 28; i++)
                this.imageDevices.Images.Add(new Bitmap(48, 48));
            this.imageDeviceV2.ImageSize = new Size(48, 48);
            for (int i = 0; i < 5; i++)
                this.imageDeviceV2.Images.Add(new Bitmap(48, 48));
            this.imageUsers.ImageSize = new Size(48, 48);
            this.imageUsers.Images.Add(new Bitmap(48, 48));
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1000, 680);
            this.Controls.Add(this.splitContainer1);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "Form1";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Report1";
            this.FormClosing += new FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new EventHandler(this.Form1_Load);
            this.SizeChanged += new EventHandler(this.Form1_SizeChanged);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.splitContainer1.Panel1.ResumeLayout(false);
            this.splitContainer1.Panel1.PerformLayout();
            this.splitContainer1.Panel2.ResumeLayout(false);
            ((ISupportInitialize)(this.splitContainer1)).EndInit();
            this.splitContainer1.ResumeLayout(false);
            ((ISupportInitialize)(this.picUser)).EndInit();
            ((ISupportInitialize)(this.dg1)).EndInit();
            this.panelView.ResumeLayout(false);
            this.panelSummary.ResumeLayout(false);
            ((ISupportInitialize)(this.dgSummaryAvg)).EndInit();
            ((ISupportInitialize)(this.dgSummaryRaw)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
