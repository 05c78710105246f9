/*
 * Builds the choice lists shown by Cell editors and holds the shared lists those choices come
 * from. Each FillCellComboWith method clears a Cell's combo, Texts and Values together, then
 * appends text/value pairs. The pairs come from a named grid found by FindGrid or, for Tukans
 * outputs, from names stored in the Flash byte buffer at offsets taken from Variables. The method
 * then widens the Cell panel to fit the longest text. Tukans entries carry a packed value: the
 * system address in the low byte, the type index in the next and the output number in the third.
 * The static ExpanderOutputs and TukansOutputs lists read byte 0 of such values as an address and
 * byte 1 as a type, and filter by that type byte. Variable turns a field's layout into a byte
 * position in its own static Flash buffer and can reset that position. The AddFlowPanel methods
 * host generated panels in the split view.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using System.Xml;
namespace WindowsApplication1
{
    partial class MainInterface
    {
        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithTukansIOs(Cell Cell, string[] TukansIOsType, bool withExp)
        {
            // The combo items, Texts and Values are cleared together because they are kept
            // parallel: every branch below appends to all three in the same order, so index i
            // refers to one entry in each.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            // maxLength counts only the texts added by this method; entries passed to
            // Cell.FillCombo for expanders are not measured, so the final width depends on Tukans
            // names and the label.
            int maxLength = 0;

            // Fill with all Tukans IO's
            if (TukansIOsType == null)
            {
                // With a null type list every Tukans type in the fixed list below is offered, in
                // that order. When withExp is true, Cell.FillCombo is called with the expander
                // lists before any Tukans entry is added.
                if (withExp) Cell.FillCombo(ExpanderOutputs.Texts, ExpanderOutputs.Values);
                // Each string must equal a text in the Typ variable's Texts exactly; a type with
                // no match keeps outsCount at 0 and contributes no entries.
                foreach (var type in new string[] { 
                    "Rolety 1x", "Rolety 4x", 
                    "Wyjścia przekaźnikowe 1x", "Wyjścia przekaźnikowe 2x", "Wyjścia przekaźnikowe 8x", 
                    "Oświetlenie 1x", "Oświetlenie 2x", "Oświetlenie 8x",
                    "Oświetlenie 1x (ze ściemniaczem)", "Oświetlenie 2x (ze ściemniaczem)", "Oświetlenie 3x (ze ściemniaczem)",
                    "Przyciski", "Termostat", "WPD" })
                {
                    // FindGrid and VarToI resolve the Tukans grid and the positions in Variables
                    // of the name, type and address fields. The type and address positions also
                    // name grid columns, as "Col" plus the index.
                    var tukansDataGrid = FindGrid("Tukans");
                    var ioNamePos = VarToI("TukansIOs", "Nazwa 1");
                    var tukansNamePos = VarToI("Tukans", "Nazwa");
                    var tukansIndexPos = VarToI("Tukans", "Typ");
                    int tukansIndex = 0;
                    var tukansAddressPos = VarToI("Tukans", "Adres systemowy");
                    int outsCount = 0;
                    // Linear search of the Typ variable's parallel lists. Texts[i] is the type
                    // name, Outs[i] is how many outputs a device of that type has, and Values[i]
                    // is the type index packed into byte 1 of each entry value. The first match
                    // wins.
                    for (int i = 0; i < Variables[tukansIndexPos].Texts.Count; ++i)
                    {
                        if (Variables[tukansIndexPos].Texts[i] == type)
                        {
                            outsCount = Variables[tukansIndexPos].Outs[i];
                            tukansIndex = (int)Variables[tukansIndexPos].Values[i];
                            break;
                        }
                    }
                    // Each grid row is one Tukans device, and nameRow also selects that device's
                    // section in Flash, so grid rows and Flash sections have to be in the same
                    // order.
                    for (int nameRow = 0; nameRow < tukansDataGrid.RowCount; ++nameRow)
                    {
                        // Get the current Tukans row type
                        var currentTukansType = tukansDataGrid["Col" + tukansIndexPos.ToString(), nameRow].Value.ToString();

                        // Fill only with a corresponding type
                        if (type == currentTukansType)
                        {
                            // Add all outputs
                            for (int outNo = 0; outNo < outsCount; ++outNo)
                            {
                                // Skip empty names
                                var arrOffset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize + Variables[ioNamePos].Size;
                                // Offsets into Flash for output outNo of device nameRow: the
                                // device section (nameRow times the Nazwa SectionSize), plus the
                                // start of the IO name block, plus outNo whole IO sections. With
                                // SectionSize 200, SectionPtr 10, IO SectionSize 30 and Size 20,
                                // row 1 and output 3 give 200 + 10 + 90 = 300 for the name, 320
                                // for arrOffset (the byte just after the name field) and 322 for
                                // offset.
                                var cStringOffset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize;
                                int offset = 0;
                                offset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize + Variables[ioNamePos].Size + 2;
                                // The name is read for every output before the two tests below
                                // decide whether it is kept; only outputs that pass both are
                                // added.
                                var text = CStringRead(Flash, cStringOffset, Variables[ioNamePos].Size);
                                // For Termostat and WPD devices, the byte two past the name field
                                // decides which outputs are offered. This unfiltered list wants
                                // the value 2, while the filtered branches below want 1, so one
                                // output never appears in both kinds of list.
                                if ((currentTukansType == "Termostat" || currentTukansType == "WPD") && Flash[offset]!=2) continue;
                                // A byte of 255 just after the name field marks an output to skip;
                                // 255 is also the value Variable.Clear writes into reset fields.
                                if (Flash[arrOffset] == 255) continue;

                                // Fill with a name
                                Cell.Combo.Items.Add(text);
                                Cell.Texts.Add(text);
                                int addr = 0;
                                // Packs the entry value with the grid address in bits 0 to 7, the
                                // type index in bits 8 to 15 and the output number in bits 16 to
                                // 23. Shifts bind tighter than the or operator. Address 5, type
                                // index 11 and output 2 give 5 | 0x0B00 | 0x20000 = 0x020B05 =
                                // 133893.
                                addr = ToInt(tukansDataGrid["Col" + tukansAddressPos.ToString(), nameRow].Value.ToString()) | tukansIndex << 8 | outNo << 16;
                                Cell.Values.Add(addr);

                                // Update max length
                                maxLength = System.Math.Max(maxLength, text.Length);
                            }
                        }   
                    }
                }
            }
            // Fill with inputs
            else
            {
                // With a type list, each requested name is handled in turn and entries accumulate
                // across names in the order given. When withExp is true, expander entries are
                // again passed to Cell.FillCombo first.
                if (withExp) Cell.FillCombo(ExpanderOutputs.Texts, ExpanderOutputs.Values);
                for (int ioTypes = 0; ioTypes < TukansIOsType.Length; ++ioTypes)
                {
                    if (TukansIOsType[ioTypes].Equals("4AlarmStates"))
                    {

                        foreach (var type in new string[] {})
                        {
                            var tukansDataGrid = FindGrid("Tukans");
                            var ioNamePos = VarToI("TukansIOs", "Nazwa 1");
                            var tukansNamePos = VarToI("Tukans", "Nazwa");
                            var tukansIndexPos = VarToI("Tukans", "Typ");
                            int tukansIndex = 0;
                            var tukansAddressPos = VarToI("Tukans", "Adres systemowy");
                            int outsCount = 0;
                            for (int i = 0; i < Variables[tukansIndexPos].Texts.Count; ++i)
                            {
                                if (Variables[tukansIndexPos].Texts[i] == type)
                                {
                                    outsCount = Variables[tukansIndexPos].Outs[i];
                                    tukansIndex = (int)Variables[tukansIndexPos].Values[i];
                                    break;
                                }
                            }
                            for (int nameRow = 0; nameRow < tukansDataGrid.RowCount; ++nameRow)
                            {
                                // Get the current Tukans row type
                                var currentTukansType = tukansDataGrid["Col" + tukansIndexPos.ToString(), nameRow].Value.ToString();

                                // Fill only with a corresponding type
                                if (type == currentTukansType)
                                {
                                    // Add all outputs
                                    for (int outNo = 0; outNo < outsCount; ++outNo)
                                    {
                                        // Skip empty names
                                        var arrOffset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize + Variables[ioNamePos].Size;
                                        var cStringOffset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize;
                                        int offset = 0;
                                        offset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize + Variables[ioNamePos].Size + 2;

                                        var text = CStringRead(Flash, cStringOffset, Variables[ioNamePos].Size);
                                        if (Flash[arrOffset] == 255) continue;

                                        // Fill with a name
                                        Cell.Combo.Items.Add(text);
                                        Cell.Texts.Add(text);
                                        int addr = 0; 
                                        addr = ToInt(tukansDataGrid["Col" + tukansAddressPos.ToString(), nameRow].Value.ToString()) | tukansIndex << 8 | outNo << 16;
                                        Cell.Values.Add(addr);
                                        
                                        // Update max length
                                        maxLength = System.Math.Max(maxLength, text.Length);
                                    }
                                }
                            }
                        }
                    }
                    else if (TukansIOsType[ioTypes].Equals("4ButtonDiodes"))
                    {
                        // Only Przyciski devices are used here. Every output that passes the tests
                        // is listed, and after each device's outputs one extra backlight entry for
                        // that device is added.
                        foreach (var type in new string[] { "Przyciski"})
                        {
                            var tukansDataGrid = FindGrid("Tukans");
                            var ioNamePos = VarToI("TukansIOs", "Nazwa 1");
                            var tukansNamePos = VarToI("Tukans", "Nazwa");
                            var tukansIndexPos = VarToI("Tukans", "Typ");
                            var tukansAddressPos = VarToI("Tukans", "Adres systemowy");
                            int outsCount = 0;
                            int tukansIndex = 0;
                            for (int i = 0; i < Variables[tukansIndexPos].Texts.Count; ++i)
                            {
                                if (Variables[tukansIndexPos].Texts[i].Equals(type))
                                {
                                    outsCount = Variables[tukansIndexPos].Outs[i];
                                    tukansIndex = (int)Variables[tukansIndexPos].Values[i];
                                    break;
                                }
                            }
                            for (int nameRow = 0; nameRow < tukansDataGrid.RowCount; ++nameRow)
                            {
                                // Get the current Tukans row type and name
                                var currentTukansType = tukansDataGrid["Col" + tukansIndexPos.ToString(), nameRow].Value.ToString();
                                // The device name comes from the grid rather than from Flash and
                                // is used only for the backlight entry's label.
                                var currentTukansName = tukansDataGrid["Col" + tukansNamePos.ToString(), nameRow].Value.ToString();
                                // Fill only with a corresponding type
                                if (type.Equals(currentTukansType))
                                {
                                    // actual_text is overwritten for each output and holds the
                                    // name of the one being added.
                                    var actual_text = "";
                                    for (int outNo = 0; outNo < outsCount; ++outNo)
                                    {
                                        // Skip empty names
                                        var arrOffset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize + Variables[ioNamePos].Size;
                                        var cStringOffset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize;
                                        int offset = 0;
                                        offset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize + Variables[ioNamePos].Size + 2;

                                        actual_text = CStringRead(Flash, cStringOffset, Variables[ioNamePos].Size);
                                        if ((currentTukansType == "Termostat" || currentTukansType == "WPD") && Flash[offset] != 1) continue;

                                        if (Flash[arrOffset] == 255) continue;

                                        // Fill with a name
                                        var addr = ToInt(tukansDataGrid["Col" + tukansAddressPos.ToString(), nameRow].Value.ToString()) |  tukansIndex << 8 | outNo << 16;
                                        // The output entry uses the same packing as the other
                                        // lists: address | index << 8 | output << 16.
                                        Cell.Combo.Items.Add(actual_text);
                                        Cell.Texts.Add(actual_text);
                                        Cell.Values.Add(addr);
                                            

                                        // Update max length
                                        maxLength = System.Math.Max(maxLength, actual_text.Length);
                                    }
                                    // The backlight entry uses 255 as its output number, so
                                    // address 5 with type index 11 gives 0xFF0B05. It is added
                                    // even when every output of the device was skipped, and its
                                    // label joins the prefix with the grid name.
                                    int ledaddr = 0;
                                    ledaddr = ToInt(tukansDataGrid["Col" + tukansAddressPos.ToString(), nameRow].Value.ToString()) | tukansIndex << 8 | 255 << 16;
                                    Cell.Combo.Items.Add("Podświetlenie " + currentTukansName);
                                    Cell.Texts.Add("Podświetlenie " + currentTukansName);
                                    Cell.Values.Add(ledaddr);
                                    maxLength = System.Math.Max(maxLength, (("Podświetlenie " + currentTukansName).Length));
                                }
                            }
                        }
                    }
                    else 
                    {
                        // Any other requested string is treated as a Tukans type name and looked
                        // up in the Typ variable's Texts, as in the unfiltered list.
                        var tukansDataGrid = FindGrid("Tukans");
                        var ioNamePos = VarToI("TukansIOs", "Nazwa 1");
                        var tukansNamePos = VarToI("Tukans", "Nazwa");
                        var tukansIndexPos = VarToI("Tukans", "Typ");
                        var tukansAddressPos = VarToI("Tukans", "Adres systemowy");
                        int outsCount = 0;
                        int tukansIndex = 0;
                        for (int i = 0; i < Variables[tukansIndexPos].Texts.Count; ++i)
                        {
                            if (Variables[tukansIndexPos].Texts[i].Equals(TukansIOsType[ioTypes]))
                            {
                                outsCount = Variables[tukansIndexPos].Outs[i];
                                tukansIndex = (int)Variables[tukansIndexPos].Values[i];
                                break;
                            }
                        }
                        // Devices are taken in grid row order, and outputs in ascending number
                        // within each device.
                        for (int nameRow = 0; nameRow < tukansDataGrid.RowCount; ++nameRow)
                        {
                            // Get the current Tukans row type
                            var currentTukansType = tukansDataGrid["Col" + tukansIndexPos.ToString(), nameRow].Value.ToString();

                            // Fill only with a corresponding type
                            if (TukansIOsType[ioTypes].Equals(currentTukansType))
                            {
                                // Add all outputs
                                for (int outNo = 0; outNo < outsCount; ++outNo)
                                {
                                    // Skip empty names
                                    var arrOffset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize + Variables[ioNamePos].Size;
                                    var cStringOffset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize;
                                    int offset = 0;
                                    offset = nameRow * Variables[tukansNamePos].SectionSize + Variables[ioNamePos].SectionPtr + outNo * Variables[ioNamePos].SectionSize + Variables[ioNamePos].Size + 2;

                                    var text = CStringRead(Flash, cStringOffset, Variables[ioNamePos].Size);
                                    // Here Termostat and WPD outputs are kept only when the byte
                                    // two past the name field holds 1.
                                    if ((currentTukansType == "Termostat" || currentTukansType == "WPD") && Flash[offset] != 1) continue;

                                    if (Flash[arrOffset] == 255) continue;

                                    // Fill with a name
                                    int addr = 0;
                                    addr = ToInt(tukansDataGrid["Col" + tukansAddressPos.ToString(), nameRow].Value.ToString()) | tukansIndex << 8 | outNo << 16;
                                    Cell.Combo.Items.Add(text);
                                    Cell.Texts.Add(text);
                                    Cell.Values.Add(addr);

                                    // Update max length
                                    maxLength = System.Math.Max(maxLength, text.Length);
                                }
                            }
                        }
                    }
                }
                
            }

            // The panel width is the larger of 25 plus 7 per character of the longest entry and 10
            // plus 6 per label character. A maxLength of 12 with a 7-character label gives
            // max(109, 52) = 109; with no entries the label alone decides.
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
            
        }

        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithSequences(Cell Cell)
        {
            // Lists every Sequence grid row whose name cell is not empty. The stored value is the
            // grid row index, not the position in the combo, so skipped rows leave gaps: if only
            // rows 0 and 2 have names, the values are 0 and 2.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;

            var sequenceDataGrid = FindGrid("Sequence");
            var sequenceNamePos = VarToI("Sequence", "Nazwa");

            for (int row = 0; row < sequenceDataGrid.RowCount; ++row)
            {
                // The cast requires a text box cell in that column. Value must not be null,
                // because ToString is called on it.
                var cell = (DataGridViewTextBoxCell)sequenceDataGrid["Col" + sequenceNamePos.ToString(), row];
                if (cell.Value.ToString() != "")
                {
                    // Fill with a name
                    Cell.Combo.Items.Add(cell.Value.ToString());
                    Cell.Texts.Add(cell.Value.ToString());
                    Cell.Values.Add(row);

                    // Update max length
                    maxLength = System.Math.Max(maxLength, cell.Value.ToString().Length);
                }
            }
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }

        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithComplexStates(Cell Cell)
        {
            // Same pattern as the sequence list but reading the ComplexState grid. Values are grid
            // row indices, and empty names are left out.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;


            var complexDataGrid = FindGrid("ComplexState");
            var complexNamePos = VarToI("ComplexState", "Nazwa");

            for (int row = 0; row < complexDataGrid.RowCount; ++row)
            {
                var cell = (DataGridViewTextBoxCell)complexDataGrid["Col" + complexNamePos.ToString(), row];
                if (cell.Value.ToString() != "")
                {
                    // Fill with a name
                    Cell.Combo.Items.Add(cell.Value.ToString());
                    Cell.Texts.Add(cell.Value.ToString());
                    Cell.Values.Add(row);

                    // Update max length
                    maxLength = System.Math.Max(maxLength, cell.Value.ToString().Length);
                }
            }
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }

        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithSensors(Cell Cell)
        {
            // Sensors grid, same pattern: one entry per named row, with the row index as its value
            // and the longest name setting the width.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;

            var sensorsDataGrid = FindGrid("Sensors");
            var sensorNamePos = VarToI("Sensors", "Nazwa");

            for (int row = 0; row < sensorsDataGrid.RowCount; ++row)
            {
                var cell = (DataGridViewTextBoxCell)sensorsDataGrid["Col" + sensorNamePos.ToString(), row];
                if (cell.Value.ToString() != "")
                {
                    // Fill with a name
                    Cell.Combo.Items.Add(cell.Value.ToString());
                    Cell.Texts.Add(cell.Value.ToString());
                    Cell.Values.Add(row);

                    // Update max length
                    maxLength = System.Math.Max(maxLength, cell.Value.ToString().Length);
                }
            }
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }

        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithGroups(Cell Cell)
        {
            // Groups grid, same pattern. A group's value is its grid row, so it stays tied to that
            // row even when earlier rows are unnamed.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;

            var groupsDataGrid = FindGrid("Groups");
            var groupNamePos = VarToI("Groups", "Nazwa");

            for (int row = 0; row < groupsDataGrid.RowCount; ++row)
            {
                var cell = (DataGridViewTextBoxCell)groupsDataGrid["Col" + groupNamePos.ToString(), row];
                if (cell.Value.ToString() != "")
                {
                    // Fill with a name
                    Cell.Combo.Items.Add(cell.Value.ToString());
                    Cell.Texts.Add(cell.Value.ToString());
                    Cell.Values.Add(row);

                    // Update max length
                    maxLength = System.Math.Max(maxLength, cell.Value.ToString().Length);
                }
            }
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }

        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithDTMF(Cell Cell)
        {
            // DTMF grid, same pattern, with names taken from the column that VarToI resolves for
            // Nazwa.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;

            var dtmfDataGrid = FindGrid("DTMF");
            var dtmfNamePos = VarToI("DTMF", "Nazwa");

            for (int row = 0; row < dtmfDataGrid.RowCount; ++row)
            {
                var cell = (DataGridViewTextBoxCell)dtmfDataGrid["Col" + dtmfNamePos.ToString(), row];
                if (cell.Value.ToString() != "")
                {
                    // Fill with a name
                    Cell.Combo.Items.Add(cell.Value.ToString());
                    Cell.Texts.Add(cell.Value.ToString());
                    Cell.Values.Add(row);

                    // Update max length
                    maxLength = System.Math.Max(maxLength, cell.Value.ToString().Length);
                }
            }
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }


        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithISD(Cell Cell)
        {
            // ISD grid, same pattern: blank names are skipped and the row index is stored.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;

            var ISDDataGrid = FindGrid("ISD");
            var ISDNamePos = VarToI("ISD", "Nazwa");

            for (int row = 0; row < ISDDataGrid.RowCount; ++row)
            {
                var cell = (DataGridViewTextBoxCell)ISDDataGrid["Col" + ISDNamePos.ToString(), row];
                if (cell.Value.ToString() != "")
                {
                    // Fill with a name
                    Cell.Combo.Items.Add(cell.Value.ToString());
                    Cell.Texts.Add(cell.Value.ToString());
                    Cell.Values.Add(row);

                    // Update max length
                    maxLength = System.Math.Max(maxLength, cell.Value.ToString().Length);
                }
            }
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }

        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithSMS(Cell Cell)
        {
            // The SMS list reads the Treść column and shows at most 20 characters followed by
            // "...". A 25-character text shows its first 20 characters and three dots, while texts
            // of 20 characters or fewer are shown whole.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;

            var SMSDataGrid = FindGrid("SMS");
            var SMSNamePos = VarToI("SMS", "Treść");

            for (int row = 0; row < SMSDataGrid.RowCount; ++row)
            {
                var cell = (DataGridViewTextBoxCell)SMSDataGrid["Col" + SMSNamePos.ToString(), row];
                if (cell.Value.ToString() != "")
                {
                    // Fill with a name
                    var toReduce = "";
                    if (cell.Value.ToString().Length > 20)
                        toReduce = cell.Value.ToString().Substring(0, 20) + "...";
                    else
                        toReduce = cell.Value.ToString();
                    Cell.Combo.Items.Add(toReduce);
                    Cell.Texts.Add(toReduce);
                    Cell.Values.Add(row);

                    // Update max length
                    maxLength = 23;
                }
            }
            // Once any SMS row is added, maxLength is fixed at 23, the length of a shortened text.
            // The width is then at least 25 + 161 = 186 even for short messages; with no rows
            // maxLength stays 0.
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }

        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithUsers(Cell Cell)
        {
            // Users grid, same pattern as the other name lists, with the row index as the value.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;

            var usersDataGrid = FindGrid("Users");
            var usersNamePos = VarToI("Users", "Nazwa");

            for (int row = 0; row < usersDataGrid.RowCount; ++row)
            {
                var cell = (DataGridViewTextBoxCell)usersDataGrid["Col" + usersNamePos.ToString(), row];

                if (cell.Value.ToString() != "")
                {
                    // Fill with a name
                    Cell.Combo.Items.Add(cell.Value.ToString());
                    Cell.Texts.Add(cell.Value.ToString());
                    Cell.Values.Add(row);

                    // Update max length
                    maxLength = System.Math.Max(maxLength, cell.Value.ToString().Length);
                }
            }
            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }

        //  1st filling method (when loading from flash, with cell times = 1)
        private void FillCellComboWithExits(Cell Cell)
        {
            // The exit list does not depend on any grid: 16 entries "1" to "16" with values 0 to
            // 15. maxLength ends at 2, so the entry part of the width is 39.
            Cell.Combo.Items.Clear();
            Cell.Texts.Clear();
            Cell.Values.Clear();
            int maxLength = 0;

            for (int exit = 0; exit < 16; ++exit)
            {
                // Fill with a name
                Cell.Combo.Items.Add((exit + 1).ToString());
                Cell.Texts.Add((exit + 1).ToString());
                Cell.Values.Add(exit);

                // Update max length
                maxLength = System.Math.Max(maxLength, (exit + 1).ToString().Length);
            }
            // "-" is appended last with value 255, outside the 0 to 15 range used by the numbered
            // exits.
            Cell.Combo.Items.Add("-");
            Cell.Texts.Add("-");
            Cell.Values.Add(255);

            Cell.Pan.Width = System.Math.Max(25 + (7 * maxLength), 10 + (6 * Cell.Lab.Text.Length));
        }

        /// <summary>
        /// Wraps FlowPanel in a Panel that fills Panel1 of DGVSplit, records it in Panels and adds
        /// a tree node. The node and the panel both take Node.LocalName as their Name.
        /// </summary>
        void AddFlowPanelToMainView(FlowLayoutPanel FlowPanel, XmlNode Node)
        {
            // New panel
            var pan = new Panel();
            pan.Name = Node.LocalName;
            pan.Dock = DockStyle.Fill;

            // Add the FlowPanel, left-top it
            pan.Controls.Add(FlowPanel);

            // Add panel to index
            DGVSplit.Panel1.Controls.Add(pan);
            Panels.Add(pan);

            // Add a tree node to MainView
            var node = new TreeNode(Node.LocalName);
            node.Name = Node.LocalName;
            // Node must have a child element named Text: Node["Text"] is null otherwise, and
            // reading InnerText on it throws.
            node.Text = Node["Text"].InnerText;
            // New nodes go under CurrentTreeNode when one is set, and otherwise under the root
            // node keyed "Flash", which must already exist in TV.
            if (CurrentTreeNode != null)
                CurrentTreeNode.Nodes.Add(node);
            else
                TV.Nodes["Flash"].Nodes.Add(node);
        }

        /// <summary>
        /// Same wrapping as the main view, but the panel goes into Panel2, starts hidden and gets
        /// no tree node; ExtraPanels keeps it.
        /// </summary>
        void AddFlowPanelToExtraView(FlowLayoutPanel FlowPanel, XmlNode Node)
        {
            // New panel
            var pan = new Panel();
            pan.Name = Node.LocalName;
            pan.Dock = DockStyle.Fill;

            // Add the FlowPanel, left-top it
            pan.Controls.Add(FlowPanel);
            pan.Hide();

            // Add panel to index
            DGVSplit.Panel2.Controls.Add(pan);  
            ExtraPanels.Add(pan);
        }
    }



    /// <summary>
    /// Holds the layout of one field (Offset, Size, SectionPtr and SectionSize), which GetOffset
    /// combines into a byte position. It also holds choice lists: Texts, Values and Outs are read
    /// by the same index in FillCellComboWithTukansIOs. Flash is static, so every instance writes
    /// into the same buffer.
    /// </summary>
    public class Variable
    {
        // global buffer read from flash
        public static byte[] Flash;

        // Content
        public string Section;
        public string Name;
        public string Text;
        public string Type;
        public uint Min;
        public uint Max;
        public int Offset;
        public int Size;
        public bool NoEOL;
        public int SectionPtr;
        public int SectionSize;
        public List<string> Texts;
        public List<uint> Values;
        public string Validator;

        // Extra
        public int ExtraIndex;
        public string ExtraSection;
        public string ExtraName;
        public List<int> Args;
        public List<int> Rets;
        public List<List<string>> ArgsHeaders;
        public List<List<string>> RetsHeaders;
        public List<List<string>> ArgsTypes;
        public List<List<List<string>>> ArgsTexts;
        public List<List<List<int>>> ArgsValues;

        // Reference outputs
        public bool ReadOnly;
        public List<int> Outs;

        /// <summary>
        /// The constructor creates every list, so none is null on a new instance, and sets ReadOnly
        /// to false. Strings stay null and numbers stay 0.
        /// </summary>
        public Variable()
        {
            Texts = new List<string>();
            Values = new List<uint>();
            Args = new List<int>();
            Rets = new List<int>();
            ArgsHeaders = new List<List<string>>();
            RetsHeaders = new List<List<string>>();
            ArgsTypes = new List<List<string>>();
            ArgsTexts = new List<List<List<string>>>();
            ArgsValues = new List<List<List<int>>>();
            ReadOnly = false;
            Outs = new List<int>();
        }

        /// <summary>
        /// Returns the byte position of this field for unit SectionUnit. Normally it is the unit's
        /// section start plus Offset: SectionPtr 100, SectionSize 16, Offset 4 and unit 3 give 100
        /// + 48 + 4 = 152. Two fields in the Outputs section override this.
        /// </summary>
        public int GetOffset(int SectionUnit)
        {
            int NewOffset = SectionPtr + (SectionUnit * SectionSize) + Offset;
            // Rezystancja in Outputs is a packed array of Size-byte entries starting at Offset,
            // independent of sections: Offset 40, Size 2 and unit 3 give 46.
            if (Section == "Outputs" && Name == "Rezystancja")
            {
                NewOffset = Offset + SectionUnit * Size;
            }
            // Stan in Outputs has one position, Offset, for every unit; Clear treats each unit as
            // one bit of that byte.
            if (Section == "Outputs" && Name == "Stan")
            {
                NewOffset = Offset;
            }
            return NewOffset;
        }

        /// <summary>
        /// Resets this field for one unit inside the static Flash buffer, which must be assigned
        /// and long enough to hold the position from GetOffset.
        /// </summary>
        public void Clear(int SectionUnit)
        {
            int NewOffset = GetOffset(SectionUnit);
            if(Section == "Outputs" && Name == "Stan")
            {
                // Clears only bit SectionUnit of the Stan byte: unit 3 ANDs with ~0x08 = 0xF7. For
                // unit 8 or above the mask cast to byte is 0xFF, which leaves the byte as it was.
                Flash[NewOffset] &= (byte)(~(1 << SectionUnit));
            }
            else
            {
                // Every other field is reset by writing 255 into each of its Size bytes; a Size of
                // 0 writes nothing.
                for (int i = 0; i < Size; ++i)
                    Flash[NewOffset + i] = 255;
            }
        }
    }

    //  Struct for storing outputs, uses proper filtration and conversion methods
    public static class ExpanderOutputs
    {
        /// <summary>
        /// Texts and Values are parallel, one entry per expander output. Each value is read through
        /// BitConverter in machine byte order (low byte first on little-endian hardware), with byte
        /// 0 as an address, byte 1 as a type and byte 2 printed as a third field.
        /// </summary>
        public static List<string> Texts = new List<string>();
        public static List<int> Values = new List<int>();

        /// <summary>
        /// CCTV is a separate list of texts with no values, printed by CCTVToText together with
        /// each text's index.
        /// </summary>
        public static List<string> CCTV = new List<string>();

        public static List<List<string>> OutsIDs = new List<List<string>>();
        public static List<List<string>> GroupCheckModeTexts = new List<List<string>>();
        public static List<List<int>> GroupCheckModeValues = new List<List<int>>();
        public static List<List<string>> GroupSetModeTexts = new List<List<string>>();
        public static List<List<int>> GroupSetModeValues = new List<List<int>>();


        /// <summary>
        /// Builds one line per output: the three low bytes of the value as two-digit hex, then its
        /// text, each line ending in CR LF. 0x020B05 with text "A" prints "Value: 05 0B 02 Text:
        /// A". Texts drives the loop, so Values needs at least as many entries.
        /// </summary>
        public static string OutsToText()
        {
            var sb = "";
            for (int i = 0; i < Texts.Count; ++i)
            {
                var arr = System.BitConverter.GetBytes(Values[i]);
                var PrintOut = "";
                PrintOut += "Value: " + arr[0].ToString("X").PadLeft(2, '0');
                PrintOut += " " + arr[1].ToString("X").PadLeft(2, '0');
                PrintOut += " " + arr[2].ToString("X").PadLeft(2, '0');
                PrintOut += " Text: " + Texts[i];
                sb += PrintOut + "\r\n";
            }
            return sb;
        }

        /// <summary>
        /// Produces lines such as "0. Text: first", numbered from zero and each ending in CR LF; an
        /// empty list gives an empty string.
        /// </summary>
        public static string CCTVToText()
        {
            var sb = "";
            for (int i = 0; i < CCTV.Count; ++i)
            {
                var PrintOut = i.ToString() + ". Text: " + CCTV[i];
                sb += PrintOut + "\r\n";
            }
            return sb;
        }

        /// <summary>
        /// Drops the type byte: byte 0 stays the low byte and byte 2 becomes the second, so
        /// 0x020B05 becomes 0x0205 = 517. The result has one entry per value, in the same order.
        /// </summary>
        public static List<int> Get2ByteValues()
        {
            var Two_Byte_Values = new List<int>();
            for (int i = 0; i < Values.Count; ++i )
            {
                var singleBytes = System.BitConverter.GetBytes(Values[i]);
                var doubleBytes = new byte[4];
                doubleBytes[0] = singleBytes[0];
                doubleBytes[1] = singleBytes[2];
                Two_Byte_Values.Add(System.BitConverter.ToInt32(doubleBytes, 0));
            }
            return Two_Byte_Values;
        }

        /// <summary>
        /// Returns the type byte of the first value whose byte 0 equals the address, or 0 when none
        /// matches, so a stored type of 0 and a missing address give the same result.
        /// </summary>
        public static byte GetExpanderType(byte ExpanderAddress)
        {
            for (int i = 0; i < Values.Count; ++i)
            {
                var arr = System.BitConverter.GetBytes(Values[i]);
                if (arr[0] == ExpanderAddress)
                {
                    return arr[1];
                }
            }
            return 0;
        }

        /// <summary>
        /// Keeps texts whose type byte falls in a requested group: Przeciwsobnych keeps type 1, and
        /// Sterowanych keeps types 3 and 8. The groups do not overlap, so each entry is added at
        /// most once; with both flags false the result is empty.
        /// </summary>
        public static List<string> GetFilteredTexts(bool Sterowanych, bool Przeciwsobnych)
        {
            var toRet = new List<string>();
            for (int i = 0; i < Texts.Count; ++i)
            {
                var arr = System.BitConverter.GetBytes(Values[i]);
                var exptype = arr[1];

                // Przeciwsobne
                if (Przeciwsobnych && exptype == 1) toRet.Add(Texts[i]);

                // Sterowane X4 (X8*2)
                if (Sterowanych)
                {
                   if (exptype == 3 || exptype == 8) toRet.Add(Texts[i]);
                }
            }
            return toRet;
        }

        // Need the integer equivalent to distuinguish between minus values
        public static List<int> GetFilteredValues(bool Sterowanych, bool Przeciwsobnych)
        {
            // Applies the same tests as GetFilteredTexts in the same order, so for equal flags and
            // unchanged lists the two results stay parallel.
            var toRet = new List<int>();
            for (int i = 0; i < Values.Count; ++i)
            {
                var arr = System.BitConverter.GetBytes(Values[i]);
                var exptype = arr[1];

                // Przeciwsobne
                if (Przeciwsobnych && exptype == 1) toRet.Add(Values[i]);

                // Sterowane
                if(Sterowanych) {
                    if (exptype == 3 || exptype == 8) toRet.Add(Values[i]);
                }
            }
            return toRet;
        }
    }

    //  Struct for storing outputs, uses proper filtration and conversion methods
    public static class TukansOutputs
    {
        /// <summary>
        /// Same layout as ExpanderOutputs: parallel Texts and Values, where byte 0 of a value is
        /// compared with a Tukans address and byte 1 is the Tukans type.
        /// </summary>
        public static List<string> Texts = new List<string>();
        public static List<int> Values = new List<int>();

        public static List<List<string>> OutsIDs = new List<List<string>>();
        public static List<List<string>> GroupCheckModeTexts = new List<List<string>>();
        public static List<List<int>> GroupCheckModeValues = new List<List<int>>();
        public static List<List<string>> GroupSetModeTexts = new List<List<string>>();
        public static List<List<int>> GroupSetModeValues = new List<List<int>>();

        /// <summary>
        /// Same hex listing as ExpanderOutputs.OutsToText: one CR LF-terminated line per entry,
        /// showing bytes 0, 1 and 2.
        /// </summary>
        public static string OutsToText()
        {
            var sb = "";
            for (int i = 0; i < Texts.Count; ++i)
            {
                var arr = System.BitConverter.GetBytes(Values[i]);
                var PrintOut = "";
                PrintOut += "Value: " + arr[0].ToString("X").PadLeft(2, '0');
                PrintOut += " " + arr[1].ToString("X").PadLeft(2, '0');
                PrintOut += " " + arr[2].ToString("X").PadLeft(2, '0');
                PrintOut += " Text: " + Texts[i];
                sb += PrintOut + "\r\n";
            }
            return sb;
        }

        /// <summary>
        /// Keeps bytes 0 and 2 of each value as a two-byte number, so address 5 with output 2 gives
        /// 0x0205 = 517 whatever the type byte.
        /// </summary>
        public static List<int> Get2ByteValues()
        {
            var Two_Byte_Values = new List<int>();
            for (int i = 0; i < Values.Count; ++i)
            {
                var singleBytes = System.BitConverter.GetBytes(Values[i]);
                var doubleBytes = new byte[4];
                doubleBytes[0] = singleBytes[0];
                doubleBytes[1] = singleBytes[2];
                Two_Byte_Values.Add(System.BitConverter.ToInt32(doubleBytes, 0));
            }
            return Two_Byte_Values;
        }

        /// <summary>
        /// The first entry with a matching address decides; 0 is returned when no address matches.
        /// </summary>
        public static byte GetTukansType(byte TukansAddress)
        {
            for (int i = 0; i < Values.Count; ++i)
            {
                var arr = System.BitConverter.GetBytes(Values[i]);
                if (arr[0] == TukansAddress)
                {
                    return arr[1];
                }
            }
            return 0;
        }

        /// <summary>
        /// Each flag adds the entries whose type byte is in its set: Przekazniki 11, 16, 28; Rolety
        /// 13, 29; Oswietlenie 10, 17, 18, 19, 27, 30; WyRGB 23; WyAnalogowe 26; Termostaty 14. The
        /// sets are disjoint, so an entry appears once even with several flags set, and the order
        /// of Texts is kept.
        /// </summary>
        public static List<string> GetFilteredTexts(bool Przekazniki, bool Rolety, bool Oswietlenie, bool WyRGB, bool WyAnalogowe, bool Termostaty)
        {
            var toRet = new List<string>();
            for (int i = 0; i < Texts.Count; ++i)
            {
                var arr = System.BitConverter.GetBytes(Values[i]);
                var tukanstype = arr[1];

                // Przekazniki
                if (Przekazniki && 
                    (tukanstype == 11 || tukanstype == 16 || tukanstype == 28 )
                    ) toRet.Add(Texts[i]);

                // Rolety
                if (Rolety && (tukanstype == 13 ||tukanstype == 29)) toRet.Add(Texts[i]);

                // Oświetlenie
                if (Oswietlenie && 
                    (tukanstype == 19 || tukanstype == 10 || tukanstype == 18 || tukanstype == 17 || tukanstype == 27 || tukanstype == 30)
                    ) toRet.Add(Texts[i]);

                // Wyjscie RGB
                if (WyRGB && tukanstype == 23) toRet.Add(Texts[i]);

                // Wyjscie analogowe
                if (WyAnalogowe && tukanstype == 26) toRet.Add(Texts[i]);

                // Termostaty
                if (Termostaty && tukanstype == 14) toRet.Add(Texts[i]);
            }
            return toRet;
        }

        // Need the integer equivalent to distuinguish between minus values
        public static List<int> GetFilteredValues(bool Przekazniki, bool Rolety, bool Oswietlenie, bool WyRGB, bool WyAnalogowe, bool Termostaty)
        {
        // Uses the same sets and order as GetFilteredTexts, so for equal flags the two results are
        // parallel.
        var toRet = new List<int>();
        for (int i = 0; i < Values.Count; ++i)
            {
                var arr = System.BitConverter.GetBytes(Values[i]);
                var tukanstype = arr[1];

                // Przekazniki
                if (Przekazniki && 
                    (tukanstype == 11 || tukanstype == 16 || tukanstype == 28 )
                    ) toRet.Add(Values[i]);

                // Rolety
                if (Rolety && (tukanstype == 13 ||tukanstype == 29)) toRet.Add(Values[i]);

                // Oświetlenie
                if (Oswietlenie && 
                    (tukanstype == 19 || tukanstype == 10 || tukanstype == 18 || tukanstype == 17 || tukanstype == 27 || tukanstype == 30)
                    ) toRet.Add(Values[i]);

                // Wyjscie RGB
                if (WyRGB && tukanstype == 23) toRet.Add(Values[i]);

                // Wyjscie analogowe
                if (WyAnalogowe && tukanstype == 26) toRet.Add(Values[i]);

                // Termostaty
                if (Termostaty && tukanstype == 14) toRet.Add(Values[i]);
            }
            return toRet;
        }
    }

    /// <summary>
    /// Pairs a Variable with lists of headers, columns and grids, plus nested lists of field names,
    /// byte positions and bit positions; every member starts as a new, empty, non-null object.
    /// </summary>
    public class Field
    {
        public Variable Var = new Variable();
        public List<string> Headers = new List<string>();          
        public List<int> Columns = new List<int>();
        public List<DataGridView> Grids = new List<DataGridView>();
        public List<List<string>> FieldNames = new List<List<string>>();
        public List<List<int>> BytePositions = new List<List<int>>();
        public List<List<int>> BitPositions = new List<List<int>>();
    }
}
