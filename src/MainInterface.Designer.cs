using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using System.Reflection;
using System.IO.Ports;
using System.IO;

namespace WindowsApplication1
{
    public partial class MainInterface : Form
    {
        private void InitializeComponent()
        {
            System.Windows.Forms.TreeNode treeNode1 = new System.Windows.Forms.TreeNode("Flash");
            this.TextBox = new System.Windows.Forms.TextBox();
            this.saveFileDialog1 = new System.Windows.Forms.SaveFileDialog();
            this.openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            this.menuStrip1 = new System.Windows.Forms.MenuStrip();
            this.toolStripMenuItem3 = new System.Windows.Forms.ToolStripMenuItem();
            this.NewCallaviaItem = new System.Windows.Forms.ToolStripMenuItem();
            this.OpenCallaviaItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SaveCallaviaItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CloseCallaviaItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.ExitItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.ConnectionWizard = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.OpenPortItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ClosePortItem = new System.Windows.Forms.ToolStripMenuItem();
            this.PortNameCombo = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.TestItem = new System.Windows.Forms.ToolStripMenuItem();
            this.DownloadItem = new System.Windows.Forms.ToolStripMenuItem();
            this.UploadItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.PCModeOffItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ExpScanItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StopItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripMenuItem5 = new System.Windows.Forms.ToolStripMenuItem();
            this.HelpItem = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.AboutItem = new System.Windows.Forms.ToolStripMenuItem();
            this.GlobalSplit = new System.Windows.Forms.SplitContainer();
            this.TVSplit = new System.Windows.Forms.SplitContainer();
            this.TV = new System.Windows.Forms.TreeView();
            this.DGVSplit = new System.Windows.Forms.SplitContainer();
            this.LogSplit = new System.Windows.Forms.SplitContainer();
            this.HexViewCheckBox = new System.Windows.Forms.CheckBox();
            this.ClearBtn = new System.Windows.Forms.Button();
            this.menuStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.GlobalSplit)).BeginInit();
            this.GlobalSplit.Panel1.SuspendLayout();
            this.GlobalSplit.Panel2.SuspendLayout();
            this.GlobalSplit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.TVSplit)).BeginInit();
            this.TVSplit.Panel1.SuspendLayout();
            this.TVSplit.Panel2.SuspendLayout();
            this.TVSplit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.DGVSplit)).BeginInit();
            this.DGVSplit.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogSplit)).BeginInit();
            this.LogSplit.Panel1.SuspendLayout();
            this.LogSplit.Panel2.SuspendLayout();
            this.LogSplit.SuspendLayout();
            this.SuspendLayout();
            // 
            // TextBox
            // 
            this.TextBox.BackColor = System.Drawing.SystemColors.ControlLightLight;
            this.TextBox.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TextBox.Font = new System.Drawing.Font("Lucida Console", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
            this.TextBox.Location = new System.Drawing.Point(0, 0);
            this.TextBox.Multiline = true;
            this.TextBox.Name = "TextBox";
            this.TextBox.ReadOnly = true;
            this.TextBox.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.TextBox.Size = new System.Drawing.Size(772, 106);
            this.TextBox.TabIndex = 8;
            // 
            // saveFileDialog1
            // 
            this.saveFileDialog1.FileName = "callavia.bin";
            // 
            // openFileDialog1
            // 
            this.openFileDialog1.FileName = "callavia.bin";
            // 
            // menuStrip1
            // 
            this.menuStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.toolStripMenuItem3,
            this.toolStripMenuItem1,
            this.toolStripMenuItem5});
            this.menuStrip1.Location = new System.Drawing.Point(0, 0);
            this.menuStrip1.Name = "menuStrip1";
            this.menuStrip1.Size = new System.Drawing.Size(772, 24);
            this.menuStrip1.TabIndex = 39;
            this.menuStrip1.Text = "menuStrip1";
            this.menuStrip1.MenuActivate += new global::System.EventHandler(this.menuStrip1_MenuActivate);
            // 
            // toolStripMenuItem3
            // 
            this.toolStripMenuItem3.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.NewCallaviaItem,
            this.OpenCallaviaItem,
            this.SaveCallaviaItem,
            this.CloseCallaviaItem,
            this.toolStripSeparator7,
            this.ExitItem});
            this.toolStripMenuItem3.Name = "toolStripMenuItem3";
            this.toolStripMenuItem3.Size = new System.Drawing.Size(34, 20);
            this.toolStripMenuItem3.Text = "Plik";
            // 
            // NewCallaviaItem
            // 
            this.NewCallaviaItem.Image = GlobalResources.MnNew;
            this.NewCallaviaItem.Name = "NewCallaviaItem";
            this.NewCallaviaItem.Size = new System.Drawing.Size(121, 22);
            this.NewCallaviaItem.Text = "Nowy";
            this.NewCallaviaItem.Click += new global::System.EventHandler(this.NewCallaviaItem_Click);
            // 
            // OpenCallaviaItem
            // 
            this.OpenCallaviaItem.Image = GlobalResources.MnOpen;
            this.OpenCallaviaItem.Name = "OpenCallaviaItem";
            this.OpenCallaviaItem.Size = new System.Drawing.Size(121, 22);
            this.OpenCallaviaItem.Text = "Otwórz";
            this.OpenCallaviaItem.Click += new System.EventHandler(this.OpenCallaviaItem_Click);
            // 
            // SaveCallaviaItem
            // 
            this.SaveCallaviaItem.Enabled = false;
            this.SaveCallaviaItem.Image = GlobalResources.MnSave;
            this.SaveCallaviaItem.Name = "SaveCallaviaItem";
            this.SaveCallaviaItem.Size = new System.Drawing.Size(121, 22);
            this.SaveCallaviaItem.Text = "Zapisz";
            this.SaveCallaviaItem.Click += new global::System.EventHandler(this.SaveCallaviaItem_Click);
            // 
            // CloseCallaviaItem
            // 
            this.CloseCallaviaItem.Enabled = false;
            this.CloseCallaviaItem.Name = "CloseCallaviaItem";
            this.CloseCallaviaItem.Size = new System.Drawing.Size(121, 22);
            this.CloseCallaviaItem.Text = "Zamknij";
            this.CloseCallaviaItem.Visible = false;
            this.CloseCallaviaItem.Click += new global::System.EventHandler(this.CloseCallaviaItem_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(118, 6);
            // 
            // ExitItem
            // 
            this.ExitItem.Name = "ExitItem";
            this.ExitItem.Size = new System.Drawing.Size(121, 22);
            this.ExitItem.Text = "Wyjdź";
            this.ExitItem.Click += new System.EventHandler(this.ExitItem_Click);
            // 
            // toolStripMenuItem1
            // 
            this.toolStripMenuItem1.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.ConnectionWizard,
            this.toolStripSeparator4,
            this.OpenPortItem,
            this.ClosePortItem,
            this.PortNameCombo,
            this.toolStripSeparator1,
            this.TestItem,
            this.DownloadItem,
            this.UploadItem,
            this.toolStripSeparator3,
            this.PCModeOffItem,
            this.ExpScanItem,
            this.StopItem});
            this.toolStripMenuItem1.Name = "toolStripMenuItem1";
            this.toolStripMenuItem1.Size = new System.Drawing.Size(70, 20);
            this.toolStripMenuItem1.Text = "Połączenie";
            // 
            // ConnectionWizard
            // 
            this.ConnectionWizard.Name = "ConnectionWizard";
            this.ConnectionWizard.Size = new System.Drawing.Size(253, 22);
            this.ConnectionWizard.Text = "Kreator połączenia";
            this.ConnectionWizard.Click += new global::System.EventHandler(this.ConnectionWizard_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(250, 6);
            // 
            // OpenPortItem
            // 
            this.OpenPortItem.Image = GlobalResources.MnPortOpen;
            this.OpenPortItem.Name = "OpenPortItem";
            this.OpenPortItem.Size = new System.Drawing.Size(253, 22);
            this.OpenPortItem.Text = "Otwórz Port Szeregowy";
            this.OpenPortItem.Click += new System.EventHandler(this.OpenPortItem_Click);
            // 
            // ClosePortItem
            // 
            this.ClosePortItem.Image = GlobalResources.MnPortClose;
            this.ClosePortItem.Name = "ClosePortItem";
            this.ClosePortItem.Size = new System.Drawing.Size(253, 22);
            this.ClosePortItem.Text = "Zamknij Port Szeregowy";
            this.ClosePortItem.Visible = false;
            this.ClosePortItem.Click += new System.EventHandler(this.ClosePortItem_Click);
            // 
            // PortNameCombo
            // 
            this.PortNameCombo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.PortNameCombo.Name = "PortNameCombo";
            this.PortNameCombo.Size = new System.Drawing.Size(75, 21);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(250, 6);
            // 
            // TestItem
            // 
            this.TestItem.Enabled = false;
            this.TestItem.Name = "TestItem";
            this.TestItem.Size = new System.Drawing.Size(253, 22);
            this.TestItem.Text = "Test Połączenia";
            this.TestItem.Click += new System.EventHandler(this.TestItem_Click);
            // 
            // DownloadItem
            // 
            this.DownloadItem.Enabled = false;
            this.DownloadItem.Image = GlobalResources.MnDownload;
            this.DownloadItem.Name = "DownloadItem";
            this.DownloadItem.Size = new System.Drawing.Size(253, 22);
            this.DownloadItem.Text = "Pobierz Ustawienia";
            this.DownloadItem.Click += new System.EventHandler(this.DownloadItem_Click);
            // 
            // UploadItem
            // 
            this.UploadItem.Enabled = false;
            this.UploadItem.Image = GlobalResources.MnUpload;
            this.UploadItem.Name = "UploadItem";
            this.UploadItem.Size = new System.Drawing.Size(253, 22);
            this.UploadItem.Text = "Wyślij Ustawienia";
            this.UploadItem.Click += new System.EventHandler(this.UploadItem_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(250, 6);
            // 
            // PCModeOffItem
            // 
            this.PCModeOffItem.Enabled = false;
            this.PCModeOffItem.Name = "PCModeOffItem";
            this.PCModeOffItem.Size = new System.Drawing.Size(253, 22);
            this.PCModeOffItem.Text = "Wyłącz tryb komunikacji na centrali";
            this.PCModeOffItem.Click += new System.EventHandler(this.PCModeOffItem_Click);
            // 
            // ExpScanItem
            // 
            this.ExpScanItem.Name = "ExpScanItem";
            this.ExpScanItem.Size = new System.Drawing.Size(253, 22);
            this.ExpScanItem.Text = "Wyszukaj karty rozszerzeń";
            this.ExpScanItem.Click += new System.EventHandler(this.ExpScanItem_Click);
            // 
            // StopItem
            // 
            this.StopItem.Enabled = false;
            this.StopItem.Name = "StopItem";
            this.StopItem.Size = new System.Drawing.Size(253, 22);
            this.StopItem.Text = "Zatrzymaj";
            this.StopItem.Visible = false;
            this.StopItem.Click += new System.EventHandler(this.StopItem_Click);
            // 
            // toolStripMenuItem5
            // 
            this.toolStripMenuItem5.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.HelpItem,
            this.toolStripSeparator2,
            this.AboutItem});
            this.toolStripMenuItem5.Name = "toolStripMenuItem5";
            this.toolStripMenuItem5.Size = new System.Drawing.Size(50, 20);
            this.toolStripMenuItem5.Text = "Pomoc";
            // 
            // HelpItem
            // 
            this.HelpItem.Image = GlobalResources.MnHelp;
            this.HelpItem.Name = "HelpItem";
            this.HelpItem.Size = new System.Drawing.Size(116, 22);
            this.HelpItem.Text = "Pomoc";
            this.HelpItem.Click += new System.EventHandler(this.HelpItem_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(113, 6);
            // 
            // AboutItem
            // 
            this.AboutItem.Image = GlobalResources.MnAbout;
            this.AboutItem.Name = "AboutItem";
            this.AboutItem.Size = new System.Drawing.Size(116, 22);
            this.AboutItem.Text = "O nas";
            this.AboutItem.Click += new System.EventHandler(this.AboutItem_Click);
            // 
            // GlobalSplit
            // 
            this.GlobalSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.GlobalSplit.Location = new System.Drawing.Point(0, 24);
            this.GlobalSplit.Name = "GlobalSplit";
            this.GlobalSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // GlobalSplit.Panel1
            // 
            this.GlobalSplit.Panel1.Controls.Add(this.TVSplit);
            // 
            // GlobalSplit.Panel2
            // 
            this.GlobalSplit.Panel2.Controls.Add(this.LogSplit);
            this.GlobalSplit.Size = new System.Drawing.Size(772, 528);
            this.GlobalSplit.SplitterDistance = 390;
            this.GlobalSplit.SplitterWidth = 6;
            this.GlobalSplit.TabIndex = 42;
            // 
            // TVSplit
            // 
            this.TVSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TVSplit.Location = new System.Drawing.Point(0, 0);
            this.TVSplit.Name = "TVSplit";
            // 
            // TVSplit.Panel1
            // 
            this.TVSplit.Panel1.Controls.Add(this.TV);
            // 
            // TVSplit.Panel2
            // 
            this.TVSplit.Panel2.Controls.Add(this.DGVSplit);
            this.TVSplit.Size = new System.Drawing.Size(772, 390);
            this.TVSplit.SplitterDistance = 157;
            this.TVSplit.SplitterWidth = 6;
            this.TVSplit.TabIndex = 42;
            this.TVSplit.Visible = false;
            // 
            // TV
            // 
            this.TV.Dock = System.Windows.Forms.DockStyle.Fill;
            this.TV.HideSelection = false;
            this.TV.Location = new System.Drawing.Point(0, 0);
            this.TV.Name = "TV";
            treeNode1.Name = "Flash";
            treeNode1.Tag = "";
            treeNode1.Text = "Flash";
            this.TV.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
            treeNode1});
            this.TV.Size = new System.Drawing.Size(157, 390);
            this.TV.TabIndex = 26;
            this.TV.Visible = false;
            this.TV.BeforeSelect += new global::System.Windows.Forms.TreeViewCancelEventHandler(this.TV_BeforeSelect);
            // 
            // DGVSplit
            // 
            this.DGVSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.DGVSplit.Location = new System.Drawing.Point(0, 0);
            this.DGVSplit.Name = "DGVSplit";
            this.DGVSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.DGVSplit.Size = new System.Drawing.Size(609, 390);
            this.DGVSplit.SplitterDistance = 239;
            this.DGVSplit.SplitterWidth = 6;
            this.DGVSplit.TabIndex = 40;
            // 
            // LogSplit
            // 
            this.LogSplit.Dock = System.Windows.Forms.DockStyle.Fill;
            this.LogSplit.FixedPanel = System.Windows.Forms.FixedPanel.Panel1;
            this.LogSplit.IsSplitterFixed = true;
            this.LogSplit.Location = new System.Drawing.Point(0, 0);
            this.LogSplit.Name = "LogSplit";
            this.LogSplit.Orientation = System.Windows.Forms.Orientation.Horizontal;
            // 
            // LogSplit.Panel1
            // 
            this.LogSplit.Panel1.Controls.Add(this.HexViewCheckBox);
            this.LogSplit.Panel1.Controls.Add(this.ClearBtn);
            // 
            // LogSplit.Panel2
            // 
            this.LogSplit.Panel2.Controls.Add(this.TextBox);
            this.LogSplit.Size = new System.Drawing.Size(772, 132);
            this.LogSplit.SplitterDistance = 25;
            this.LogSplit.SplitterWidth = 1;
            this.LogSplit.TabIndex = 11;
            // 
            // HexViewCheckBox
            // 
            this.HexViewCheckBox.AutoSize = true;
            this.HexViewCheckBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.HexViewCheckBox.Location = new System.Drawing.Point(81, 3);
            this.HexViewCheckBox.Name = "HexViewCheckBox";
            this.HexViewCheckBox.Size = new System.Drawing.Size(109, 18);
            this.HexViewCheckBox.TabIndex = 12;
            this.HexViewCheckBox.Text = "Podgląd Binarny";
            this.HexViewCheckBox.UseVisualStyleBackColor = true;
            this.HexViewCheckBox.CheckedChanged += new global::System.EventHandler(this.HexViewCheckBox_CheckedChanged);
            // 
            // ClearBtn
            // 
            this.ClearBtn.Location = new System.Drawing.Point(0, 0);
            this.ClearBtn.Name = "ClearBtn";
            this.ClearBtn.Size = new System.Drawing.Size(75, 23);
            this.ClearBtn.TabIndex = 11;
            this.ClearBtn.Text = "Wyczyść";
            this.ClearBtn.UseVisualStyleBackColor = true;
            this.ClearBtn.Click += new global::System.EventHandler(this.ClearBtn_Click);
            // 
            // MainInterface
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(772, 552);
            this.Controls.Add(this.GlobalSplit);
            this.Controls.Add(this.menuStrip1);
            this.MainMenuStrip = this.menuStrip1;
            this.Name = "MainInterface";
            this.Text = "CallaviaEditor";
            this.FormClosing += new global::System.Windows.Forms.FormClosingEventHandler(this.FlashEditorClosing);
            this.Load += new System.EventHandler(this.FlashEditor_Load);
            this.menuStrip1.ResumeLayout(false);
            this.menuStrip1.PerformLayout();
            this.GlobalSplit.Panel1.ResumeLayout(false);
            this.GlobalSplit.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.GlobalSplit)).EndInit();
            this.GlobalSplit.ResumeLayout(false);
            this.TVSplit.Panel1.ResumeLayout(false);
            this.TVSplit.Panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.TVSplit)).EndInit();
            this.TVSplit.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.DGVSplit)).EndInit();
            this.DGVSplit.ResumeLayout(false);
            this.LogSplit.Panel1.ResumeLayout(false);
            this.LogSplit.Panel1.PerformLayout();
            this.LogSplit.Panel2.ResumeLayout(false);
            this.LogSplit.Panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.LogSplit)).EndInit();
            this.LogSplit.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #region Description
        void TV_BeforeSelect(object sender, TreeViewCancelEventArgs e)
        {
            if (TV.SelectedNode != null)
            {
                int VarNumber, Pointer;
                if (e.Node.Level == 0)
                {
                    RichTextBox rtb = (RichTextBox)FindPanel("Description").Controls[0];
                    rtb.Text = SectionDescriptions.GetDescription(e.Node.Name);
                    ShowOnlyThisPanel(Panels, "Description");
                    return;
                }
                else if (TV.SelectedNode.Name == "Exp")
                {
                    FillExpanderOutputs();
                    ExpTukanTokens.Clear();
                    DataGridView Expdgv = FindGrid("Exp");
                    for (int x = 0; x < Expdgv.Rows.Count; x++)
                    {
                        VarNumber = VarToI("Exp", "Typ");
                        Pointer = Variables[VarNumber].SectionPtr + x * Variables[VarNumber].SectionSize;
                        if (Flash[Pointer] == 12)
                        {
                            if (!ExpTukanTokens.ContainsKey((int)BitConverter.ToUInt32(Flash, Pointer + ExpTUKAN.NetAddrOffset)))
                                ExpTukanTokens.Add((int)BitConverter.ToUInt32(Flash, Pointer + ExpTUKAN.NetAddrOffset), BytesToIPString(ByteRead(Flash, Pointer + ExpTUKAN.NetAddrOffset, ExpTUKAN.NetAddrSize)));                            
                        }
                    }
                    FillComboColumnItems((DataGridViewComboBoxColumn)FindGrid("Tukans").Columns[5], new List<string> (ExpTukanTokens.Values), new List<int> (ExpTukanTokens.Keys), false, true);
                    PopulateVariable(VarToI("Tukans", "Adres sieci"));
                }
                else if (TV.SelectedNode.Name == "Tukans")
                {
                    FillTukansOutputs();
                }
            }
            ExpOutputs.Panel.Visible = false;
            foreach (Panel panel in Panels)
                if (panel.Name == e.Node.Name)
                {
                    if (panel.Name == "Partitions")
                    {
                        FillComboColumnItemsWithSchemas();
                        PopulateVariable(VarToI("Partitions", "Schemat"));
                        HideExtraTab(null, EventArgs.Empty);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    else if (panel.Name == "Remote")
                    {
                        PopulateFlowSection(Remote, 0);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    else if (panel.Name == "Sensors")
                    {
                        FillComboColumnItemsWithSensorExpanders();
                        PopulateVariable(VarToI("Sensors", "Ekspander"));
                        HideExtraTab(null, EventArgs.Empty);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    else if (panel.Name == "Schedule")
                    {
                        PopulateFlowSection(Schedule, 0);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                        ShowOnlyThisPanel(ExtraPanels, "Schedule");
                        ShowExtraTab(null, EventArgs.Empty);
                    }
                    else if (panel.Name == "Groups")
                    {
                        PopulateGroupsWeWy();
                        HideExtraTab(null, EventArgs.Empty);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    else if (panel.Name == "Logic")
                    {
                        PopulateLogicFunctionNumbers();
                        HideExtraTab(null, EventArgs.Empty);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    else if (panel.Name == "Sequence")
                    {
                        PopulateSequenceFunctionNumbers();
                        HideExtraTab(null, EventArgs.Empty);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    else if (panel.Name == "ComplexState")
                    {
                        PopulateComplexStateFunctionNumbers();
                        HideExtraTab(null, EventArgs.Empty);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    else if (panel.Name.Equals("Outputs"))
                    {
                        PopulateOutputs();
                        panel.Controls.Clear();
                        panel.Controls.Add(ExpOutputs.Panel);
                        ExpOutputs.Panel.Visible = true;
                        HideExtraTab(null, EventArgs.Empty);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    else
                    {
                        HideExtraTab(null, EventArgs.Empty);
                        ShowOnlyThisPanel(Panels, e.Node.Name);
                    }
                    return;
                }

            RichTextBox rtbO = (RichTextBox)FindPanel("Description").Controls[0];
            rtbO.Text = SectionDescriptions.GetDescription(e.Node.Name);
            ShowOnlyThisPanel(Panels, "Description");
        }

        void HideExtraTab(object sender, EventArgs e)
        {
            try
            {
                if (((DataGridView)sender).Name.ToString() != "AlarmExtra")
                {
                    Clock.Interval = 1;
                    Clock.Elapsed -= HideExtraTabWithDelay;
                    Clock.Elapsed += HideExtraTabWithDelay;
                    Clock.Start();
                }
            }
            catch
            {
                Clock.Interval = 1;
                Clock.Elapsed -= HideExtraTabWithDelay;
                Clock.Elapsed += HideExtraTabWithDelay;
                Clock.Start();                
            }
        }

        private void HideExtraTabWithDelay(object sender, System.Timers.ElapsedEventArgs e)
        {
            Clock.Stop();
            if (this.DGVSplit.InvokeRequired)
            {
                SetClockCallback ClockC = new SetClockCallback(HideExtraTabWithDelay);
                this.Invoke(ClockC, new object[] { sender, e });
            }
            else
            {
                Clock.Elapsed -= HideExtraTabWithDelay;
                DGVSplit.Panel2.Hide();
            }
        }

        void ShowExtraTab(object sender, EventArgs e)
        {
            Clock.Stop();
            Clock.Elapsed -= HideExtraTabWithDelay;
            DGVSplit.Panel2.Show();
        }
        #endregion



        void InitializeGrids()
        {
            InitializeCell();
            Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("WindowsApplication1.Resources.FlashMap.xml");
            FlashMap.Load(s);
            for (int i = 0; i < FlashMap["FlashMap"].ChildNodes.Count; i++)
                AddGrid(FlashMap["FlashMap"].ChildNodes[i], i);
        }
    }
}
