/*
 * Builds and drives a side panel for the expander grid "Exp". When a row of that grid is entered,
 * the code reads the row's type, sizes ExpNames to that type's output count and shows either the
 * names grid or one of the GSM, LAN, TUKAN or inputs panels. It then loads that panel's fields
 * from the Flash byte image. Edits go back the other way: name cells pass through validation into
 * OldValue/NewValue and are then written to Flash as a name slot plus a per-output valid byte,
 * after which PopulateExpWyWe recounts used/total outputs on every Exp row. Checkbox and textbox
 * handlers write GSM and LAN settings straight into Flash at their panel offsets and echo the
 * bytes with printhex. The handlers share Flash, unitexp (the last entered expander row), OldValue
 * and NewValue, and they depend on the columns and panels that InitializeExpExtraGrid creates
 * first.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;

namespace WindowsApplication1
{
    partial class MainInterface 
    {
        /// <summary>
        /// Adds the IOsColumn to Exp and sets up ExpNames with an ID column, a CCTV combo column
        /// and a free-text name column. It adds eight hidden combo boxes, then places ExpNames in a
        /// hidden right-docked panel next to the four settings panels. The CCTV item list is built
        /// from Exp.RowCount at this moment, so rows added to Exp later have no matching item.
        /// </summary>
        private void InitializeExpExtraGrid()
        {
            // Exp's row count is the number of expanders; the CCTV item list below and
            // PopulateExpWyWe both loop over it.
            DataGridView Exp = FindGrid("Exp");

            #region MainGrid Init

            // Read-only summary column; PopulateExpWyWe writes "used / total" text into it for
            // each expander row.
            Exp.Columns.Add("IOsColumn", "Wejścia/wyjścia");
            Exp.Columns["IOsColumn"].SortMode = DataGridViewColumnSortMode.NotSortable;
            Exp.Columns["IOsColumn"].Resizable = DataGridViewTriState.False;
            Exp.Columns["IOsColumn"].Width = 100;
            Exp.Columns["IOsColumn"].ReadOnly = true;

            // Entering a row is what switches the side panel and reloads names, so ExpEnter runs
            // on every row change.
            Exp.RowEnter += new DataGridViewCellEventHandler(ExpEnter);
            
            #endregion

            #region ExpExtraGrid Init

            ExpNames.AllowUserToAddRows = false;
            ExpNames.AllowUserToDeleteRows = false;
            ExpNames.AllowUserToResizeColumns = false;
            ExpNames.AllowUserToResizeRows = false;
            ExpNames.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            // ExpNames shares Exp's cell style object, so both grids use the same font, which the
            // edit boxes below also copy.
            ExpNames.DefaultCellStyle = Exp.DefaultCellStyle;
            ExpNames.RowHeadersVisible = false;
            ExpNames.Dock = DockStyle.Fill;

            // Column with an empty header, filled by FillExpIDs when a row is entered.
            ExpNames.Columns.Add("IDs", "");
            ExpNames.Columns["IDs"].SortMode = DataGridViewColumnSortMode.NotSortable;
            ExpNames.Columns["IDs"].Resizable = DataGridViewTriState.False;
            ExpNames.Columns["IDs"].ReadOnly = true;

            #region CCTVNames

            DataGridViewComboBoxColumn CCTVColumn = new DataGridViewComboBoxColumn();
            CCTVColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
            CCTVColumn.Resizable = DataGridViewTriState.False;
            CCTVColumn.Name = "CCTVNames";
            int i = 0;
            // One item per Exp row, so item index i stands for expander i; ExpEnter and
            // UpdateFlashExpNames map item i to the stored byte 16+i. Example: with 3 rows the
            // items run from "Karta CCTV nr 1." to "Karta CCTV nr 3.", followed by the empty item.
            for (; i< Exp.RowCount; i++) CCTVColumn.Items.Add("Karta CCTV nr " + (i+1).ToString() + ".");
            // The trailing empty item lets the user clear a CCTV selection; UpdateFlashExpNames
            // treats an empty value as erasing the slot.
            CCTVColumn.Items.Add("");
            CCTVColumn.HeaderText = "Wejścia/Wyjścia";
            ExpNames.Columns.Add(CCTVColumn);
            #endregion

            ExpNames.Columns.Add("Names", "Wejścia/Wyjścia");
            ExpNames.Columns["Names"].SortMode = DataGridViewColumnSortMode.NotSortable;
            ExpNames.Columns["Names"].Resizable = DataGridViewTriState.False;


            ConnectOnClickUpdateEvent(CCTVColumn);

            // Index of the IO name variable; its Max is the longest allowed name and sizes the
            // columns and edit boxes below.
            int c = VarToI("IOs", "Nazwa 1");

            // Width grows by 7 pixels per allowed character plus padding; e.g. Max 16 gives
            // 10+112=122 pixels here and 25+7*17=144 for the CCTV column.
            ExpNames.Columns["Names"].Width = 10 + 7 * (int) Variables[c].Max;
            ExpNames.Columns["CCTVNames"].Width = 25 + 7 * (int) (Variables[c].Max+1);

            // CellValidating runs before CellValidated, so the NewValue prepared by
            // ValidateExpNames is what UpdateFlashExpNames writes.
            ExpNames.CellValidating += new DataGridViewCellValidatingEventHandler(ValidateExpNames);
            ExpNames.CellValidated += new DataGridViewCellEventHandler(UpdateFlashExpNames);

                    Panel ExpExtra = FindPanel("Exp");

            #region EditBoxes Init

            i = 0;
            // Eight hidden combo boxes named "0" to "7" become child controls of ExpNames, with
            // MaxLength equal to the name limit.
            for (; i < 8; i++)
            {
                ComboBox ControlBox = new ComboBox();
                ControlBox.DropDownStyle = ComboBoxStyle.DropDown;
                ControlBox.Name = i.ToString();
                ControlBox.Visible = false;
                ControlBox.Font = ExpNames.DefaultCellStyle.Font;
                ControlBox.MaxLength = (int)Variables[c].Max;

                ExpNames.Controls.Add(ControlBox);
            }

            #endregion
            #endregion

            // ExpNames sits in its own hidden panel docked right; ExpEnter reaches that panel
            // through ExpNames.Parent to toggle its visibility and set its width.
            Panel temp = new Panel();
            temp.Visible = false;
            temp.Dock = DockStyle.Right;
            temp.Controls.Add(ExpNames);
            ExpExtra.Controls.Add(temp);

            // All four settings panels share the "Exp" panel, and ExpEnter makes at most one of
            // them visible at a time.
            ExpExtra.Controls.Add(ExpGSM.Panel);
            ExpExtra.Controls.Add(ExpLAN.Panel);
            ExpExtra.Controls.Add(ExpTUKAN.Panel);
            ExpExtra.Controls.Add(ExpInputs.Panel);
        } // Init

        /// <summary>
        /// Runs for the entered Exp row. It resolves the expander's type text, sets
        /// ExpNames.RowCount to that type's output count and picks the visible panel, then loads
        /// that type's fields or names from Flash for expander e.RowIndex. While loading, name
        /// entries that disagree with their valid byte are erased in Flash.
        /// </summary>
        private void ExpEnter(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            
            ExpExtraParentCell = (DataGridViewTextBoxCell) grid["IOsColumn", e.RowIndex]; 

            // Column index of the type variable; Exp's columns are named "Col" plus a variable
            // index.
            int i = VarToI("Exp", "Typ");

            // PopulateVariable(i) is called when the type cell is null, before the value is read
            // with ToString below.
            if (grid["Col"+i, e.RowIndex].Value == null) PopulateVariable(i);

            string s = grid["Col" + i, e.RowIndex].Value.ToString();

            // Linear search for the displayed type text in Texts; the Outs entry at the same index
            // is the output count. Unknown text leaves n at 0, giving an empty names grid.
            int n = 0, j = 0;
            for (; j < Variables[i].Texts.Count; j++)
            {
                if (Variables[i].Texts[j] == s)
                {
                    n = Variables[i].Outs[j];
                    break;
                }
            }

            ExpNames.RowCount = n;
            
            #region NameGrid

            int c = VarToI("IOs", "Nazwa 1");
            int d = VarToI("Exp", "Nazwa");

            Panel ExpName = ExpNames.Parent as Panel;

            // CCTV expanders use the combo column and other named types use the free-text column;
            // the panel width is the ID column plus the visible column plus 3 pixels.
            if (s == "CCTV")
            {
                this.ExpInputs.Panel.Visible = false;
                this.ExpGSM.Panel.Visible = false;
                this.ExpLAN.Panel.Visible = false;
                this.ExpTUKAN.Panel.Visible = false;

                if (!FillExpIDs(s))
                {
                    ExpName.Visible = false;
                }
                ExpNames.Columns["Names"].Visible = false;
                ExpNames.Columns["CCTVNames"].Visible = true;
                ExpName.Width = ExpNames.Columns["IDs"].Width
                                + ExpNames.Columns["CCTVNames"].Width
                                + 3;
                ExpName.Visible = true;
            }
            else if (s == "Wejść" || s == "Karta magistrali TUKAN" || s == "Karta sieci LAN" || s == "GSMv2" || s == "-" || s == "")
            {
                ExpName.Visible = false;

                if (s == "GSMv2")
                {
                    this.ExpInputs.Panel.Visible = false;
                    this.ExpGSM.Panel.Visible = true;
                    this.ExpLAN.Panel.Visible = false;
                    this.ExpTUKAN.Panel.Visible = false;
                }
                else if (s == "Karta sieci LAN")
                {
                    this.ExpInputs.Panel.Visible = false;
                    this.ExpLAN.Panel.Visible = true;
                    this.ExpGSM.Panel.Visible = false;
                    this.ExpTUKAN.Panel.Visible = false;
                }
                else if (s == "Karta magistrali TUKAN")
                {
                    this.ExpInputs.Panel.Visible = false;
                    this.ExpLAN.Panel.Visible = false;
                    this.ExpGSM.Panel.Visible = false;
                    this.ExpTUKAN.Panel.Visible = true;
                }
                else if (s == "Wejść")
                {
                    this.ExpInputs.Panel.Visible = true;
                    this.ExpGSM.Panel.Visible = false;
                    this.ExpLAN.Panel.Visible = false;
                    this.ExpTUKAN.Panel.Visible = false;
                }
                else
                {
                    this.ExpInputs.Panel.Visible = false;
                    this.ExpGSM.Panel.Visible = false;
                    this.ExpLAN.Panel.Visible = false;
                    this.ExpTUKAN.Panel.Visible = false;
                }
            }
            else
            {
                this.ExpInputs.Panel.Visible = false;
                this.ExpGSM.Panel.Visible = false;
                this.ExpLAN.Panel.Visible = false;
                this.ExpTUKAN.Panel.Visible = false;

                if (!FillExpIDs(s))
                {
                    ExpName.Visible = false;
                }

                ExpNames.Columns["CCTVNames"].Visible = false;
                ExpNames.Columns["Names"].Visible = true;
                ExpName.Width = ExpNames.Columns["IDs"].Width
                                + ExpNames.Columns["Names"].Width
                                + 3;
                ExpName.Visible = true;
            }

            #endregion

            // Saved so the later Flash reads and UpdateFlashExpNames address this expander's
            // block.
            unitexp = e.RowIndex;

            if (s == "GSMv2")
            {
                // A 32-bit flag counts as on only when it is neither 0 nor all ones, so erased
                // bytes (0xFFFFFFFF) show as unchecked.
                if (BitConverter.ToUInt32(Flash, this.ExpGSM.ActiveOffset) != 0 && BitConverter.ToUInt32(Flash, this.ExpGSM.ActiveOffset) != UInt32.MaxValue)
                    this.ExpGSM.Active.CheckState = CheckState.Checked;
                else
                    this.ExpGSM.Active.CheckState = CheckState.Unchecked;
                // Each text field is read with a limit one byte smaller than its field size.
                this.ExpGSM.PIN.Text = CStringRead(Flash, this.ExpGSM.PINOffset, this.ExpGSM.PINSize - 1);
                this.ExpGSM.APN.Text = CStringRead(Flash, this.ExpGSM.APNOffset, this.ExpGSM.APNSize - 1);
                this.ExpGSM.User.Text = CStringRead(Flash, this.ExpGSM.UserOffset, this.ExpGSM.UserSize - 1);
                this.ExpGSM.Pass.Text = CStringRead(Flash, this.ExpGSM.PassOffset, this.ExpGSM.PassSize - 1);
            }
            else if (s == "Karta sieci LAN")
            {
                if (BitConverter.ToUInt32(Flash, this.ExpLAN.ActiveOffset) != 0 && BitConverter.ToUInt32(Flash, this.ExpLAN.ActiveOffset) != UInt32.MaxValue)
                    this.ExpLAN.Active.CheckState = CheckState.Checked;
                else
                    this.ExpLAN.Active.CheckState = CheckState.Unchecked;
                if (BitConverter.ToUInt32(Flash, this.ExpLAN.SecuredOffset) != 0 && BitConverter.ToUInt32(Flash, this.ExpLAN.SecuredOffset) != UInt32.MaxValue)
                    this.ExpLAN.Secured.CheckState = CheckState.Checked;
                else
                    this.ExpLAN.Secured.CheckState = CheckState.Unchecked;
                // RSA fields are shown as hex text of their raw bytes; UpdateFlashLAN turns the
                // text back into bytes with HexToBytes.
                this.ExpLAN.RSAd.Text = ByteToHex(ByteRead(Flash, this.ExpLAN.RSAdOffset, this.ExpLAN.RSAdSize));
                this.ExpLAN.RSAe.Text = ByteToHex(ByteRead(Flash, this.ExpLAN.RSAeOffset, this.ExpLAN.RSAeSize));
                this.ExpLAN.RSAn.Text = ByteToHex(ByteRead(Flash, this.ExpLAN.RSAnOffset, this.ExpLAN.RSAnSize));
                if (BitConverter.ToUInt32(Flash, this.ExpLAN.StaticIPOffset) != 0 && BitConverter.ToUInt32(Flash, this.ExpLAN.StaticIPOffset) != UInt32.MaxValue)
                    this.ExpLAN.StaticIP.CheckState = CheckState.Checked;
                else
                    this.ExpLAN.StaticIP.CheckState = CheckState.Unchecked;
                // Address fields are fixed byte blocks shown as dotted text; UpdateFlashLAN parses
                // them back with IPStringToBytes.
                this.ExpLAN.IP.Text = BytesToIPString(ByteRead(Flash, this.ExpLAN.IPOffset, this.ExpLAN.IPSize));
                this.ExpLAN.Gateway.Text = BytesToIPString(ByteRead(Flash, this.ExpLAN.GatewayOffset, this.ExpLAN.GatewaySize));
                this.ExpLAN.Mask.Text = BytesToIPString(ByteRead(Flash, this.ExpLAN.MaskOffset, this.ExpLAN.MaskSize));
            }

            else if(s == "Karta magistrali TUKAN")
            {
                // TUKAN fields are per expander: base TUKANOffset plus TUKANSize times the row
                // index plus the field offset. Example: base 0x100, size 8, row 2 and field offset
                // 1 give 0x100+16+1=0x111.
                this.ExpTUKAN.NetAddr.Text = BytesToIPString(ByteRead(Flash, this.ExpTUKAN.NetAddrOffset + this.ExpTUKAN.TUKANOffset + this.ExpTUKAN.TUKANSize * unitexp, this.ExpTUKAN.NetAddrSize));
                this.ExpTUKAN.MalfTime.Text = BytesToIPString(ByteRead(Flash, this.ExpTUKAN.MalfTimeOffset + this.ExpTUKAN.TUKANOffset + this.ExpTUKAN.TUKANSize * unitexp, this.ExpTUKAN.MalfTimeSize));
            }

            else
            {
                if (s == "CCTV")
                {
                    DataGridViewComboBoxColumn cb = (DataGridViewComboBoxColumn)ExpNames.Columns["CCTVNames"];

                    n = 0;
                    for(; n < ExpNames.RowCount; n++)
                    {
                        // u is the valid byte for output n: the expander's name record starts at
                        // SectionPtr + unitexp*SectionSize, and its valid bytes follow the field
                        // at Offset+Size, one per output. t is the n-th name slot in this
                        // expander's IOs section.
                        int u = Variables[d].SectionPtr + unitexp * Variables[d].SectionSize + Variables[d].Offset + Variables[d].Size + n; // addres of valid byte
                        int t = Variables[c].SectionPtr + unitexp * Variables[c].SectionSize + Variables[c].Size * n; // address of Name

                        byte valid = Flash[u];
                        string name = CStringRead(Flash, t, Variables[c].Size);
                        // A first byte of 1 marks a CCTV reference instead of text, and the second
                        // byte then holds 16 plus the referenced expander index.
                        byte val = Flash[t+1];


                        // An entry is accepted in two cases. The first is valid set (not 0 or
                        // 0xFF) together with either a reference byte 1 plus val in 16..47, or a
                        // first byte other than 1 plus a non-empty name. The second is valid clear
                        // with an empty name. Anything else falls to the else branch.
                        if (((valid != 255 && valid != 0)
                            && (Flash[t] == 1 &&
                                (val >= 16 && val < 48) ||
                                (Flash[t] != 1 && name != "")))
                            || ((valid == 255 || valid == 0) && name == ""))
                        {
                            if (Flash[t] == 1)
                            {
                                // Maps the byte back to its combo item; e.g. val 18 selects item
                                // 2, "Karta CCTV nr 3.".
                                ExpNames["CCTVNames", n].Value = cb.Items[val-16].ToString();
                            }
                            else
                            {
                                // Text names missing from the list are added as extra items so the
                                // combo cell can display them.
                                if (!cb.Items.Contains(name)) cb.Items.Add(name);
                                ExpNames["CCTVNames", n].Value = name;
                            }
                        }
                        else
                        {

                            // An inconsistent entry is logged, its name slot is filled with 0xFF
                            // and its valid byte is set to 0, so merely entering the row changes
                            // the Flash image.
                            print("Błąd podczas wypełniania w ekspanderze " + (unitexp + 1).ToString() + " wyjścia " + (n + 1).ToString() + ". ");

                            if(name == "") println("Valid ustawione, ale nazwa jest pusta.");

                            if(valid == 0)println("Nazwa niepusta, ale valid nieustawione: ");

                            for (int k = 0; k < Variables[c].Size; k++) Flash[t + k] = 255;

                            ExpNames["CCTVNames", n].Value = "";

                            Flash[u] = 0;

                        }
                        ExpNames["CCTVNames", n].Selected = false;
                    }
                }
                else
                {
                    n = 0;
                    for (; n < ExpNames.RowCount; n++)
                    {
                        int u = Variables[d].SectionPtr + unitexp * Variables[d].SectionSize + Variables[d].Offset + Variables[d].Size + n; // addres of valid byte
                        int t = Variables[c].SectionPtr + unitexp * Variables[c].SectionSize + Variables[c].Size * n; // address of Name

                        byte valid = Flash[u];
                        string name = CStringRead(Flash, t, Variables[c].Size);


                        // Same consistency rule without CCTV references: valid set needs a
                        // non-empty name, and valid clear needs an empty one.
                        if (((valid != 255 && valid != 0)
                            && (name != ""))
                            || ((valid == 255 || valid == 0) && name == ""))
                        {
                            ExpNames["Names", n].Value = name;
                        }
                        else
                        {

                            print("Błąd podczas wypełniania w ekspanderze " + (unitexp + 1).ToString() + " wyjścia " + (n + 1).ToString() + ". ");

                            if (name == "") println("Valid ustawione, ale nazwa jest pusta.");

                            if (valid == 0) println("Nazwa niepusta, ale valid nieustawione: ");

                            for (int k = 0; k < Variables[c].Size; k++) Flash[t + k] = 255;

                            ExpNames["Names", n].Value = "";

                            Flash[u] = 0;

                        }
                        ExpNames["Names", n].Selected = false;
                    }
                }
            }
        } // ExpEnter

        /// <summary>
        /// Saves the cell's current value in OldValue and the edited text in NewValue for
        /// UpdateFlashExpNames. It never sets e.Cancel, so a rejected edit is undone by copying
        /// OldValue into NewValue.
        /// </summary>
        private void ValidateExpNames(object sender, DataGridViewCellValidatingEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;

            OldValue = grid[e.ColumnIndex, e.RowIndex].Value;
            NewValue = e.FormattedValue;

            if (grid.Columns[e.ColumnIndex].Name == "Names")
            {
                int a = VarToI("IOs", "Nazwa 1");

                // Over-long names are cut to Max characters; e.g. with Max 16 only the first 16
                // are kept. Names shorter than Min are refused with a message.
                if (NewValue.ToString().Length > Variables[a].Max) NewValue = NewValue.ToString().Substring(0, (int)Variables[a].Max);

                if (NewValue.ToString().Length < Variables[a].Min)
                {
                    print("Pole nie może być krótsze niż " + Variables[a].Min.ToString() + " znaków.\r\n");
                    NewValue = OldValue;
                }
            }

            // For CCTV cells NewValue always reverts to OldValue, but UpdateFlashExpNames reads
            // the cell value directly for that column rather than NewValue.
            if (grid.Columns[e.ColumnIndex].Name == "CCTVNames")
            {
                NewValue = OldValue;
            }
        } // ValidateExpNames

        /// <summary>
        /// Writes the validated edit of row e.RowIndex into Flash for expander unitexp. t is that
        /// output's name slot and u its valid byte, using the same layout ExpEnter reads.
        /// Afterwards it refreshes the Exp counts and prints the slot bytes.
        /// </summary>
        private void UpdateFlashExpNames(object sender, DataGridViewCellEventArgs e)
        {
            DataGridView grid = (DataGridView)sender;
            int j = VarToI("IOs", "Nazwa 1");
            int d = VarToI("Exp", "Nazwa");
            int t = Variables[j].SectionPtr + unitexp * Variables[j].SectionSize + e.RowIndex * Variables[j].Size; //Names address
            int u = Variables[d].SectionPtr + unitexp * Variables[d].SectionSize + Variables[d].Offset + Variables[d].Size + e.RowIndex; // valid address

            if (grid.Columns[e.ColumnIndex].Name == "Names")
            {
                // Writes NewValue back so a truncated or restored value is what the cell shows.
                grid[e.ColumnIndex, e.RowIndex].Value = NewValue;

                if (NewValue.ToString() == "")
                {
                    // An empty name means erased: the slot is filled with 0xFF and valid is set to
                    // 0, a pair that ExpEnter accepts as a consistent empty entry.
                    for (int i = 0; i < Variables[j].Size; i++) Flash[t + i] = 0xFF;
                    Flash[u] = 0x00; // invalid
                }
                else
                {
                    // StringToByte receives the slot size; the copy length is the length of the
                    // returned array.
                    byte[] ByteString = StringToByte(NewValue.ToString(), Variables[j].Size);
                    Buffer.BlockCopy(ByteString, 0, Flash, t, ByteString.Length);
                    Flash[u] = 0x01; // valid
                }
                PopulateExpWyWe();
                printhex(t, Variables[j].Size);
                
            }
            else if (grid.Columns[e.ColumnIndex].Name == "CCTVNames")
            {
                DataGridViewComboBoxColumn CCTVColumn = (DataGridViewComboBoxColumn)ExpNames.Columns["CCTVNames"];
                DataGridView Exp = FindGrid("Exp");

                // Finds which CCTV item was picked; item i is stored as marker 1 followed by 16+i,
                // e.g. the second item stores 1, 17. When the last index is reached without a
                // match, the value is handled as empty or as free text.
                for(int i = 0; i < Exp.RowCount; i++)
                {
                    if (grid[e.ColumnIndex, e.RowIndex].Value == CCTVColumn.Items[i])
                    {
                        Flash[t] = 1;
                        Flash[t + 1] = (byte)(16+i);
                        Flash[u] = 0x01; // valid

                        break;
                    }
                    else if (i == Exp.RowCount - 1)
                    {
                        if (grid[e.ColumnIndex, e.RowIndex].Value == null || grid[e.ColumnIndex, e.RowIndex].Value.ToString() == "")
                        {
                            for (int k = 0; k < Variables[j].Size; k++) Flash[t + k] = 0xFF;
                            Flash[u] = 0x00; // invalid
                        }
                        else
                        {
                            byte[] ByteString = StringToByte(grid[e.ColumnIndex, e.RowIndex].Value.ToString(), Variables[j].Size);
                            Buffer.BlockCopy(ByteString, 0, Flash, t, ByteString.Length);
                            Flash[u] = 0x01; // valid
                        }
                    }
                }
                PopulateExpWyWe();
                printhex(t, Variables[j].Size);
            }
        }

        /// <summary>
        /// Recomputes the "used / total" text for each Exp row from Flash. The type byte gives the
        /// output count through Values/Outs, and the valid bytes after the expander's name field
        /// are counted. Example: a type with 8 outputs, where only two valid bytes are neither 0
        /// nor 0xFF, shows "2 / 8".
        /// </summary>
        void PopulateExpWyWe()
        {
            DataGridView Exp = FindGrid("Exp");

            for (int i = 0; i < Exp.RowCount; i++)
            {
                int a = VarToI("IOs", "Nazwa 1");
                int b = VarToI("Exp", "Typ");

                // q is the type byte for expander i, offset by the Offset of the IOs name variable
                // a.
                int q = Variables[b].SectionPtr + i * Variables[b].SectionSize + Variables[a].Offset;

                int n = 0; // how many outs

                int j = 0;
                // Same lookup as in ExpEnter, but matched on the stored byte instead of the
                // display text; an unmatched byte leaves n at 0, so the row shows "0 / 0".
                for (; j < Variables[b].Values.Count; j++) // my crazy combobox element value lookup
                {
                    if (Flash[q] == Variables[b].Values[j])
                    {
                        n = Variables[b].Outs[j];
                        break;
                    }
                }

                int m = 0; // used

                int c = VarToI("Exp", "Nazwa");
                Variable v = Variables[c];
                int p = v.SectionPtr + i * v.SectionSize + v.Offset + v.Size;

                j = 0;
                for (; j < n; j++) // how many are used
                {
                    // Only 0x00 and 0xFF count as unused, the same rule ExpEnter applies to valid
                    // bytes.
                    if (Flash[p + j] != 0x00 && Flash[p + j] != 0xFF) m++;
                }

                Exp["IOsColumn", i].Value = m.ToString() + " / " + n.ToString();

            }
        }

        /// <summary>
        /// Writes the GSM enable flag as a 4-byte UInt32 in BitConverter's byte order: 1 when
        /// checked, 0 otherwise. ExpEnter reads any value other than 0 and 0xFFFFFFFF as checked.
        /// </summary>
        private void GSMActiveChanged(object sender, EventArgs e)
        {
            UInt32 active;
            if (this.ExpGSM.Active.CheckState == CheckState.Checked) active = 1;
            else active = 0;

            byte[] bytes = BitConverter.GetBytes(active);
            Buffer.BlockCopy(bytes, 0, Flash, this.ExpGSM.ActiveOffset, bytes.Length);
            printhex(this.ExpGSM.ActiveOffset, 4);
        }

        private void LANActiveChanged(object sender, EventArgs e)
        {
            UInt32 active;
            // LAN uses 0xA5A55A5A for on and all ones for off. Both read back correctly through
            // ExpEnter's rule, since the first is neither 0 nor all ones.
            if (this.ExpLAN.Active.CheckState == CheckState.Checked) active = 0xA5A55A5A;
            else active = UInt32.MaxValue;

            byte[] bytes = BitConverter.GetBytes(active);
            Buffer.BlockCopy(bytes, 0, Flash, this.ExpLAN.ActiveOffset, bytes.Length);
            printhex(this.ExpLAN.ActiveOffset, 4);
        }

        /// <summary>
        /// Maps the sending checkbox to a Flash offset and bit number for one of two outputs, then
        /// sets or clears just that bit. Example: checking bit 2 turns 0x01 into 0x05, and
        /// unchecking it turns 0x05 back into 0x01. Any other sender returns without touching
        /// Flash.
        /// </summary>
        private void OutputsChanged(object sender, EventArgs e)
        {
            int offset, bit;
            bool isChecked;

            if (sender == this.ExpOutputs.chb1_out1)
            {
                offset = this.ExpOutputs.out1_offset; bit = this.ExpOutputs.out1_op1; isChecked = this.ExpOutputs.chb1_out1.Checked;
            }
            else if (sender == this.ExpOutputs.chb2_out1)
            {
                offset = this.ExpOutputs.out1_offset; bit = this.ExpOutputs.out1_op2; isChecked = this.ExpOutputs.chb2_out1.Checked;
            }
            else if (sender == this.ExpOutputs.chb3_out1)
            {
                offset = this.ExpOutputs.out1_offset; bit = this.ExpOutputs.out1_op3; isChecked = this.ExpOutputs.chb3_out1.Checked;
            }
            else if (sender == this.ExpOutputs.chb4_out1)
            {
                offset = this.ExpOutputs.out1_offset; bit = this.ExpOutputs.out1_op4; isChecked = this.ExpOutputs.chb4_out1.Checked;
            }
            else if (sender == this.ExpOutputs.chb1_out2)
            {
                offset = this.ExpOutputs.out2_offset; bit = this.ExpOutputs.out2_op1; isChecked = this.ExpOutputs.chb1_out2.Checked;
            }
            else if (sender == this.ExpOutputs.chb2_out2)
            {
                offset = this.ExpOutputs.out2_offset; bit = this.ExpOutputs.out2_op2; isChecked = this.ExpOutputs.chb2_out2.Checked;
            }
            else if (sender == this.ExpOutputs.chb3_out2)
            {
                offset = this.ExpOutputs.out2_offset; bit = this.ExpOutputs.out2_op3; isChecked = this.ExpOutputs.chb3_out2.Checked;
            }
            else if (sender == this.ExpOutputs.chb4_out2)
            {
                offset = this.ExpOutputs.out2_offset; bit = this.ExpOutputs.out2_op4; isChecked = this.ExpOutputs.chb4_out2.Checked;
            }
            else return;

            byte options = Flash[offset];
            if (isChecked) options |= (byte)(1 << bit);
            else options &= (byte)~(1 << bit);
            Flash[offset] = options;
        }

        /// <summary>
        /// Writes 1 or 0 as four bytes at SecuredOffset; ExpEnter shows the box checked for 1.
        /// </summary>
        private void LANSecuredChanged(object sender, EventArgs e)
        {
            UInt32 secured;
            if (this.ExpLAN.Secured.CheckState == CheckState.Checked) secured = 1;
            else secured = 0;

            Buffer.BlockCopy(BitConverter.GetBytes(secured), 0, Flash, this.ExpLAN.SecuredOffset, 4);
            printhex(this.ExpLAN.SecuredOffset, 4);
        }

        /// <summary>
        /// Same four-byte 1/0 scheme for the static IP flag.
        /// </summary>
        private void LANStaticIPChanged(object sender, EventArgs e)
        {
            UInt32 staticIP;
            if (this.ExpLAN.StaticIP.CheckState == CheckState.Checked) staticIP = 1;
            else staticIP = 0;

            Buffer.BlockCopy(BitConverter.GetBytes(staticIP), 0, Flash, this.ExpLAN.StaticIPOffset, 4);
            printhex(this.ExpLAN.StaticIPOffset, 4);
        }

        /// <summary>
        /// Rejects the PIN unless it has exactly PINSize - 1 characters, all digits 0..9; setting
        /// e.Cancel keeps focus in the box. Example: with PINSize 5, "1234" passes while "123" and
        /// "12a4" fail.
        /// </summary>
        private void ValidateGSM(object sender, CancelEventArgs e)
        {
            string pin = this.ExpGSM.PIN.Text;

            if (pin.Length != this.ExpGSM.PINSize - 1) e.Cancel = true;

            foreach (char digit in pin)
            {
                if (digit < '0' || digit > '9') e.Cancel = true;
            }

            if (e.Cancel) println("Błąd wprowadzania kodu PIN - kod PIN składa się z czterech cyfr");
        }

        private void ValidateLAN(object sender, CancelEventArgs e)
        {
        }

        /// <summary>
        /// Picks the GSM field by the sender's Name, converts its text with StringToByte to the
        /// field size and copies it into Flash at the field offset. An unknown name logs an error
        /// and writes an empty string over the PIN field.
        /// </summary>
        private void UpdateFlashGSM(object sender, EventArgs e)
        {
            TextBox box = (TextBox)sender;
            string text;
            int offset, size;

            switch (box.Name)
            {
                case "PIN":
                    text = this.ExpGSM.PIN.Text;
                    offset = this.ExpGSM.PINOffset;
                    size = this.ExpGSM.PINSize;
                    break;
                case "APN":
                    text = this.ExpGSM.APN.Text;
                    offset = this.ExpGSM.APNOffset;
                    size = this.ExpGSM.APNSize;
                    break;
                case "User":
                    text = this.ExpGSM.User.Text;
                    offset = this.ExpGSM.UserOffset;
                    size = this.ExpGSM.UserSize;
                    break;
                case "Pass":
                    text = this.ExpGSM.Pass.Text;
                    offset = this.ExpGSM.PassOffset;
                    size = this.ExpGSM.PassSize;
                    break;
                default:
                    text = "";
                    offset = this.ExpGSM.PINOffset;
                    size = this.ExpGSM.PINSize;
                    println("Błąd funkcji UpdateFlashGSM");
                    break;
            }

            byte[] ByteString = StringToByte(text, size);
            Buffer.BlockCopy(ByteString, 0, Flash, offset, ByteString.Length);
            printhex(offset, size);
        }

        /// <summary>
        /// Same dispatch for LAN fields, but the conversion depends on the field: IPStringToBytes
        /// for the addresses, HexToBytes sized to the field for the RSA values, StringToByte
        /// otherwise. The copy length comes from the converted array, while printhex shows size
        /// bytes. An unknown name writes an empty string at the RSAe offset.
        /// </summary>
        private void UpdateFlashLAN(object sender, EventArgs e)
        {
            TextBox box = (TextBox)sender;
            string name = box.Name;
            string text;
            int offset, size;

            switch (name)
            {
                case "RSAd":
                    text = this.ExpLAN.RSAd.Text;
                    offset = this.ExpLAN.RSAdOffset;
                    size = this.ExpLAN.RSAdSize;
                    break;
                case "RSAe":
                    text = this.ExpLAN.RSAe.Text;
                    offset = this.ExpLAN.RSAeOffset;
                    size = this.ExpLAN.RSAeSize;
                    break;
                case "RSAn":
                    text = this.ExpLAN.RSAn.Text;
                    offset = this.ExpLAN.RSAnOffset;
                    size = this.ExpLAN.RSAnSize;
                    break;
                case "IP":
                    text = this.ExpLAN.IP.Text;
                    offset = this.ExpLAN.IPOffset;
                    size = this.ExpLAN.IPSize;
                    break;
                case "Gateway":
                    text = this.ExpLAN.Gateway.Text;
                    offset = this.ExpLAN.GatewayOffset;
                    size = this.ExpLAN.GatewaySize;
                    break;
                case "Mask":
                    text = this.ExpLAN.Mask.Text;
                    offset = this.ExpLAN.MaskOffset;
                    size = this.ExpLAN.MaskSize;
                    break;
                default:
                    text = "";
                    offset = this.ExpLAN.RSAeOffset;
                    size = this.ExpLAN.RSAeSize;
                    println("Błąd funkcji UpdateFlashLAN");
                    break;
            }

            byte[] bytes;
            if (name == "IP" || name == "Gateway" || name == "Mask")
            {
                bytes = IPStringToBytes(text);
            }
            else if (name == "RSAd" || name == "RSAe" || name == "RSAn")
            {
                bytes = HexToBytes(text, size);
            }
            else
            {
                bytes = StringToByte(text, size);
            }

            Buffer.BlockCopy(bytes, 0, Flash, offset, bytes.Length);
            printhex(offset, size);
        }
    }
}
