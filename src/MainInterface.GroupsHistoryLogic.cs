/*
 * Keeps editor controls and an in-memory Flash byte image in step for three areas: network cards
 * and output groups, the event history, and the logic fields. Each editor handler works out an
 * address in Flash from a section pointer, a unit index and a record size, then writes bytes or
 * single bits there and calls printhex on the range it changed. The populate methods read the same
 * addresses back into grids, text and trees. The unit indexes unitexp, unitgroups and unitlogic
 * must point at the right record before any handler that uses them runs.
 */
using System;
using System.Xml;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Drawing;
using System.Timers;

namespace WindowsApplication1 {
    public partial class MainInterface : Form {
        /// <summary>
        /// Writes an edited card field into Flash. The address is the field offset plus the card
        /// block offset plus one card record per earlier unit. For example, with NetAddrOffset 0,
        /// TUKANOffset 100, TUKANSize 16 and unitexp 2, the address is 132.
        /// </summary>
        private void UpdateFlashTUKAN(object sender, EventArgs e) {
            TextBox TB = (TextBox)sender;
            string name = TB.Name;
            string text;
            int flashp, numbytes;
            switch (name) {
                case "NetAddr":
                    text = ExpTUKAN.NetAddr.Text;
                    flashp = ExpTUKAN.NetAddrOffset + ExpTUKAN.TUKANOffset + ExpTUKAN.TUKANSize * unitexp;
                    numbytes = ExpTUKAN.NetAddrSize;
                    break;
                case "MalfTime":
                    text = ExpTUKAN.MalfTime.Text;
                    flashp = ExpTUKAN.MalfTimeOffset + ExpTUKAN.TUKANOffset + ExpTUKAN.TUKANSize * unitexp;
                    numbytes = ExpTUKAN.MalfTimeSize;
                    break;
                default:
                    text = "";
                    flashp = ExpTUKAN.NetAddrOffset + ExpTUKAN.TUKANOffset + ExpTUKAN.TUKANSize * unitexp;
                    numbytes = ExpTUKAN.NetAddrSize;
                    // The default branch leaves text empty, so StringToByte gets an empty string
                    // and writes into the NetAddr slot.
                    println("Błąd funkcji UpdateFlashTUKAN");
                    break;
            }
            byte[] T;
            if (name == "NetAddr") {
                T = IPStringToBytes(text);
                // The parsed address is used as a key in ExpTukanTokens. If another card already
                // holds it, the text box is reloaded from the bytes still in Flash and the method
                // returns before anything is copied.
                if ((ExpTukanTokens.ContainsKey((int)BitConverter.ToUInt32(T, 0)))) {
                    ExpTUKAN.NetAddr.Text = BytesToIPString(ByteRead(Flash, ExpTUKAN.NetAddrOffset + ExpTUKAN.TUKANOffset + ExpTUKAN.TUKANSize * unitexp, ExpTUKAN.NetAddrSize));
                    println("Błąd: Zmiana adresu sieci nie powiodła się, ponieważ inna karta TUKAN ma już przydzielony taki adres. Spróbuj przydzielić inny wolny adres.");
                    return;
                }

            }
            else if (name == "MalfTime") {
                T = new byte[1];
                // Only one byte is stored, so the cast keeps the low 8 bits of the number. For
                // example, 300 becomes 44.
                T[0] = (byte)ToInt(text);
            }
            else {
                T = StringToByte(text, numbytes);
            }

            // Copies T.Length bytes. For a network address this is whatever IPStringToBytes
            // returned, while numbytes only sets the range that printhex shows.
            Buffer.BlockCopy(T, 0, Flash, flashp, T.Length);

            printhex(flashp, numbytes);
        }
        /// <summary>
        /// Adds a read-only summary column to the Groups grid and hooks GroupsEnter to its
        /// CellEnter event, which opens the per-group output editor.
        /// </summary>
        private void InitializeGroupsExtraGrid() {
            DataGridView Main = FindGrid("Groups");

            Main.Columns.Add("OutsColumn", "Wyjścia");
            Main.Columns["OutsColumn"].SortMode = DataGridViewColumnSortMode.NotSortable;
            Main.Columns["OutsColumn"].Resizable = DataGridViewTriState.False;
            // The width grows with the header text but never drops below 59. The 7-letter header
            // gives 10 + 42 = 52, so the minimum of 59 is used.
            Main.Columns["OutsColumn"].Width = Math.Max(10 + 6 * Main.Columns["OutsColumn"].HeaderText.Length, 59);
            Main.Columns["OutsColumn"].ReadOnly = true;
            Main.CellEnter += new DataGridViewCellEventHandler(GroupsEnter);
        }
        /// <summary>
        /// Marks all 32 output slots of the clicked group as empty by filling them with 255, the
        /// value PopulateGroupsWeWy counts as unused, and then shows the count as "0 / 32".
        /// </summary>
        private void GroupIOsClear(object sender, DataGridViewCellEventArgs e) {
            DataGridView DGV = (DataGridView)sender;
            DataGridView DGV2 = FindGrid("GroupsExtra");

            int ind1 = VarToI("Groups", "Nazwa");
            int ind2 = VarToI("GroupsExtra", "Wyjścia");
            // The slot table starts at a fixed 28 bytes into the group record.
            int flashptr = Variables[ind1].SectionPtr + e.RowIndex * Variables[ind1].SectionSize + 28;

            int max = 32;
            for (int i = 0; i < max; i++) {
                for (int j = 0; j < Variables[ind2].SectionSize; j++) {
                    Flash[flashptr + i * Variables[ind2].SectionSize + j] = 255;
                }
            }
            DGV["OutsColumn", e.RowIndex].Value = "0 / " + max;
        }

        /// <summary>
        /// Runs whenever a Groups cell is entered. Only column 7 on a row whose validity cell reads
        /// "Prawidłowa" opens the GroupsExtra panel; any other column hides it.
        /// </summary>
        private void GroupsEnter(object sender, DataGridViewCellEventArgs e) {
            DataGridView DGV = (DataGridView)sender;
            DataGridView DGV2 = FindGrid("GroupsExtra");
            if (e.ColumnIndex != 7) {
                FindExtraPanel("GroupsExtra").Hide();
                return;
            }

            // A row with no validity value yet is ignored, and the panel is left as it was.
            if (DGV["Col" + VarToI("Groups", "Prawidłowa"), e.RowIndex].Value == null)
                return;

            if (DGV["Col" + VarToI("Groups", "Prawidłowa"), e.RowIndex].Value.ToString() == "Prawidłowa") {
                GroupsExtraParentCell = (DataGridViewTextBoxCell)DGV["OutsColumn", e.RowIndex];

                // Remembers the row so later writes from the GroupsExtra grid can find this
                // group's record.
                unitgroups = e.RowIndex;
                int ind1 = VarToI("Groups", "Nazwa");
                int ind2 = VarToI("GroupsExtra", "Wyjścia");
                bool recognitionexp = false;
                bool blindsexp = false;
                bool twowayexp = false;
                bool outsexp = false;
                bool lightsexp = false;
                bool rgbexp = false;
                bool analogicalexp = false;
                bool thermoexp = false;

                // The device type in column 4 picks which output families are offered. "Rolety"
                // turns on both the blinds and two-way filters.
                string deviceType = DGV[4, e.RowIndex].Value.ToString();

                if (deviceType == "Wyjścia")
                    recognitionexp = true;
                if (deviceType == "Moduły przekaźnikowe")
                    twowayexp = true;
                if (deviceType == "Rolety") {
                    blindsexp = true;
                    twowayexp = true;
                }
                if (deviceType == "Oświetlenie")
                    lightsexp = true;
                if (deviceType == "Wyjścia RGB")
                    rgbexp = true;
                if (deviceType == "Wyjścia analogowe")
                    analogicalexp = true;
                if (deviceType == "Termostaty")
                    thermoexp = true;

                // Texts and values are appended in the same order, first the expander outputs and
                // then the TUKAN outputs, so entry i of one list pairs with entry i of the other.
                List<string> ExpTexts = new List<string>();
                List<int> ExpValues = new List<int>();
                foreach (string t in ExpanderOutputs.GetFilteredTexts(recognitionexp, blindsexp))
                    ExpTexts.Add(t);
                foreach (string t in TukansOutputs.GetFilteredTexts(twowayexp, outsexp, lightsexp, rgbexp, analogicalexp, thermoexp))
                    ExpTexts.Add(t);
                foreach (int t in ExpanderOutputs.GetFilteredValues(recognitionexp, blindsexp))
                    ExpValues.Add(t);
                foreach (int t in TukansOutputs.GetFilteredValues(twowayexp, outsexp, lightsexp, rgbexp, analogicalexp, thermoexp))
                    ExpValues.Add(t);

                FillComboColumnItems((DataGridViewComboBoxColumn)DGV2.Columns[1], ExpTexts, ExpValues, true, true);

                // The validation handlers are detached while cells are filled from Flash, so these
                // programmatic writes are not treated as edits and written back. They are attached
                // again after the loop.
                DGV2.CellValidating -= Validate;
                DGV2.CellValidated -= new DataGridViewCellEventHandler(UpdateFlash);
                for (int i = 0; i < DGV2.RowCount; i++) {
                    // The slot address is the group record start (unitgroups times the record
                    // size) plus the slot table offset plus i slots.
                    int flashptr = Variables[ind1].SectionPtr + unitgroups * Variables[ind1].SectionSize + Variables[ind2].SectionPtr + i * Variables[ind2].SectionSize;
                    uint val = BitConverter.ToUInt32(Flash, flashptr);
                    // Only the low 24 bits of the 32-bit read identify an output. The top byte is
                    // dropped before the lookup.
                    val &= 0x00FFFFFF;
                    for (int j = 0; j < Variables[ind2].Values.Count; j++) {
                        if (Variables[ind2].Values[j] == val) {
                            DGV2["Col" + ind2, i].Value = Variables[ind2].Texts[j];
                            break;
                        } else if (j == Variables[ind2].Values.Count - 1) {
                            if (val == 0)
                                DGV2["Col" + ind2, i].Value = "-";
                            else
                                DGV2["Col" + ind2, i].Value = "";
                        }
                    }
                }
                DGV2.CellValidating += Validate;
                DGV2.CellValidated += new DataGridViewCellEventHandler(UpdateFlash);
                // Stopping the clock and removing HideExtraTab keeps the panel from being hidden
                // by the timer while it is in use.
                Clock.Stop();
                Clock.Elapsed -= new ElapsedEventHandler(HideExtraTab);
                ShowOnlyThisPanel(ExtraPanels, "GroupsExtra");
                DGVSplit.Panel2.Show();
            } else {
                FindExtraPanel("GroupsExtra").Hide();
            }
            return;
        }
        /// <summary>
        /// Fills the summary column of every group with "used / total". A slot counts as unused
        /// when its first three bytes are all 255 or all 0, which matches the 24-bit mask used in
        /// GroupsEnter. For example, 32 slots with 5 filled shows "5 / 32".
        /// </summary>
        private void PopulateGroupsWeWy() {
            DataGridView G = FindGrid("Groups");
            for (int i = 0; i < G.RowCount; i++) {
                int ind1 = VarToI("Groups", "Nazwa");
                int ind2 = VarToI("GroupsExtra", "Wyjścia");
                int flashptr = Variables[ind1].SectionPtr + i * Variables[ind1].SectionSize;

                int max = FindGrid("GroupsExtra").RowCount;
                int ile = max;
                for (int j = 0; j < max; j++) {
                    int fptr = flashptr + Variables[ind2].SectionPtr + j * Variables[ind2].SectionSize;
                    if (Flash[fptr] == 255 && Flash[fptr + 1] == 255 && Flash[fptr + 2] == 255)
                        ile--;
                    if (Flash[fptr] == 0 && Flash[fptr + 1] == 0 && Flash[fptr + 2] == 0)
                        ile--;
                }
                G["OutsColumn", i].Value = ile + " / " + max;
            }
        }		
        /// <summary>
        /// Reads the history layout from the XML node and builds the history view: a rich text box
        /// on the left, and on the right a day tree, a priority filter and a save button. Every
        /// child element read here must be present, because a missing one makes the indexer return
        /// null and InnerText then throws.
        /// </summary>
        private void InitializeHistory(XmlNode Node) {
            // History reads its records from the same Flash array that the editors write to.
            History.Flash = Flash;
            History.Ptr = ToInt(Node["Ptr"].InnerText);
            History.Size = ToInt(Node["Size"].InnerText);
            History.Units = ToInt(Node["Units"].InnerText);
            History.YearOff = ToInt(Node["YearOff"].InnerText);
            History.MonthOff = ToInt(Node["MonthOff"].InnerText);
            History.DayOff = ToInt(Node["DayOff"].InnerText);
            History.EntriesOff = ToInt(Node["EntriesOff"].InnerText);
            History.HourOff = ToInt(Node["HourOff"].InnerText);
            History.MinuteOff = ToInt(Node["MinuteOff"].InnerText);
            History.SecondOff = ToInt(Node["SecondOff"].InnerText);
            History.CommandOff = ToInt(Node["CommandOff"].InnerText);
            History.PriorityOff = ToInt(Node["PriorityOff"].InnerText);
            History.TextOff = ToInt(Node["TextOff"].InnerText);

            HistoryTextBox.BackColor = SystemColors.ControlLightLight;
            HistoryTextBox.Font = new Font("Lucida Console", 8.25F, FontStyle.Regular, GraphicsUnit.Point, 238);
            HistoryTextBox.Location = new Point(0, 0);
            HistoryTextBox.Multiline = true;
            HistoryTextBox.Name = Node.LocalName + "TextBox";
            HistoryTextBox.ReadOnly = true;
            HistoryTextBox.ScrollBars = RichTextBoxScrollBars.Both;
            HistoryTextBox.WordWrap = false;
            HistoryTextBox.TabIndex = 1;
            HistoryTextBox.Dock = DockStyle.Fill;

            SplitContainer tmpSplitContainer = new SplitContainer();
            tmpSplitContainer.Dock = DockStyle.Fill;
            tmpSplitContainer.Panel1.Controls.Add(HistoryTextBox);

            Panel Main = new Panel();
            Main.Name = Node.LocalName;
            Main.Dock = DockStyle.Fill;
            Main.Controls.Add(tmpSplitContainer);
            DGVSplit.Panel1.Controls.Add(Main);
            Panels.Add(Main);

            Panel tmpPanel2 = new Panel();
            tmpPanel2.Dock = DockStyle.Fill;
            // tmpPanel2 is later moved into the split container's right pane. Adding a control to
            // a new parent takes it out of its old one.
            Main.Controls.Add(tmpPanel2);

            HistoryTree.Dock = DockStyle.Fill;
            HistoryTree.HideSelection = false;
            HistoryTree.Location = new Point(0, 0);
            HistoryTree.Name = "TV";
            TreeNode ROOT = new TreeNode();
            ROOT.Name = "Historia";
            ROOT.Text = "Historia";
            // PopulateHistory finds this root by its Name, "Historia", and hangs one child per day
            // under it.
            HistoryTree.Nodes.Add(ROOT);
            HistoryTree.BeforeSelect += new TreeViewCancelEventHandler(HistoryTree_BeforeSelect);
            HistoryTree.MouseLeave += HistoryTree_MouseLeave;
            tmpPanel2.Controls.Add(HistoryTree);

            // The item order sets the filter index, and PopulateHistory matches index 0, 1 and 2
            // to entry priorities 0, 1 and 2.
            FilterList.Items.Add("Krytyczne", true);
            FilterList.Items.Add("Zwykłe", true);
            FilterList.Items.Add("Dodatkowe", true);
            FilterList.Text = "Filtr wpisów";
            FilterList.BackColor = Color.Gainsboro;
            FilterList.SelectedValueChanged += FilterList_ItemCheck;
            FilterList.MouseLeave += FilterList_MouseLeave;
            FilterList.Dock = DockStyle.Bottom;
            FilterList.Height = 61;
            FilterList.CheckOnClick = true;
            tmpPanel2.Controls.Add(FilterList);

            Button HistorySaveButton = new Button();
            HistorySaveButton.Text = "Zapis do pliku";
            HistorySaveButton.Dock = DockStyle.Bottom;
            HistorySaveButton.Click += new EventHandler(HistorySave);
            tmpPanel2.Controls.Add(HistorySaveButton);

            tmpSplitContainer.Panel2.Controls.Add(tmpPanel2);
            // Leaves about 150 pixels for the right pane at the width the container has when this
            // line runs.
            tmpSplitContainer.SplitterDistance = (tmpSplitContainer.Width - 150);
            tmpSplitContainer.SplitterWidth = 4;


            // Adds a navigation entry to the main tree, under the current node if one is set,
            // otherwise under the "Flash" node.
            TreeNode Branch = new TreeNode(Node.LocalName);
            Branch.Name = Node.LocalName;
            Branch.Text = Node["Text"].InnerText;
            if (CurrentTreeNode != null)
                CurrentTreeNode.Nodes.Add(Branch);
            else
                TV.Nodes["Flash"].Nodes.Add(Branch);
        }
        /// <summary>
        /// Rebuilds the history text and the day list from History.Days, showing only the
        /// priorities whose filter items are checked.
        /// </summary>
        private void PopulateHistory() {
            HistoryTextBox.Clear();
            HistoryIndexes.Clear();
            HistoryTree.Nodes["Historia"].Nodes.Clear();
            bool[] Filter = new bool[3];
            foreach (int i in FilterList.CheckedIndices)
                Filter[i] = true;

            // The download header is written only when there is at least one day, so an empty
            // history leaves the box blank.
            if (History.Days.Count > 0) {
                Font font = HistoryTextBox.SelectionFont;
                HistoryTextBox.SelectionFont = new Font(font.FontFamily, font.Size, FontStyle.Regular);
                HistoryTextBox.SelectionColor = Color.Black;
                string text = "Historia systemu alarmowego Callavia\npobrana dnia " + HistoryDownloadDate.Date + ", o godzinie " + HistoryDownloadDate.Time + "\n\n";
                HistoryTextBox.AppendText(text);
            }


            foreach (History.Day D in History.Days) {
                // Records where this day's heading starts. The value is taken before the append,
                // while the caret sits at the end of the text. Because the offset and the tree
                // node are each added once per day in the same order, day k in the tree maps to
                // HistoryIndexes[k].
                HistoryIndexes.Add(HistoryTextBox.SelectionStart);
                string text = "Dzień " + D.ToString() + "\n";
                Font font = HistoryTextBox.SelectionFont;
                // Font and colour are set on the selection before AppendText so that the appended
                // text takes them. The heading is bold, and the style then goes back to regular
                // for the entries.
                HistoryTextBox.SelectionFont = new Font(font.FontFamily, font.Size, FontStyle.Bold);
                HistoryTextBox.SelectionColor = Color.Black;
                HistoryTextBox.AppendText(text);
                HistoryTextBox.SelectionFont = new Font(font.FontFamily, font.Size, FontStyle.Regular);
                foreach (History.Entry E in D.Entries) {
                    // Priority 0 entries are red, 1 goldenrod and 2 yellow-green. An entry with
                    // any other priority is never shown.
                    if (E.Priority == 0 && Filter[0]) {
                        text = E.ToString() + "\n";
                        HistoryTextBox.SelectionColor = Color.Red;
                        HistoryTextBox.AppendText(text);
                    }
                    else if (E.Priority == 1 && Filter[1]) {
                        text = E.ToString() + "\n";
                        HistoryTextBox.SelectionColor = Color.Goldenrod;
                        HistoryTextBox.AppendText(text);
                    }
                    else if (E.Priority == 2 && Filter[2]) {
                        text = E.ToString() + "\n";
                        HistoryTextBox.SelectionColor = Color.YellowGreen;
                        HistoryTextBox.AppendText(text);
                    }
                }
                HistoryTree.Nodes["Historia"].Nodes.Add(D.ToString());
            }
        }
        /// <summary>
        /// Opens the save dialog with RTF preselected; FilterIndex is 1-based, so 2 means the
        /// second filter. The FileOk handler is attached only while this dialog is open, so
        /// saveFileDialog1 can be reused elsewhere with a different handler.
        /// </summary>
        private void HistorySave(object sender, EventArgs e) {
            saveFileDialog1.AddExtension = true;
            saveFileDialog1.Filter = "Zwykły plik tekstowy (*.txt)|*.txt|Plik tekstowy rtf (*.rtf)|*.rtf";
            saveFileDialog1.FileName = "historia";
            saveFileDialog1.DefaultExt = "rtf";
            saveFileDialog1.FilterIndex = 2;
            saveFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(saveFileDialog1_History);
            saveFileDialog1.ShowDialog();
            saveFileDialog1.FileOk -= new System.ComponentModel.CancelEventHandler(saveFileDialog1_History);
        }
        private void FilterList_ItemCheck(object sender, EventArgs e) {
            PopulateHistory();
        }
        /// <summary>
        /// Clears the list selection on mouse leave, with the change handler detached so the
        /// history is not rebuilt. The next click, even on the same item, then changes the
        /// selection and raises the event again.
        /// </summary>
        private void FilterList_MouseLeave(object sender, EventArgs e) {
            FilterList.SelectedValueChanged -= FilterList_ItemCheck;
            FilterList.ClearSelected();
            FilterList.SelectedValueChanged += FilterList_ItemCheck;
        }
        /// <summary>
        /// For a day node, the box first scrolls to the very end and then back to the day's offset.
        /// Coming from below puts the heading near the top of the view. The root node, level 0, is
        /// ignored.
        /// </summary>
        private void HistoryTree_BeforeSelect(object sender, TreeViewCancelEventArgs e) {
            if (e.Node.Level != 0) {
                HistoryTextBox.SelectionLength = 0;
                HistoryTextBox.SelectionStart = HistoryTextBox.Text.Length;
                HistoryTextBox.ScrollToCaret();
                HistoryTextBox.SelectionStart = HistoryIndexes[e.Node.Index];
                HistoryTextBox.ScrollToCaret();
            }
        }
        /// <summary>
        /// Clearing the selection lets a later click on the same day raise BeforeSelect again.
        /// </summary>
        private void HistoryTree_MouseLeave(object sender, EventArgs e) {
            HistoryTree.SelectedNode = null;
        }
        /// <summary>
        /// Builds the hidden logic-mode panel with one field grid per entry in LogicModeField. Each
        /// grid's Name is its index in Grids, which LogicModeValidated parses back to know which
        /// field group changed.
        /// </summary>
        private void InitializeLogicModeExtraGrid() {
            MyFlowLayoutPanel flowLayoutPanel1 = new MyFlowLayoutPanel();
            flowLayoutPanel1.Dock = DockStyle.Fill;
            flowLayoutPanel1.BorderStyle = BorderStyle.Fixed3D;
            flowLayoutPanel1.AutoScroll = true;
            flowLayoutPanel1.Scroll += new ScrollEventHandler(FlowPanel_Scroll);
            flowLayoutPanel1.GotFocus += ShowExtraTab;
            flowLayoutPanel1.FlowDirection = FlowDirection.LeftToRight;
            flowLayoutPanel1.WrapContents = false;
            flowLayoutPanel1.Name = "LogicMode";
            flowLayoutPanel1.BackColor = SystemColors.AppWorkspace;

            for (int i = 0; i < LogicModeField.BitPositions.Count; i++) {
                DataGridView Main;
                Main = new DataGridView();
                InitializeFieldGrid(Main, LogicModeField.Headers[i], LogicModeField.Columns[i], LogicModeField.FieldNames[i]);
                Main.CellValueChanged += new DataGridViewCellEventHandler(this.LogicModeValidated);
                Main.Name = LogicModeField.Grids.Count.ToString();
                LogicModeField.Grids.Add(Main);
                flowLayoutPanel1.Controls.Add(Main);
            }

            Panel tmpPanel1 = new Panel();
            tmpPanel1.Dock = DockStyle.Fill;
            tmpPanel1.Controls.Add(flowLayoutPanel1);
            tmpPanel1.Hide();
            tmpPanel1.Name = "LogicMode";
            DGVSplit.Panel2.Controls.Add(tmpPanel1);
            // Adding the panel to ExtraPanels lets ShowOnlyThisPanel switch to it by name.
            ExtraPanels.Add(tmpPanel1);
        }
        /// <summary>
        /// Builds the hidden logic-time panel the same way. Its grid 0 controls, through
        /// LogicTimeValidated, which of the other grids are visible.
        /// </summary>
        private void InitializeLogicTimeExtraGrid() {
            MyFlowLayoutPanel flowLayoutPanel2 = new MyFlowLayoutPanel();
            flowLayoutPanel2.Dock = DockStyle.Fill;
            flowLayoutPanel2.BorderStyle = BorderStyle.Fixed3D;
            flowLayoutPanel2.AutoScroll = true;
            flowLayoutPanel2.Scroll += new ScrollEventHandler(FlowPanel_Scroll);
            flowLayoutPanel2.GotFocus += ShowExtraTab;
            flowLayoutPanel2.FlowDirection = FlowDirection.LeftToRight;
            flowLayoutPanel2.WrapContents = false;
            flowLayoutPanel2.Name = "LogicTime";
            flowLayoutPanel2.BackColor = SystemColors.AppWorkspace;

            for (int i = 0; i < LogicTimeField.BitPositions.Count; i++) {
                DataGridView Main;
                Main = new DataGridView();
                InitializeFieldGrid(Main, LogicTimeField.Headers[i], LogicTimeField.Columns[i], LogicTimeField.FieldNames[i]);
                Main.CellValueChanged += new DataGridViewCellEventHandler(this.LogicTimeValidated);
                Main.Name = LogicTimeField.Grids.Count.ToString();
                LogicTimeField.Grids.Add(Main);
                flowLayoutPanel2.Controls.Add(Main);
            }

            Panel tmpPanel2 = new Panel();
            tmpPanel2.Dock = DockStyle.Fill;
            tmpPanel2.Controls.Add(flowLayoutPanel2);
            tmpPanel2.Hide();
            tmpPanel2.Name = "LogicTime";
            DGVSplit.Panel2.Controls.Add(tmpPanel2);
            ExtraPanels.Add(tmpPanel2);
        }
        /// <summary>
        /// Builds the truth-table panel. It holds a greyed, disabled reference grid of input
        /// combinations first, followed by one editable grid per truth-table field.
        /// </summary>
        private void InitializeLogicTruthTableExtraGrid() {
            MyFlowLayoutPanel flowLayoutPanel3 = new MyFlowLayoutPanel();
            flowLayoutPanel3.Dock = DockStyle.Fill;
            flowLayoutPanel3.BorderStyle = BorderStyle.Fixed3D;
            flowLayoutPanel3.AutoScroll = true;
            flowLayoutPanel3.Scroll += new ScrollEventHandler(FlowPanel_Scroll);
            flowLayoutPanel3.GotFocus += ShowExtraTab;
            flowLayoutPanel3.FlowDirection = FlowDirection.LeftToRight;
            flowLayoutPanel3.WrapContents = false;
            flowLayoutPanel3.Name = "LogicTruthTable";
            flowLayoutPanel3.BackColor = SystemColors.AppWorkspace;

            // Pokaż tabelę prawdy
            DataGridView Main = new DataGridView();
            List<string> MainNames = new List<string>();
            for (int j = 0; j < 64; j++)
                MainNames.Add("");
            InitializeFieldGrid(Main, "Warunki", 4, MainNames);


            // The reference grid is not added to LogicTruthTableField.Grids and gets no handler or
            // Name, so it never touches Flash.
            if (Main.CurrentCell != null) Main.CurrentCell.Selected = false;

            for (int k = 0; k < Main.Columns.Count; k++)
                for (int l = 0; l < Main.Rows.Count; l++)
                    Main[k, l].Style.BackColor = Color.LightGray;

            for (int j = 0; j < Main.Rows.Count; j++) {
                for (int cc = 0; cc < Main.Columns.Count; cc++) {
                    // Row j shows the bits of j, with bit cc in column (count - 1 - cc), so the
                    // most significant bit is on the left. With 4 columns, row 5 reads false,
                    // true, false, true.
                    if ((j & (1 << cc)) != 0)
                        Main[(Main.Columns.Count - 1) - cc, j].Value = true;
                    else
                        Main[(Main.Columns.Count - 1) - cc, j].Value = false;
                }
            }
            Main.Enabled = false;
            flowLayoutPanel3.Controls.Add(Main);




            for (int i = 0; i < LogicTruthTableField.BitPositions.Count; i++) {
                Main = new DataGridView();
                InitializeFieldGrid(Main, LogicTruthTableField.Headers[i], LogicTruthTableField.Columns[i], LogicTruthTableField.FieldNames[i]);
                Main.CellValueChanged += new DataGridViewCellEventHandler(this.LogicTruthTableValidated);
                Main.Name = LogicTruthTableField.Grids.Count.ToString();
                LogicTruthTableField.Grids.Add(Main);
                flowLayoutPanel3.Controls.Add(Main);
            }

            Panel tmpPanel3 = new Panel();
            tmpPanel3.Dock = DockStyle.Fill;
            tmpPanel3.Controls.Add(flowLayoutPanel3);
            tmpPanel3.Hide();
            tmpPanel3.Name = "LogicTruthTable";
            DGVSplit.Panel2.Controls.Add(tmpPanel3);
            ExtraPanels.Add(tmpPanel3);
        }
        private void LogicModeValidated(object sender, DataGridViewCellEventArgs e) {
            DataGridView DGV = (DataGridView)sender;
            int i = int.Parse(DGV.Name);
            // Flattens the cell into a field index row by row, the inverse of the column = j %
            // columns and row = j / columns used in PopulateField. For example, row 2, column 1 in
            // a 4-column grid gives 9.
            int j = e.RowIndex * DGV.Columns.Count + e.ColumnIndex;
            bool val;
            if (DGV[e.ColumnIndex, e.RowIndex].Value.ToString() == "True")
                val = true;
            else
                val = false;

            UpdateFlashFromField(LogicModeField, i, j, val);
        }
        private void LogicTimeValidated(object sender, DataGridViewCellEventArgs e) {
            DataGridView DGV = (DataGridView)sender;
            int i = int.Parse(DGV.Name);
            int j = e.RowIndex * DGV.Columns.Count + e.ColumnIndex;
            bool val;
            if (DGV[e.ColumnIndex, e.RowIndex].Value.ToString() == "True")
                val = true;
            else
                val = false;
            // Each row of grid 0 shows or hides grid row + 1. PopulateField applies the same rule
            // when loading.
            if (DGV == LogicTimeField.Grids[0]) {
                if (val == true)
                    LogicTimeField.Grids[e.RowIndex + 1].Visible = true;
                else
                    LogicTimeField.Grids[e.RowIndex + 1].Visible = false;
            }

            UpdateFlashFromField(LogicTimeField, i, j, val);
        }
        private void LogicTruthTableValidated(object sender, DataGridViewCellEventArgs e) {
            DataGridView DGV = (DataGridView)sender;
            int i = int.Parse(DGV.Name);
            int j = e.RowIndex * DGV.Columns.Count + e.ColumnIndex;
            bool val;
            if (DGV[e.ColumnIndex, e.RowIndex].Value.ToString() == "True")
                val = true;
            else
                val = false;

            UpdateFlashFromField(LogicTruthTableField, i, j, val);
        }
        /// <summary>
        /// Sets or clears one bit of the current logic unit's variable. The byte is the unit record
        /// start plus the variable offset plus the byte position stored for this cell. For example,
        /// bit position 3 sets with mask 0x08 and clears with 0xF7.
        /// </summary>
        private void UpdateFlashFromField(Field Field, int Ind1, int Ind2, bool Value) {
            int flashptr = Field.Var.SectionPtr + unitlogic * Field.Var.SectionSize + Field.Var.Offset;
            flashptr += Field.BytePositions[Ind1][Ind2];
            if (Value)
                Flash[flashptr] |= (byte)(1 << Field.BitPositions[Ind1][Ind2]);
            else
                Flash[flashptr] &= (byte)~(1 << Field.BitPositions[Ind1][Ind2]);

            // Prints the whole variable, from its first byte for Var.Size bytes, not just the
            // changed byte.
            printhex(flashptr - Field.BytePositions[Ind1][Ind2], Field.Var.Size);
        }
        /// <summary>
        /// Loads the current logic unit's bits into the grids of a field. unitlogic must already
        /// select the record.
        /// </summary>
        private void PopulateField(Field Field) {
            int flashptr = Field.Var.SectionPtr + unitlogic * Field.Var.SectionSize + Field.Var.Offset;
            int i = 0;
            // An all-255 variable is reset to zeros before it is read. The inner reset is reached
            // only when every byte before the last was 255 and the last one passed the check too.
            // With Var.Size 0, nothing runs.
            for (; i < Field.Var.Size; i++) {
                if (Flash[flashptr + i] != 255)
                    break;
                if (i == (Field.Var.Size - 1)) {
                    int j = 0;
                    for (; j < Field.Var.Size; j++) {
                        Flash[flashptr + j] = 0;
                    }
                }
            }
            for (i = 0; i < Field.FieldNames.Count; i++) {
                foreach (Control C in Field.Grids[i].Controls) {
                    // Finds the checkbox at (7, 6) in the grid and sets it to checked, with
                    // GlobalCheck_CheckStateChanged detached so that setting it does not run that
                    // handler.
                    if (C.GetType() == typeof(CheckBox) && C.Location == new Point(7, 6)) {
                        CheckBox CB = (CheckBox)C;
                        CB.CheckStateChanged -= new EventHandler(GlobalCheck_CheckStateChanged);
                        CB.CheckState = CheckState.Checked;
                        CB.CheckStateChanged += new EventHandler(GlobalCheck_CheckStateChanged);
                        break;
                    }
                }
                    for (int j = 0; j < Field.FieldNames[i].Count; j++) {
                    int column = j % Field.Grids[i].Columns.Count;
                    int row = j / Field.Grids[i].Columns.Count;
                    bool val;
                    if ((Flash[flashptr + Field.BytePositions[i][j]] & (1 << Field.BitPositions[i][j])) != 0)
                        val = true;
                    else
                        val = false;
                    // For the time field, each bit of grid 0 shows or hides grid j + 1, as in
                    // LogicTimeValidated.
                    if (Field == LogicTimeField && i == 0) {
                        if (val == true)
                            Field.Grids[j + 1].Visible = true;
                        else
                            Field.Grids[j + 1].Visible = false;
                    }

                    // Setting the cell raises CellValueChanged. The grid's validated handler then
                    // writes the same bit back through UpdateFlashFromField and prints the
                    // variable.
                    Field.Grids[i][column, row].Value = val;
                }
            }
        }
    }
}
