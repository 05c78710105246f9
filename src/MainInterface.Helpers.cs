/*
 * Helper members of the main configuration form. They convert between text, numbers and raw byte
 * arrays taken from the Flash image, find variables, grids and panels by name, and wire
 * DataGridView combo cells so that a choice is committed as soon as it is made. Multi-byte
 * conversions reverse the order, so the last text part or hex pair becomes element 0. Lookups scan
 * the shared Variables, Grids, Panels and ExtraPanels lists; on a miss they print a message and
 * return 0 or null instead of throwing. Grid_EditingControlShowing narrows a combo's list before
 * editing, and the DropDownClosed, Validating and dirty-state handlers then commit the edit.
 * FillExpanderOutputs and FillTukansOutputs rebuild the output lists from the Exp and Tukans
 * grids, ExpNames and Flash.
 */
using System;
using System.IO.Ports;
using System.Windows.Forms;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;

namespace WindowsApplication1
{
    /// <summary>
    /// Podstawowa klasa interfejsu konfiguracji central LSS+/LSS/Smart
    /// </summary>
    public partial class MainInterface : Form
    { 
        private TextBox TextBox;
        private SaveFileDialog saveFileDialog1;
        private OpenFileDialog openFileDialog1;
        private MenuStrip menuStrip1;
        private ToolStripMenuItem toolStripMenuItem1;
        private ToolStripMenuItem OpenPortItem;
        private ToolStripComboBox PortNameCombo;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripMenuItem ClosePortItem;
        private ToolStripMenuItem toolStripMenuItem3;
        private ToolStripMenuItem NewCallaviaItem;
        private ToolStripMenuItem OpenCallaviaItem;
        private ToolStripMenuItem CloseCallaviaItem;
        private ToolStripMenuItem SaveCallaviaItem;
        private ToolStripMenuItem toolStripMenuItem5;
        private ToolStripMenuItem AboutItem;
        private SplitContainer GlobalSplit;
        private SplitContainer LogSplit;
        private SplitContainer TVSplit;
        private TreeView TV;
        private SplitContainer DGVSplit;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripMenuItem ExitItem;
        private ToolStripMenuItem TestItem;
        private ToolStripMenuItem DownloadItem;
        private ToolStripMenuItem UploadItem;
        private ToolStripSeparator toolStripSeparator3;
        private ToolStripMenuItem StopItem;
        private CheckBox HexViewCheckBox;
        private Button ClearBtn;
        private ToolStripMenuItem HelpItem;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripMenuItem PCModeOffItem;
        private ToolStripMenuItem ExpScanItem;
        private ToolStripMenuItem ConnectionWizard;
        private ToolStripSeparator toolStripSeparator4;
        private int InvalidUploadOffset;
        public ConnectionWizard WizardWindow;

        /// <summary>
        /// Parses decimal text, or hexadecimal when the text starts with lowercase "0x": "0x1F" and
        /// "31" both give 31. Any failure, including a null Text, whose Length throws inside the
        /// try, is caught, printed and returned as 0, so a failed parse looks the same as a real
        /// zero to callers.
        /// </summary>
        public int ToInt(string Text)
        {//Text as int
            try
            {
                // The length check keeps Substring(0,2) from throwing on one-character text;
                // exactly "0x" falls through to decimal parsing, fails and yields 0, and an
                // uppercase "0X" prefix also fails the same way.
                if (Text.Length > 2)
                    if (Text.Substring(0,2) == "0x") return int.Parse(Text.Substring(2),NumberStyles.HexNumber);
                return Int32.Parse(Text);
            }
            catch
            {
                print("Błąd metody ToInt: nieprawidłowy format liczby: "+Text+"\r\n");
                return 0;
            }        
        }
        /// <summary>
        /// Unsigned version of ToInt with the same prefix rule: "0xFFFFFFFF" gives 4294967295,
        /// while negative or malformed text is caught and returns 0.
        /// </summary>
        public uint ToUint(string Text)
        {//Text as uint
            try
            {                
                if (Text.Length > 2)
                    if (Text.Substring(0, 2) == "0x") return uint.Parse(Text.Substring(2), System.Globalization.NumberStyles.HexNumber);
                return UInt32.Parse(Text);
            }
            catch
            {
                print("Błąd metody ToInt: nieprawidłowy format liczby\r\n");
                return 0;
            }        
        }
        /// <summary>
        /// Decodes a fixed-size text field of size bytes starting at offset. It stops at the first
        /// 0x00 byte, maps each byte value listed in the switch to the Polish letter shown and
        /// casts every other byte straight to a char. Bytes 41 42 00 with size 3 give "AB".
        /// </summary>
        string CStringRead(byte[] source, int offset, int size)
        {//Tablica bajtów na tekst
            string text = "";

            for (int i = 0; i < size; i++)
            {
                // A zero byte ends the text early, so the 0xFF check below runs only for fields
                // with no terminator inside size.
                if (source[offset + i] == 0x00) return text;

                switch (source[offset + i])
                {
                    //Znaki niestandardowe (polskie)
                    case 0xA5: {text += 'Ą'; } break;
                    case 0xB9: {text += 'ą'; } break;
                    case 0xC6: {text += 'Ć'; } break;
                    case 0xE6: {text += 'ć'; } break;
                    case 0xCA: {text += 'Ę'; } break;
                    case 0xEA: {text += 'ę'; } break;
                    case 0xA3: {text += 'Ł'; } break;
                    case 0xB3: {text += 'ł'; } break;
                    case 0xD1: {text += 'Ń'; } break;
                    case 0xF1: {text += 'ń'; } break;
                    case 0xD3: {text += 'Ó'; } break;
                    case 0xF3: {text += 'ó'; } break;
                    case 0x8C: {text += 'Ś'; } break;
                    case 0x9C: {text += 'ś'; } break;
                    case 0x8F: {text += 'ź'; } break;
                    case 0xAF: {text += 'Ż'; } break;
                    case 0xBF: {text += 'ż'; } break;
                    case 0x9F: {text += 'Ź'; } break;
                    //Znaki standardowe "ASCII"
                    default: {text += (char)source[offset + i]; } break;
                }
            }
            // Without a terminator, a field made entirely of 0xFF bytes returns an empty string
            // instead of size copies of the char for 0xFF; any other byte returns the full decoded
            // text.
            for (int i = 0; i < size; i++)
                if (source[offset + i] != 0xFF) return text;
            return String.Empty;
        }
        /// <summary>
        /// Copies size bytes from offset into a new array; an offset plus size beyond source.Length
        /// throws IndexOutOfRangeException.
        /// </summary>
        byte[] ByteRead(byte[] source, int offset, int size)
        {//Zwraca tablicę
            byte[] buff = new byte[size];
            for (int i = 0; i < size; i++)
            {
                buff[i] = source[offset + i];
            }
            return buff;
        }
        string BytesToIPString(byte[] source)
        {
            string IP = "";
            for (int i = source.Length - 1; i >= 0; i--)
            {
                IP += source[i].ToString();
                if (i > 0) IP += ".";
            }
            return IP;
        }
        byte[] IPStringToBytes(string source)
        {
            byte[] IP = new byte[4];
            string[] words = source.Split('.');
            for (int i = 0; i < words.Length; i++)
            {
                // The first text part lands in the highest used index, which reverses the order.
                IP[words.Length - 1 - i] = (byte)ToInt(words[i]);
            }
            return IP;
        }
        /// <summary>
        /// Parses hex text two characters at a time and stores the first pair in the highest index.
        /// For "0A1B" with bytes = 2, i=0 gives index (4-0)/2-1 = 1 (0x0A), and i=2 gives index 0
        /// (0x1B). Text shorter than 2*bytes leaves the upper elements at 0.
        /// </summary>
        byte[] HexToBytes(string buff, int bytes)
        {
            byte[] result = new byte[bytes];
            NumberStyles HexStyle = NumberStyles.HexNumber;
            IFormatProvider HexformatProvider = CultureInfo.CreateSpecificCulture("pl-PL");
            for (int i = 0; i < buff.Length; i += 2)
                result[(buff.Length - i) / 2 - 1] = Byte.Parse(buff.Substring(i, 2), HexStyle, HexformatProvider);
            return result;
        }
        /// <summary>
        /// Inverse of HexToBytes: it writes the last element first as two uppercase digits, so
        /// {0x1B,0x0A} gives "0A1B". PadLeft turns a single digit such as 0x5 into "05" so that
        /// every byte takes two characters.
        /// </summary>
        string ByteToHex(byte[] buff)
        {
            string result = "";
            for (int i = 0; i < buff.Length; i++)
                result += buff[buff.Length - i - 1].ToString("X").PadLeft(2, '0');
            return result;
        }
        /// <summary>
        /// Linear search on Section and Name, returning the first match. Column names are built as
        /// "Col" + this index, and FillComboColumnItems parses the number back. On a miss it prints
        /// a message and returns 0, which is itself a valid index, so the caller goes on with
        /// Variables[0].
        /// </summary>
        int VarToI(string Section, string Name)
        {//Zwraca index Variable
            for (int i = 0; i < Variables.Count; i++)
            {
                if (Variables[i].Section == Section)
                {
                    if (Variables[i].Name == Name)
                        return i;
                }
            }
            print("Błąd funkcji VarToI, nieznany Variable " + Section + " " + Name + "\r\n");
            return 0;
        }
        /// <summary>
        /// Returns the first grid with a matching Name; on a miss it prints a message and returns
        /// null.
        /// </summary>
        DataGridView FindGrid(string GridName)
        {//Znajduje grid o podanej nazwie i go zwraca
            for (int i = 0; i < Grids.Count; i++)
            {
                if (Grids[i].Name == GridName)
                {
                    return Grids[i];
                }
            }
            print("Błąd funkcji FindGrid\r\n");
            return null;
        }
        /// <summary>
        /// Same search as FindGrid, applied to the Panels list.
        /// </summary>
        System.Windows.Forms.Panel FindPanel(string PanelName)
        {//Znajduje Panel o podanej nazwie i go zwraca
            for (int i = 0; i < Panels.Count; i++)
            {
                if (Panels[i].Name == PanelName)
                {
                    return Panels[i];
                }
            }
            print("Błąd funkcji FindPanel\r\n");
            return null;
        }
        /// <summary>
        /// Same search applied to ExtraPanels; on a miss it prints the same message as FindPanel.
        /// </summary>
        System.Windows.Forms.Panel FindExtraPanel(string PanelName)
        {//Znajduje Panel o podanej nazwie i go zwraca
            for (int i = 0; i < ExtraPanels.Count; i++)
            {
                if (ExtraPanels[i].Name == PanelName)
                {
                    return ExtraPanels[i];
                }
            }
            print("Błąd funkcji FindPanel\r\n");
            return null;
        }
        /// <summary>
        /// Var.Texts and Var.Values are parallel lists. The method returns the value paired with
        /// the first equal text, 65535 when no text matches, and 0 when Texts is empty because the
        /// loop never runs. FillExpanderOutputs and FillTukansOutputs treat 65535 as no type.
        /// </summary>
        int TextToValue(Variable Var, string Text)
        {//Zamiana tekstu na wartość zmiennej
                int otp = 0;
                // szukanie odpowiedniej wartości dla combo boxa
                for (int k = 0; k < Var.Texts.Count; k++)
                {
                    if (Var.Texts[k] == Text)
                    {
                        otp = (int)Var.Values[k];
                        break;
                    }
                    else if (k == Var.Texts.Count - 1)
                        otp = 65535;
                }
                return otp;
        }
        /// <summary>
        /// The column name must be "Col&lt;index&gt;", which ties the column to Variables[index].
        /// Each text is appended both to the column items and to the variable's parallel Texts and
        /// Values, so that TextToValue can map a displayed text back to its value. ClearListFirst
        /// empties all three lists first; without it the new entries are added after the old ones.
        /// </summary>
        void FillComboColumnItems(DataGridViewComboBoxColumn Column, List<string> Texts, List<int> Values, bool AddClearItem, bool ClearListFirst)
        {
            // Int32.Parse throws when the name after "Col" is not a number.
            int Index = Int32.Parse(Column.Name.Substring(3));
            Variable Var = Variables[Index];
            if (ClearListFirst)
            {
                Column.Items.Clear();
                Var.Texts.Clear();
                Var.Values.Clear();
            }
            int MaxLenght = 0;
            for (int i = 0; i < Texts.Count; i++)
            {
                Column.Items.Add(Texts[i]);
                Var.Texts.Add(Texts[i]);
                Var.Values.Add((uint)(Values[i]));
                MaxLenght = System.Math.Max(MaxLenght, Texts[i].Length);
            }
            if (AddClearItem)
            {
                Column.Items.Add("-");
                Var.Texts.Add("-"); 
                uint ClearValue=0;
                // The clear item "-" gets an all-ones value as wide as the variable: Size 2 gives
                // 0xFFFF. Sizes outside 1 to 4 leave it at 0.
                if (Var.Size == 1) ClearValue = 0xFF;
                else if (Var.Size == 2) ClearValue = 0xFFFF;
                else if (Var.Size == 3) ClearValue = 0xFFFFFF;
                else if (Var.Size == 4) ClearValue = 0xFFFFFFFF;
                Var.Values.Add(ClearValue);
            }
            // The width fits the longest item or the header, whichever is wider: a longest text of
            // 10 characters and a header "Typ" give max(25+70, 10+18) = 95.
            Column.Width = System.Math.Max(25 + 7 * MaxLenght, 10 + 6 * Column.HeaderText.Length);
        }
        /// <summary>
        /// Removing the handler before adding it keeps a single subscription on the grid, even when
        /// this is called for several combo columns of the same grid.
        /// </summary>
        void ConnectOnClickUpdateEvent(DataGridViewComboBoxColumn Column)
        {//Podpięcie zdarzenia EditingControlShowing do eventu EditingControlShowing w obiektach określonej formatki (tylko do obiektów DataGridViewComboBox)
            DataGridView Grid = Column.DataGridView;
            Grid.EditingControlShowing -= Grid_EditingControlShowing;
            Grid.EditingControlShowing += Grid_EditingControlShowing;
        }
        /// <summary>
        /// A combo column's Items are shared by all rows, so this handler narrows the editing
        /// control's own list for the current cell instead. It also hooks the commit handlers that
        /// run once the dropdown closes or the control validates.
        /// </summary>
        void Grid_EditingControlShowing(object sender, DataGridViewEditingControlShowingEventArgs e)
        {//Event zdarzenia EditingControlShowing dla zakresu obiektów DataGridViewComboBoxEditingControl (dlaczego? Automatyczna obsługa tego zdarzenia nie filtruje obiektów)
            DataGridView Grid = (DataGridView)sender;
            if (e.Control.GetType() == typeof(DataGridViewComboBoxEditingControl))
            {
                DataGridViewComboBoxEditingControl CB = (DataGridViewComboBoxEditingControl)e.Control;
                // In the Sensors input column the choices depend on the row's Ekspander cell: "-"
                // allows only "-", any expander other than "Wejścia wbudowane" allows "1" to "8"
                // plus "-", and "Wejścia wbudowane" leaves the list unchanged.
                if (Grid.Name == "Sensors" &&//Lista dostępnych wejść wbudowanych dla central LSS+
                    ("Col" + VarToI("Sensors", "Wejście") == Grid.Columns[Grid.CurrentCell.ColumnIndex].Name))
                {   //Dostępne wejścia zależnie od ekspandera
                    int Row = Grid.CurrentCell.RowIndex;
                    string Expander = Grid["Col" + VarToI("Sensors", "Ekspander"),Row].Value.ToString();
                    if (Expander == "-")
                    {
                        List<string> NullExpander = new List<string>();
                        NullExpander.Add("-");
                        FillComboBoxControl(CB, NullExpander);
                    }
                    else if (Expander != "Wejścia wbudowane")
                    {
                        List<string> Exp = new List<string>();                        
                        for (int i = 0; i < 8; i++)
                            Exp.Add((i+1).ToString());
                        Exp.Add("-");
                        FillComboBoxControl(CB, Exp);
                    }
                }
                // In the GroupsExtra outputs column it removes every output already chosen in
                // another row, so two rows cannot pick the same output; "-" and the current row's
                // own value stay available.
                if (Grid.Name == "GroupsExtra" && //Lista wyjść tylko jeszcze nieużytych
                    ("Col" + VarToI("GroupsExtra", "Wyjścia") == Grid.Columns[Grid.CurrentCell.ColumnIndex].Name))
                {
                    List<string> Names = new List<string>();
                    DataGridViewComboBoxCell.ObjectCollection Items = ((DataGridViewComboBoxColumn)Grid.Columns[Grid.CurrentCell.ColumnIndex]).Items;
                    for (int i = 0; i < Items.Count; i++)
                        Names.Add((string)Items[i]);
                    for (int i = 0; i < Grid.RowCount; i++)
                    {
                        string Text = Grid[Grid.CurrentCell.ColumnIndex, i].Value.ToString();
                        if (Text == "-") continue;
                        if (i == Grid.CurrentCell.RowIndex) continue;
                        if (Names.Contains(Text))   Names.Remove(Text);
                    }
                    FillComboBoxControl(CB, Names);
                }
                // The ExpNames CCTV column is edited as free text: DropDown style allows typing,
                // and the validation handlers are detached so typing cannot trigger them mid-edit.
                // CB.Name set to "NOT Validated" tells OnClickUpdateGridComboCCTV that the
                // dropdown was not used.
                if (Grid == ExpNames && //Direct Edit ExpNames jako ComboBox (tylko dla CCTV)
                    (Grid.Columns[Grid.CurrentCell.ColumnIndex].Name == "CCTVNames"))
                {
                    CB.DropDownStyle = ComboBoxStyle.DropDown; 
                    CB.AutoCompleteMode = AutoCompleteMode.None;
                    ExpNames.CellValidating -= ValidateExpNames;
                    ExpNames.CellValidated -= UpdateFlashExpNames;
                    CB.Name = "NOT Validated";
                    DataGridView Exp = FindGrid("Exp");
                    var EmbeddedExpColumn = Exp.Columns["Col" + VarToI("Exp", "Typ")] as DataGridViewComboBoxColumn;
                    int ColumnEmbeddedExpColumn = EmbeddedExpColumn.Index;
                    int ItemsCount = CB.Items.Count;
                    // Walks from the last item so that RemoveAt does not shift items not yet
                    // visited. Items at indexes below Exp.RowCount stay only when the Exp row with
                    // the same index has type "CCTV". Any other item is removed unless it equals
                    // the cell's current value. With 3 Exp rows, items [a,b,c,d,e] and current
                    // value "e", item d is removed and a to c depend on their Exp types.
                    for (int i = 0; i < ItemsCount; i++)
                    {
                        var EligibleItem = CB.Items[ItemsCount - 1 - i];
                        string Text;
                        if (Grid.CurrentCell.Value==null) Text=""; else Text = Grid.CurrentCell.Value.ToString();
                        if (EligibleItem.ToString() != Text)
                        {
                            if (i >= ItemsCount - Exp.RowCount)
                            {
                                if (Exp[ColumnEmbeddedExpColumn, ItemsCount - 1 - i].Value.ToString() != "CCTV")
                                    CB.Items.RemoveAt(ItemsCount - 1 - i);
                            }
                            else
                            {
                                CB.Items.Remove(EligibleItem);
                            }
                        }
                    }
                    // An empty entry is kept so that the cell can be cleared.
                    if (!CB.Items.Contains(""))
                        CB.Items.Add("");
                   CB.Validating -= OnClickUpdateGridComboCCTV;
                    CB.Validating += OnClickUpdateGridComboCCTV;
                }
                // The editing control can be reused between cells, so removing the handler before
                // adding it prevents duplicate DropDownClosed handlers.
                CB.DropDownClosed -= OnClickUpdateGridCombo;//po zamknięciu listy podczas edytowania jako ComboBox
                CB.DropDownClosed += OnClickUpdateGridCombo;
            }
        }
        /// <summary>
        /// The first pass runs from the end, so RemoveAt keeps the unvisited indexes valid, and
        /// removes entries that are not in Items. The second pass inserts each missing entry right
        /// after the last entry already present. For control [1,3] and Items [1,2,3,-]: "1" sets
        /// Counter to 1, "2" is inserted at 1, "3" is found at 2 and sets Counter to 3, and "-" is
        /// inserted at 3, giving [1,2,3,-].
        /// </summary>
        void FillComboBoxControl(DataGridViewComboBoxEditingControl Control, List<string> Items)
        {//Uzupełnia Control dostępnymi wartosciami z listy, sprawdza co dostępne (co jest a co nie powinno)
            int BoxItemsCount = Control.Items.Count;
            for (int i = 0; i < BoxItemsCount; i++)
            {
                if (!Items.Contains(Control.Items[BoxItemsCount-i-1].ToString())) 
                    Control.Items.RemoveAt(BoxItemsCount-i-1);
            }
            int Counter=0;
            for (int i = 0; i < Items.Count; i++)
            {
                if (Control.Items.Contains(Items[i]))
                {
                    Counter = Control.Items.IndexOf(Items[i]) + 1;
                }
                else
                {
                    Control.Items.Insert(Counter++, Items[i]);
                }
            }
        }
        /// <summary>
        /// Removing the handler before adding it keeps one CurrentCellDirtyStateChanged handler on
        /// the grid. On Mono, detected by the Mono.Runtime type being present, CellContentClick is
        /// wired as well, as the inline note explains.
        /// </summary>
        void ConnectOnClickUpdateEvent(DataGridView Grid)
        {//Podpięcie zdarzenia CurrentCellDirtyStateChanged do eventu CurrentCellDirtyStateChanged w obiektach określonej formatki (tylko do obiektów DataGridViewComboBox)
            Grid.CurrentCellDirtyStateChanged -= OnClickUpdateGrid;
            Grid.CurrentCellDirtyStateChanged += OnClickUpdateGrid;
            if (Type.GetType("Mono.Runtime") != null)//Mono nie zgłasza CurrentCellDirtyStateChanged, a pole zmienia stan dopiero po BeginEdit - zatwierdzenie po kliknięciu pola
                Grid.CellContentClick += OnClickUpdateGrid;
        }
        /// <summary>
        /// Commits the dirty cell right away, so a checkbox or combo change takes effect on the
        /// click rather than when the cell is left.
        /// </summary>
        void OnClickUpdateGrid(object sender,EventArgs e)
        {//Obsługa zdarzenia click-update (CurrentCellDirtyStateChanged z unhookiem) dla tabel
            DataGridView Grid= (DataGridView)sender;
            // CommitEdit changes the dirty state and would raise this event again, so the handler
            // is detached around the commit and attached again at the end.
            Grid.CurrentCellDirtyStateChanged -= OnClickUpdateGrid;//unhook
            Grid.CommitEdit(default(DataGridViewDataErrorContexts));
            Grid.EndEdit();
            this.ClearBtn.Focus();
            Grid.Focus();
            Grid.CurrentCellDirtyStateChanged += OnClickUpdateGrid;//hook
        }
        /// <summary>
        /// Setting the name to "Validated" tells OnClickUpdateGridComboCCTV that the choice came
        /// from the dropdown, so it skips its direct UpdateFlashExpNames call. The edit is
        /// committed here only for ExpNames; on other grids only focus is moved.
        /// </summary>
        void OnClickUpdateGridCombo(object sender, EventArgs e)
        {//Obsługa zdarzenia click-update (DropDownClosed) dla comboboxa w tabeli
            DataGridViewComboBoxEditingControl CB = (DataGridViewComboBoxEditingControl)sender;
            DataGridView Grid = CB.EditingControlDataGridView;
            CB.Name = "Validated";
            if (Grid == ExpNames)
            {
                Grid.CommitEdit(default(DataGridViewDataErrorContexts));
                Grid.EndEdit();
            }
            ClearBtn.Focus();
            Grid.Focus();            
        }
        /// <summary>
        /// Validating handler used only for the CCTV column of ExpNames. It puts the typed or
        /// selected text into the cell and, if the text is new, into the shared column items so
        /// other rows can offer it too.
        /// </summary>
        void OnClickUpdateGridComboCCTV(object sender, CancelEventArgs e)
        {//Specjalny event dla SendKeys w ExpNames
            //czyści listę o zdekatualizowane pozycje, dodaje ewentualne nowe, po czym ponownie edytuje aby zaktualizować ExpNames
            DataGridViewComboBoxEditingControl CB = (DataGridViewComboBoxEditingControl)sender;
            DataGridView Grid = CB.EditingControlDataGridView;
            DataGridViewComboBoxColumn Column = Grid.Columns["CCTVNames"] as DataGridViewComboBoxColumn;
            string Text;
            if (CB.SelectedItem != null) Text = CB.SelectedItem.ToString(); else Text = CB.Text;
            if (!Column.Items.Contains(Text))
            {
                // New text is cut to the Max of the IOs "Nazwa 1" variable: with a Max of 16, a
                // name of 20 characters keeps its first 16.
                int MaxSize = (int)Variables[VarToI("IOs", "Nazwa 1")].Max;
                if (Text.Length > MaxSize) Text = Text.Substring(0, MaxSize);
                Column.Items.Add(Text);
                CB.SelectedItem = Text;
            }
            Grid["CCTVNames", CB.EditingControlRowIndex].Value = Text;
            // Without the dropdown the name is still "NOT Validated". The CellValidated handler
            // was detached in Grid_EditingControlShowing, so NewValue is set and
            // UpdateFlashExpNames is called directly to store the text.
            if (CB.Name != "Validated")
            {
                NewValue = Text;
                UpdateFlashExpNames(Grid, new DataGridViewCellEventArgs(Grid.CurrentCell.ColumnIndex, Grid.CurrentCell.RowIndex));
            }
            // Removing and then adding both handlers restores exactly one subscription of each
            // after the edit.
            ExpNames.CellValidating -= ValidateExpNames;
            ExpNames.CellValidated -= UpdateFlashExpNames;
            ExpNames.CellValidating += ValidateExpNames;
            ExpNames.CellValidated += UpdateFlashExpNames;
        }
        /// <summary>
        /// Moves focus to ClearBtn and back to the combo box.
        /// </summary>
        void OnClickUpdateCombo(object sender, EventArgs e)
        {//Obsługa zdarzenia click-update dla comboboxa
            ComboBox CB=sender as ComboBox;
            ClearBtn.Focus();
            CB.Focus();
        }
        /// <summary>
        /// Shows every panel with the matching name, then hides all the others; a name that matches
        /// nothing hides every panel.
        /// </summary>
        void ShowOnlyThisPanel(List<Panel> Panels, string Name)
        {//Pokazuje tylko ten panel
            foreach (Panel Pan in Panels)
            {
                if (Pan.Name == Name) Pan.Show();
            }
            foreach (Panel Pan in Panels)
            {
                if (Pan.Name == Name) continue;
                Pan.Hide();
            }
        }
        /// <summary>
        /// An index out of range throws at Panels[Index] before any panel is hidden.
        /// </summary>
        void ShowOnlyThisPanel(List<Panel> Panels, int Index)
        {//Pokazuje tylko tą Panel
            Panels[Index].Show();
            for (int i = 0; i < Panels.Count; i++)
            {
                if (i == Index) continue;
                Panels[i].Hide();
            }
        }
        /// <summary>
        /// Rebuilds ExpanderOutputs for each Exp row whose type text is found in the Typ variable.
        /// For output types it adds one entry per non-empty name in ExpNames. For CCTV it adds the
        /// CCTVNames values that do not match any of the column's first Exp.RowCount items.
        /// ExpNames is read right after ExpEnter is called as if the row's IOsColumn cell were
        /// entered.
        /// </summary>
        public void FillExpanderOutputs()
        {//Odczytuje konfigurację ekspanderów
            ExpanderOutputs.Texts.Clear();
            ExpanderOutputs.Values.Clear();
            ExpanderOutputs.CCTV.Clear();
            DataGridView Exp = FindGrid("Exp");
            string Column_name = "Col" + VarToI("Exp", "Nazwa");
            string Column_type = "Col" + VarToI("Exp", "Typ");
            Variable TypeVar = Variables[VarToI("Exp", "Typ")];
            for (int i = 0; i < Exp.RowCount; i++)
            {
                DataGridViewTextBoxCell Name_cell = (DataGridViewTextBoxCell)Exp[Column_name, i];
                DataGridViewComboBoxCell Type_cell = (DataGridViewComboBoxCell)Exp[Column_type, i];
                string ExpNameText = (i + 1).ToString() + ". ";
                byte StartPos = (byte)(0x10 + i);
                ExpNameText += Name_cell.Value.ToString();
                {
                    bool expidError = false;
                    string exptext = "";
                    try { exptext = Type_cell.Value.ToString(); }
                    catch { expidError = true; }//gdy expansion_typeidtext nie wpisany
                    if (!expidError && exptext != "-")
                    {//gdy expansion_typeidtext poprawnie i expander dostępny
                        int otp = TextToValue(TypeVar, exptext);// szukanie odpowiedniej wartości dla combo boxa
                        // A type text that is not in TypeVar.Texts gives the 65535 sentinel, and
                        // the row is skipped.
                        if (otp == 65535) continue;// bez expansiontype
                        else
                        {// gdy expansiontype ma przypisaną istniejącą wartość                        
                            byte Exp_id = (byte)otp;
                            ExpNameText = ExpNameText + ", " + Type_cell.Value.ToString();
                            
                            int IOsColumnIndex = Exp["IOsColumn", i].ColumnIndex,IOsRowIndex = Exp["IOsColumn", i].RowIndex;
                            ExpEnter(Exp,new DataGridViewCellEventArgs(IOsColumnIndex,IOsRowIndex)); //for "input descrip"
                            for (int j = 0; j < ExpNames.RowCount; j++)
                            {//dodaj wejścia  wyjścia
                                if (exptext == "Wyjścia przeciwsobne" || exptext == "Wyjścia sterowane" || exptext == "Wyjścia OC" || exptext == "Wyjścia przekaźnikowe")
                                {
                                    if (ExpNames["Names", j].Value.ToString() == "") continue;
                                    byte Io_id = (byte)j;
                                    string OutputText = ExpNameText + ", " + ExpNames["Names", j].Value.ToString();
                                    byte[] temp = new byte[4];
                                    temp[0] = StartPos;
                                    temp[1] = Exp_id;
                                    temp[2] = Io_id;
                                    temp[3] = 0;
                                    // The value is packed from bytes [StartPos, type value, IO
                                    // index, 0]; on a little-endian machine row 0, type value 5
                                    // and IO 2 give 0x00020510.
                                    int OutputValue = BitConverter.ToInt32(temp, 0);
                                    ExpanderOutputs.Texts.Add(OutputText);
                                    ExpanderOutputs.Values.Add(OutputValue);
                                }
                                else if (exptext == "CCTV")
                                {
                                    if (ExpNames["CCTVNames", j].Value.ToString() == "") continue;
                                    DataGridViewComboBoxColumn Column = (DataGridViewComboBoxColumn)ExpNames.Columns[ExpNames["CCTVNames", j].ColumnIndex];
                                    bool CCTVDuplicate = false;
                                    for (int n = 0; n < Exp.RowCount; n++)
                                    {
                                        if (ExpNames["CCTVNames", j].Value.ToString() == Column.Items[n].ToString())
                                        {
                                            CCTVDuplicate=true;
                                            break;
                                        }
                                    }
                                    if (CCTVDuplicate) continue;
                                    else ExpanderOutputs.CCTV.Add(ExpNames["CCTVNames", j].Value.ToString());
                                }

                            }
                        }
                    }
                }
            }
            ((Panel)ExpNames.Parent).Visible = false;
            ExpGSM.Panel.Visible = false;
            ExpLAN.Panel.Visible = false;
            ExpTUKAN.Panel.Visible = false;
            ExpInputs.Panel.Visible = false;
        }
        /// <summary>
        /// Rebuilds TukansOutputs for rows whose type value has an entry in TukansIOsSettings. For
        /// each unit of the listed types it reads the unit's name from Flash and skips units whose
        /// first byte is 0xFF. Each entry's value is packed from [subdevice, type value, unit
        /// index, 0].
        /// </summary>
        public void FillTukansOutputs()        
        {//Odczytanie konfiguracji tukanów
            TukansOutputs.Texts.Clear();
            TukansOutputs.Values.Clear();
            DataGridView Tukans = FindGrid("Tukans");
            string Column_name = "Col" + VarToI("Tukans", "Nazwa");
            string Column_type = "Col" + VarToI("Tukans", "Typ");
            Variable TypeVar = Variables[VarToI("Tukans", "Typ")];
            for (int i = 0; i < Tukans.RowCount; i++)
            {
                DataGridViewTextBoxCell Name_cell = (DataGridViewTextBoxCell)Tukans[Column_name, i];
                DataGridViewComboBoxCell Type_cell = (DataGridViewComboBoxCell)Tukans[Column_type, i];
                string TukanNameText = (i + 1).ToString() + ". ";
                TukanNameText += Name_cell.Value.ToString();
                {
                    bool expidError = false;
                    string tukanText = "";
                    try { tukanText = Type_cell.Value.ToString(); }
                    catch { expidError = true; }//gdy tukan_typeidtext nie wpisany
                    if (!expidError && tukanText != "-")
                    {//gdy tukan_typeidtext poprawnie i tukan dostępny
                        int IOx = TextToValue(TypeVar, tukanText);// szukanie odpowiedniej wartości dla combo boxa
                        if (IOx == 65535) continue;// bez tukantype
                        else
                        {// gdy tukantype ma przypisaną istniejącą wartość                        
                            byte Tukan_id = (byte)IOx;
                            TukanNameText = TukanNameText + ", " + Type_cell.Value.ToString();
                            //dodaj wyjścia
                            int SectionStart = TypeVar.SectionPtr + i * TypeVar.SectionSize;
                            FlowSection Section;
                            if (TukansIOsSettings.TryGetValue(IOx, out Section))
                            {//gdy tukan występuje w słowniku 
                                for (int j = 0; j < Section.Units; j++)
                                {//dodaj wyjścia
                                    if (tukanText == "Rolety 1x" || tukanText == "Termostat" || tukanText == "WPD" || tukanText == "Przyciski" ||
                                        tukanText == "Oświetlenie 2x" || tukanText == "Oświetlenie 2x (ze ściemniaczem)" || 
                                        tukanText == "Wyjścia przekaźnikowe 1x" || tukanText == "Wyjścia przekaźnikowe 2x" ||
                                        tukanText == "Oświetlenie 1x" || tukanText == "Oświetlenie 1x (ze ściemniaczem)" ||
                                        tukanText == "RGB" || tukanText == "Wyjścia analogowe 4x" || tukanText == "Oświetlenie 8x" ||
                                        tukanText == "Oświetlenie 3x (ze ściemniaczem)" || tukanText == "Wyjścia przekaźnikowe 8x" || tukanText == "Rolety 4x" )
                                    {//tukany wspierające obsługę flashowej nazwy                               
                                        // Offset of unit j within the row's block: with a
                                        // SectionStart of 0x180 and a Section.Size of 0x20, unit 1
                                        // starts at 0x1A0, and InitialPtr is added to that.
                                        int SectionEnd = SectionStart + j * Section.Size;
                                        if (Flash[SectionEnd + Section.InitialPtr] == 255) continue;
                                        byte TukanIoId = (byte)j;
                                        string TukanName = TukanNameText + ", " + CStringRead(Flash, SectionEnd + Section.InitialPtr + Section.Vars[0][0].Offset,
                                            Section.Vars[0][0].Size);
                                        byte Tukan_SubDevice=0;
                                        byte[] temp = new byte[4];
                                        // The subdevice byte is read from Flash relative to
                                        // SectionStart once any row's fourth cell holds the same
                                        // type text; when none does it stays 0.
                                        for (int n = 0; n < Tukans.Rows.Count; n++)
                                        {
                                            if (Tukans.Rows[n].Cells[3].Value.ToString() ==  tukanText)
                                            {
                                                Tukan_SubDevice = Flash[SectionStart + Section.InitialPtr - 23];
                                                break;
                                            }
                                        }
                                        temp[0] = Tukan_SubDevice;
                                        temp[1] = Tukan_id;
                                        temp[2] = TukanIoId;
                                        temp[3] = 0;
                                        int TukanIoIndex = BitConverter.ToInt32(temp, 0);
                                        TukansOutputs.Texts.Add(TukanName);
                                        TukansOutputs.Values.Add(TukanIoIndex);                                        
                                    }
                                }
                            }
                        }
                    }	    
                }
            }
        }
        /// <summary>
        /// Wraps a single index in a list and hands it to PopulateVariables.
        /// </summary>
        public void PopulateVariable(int Index)
        {//Ustawienie wartości w komponentach na podstawie zmiennej
            List<int> PopulateVars = new List<int>();
            PopulateVars.Add(Index);
            PopulateVariables(PopulateVars);
        }

    }
}
