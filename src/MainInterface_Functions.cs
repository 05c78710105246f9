/*
 * Maps a list of variable descriptions onto editor grids and keeps those grids in step with a byte
 * image held in Flash. InitializeEditor builds one column per entry of Variables on the grid whose
 * Name matches the entry's Section. Each column is named "Col" plus the entry's index, and later
 * handlers find the entry again by parsing that name. EnableEditor fills every grid from Flash
 * once an image is loaded. For each cell edit, Validate corrects the typed text into the shared
 * fields OldValue and NewValue; UpdateFlash then writes NewValue into the cell and encodes it into
 * Flash, so Validate must run first for the same cell.
 */
using System;
using System.Windows.Forms;
using System.Resources;
using System.Collections.Generic;

namespace WindowsApplication1
{
    partial class MainInterface
    {
        /// <summary>
        /// Column order on each grid follows the order of entries in Variables, and the name "Col"
        /// + i is the only link from a column back to entry i; Validate, UpdateFlash and
        /// FlashEraseRow all depend on it.
        /// </summary>
        void InitializeEditor()
        {
            for (int i = 0; i < Variables.Count; i++)
            {
                DataGridView DGV = new DataGridView();
                // Picks the grid whose Name equals the entry's Section; if no grid matches, DGV
                // stays the unattached grid created just above and the column is added to it.
                for (int j = 0; j < Grids.Count; j++) if (Grids[j].Name == Variables[i].Section) { DGV = Grids[j]; break; }

                // The "Stany" entry of "Alarm" is tested before Type, so it gets a fixed read-only
                // column whatever its Type is, and its ExtraIndex is taken from AlarmExtraIndex.
                if ((Variables[i].Section == "Alarm") && (Variables[i].Name == "Stany"))
                {
                    DGV.Columns.Add("Col" + i.ToString(), Variables[i].Name);
                    DGV.Columns["Col" + i.ToString()].SortMode = DataGridViewColumnSortMode.NotSortable;
                    DGV.Columns["Col" + i.ToString()].Resizable = DataGridViewTriState.False;
                    // About 6 pixels per header character plus 10, but at least 50; a 9-letter
                    // name gives max(50, 64) = 64.
                    DGV.Columns["Col" + i.ToString()].Width = Math.Max(50, 10 + 6 * Variables[i].Name.Length);
                    DGV.Columns["Col" + i.ToString()].ReadOnly = true;
                    Variables[i].ExtraIndex = AlarmExtraIndex;
                }
                else
                    if (Variables[i].Type == "bitfield")
                    {
                        // Bitfield cells are never typed into directly in this grid; each bitfield
                        // gets an extra grid set up below.
                        DGV.Columns.Add("Col" + i.ToString(), Variables[i].Name);
                        DGV.Columns["Col" + i.ToString()].SortMode = DataGridViewColumnSortMode.NotSortable;
                        DGV.Columns["Col" + i.ToString()].Resizable = DataGridViewTriState.False;
                        DGV.Columns["Col" + i.ToString()].ReadOnly = true;
                        // Width fits either the header or two characters per byte of Size at 7
                        // pixels each; Size 2 with a 4-letter name gives max(34, 38) = 38.
                        DGV.Columns["Col" + i.ToString()].Width = Math.Max(10 + 6 * Variables[i].Name.Length, 10 + 7 * Variables[i].Size * 2);

                            // Three "Logic" bitfields override the width with a fixed value and
                            // use dedicated extra-grid initialisers that take no index; every
                            // other bitfield hooks the grid's CellEnter to BitfieldEnter and gets
                            // a generic extra grid for entry i.
                            if (Variables[i].Section == "Logic" && Variables[i].Name == "Tryb")
                        {
                            DGV.Columns["Col" + i.ToString()].Width = 80;
                            InitializeLogicModeExtraGrid();
                        }
                        else if (Variables[i].Section == "Logic" && Variables[i].Name == "Czas")
                        {
                            DGV.Columns["Col" + i.ToString()].Width = 80;
                            InitializeLogicTimeExtraGrid();
                        }
                        else if (Variables[i].Section == "Logic" && Variables[i].Name == "Tablica Prawdy")
                        {
                            DGV.Columns["Col" + i.ToString()].Width = 90;
                            InitializeLogicTruthTableExtraGrid();
                        }
                        else
                        {
                            DGV.CellEnter += BitfieldEnter;
                            InitializeExtraGrid(i, DGV);
                        }
                    }
                    else
                        if ((Variables[i].Type == "string") || (Variables[i].Type == "strict"))
                        {
                            DGV.Columns.Add("Col" + i.ToString(), Variables[i].Name);
                            DGV.Columns["Col" + i.ToString()].SortMode = DataGridViewColumnSortMode.NotSortable;
                            DGV.Columns["Col" + i.ToString()].Resizable = DataGridViewTriState.False;
                            // Text columns are sized from Max, the character limit Validate
                            // enforces; a 5-letter name with Max 16 gives max(40, 122) = 122
                            // pixels.
                            DGV.Columns["Col" + i.ToString()].Width = Math.Max(10 + 6 * Variables[i].Name.Length, 10 + 7 * (int)Variables[i].Max);
                            if (Variables[i].ReadOnly) DGV.Columns["Col" + i.ToString()].ReadOnly = true;
                        }
                        else
                            if (Variables[i].Type == "combo")
                            {
                                // The column's items are the entry's Texts in order; UpdateFlash
                                // later uses a text's position in Texts to pick the number at the
                                // same position in Values.
                                DataGridViewComboBoxColumn DGVCB = new DataGridViewComboBoxColumn();
                                DGVCB.Name = "Col" + i.ToString();
                                DGVCB.HeaderText = Variables[i].Name;

                                for (int j = 0; j < Variables[i].Texts.Count; j++) DGVCB.Items.Add(Variables[i].Texts[j]);
                                DGV.Columns.Add(DGVCB);
                                DGV.Columns["Col" + i.ToString()].SortMode = DataGridViewColumnSortMode.NotSortable;
                                DGV.Columns["Col" + i.ToString()].Resizable = DataGridViewTriState.False;
                                int tekstmax = 0;

                                for (int j = 0; j < Variables[i].Texts.Count; j++) tekstmax = Math.Max(tekstmax, Variables[i].Texts[j].Length);
                                // The width fits either the header or the longest item text; the
                                // longest text of 8 characters with a 6-letter name gives max(46,
                                // 84) = 84.
                                DGV.Columns["Col" + i.ToString()].Width = Math.Max(10 + 6 * Variables[i].Name.Length, 28 + 7 * tekstmax);
                                ConnectOnClickUpdateEvent(DGVCB);
                                if (Variables[i].ReadOnly) DGV.Columns["Col" + i.ToString()].ReadOnly = true;
                            }
                            else
                                if (Variables[i].Type == "uint")
                                {
                                    DGV.Columns.Add("Col" + i.ToString(), Variables[i].Name);
                                    DGV.Columns["Col" + i.ToString()].SortMode = DataGridViewColumnSortMode.NotSortable;
                                    DGV.Columns["Col" + i.ToString()].Resizable = DataGridViewTriState.False;
                                    DGV.Columns["Col" + i.ToString()].Width = Math.Max(50, 10 + 6 * Variables[i].Name.Length);
                                    if (Variables[i].ReadOnly) DGV.Columns["Col" + i.ToString()].ReadOnly = true;
                                }
                                else
                                {
                                    // Any other Type gets no column; the type is reported through
                                    // print and the loop goes on.
                                    print("Nieznany typ zmiennej " + Variables[i].Type + "\r\n");
                                }
                // On the "Users" grid, rows 0 and 1 are locked in every column except "Pierwsze
                // Hasło" and "Drugie Hasło". Because this indexes rows 0 and 1, that grid must
                // already hold at least two rows when this runs.
                if (DGV.Name == "Users" && Variables[i].Name != "Pierwsze Hasło" && Variables[i].Name != "Drugie Hasło")
                {
                    DGV["Col" + i.ToString(), 0].ReadOnly = true;
                    DGV["Col" + i.ToString(), 1].ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// Runs once a Flash image is available. It enables save and close, and enables upload when
        /// download is enabled. It sets FlashValid and shows the tree, then fills the grids. Combo
        /// item lists are filled before the PopulateVariable pass, or re-applied after it. The I/O,
        /// output and function-number views are built last, from the grids populated by then.
        /// </summary>
        void EnableEditor()
        {
            SaveCallaviaItem.Enabled = true;
            if (DownloadItem.Enabled) UploadItem.Enabled = true;
            FlashValid = true;

            DGVSplit.Panel2.Hide();
            TVSplit.Visible = true;
            CloseCallaviaItem.Enabled = true;
            TV.Nodes["Flash"].Expand();
            TV.Visible = true;
            ExitImmediately = false;

            History.FlashToDays();
            PopulateHistory();

            // Rebuilds ExpTukanTokens from Flash. For each "Exp" row whose record starts with 12
            // ("Rozszerzony Tukan"), the 32-bit value at NetAddrOffset becomes the key and its
            // BytesToIPString text becomes the value. A key already present is skipped, so each
            // distinct value appears once.
            ExpTukanTokens.Clear();
            DataGridView DGV = FindGrid("Exp");
            for (int j = 0; j < DGV.Rows.Count; j++)
            {
                int it = VarToI("Exp", "Typ");
                int pos = Variables[it].SectionPtr + j * Variables[it].SectionSize;
                if (Flash[pos] == 12) // Rozszerzony Tukan
                {
                    if (!ExpTukanTokens.ContainsKey((int)BitConverter.ToUInt32(Flash, pos + ExpTUKAN.NetAddrOffset)))
                        ExpTukanTokens.Add((int)BitConverter.ToUInt32(Flash, pos + ExpTUKAN.NetAddrOffset), BytesToIPString(ByteRead(Flash, pos + ExpTUKAN.NetAddrOffset, ExpTUKAN.NetAddrSize)));
                }
            }
            // The token map becomes the item list of column 5 of "Tukans", with texts from Values
            // and numbers from Keys in the dictionary's matching order; this happens before the
            // PopulateVariable pass below sets that column's values.
            FillComboColumnItems((DataGridViewComboBoxColumn)FindGrid("Tukans").Columns[5], new List<string>(ExpTukanTokens.Values), new List<int>(ExpTukanTokens.Keys), false, true);
            
            for (int i = 0; i < Variables.Count; i++)
                PopulateVariable(i);

            // The sensor expander items are filled after the full pass, so the "Ekspander" entry
            // of "Sensors" is populated a second time against the new item list.
            FillComboColumnItemsWithSensorExpanders();
            PopulateVariable(VarToI("Sensors", "Ekspander"));

            PopulateExpWyWe();
            PopulateTukansWyWe();
            PopulateGroupsWeWy();

            // For each "Tukans" row, the displayed "Typ" text is mapped back to its number through
            // Texts and Values. Rows showing "" or "-", unknown texts and a number of 0 are
            // skipped. A number with an entry in TukansIOsSettings has its FlowSection populated
            // at 142080 plus 256 per row, so row 2 uses 142592.
            DGV = FindGrid("Tukans");
            for (int j = 0; j < DGV.RowCount; j++)
            {
                int var2 = VarToI("Tukans", "Typ");
                string val = DGV["Col" + var2.ToString(), j].Value.ToString();
                if (val != "" && val != "-")
                {
                    uint valInt = 0;
                    for (int i = 0; i < Variables[var2].Texts.Count; i++)
                    {
                        if (Variables[var2].Texts[i] == val)
                        {
                            valInt = Variables[var2].Values[i];
                            break;
                        }
                    }
                    if (valInt != 0)
                    {
                        FlowSection FS;
                        
                        if (TukansIOsSettings.TryGetValue((int)valInt, out FS))
                        {
                            PopulateFlowSection(FS, 142080 + j * 256);
                        }
                    }
                }
            }

            FillExpanderOutputs();
            FillTukansOutputs();

            PopulateFlowSection(Remote, 0);
            PopulateLogicFunctionNumbers();
            PopulateSequenceFunctionNumbers();
            PopulateComplexStateFunctionNumbers();
            PopulateAlarmFunctionNumbers();
        }

        /// <summary>
        /// Never sets e.Cancel. Instead it leaves its verdict in NewValue, either corrected or
        /// reset to OldValue, and UpdateFlash writes that into the cell and into Flash.
        /// </summary>
        void Validate(object sender, DataGridViewCellValidatingEventArgs e)
        {
            
                DataGridView DGV = (DataGridView)sender;
                // These columns do not follow the "Col" + index naming parsed below; "ColErase",
                // for one, would make int.Parse fail on "Erase".
                if (e.ColumnIndex == 0) return;
                if (DGV.Columns[e.ColumnIndex].Name == "ColErase") return;
                if (DGV.Columns[e.ColumnIndex].Name == "IOsColumn") return;
                if (DGV.Columns[e.ColumnIndex].Name == "OutsColumn") return;

                OldValue = DGV[e.ColumnIndex, e.RowIndex].Value;
                NewValue = e.FormattedValue;

                // Strips the three-letter prefix, so "Col12" selects entry 12 of Variables.
                int index = int.Parse(DGV.Columns[e.ColumnIndex].Name.Substring(3));

                // For "string", over-long text is cut to Max characters first and only then
                // checked against Min; text shorter than Min is reported and the previous value
                // restored.
                if (Variables[index].Type == "string")
                {
                    if (NewValue.ToString().Length > (int)Variables[index].Max) NewValue = NewValue.ToString().Substring(0, (int)Variables[index].Max);
                    if (NewValue.ToString().Length < (int)Variables[index].Min)
                    {
                        print("Pole nie może być krótsze niż " + Variables[index].Min.ToString() + " znaków.\r\n");
                        NewValue = OldValue;
                    }
                }
                else
                    if (Variables[index].Type == "strict")
                    {
                        // For "strict", the Min check comes first and truncation second. Then, at
                        // each position where Validator has 'd', the character must be a digit;
                        // positions past either length go unchecked. With Validator "dd", "1a" is
                        // rejected and "12x" passes.
                        if (NewValue.ToString().Length < (int)Variables[index].Min)
                        {
                            print("Pole nie może być krótsze niż " + Variables[index].Min.ToString() + " znaków.\r\n");
                            NewValue = OldValue;
                        }
                        else
                        {
                            if (NewValue.ToString().Length > (int)Variables[index].Max) NewValue = NewValue.ToString().Substring(0, (int)Variables[index].Max);
                            for (int i = 0; i < Math.Min(Variables[index].Validator.Length, NewValue.ToString().Length); i++)
                            {
                                char c = NewValue.ToString()[i];
                                if (Variables[index].Validator[i] == 'd')
                                {
                                    if (c < '0' || c > '9')
                                    {
                                        print("W polu należy wprowadzać tylko cyfry\r\n");
                                        NewValue = OldValue;
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    else
                        if (Variables[index].Type == "uint")
                        {
                            // For "uint", empty text is kept as it is. A number outside [Min, Max]
                            // is replaced by the bound itself, so 300 with Max 255 becomes 255.
                            // Text that uint.Parse rejects, including negative numbers, restores
                            // the old value.
                            uint value = 0;
                            Console.WriteLine(Variables[index].Max.ToString());
                            if (NewValue.ToString() != null && NewValue.ToString() != "")
                            {
                                try
                                {
                                    value = uint.Parse(NewValue.ToString());
                                    if (value < Variables[index].Min) NewValue = Variables[index].Min;
                                    if (value > Variables[index].Max) NewValue = Variables[index].Max;
                                }
                                catch
                                {
                                    print("Wpisana wartość nie jest dodatnią liczbą całkowitą\r\n");
                                    NewValue = OldValue;
                                }
                            }
                        }

                // Display "Adres" values must differ between rows, except "-", which may repeat; a
                // duplicate is reported and the old value kept.
                if (Variables[index].Section == "Display"
                    && Variables[index].Name == "Adres")
                {
                    if (NewValue.ToString() != "-")
                    {
                        DataGridView DGV2 = FindGrid("Display");
                        for (int i = 0; i < DGV2.RowCount; i++)
                        {
                            if (i == e.RowIndex) { }
                            else if (NewValue.ToString() == DGV2["Col" + index.ToString(), i].Value.ToString())
                            {
                                println("Nie można nadać dwóch takich samych adresów");
                                NewValue = OldValue;
                                break;
                            }
                        }
                    }
                }

                // GroupsExtra entries are kept packed from the top, comparing column 1. A row may
                // hold "-" only if it is the last row or the next row is "-". A row may hold any
                // other value only if it is the first row or the previous row is not "-".
                if (Variables[index].Section == "GroupsExtra")
                {
                    if (NewValue.ToString() == "-"
                        && e.RowIndex != DGV.RowCount - 1
                        && DGV[1, e.RowIndex + 1].Value.ToString() != "-")
                    {
                        NewValue = OldValue;
                    }
                    else if (NewValue.ToString() != "-"
                        && e.RowIndex != 0
                        && DGV[1, e.RowIndex - 1].Value.ToString() == "-")
                    {
                        NewValue = OldValue;
                    }
                    else
                    {
                        // An accepted change updates the count before the first space in
                        // GroupsExtraParentCell's text. Going from "-" to a value adds one and the
                        // reverse subtracts one, so "3 abc" becomes "4 abc"; other changes keep
                        // the count. The text must start with an integer followed by a space.
                        string str = GroupsExtraParentCell.Value.ToString();
                        int num = Int32.Parse(str.Substring(0, str.IndexOf(' ')));
                        string OldValueStr = "";
                        if (OldValue != null) OldValueStr += OldValue.ToString();
                        string NewValueStr = "";
                        if (NewValue != null) NewValueStr += NewValue.ToString();
                        if (OldValueStr == "-" && NewValueStr != "-") num++;
                        else if (OldValueStr != "-" && NewValueStr == "-") num--;
                        GroupsExtraParentCell.Value = (num + str.Substring(str.IndexOf(' ')));
                    }
                }
            
        }

        /// <summary>
        /// Takes the edit from the NewValue and OldValue fields rather than from the event, and
        /// computes the byte offset of entry index in this row. It encodes the value by Type and
        /// Size, then runs section follow-ups: Tukans address fields, an optional hex dump and a
        /// record header for four sections.
        /// </summary>
        void UpdateFlash(object sender, DataGridViewCellEventArgs e) // e.RowIndex, e.ColumnIndex
        {
            DataGridView DGV = (DataGridView)sender;
            if (e.ColumnIndex == 0) return;
            if (DGV.Columns[e.ColumnIndex].Name == "ColErase") return;
            if (DGV.Columns[e.ColumnIndex].Name == "IOsColumn") return;
            if (DGV.Columns[e.ColumnIndex].Name == "OutsColumn") return;

            int index = int.Parse(DGV.Columns[e.ColumnIndex].Name.Substring(3));
            int row = e.RowIndex;

            // From here the cell shows whatever Validate settled on, including a value reset to
            // OldValue.
            DGV[e.ColumnIndex, e.RowIndex].Value = NewValue; // Jeżeli zmiana jest nieprawidłowa to i tak poniżej skrypt ją poprawi

            // Default layout is the section base, plus one record per row, plus the field offset:
            // SectionPtr 1000, SectionSize 32, row 2 and Offset 4 give 1068. "Rezystancja" of
            // "Outputs" instead treats Offset as an absolute base with Size-byte slots, so row 3
            // with Size 2 lands at Offset + 6.
            int offset = Variables[index].SectionPtr + row * Variables[index].SectionSize + Variables[index].Offset;
            if (Variables[index].Section == "Outputs"
                && Variables[index].Name == "Rezystancja")
                offset = Variables[index].Offset + row * Variables[index].Size;
            // GroupIOsClear runs only when the type really changed; picking the same type again
            // leaves the group untouched.
            if (Variables[index].Section == "Groups" && Variables[index].Name == "Typ")
            {
                //automatycznie usuń wejścia
                if (!NewValue.Equals(OldValue))
                    GroupIOsClear(sender, e);
            }
            else
                if (Variables[index].Section == "GroupsExtra")
                {
                    // GroupsExtra offsets are relative to a "Groups" record. The offset above is
                    // shifted by the Groups section base plus unitgroups records of that section,
                    // so the bytes land inside the group selected by unitgroups.
                    int grouppos = VarToI("Groups", "Nazwa");
                    offset += Variables[grouppos].SectionPtr + unitgroups * Variables[grouppos].SectionSize;
                }
                else
                    if (Variables[index].Section == "Alarm" && Variables[index].Name == "Stany")
                    {
                        // Nothing is written for the "Stany" entry of "Alarm": its bytes are
                        // dumped and the method returns before every later step.
                        printhex(offset, Variables[index].Size);
                        return;
                    }

            if (Variables[index].Type == "string" || Variables[index].Type == "strict")
            {
                // An empty text fills the whole field with 0xFF rather than zeros.
                if (NewValue.ToString() == "")
                {
                    byte[] bytearray = new byte[Variables[index].Size];
                    for (int i = 0; i < Variables[index].Size; i++)
                        bytearray[i] = 255;
                    Buffer.BlockCopy(bytearray, 0, Flash, offset, bytearray.Length);
                }
                else
                {
                    // Non-empty text fills exactly Size bytes, one per character: longer text is
                    // cut and shorter text is padded with 0. The listed letters go through the
                    // table below, and any other character keeps only the low 8 bits of its code.
                    // For example, "AB" with Size 4 gives 41 42 00 00 hex.
                    string tekst = NewValue.ToString();
                    char[] bajty = tekst.ToCharArray();
                    byte[] bytearray = new byte[Variables[index].Size];
                    int liczbabajtow = bytearray.Length;
                    for (int i = 0; i < liczbabajtow; i++)
                    {
                        if (i < bajty.Length)
                            switch(bajty[i])
                            {
                                case 'Ć': bytearray[i] = 198; break;
                                case 'ć': bytearray[i] = 230; break;
                                case 'Ł': bytearray[i] = 163; break;
                                case 'Ą': bytearray[i] = 165; break;
                                case 'ł': bytearray[i] = 179; break;
                                case 'ą': bytearray[i] = 185; break;
                                case 'Ę': bytearray[i] = 202; break;
                                case 'Ń': bytearray[i] = 209; break;
                                case 'Ó': bytearray[i] = 211; break;
                                case 'ę': bytearray[i] = 234; break;
                                case 'ń': bytearray[i] = 241; break;
                                case 'ó': bytearray[i] = 243; break;
                                case 'Ś': bytearray[i] = 140; break;
                                case 'ś': bytearray[i] = 156; break;
                                case 'ź': bytearray[i] = 143; break;
                                case 'Ź': bytearray[i] = 159; break;
                                case 'Ż': bytearray[i] = 175; break;
                                case 'ż': bytearray[i] = 191; break;
                                default: bytearray[i] = (byte)bajty[i]; break;
                            }
                        else bytearray[i] = 0;
                    }
                    Buffer.BlockCopy(bytearray, 0, Flash, offset, bytearray.Length);
                }
                // For the "Nazwa" entry of "Zones", a name appearing where there was none, or
                // disappearing, calls UpdateZonesCzujniki with true or false for that row;
                // renaming does not.
                if (  Variables[index].Section == "Zones" 
                    &&Variables[index].Name == "Nazwa")
                    {if (OldValue.ToString() == "" && NewValue.ToString() != "") UpdateZonesCzujniki(true, e.RowIndex);
                    else if (OldValue.ToString() != "" && NewValue.ToString() == "") UpdateZonesCzujniki(false, e.RowIndex);}
            }
            else
                if (Variables[index].Section == "Outputs" && Variables[index].Name == "Nazwa")
                {
                    // Reached only when Type is neither "string" nor "strict"; the bytes come from
                    // StringToByte, given Size.
                    byte[] bytearray = StringToByte(NewValue.ToString(), Variables[index].Size);
                    Buffer.BlockCopy(bytearray, 0, Flash, offset, bytearray.Length);      
                }
            else
                if (Variables[index].Type == "combo")
                {
                    // Finds the selected text in Texts and writes the number at the same position
                    // in Values. If the text is not found, nothing is written and none of the
                    // follow-ups in the loop run.
                    for (int i = 0; i < Variables[index].Texts.Count; i++)
                    {

                        if (Variables[index].Texts[i] == NewValue.ToString())
                        {
                            if (Variables[index].Size == 1)
                            {
                                // "Stan" of "Outputs" is one shared byte at Offset, with row r
                                // using bit r: row 3 sets mask 0x08 for a non-zero value and
                                // clears it for 0.
                                if (Variables[index].Section == "Outputs" && Variables[index].Name == "Stan")
                                {
                                    offset = Variables[index].Offset;
                                    if (Variables[index].Values[i] != 0)
                                        Flash[offset] |= (byte)(1 << row);
                                    else
                                        Flash[offset] &= (byte)(~(1 << row));
                                }
                                else
                                    Flash[offset] = (byte)Variables[index].Values[i];
                            }
                            else
                                if (Variables[index].Size == 2)
                                {
                                    // Sizes 2 and 4 copy BitConverter's bytes of the value in the
                                    // machine's byte order. Size 3 copies only the first three of
                                    // the four bytes, which on little-endian Windows are the low
                                    // three.
                                    byte[] bytearray = BitConverter.GetBytes((UInt16)Variables[index].Values[i]);
                                    Buffer.BlockCopy(bytearray, 0, Flash, offset, bytearray.Length);
                                }
                                else
                                    if (Variables[index].Size == 3)
                                    {
                                        byte[] bytearray = BitConverter.GetBytes(Variables[index].Values[i]);
                                        // In GroupsExtra, choosing "-" while column 1 of row 0 is
                                        // not "-" writes 0 instead of the number listed for "-".
                                        if (Variables[index].Section == "GroupsExtra")
                                        {
                                            if (NewValue.ToString() == "-" && DGV[1,0].Value.ToString() != "-")
                                                bytearray = BitConverter.GetBytes(0);
                                        }
                                        Buffer.BlockCopy(bytearray, 0, Flash, offset, 3);
                                    }
                                    else
                                        if (Variables[index].Size == 4)
                                        {
                                            byte[] bytearray = BitConverter.GetBytes(Variables[index].Values[i]);
                                            Buffer.BlockCopy(bytearray, 0, Flash, offset, bytearray.Length);
                                        }
                            // After a successful combo write, dependent views are rebuilt. A "Typ"
                            // change in "Exp" or "Tukans" rebuilds its I/O lists; a changed
                            // "Users" "Typ" updates that user's partitions.
                            if (Variables[index].Section == "Exp" && Variables[index].Name == "Typ") PopulateExpWyWe();
                            if (Variables[index].Section == "Tukans" && Variables[index].Name == "Typ") PopulateTukansWyWe();
                            if (Variables[index].Section == "Users" && Variables[index].Name == "Typ"
                                && OldValue.ToString() != NewValue.ToString())
                                UpdateUsersPartycje(NewValue.ToString(), e.RowIndex);
                            // A change to "Wyjścia" in row 0 of GroupsExtra passes every later
                            // row's cell in the current column through UpdateFromDataGridViewCell.
                            if ((Variables[index].Section == "GroupsExtra" && Variables[index].Name == "Wyjścia")
                                && e.RowIndex == 0)
                            {
                                for (int j = 1; j < DGV.RowCount; j++)
                                    UpdateFromDataGridViewCell((DataGridViewComboBoxCell)DGV[DGV.CurrentCell.ColumnIndex, j]);
                            }
                            break;
                        }
                    }
                }
            else
                if (Variables[index].Type == "uint")
                {
                    // Empty text writes nothing, so Flash keeps its old bytes while the cell shows
                    // empty.
                    if (NewValue != null)
                    {
                        if (Variables[index].Size == 1)
                        {
                            if (Variables[index].Section == "Schedule"
                                && Variables[index].Name == "Rok")
                            {
                                if (NewValue.ToString() != null && NewValue.ToString() != "")
                                {
                                    // "Rok" is stored in one byte as the year minus 2000, so 2024
                                    // becomes 24.
                                    byte valu = (byte)(Int32.Parse(NewValue.ToString()) - 2000);
                                    Flash[offset] = valu;
                                }
                                else
                                { // Pole wyczyszczone - wstawiany pusty znak
                                    if (NewValue.ToString() != null && NewValue.ToString() != "")
                                    {
                                        byte valu = byte.Parse(NewValue.ToString());
                                        Flash[offset] = valu;
                                    }
                                }
                            }
                            else 
                            {
                                if (NewValue.ToString() != null && NewValue.ToString() != "")
                                {
                                    byte valu = byte.Parse(NewValue.ToString());
                                    Flash[offset] = valu;
                                }
                            }
                        }
                        else
                            if (Variables[index].Size == 2)
                            {
                                if (Variables[index].Section == "Outputs"
                                    && Variables[index].Name == "Rezystancja")
                                {
                                    if (NewValue.ToString() != null && NewValue.ToString() != "")
                                    {
                                        // "Rezystancja" is stored in units of 100, rounded half
                                        // up. For 1250, 12 + 50/50 = 13 is stored and the cell
                                        // shows 1300; 1249 stores 12 and shows 1200.
                                        ushort val = (ushort)(Int32.Parse(NewValue.ToString()) / 100);
                                        val += (ushort)((Int32.Parse(NewValue.ToString()) % 100) / 50);
                                        byte[] bytearray = BitConverter.GetBytes(val);
                                        DGV[e.ColumnIndex,e.RowIndex].Value = 100*val;
                                        Buffer.BlockCopy(bytearray, 0, Flash, offset, bytearray.Length);
                                    }
                                }
                                else
                                {
                                    if (NewValue.ToString() != null && NewValue.ToString() != "")
                                    {
                                        // Other two-byte entries use UInt16.Parse and four-byte
                                        // entries UInt32.Parse; a uint of any other Size writes
                                        // nothing.
                                        byte[] bytearray = BitConverter.GetBytes(UInt16.Parse(NewValue.ToString()));
                                        Buffer.BlockCopy(bytearray, 0, Flash, offset, bytearray.Length);
                                    }
                                }
                            }
                            else
                                if (Variables[index].Size == 4)
                                {
                                    if (NewValue.ToString() != null && NewValue.ToString() != "")
                                    {
                                        byte[] bytearray = BitConverter.GetBytes(UInt32.Parse(NewValue.ToString()));
                                        Buffer.BlockCopy(bytearray, 0, Flash, offset, bytearray.Length);
                                    }
                                }
                    }
                }

            // Any edit in a "Tukans" row rewrites that row's "Adres systemowy" as 128 plus the row
            // index followed by three zero bytes, and mirrors it into column 6; row 3 gets 131.
            // Because offset is reused, the hex dump below shows this field rather than the edited
            // one.
            if (Variables[index].Section == "Tukans")
            {
                int adresfizycznypos = VarToI("Tukans", "Adres fizyczny");
                int adressystemowypos = VarToI("Tukans", "Adres systemowy");

                offset = Variables[index].SectionPtr + e.RowIndex * Variables[index].SectionSize + Variables[adressystemowypos].Offset;
                Flash[offset + 0] = (byte)(128 + e.RowIndex);
                Flash[offset + 1] = 0x00;
                Flash[offset + 2] = 0x00;
                Flash[offset + 3] = 0x00;
                DGV[6, e.RowIndex].Value = 128 + e.RowIndex;

                // When "Adres fizyczny" itself was edited, its field is rewritten from column 4's
                // text through ToInt plus one, followed by three zero bytes, replacing what the
                // generic write above stored there.
                if (Variables[index].Name == "Adres fizyczny")
                {
                    offset = Variables[index].SectionPtr + e.RowIndex * Variables[index].SectionSize + Variables[adresfizycznypos].Offset;
                    Flash[offset + 0] = (byte)(ToInt(DGV[4, e.RowIndex].Value.ToString()) + 1);
                    Flash[offset + 1] = 0x00;
                    Flash[offset + 2] = 0x00;
                    Flash[offset + 3] = 0x00;
                }
            }

            // Dumps Size bytes at the last computed offset.
            if (OffsetValueShow)
            {
                printhex(offset, Variables[index].Size);
            }
                    
            // Records of these four sections carry a header that is rewritten on every real
            // change. Byte 1 holds a section code (0 Sensors, 1 Zones, 2 Partitions, 3 Users),
            // byte 2 holds the row index, and byte 0 holds a checksum. Empty or unchanged values
            // leave the header alone.
            if (Variables[index].Section == "Users" || Variables[index].Section == "Zones" || Variables[index].Section == "Sensors" || Variables[index].Section == "Partitions")
            {
                if (NewValue.ToString() != null && NewValue.ToString() != "" && !NewValue.ToString().Equals(OldValue.ToString()))
                {
                    if (Variables[index].Section == "Sensors") Flash[Variables[index].SectionPtr + row * Variables[index].SectionSize + 1] = 0;
                    else if (Variables[index].Section == "Zones") Flash[Variables[index].SectionPtr + row * Variables[index].SectionSize + 1] = 1;
                    else if (Variables[index].Section == "Partitions") Flash[Variables[index].SectionPtr + row * Variables[index].SectionSize + 1] = 2;
                    else if (Variables[index].Section == "Users") Flash[Variables[index].SectionPtr + row * Variables[index].SectionSize + 1] = 3;
                    Flash[Variables[index].SectionPtr + row * Variables[index].SectionSize + 2] = (byte)e.RowIndex;
                    // The checksum is the sum of record bytes 1 to SectionSize - 1 kept in a byte,
                    // so it wraps modulo 256: bytes 10 and 250 alone give 4. It is computed after
                    // bytes 1 and 2 are set, so it covers them, and byte 0 is left out.
                    byte sectionrecordcs = 0;
                    for (int i = 1; i < Variables[index].SectionSize; i++)
                    {
                        sectionrecordcs += Flash[Variables[index].SectionPtr + row * Variables[index].SectionSize + i];
                    }
                    Flash[Variables[index].SectionPtr + row * Variables[index].SectionSize + 0] = sectionrecordcs;
                }
            }
        }
        /// <summary>
        /// Acts only on clicks in column 1, taking the record layout from the entry named by column
        /// 2. It blanks the row's record to 0xFF, then per grid clears related data, resets
        /// selector cells or renumbers functions. Finally it repopulates the grid from Flash.
        /// </summary>
        void FlashEraseRow(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == 1)
            {
                DataGridView DGV = sender as DataGridView;
                int row = e.RowIndex;

                int index = int.Parse(DGV.Columns[2].Name.Substring(3));
                // "Outputs" rows and "Users" rows 0 and 1 are not blanked; Outputs instead clears
                // two entries in its case below, and those two Users rows keep their bytes.
                if (DGV.Name != "Outputs" && !(DGV.Name == "Users" && e.RowIndex < 2))
                {
                    int pos = Variables[index].SectionPtr + row * Variables[index].SectionSize;
                    for (int i = 0; i < Variables[index].SectionSize; i++) Flash[pos + i] = 0xFF;
                }
                switch (DGV.Name)
                {
                    case "Partitions":
                        {
                            // "Partitions" also blanks the same row under the "Stany" entry's own
                            // SectionPtr and SectionSize, then renumbers alarm functions.
                            index = VarToI("Partitions", "Stany");
                            int pos = Variables[index].SectionPtr + row * Variables[index].SectionSize;
                            for (int i = 0; i < Variables[index].SectionSize; i++) Flash[pos + i] = 0xFF;
                            PopulateAlarmFunctionNumbers();
                        }
                        break;
                    case "Sensors":
                        {
                            index = VarToI("Sensors", "Nazwa");
                            int pos = Variables[index].SectionPtr + row * Variables[index].SectionSize;
                            for (int i = 0; i < Variables[index].SectionSize; i++) Flash[pos + i] = 0xFF;
                        }
                        break;
                    // For "Exp" the "Typ" cell is set to "-" and passed to
                    // UpdateFromDataGridViewCell. The column and I/O lists are then repopulated,
                    // and ExpEnter is re-run for the row so the row's entry handling reflects the
                    // reset.
                    case "Exp":
                        {
                            int expcolpos = VarToI("Exp", "Typ");
                            DataGridViewComboBoxCell DGVCB = DGV["Col" + expcolpos.ToString(), row] as DataGridViewComboBoxCell;
                            DGVCB.Value = "-";
                            UpdateFromDataGridViewCell(DGVCB);
                            PopulateVariable(expcolpos);
                            PopulateExpWyWe();
                            ExpEnter(DGV, new DataGridViewCellEventArgs(e.ColumnIndex, e.RowIndex));
                        }
                        break;
                    case "Tukans":
                        {
                            // Same reset of the "Typ" cell as for "Exp", without re-entering the
                            // row.
                            int tukancolpos = VarToI("Tukans", "Typ");
                            DataGridViewComboBoxCell DGVCB = DGV["Col" + tukancolpos.ToString(), row] as DataGridViewComboBoxCell;
                            DGVCB.Value = "-";
                            UpdateFromDataGridViewCell(DGVCB);
                            PopulateVariable(tukancolpos);
                            PopulateTukansWyWe();
                        }
                        break;
                    case "Groups":
                        // Groups only refresh the "Prawidłowa" column and the I/O lists, then
                        // re-enter the row through GroupsEnter on the "Groups" grid.
                        PopulateVariable(VarToI("Groups", "Prawidłowa"));
                        PopulateGroupsWeWy();
                        GroupsEnter(FindGrid("Groups"), new DataGridViewCellEventArgs(e.ColumnIndex, e.RowIndex));
                        break;
                    case "Outputs":
                        // Rows of "Outputs" were not blanked above; only their "Rezystancja" and
                        // "Stan" values are cleared for this row through Clear.
                        Variables[VarToI("Outputs", "Rezystancja")].Clear(row);
                        Variables[VarToI("Outputs", "Stan")].Clear(row);
                        break;
                    case "Schedule":
                        PopulateFlowSection(Schedule, 0);
                        break;
                    case "Logic":
                        {
                            // Logic, Sequence and ComplexState also blank this row under their
                            // "Prawidłowa" entry's SectionPtr and SectionSize, then renumber the
                            // matching functions.
                            index = VarToI("Logic", "Prawidłowa");
                            int pos = Variables[index].SectionPtr + row * Variables[index].SectionSize;
                            for (int i = 0; i < Variables[index].SectionSize; i++) Flash[pos + i] = 0xFF;
                            PopulateLogicFunctionNumbers();
                        }
                        break;
                    case "Sequence":
                        {
                            index = VarToI("Sequence", "Prawidłowa");
                            int pos = Variables[index].SectionPtr + row * Variables[index].SectionSize;
                            for (int i = 0; i < Variables[index].SectionSize; i++) Flash[pos + i] = 0xFF;
                            PopulateSequenceFunctionNumbers();
                        }
                        break;
                    case "ComplexState":
                        {
                            index = VarToI("ComplexState", "Prawidłowa");
                            int pos = Variables[index].SectionPtr + row * Variables[index].SectionSize;
                            for (int i = 0; i < Variables[index].SectionSize; i++) Flash[pos + i] = 0xFF;
                            PopulateComplexStateFunctionNumbers();
                        }
                        break;
                    default:
                        break;
                }
                // Runs after every case, so the grid always shows the bytes now in Flash,
                // including fields set to 0xFF.
                PopulateGrid(DGV.Name);
            }
        }
    }
}
