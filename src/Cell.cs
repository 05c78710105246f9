/*
 * Binds one configuration parameter stored in a shared byte image (Flash) to a WinForms editor: a
 * TextBox for "string" and "uint" types, or a drop-down ComboBox for "combo", placed with a label
 * inside a bordered Panel. The constructor builds and sizes the controls, a FillCombo overload
 * loads a combo's text/value pairs, and Populate decodes the bytes at Offset..Offset+Size into the
 * control. When the user enters a control, Validating records its text in OldString. When focus
 * leaves, Update encodes the edited value back into Flash, falls back to OldString on bad input
 * and then calls printhex. Combo edits also spread to sibling cells in the same row of the owning
 * FlowSection, to dependent combos, to active-function counters held in grid cells and to row
 * order, all through static delegates and lists that every Cell shares.
 */
using System;
using System.Windows.Forms;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Xml;

namespace WindowsApplication1
{
    /// <summary>
    /// Per-cell data (controls, Offset, Size, Type, Row) lives in instance fields. The memory
    /// image, lookup tables, counter grid cells and helper delegates are static, so every Cell
    /// reads and writes the same ones, and they must be assigned before any Cell is populated or
    /// edited.
    /// </summary>
    public class Cell
    {
        /// <summary>
        /// Output delegates. Invoking a delegate that was never assigned throws
        /// NullReferenceException, so each one must be set before the first Cell method that calls
        /// it.
        /// </summary>
        public static TextDelegate print;   //delegat do wczytywania ciąga znaków
        public static TextDelegate println;
        public static PrintHexHandler printhex;
        /// <summary>
        /// Converts the text of an XML Value element into the int that FillCombo(XmlNode) stores in
        /// Values.
        /// </summary>
        public static IntHandler ToInt;
        /// <summary>
        /// Populate calls this to read the text of "string" cells and of the "CCTV Outputs" combo
        /// from Flash, starting at Offset and spanning Size bytes.
        /// </summary>
        public static CStringReadHandler CStringRead;   //delegat do daktualizowania hex view
        /// <summary>
        /// Update calls this after a "Function" combo changes, passing the section, this row and
        /// the index of the chosen entry.
        /// </summary>
        public static RearrangeRowHandler RearrangeRow;
        /// <summary>
        /// Maps a pair of names to an index into Variables. It is used to find the "Exp"/"Typ",
        /// "Tukans"/"Typ" and "…"/"Prawidłowa" entries.
        /// </summary>
        public static VarToIHandler VarToI;
        /// <summary>
        /// UpdateParentCounter calls this after it writes a new count into a counter grid cell.
        /// </summary>
        public static UpdateFromDataGridViewCellHandler UpdateFromDataGridViewCell;
        /// <summary>
        /// Produces the bytes for a text, bounded by Size. Update copies the whole returned buffer
        /// into Flash at Offset.
        /// </summary>
        public static StringToByteHandler StringToByte;
        /// <summary>
        /// Maps a group number read from Flash to the expander type byte that picks the check-mode
        /// or set-mode lists.
        /// </summary>
        public static GetExpanderTypeFromGroupHandler GetExpanderTypeFromGroup;

        /// <summary>
        /// Cells read and write this array in place at Offset..Offset+Size-1. Some branches also
        /// touch bytes just before Offset (Offset-1, Offset-2, Offset-4) and the byte at
        /// Section.Ptr-1, so those positions must exist as well.
        /// </summary>
        public static byte[] Flash;                         //pamięć callavia
        public static List<Variable> Variables;
        /// <summary>
        /// Outer index = position of the expander type in the Values of the "Exp"/"Typ" variable.
        /// The Texts and Values lists at the same index form pairs. "Conditions" lists feed cells
        /// named "StateLogCondition"; "Actions" lists feed all other target cells.
        /// </summary>
        public static List <List <string> > ExpStates4ConditionsTexts;
        public static List <List <string> > ExpStates4ActionsTexts;
        public static List <List <int> > ExpStates4ConditionsValues;
        public static List <List <int> > ExpStates4ActionsValues;
        /// <summary>
        /// Same layout as the Exp lists, but the outer index is the position in the Values of the
        /// "Tukans"/"Typ" variable.
        /// </summary>
        public static List <List <string> > TukansStates4ConditionsTexts;
        public static List <List <int> > TukansStates4ConditionsValues;
        public static List <List <string> > TukansStates4ActionsTexts;
        public static List <List <int> > TukansStates4ActionsValues;
        
        /// <summary>
        /// Grid cells whose Value holds the number of active functions in a list. The code parses
        /// Value as an int, so it must always hold an integer. UpdateParentCounter skips null
        /// cells, and Populate checks only TukansIOSExtraParentCell for null.
        /// </summary>
        public static DataGridViewTextBoxCell AlarmExtraParentCell;
        public static DataGridViewTextBoxCell LogicExtraParentCell;
        public static DataGridViewTextBoxCell TukansIOSExtraParentCell;
        public static DataGridViewTextBoxCell ExpExtraParentCell;
        public static DataGridViewTextBoxCell ExpSettingsExtraParentCell;
        public static DataGridViewTextBoxCell ComplexStateExtraParentCell;
        public static DataGridViewTextBoxCell SequenceActionsExtraParentCell;
        public static DataGridViewTextBoxCell SequenceTimesExtraParentCell;


        //Wejście do inicjalizacji:
        public Panel Pan = new Panel();           //zakładka w ktorym jest umieszczony textbox/combo, nazwa parametru, itd
        /// <summary>
        /// Also the focus target in Combo_DropDownClosed, which forces the combo to lose focus.
        /// </summary>
        public Label Lab = new Label();						//label parametru

        /// <summary>
        /// Created only for "string" and "uint" cells, while Combo is created only for "combo"
        /// cells. Every method therefore branches on Type before it touches either control.
        /// </summary>
        public TextBox Box;                                 //pole z wartością parametru jeśli string lub uint
        /// <summary>
        /// Captured by Validating when the control is entered. Update restores it after rejected
        /// input, and UpdateParentCounter and the Function guards compare it with the new combo
        /// text.
        /// </summary>
        private string OldString;                           //tymczasowa zmienna przechowująca zawartość Box-a przed edycją
        /// <summary>
        /// Lower bound. For "string" cells it is the minimum text length. For generic "uint" cells
        /// it is the minimum value. For TIOBlinds times it limits the stored, already scaled byte.
        /// </summary>
        public uint Min;                                    //minimalna wartość wpisana w Box lub string/uint
        /// <summary>
        /// Upper bound. For "string" cells it is the length at which Update cuts the text. For
        /// generic "uint" cells it is the maximum value.
        /// </summary>
        public uint Max;                                    //maksymalna wartość wpisana w Box lub stringuint

        public ComboBox Combo;                              //lista wartosci jeśli combo
        /// <summary>
        /// Texts and Values are parallel: Texts[i] pairs with Values[i]. Update looks up the shown
        /// text to find the value to write, and Populate looks up the stored value to find the text
        /// to show.
        /// </summary>
        public List<string> Texts;                          //teksty połączone z wartościami
        public List<int> Values;                            //wartości połączone z tekstem

        /// <summary>
        /// The owning section supplies Name (which most special cases test), Cells[row][column] for
        /// sibling cells, Rows for widths, Ptr/InitialPtr for the checksum location, and
        /// Visibility.
        /// </summary>
        FlowSection Section;                                //wskaźnik do parametru nadrzędnego
        string Name;                                        //nazwa parametru wyświetlana na GUI
        /// <summary>
        /// Also picks which control exists. Any other value creates a panel holding only the label.
        /// </summary>
        string Type;                                        //określa typ cell'a:
                                                            // "uint" - edytowalna liczba całkowita(Box)
                                                            // "string" - nieedytowalny ciąg znaków ze spacją(Box)
                                                            // "combo" - lista wartości zapisana w XMLu(Combo)
        public int Offset;                                  //pozycja w pamięci z której jest brany parametr
        /// <summary>
        /// Numeric and combo cells handle sizes 1 to 4. Populate prints an error for any other
        /// size, and Update writes nothing for it.
        /// </summary>
        public int Size;                                    //ilość bajtów na którą ciągnie się parametr od pozycji Offset
        public bool NoEOL;                                  //NoEOL - maksymalna dlugosć zmiennej string.
                                                            //False -> dlugość parametru = rozmiarowi int + 1 ukryty bajt ze znakiem konca lini
                                                            // True -> dlugosć parametru = rozmiarowi int
        int Row;                                            //numer komórki do tabelki LayoutTable

        /// <summary>
        /// Stores the layout data, then builds Lab, Pan and the typed control. "uint" cells read
        /// Section.Name here, so section must be non-null for them.
        /// </summary>
        public Cell(FlowSection section, string name, string type, int offset, int size, bool noeol, int row, string label)
        {
            /*Inicjalizacje*/
            this.Section = section;
            this.Name = name;
            this.Type = type;
            this.Offset = offset;
            this.Size = size;
            this.NoEOL = noeol;
            this.Row = row;
			
            Lab.Text = label;						//przypisanie wartości etykiety pola
            Lab.Margin = new Padding(0);		//wystąpienie marginesów pola
            Lab.Dock = DockStyle.Top;			//określenie obecności etykiety pola
			
			
            Pan.Margin = new Padding(0);		//wystąpienie marginesów boxa
            Pan.Height = 36;					//wysokość boxa
            Pan.BorderStyle = BorderStyle.FixedSingle;	//styl obramowania boxa
            Pan.BackColor = SystemColors.Control;	//kolor tła boxa
            // The "Variable Test Number" cell stays hidden but is still populated, and Populate
            // writes its value back.
            if( this.Name == "Variable Test Number") {
                Pan.Visible = false;
            }




            if (Type == "string" || Type == "uint")					//tworzenie boxów edytujących pole ciągu znaków lub liczbowe
            {
                Box = new TextBox();
                Box.Height = 19;								//wysokość boxów

                // Leaves room for a terminator unless NoEOL is set. Example: Size 8 without NoEOL
                // allows 7 characters; with NoEOL it allows 8.
                if (NoEOL)
                    Box.MaxLength = Size;
                else
                    Box.MaxLength = Size - 1;

                Box.Margin = new Padding(0);
                Box.Dock = DockStyle.Bottom;                   //definicja zasięgu boxownika
                Box.Font = new Font("Lucida Console", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)238);

                Pan.Controls.Add(Box);                         //dodawanie kolejnych boxów liczbowych do panelu
                // Width is the larger of the box estimate and the label estimate. Example: Size 4
                // with a 10-character label gives max(10+21=31, 10+60=70) = 70.
                Pan.Width = Math.Max(10 + 7 * (Size - 1), 10 + 6 * Lab.Text.Length);      //definicja dlugosci boxa/panelu
				
                if (this.Type == "uint")
                {
                    // Numeric cells replace the string MaxLength. Blind times allow 4 digits
                    // because the stored byte is scaled by 5 or 10 (at most 250×10 = 2500).
                    // Temperatures allow 5 characters for text such as "-12.5". Otherwise Size*3
                    // digits are allowed, e.g. 6 for a 2-byte value.
                    if (Section.Name.Contains("TIOBlinds") && (name == "Time UP" || name == "Time DOWN" || name == "Time PULSE"))
                        Box.MaxLength = 4;
                    else if ((Section.Name.Contains("TIOThermometers") || Section.Name.Contains("TIOWPDs")) && (name == "Min value [C]" || name == "Max value [C]" || name == "Calibration shift [C]" || name == "Min threshold [C]" || name == "Max threshold [C]" || name == "Delta"))
                        Box.MaxLength = 5;
                    else
                        Box.MaxLength = Size * 3;                  //definicja maksymalnej dlugosci wpisanej liczby

                    // Schedule Date and Time boxes are read-only, so their value can only come
                    // from the calendar or clock dialog that Validating opens.
                    if (Section.Name == "Schedule" && name == "Date")    //bloczek ustawiający box na długośc daty w opcji harmonogramu (harmonogram)
                    {
                        // Gives a minimum width for the formatted date text, or the label width
                        // when that is larger.
                        Pan.Width = Math.Max(94, 15 + 6 * Lab.Text.Length);    //Pan.Width = 108
                        Box.ReadOnly = true;
                    }
                    else if (Section.Name == "Schedule" && name == "Time")  //bloczek ustawiający box na długośc czasu w Harmonogramie (harmonogram)
                    {
                        Pan.Width = Math.Max(80, 15 + 6 * Lab.Text.Length);
                        Box.ReadOnly = true;
                    }
                    else
                        Pan.Width = Math.Max(10 + 7 * (Size * 3), 15 + 6 * Lab.Text.Length);
                }

                // Enter fires before editing, so OldString holds the value from before the change.
                // Validated fires after focus leaves and validation passes, and runs Update to
                // write the value to Flash.
                Box.Enter += new EventHandler(Validating);     //przypisanie funkcji Validating() do enterowania nowej wartości
                Box.Validated += new EventHandler(Update);     //przpisanie funkcji Update() do aktualizacji wartości w box'e
            }
            else if (Type == "combo")                         //tworzenie list wyboru
            {
                Texts = new List<string>();           //tablica reprezentujące słowa odczytane z XMLa
                Values = new List<int>();             //tablica reprezentujące bajty w pamięci odpowiadających wyborowi z pola combo

                Combo = new ComboBox();
                Combo.Margin = new Padding(0);
                Combo.Dock = DockStyle.Bottom;        //zaznaczenie zasięgu combo
                Combo.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;	//przydzielenie możliwości rozwijania listy combo
                Combo.Font = new Font("Lucida Console", 8.25F, FontStyle.Regular, GraphicsUnit.Point, (byte)238);
                Pan.Controls.Add(Combo);   						//dodawanie combo do panelu
                // Starting width only; every FillCombo overload recomputes Pan.Width from the
                // longest entry.
                Pan.Width = 2 * 5;                   			//definicja dlugosci boxa/panelu

                // Moving focus away when the list closes makes the combo fire Validated at once,
                // so a choice is written without the user clicking elsewhere.
                Combo.DropDownClosed += new EventHandler(Combo_DropDownClosed);     //funkcja focus z zdarzenia Combo_DropDownClosed
                Combo.Enter += new EventHandler(Validating);        //przypisanie funkcji Validating() do zdarzenia Enter
                Combo.Validated += new EventHandler(Update);        //przypisanie funkcji Update() do zdarzenia Validated
            }
            Pan.Controls.Add(Lab);                            //dodatnie etykiety pola do panelu
        }

        /// <summary>
        /// Each child node must contain "Text" and "Value" elements. Entries are appended without
        /// clearing, so a second call adds the items again. Width example: longest text 6
        /// characters and a label of 10 gives max(25+42=67, 10+60=70) = 70.
        /// </summary>
        public void FillCombo(XmlNode Node)      //inicjalizacja zawartości nody dla listy combo (nody z xml'a)
        {
            int ParamMaxLongerSize = 0;           //tymczasowa zmienna przechowująca wartości
            for (int i = 0; i < Node.ChildNodes.Count; ++i)
            {
                string ParamText = Node.ChildNodes[i]["Text"].InnerText;
                int ParamValue = ToInt(Node.ChildNodes[i]["Value"].InnerText);
                Combo.Items.Add(ParamText);           //nazwa parametru
                Texts.Add(ParamText);                 //teksty połączone z wartością
                Values.Add(ParamValue);               //wartości połączone z tekstem

                ParamMaxLongerSize = Math.Max(ParamMaxLongerSize, ParamText.Length); //zwraca większą wartość dlugości parametrów z instrukcji XMLa
            }
            Pan.Width = Math.Max(25 + 7 * ParamMaxLongerSize, 10 + 6 * Lab.Text.Length);   //definicja dlugosci boxa/panelu
        }
        /// <summary>
        /// Appends pairs from a Variable without clearing first. Each value is cast to int, and
        /// Var.Values must have at least as many entries as Var.Texts.
        /// </summary>
        public void FillCombo(Variable Var)      //inicjalizacja zawartości noda dla listy combo (zmienne z ekspandera?)
        {
            int ParamMaxLongerSize = 0;           //tymczasowa zmienna przechowująca wartości
            for (int i = 0; i < Var.Texts.Count; ++i)
            {
                string ParamText = Var.Texts[i];
                int ParamValue = (int)Var.Values[i];
                Combo.Items.Add(ParamText);
                Texts.Add(ParamText);
                Values.Add(ParamValue);
                ParamMaxLongerSize = Math.Max(ParamMaxLongerSize, ParamText.Length);
            }
            Pan.Width = Math.Max(25 + 7 * ParamMaxLongerSize, 10 + 6 * Lab.Text.Length);
        }
        /// <summary>
        /// Replaces the whole list. ComboValues must be at least as long as ComboTexts, or the
        /// indexer throws.
        /// </summary>
        public void FillCombo(List<string> ComboTexts, List<int> ComboValues)
        {
            Combo.Items.Clear();
            Texts.Clear();
            Values.Clear();
            int ParamMaxLongerSize = 0;           //tymczasowa zmienna przechowująca wartości
            for (int i = 0; i < ComboTexts.Count; ++i)
            {
                Combo.Items.Add(ComboTexts[i]);
                Texts.Add(ComboTexts[i]);
                Values.Add(ComboValues[i]);
                ParamMaxLongerSize = Math.Max(ParamMaxLongerSize, ComboTexts[i].Length);
            }

            Pan.Width = Math.Max(25 + 7 * ParamMaxLongerSize, 10 + 6 * Lab.Text.Length);
        }
        /// <summary>
        /// Replaces the list and uses each entry's position (0, 1, 2, …) as its value.
        /// </summary>
        public void FillCombo(List<string> ComboTexts)
        {
            Combo.Items.Clear();
            Texts.Clear();
            Values.Clear();
            int ParamMaxLongerSize = 0;           //tymczasowa zmienna przechowująca wartości
            for (int i = 0; i < ComboTexts.Count; ++i)
            {
                Combo.Items.Add(ComboTexts[i]);
                Texts.Add(ComboTexts[i]);
                Values.Add(i);
                ParamMaxLongerSize = Math.Max(ParamMaxLongerSize, ComboTexts[i].Length);
            }

            Pan.Width = Math.Max(25 + 7 * ParamMaxLongerSize, 10 + 6 * Lab.Text.Length);
        }
        /// <summary>
        /// Makes the combo items match ComboTexts by removing and inserting single items instead of
        /// clearing. Texts and Values are then rebuilt from the arguments.
        /// </summary>
        public void FillComboPreserving(List<string> ComboTexts, List<int> ComboValues) //funkcja do tworzenia nowej zawartości combo na podstawie obecnej
        {
            //------------CLEANING
            int i, OldSize = Combo.Items.Count;
            // Scans from the last item to the first, so RemoveAt never shifts an item that has not
            // been checked yet.
            for (i = 0; i < OldSize; ++i)
            if (!ComboTexts.Contains(Combo.Items[OldSize - i - 1].ToString())) //Usuwanie zawartości która jest w Combo ale nie ma go w pliku XML dla tego typu okna
            {                                                                  //Dzieje się to gdy w standardowym oknie alarmu jest stan rozszerzony X.Y (np. płyty)
                Combo.Items.RemoveAt(OldSize - i - 1);
            }
            //------------APPENDING
            int InsertPos = 0;
            // A text that is already present moves the insertion point to just after it. A missing
            // text is inserted there, so new items keep their place relative to existing ones.
            // Example: items {"1","-"} and new list {"1","2","-"} give {"1","2","-"}.
            for (i = 0; i < ComboTexts.Count; ++i)
            if (Combo.Items.Contains(ComboTexts[i])) // Kolejne parametry są umieszczanie w taki sposób, by ograniczyć redundancję wpisów
            {
                InsertPos = Combo.Items.IndexOf(ComboTexts[i])+1;
            }
            else
            {
                Combo.Items.Insert(InsertPos++, ComboTexts[i]);
            }
            //------------GENERATING
            Texts.Clear();
            Values.Clear();
            int ParamMaxLongerSize = 0;           //tymczasowa zmienna przechowująca wartości
            // Texts and Values follow the order of the arguments, even if Combo.Items ends up in a
            // different order. Update matches by text, so the pairing is still found.
            for (i = 0; i < ComboTexts.Count; ++i)
            {
                Texts.Add(ComboTexts[i]);
                Values.Add(ComboValues[i]);
                ParamMaxLongerSize = Math.Max(ParamMaxLongerSize, ComboTexts[i].Length);                    //definicja dlugosci boxa/panelu
            }
            // AlarmExit combos are sized as if every entry were 2 characters wide: 25+7*2 = 39, or
            // the label width if larger.
            if (Name == "AlarmExit") ParamMaxLongerSize = 2;
            Pan.Width = Math.Max(25 + 7 * ParamMaxLongerSize, 10 + 6 * Lab.Text.Length);

        }
        /// <summary>
        /// Refills the target cell's combo with the state list for a device type. It tries the
        /// expander table first and then the Tukans table, so if both match, the Tukans list is the
        /// one left in the combo.
        /// </summary>
        public void FillComboWithStates(Cell Cell, int ExpanderTypeValue, int TukansIOsType)
        {
            Variable ExpansVar = Variables[VarToI("Exp", "Typ")];
            for (int i = 0; i < ExpansVar.Values.Count; i++)
            if (ExpanderTypeValue == ExpansVar.Values[i])
            {
                int TypeIndex = 0;
                // Searches the same Values list again from the start, so TypeIndex ends up equal
                // to the matching i.
                for (TypeIndex = 0; TypeIndex < Variables[VarToI("Exp", "Typ")].Values.Count; TypeIndex++)
                if (ExpanderTypeValue == Variables[VarToI("Exp", "Typ")].Values[TypeIndex]) break;
                List<string> StatesTexts;
                List<int> StatesValues;
                // Condition cells get the condition state lists, and every other target cell gets
                // the action lists for the same type.
                if (Cell.Name == "StateLogCondition")
                {
                    StatesTexts = ExpStates4ConditionsTexts[TypeIndex];
                    StatesValues = ExpStates4ConditionsValues[TypeIndex];
                }
                else
                {
                    StatesTexts = ExpStates4ActionsTexts[TypeIndex];
                    StatesValues = ExpStates4ActionsValues[TypeIndex];
                }
                // The combo width changes with its longest entry, so the row container is widened
                // or narrowed by the same amount to keep the row layout in step.
                int OldWidth = Cell.Pan.Width;
                Cell.FillCombo(StatesTexts, StatesValues);
                int NewWidth = Cell.Pan.Width;
                Section.Rows[Row].Width += NewWidth - OldWidth;
                break;
            }

            // Runs whether or not an expander type matched. It compares the second-lowest byte of
            // each TukansOutputs value with the type argument.
            Variable TukansVar = Variables[VarToI("Tukans", "Typ")];
            for (int i = 0; i < TukansOutputs.Values.Count; i++)
            {
                // BitConverter output is low byte first on usual Windows hardware, so index 1 is
                // the second-lowest byte. Example: 0x0312 gives 0x03.
                byte[] TukansRelayType = BitConverter.GetBytes(TukansOutputs.Values[i]);
                if (TukansIOsType == TukansRelayType[1])
                {
                    int TypeIndex = 0;
                    // Converts the matched type into its position in the "Tukans"/"Typ" list,
                    // which indexes the Tukans state tables.
                    for (TypeIndex = 0; TypeIndex < Variables[VarToI("Tukans", "Typ")].Values.Count; TypeIndex++)
                    if (TukansIOsType == Variables[VarToI("Tukans", "Typ")].Values[TypeIndex]) break;
                    List<string> StatesTexts;
                    List<int> StatesValues;
                    if (Cell.Name == "StateLogCondition")
                    {
                        StatesTexts = TukansStates4ConditionsTexts[TypeIndex];
                        StatesValues = TukansStates4ConditionsValues[TypeIndex];
                    }
                    else
                    {
                        StatesTexts = TukansStates4ActionsTexts[TypeIndex];
                        StatesValues = TukansStates4ActionsValues[TypeIndex];
                    }
                    int OldWidth = Cell.Pan.Width;
                    Cell.FillCombo(StatesTexts, StatesValues);
                    int NewWidth = Cell.Pan.Width;
                    Section.Rows[Row].Width += NewWidth - OldWidth;
                    break;
                }
            }
        }
        /// <summary>
        /// Fills the target cell with check modes for the given type. Expander types are searched
        /// first. Only when the last expander entry fails to match does it print a message and
        /// search the Tukans types, printing a second message if none match. An empty expander list
        /// leaves the combo unchanged.
        /// </summary>
        public void FillComboWithCheckModes(Cell Cell, int ExpanderTypeValue)
        {
            Variable ExpansVar = Variables[VarToI("Exp", "Typ")];
            Variable TukansVar = Variables[VarToI("Tukans", "Typ")];
            for (int i = 0; i < ExpansVar.Values.Count; i++)
            {
                if (ExpanderTypeValue == ExpansVar.Values[i])
                {
                    // Check-mode tables are indexed by the position of the type in the "Exp"/"Typ"
                    // variable values.
                    List<string> CheckModeTexts = ExpanderOutputs.GroupCheckModeTexts[i];
                    List<int> CheckModeValues = ExpanderOutputs.GroupCheckModeValues[i];
                    int OldWidth = Cell.Pan.Width;
                    Cell.FillCombo(CheckModeTexts, CheckModeValues);
                    int NewWidth = Cell.Pan.Width;
                    Section.Rows[Row].Width += NewWidth - OldWidth;
                    break;
                }
                else if (i == ExpansVar.Values.Count - 1)
                {
                    println("Błąd funkcji FillComboWithCheckModes, nie znaleziono typu ekspandera");
                    for (int j = 0; j < TukansVar.Values.Count; j++)
                    {
                        if (ExpanderTypeValue == TukansVar.Values[j])
                        {
                            List<string> CheckModeTexts = TukansOutputs.GroupCheckModeTexts[j];
                            List<int> CheckModeValues = TukansOutputs.GroupCheckModeValues[j];
                            int OldWidth = Cell.Pan.Width;
                            Cell.FillCombo(CheckModeTexts, CheckModeValues);
                            int NewWidth = Cell.Pan.Width;
                            Section.Rows[Row].Width += NewWidth - OldWidth;
                            break;
                        }
                        else if (j == TukansVar.Values.Count - 1)
                            println("Błąd funkcji FillComboWithCheckModes, nie znaleziono typu modułu tukan");
                    }
                }
            }
        }

        /// <summary>
        /// Mirrors FillComboWithCheckModes, but uses the set-mode tables of ExpanderOutputs and
        /// TukansOutputs.
        /// </summary>
        public void FillComboWithSetModes(Cell Cell, int ExpanderTypeValue)
        {
            Variable ExpansVar = Variables[VarToI("Exp", "Typ")];
            Variable TukansVar = Variables[VarToI("Tukans", "Typ")];
            for (int i = 0; i < ExpansVar.Values.Count; i++)
            {
                if (ExpanderTypeValue == ExpansVar.Values[i])
                {
                    List<string> SetModeTexts = ExpanderOutputs.GroupSetModeTexts[i];
                    List<int> SetModeValues = ExpanderOutputs.GroupSetModeValues[i];
                    int OldWidth = Cell.Pan.Width;
                    Cell.FillCombo(SetModeTexts, SetModeValues);
                    int NewWidth = Cell.Pan.Width;
                    Section.Rows[Row].Width += NewWidth - OldWidth;
                    break;
                }
                else if (i == ExpansVar.Values.Count - 1)
                {
                    println("Błąd funkcji FillComboSetStates, nie znaleziono typu ekspandera");
                    for (int j = 0; j < TukansVar.Values.Count; j++)
                    {
                        if (ExpanderTypeValue == TukansVar.Values[j])
                        {
                            List<string> SetModeTexts = TukansOutputs.GroupSetModeTexts[j];
                            List<int> SetModeValues = TukansOutputs.GroupSetModeValues[j];
                            int OldWidth = Cell.Pan.Width;
                            Cell.FillCombo(SetModeTexts, SetModeValues);
                            int NewWidth = Cell.Pan.Width;
                            Section.Rows[Row].Width += NewWidth - OldWidth;
                            break;
                        }
                        else if (j == TukansVar.Values.Count - 1)
                            println("Błąd funkcji FillComboSetStates, nie znaleziono typu modułu tukan");
                    }
                }
            }
        }
        /// <summary>
        /// Decodes this cell's bytes from Flash into its control. Depending on the cell, it may
        /// also write normalised bytes back, refill dependent combos in the same row, or update
        /// visibility and counters.
        /// </summary>
        public void Populate()          //funkcja stworzenia boxa wyświetlającego dane parametru
        {
            if (Type == "string")
            {
                Box.Text = CStringRead(Flash, Offset, Size);	//konwertowanie danych ze stringa nexusa do cellConfiguratora

                // The password length comes from the stored text rather than from the layout. Size
                // is shrunk to that length plus a terminator, and the next dependent cell (column
                // 2 of the row) is moved by the same number of bytes.
                if (Name == "Partition Password")              //hasło partycji
                {
                    if (Box.Text != "")
                    {
                        int OldSize = Size;
                        Size = Box.Text.Length + 1;
                        int DeltaSize = Size - OldSize;
                        // Example: Size 9 and stored text "1234" give Size 5 and DeltaSize -4, so
                        // the offset of cell [Row][2] moves 4 bytes lower.
                        Section.Cells[Row][2].Offset += DeltaSize;
                    }
                    else
                    {
                        // An empty password is replaced by "0000" and written to Flash at once
                        // through Update.
                        Box.Text = "0000";
                        Update(null, new EventArgs());
                    }
                }

            }
            else                           //Jeśli typ nie jest z definicji typu string
            {
                uint v = 0;
                if (Type == "uint")             //zmiana wartości z uinta na inne wartości
                {
                    v = 0;
                    if (Section.Name.Contains("TIOBlinds") && (Name == "Time UP" || Name == "Time DOWN"))
                    {
                        // The stored byte counts units of 5 (10 for PULSE). Example: byte 12 shows
                        // as 60 for UP/DOWN and as 120 for PULSE.
                        v = Flash[Offset] * 5u;
                        Box.Text = v.ToString();
                    }
                    else if (Section.Name.Contains("TIOBlinds") && Name == "Time PULSE")
                    {
                        v = Flash[Offset] * 10u;
                        Box.Text = v.ToString();
                    }
                    else if ((Section.Name.Contains("TIOThermometers") || Section.Name.Contains("TIOWPDs")) && (Name == "Min value [C]" || Name == "Max value [C]" || Name == "Delta"))
                    {
                        // Signed 16-bit value in tenths of a degree. Example: raw 235 shows as
                        // 23.5, and raw -50 shows as -5.
                        float temperature = BitConverter.ToInt16(Flash, Offset) / 10.0f;
                        Box.Text = temperature.ToString();
                    }
                    else if ((Section.Name.Contains("TIOThermometers") || Section.Name.Contains("TIOWPDs")) && Name == "Calibration shift [C]")
                    {
                        // Signed single byte in tenths, so the range is -12.8 to 12.7. Example:
                        // byte 0xF6 is -10 and shows as -1.
                        float temperature = (sbyte)Flash[Offset] / 10.0f;
                        Box.Text = temperature.ToString();
                    }
                    else if ((Section.Name.Contains("TIOThermometers") || Section.Name.Contains("TIOWPDs")) && (Name == "Min threshold [C]" || Name == "Max threshold [C]"))
                    {
                        // Thresholds are whole degrees in one signed byte.
                        sbyte temperature = (sbyte)Flash[Offset];
                        Box.Text = temperature.ToString();
                    }
                    else if (Section.Name == "Schedule" && Name == "Date")			//jeśli jest to tabelka harmonogramu i wartością paramertu jest data
                    {
                        // The lowest byte holds year minus 2000, the next byte the month and the
                        // third byte the day. The fourth byte is masked off, and the text is shown
                        // as day.month.year.
                        uint data = BitConverter.ToUInt32(Flash, Offset) & 0x00FFFFFF;
                        uint dzien = (data & 0xFF0000) >> 16;
                        uint miesiac = (data & 0x00FF00) >> 8;
                        uint rok = (data & 0x0000FF) + 2000;
                        Box.Text = dzien + "." + miesiac + "." + rok;
                    }
                    else if (Section.Name == "Schedule" && Name == "Time")			//jeśli jest to harmonogram i wartością parametru jest godzina
                    {
                        // Hour is in the low byte and minute in the high byte. Example: 0x1E08
                        // shows as "8:30". Minutes are not zero-padded, so 0x0508 shows as "8:5".
                        ushort czas = BitConverter.ToUInt16(Flash, Offset);
                        byte minuty = (byte)(czas >> 8);
                        byte godziny = (byte)(czas);
                        Box.Text = godziny + ":" + minuty;
                    }
                    else
                    {
                        // Little-endian integer of 1 to 4 bytes. Any other size prints an error
                        // and shows 0.
                        if (Size == 1)
                            v = Flash[Offset];
                        else if (Size == 2)
                        {
                            v = BitConverter.ToUInt16(Flash, Offset);
                        }
                        else if (Size == 3)
                        {
                            // Three-byte values read four bytes and mask off the top one, so
                            // Offset+3 must still be inside Flash.
                            v = BitConverter.ToUInt32(Flash, Offset) & 0x00FFFFFF;
                        }
                        else if (Size == 4)
                            v = BitConverter.ToUInt32(Flash, Offset);
                        else
                            print("Zły rozmiar zmiennej ( " + Size + " )\r\n");
                        Box.Text = v.ToString();
                    }
                    // Runs the edit path on the hidden test-number cell, so its value is captured
                    // in OldString and written straight back through Update.
                    if (Name == "Variable Test Number")
                    {
                        Validating(this, EventArgs.Empty);
                        Update(this, EventArgs.Empty);
                    }
                }
                else if (Type == "combo")			//zmiana wartości
                {
                    // This combo stores its selection as text, not as a number.
                    if (Name == "CCTV Outputs")
                    {
                        string StringValue = CStringRead(Flash, Offset, Size);
                        if (Texts.Contains(StringValue))
                            Combo.Text = StringValue;
                        else if (Flash[Offset] == 0xFF && Texts.Count > 0)
                        {
                            Combo.Text = Texts[0];
                            Update(null, new EventArgs());
                        }
                    }
                    else
                    {
                        // Other combos store a number of Size bytes, read the same way as for
                        // "uint" cells.
                        v = 0;
                        if (Size == 1)
                            v = Flash[Offset];
                        else if (Size == 2)
                            v = BitConverter.ToUInt16(Flash, Offset);
                        else if (Size == 3)
                        {
                            v = BitConverter.ToUInt32(Flash, Offset);
                            v = v & 0x00FFFFFF;
                        }
                        else if (Size == 4)
                            v = BitConverter.ToUInt32(Flash, Offset);
                        else
                            print("Zły rozmiar zmiennej ( " + Size + " )\r\n");

                        // Shows the text whose paired value equals the stored number. If Values is
                        // empty the loop does not run and the combo keeps its text.
                        for (int i = 0; i < Values.Count; i++)		//wyznaczenie odpowiedniej wartości parametru z omawianego tekstu
                        {
                            if (Values[i] == (int)v)
                            {
                                Combo.Text = Texts[i];
                                break;
                            }
                            else if (i == Values.Count - 1)
                            {
                                // Used only when no value matched. A first byte of 0x00 selects
                                // the first entry, which is then written back by Update. Any other
                                // unmatched value leaves the combo as it is.
                                if (Flash[Offset] == 0x00 && Texts.Count > 0)	//jezeli nie znaleziono odpowiednich wartości to ustawiana jest wartość 0 domyślnie
                                {
                                    Combo.Text = Texts[0];
                                    Update(null, new EventArgs());
                                }
                            }
                        }

                        // In a section marked invisible, the row's first panel is hidden.
                        if (!Section.Visibility)
                        {
                            Section.Cells[Row][0].Pan.Visible = false;
                        }
                    }
                    // A chosen output decides which state list the third cell of the row offers.
                    if ((Name == "ExpOut" || Name == "ExpOut2") && Combo.Text != "" && Combo.Text != "-")
                    {
                        byte ExpanderType = 0;
                        byte TukansIOSType = 0;
                        if (Name == "ExpOut")
                        {
                            for (int i = 0; i < ExpanderOutputs.Values.Count; i++)
                            {
                                // For "ExpOut" the device type is the second stored byte, accepted
                                // when it equals the second-lowest byte of some known output
                                // value.
                                if (BitConverter.GetBytes(ExpanderOutputs.Values[i])[1] == Flash[Offset + 1])
                                    ExpanderType = Flash[Offset + 1];
                            }
                            for (int i = 0; i < TukansOutputs.Values.Count; i++)
                            {
                                byte TukansRelayType = BitConverter.GetBytes(TukansOutputs.Values[i])[1];
                                if (TukansRelayType == Flash[Offset + 1])
                                {
                                    TukansIOSType = Flash[Offset + 1];
                                    break;
                                }
                            }
                        }
                        else if (Name == "ExpOut2")
                        {
                            // For "ExpOut2" the type is derived from the first stored byte through
                            // the lookup methods.
                            ExpanderType = ExpanderOutputs.GetExpanderType(Flash[Offset]);
                            TukansIOSType = TukansOutputs.GetTukansType(Flash[Offset]);

                        }
                        // Column 2 of the row is the dependent state combo that gets refilled.
                        FillComboWithStates(Section.Cells[Row][2], ExpanderType, TukansIOSType);
                    }
                    // The group's expander type picks check modes or set modes, depending on the
                    // name of column 2 of the row.
                    if (Name == "Group Number" && Combo.Text != "" && Combo.Text != "-")
                    {
                        byte ExpanderType = GetExpanderTypeFromGroup(Flash[Offset]);
                        if (Section.Cells[Row][2].Name == "Group Check Mode")
                            FillComboWithCheckModes(Section.Cells[Row][2], ExpanderType);
                        else if (Section.Cells[Row][2].Name == "Group Set Mode")
                            FillComboWithSetModes(Section.Cells[Row][2], ExpanderType);
                    }

                    // "Function" cells whose stored bytes do not describe a real entry are reset
                    // and shown as "-". The loop walks the bytes; a break means the entry is kept,
                    // and reaching the last byte means it is reset.
                    if ((Section.Name == "AlarmStates" || Section.Name == "Schedule" || Section.Name == "LogicConditions" || Section.Name == "LogicActions" || Section.Name == "ComplexStateConditions" || Section.Name == "SequenceActions" || Section.Name.Contains("TIO")) && Name == "Function")//automatyczne przepisywanie wartości "-" w harmonogramie
                    {
                        for (int i = 0; i < Size; i++)
                        {
                            if (Section.Name == "LogicConditions" || Section.Name == "LogicActions") //specjalna obsługa jeśli wybrano wartośc '-' w logice
                            {
                                // The four-byte checksum is read at the variable's offset, moved
                                // by how far this section's Ptr is from its InitialPtr, and
                                // assembled low byte first.
                                Variable var = Variables[VarToI("Logic", "Prawidłowa")];

                                int CheckSum = (Flash[Section.Ptr - Section.InitialPtr + var.Offset]) |
                                        (Flash[Section.Ptr - Section.InitialPtr + var.Offset + 1] << 8) |
                                        (Flash[Section.Ptr - Section.InitialPtr + var.Offset + 2] << 16) |
                                        (Flash[Section.Ptr - Section.InitialPtr + var.Offset + 3] << 24);

                                // An entry is kept once any byte is neither 0x00 nor 0xFF, but
                                // only if the checksum equals the fixed constant. If the checksum
                                // differs, every byte fails this test and the entry is reset.
                                if (Flash[Offset + i] != 0x00 && Flash[Offset + i] != 0xFF && CheckSum == 0x5A69A965)
                                    break;
                                // Reaching the last byte without a break clears all Size bytes to
                                // 0x00 and shows "-".
                                if (i == Size - 1)
                                {
                                    for (int ByteIndex = 0; ByteIndex < Size; ++ByteIndex)
                                        Flash[Offset + ByteIndex] = 0x00;
                                    Combo.Text = "-";
                                }
                                // Runs once, on the first byte, whenever that byte does not end
                                // the scan, and lowers the active-logic count by one.
                                if (i == 0) //updating parent cell counter representing number of active logic functions
                                    LogicExtraParentCell.Value = (int.Parse(LogicExtraParentCell.Value.ToString()) - 1);
                            }
                            else if (Section.Name == "SequenceActions") //specjalna obsługa jeśli wybrano wartośc '-' w sekwencji
                            {
                                // Same scan as the logic case, using the "Sequence" checksum
                                // variable and its own constant.
                                Variable var = Variables[VarToI("Sequence", "Prawidłowa")];

                                uint CheckSum = (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset]) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 1] << 8) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 2] << 16) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 3] << 24);

                                if (Flash[Offset + i] != 0x00 && Flash[Offset + i] != 0xFF && CheckSum == 0xA55A6996U)
                                    break;
                                if (i == Size - 1)
                                {
                                    for (int ByteIndex = 0; ByteIndex < Size; ++ByteIndex)
                                        Flash[Offset + ByteIndex] = 0x00;
                                    Combo.Text = "-";
                                }
                                // A sequence entry is counted in two grid cells, so both are
                                // lowered together.
                                if (i == 0)     //updating parent cell counter representing number of active sequence functions
                                    SequenceActionsExtraParentCell.Value = (int.Parse(SequenceActionsExtraParentCell.Value.ToString()) - 1);
                                if (i == 0)     //updating parent cell counter representing number of active sequence functions
                                    SequenceTimesExtraParentCell.Value = (int.Parse(SequenceTimesExtraParentCell.Value.ToString()) - 1);
                            }
                            else if (Section.Name == "SequenceTimes") //specjalna obsługa jeśli wybrano wartośc '-' w sekwencji
                            {
                                Variable var = Variables[VarToI("Sequence", "Prawidłowa")];

                                uint CheckSum = (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset]) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 1] << 8) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 2] << 16) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 3] << 24);

                                if (Flash[Offset + i] != 0x00 && Flash[Offset + i] != 0xFF && CheckSum == 0xA55A6996U)
                                    break;
                                if (i == Size - 1)
                                {
                                    for (int ByteIndex = 0; ByteIndex < Size; ++ByteIndex)
                                        Flash[Offset + ByteIndex] = 0xFF;
                                    Combo.Text = "-";
                                }
                            }
                            else if (Section.Name == "ComplexStateConditions") //specjalna obsługa jeśli wybrano wartośc '-' w complexstate
                            {
                                // Same scan for complex-state conditions, using their own checksum
                                // variable and constant.
                                Variable var = Variables[VarToI("ComplexState", "Prawidłowa")];

                                uint CheckSum = (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset]) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 1] << 8) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 2] << 16) |
                                        (uint)(Flash[Section.Ptr - Section.InitialPtr + var.Offset + 3] << 24);

                                if (Flash[Offset + i] != 0x00 && Flash[Offset + i] != 0xFF && CheckSum == 0x6996A55AU)
                                    break;
                                if (i == Size - 1)
                                {
                                    for (int ByteIndex = 0; ByteIndex < Size; ++ByteIndex)
                                        Flash[Offset + ByteIndex] = 0x00;
                                    Combo.Text = "-";
                                }
                                if (i == 0) //updating parent cell counter representing number of active complexstate functions
                                    ComplexStateExtraParentCell.Value = (int.Parse(ComplexStateExtraParentCell.Value.ToString()) - 1);
                            }
                            else if (Section.Name == "Schedule")
                            {
                                // Schedule keeps its checksum in the four bytes just before the
                                // Function bytes. Update writes the same constant there when a
                                // non-blank function is chosen.
                                uint CheckSum = (uint)(Flash[Offset - 4]) |
                                        (uint)(Flash[Offset - 3] << 8) |
                                        (uint)(Flash[Offset - 2] << 16) |
                                        (uint)(Flash[Offset - 1] << 24);

                                if (Flash[Offset + i] != 0x00 && Flash[Offset + i] != 0xFF && CheckSum == 0x5A6996A5U)
                                    break;
                                else if (i == Size - 1)
                                {
                                    for (int ByteIndex = 0; ByteIndex < Size; ++ByteIndex)
                                        Flash[Offset + ByteIndex] = 0x00;
                                    Combo.Text = "-";
                                }
                            }
                            else if (Section.Name.Contains("TIO"))
                            {
                                // TIO entries count as blank only when every byte is 0xFF. The
                                // bytes are then written as 0xFF again and "-" is shown.
                                if (Flash[Offset + i] != 0xFF)
                                    break;
                                if (i == Size - 1)
                                {
                                    for (int ByteIndex = 0; ByteIndex < Size; ++ByteIndex)
                                        Flash[Offset + ByteIndex] = 0xFF;
                                    Combo.Text = "-";
                                }
                                // The counter is lowered only when the first byte is 0xFF and the
                                // counter cell exists.
                                if (i == 0 && TukansIOSExtraParentCell != null)     //updating parent cell counter representing number of active TIO functions
                                    TukansIOSExtraParentCell.Value = (int.Parse(TukansIOSExtraParentCell.Value.ToString()) - 1);
                            }
                            else
                            {
                                // For AlarmStates, an entry whose bytes are all 0x00 is treated as
                                // blank and stored as all 0xFF.
                                if (Flash[Offset + i] != 0x00)
                                    break;
                                else if (i == Size - 1)
                                {
                                    for (int ByteIndex = 0; ByteIndex < Size; ++ByteIndex)
                                        Flash[Offset + ByteIndex] = 0xFF;
                                    Combo.Text = "-";
                                }
                            }
                        }
                    }

                    // Counts the rows whose first combo is neither "-" nor empty, and stores the
                    // count in the byte just before the section start (Ptr-1).
                    if (Section.Name == "AlarmStates")                      //liczba aktywnych alarmów w oknie alarmu
                    {
                        int AlarmActiveFunCnt = 0;

                        for (int j = 0; j < Section.Rows.Count; j++)
                        {
                            if (Section.Cells[j][0].Combo.Text != "-" && Section.Cells[j][0].Combo.Text != "")
                                AlarmActiveFunCnt++;
                        }
                        Flash[Section.Ptr - 1] = (byte)(AlarmActiveFunCnt);
                    }
                    if (Name == "Variable Relation")
                    {
                        // A relation always needs its fourth cell, so that panel is shown.
                        Section.Cells[Row][3].Pan.Visible = true;
                    }
                    if (Name == "Variable Operation")
                    {
                        // The fourth cell is shown only when the stored operation byte is one of
                        // the listed ids.
                        byte[] IDs = { 1, 2, 3, 10, 11 };
                        List<byte> ids = new List<byte>(IDs);
                        if (ids.Contains(Flash[Offset]))
                            Section.Cells[Row][3].Pan.Visible = true;
                        else
                            Section.Cells[Row][3].Pan.Visible = false;
                    }
                }
            }
        }

        /// <summary>
        /// Runs when the control gains focus. It stores the text from before the edit in OldString,
        /// so Update can revert to it and detect a change.
        /// </summary>
        private void Validating(object sender, EventArgs e)    //funkcja zapamiętująca stara wartość boxa/listy jeśli jest poprawna
        {
            if (Type == "string")	            //przepisywniae stringa do obliczania aktualnego ciągu znaków
            {
                OldString = Box.Text;
            }
            if (Type == "uint")	                //to samo co wyżej ale dla wartości liczbowych  
            {
                OldString = Box.Text;

                // Schedule Date/Time boxes are read-only, so the dialogs are the only way to enter
                // a value. Cancelling leaves the text unchanged.
                if (Section.Name == "Schedule" && Name == "Date") //do wpisania daty w tabelce harmonogramu
                {
                    MonthCalendarDialog Calendar = new MonthCalendarDialog();
                    if (Calendar.ShowDialog() == DialogResult.OK)
                    {
                        Box.Text = Calendar.SelectedDateString;
                    }
                }
                else if (Section.Name == "Schedule" && Name == "Time")     //do wpisania czasu w tabelce harmonogramu
                {
                    TimeDialog Clock = new TimeDialog();
                    if (Clock.ShowDialog() == DialogResult.OK)
                    {
                        Box.Text = Clock.TimeString;
                    }
                }


            }
            else if (Type == "combo")  	        //to samo co wyżej ale dla combox'a
            {
                OldString = Combo.Text;
            }

        }
        /// <summary>
        /// Runs after the control loses focus. It validates the shown text, encodes it into Flash
        /// at Offset and calls printhex. Only the Schedule parse failures and the Function ordering
        /// guards return early.
        /// </summary>
        private void Update(object sender, EventArgs e)        //funkcja do aktualizacji wyświetlanych wartości combo'a oraz boxa
        {
            if (Type == "string")	            //jeżeli jest w typie boxa canowi
            {
                // A text longer than Max is cut to Max characters. A text shorter than Min is
                // rejected and the old text is restored.
                if (Box.Text.Length > Max)
                    Box.Text = Box.Text.Substring(0, (int)Max);

                if (Box.Text.Length < Min)      //dodatkowe opcje wprowadzanego stringa bez cwaniaczenia
                {
                    print("Pole nie może być krótsze niż " + Min + " znaków.\r\n");
                    Box.Text = OldString;
                }

                if (Box.Text == "")             //jeżeli boxa jest pustym to przypisywana jest wartość stringa 0xFF
                {
                    // An empty text is stored as Size bytes of 0xFF.
                    byte[] buf = new byte[Size];
                    for (int i = 0; i < Size; i++)
                        buf[i] = 0xFF;

                    System.Buffer.BlockCopy(buf, 0, Flash, Offset, buf.Length);
                }
                else                            //jezeli boxa nie jest pustym to przypisywany jest standardowy string
                {
                    byte[] buf = StringToByte(Box.Text, Size);
                    System.Buffer.BlockCopy(buf, 0, Flash, Offset, buf.Length);
                }
            }
            else                                //dodatkowe opcje wprowadazanego uinta co w stringu
            {
                if (Type == "uint")
                {
                    uint ParamValue = 0;
                    // The typed value is divided by 5 and limited to Min..250, and the box is
                    // rewritten with the rounded result. Example: typing 63 stores byte 12 and
                    // shows 60.
                    if (Section.Name.Contains("TIOBlinds") && (Name == "Time UP" || Name == "Time DOWN"))
                    {
                        if (!uint.TryParse(Box.Text, out ParamValue))
                        {
                            print("Wpisana wartość nie jest dodatnią liczbą całkowitą\r\n");
                            Box.Text = OldString;
                        }
                        // If TryParse failed, OldString has already been put back, so this parse
                        // reads the old value.
                        ParamValue = uint.Parse(Box.Text) / 5;
                        if (ParamValue < Min)
                            ParamValue = Min;
                        else if (ParamValue > 250)
                            ParamValue = 250;
                        Box.Text = (ParamValue * 5).ToString();
                        Flash[Offset] = (byte)ParamValue;
                    }
                    else if (Section.Name.Contains("TIOBlinds") && Name == "Time PULSE")
                    {
                        if (!uint.TryParse(Box.Text, out ParamValue))
                        {
                            print("Wpisana wartość nie jest dodatnią liczbą całkowitą\r\n");
                            Box.Text = OldString;
                        }
                        // Same as UP/DOWN, but in units of 10. Example: typing 125 stores byte 12
                        // and shows 120.
                        ParamValue = uint.Parse(Box.Text) / 10;
                        if (ParamValue < Min)
                            ParamValue = Min;
                        else if (ParamValue > 250)
                            ParamValue = 250;
                        Box.Text = (ParamValue * 10).ToString();
                        Flash[Offset] = (byte)ParamValue;
                    }
                    else if ((Section.Name.Contains("TIOThermometers") || Section.Name.Contains("TIOWPDs")) && (Name == "Min value [C]" || Name == "Max value [C]" || Name == "Delta"))
                    {
                        if (!float.TryParse(Box.Text, out _))
                        {
                            print("Wpisana wartość nie jest liczbą\r\n");
                            Box.Text = OldString;
                        }
                        // Stored as a signed 16-bit value in tenths. Example: "-12.34" becomes
                        // -123.4, rounded to -123, and is written as two bytes.
                        short temperature = (short)Math.Round(float.Parse(Box.Text) * 10);
                        byte[] buf = BitConverter.GetBytes(temperature);
                        System.Buffer.BlockCopy(buf, 0, Flash, Offset, buf.Length);
                    }
                    else if ((Section.Name.Contains("TIOThermometers") || Section.Name.Contains("TIOWPDs")) && Name == "Calibration shift [C]")
                    {
                        if (!float.TryParse(Box.Text, out _))
                        {
                            print("Wpisana wartość nie jest liczbą\r\n");
                            Box.Text = OldString;
                        }
                        // Limited to ±10.0 degrees so it fits in one signed byte. Example: "12.5"
                        // becomes 125, is clamped to 100, is shown as 10 and is stored as byte
                        // 100.
                        short temperature = (short)Math.Round(float.Parse(Box.Text) * 10);
                        if (temperature < -100)
                            temperature = -100;
                        else if (temperature > 100)
                            temperature = 100;
                        Box.Text = (temperature / 10.0f).ToString();
                        Flash[Offset] = (byte)temperature;
                    }
                    else if ((Section.Name.Contains("TIOThermometers") || Section.Name.Contains("TIOWPDs")) && (Name == "Min threshold [C]" || Name == "Max threshold [C]"))
                    {
                        if (!float.TryParse(Box.Text, out _))
                        {
                            print("Wpisana wartość nie jest liczbą\r\n");
                            Box.Text = OldString;
                        }
                        // Rounded to a whole degree and stored as one signed byte.
                        sbyte temperature = (sbyte)Math.Round(float.Parse(Box.Text));
                        Flash[Offset] = (byte)temperature;
                    }
                    else if (Section.Name == "Schedule" && Name == "Date")			//do wpisania daty w tabelce harmonogramu
                    {
                        uint data = 0x00000000;
                        System.DateTime date;
                        // Text that does not parse as day.month.year returns without writing Flash
                        // or calling printhex. Otherwise the year minus 2000 goes in the low byte,
                        // the month in the next byte and the day in the third, matching Populate.
                        if (!System.DateTime.TryParseExact(Box.Text, "d.M.yyyy", null, System.Globalization.DateTimeStyles.None, out date)) return;
                        data |= (byte)(date.Year - 2000);
                        data |= (uint)(date.Month << 8);
                        data |= (uint)(date.Day << 16);
                        byte[] buf = BitConverter.GetBytes(data);
                        System.Buffer.BlockCopy(buf, 0, Flash, Offset, Size);
                    }
                    else if (Section.Name == "Schedule" && Name == "Time")	//do wpisania czasu w tabelce harmonogramu
                    {
                        ushort czas = 0x0000;
                        System.DateTime godz;
                        // Hour goes in the low byte and minute in the high byte. Example: "8:30"
                        // gives 0x1E08. Text that does not parse returns without writing.
                        if (!System.DateTime.TryParseExact(Box.Text, "H:m", null, System.Globalization.DateTimeStyles.None, out godz)) return;
                        czas |= (ushort)godz.Hour;
                        czas |= (ushort)(godz.Minute << 8);
                        byte[] buf = BitConverter.GetBytes(czas);
                        System.Buffer.BlockCopy(buf, 0, Flash, Offset, Size);
                    }
                    else
                    {
                        try
                        {	//sprawdzanie czy wpisany parametr jest w zdefiniowanych granicach
                            // An out-of-range value is not rejected. The box text is replaced by
                            // the nearest bound, and that bound is what gets written below.
                            ParamValue = uint.Parse(Box.Text);
                            if (ParamValue < Min)
                                Box.Text = Min.ToString();
                            else if (ParamValue > Max)
                                Box.Text = Max.ToString();

                        }
                        catch
                        {
                            // Non-numeric or negative text restores the value from before the
                            // edit.
                            print("Wpisana wartość nie jest dodatnią liczbą całkowitą\r\n");
                            Box.Text = OldString;
                        }

                        // Writes the box text as a little-endian integer of Size bytes. Sizes
                        // other than 1 to 4 write nothing.
                        switch (Size)		//definicje konwersji jak dla parametru wpisanego w boxie
                        {
                            case 1:
                                {
                                    byte ByteValue = byte.Parse(Box.Text);
                                    Flash[Offset] = ByteValue;
                                    break;
                                }
                            case 2:
                                {
                                    byte[] buf = BitConverter.GetBytes(ushort.Parse(Box.Text));
                                    System.Buffer.BlockCopy(buf, 0, Flash, Offset, buf.Length);
                                    break;
                                }
                            case 3:
                                {
                                    // Only the three low bytes of the four-byte buffer are copied,
                                    // so the byte after the field is not touched.
                                    byte[] buf = BitConverter.GetBytes(uint.Parse(Box.Text));
                                    System.Buffer.BlockCopy(buf, 0, Flash, Offset, Size);
                                    break;
                                }
                            case 4:
                                {
                                    byte[] buf = BitConverter.GetBytes(uint.Parse(Box.Text));
                                    System.Buffer.BlockCopy(buf, 0, Flash, Offset, buf.Length);
                                    break;
                                }
                        }
                    }
                }				//koniec zdefiniowania parametrów uint
                else if (Type == "combo")
                {
                    // Finds the entry matching the shown text. Text that is not in Texts writes
                    // nothing, but printhex still runs.
                    for (int i = 0; i < Texts.Count; i++)		//jeśli combobox jest editable to zostanie wpisana check mode w tych config'ach
                    {
                        if (Texts[i] == Combo.Text)
                        {

                            // Active functions must stay packed from the first row down. If the
                            // row above is "-", any change here is undone.
                            if ((Section.Name == "AlarmStates" || Section.Name == "LogicConditions" || Section.Name == "LogicActions" || Section.Name == "ComplexStateConditions" || Section.Name == "SequenceActions") && Name == "Function")//przestawianie wartości
                            {
                                if (Row != 0)
                                {
                                    if (Section.Cells[Row - 1][0].Combo.Text == "-")
                                    {
                                        Combo.Text = OldString;
                                        printhex(Offset, Size);
                                        return;
                                    }
                                }
                            }
                            if ((Section.Name == "AlarmStates" || Section.Name == "LogicConditions" || Section.Name == "LogicActions" || Section.Name == "ComplexStateConditions" || Section.Name == "SequenceActions") && Name == "Function")
                            {
                                // Choosing "-" is refused while the next row is still active,
                                // because that would leave a gap in the list.
                                if (Combo.Text == "-" && Row != Section.Cells.Count - 1)
                                    if (Section.Cells[Row + 1][0].Combo.Text != "-")
                                    {
                                        Combo.Text = OldString;
                                        printhex(Offset, Size);
                                        return;
                                    }
                            }

                            // The paired value is written with the cell's Size; a three-byte cell
                            // copies only the low three bytes.
                            if (Size == 1)
                            {
                                Flash[Offset] = (byte)Values[i];
                            }
                            else if (Size == 2)
                            {
                                byte[] buf = BitConverter.GetBytes((UInt16)Values[i]);
                                System.Buffer.BlockCopy(buf, 0, Flash, Offset, buf.Length);
                            }
                            else if (Size == 3)
                            {
                                byte[] buf = BitConverter.GetBytes((UInt32)Values[i]);
                                System.Buffer.BlockCopy(buf, 0, Flash, Offset, 3);
                            }
                            else if (Size == 4)
                            {
                                byte[] buf = BitConverter.GetBytes((UInt32)Values[i]);
                                System.Buffer.BlockCopy(buf, 0, Flash, Offset, buf.Length);
                            }
                            // Only a real change of function triggers the row rearrangement.
                            if (Name == "Function" && OldString != Combo.Text)
                                RearrangeRow(Section, Row, i, true);   //operacja przestawienia rzędu parametru

                            // When the output changes, the dependent state byte in column 2 is
                            // erased to 0xFF first. The combo is then refilled for the new type
                            // and repopulated, so it shows the entry matching the erased value.
                            if ((Name == "ExpOut" || Name == "ExpOut2") && Combo.Text != "" && OldString != Combo.Text)
                            {
                                Flash[Section.Cells[Row][2].Offset] = 0xFF;
                                byte ExpanderType = 0;
                                byte TukansIOsType = 0;
                                if (Name == "ExpOut")
                                {
                                    for (int j = 0; j < ExpanderOutputs.Values.Count; j++)
                                    {
                                        if (BitConverter.GetBytes(ExpanderOutputs.Values[j])[1] == Flash[Offset + 1])
                                        {
                                            ExpanderType = Flash[Offset + 1];
                                        }
                                    }
                                    for (int j = 0; j < TukansOutputs.Values.Count; j++)
                                    {
                                        byte TukansRelayType = BitConverter.GetBytes(TukansOutputs.Values[j])[1];
                                        if (TukansRelayType == Flash[Offset + 1])
                                        {
                                            TukansIOsType = Flash[Offset + 1];
                                            break;
                                        }
                                    }
                                }
                                else if (Name == "ExpOut2")
                                {
                                    ExpanderType = ExpanderOutputs.GetExpanderType(Flash[Offset]);
                                    TukansIOsType = TukansOutputs.GetTukansType(Flash[Offset]);

                                }
                                FillComboWithStates(Section.Cells[Row][2], ExpanderType, TukansIOsType);
                                Section.Cells[Row][2].Populate();
                            }

                            if (Name == "Group Number" && Combo.Text != "" && Combo.Text != OldString)
                            {
                                // As with outputs, the dependent mode byte is erased before its
                                // combo is refilled and repopulated.
                                Flash[Section.Cells[Row][2].Offset] = 0xFF;
                                byte ExpanderType = GetExpanderTypeFromGroup(Flash[Offset]);
                                if (Section.Cells[Row][2].Name == "Group Check Mode")
                                    FillComboWithCheckModes(Section.Cells[Row][2], ExpanderType);
                                else if (Section.Cells[Row][2].Name == "Group Set Mode")
                                    FillComboWithSetModes(Section.Cells[Row][2], ExpanderType);
                                Section.Cells[Row][2].Populate();
                            }

                            if (Section.Name == "AlarmStates" && Name == "Function")	//aktualizowanie ilości aktywnych wyjsc alarmowych
                            {
                                // The counter is adjusted first, then every AlarmExit combo is
                                // rebuilt from the rows that are now active.
                                UpdateParentCounter(AlarmExtraParentCell);
                                UpdateAlarmExits();		//aktualizowanie ilości wyjść alarmowych
                            }

                            if (Section.Name == "Schedule" && Name == "Function")//domyślna aktywacja suma kontrolna harmonogramu, efekt: w momencie zmiany parametru '-' na stan zwłoki następuje autoaktywacja opcji w harmonogramie
                            {
                                if (Combo.Text != "-" && Combo.Text != "")
                                {
                                    // Choosing a real schedule function writes the fixed constant
                                    // into the four bytes before the Function field. This is the
                                    // value Populate checks before keeping the entry.
                                    byte[] value = BitConverter.GetBytes(0x5A6996A5U);
                                    System.Buffer.BlockCopy(value, 0, Flash, Offset - 4, value.Length);
                                }
                            }

                            if ((Section.Name == "LogicConditions" || Section.Name == "LogicActions") && Name == "Function") //specjalna obsługa jeśli wybrano wartośc '-' w logice, aktualizauje ilość aktywnych funkcji
                            {
                                UpdateParentCounter(LogicExtraParentCell);
                            }

                            if (Section.Name == "SequenceActions" && Name == "Function") //specjalna obsługa jeśli wybrano wartośc '-' w sekwencji
                            {
                                UpdateParentCounter(SequenceActionsExtraParentCell);
                                UpdateParentCounter(SequenceTimesExtraParentCell);

                                // The byte before the Function field becomes 0xFF for an empty
                                // entry or 0x01 for a used one. The byte two past the field start
                                // becomes 0 or the entry length.
                                if (Section.Cells[Row][0].Combo.Text == "-")
                                {
                                    Flash[Section.Cells[Row][0].Offset - 1] = 0xFF;
                                    Flash[Section.Cells[Row][0].Offset + 2] = 0x00;
                                }
                                else
                                {
                                    Flash[Section.Cells[Row][0].Offset - 1] = 0x01;
                                    // Entry length is the sum of the sizes of the row's cells
                                    // after the first. Example: sizes 1, 2 and 4 give 7.
                                    int SeqELength = 0;
                                    for (int j = 1; j < Section.Cells[Row].Count; ++j)
                                        SeqELength += Section.Cells[Row][j].Size;
                                    Flash[Section.Cells[Row][0].Offset + 2] = (byte)SeqELength;
                                }
                            }
                            if (Section.Name == "ComplexStateConditions" && Name == "Function") //specjalna obsługa jeśli wybrano wartośc '-' w complexstate
                            {
                                UpdateParentCounter(ComplexStateExtraParentCell);
                            }

                            if (Section.Name != null && Section.Name.Contains("TIO") && Name == "Function")// specjalna obsługa jeśli wybrano wartość '-' w liście TIO
                            {
                                UpdateParentCounter(TukansIOSExtraParentCell);
                            }

                            if (Name == "CCTV Outputs" && Combo.Text != "")
                            {
                                byte[] buf = StringToByte(Combo.Text, Size);
                                System.Buffer.BlockCopy(buf, 0, Flash, Offset, buf.Length);
                            }
                            if (Name == "Variable Relation")
                            {
                                Section.Cells[Row][3].Pan.Visible = true;
                            }
                            if (Name == "Variable Operation")
                            {
                                byte[] IDs = { 1, 2, 3, 10, 11 };
                                List<byte> ids = new List<byte>(IDs);
                                if (ids.Contains(Flash[Offset]))
                                    Section.Cells[Row][3].Pan.Visible = true;
                                else
                                    Section.Cells[Row][3].Pan.Visible = false;
                            }
                            // For TIO rows, the byte two before the first cell's offset marks the
                            // row as empty (0xFF) or used (0x01).
                            if (Section.Name.Contains("TIO"))
                            {
                                if (Section.Cells[Row][0].Combo.Text == "-")
                                {
                                    Flash[Section.Cells[Row][0].Offset - 2] = 0xFF;
                                }
                                else
                                {
                                    Flash[Section.Cells[Row][0].Offset - 2] = 0x01;
                                }

                            }
                            if ((Section.Name == "LogicActions" || Section.Name == "SequenceActions") && Name == "Sequence") //specjalna obsluga jesli wybrano sekwencje w logice lub sekwencje
                            {
                                // Choosing a sequence sets the byte just before this field to
                                // 0x02.
                                Flash[Offset - 1] = 0x02; //typ operacji "sekwencja"
                            }
                            // Stops at the first matching text, so duplicate texts always use the
                            // first value.
                            break;
                        }
                    }

                }		//koniec zdefiniowania parametrów combo
            }			//koniec zdefiniowania parametrów string jeśli nie wstawiono stringu
            // Runs after every path except the early returns.
            printhex(Offset, Size);
        }

        /// <summary>
        /// Changes the count by one only when the combo moves between "-" and a non-"-" entry,
        /// judged by OldString and the new text. A null counter cell is ignored.
        /// </summary>
        void UpdateParentCounter(DataGridViewTextBoxCell CounterCell)
        {
            if (CounterCell == null)
                return;
            int ActiveFuncNum = int.Parse(CounterCell.Value.ToString());
            // Example: "-" → "Open" adds 1, "Open" → "-" subtracts 1, and "Open" → "Close" leaves
            // the count unchanged.
            if (OldString == "-" && Combo.Text != "-")
                ActiveFuncNum++;
            else if (OldString != "-" && Combo.Text == "-")
                ActiveFuncNum--;
            CounterCell.Value = ActiveFuncNum;
            UpdateFromDataGridViewCell(CounterCell);
        }
        /// <summary>
        /// Rebuilds every AlarmExit combo in the section so it can only point at rows whose first
        /// combo is active. Selections that point at inactive rows are cleared.
        /// </summary>
        public void UpdateAlarmExits()
        {
            bool[] active = new bool[Section.Cells.Count];
            List<string> texts = new List<string>();
            List<int> values = new List<int>();

            //preparing info about active functions
            for (int i = 0; i < Section.Cells.Count; ++i)
            {
                // Only the exact text "-" counts as inactive; an empty combo text counts as active
                // here.
                if (Section.Cells[i][0].Combo.Text == "-")
                    active[i] = false;
                else
                {
                    active[i] = true;

                    // Entries are 1-based row numbers whose values are 0-based. Example: active
                    // rows 0 and 2 give texts "1","3","-" and values 0, 2, 255.
                    texts.Add((i + 1).ToString());
                    values.Add(i);
                }
            }
            // "-" is always offered, paired with 0xFF.
            texts.Add("-");
            values.Add(0xFF);


            for (int i = 0; i < Section.Cells.Count; ++i)
            {
                for (int j = 0; j < Section.Cells[i].Count; ++j)
                {
                    Cell Cell = Section.Cells[i][j];
                    if (Cell.Name == "AlarmExit")
                    {
                        string Selected = Cell.Combo.Text;
                        if (Selected != "-" && Selected != "")
                        {
                            // The shown text is the 1-based row number, so index SelectedI-1 is
                            // the row it points at.
                            int SelectedI = int.Parse(Selected);
                            if (!active[SelectedI - 1])
                            {
                                // A selection pointing at an inactive row is cleared on screen and
                                // erased to 0xFF in Flash.
                                Cell.Combo.Text = "-";
                                Flash[Cell.Offset] = 0xFF;
                            }
                        }
                        // Refills in place, so entries that are still valid keep their positions
                        // in the list.
                        Cell.FillComboPreserving(texts, values);
                    }
                }
            }
        }

        /// <summary>
        /// Moving focus to the label makes the combo lose focus, which fires Validated and so runs
        /// Update.
        /// </summary>
        void Combo_DropDownClosed(object sender, EventArgs e)  //funkcja force focus
        {
            Lab.Focus();
        }
    }
}
