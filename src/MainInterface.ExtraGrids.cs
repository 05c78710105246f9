/*
 * Bridges the main section grids and the side panels in DGVSplit.Panel2, reading and writing raw
 * bytes in the shared Flash image. InitializeExtraGrid builds one hidden panel per variable,
 * holding a sub-grid, and stores its position in ExtraIndex. When a bitfield cell is entered,
 * BitfieldEnter expands the bytes into one checkbox row per record of another section, shows the
 * panel and saves the variable and row in the fields var and unit. Each checkbox edit then goes
 * through BitfieldValidated, which writes the bit back, refreshes the parent hex cell and rewrites
 * the record checksum, so BitfieldEnter must always run first. The Tukans handlers work the same
 * way through unittukans, with ValidateTukansNames storing OldValue and NewValue for
 * UpdateFlashTukansNames to write.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;

namespace WindowsApplication1
{
    public partial class MainInterface : Form
    {
        #region UI Events
        /// <summary>
        /// Runs when a cell in a main section grid is entered. For a bitfield variable it fills
        /// that variable's sub-grid with one row per relevant record of the linked section. It also
        /// normalizes the bits of records that are hidden, then writes the adjusted bytes back to
        /// Flash and to the parent cell before showing the panel. For any other cell it hides the
        /// side panel.
        /// </summary>
        private void BitfieldEnter(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 0 || e.ColumnIndex == 1) //The name column should not launch given panel, nor the number column
                return;
            DataGridView Grid = (DataGridView)sender;

            // Main-grid columns are named "Col" followed by the variable index, so cutting the
            // first three characters gives the index into Variables; for example, "Col12" gives
            // 12.
            int i = Int32.Parse(Grid.Columns[e.ColumnIndex].Name.Substring(3));

            // These fields keep the variable and row for later handlers: BitfieldValidated reads
            // var and unit to find the bytes to change, and SensorTypeCombo re-enters with unit.
            var = i;
            unit = e.RowIndex;
            unitalarm = e.RowIndex;

            Console.WriteLine("BitfieldEnter(): "+Variables[i].Name);

            // The panel is skipped for an unnamed zone's sensor list and for the partition lists
            // of a user whose type is "-". In those cases the else branch at the end hides Panel2.
            bool do_not_handle_panel = false;
            #region Do Not Handle Zone-Sensors Bitfield 
            //If Bitfield edition is requested
            if (Variables[i].Section == "Zones" && Variables[i].Name == "Czujniki")
            {
                //If the zone name is blank, it's an unused zone
                if (Grid["Col" + VarToI("Zones", "Nazwa"), e.RowIndex].Value.ToString() == "")
                    do_not_handle_panel = true;
            }
            #endregion

            #region Do Not Handle Partitions Bitfield for users
            if (Variables[i].Section == "Users" && (Variables[i].Name == "Partycje Uzbrajanie" ||
                                                     Variables[i].Name == "Partycje Rozbrajanie" ||
                                                     Variables[i].Name == "Partycje Czyszczenie Alarmu" ||
                                                     Variables[i].Name == "Partycje Blokowanie Czujnikow"))
            {
                if (Grid["Col" + VarToI("Users", "Typ"), e.RowIndex].Value.ToString() == "-")
                    do_not_handle_panel = true;
            }
            #endregion

            if (Variables[i].Type == "bitfield" && !do_not_handle_panel)
            {
                // InitializeExtraGrid adds the sub-grid to its panel first, so Controls[0] of the
                // panel at ExtraIndex is that grid.
                DataGridView SubGrid = (DataGridView)ExtraPanels[Variables[i].ExtraIndex].Controls[0];

                // Stored so that BitfieldValidated can later write the updated hex back into this
                // cell.
                ExtraParentCell = (DataGridViewTextBoxCell)Grid[e.ColumnIndex, e.RowIndex];

                SubGrid.Rows.Clear();
                // The address is the section start, plus the row times the record size, plus the
                // variable's offset inside the record; for example, SectionPtr 100, row 2,
                // SectionSize 32 and Offset 4 give 168.
                int bitfieldptr = Variables[i].SectionPtr + e.RowIndex * Variables[i].SectionSize + Variables[i].Offset;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, bitfieldptr, FF, 0, FF.Length);

                // ExtraGrid supplies the records that the bits stand for: bit k belongs to row k
                // of this grid. It must therefore hold at least FF.Length*8 rows.
                DataGridView ExtraGrid = FindGrid(Variables[i].ExtraSection);
                string ExtraColumnName = "Col" + VarToI(Variables[i].ExtraSection, Variables[i].ExtraName);
                int j = 0;

                //Additionally, all the column widths should be set to default.
                SubGrid.Columns[0].Width = ExtraGrid.Columns[0].Width;
                // Column widths are reset on every entry, overriding the widths set in
                // InitializeExtraGrid, so the name column matches the linked grid's column.
                SubGrid.Columns[1].Width = ExtraGrid.Columns[ExtraColumnName].Width;
                SubGrid.Columns[2].Width = 50;
                for (int k = 0; k < SubGrid.Columns.Count; k++)
                    SubGrid.Columns[k].SortMode = DataGridViewColumnSortMode.NotSortable;
                SubGrid.DefaultCellStyle = ExtraGrid.DefaultCellStyle;

                string usercol = "Col" + VarToI("Users","Typ");
                // For a user whose type is "Serwis" or "Admin", the partition checkboxes are shown
                // but locked, and the select-all box is hidden.
                if ((Grid.Name == "Users" && Grid[usercol, e.RowIndex].Value.ToString() == "Serwis") || (Grid.Name == "Users" && Grid[usercol, e.RowIndex].Value.ToString() == "Admin"))
                {
                    SubGrid.Enabled = false;
                    // The control at index 2 of the sub-grid's own controls is used as the
                    // select-all check box added in InitializeExtraGrid.
                    CheckBox temp = (CheckBox)SubGrid.Controls[2];
                    temp.Visible = false;
                }
                else
                {
                    SubGrid.Enabled = true;
                    CheckBox temp = (CheckBox)SubGrid.Controls[2];
                    temp.Visible = true;
                }

                #region
                // Each bit maps to one record of ExtraGrid. Two bit orders are used here. In
                // "reversed" order, bit k lives at position b = total-1-k: for 2 bytes, k=0 gives
                // b=15, which is byte 1 with mask 0x80. In "MSB-first" order, k=0 is byte 0 with
                // mask 0x80, and k=9 is byte 1 with mask 0x40.
                for (int k = 0; k < FF.Length * 8; k++)
                {
                    Console.WriteLine("DataGrid.size = " + ExtraGrid[ExtraColumnName, k].Value.ToString() + " j=" + k.ToString());
                    // Looking through all of the fields, to acquire only those that are relevant:
                    if (ExtraGrid[ExtraColumnName, k].Value.ToString() != "")
                    {
                        // When editing a partition's users, service users always have their bit
                        // cleared and admin users always have it set. Neither kind gets a row, so
                        // those bits cannot be changed from this panel.
                        if (Grid.Name == "Partitions" && ExtraGrid.Name == "Users" && ExtraGrid["Col" + VarToI("Users", "Typ"), k].Value.ToString() == "Serwis")
                        {
                            // Reversed order: clears bit b=total-1-k, which is byte b/8 with mask
                            // 1<<(b%8).
                            FF[(FF.Length * 8 - 1 - k) / 8] &= (Byte)(~(1 << (FF.Length * 8 - 1 - k) % 8));
                        }
                        else if (Grid.Name == "Partitions" && ExtraGrid.Name == "Users" && ExtraGrid["Col" + VarToI("Users", "Typ"), k].Value.ToString() == "Admin")
                        {
                            FF[(FF.Length * 8 - 1 - k) / 8] |= (Byte)(1 << (FF.Length * 8 - 1 - k) % 8);
                        }
                        else if (Grid.Name == "Zones" && ExtraGrid.Name == "Sensors" || Grid.Name == "Partitions" && ExtraGrid.Name == "Zones")
                        {
                            //UWAGA DODANIE PONIŻSZEGO CZYTANIA WŁAŚCIWOŚCI
                            if (Grid.Name == "Zones")
                            {
                                // Only zone-to-sensor and partition-to-zone links use the
                                // MSB-first order, both when rows are built here and in
                                // BitfieldValidated.
                                Byte[] bar;
                                int var;
                                // The first byte of the sensor's type cell decides whether this
                                // sensor can be listed in a zone.
                                bar = GridCellToByte(ExtraGrid["Col" + VarToI("Sensors", "Typ"), k]);
                                var = bar[0];
                                // A sensor of any other type gets no row, and its bit is left
                                // exactly as it was read.
                                if ((var >= 0 && var < 8) || (var == 18)) //18 to linia 24H
                                {
                                    SubGrid.RowCount += 1;
                                    // Column 0 copies the linked grid's number. BitfieldValidated
                                    // later turns that value back into the bit position by
                                    // subtracting one.
                                    SubGrid[0, j].Value = ExtraGrid[0, k].Value.ToString();
                                    SubGrid[1, j].Value = ExtraGrid[ExtraColumnName, k].Value.ToString();
                                    if (((1 << (7-k % 8)) & FF[k/8]) != 0) // 1 << xxx przesuwa cyfre w lewo o xxx
                                        SubGrid[2, j].Value = true; // jakby nie bylo to zamienia 0x??? na True w komorce j
                                    else
                                        SubGrid[2, j].Value = false; // przypisuje false jesli bylo 0x000
                                    j++;
                                }
                            }
                            else
                            {
                                // For partition-to-zone links every named zone is listed, with no
                                // filter by type.
                                SubGrid.RowCount += 1;
                                SubGrid[0, j].Value = ExtraGrid[0, k].Value.ToString();
                                SubGrid[1, j].Value = ExtraGrid[ExtraColumnName, k].Value.ToString();
                                if (((1 << (7 - k % 8)) & FF[k / 8]) != 0) // 1 << xxx przesuwa cyfre w lewo o xxx
                                    SubGrid[2, j].Value = true; // jakby nie bylo to zamienia 0x??? na True w komorce j
                                else
                                    SubGrid[2, j].Value = false; // przypisuje false jesli bylo 0x000
                                j++;
                            }
                        }
                        else
                        {
                            // Taka sytuacja, to ta, kiedy to strefy przypisywane są jako uzbrajane lub np.rozbrajane
                            SubGrid.RowCount += 1;
                            SubGrid[0, j].Value = ExtraGrid[0, k].Value.ToString();
                            SubGrid[1, j].Value = ExtraGrid[ExtraColumnName, k].Value.ToString();

                            // The checkbox shows bit b=total-1-k; with 1 byte, k=2 tests mask
                            // 1<<5, which is 0x20.
                            if ((((1 << (FF.Length * 8 - 1 - k) % 8)) & FF[(FF.Length * 8 - 1 - k) / 8]) != 0)
                                //1 << xxx przesuwa cyfre w lewo o xxx
                                {SubGrid[2, j].Value = true; Console.WriteLine("1"); }// jakby nie bylo to zamienia 0x??? na True w komorce j
                            else
                                { SubGrid[2, j].Value = false; Console.WriteLine("0"); }// przypisuje false jesli bylo 0x000
                            j++;
                        }


                    }
                    //DO NOT SHOW - SKIP + RECALCULATE BINARY NUMBER
                    else
                    {
                        // The current bit of a skipped record is only logged, read in reversed
                        // order whatever the link is.
                        if ((((1 << (FF.Length * 8 - 1 - k) % 8)) & FF[(FF.Length * 8 - 1 - k) / 8]) != 0)
                          { Console.WriteLine("1"); }
                        else
                          { Console.WriteLine("0"); }

                        // A record with a blank name loses its bit, so unused entries are cleared
                        // in Flash. The one exception is a user grid row of type "Admin", whose
                        // bits are kept.
                        if (Grid.Name == "Zones" && ExtraGrid.Name == "Sensors" || Grid.Name == "Partitions" && ExtraGrid.Name == "Zones")
                            FF[k / 8] &= (Byte)(~(1 << (7 - k % 8)));
                        else if (Grid.Name == "Users" && Grid[usercol, e.RowIndex].Value.ToString() == "Admin")
                        {
                            ;
                        }
                        else
                        {
                          FF[(FF.Length * 8 - 1 - k) / 8] &= (Byte)(~(1 << (FF.Length * 8 - 1 - k) % 8));
                        }
                    }
                }
                // The normalized bytes are written both to the parent cell as hex and back to
                // Flash, so hidden bits are changed even if the user edits nothing.
                ExtraParentCell.Value = ByteToHex(FF); // Zmienia hex w odpowiedniej komorce, to co na PRINT jest wyswietlane
                Buffer.BlockCopy(FF, 0, Flash, bitfieldptr, FF.Length);

                #endregion

                // The timer is stopped and its HideExtraTab handler removed, so the panel that is
                // about to be shown is not hidden by a pending tick.
                Clock.Stop();
                Clock.Elapsed -= new System.Timers.ElapsedEventHandler(this.HideExtraTab);
                ShowOnlyThisPanel(ExtraPanels, Variables[i].ExtraIndex);
                DGVSplit.Panel2.Show();
                CheckBox CheckAll = SubGrid.Controls[2] as CheckBox;
                // Row index -1 addresses the column header, so the select-all box is centered over
                // the header of the checkbox column, shifted one pixel left.
                Point CheckAllPosition = SubGrid.GetCellDisplayRectangle(2, -1, false).Location;
                CheckAllPosition.X = CheckAllPosition.X + (SubGrid.GetCellDisplayRectangle(2, -1, false).Width / 2 - CheckAll.Width / 2 - 1);
                CheckAllPosition.Y = CheckAllPosition.Y + (SubGrid.GetCellDisplayRectangle(2, -1, false).Height / 2 - CheckAll.Height / 2);
                CheckAll.Location = CheckAllPosition;
                // The handler is detached while the box is set to checked, so this setting does
                // not run BitfieldGlobalCheckChanged and overwrite every row's bit.
                CheckAll.CheckStateChanged -= new System.EventHandler(BitfieldGlobalCheckChanged);
                CheckAll.Checked = true;
                CheckAll.CheckStateChanged += new System.EventHandler(BitfieldGlobalCheckChanged); 
            }
            else
            {
                DGVSplit.Panel2.Hide();
            }

        }
        /// <summary>
        /// Runs when a cell in an alarm grid is entered. Only a variable named "Stany" opens the
        /// AlarmStates panel, filled from the start of that row's record.
        /// </summary>
        private void AlarmEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView Grid = (DataGridView)sender;
            if (e.ColumnIndex == 0 || e.ColumnIndex == 1) //The name column should not launch given panel, nor the number column
            {
                DGVSplit.Panel2.Hide();
                return;
            }
            // OffsetValueShow is turned off while the panel is filled and restored at the end, on
            // both branches.
            bool oldoffsetvalueshow = OffsetValueShow;
            OffsetValueShow = false;
            // The column name carries the variable index after "Col", as in BitfieldEnter.
            int who = Int32.Parse(Grid.Columns[e.ColumnIndex].Name.Substring(3));
            
            unitalarm = e.RowIndex;

            if (Variables[who].Name == "Stany")
            {
                AlarmExtraParentCell = (DataGridViewTextBoxCell)Grid[e.ColumnIndex, e.RowIndex];

                // The same parent cell is also handed to Cell, so both refer to the cell being
                // edited.
                Cell.AlarmExtraParentCell = AlarmExtraParentCell;

                // The address has no variable Offset, so the flow section is read from the first
                // byte of the row's record.
                PopulateFlowSection(AlarmStates, Variables[who].SectionPtr + unitalarm * Variables[who].SectionSize);
                ShowOnlyThisPanel(ExtraPanels, "AlarmStates");
                ShowExtraTab(null, EventArgs.Empty);
            }
            else
            {
                DGVSplit.Panel2.Hide();
            }
            OffsetValueShow = oldoffsetvalueshow;
        }
        private void UpdateZoneType(int VariableNumber)
        {
            int who = VariableNumber;
            int strefapointer = Variables[who].SectionPtr + unit * Variables[who].SectionSize + Variables[who].Offset;
            Byte[] FF = new Byte[Variables[who].Size];
            Buffer.BlockCopy(Flash, strefapointer, FF, 0, FF.Length);

            DataGridView ExtraGrid = FindGrid(Variables[who].ExtraSection);
        }
        
        /// <summary>
        /// Writes one sub-grid checkbox change back into the bitfield chosen by the last
        /// BitfieldEnter, using the fields var and unit.
        /// </summary>
        private void BitfieldValidated(object sender, DataGridViewCellEventArgs e)
        {
            Console.WriteLine("BitfieldValidated()");
            DataGridView Grid = (DataGridView)sender;
            // The variable comes from the field var, not from this sub-grid, so a panel edited
            // after a different cell was entered would write to that other variable.
            int i = var;
            int strefapointer = Variables[i].SectionPtr + unit * Variables[i].SectionSize + Variables[i].Offset;
            Byte[] FF = new Byte[Variables[i].Size];
            Buffer.BlockCopy(Flash, strefapointer, FF, 0, FF.Length);
            // The 1-based number in column 0 becomes the bit position; for example, "5" gives j=4.
            int j = Int32.Parse(Grid[0, e.RowIndex].Value.ToString()) - 1;

            #region Users Partycje Uzbrajanie
            // This bit order must match the one BitfieldEnter used to build the rows: reversed for
            // a user's partition lists and for a partition's user list.
            if (Variables[i].Section == "Users"&& (
                    Variables[i].Name == "Partycje Uzbrajanie" ||
                    Variables[i].Name == "Partycje Rozbrajanie" ||
                    Variables[i].Name == "Partycje Czyszczenie Alarmu" ||
                    Variables[i].Name == "Partycje Blokowanie Czujnikow")
                || Variables[i].Section == "Partitions" && Variables[i].ExtraSection == "Users"
                )
            {
                // Only the texts "True" and "False" change a bit; any other value leaves FF as
                // read.
                if (Grid[e.ColumnIndex, e.RowIndex].Value.ToString() == "True")
                    FF[(FF.Length * 8 - 1 - j) / 8] |= (Byte)(1 << (FF.Length * 8 - 1 - j) % 8);
                else if (Grid[e.ColumnIndex, e.RowIndex].Value.ToString() == "False")
                    FF[(FF.Length * 8 - 1 - j) / 8] &= (Byte)(~(1 << (FF.Length * 8 - 1 - j) % 8));
            #endregion
            }
            else
            {
                // MSB-first order: j=4 sets byte 0 with mask 1<<3, which is 0x08.
                if (Grid[e.ColumnIndex, e.RowIndex].Value.ToString() == "True")
                    FF[j / 8] |= (Byte)(1 << (7 - j % 8)); //1 << xxx przesuwa cyfre w lewo o xxx
                else if (Grid[e.ColumnIndex, e.RowIndex].Value.ToString() == "False")
                    FF[j / 8] &= (Byte)(~(1 << (7 - j % 8)));
            }
            // The parent cell's hex is refreshed before Flash is updated.
            ExtraParentCell.Value = ByteToHex(FF);

            Buffer.BlockCopy(FF, 0, Flash, strefapointer, FF.Length);

            #region Update the checksum and section id
            // For these four sections the first byte of each record holds a checksum, and the
            // second byte holds a section identifier.
            if (Variables[i].Section == "Users" || Variables[i].Section == "Zones" || Variables[i].Section == "Sensors" || Variables[i].Section == "Partitions")
            {
                Byte checksum = 0;
                // The checksum sums the record's bytes from offset 1 to the end in a Byte, so it
                // wraps modulo 256; for example, bytes 0x80 and 0x90 give 0x110, stored as 0x10.
                for (int ii = 1; ii < Variables[i].SectionSize; ii++)
                {
                    checksum += Flash[Variables[i].SectionPtr + unit * Variables[i].SectionSize + ii];
                }
                Flash[Variables[i].SectionPtr + unit * Variables[i].SectionSize] = checksum;

                // Identifiers: Sensors 0x00, Zones 0x01, Partitions 0x02, Users 0x03. The
                // identifier is written after the checksum loop has read this byte.
                if (Variables[i].Section == "Sensors")
                    Flash[Variables[i].SectionPtr + unit * Variables[i].SectionSize + 1] = 0x00;
                else if (Variables[i].Section == "Zones")
                    Flash[Variables[i].SectionPtr + unit * Variables[i].SectionSize + 1] = 0x01;
                else if (Variables[i].Section == "Partitions")
                    Flash[Variables[i].SectionPtr + unit * Variables[i].SectionSize + 1] = 0x02;
                else if (Variables[i].Section == "Users")
                    Flash[Variables[i].SectionPtr + unit * Variables[i].SectionSize + 1] = 0x03;
            }
            #endregion

            if (Variables[i].Section == "Zones" && Variables[i].Name == "Czujniki")
            {
                UpdateZoneType(i);
            }
            // Logs the changed bytes of the bitfield.
            printhex(strefapointer, Variables[i].Size);
            return;
        }
        #region Extra Grids
        /// <summary>
        /// Builds the hidden side panel for variable i and records where it sits in ExtraPanels.
        /// BitfieldEnter later finds the panel by ExtraIndex and reads the grid from its first
        /// control.
        /// </summary>
        private void InitializeExtraGrid(int i, DataGridView Grid)
        {
            Console.WriteLine("InitializeExtraGrid()");
            DataGridView temp = new DataGridView();
            DataGridViewCheckBoxColumn tempc;

            #region temp
            temp.AllowUserToAddRows = false;
            temp.AllowUserToDeleteRows = false;
            temp.AllowUserToResizeColumns = false;
            temp.AllowUserToResizeRows = false;
            temp.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            temp.DefaultCellStyle = Grid.DefaultCellStyle;
            temp.Dock = DockStyle.Fill;
            // The name is the section and the variable name joined by an underscore; for example,
            // Zones and Czujniki give "Zones_Czujniki".
            temp.Name = Variables[i].Section + "_" + Variables[i].Name;
            temp.RowHeadersVisible = false;

            // Every checkbox commit in this sub-grid goes to BitfieldValidated, and focusing the
            // grid shows the side panel.
            temp.CellValidated += new DataGridViewCellEventHandler(BitfieldValidated);
            temp.GotFocus += new System.EventHandler(ShowExtraTab);

            ExtraGrids.Add(temp);
            #endregion

            #region SubGrid with Bitfield
            if (Variables[i].Type == "bitfield")
            {
                // Column names add the variable index after Ext0, Ext1 and Ext2. The layout is
                // fixed: number, linked name, then the checkbox at column 2, which
                // BitfieldGlobalCheckChanged and BitfieldValidated address by position.
                temp.Columns.Add("Ext0"+i.ToString(), "Nr");
                temp.Columns["Ext0" + i.ToString()].SortMode = DataGridViewColumnSortMode.NotSortable;
                temp.Columns["Ext0" + i.ToString()].Resizable = DataGridViewTriState.False;
                temp.Columns["Ext0" + i.ToString()].Width = 30;
                temp.Columns["Ext0" + i.ToString()].ReadOnly = true;

                temp.Columns.Add("Ext1" + i.ToString(), Variables[i].ExtraName);
                temp.Columns["Ext1" + i.ToString()].SortMode = DataGridViewColumnSortMode.NotSortable;
                temp.Columns["Ext1" + i.ToString()].Resizable = DataGridViewTriState.False;
                // The width grows with the linked name's maximum length: Max 16 gives 10+112=122
                // pixels, while Max 4 gives 38, raised to the minimum of 50.
                temp.Columns["Ext1" + i.ToString()].Width = (int)Math.Max(50, 10 + 7 * Variables[VarToI(Variables[i].ExtraSection, Variables[i].ExtraName)].Max);
                temp.Columns["Ext1" + i.ToString()].ReadOnly = true;

                tempc = new DataGridViewCheckBoxColumn();
                tempc.Resizable = DataGridViewTriState.False;
                tempc.Width = 25;
                tempc.Name = "Ext2" + i.ToString();
                tempc.HeaderText = "";
                temp.Columns.Add(tempc);

                ConnectOnClickUpdateEvent(temp);
            }
            #endregion

            // The grid must be the first control added to the panel, because BitfieldEnter reads
            // it as Controls[0].
            Panel tempp = new Panel();
            tempp.Dock = DockStyle.Fill;

            tempp.Controls.Add(temp);

            #region Combos
            // Only the zone sensor list gets a type selector with three entries, docked under the
            // grid. When validated, it re-runs BitfieldEnter through SensorTypeCombo.
            if (Variables[i].Section == "Zones" && Variables[i].Name == "Czujniki")
            {
                ComboBox tempcmb = new ComboBox();
                tempcmb.Items.Add("Włamaniowe");
                tempcmb.Items.Add("Pożarowe");
                tempcmb.Items.Add("Napadowe");
                tempcmb.Dock = DockStyle.Bottom;
                tempcmb.DropDownStyle = ComboBoxStyle.DropDownList;
                tempcmb.SelectedIndex = 0;
                tempcmb.DropDownClosed += new System.EventHandler(OnClickUpdateCombo);
                tempcmb.Validated += new System.EventHandler(SensorTypeCombo);
                tempp.Controls.Add(tempcmb);

            }
            #endregion
            
            #region Global Check in Bitfield Panels Enabling Control
            // The 13×13 select-all box is placed inside the grid. BitfieldEnter moves it over the
            // checkbox column header each time the panel opens.
            CheckBox tempcheck = new CheckBox();
            tempcheck.Size = new Size(13, 13);
            tempcheck.CheckStateChanged += new System.EventHandler(BitfieldGlobalCheckChanged);
            temp.Controls.Add(tempcheck);
            #endregion
            
            // The count taken before the Add is the index the new panel will have in ExtraPanels.
            int panelptr = ExtraPanels.Count;
            Variables[i].ExtraIndex = panelptr;
            
            tempp.Hide();
            DGVSplit.Panel2.Controls.Add(tempp);
            ExtraPanels.Add(tempp);
        }
        /// <summary>
        /// Sets or clears every row of the sub-grid that owns the check box, feeding each row
        /// through BitfieldValidated so Flash, the parent cell and the checksum follow.
        /// </summary>
        private void BitfieldGlobalCheckChanged(object sender, EventArgs e)
        {
            println("BitfieldGlobalCheckChanged");
            CheckBox sender_as_CheckBox = (CheckBox)sender;
            // The check box's parent is the sub-grid, because InitializeExtraGrid adds the box to
            // the grid's Controls.
            DataGridView parent = (DataGridView)sender_as_CheckBox.Parent;
            bool oldoffsetvalueshow = OffsetValueShow;
            OffsetValueShow = false;

            if (sender_as_CheckBox.CheckState == CheckState.Checked)
            {
                // OffsetValueShow stays off for every row except the last. It is restored just
                // before the last BitfieldValidated call, so only that call runs with the original
                // setting.
                for (int i = 0; i < parent.RowCount; i++)
                {
                    parent[2, i].Value = true; //UNIVERSAL
                    if (i == parent.RowCount - 1)
                        OffsetValueShow = oldoffsetvalueshow;
                    this.BitfieldValidated(parent, new DataGridViewCellEventArgs(2, i));
                }
            }
            else
            {
                for (int i = 0; i < parent.RowCount; i++)
                {
                    parent[2, i].Value = false; //UNIVERSAL
                    if (i == parent.RowCount - 1)
                        OffsetValueShow = oldoffsetvalueshow;
                    this.BitfieldValidated(parent, new DataGridViewCellEventArgs(2, i));
                }
            }
            // Commits any pending edit after all rows have been written.
            parent.EndEdit();
            OffsetValueShow = oldoffsetvalueshow;
        }
        #endregion

        #region Widgets that Aren't Grids
        private void SensorTypeCombo(object sender, EventArgs e)
        {
            // Reszta funkcji wykona update grida z Sensors
            DataGridView Grid = FindGrid("Zones");
            // Finds the zone grid's sensor-list column by name, then enters it for the row saved
            // in unit. This rebuilds the sensor sub-grid.
            int VO_index = Grid.Columns["Col" + VarToI("Zones","Czujniki")].Index;
            BitfieldEnter(Grid, new DataGridViewCellEventArgs(VO_index, unit));
        }
        /// <summary>
        /// Resets a user's four partition bitfields from the chosen type. "Serwis" and "User" get
        /// all zero bytes, and "Admin" and "-" get all 0xFF. Each main-grid cell is refreshed with
        /// the new hex.
        /// </summary>
        private void UpdateUsersPartycje(string ComboItem, int RowIndex)
        {
            Console.WriteLine("UpdateUsersPartycje()");
            DataGridView Grid = FindGrid("Users");
            int i = VarToI("Users","Partycje Uzbrajanie");
            int ptr = Variables[i].SectionPtr + RowIndex * Variables[i].SectionSize + Variables[i].Offset;
            int j;
            // The same choice is repeated for each variable. An unknown item leaves Flash
            // unchanged and prints the error once per variable, four times in all.
            if (ComboItem == "Serwis" || ComboItem == "User")
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0;
                // The bytes are copied back out of Flash only to produce the hex text for the grid
                // cell.
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col"+i.ToString(),RowIndex].Value = ByteToHex(FF);
            }
            else if (ComboItem == "Admin" || ComboItem == "-")
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0xFF;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col"+i.ToString(),RowIndex].Value = ByteToHex(FF);
            }
            else
            {
                println("Błąd funkcji UpdateUsersPartycje, nieprawidłowy ComboItem: " + ComboItem);
            }

            i = VarToI("Users", "Partycje Rozbrajanie");
            ptr = Variables[i].SectionPtr + RowIndex * Variables[i].SectionSize + Variables[i].Offset;
            if (ComboItem == "Serwis" || ComboItem == "User")
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col" + i.ToString(), RowIndex].Value = ByteToHex(FF);
            }
            else if (ComboItem == "Admin" || ComboItem == "-")
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0xFF;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col" + i.ToString(), RowIndex].Value = ByteToHex(FF);
            }
            else
            {
                println("Błąd funkcji UpdateUsersPartycje, nieprawidłowy ComboItem: " + ComboItem);
            }

            i = VarToI("Users", "Partycje Czyszczenie Alarmu");
            ptr = Variables[i].SectionPtr + RowIndex * Variables[i].SectionSize + Variables[i].Offset;
            if (ComboItem == "Serwis" || ComboItem == "User")
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col" + i.ToString(), RowIndex].Value = ByteToHex(FF);
            }
            else if (ComboItem == "Admin" || ComboItem == "-")
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0xFF;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col" + i.ToString(), RowIndex].Value = ByteToHex(FF);
            }
            else
            {
                println("Błąd funkcji UpdateUsersPartycje, nieprawidłowy ComboItem: " + ComboItem);
            }

            i = VarToI("Users", "Partycje Blokowanie Czujnikow");
            ptr = Variables[i].SectionPtr + RowIndex * Variables[i].SectionSize + Variables[i].Offset;
            if (ComboItem == "Serwis" || ComboItem == "User")
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col" + i.ToString(), RowIndex].Value = ByteToHex(FF);
            }
            else if (ComboItem == "Admin" || ComboItem == "-")
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0xFF;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col" + i.ToString(), RowIndex].Value = ByteToHex(FF);
            }
            else
            {
                println("Błąd funkcji UpdateUsersPartycje, nieprawidłowy ComboItem: " + ComboItem);
            }
        }
        #endregion

        /// <summary>
        /// Sets a zone's sensor bitfield to all zeros when NewZone is true, and to all 0xFF
        /// otherwise, then shows the bytes as hex in the zone grid.
        /// </summary>
        private void UpdateZonesCzujniki(bool NewZone, int RowIndex)
        {
            DataGridView Grid = FindGrid("Zones");
            int i = VarToI("Zones","Czujniki");
            int ptr = Variables[i].SectionPtr + RowIndex * Variables[i].SectionSize + Variables[i].Offset;
            int j;
            if (NewZone)
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col" + i.ToString(), RowIndex].Value = ByteToHex(FF);
            }
            else
            {
                for (j = 0; j < Variables[i].Size; j++)
                    Flash[ptr + j] = 0xFF;
                Byte[] FF = new Byte[Variables[i].Size];
                Buffer.BlockCopy(Flash, ptr, FF, 0, FF.Length);
                Grid["Col" + i.ToString(), RowIndex].Value = ByteToHex(FF);
            }
        }
        #region Tukans Extra Grid (IOsColumn)
        /// <summary>
        /// Adds the read-only column that PopulateTukansWyWe fills with the count of named inputs
        /// and outputs for each module.
        /// </summary>
        private void InitializeTukansExtraGrid()
        {
            DataGridView temp = FindGrid("Tukans");
            temp.Columns.Add("IOsColumn", "Wejścia/wyjścia");
            temp.Columns["IOsColumn"].SortMode = DataGridViewColumnSortMode.NotSortable;
            temp.Columns["IOsColumn"].Resizable = DataGridViewTriState.False;
            temp.Columns["IOsColumn"].Width = 100;
            temp.Columns["IOsColumn"].ReadOnly = true;
        }
        #endregion
        #region Tukans Extra Grid (TukansIOsSettings)
        /// <summary>
        /// Builds a hidden panel for the Tukans I/O settings, set up like InitializeExtraGrid. The
        /// panel gets the grid's name so it can be found by name. It does not set any ExtraIndex.
        /// </summary>
        private void InitializeTukansIOsSettingsExtraGrid()
        {
            Console.WriteLine("InitializeTukansIOsSettingsExtraGrid()");
            DataGridView temp = new DataGridView();
            #region temp
            temp.AllowUserToAddRows = false;
            temp.AllowUserToDeleteRows = false;
            temp.AllowUserToResizeColumns = false;
            temp.AllowUserToResizeRows = false;
            temp.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            temp.DefaultCellStyle = FindGrid("Tukans").DefaultCellStyle;
            temp.Dock = DockStyle.Fill;
            temp.Name = "TukansIOsSettings";
            temp.RowHeadersVisible = false;

            // CellValidated goes to BitfieldValidated, which uses the var and unit fields left by
            // the last BitfieldEnter.
            temp.CellValidated += new DataGridViewCellEventHandler(BitfieldValidated);
            temp.GotFocus += new System.EventHandler(ShowExtraTab);

            ExtraGrids.Add(temp);
            #endregion

            Panel tempp = new Panel();
            tempp.Dock = DockStyle.Fill;

            tempp.Controls.Add(temp);

            CheckBox tempcheck = new CheckBox();
            tempcheck.Size = new Size(13, 13);
            tempcheck.CheckStateChanged += new System.EventHandler(BitfieldGlobalCheckChanged);
            temp.Controls.Add(tempcheck);

            int panelptr = ExtraPanels.Count;

            tempp.Name = temp.Name;
            tempp.Hide();
            DGVSplit.Panel2.Controls.Add(tempp);
            ExtraPanels.Add(tempp);
        }
        /// <summary>
        /// Runs when a Tukans row is entered. It sizes TukansNames to the module type's I/O count,
        /// then loads each I/O name from Flash, resetting any entry whose name and validity byte
        /// disagree.
        /// </summary>
        private void TukansEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView Grid = (DataGridView)sender;
            // Stored for later updates of this row's I/O column.
            TukansExtraParentCell = (DataGridViewTextBoxCell)Grid["IOsColumn", e.RowIndex];

            #region USTAWIENIE POPRAWNEJ ILOSCI NAZWAWIEJ_ROZNYCH POL W TUKAMSNAMES
            int tukansType = VarToI("Tukans", "Typ");
            // An empty type cell is filled by PopulateVariable before its text is read.
            if (Grid["Col"+tukansType, e.RowIndex].Value == null)
                PopulateVariable(tukansType);
            string num = Grid["Col" + tukansType, e.RowIndex].Value.ToString();
            int ile = 0;
            int index = 0;
            // Texts and Outs are parallel lists: the position of the type text gives the I/O
            // count. If the text is not found, the count stays 0 and the name list is empty.
            for (; index < Variables[tukansType].Texts.Count; index++)
            {
                if (Variables[tukansType].Texts[index] == num)
                {
                    ile = Variables[tukansType].Outs[index];
                    break;
                }
            }
            TukansNames.RowCount = ile;

            int nazwy = VarToI("TukansIOs", "Nazwa 1");
            int tukany = VarToI("Tukans", "Nazwa");
            Panel container = TukansNames.Parent as Panel;
            if(!FillTukansIDs(num))
                container.Visible = false;

            TukansNames.Columns["Names"].Visible = true;

            // The container is sized to the two columns plus three pixels.
            container.Width = TukansNames.Columns["IDs"].Width + TukansNames.Columns["Names"].Width + 3;
            container.Visible = true;

            // Later name edits in UpdateFlashTukansNames find the module through unittukans.
            unittukans = e.RowIndex;
            #endregion

            for (index = 0; index < TukansNames.RowCount; index++)
            {
                #region Zczytanie Valid i Nazw z Flash
                // The name of I/O number index lies at module × module record size + I/O section
                // start + index × I/O record size, and its validity byte follows straight after
                // the name. For example, with sizes 64, 20 and 16 and start 1000, module 2 I/O 1
                // gives a name at 1148 and validity at 1164.
                int validptr = (unittukans * Variables[tukany].SectionSize) + Variables[nazwy].SectionPtr +
                    (index * Variables[nazwy].SectionSize) + Variables[nazwy].Size;
                int nazwaptr = (unittukans * Variables[tukany].SectionSize) + Variables[nazwy].SectionPtr +
                    (index * Variables[nazwy].SectionSize);

                Byte valid = Flash[validptr];
                string nazwa = this.CStringRead(Flash, nazwaptr, Variables[nazwy].Size);
                #endregion

                #region Sprawdzenie poprawności komórki i wypełnienie
                // An entry is accepted when a named I/O has a validity byte other than 0xFF, or
                // when an unnamed one has 0xFF.
                if ((valid != 0xFF && nazwa != "") || (valid == 0xFF && nazwa == ""))
                {
                    TukansNames["Names", index].Value = nazwa;
                }
                #endregion
                #region Obsluga bledu wpisu jesli jest wymagana, 255 to wartoscdomyslna
                else
                {
                    // The module and I/O are reported 1-based.
                    print("Błąd podczas wypełniania w module " + (unittukans + 1).ToString() + " wyjścia " + (index + 1).ToString() + ". ");

                    if( nazwa == "" )
                        println("Valid ustawione, ale nazwa jest pusta.");

                    if( valid == 0x00 )
                        println("Nazwa niepusta, ale valid nieustawione: ");

                    //UWAGA TEN FRAGMENT IMPLEMENTUJE WIECEJ OBSŁUGI BŁĘDU - STAWIA DOMYŚLNE JAKO NIC, I NA FLASH JAKO 0xFF
                    for (int j = 0; j < Variables[nazwy].Size; j++)
                        Flash[nazwaptr + j] = 0xFF;
                    // A mismatched entry is reset: the name bytes become 0xFF, the cell is cleared
                    // and the validity byte is set to 0x00.
                    TukansNames["Names", index].Value = "";
                    Flash[validptr] = 0x00;
                }
                #endregion
                TukansNames["Names", index].Selected = false;
            }
        }
        #endregion
        /// <summary>
        /// Runs while a TukansNames cell is being validated. It stores the old and new values in
        /// fields that UpdateFlashTukansNames later writes. It never cancels the edit, so the
        /// corrections here take effect only through NewValue.
        /// </summary>
        private void ValidateTukansNames(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataGridView Grid = (DataGridView)sender;
            
            OldValue = Grid[e.ColumnIndex, e.RowIndex].Value;
            NewValue = e.FormattedValue;

            if (Grid.Columns[e.ColumnIndex].Name == "Names")
            {
                int nazwy = VarToI("TukansIOs", "Nazwa 1");
                // A name longer than Max is cut to Max characters; one shorter than Min falls back
                // to the old value, with a message.
                if (NewValue.ToString().Length > Variables[nazwy].Max)
                    NewValue = NewValue.ToString().Substring(0, (int)Variables[nazwy].Max);
                if (NewValue.ToString().Length < Variables[nazwy].Min)
                {
                    print("Pole nie może być krótsze niż " + Variables[nazwy].Min.ToString() + " znaków.\r\n");
                    NewValue = OldValue;
                }
            }
            
            // Edits to CCTVNames are always discarded by restoring the old value.
            if (Grid.Columns[e.ColumnIndex].Name == "CCTVNames")
            {
                NewValue = OldValue;
            }

        }
        /// <summary>
        /// Runs after a TukansNames cell is validated. It writes the stored NewValue into the cell
        /// and into Flash for the module saved in unittukans, then recounts the I/O columns.
        /// </summary>
        private void UpdateFlashTukansNames(object sender, DataGridViewCellEventArgs e)
        {
            println("SHOW TUKAN SETTINGS EVENT");
            DataGridView Grid = (DataGridView)sender;

            int nazwy = VarToI("TukansIOs", "Nazwa 1");
            int tukany = VarToI("Tukans", "Nazwa");
            // Same addressing as TukansEnter: the validity byte follows the name, which is Size
            // bytes long.
            int validptr = (unittukans * Variables[tukany].SectionSize) +
                Variables[nazwy].SectionPtr +
                (e.RowIndex * Variables[nazwy].SectionSize) +
                Variables[nazwy].Size;
            int nazwaptr = (unittukans * Variables[tukany].SectionSize) +
                Variables[nazwy].SectionPtr +
                (e.RowIndex * Variables[nazwy].SectionSize);

            if (Grid.Columns[e.ColumnIndex].Name == "Names")
            {
                //Wpisanie nowej nazwy do komorki dataGrida
                Grid[e.ColumnIndex, e.RowIndex].Value = NewValue; //UNIVERSAL
                #region NowaNazwa = Puste
                // An empty name clears the name bytes, the validity byte and the byte two
                // positions after it, all to 0xFF.
                if (NewValue.ToString() == "")
                {
                    #region Przygotowanie i zapisywanie Pustej Nazwy i Valid do flash'a
                    for (int i = 0; i < Variables[nazwy].Size; i++)
                        Flash[nazwaptr + i] = 0xFF;
                    Flash[validptr] = 0xFF;
                    Flash[validptr + 2] = 0xFF;
                    #endregion
                }
                #endregion
                #region NowaNazwa != Puste
                else
                {
                    #region Przygotowanie i zapisywanie Poprawnej Nazwy i Valid do flash'a
                    // A non-empty name is stored with length Size and marked with a validity byte
                    // of 0x01.
                    Byte[] FF = StringToByte(NewValue.ToString(), Variables[nazwy].Size); //<- FF to NowaNazwa + dopelniecie 0xFF
                    Buffer.BlockCopy(FF, 0, Flash, nazwaptr, FF.Length);
                    Flash[validptr] = 0x01;
                    #endregion
                }
                #endregion
                // Recounts every module's I/O column so the main grid shows the change.
                PopulateTukansWyWe();
                printhex(nazwaptr, Variables[nazwy].Size);
            }
            
        }
        /// <summary>
        /// For each Tukans row, it counts the I/O entries whose validity byte is not 255 and writes
        /// that count into IOsColumn.
        /// </summary>
        public void PopulateTukansWyWe()
        {
            DataGridView Tukans = FindGrid("Tukans");
            for (int TukanID = 0; TukanID < Tukans.RowCount; TukanID++)
            {
                int tukansIOs = VarToI("TukansIOs", "Nazwa 1");
                int tukany = VarToI("Tukans", "Typ");
                int ptr = Variables[tukany].SectionPtr + TukanID * Variables[tukany].SectionSize + Variables[tukany].Offset;
                int out_number = 0;
                int i = 0;
                // The type byte in Flash is matched against Values, and the position found picks
                // the count from Outs. An unknown type gives 0.
                for (; i < Variables[tukany].Values.Count; i++)
                {
                    if (Flash[ptr] == Variables[tukany].Values[i])
                    {
                        out_number = Variables[tukany].Outs[i];
                        break;
                    }
                }
                int IOsCount = 0;
                Variable tukanyIOs = Variables[tukansIOs];
                // basetp addresses the first I/O's validity byte inside the module's record. Each
                // later I/O is one I/O record size further on.
                int basetp = Variables[tukany].SectionPtr + TukanID*Variables[tukany].SectionSize + Variables[tukansIOs].Offset + tukanyIOs.Size;
                
                for (i = 0; i < out_number; i++)
                {
                    if (!(Flash[basetp + i*tukanyIOs.SectionSize] == 255))
                        IOsCount++;
                }
                // The count is shown as text; for example, 3 named I/Os out of 8 show "3".
                Tukans["IOsColumn", TukanID].Value = IOsCount.ToString();
            }
        }
        #endregion
    }
}
