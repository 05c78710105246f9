/*
 * Turns XML descriptions of a device's flash memory into editor UI and variable definitions.
 * AddGrid handles one layout node per call. Some node kinds only set up a description panel, a
 * tree group, a flow section or stored offsets. Every other kind also gets a numbered DataGridView
 * inside a panel of DGVSplit, and usually a node in the TV tree. InitializeVariables reads the
 * embedded Variables.xml resource and passes each entry to AddVariable, which builds a Variable
 * and looks up its section's Ptr and Size in FlashMap, so FlashMap must already be loaded.
 * PopulateOutputs copies two flash bytes into the output check boxes bit by bit.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Xml;
using System.IO;
using System.Reflection;

namespace WindowsApplication1
{
    public partial class MainInterface : Form
    {
        // Adding interface elements based on XML data.
        private void AddGrid(XmlNode Node, int i)
        {
            // Dispatches on the node's element name. The branches from Flash through SequenceTimes
            // stop after their own setup and create no grid. Only the final else branch, which
            // covers Schedule, GSM, LAN, TUKAN, Outputs and any unlisted name, goes on to build a
            // grid, and the i argument becomes that grid's TabIndex.
            if (Node.LocalName == "Flash")
            {
                // The Flash node gets a read-only rich text box in a hidden panel named
                // "Description" on the Panel1 side of DGVSplit. That panel is registered in Panels
                // alongside the grid panels built further down.
                Panel p = new Panel();
                p.Hide();
                p.Name = "Description";
                p.Dock = DockStyle.Fill;
                RichTextBox r = new RichTextBox();
                r.Dock = DockStyle.Fill;
                r.ReadOnly = true;
                r.BackColor = System.Drawing.SystemColors.Window;
                p.Controls.Add(r);
                DGVSplit.Panel1.Controls.Add(p);
                Panels.Add(p);
                // Sections and Descriptions are appended in pairs, so the same index finds a
                // section name and its text; the Group branch keeps the same pairing.
                SectionDescriptions.Sections.Add("Flash");
                SectionDescriptions.Descriptions.Add(Node["Description"].InnerText);
            }
            else if (Node.LocalName == "Group")
            {
                // A Group whose whole inner text is "Escape" closes the current group.
                // CurrentTreeNode becomes null, so grids that follow are attached directly under
                // the "Flash" root node.
                if (Node.InnerText == "Escape")
                {
                    CurrentTreeNode = null;
                }
                else
                {
                    // Any other Group opens a new tree node under the "Flash" root and makes it
                    // current. Later grid nodes are nested under it until the next Group or
                    // Escape, so this depends on nodes arriving in document order.
                    TreeNode tn = new TreeNode(Node["Text"].InnerText);
                    SectionDescriptions.Sections.Add(Node["Name"].InnerText);
                    SectionDescriptions.Descriptions.Add(Node["Description"].InnerText);
                    tn.Name = Node["Name"].InnerText;
                    TV.Nodes["Flash"].Nodes.Add(tn);
                    CurrentTreeNode = tn;
                    CurrentTreeNode.Expand();
                }
            }
            else if (Node.LocalName == "ProgramConstants")
            {
                // The stored offset is absolute: the listed offset is added to the section's Ptr.
                // For example, a Ptr of 256 and an InvalidUploadOffset of 4 give 260.
                Int32 ptr = ToInt(Node["Ptr"].InnerText);
                InvalidUploadOffset = ptr + ToInt(Node["InvalidUploadOffset"].InnerText);
            }
            else if (Node.LocalName == "History")
            {
                // History is handed whole to InitializeHistory and gets no grid of its own.
                InitializeHistory(Node);
            }
            else if (Node.LocalName == "AlarmStates")
            {
                // Flow sections are filled from the node, and their panel is placed in the extra
                // view; Remote is the only one of these that goes to the main view.
                InitializeFlowSection(AlarmStates, Node);
                AddFlowPanelToExtraView(AlarmStates.Panel, Node);
            }
            else if (Node.LocalName == "Remote")
            {
                InitializeFlowSection(Remote, Node);
                AddFlowPanelToMainView(Remote.Panel, Node);
            }
            else if (Node.LocalName == "ComplexStateConditions")
            {
                InitializeFlowSection(ComplexStateConditions, Node);
                AddFlowPanelToExtraView(ComplexStateConditions.Panel, Node);
            }
            else if (Node.LocalName == "LogicConditions")
            {
                InitializeFlowSection(LogicConditions, Node);
                AddFlowPanelToExtraView(LogicConditions.Panel, Node);
            }
            else if (Node.LocalName == "LogicActions")
            {
                InitializeFlowSection(LogicActions, Node);
                AddFlowPanelToExtraView(LogicActions.Panel, Node);
            }
            else if (Node.LocalName == "TukansIOsSettings")
            {
                // Reads the first 17 children of the node's last child, so that element is
                // expected to hold at least that many entries, each with an id element.
                for (int j = 0; j < 17 /* max 17 integrated wybranych */; j++)
                {
                // The FlowSection is added before the lookup, so TryGetValue on the same id finds
                // the section just added. The section is then initialized from the same child
                // node.
                TukansIOsSettings.Add(ToInt(Node.LastChild.ChildNodes[j]["id"].InnerText), new FlowSection());
                    FlowSection fs;
                    if(TukansIOsSettings.TryGetValue(ToInt(Node.LastChild.ChildNodes[j]["id"].InnerText), out fs))
                    {
                        // Uses the static initializer with the single child node as its source,
                        // rather than the whole TukansIOsSettings node.
                        InitializeStaticFlowSection(fs, Node.LastChild.ChildNodes[j]);
                        AddFlowPanelToExtraView(fs.Panel, Node.LastChild.ChildNodes[j]);
                    }
                }
                
            }
            else if (Node.LocalName == "SequenceActions")
            {
                InitializeFlowSection(SequenceActions, Node);
                AddFlowPanelToExtraView(SequenceActions.Panel, Node);
            }
            else if (Node.LocalName == "SequenceTimes")
            {
                InitializeFlowSection(SequenceTimes, Node);
                AddFlowPanelToExtraView(SequenceTimes.Panel, Node);
            }
            else
            {
                // These node kinds get their extra wiring first and then continue into the shared
                // grid construction below.
                if (Node.LocalName == "Schedule")
                {
                    InitializeFlowSection(Schedule, Node);
                    AddFlowPanelToExtraView(Schedule.Panel, Node);
                }
                else if (Node.LocalName == "GSM")
                {
                    // GSM fields use Ptr plus each listed offset as their flash address. For
                    // example, a Ptr of 512 and a PIN offset of 8 give a PINOffset of 520.
                    Int32 gsmptr = ToInt(Node["Ptr"].InnerText);
                    ExpGSM.ActiveOffset = gsmptr + ToInt(Node["Active"].InnerText);
                    ExpGSM.Active.CheckStateChanged += new EventHandler(GSMActiveChanged);
                    ExpGSM.PINOffset = gsmptr + ToInt(Node["PIN"].InnerText);
                    ExpGSM.PINSize = ToInt(Node["PINSize"].InnerText);
                    // The typing limit is one below the stored size, so a PINSize of 5 allows 4
                    // characters; APN, User and Pass follow the same rule.
                    ExpGSM.PIN.MaxLength = ExpGSM.PINSize - 1;
                    // Only the PIN box has a Validating check. All four GSM text boxes write back
                    // through UpdateFlashGSM once validated.
                    ExpGSM.PIN.Validating += new System.ComponentModel.CancelEventHandler(ValidateGSM);
                    ExpGSM.PIN.Validated += new EventHandler(UpdateFlashGSM);
                    ExpGSM.APNOffset = gsmptr + ToInt(Node["APN"].InnerText);
                    ExpGSM.APNSize = ToInt(Node["APNSize"].InnerText);
                    ExpGSM.APN.MaxLength = ExpGSM.APNSize - 1;
                    ExpGSM.APN.Validated += new EventHandler(UpdateFlashGSM);
                    ExpGSM.UserOffset = gsmptr + ToInt(Node["User"].InnerText);
                    ExpGSM.UserSize = ToInt(Node["UserSize"].InnerText);
                    ExpGSM.User.MaxLength = ExpGSM.UserSize - 1;
                    ExpGSM.User.Validated += new EventHandler(UpdateFlashGSM);
                    ExpGSM.PassOffset = gsmptr + ToInt(Node["Pass"].InnerText);
                    ExpGSM.PassSize = ToInt(Node["PassSize"].InnerText);
                    ExpGSM.Pass.MaxLength = ExpGSM.PassSize - 1;
                    ExpGSM.Pass.Validated += new EventHandler(UpdateFlashGSM);
                }
                else if (Node.LocalName == "LAN")
                {
                    // LAN uses the same Ptr-plus-offset scheme as GSM. Each of its three check
                    // boxes reports changes to a separate handler.
                    Int32 ptr = ToInt(Node["Ptr"].InnerText);
                    /* Active \/ */
                    ExpLAN.ActiveOffset = ptr + ToInt(Node["Active"].InnerText);
                    ExpLAN.Active.CheckStateChanged += new EventHandler(LANActiveChanged);
                    /* Secured \/ */
                    ExpLAN.SecuredOffset = ptr + ToInt(Node["Secured"].InnerText);
                    ExpLAN.Secured.CheckStateChanged += new EventHandler(LANSecuredChanged);
                    /* RSAd \/ */
                    ExpLAN.RSAdOffset = ptr + ToInt(Node["RSAd"].InnerText);
                    ExpLAN.RSAdSize = ToInt(Node["RSAdSize"].InnerText);
                    // Typing limits in this branch are fixed: 64 for the three RSA fields and 15
                    // for IP, Gateway and Mask, whatever the Size values read next to them.
                    ExpLAN.RSAd.MaxLength = 64;
                    ExpLAN.RSAd.Validated += new EventHandler(UpdateFlashLAN);
                    /* RSAe \/ */
                    ExpLAN.RSAeOffset = ptr + ToInt(Node["RSAe"].InnerText);
                    ExpLAN.RSAeSize = ToInt(Node["RSAeSize"].InnerText);
                    ExpLAN.RSAe.MaxLength = 64;
                    ExpLAN.RSAe.Validated += new EventHandler(UpdateFlashLAN);
                    /* RSAn \/ */
                    ExpLAN.RSAnOffset = ptr + ToInt(Node["RSAn"].InnerText);
                    ExpLAN.RSAnSize = ToInt(Node["RSAnSize"].InnerText);
                    ExpLAN.RSAn.MaxLength = 64;
                    ExpLAN.RSAn.Validated += new EventHandler(UpdateFlashLAN);
                    /* StaticIP \/ */
                    ExpLAN.StaticIPOffset = ptr + ToInt(Node["StaticIP"].InnerText);
                    ExpLAN.StaticIP.CheckStateChanged += new EventHandler(LANStaticIPChanged);
                    /* IP \/ */
                    ExpLAN.IPOffset = ptr + ToInt(Node["IP"].InnerText);
                    ExpLAN.IPSize = ToInt(Node["IPSize"].InnerText);
                    ExpLAN.IP.MaxLength = 15;
                    ExpLAN.IP.Validated += new EventHandler(UpdateFlashLAN);
                    /* Gateway \/ */
                    ExpLAN.GatewayOffset = ptr + ToInt(Node["Gateway"].InnerText);
                    ExpLAN.GatewaySize = ToInt(Node["GatewaySize"].InnerText);
                    ExpLAN.Gateway.MaxLength = 15;
                    ExpLAN.Gateway.Validated += new EventHandler(UpdateFlashLAN);
                    /* Mask \/ */
                    ExpLAN.MaskOffset = ptr + ToInt(Node["Mask"].InnerText);
                    ExpLAN.MaskSize = ToInt(Node["MaskSize"].InnerText);
                    ExpLAN.Mask.MaxLength = 15;
                    ExpLAN.Mask.Validated += new EventHandler(UpdateFlashLAN);
                }
                else if (Node.LocalName == "TUKAN")
                {
                    // Unlike GSM and LAN, no Ptr is added to the TUKAN offsets. Ptr itself is
                    // stored as TUKANOffset, and NetAddr and MalfTime keep the values as read.
                    ExpTUKAN.TUKANOffset = ToInt(Node["Ptr"].InnerText);
                    ExpTUKAN.TUKANSize = ToInt(Node["Size"].InnerText);
                    ExpTUKAN.NetAddrOffset = ToInt(Node["NetAddr"].InnerText);
                    ExpTUKAN.NetAddrSize = ToInt(Node["NetAddrSize"].InnerText);
                    ExpTUKAN.NetAddr.MaxLength = 15;
                    ExpTUKAN.NetAddr.Validated += new EventHandler(UpdateFlashTUKAN);
                    ExpTUKAN.MalfTimeOffset = ToInt(Node["MalfTime"].InnerText);
                    ExpTUKAN.MalfTimeSize = ToInt(Node["MalfTimeSize"].InnerText);
                    ExpTUKAN.MalfTime.MaxLength = 15;
                    ExpTUKAN.MalfTime.Validated += new EventHandler(UpdateFlashTUKAN);
                }
                else if (Node.LocalName == "Outputs")
                {
                    // Base address of the outputs section. out1offset and out2offset are each
                    // added to it to locate the two output bytes that PopulateOutputs reads.
                    Int32 ptr = ToInt(Node["Ptr"].InnerText);
                    /* out1 offset, schematic:
                    ================================
                    | tab1(out1op4)                |
                    | tab1(out1op3)                |
                    | tab1(out1op2)                |
                    | tab1(out1op1)                |
                    | tab2(out1op4)                |
                    | tab2(out1op3)                |
                    | tab2(out1op2)                |
                    | tab2(out1op1)                |
                    ================================
                     */
                    ExpOutputs.out1_offset = ptr + ToInt(Node["out1offset"].InnerText);
                    /* out2 offset, schematic:
                    ================================
                    | tab1(out2op4)                |
                    | tab1(out2op3)                |
                    | tab1(out2op2)                |
                    | tab1(out2op1)                |
                    | tab2(out2op4)                |
                    | tab2(out2op3)                |
                    | tab2(out2op2)                |
                    | tab2(out2op1)                |
                    ================================
                     */
                    ExpOutputs.out2_offset = ptr + ToInt(Node["out2offset"].InnerText);;
                    
                    /* output field internal IDs */
                    ExpOutputs.out1_op1 = ToInt(Node["out1op1"].InnerText);
                    // Each opN value is a bit number within its output byte. PopulateOutputs tests
                    // it as 1 << opN, so values from 0 to 7 address the bits of a byte.
                    ExpOutputs.out1_op2 = ToInt(Node["out1op2"].InnerText);
                    ExpOutputs.out1_op3 = ToInt(Node["out1op3"].InnerText);
                    ExpOutputs.out1_op4 = ToInt(Node["out1op4"].InnerText);
                    ExpOutputs.out2_op1 = ToInt(Node["out2op1"].InnerText);
                    ExpOutputs.out2_op2 = ToInt(Node["out2op2"].InnerText);
                    ExpOutputs.out2_op3 = ToInt(Node["out2op3"].InnerText);
                    ExpOutputs.out2_op4 = ToInt(Node["out2op4"].InnerText);

                    // All eight output check boxes report to the single OutputsChanged handler.
                    ExpOutputs.chb1_out1.CheckStateChanged += new EventHandler(OutputsChanged);
                    ExpOutputs.chb2_out1.CheckStateChanged += new EventHandler(OutputsChanged);
                    ExpOutputs.chb3_out1.CheckStateChanged += new EventHandler(OutputsChanged);
                    ExpOutputs.chb4_out1.CheckStateChanged += new EventHandler(OutputsChanged);
                    ExpOutputs.chb1_out2.CheckStateChanged += new EventHandler(OutputsChanged);
                    ExpOutputs.chb2_out2.CheckStateChanged += new EventHandler(OutputsChanged);
                    ExpOutputs.chb3_out2.CheckStateChanged += new EventHandler(OutputsChanged);
                    ExpOutputs.chb4_out2.CheckStateChanged += new EventHandler(OutputsChanged);
                }

                // Shared grid construction. Users cannot add, delete or resize rows or columns, so
                // the number of rows comes only from the node's Units value.
                DataGridView grid = new DataGridView();
                grid.AllowUserToAddRows = false;
                grid.AllowUserToDeleteRows = false;
                grid.AllowUserToResizeColumns = false;
                grid.AllowUserToResizeRows = false;
                grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
                grid.DefaultCellStyle = DefaultCallaviaCellStyle;
                // The grid takes the element's name. The handler choices below, the "Col" + name
                // column and the panel name are all derived from it.
                grid.Name = Node.LocalName;
                grid.RowHeadersVisible = false;
                grid.TabIndex = i;
                // Every grid checks edits through Validate and passes accepted cell values to
                // UpdateFlash.
                grid.CellValidated += new DataGridViewCellEventHandler(UpdateFlash);
                grid.CellValidating += new DataGridViewCellValidatingEventHandler(Validate);
                grid.Dock = DockStyle.Fill;
                Grids.Add(grid);
                
                // Focus and cell-entry handlers are chosen by grid name. GroupsExtra reacts to
                // focus, and the named grids react to entering a cell.
                if (grid.Name == "GroupsExtra")
                {
                    grid.GotFocus += new EventHandler(ShowExtraTab);
                }
                if (grid.Name == "Logic")
                {
                    grid.CellEnter += new DataGridViewCellEventHandler(LogicEnter);
                }
                if (grid.Name == "Alarm")
                {
                    grid.CellEnter += new DataGridViewCellEventHandler(AlarmEnter);
                }
                if (grid.Name == "Tukans")
                {
                    grid.CellEnter += new DataGridViewCellEventHandler(TukansIOSettingsEnter);
                }
                if (grid.Name == "ComplexState")
                {
                    grid.CellEnter += new DataGridViewCellEventHandler(ComplexStateEnter);
                }
                if (grid.Name == "Sequence")
                {
                    grid.CellEnter += new DataGridViewCellEventHandler(SequenceEnter);
                }
                // Schedule reacts on RowEnter, so its handler fires per row rather than per cell.
                if (Node.LocalName == "Schedule")
                {
                    grid.RowEnter += new DataGridViewCellEventHandler(ScheduleEnter);
                }

                // The first column holds 1-based row numbers. It is read-only, 30 pixels wide, and
                // cannot be sorted or resized.
                grid.Columns.Add("Col" + grid.Name, "Nr");
                grid.Columns["Col" + grid.Name].ReadOnly = true;
                grid.Columns["Col" + grid.Name].Width = 30;
                grid.Columns["Col" + grid.Name].SortMode = DataGridViewColumnSortMode.NotSortable;
                grid.Columns["Col" + grid.Name].Resizable = System.Windows.Forms.DataGridViewTriState.False;
                // RowCount must be set before the numbering loop. A Units value of 3 gives rows
                // labelled "1", "2" and "3", and 0 leaves the grid empty.
                grid.RowCount = ToInt(Node["Units"].InnerText);

                for (int j = 0; j < grid.RowCount; j++)
                    grid["Col" + grid.Name, j].Value = (j + 1).ToString();

                // Every grid except GroupsExtra, TelephoneLine and Battery gets an image button
                // column named "ColErase". Clicks on any cell's content go to FlashEraseRow.
                if (grid.Name != "GroupsExtra" && grid.Name != "TelephoneLine" && grid.Name != "Battery")
                {
                    DataGridViewImageButtonDeleteColumn btn = new DataGridViewImageButtonDeleteColumn();
                    btn.HeaderText = "Kasuj";
                    btn.Name = "ColErase";
                    btn.SortMode = DataGridViewColumnSortMode.NotSortable;
                    grid.Columns.Add(btn);
                    grid.CellContentClick += new DataGridViewCellEventHandler(FlashEraseRow);
                }

                // GroupsExtra is placed in a hidden panel on the Panel2 side of DGVSplit and
                // listed in ExtraGrids and ExtraPanels. It gets no tree node.
                if (grid.Name == "GroupsExtra")
                {
                    ExtraGrids.Add(grid);
                    Panel p = new Panel();
                    p.Dock = DockStyle.Fill;
                    p.Name = Node.LocalName;
                    p.Controls.Add(grid);
                    p.Hide();
                    DGVSplit.Panel2.Controls.Add(p);
                    ExtraPanels.Add(p);
                }
                else
                {
                    // Other grids go on the Panel1 side in a panel named after the element. The
                    // panel is added to Panels, the same list that holds the Flash description
                    // panel.
                    Panel p = new Panel();
                    p.Name = Node.LocalName;
                    p.Dock = DockStyle.Fill;
                    p.Controls.Add(grid);
                    DGVSplit.Panel1.Controls.Add(p);
                    Panels.Add(p);
                    // A Disable child, whatever its content, keeps the grid out of the tree while
                    // its panel is still created and registered.
                    if (Node["Disable"] == null)
                    {
                        TreeNode tn = new TreeNode(Node.LocalName);
                        tn.Name = Node.LocalName;
                        tn.Text = Node["Text"].InnerText;
                        // The tree node goes under the last opened Group, or under the "Flash"
                        // root if there is none or an Escape came after it.
                        if (CurrentTreeNode != null)
                            CurrentTreeNode.Nodes.Add(tn);
                        else
                            TV.Nodes["Flash"].Nodes.Add(tn);
                    }
                }

            }
        }

        /// <summary>
        /// Reads one byte per output and sets each check box from one bit of it. For example, with
        /// a byte of 5 and out1_op1 equal to 2, 5 &amp; (1 &lt;&lt; 2) is 4, so chb1_out1 is
        /// checked. Once AddGrid has wired OutputsChanged, a change to Checked here raises it.
        /// </summary>
        void PopulateOutputs()
        {
            // out1
            Byte mb = Flash[ExpOutputs.out1_offset];
            if ((mb & (1 << ExpOutputs.out1_op1)) != 0) ExpOutputs.chb1_out1.Checked = true; else ExpOutputs.chb1_out1.Checked = false;
            if ((mb & (1 << ExpOutputs.out1_op2)) != 0) ExpOutputs.chb2_out1.Checked = true; else ExpOutputs.chb2_out1.Checked = false;
            if ((mb & (1 << ExpOutputs.out1_op3)) != 0) ExpOutputs.chb3_out1.Checked = true; else ExpOutputs.chb3_out1.Checked = false;
            if ((mb & (1 << ExpOutputs.out1_op4)) != 0) ExpOutputs.chb4_out1.Checked = true; else ExpOutputs.chb4_out1.Checked = false;

            // out2
            Byte mc = Flash[ExpOutputs.out2_offset];
            if ((mc & (1 << ExpOutputs.out2_op1)) != 0) ExpOutputs.chb1_out2.Checked = true; else ExpOutputs.chb1_out2.Checked = false;
            if ((mc & (1 << ExpOutputs.out2_op2)) != 0) ExpOutputs.chb2_out2.Checked = true; else ExpOutputs.chb2_out2.Checked = false;
            if ((mc & (1 << ExpOutputs.out2_op3)) != 0) ExpOutputs.chb3_out2.Checked = true; else ExpOutputs.chb3_out2.Checked = false;
            if ((mc & (1 << ExpOutputs.out2_op4)) != 0) ExpOutputs.chb4_out2.Checked = true; else ExpOutputs.chb4_out2.Checked = false;
        }
        /// <summary>
        /// Loads the variable list from a resource embedded in the executing assembly. Each child
        /// of the root Variables element goes to AddVariable in document order.
        /// </summary>
        void InitializeVariables()
        {
            XmlDocument xml = new XmlDocument();
            Stream xmlfile = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("WindowsApplication1.Resources.Variables.xml");
            xml.Load(xmlfile);
            for (int i = 0; i < xml["Variables"].ChildNodes.Count; i++)
                AddVariable(xml["Variables"].ChildNodes[i]);
        }
        /// <summary>
        /// Builds one Variable from its XML node and stores it in Variables, or in the Logic
        /// fields, according to its Type.
        /// </summary>
        void AddVariable(XmlNode Node)
        {
            Variable v = new Variable();
            v.Section = Node["Section"].InnerText;
            // Section bounds come from FlashMap. A Section name with no matching element there
            // makes the indexer return null, so the ["Ptr"] lookup fails.
            v.SectionPtr = ToInt(FlashMap["FlashMap"][v.Section]["Ptr"].InnerText);
            v.SectionSize = ToInt(FlashMap["FlashMap"][v.Section]["Size"].InnerText);
            v.Name = Node["Name"].InnerText;
            v.Offset = ToInt(Node["Offset"].InnerText);
            v.Size = ToInt(Node["Size"].InnerText);
            v.Type = Node["Type"].InnerText;
            // Writes each variable's section, name and type to the console as it is read.
            Console.WriteLine(Node["Section"].InnerText);
            Console.WriteLine(Node["Name"].InnerText);
            Console.WriteLine(Node["Type"].InnerText);
            // ReadOnly is set by the mere presence of a ReadOnly child; that child's text is
            // ignored.
            foreach (XmlNode n in Node.ChildNodes)
            {
                if (n.LocalName == "ReadOnly")
                {
                    v.ReadOnly = true;
                    break;
                }
            }

            // Only the Alarm variable named "Stany" receives AlarmExtraIndex.
            if (v.Section == "Alarm" && v.Name == "Stany")
                v.ExtraIndex = AlarmExtraIndex;

            // Type selects how the rest of the node is read. A type not listed here is reported
            // through print, and the variable is not added to Variables.
            if (v.Type == "special")
            {
                Variables.Add(v);
            }
            else if (v.Type == "bitfield")
            {
                // Three Logic bitfields share prebuilt Field objects. Each child of the node's
                // Field element adds one entry to every parallel list of that Field: Headers,
                // Columns, FieldNames, BytePositions and BitPositions.
                if (v.Section == "Logic" && (v.Name == "Tryb" || v.Name == "Czas" || v.Name == "Tablica Prawdy"))
                {
                    Field field;
                    if (v.Name == "Tryb")
                        field = LogicModeField;
                    else if (v.Name == "Czas")
                        field = LogicTimeField;
                    else
                        field = LogicTruthTableField;

                    field.Var = v;
                    Int32 Cnt = Node["Field"].ChildNodes.Count;
                    for (int i = 0; i < Cnt; i++)
                    {
                        Boolean ComboBox = false;
                        Int32 CmbIndex = 0;
                        XmlNode FieldNode = Node["Field"].ChildNodes[i];
                        // An IndexInText child turns the field into numbered choices that start at
                        // its value; without it, the Bit texts are kept.
                        foreach (XmlNode N in FieldNode.ChildNodes)
                        {
                            if (N.LocalName == "IndexInText")
                            {
                                ComboBox = true;
                                CmbIndex = ToInt(N.InnerText);
                                break;
                            }
                        }
                        Int32 BitCnt = FieldNode["Bits"].ChildNodes.Count;
                        List<String> Fields = new List<String>();
                        List<Int32> BytePositions = new List<Int32>();
                        List<Int32> BitPositions = new List<Int32>();
                        for (int j = 0; j < BitCnt; j++)
                        {
                            XmlNode BitsNode = FieldNode["Bits"].ChildNodes[j];
                            // A Bit element adds one position. Any other element describes a run
                            // of Count positions that share one text.
                            if (BitsNode.LocalName == "Bit")
                            {
                                Fields.Add(BitsNode["Text"].InnerText);
                                BytePositions.Add(ToInt(BitsNode["BytePos"].InnerText));
                                BitPositions.Add(ToInt(BitsNode["BitPos"].InnerText));
                            }
                            else
                            {
                                Int32 BBytePos = ToInt(BitsNode["BytePos"].InnerText);
                                Int32 BBitPos = ToInt(BitsNode["BitPos"].InnerText);
                                // Each run step records the current byte and bit and then advances
                                // both by Operation's results. For example, with a start of byte
                                // 0, bit 0, Count 3 and steps of 0 and 1, the run yields (0,0),
                                // (0,1) and (0,2).
                                for (int k = 0; k < ToInt(BitsNode["Count"].InnerText); k++)
                                {
                                    Fields.Add(BitsNode["Text"].InnerText);
                                    BytePositions.Add(BBytePos);
                                    BitPositions.Add(BBitPos);
                                    BBytePos += Operation(BitsNode["Op"].InnerText, "Byte");
                                    BBitPos += Operation(BitsNode["Op"].InnerText, "Bit");
                                }
                            }
                        }
                        field.Headers.Add(FieldNode["Header"].InnerText);
                        field.Columns.Add(ToInt(FieldNode["Columns"].InnerText));
                        // Replaces the texts with consecutive numbers. A CmbIndex of 1 over three
                        // entries gives "1", "2" and "3", while the positions are unchanged.
                        if (ComboBox)
                        {
                            for (int j = 0; j < Fields.Count; j++)
                                Fields[j] = (j + CmbIndex).ToString();
                        }
                        field.FieldNames.Add(Fields);
                        field.BytePositions.Add(BytePositions);
                        field.BitPositions.Add(BitPositions);

                    }
                }
                else
                {
                    // Other bitfields only record ExtraSection and ExtraName, so both elements
                    // must be present in the node.
                    v.ExtraSection = Node["ExtraSection"].InnerText;
                    v.ExtraName = Node["ExtraName"].InnerText;
                }
                Variables.Add(v);
            }
            else if (v.Type == "string")
            {

                // For strings, a "default" Min is 0.
                if (Node["Min"].InnerText == "default")
                    v.Min = 0;
                else
                    v.Min = (uint)ToInt(Node["Min"].InnerText);

                // A "default" Max is Size minus one, so a Size of 16 gives 15.
                if (Node["Max"].InnerText == "default")
                    v.Max = (uint)v.Size - 1;
                else
                    v.Max = (uint)ToInt(Node["Max"].InnerText);

                // The Outputs variable "Nazwa" also collects a fixed list of names from its Names
                // element.
                if (v.Section == "Outputs" && v.Name == "Nazwa")
                {
                    for (int i = 0; i < Node["Names"].ChildNodes.Count; i++)
                        v.Texts.Add(Node["Names"].ChildNodes[i].InnerText);
                }
                Variables.Add(v);
            }
            else if (v.Type == "strict")
            {
                if (Node["Min"].InnerText == "default")
                    v.Min = 0;
                else
                    v.Min = (uint)ToInt(Node["Min"].InnerText);

                if (Node["Max"].InnerText == "default")
                    v.Max = (uint)v.Size - 1;
                else
                    v.Max = (uint)ToInt(Node["Max"].InnerText);

                // A strict variable keeps its Validator text as given; its bounds follow the same
                // "default" rules as strings.
                v.Validator = Node["Validator"].InnerText;

                Variables.Add(v);
            }
            else if (v.Type == "combo")
            {
                // The Schedule variable "Ilość Powtórzeń" gets generated choices before its XML
                // items: the values 0 to 253, each shown as its number, then 255 with its own
                // label.
                if (v.Section == "Schedule" && v.Name == "Ilość Powtórzeń")
                {
                    for (int i = 0; i < 254; i++)
                    {
                        v.Texts.Add(i.ToString());
                        v.Values.Add((uint)i);
                    }
                    v.Texts.Add("Nieskończoność");
                    v.Values.Add(255);
                }
                // XML items are appended after any generated choices, so indexes into Texts count
                // the generated entries first.
                for (int i = 0; i < Node["Items"].ChildNodes.Count; i++)
                {
                    v.Texts.Add(Node["Items"].ChildNodes[i]["Text"].InnerText);
                    // The Outputs variable "Nazwa" gets texts but no values, so its Texts and
                    // Values lists differ in length.
                    if(! (v.Section == "Outputs" && v.Name == "Nazwa")) v.Values.Add(ToUint(Node["Items"].ChildNodes[i]["Value"].InnerText));

                    // For the Exp variable "Typ", each item also fills Outs and two lists of state
                    // texts and values, one for conditions and one for actions. Those lists gain
                    // one entry per item in item order.
                    if (v.Section == "Exp" && v.Name == "Typ")
                    {
                        v.Outs.Add(ToInt(Node["Items"].ChildNodes[i]["Outs"].InnerText));
                        XmlNode xn, xn2;
                        xn = Node["Items"].ChildNodes[i]["Items"];
                        xn2 = Node["Items"].ChildNodes[i]["Items2"];

                        List<String> states4condText = new List<String>();
                        List<Int32> states4condValue = new List<Int32>();
                        for (int j = 0; j < xn.ChildNodes.Count; j++)
                        {
                            states4condText.Add(xn.ChildNodes[j]["Text"].InnerText);
                            states4condValue.Add(ToInt(xn.ChildNodes[j]["Value"].InnerText));
                        }
                        ExpStates4ConditionsTexts.Add(states4condText);
                        ExpStates4ConditionsValues.Add(states4condValue);


                        states4condText = new List<String>();
                        states4condValue = new List<Int32>();
                        for (int j = 0; j < xn2.ChildNodes.Count; j++)
                        {
                            states4condText.Add(xn2.ChildNodes[j]["Text"].InnerText);
                            states4condValue.Add(ToInt(xn2.ChildNodes[j]["Value"].InnerText));
                        }
                        ExpStates4ActionsTexts.Add(states4condText);
                        ExpStates4ActionsValues.Add(states4condValue);

                        XmlNode xn3;
                        xn3 = Node["Items"].ChildNodes[i]["ItemsOutsIDs"];
                        List<String> OutsIDs = new List<String>();
                        // A missing ItemsOutsIDs still adds an empty list, so
                        // ExpanderOutputs.OutsIDs keeps one entry per item.
                        if (xn3 != null)
                        {
                            for (int j = 0; j < xn3.ChildNodes.Count; j++)
                            {
                                OutsIDs.Add(xn3.ChildNodes[j].InnerText);
                            }
                        }
                        ExpanderOutputs.OutsIDs.Add(OutsIDs);

                        XmlNode xn4,xn5;

                        xn4 = Node["Items"].ChildNodes[i]["ItemsGroupCheckMode"];
                        xn5 = Node["Items"].ChildNodes[i]["ItemsGroupSetMode"];
                        // Mode lists are read only when both ItemsGroupCheckMode and
                        // ItemsGroupSetMode exist. Otherwise four empty lists are added, so every
                        // list keeps exactly one entry per item.
                        if (xn4 != null && xn5 != null)
                        {
                            List<String> groupCheckModeText = new List<String>();
                            List<Int32> groupCheckModeValue = new List<Int32>();
                            List<String> groupSetModeText = new List<String>();
                            List<Int32> groupSetModeValue = new List<Int32>();
                            
                            for (int j = 0; j < xn4.ChildNodes.Count; j++)
                            {
                                groupCheckModeText.Add(xn4.ChildNodes[j]["Text"].InnerText);
                                groupCheckModeValue.Add(ToInt(xn4.ChildNodes[j]["Value"].InnerText));
                            }
                            for (int j = 0; j < xn5.ChildNodes.Count; j++)
                            {
                                groupSetModeText.Add(xn5.ChildNodes[j]["Text"].InnerText);
                                groupSetModeValue.Add(ToInt(xn5.ChildNodes[j]["Value"].InnerText));
                            }

                            ExpanderOutputs.GroupCheckModeTexts.Add(groupCheckModeText);
                            ExpanderOutputs.GroupCheckModeValues.Add(groupCheckModeValue);
                            ExpanderOutputs.GroupSetModeTexts.Add(groupSetModeText);
                            ExpanderOutputs.GroupSetModeValues.Add(groupSetModeValue);
                        }
                        else
                        {
                            List<String> groupCheckModeText = new List<String>();
                            List<Int32> groupCheckModeValue = new List<Int32>();
                            List<String> groupSetModeText = new List<String>();
                            List<Int32> groupSetModeValue = new List<Int32>();

                            ExpanderOutputs.GroupCheckModeTexts.Add(groupCheckModeText);
                            ExpanderOutputs.GroupCheckModeValues.Add(groupCheckModeValue);
                            ExpanderOutputs.GroupSetModeTexts.Add(groupSetModeText);
                            ExpanderOutputs.GroupSetModeValues.Add(groupSetModeValue);
                        }
                    }
                    // The Tukans variable "Typ" is read the same way as the Exp variable "Typ",
                    // but into the Tukans state lists and TukansOutputs.
                    if (v.Section == "Tukans" && v.Name == "Typ")
                    {
                        v.Outs.Add(ToInt(Node["Items"].ChildNodes[i]["Outs"].InnerText));
                        XmlNode xn, xn2;
                        xn = Node["Items"].ChildNodes[i]["Items"];
                        xn2 = Node["Items"].ChildNodes[i]["Items2"];

                        List<String> states4condText = new List<String>();
                        List<Int32> states4condValue = new List<Int32>();
                        for (int j = 0; j < xn.ChildNodes.Count; j++)
                        {
                            states4condText.Add(xn.ChildNodes[j]["Text"].InnerText);
                            states4condValue.Add(ToInt(xn.ChildNodes[j]["Value"].InnerText));
                        }
                        TukansStates4ConditionsTexts.Add(states4condText);
                        TukansStates4ConditionsValues.Add(states4condValue);


                        states4condText = new List<String>();
                        states4condValue = new List<Int32>();
                        for (int j = 0; j < xn2.ChildNodes.Count; j++)
                        {
                            states4condText.Add(xn2.ChildNodes[j]["Text"].InnerText);
                            states4condValue.Add(ToInt(xn2.ChildNodes[j]["Value"].InnerText));
                        }
                        TukansStates4ActionsTexts.Add(states4condText);
                        TukansStates4ActionsValues.Add(states4condValue);

                        XmlNode xn3;
                        xn3 = Node["Items"].ChildNodes[i]["ItemsOutsIDs"];
                        List<String> OutsIDs = new List<String>();
                        if (xn3 != null)
                        {
                            for (int j = 0; j < xn3.ChildNodes.Count; j++)
                            {
                                OutsIDs.Add(xn3.ChildNodes[j].InnerText);
                            }
                        }
                        TukansOutputs.OutsIDs.Add(OutsIDs);

                        XmlNode xn4, xn5;

                        xn4 = Node["Items"].ChildNodes[i]["ItemsGroupCheckMode"];
                        xn5 = Node["Items"].ChildNodes[i]["ItemsGroupSetMode"];
                        if (xn4 != null && xn5 != null)
                        {
                            List<String> groupCheckModeText = new List<String>();
                            List<Int32> groupCheckModeValue = new List<Int32>();
                            List<String> groupSetModeText = new List<String>();
                            List<Int32> groupSetModeValue = new List<Int32>();

                            for (int j = 0; j < xn4.ChildNodes.Count; j++)
                            {
                                groupCheckModeText.Add(xn4.ChildNodes[j]["Text"].InnerText);
                                groupCheckModeValue.Add(ToInt(xn4.ChildNodes[j]["Value"].InnerText));
                            }
                            for (int j = 0; j < xn5.ChildNodes.Count; j++)
                            {
                                groupSetModeText.Add(xn5.ChildNodes[j]["Text"].InnerText);
                                groupSetModeValue.Add(ToInt(xn5.ChildNodes[j]["Value"].InnerText));
                            }

                            TukansOutputs.GroupCheckModeTexts.Add(groupCheckModeText);
                            TukansOutputs.GroupCheckModeValues.Add(groupCheckModeValue);
                            TukansOutputs.GroupSetModeTexts.Add(groupSetModeText);
                            TukansOutputs.GroupSetModeValues.Add(groupSetModeValue);
                        }
                        else
                        {
                            List<String> groupCheckModeText = new List<String>();
                            List<Int32> groupCheckModeValue = new List<Int32>();
                            List<String> groupSetModeText = new List<String>();
                            List<Int32> groupSetModeValue = new List<Int32>();

                            TukansOutputs.GroupCheckModeTexts.Add(groupCheckModeText);
                            TukansOutputs.GroupCheckModeValues.Add(groupCheckModeValue);
                            TukansOutputs.GroupSetModeTexts.Add(groupSetModeText);
                            TukansOutputs.GroupSetModeValues.Add(groupSetModeValue);
                        }
                    }
                }
                // A combo variable is added once, after all its items are processed.
                Variables.Add(v);
            }
            else if (v.Type == "uint")
            {
                // For uint, a "default" Min is 0; any other Min text is converted through ToInt
                // and cast to uint.
                if (Node["Min"].InnerText.ToString() == "default")
                    v.Min = 0;
                else
                    v.Min = (uint)ToInt(Node["Min"].InnerText);

                // A "default" Max is the largest value that fits in Size bytes below 4, computed
                // as (1 << Size*8) - 1. Size 1 gives 255 and Size 2 gives 65535. Size 4 is capped
                // at 2147483647, and any larger Size gives 0.
                if (Node["Max"].InnerText.ToString() == "default")
                    if (v.Size < 4)
                        v.Max = ((uint)1 << v.Size * 8) - 1;
                    else if (v.Size == 4)
                        v.Max = 2147483647;
                    else
                        v.Max = 0;
                else
                    v.Max = (uint)ToInt(Node["Max"].InnerText);

                Variables.Add(v);
            }
            else
            {
                // Reports the variable's name through print for a Type not handled above.
                print("Nie można dodać zmiennej " + v.Name + "\r\n");
            }
        }
    }
}
