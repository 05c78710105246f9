/*
 * Drives the flow panels of the Logic, Sequence, ComplexState, Alarm, Remote and Schedule sections
 * and checks the bytes each choice writes into the image at fixed offsets. Enter reaches a
 * column's panel by moving the grid's current cell. The Ui helpers then choose, type or click
 * inside the panel's Cells and Field grids, and At reads the resulting byte back. Date and time
 * cells open modal dialogs, so those steps are posted, and the test thread waits for the dialog
 * with Dialog<T> before answering it.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace CallaviaEditor.Tests
{
    /// <summary>The flow panels that table cells open, driven through Cell's own Enter/Validated handlers.</summary>
    public class FlowTests
    {
        static byte At(MainInterface Mi, int Offset)
        {
            return Ui.Flash(Mi)[Offset];
        }

        static FlowSection Flow(MainInterface Mi, string Name)
        {
            return Ui.Field<FlowSection>(Mi, Name);
        }

        /// <summary>
        /// Moving to column 0 first makes the second assignment a real change of current cell. The
        /// grid then raises its enter events and opens the panel even when the target cell was
        /// already current.
        /// </summary>
        static void Enter(MainInterface Mi, string Section, string Name, int Row)
        {
            DataGridView Grid = Ui.Grid(Mi, Section);
            Grid.CurrentCell = Grid[0, Row];
            Grid.CurrentCell = Grid[Ui.Col(Mi, Section, Name), Row];
        }

        [Fact]
        public void FlowPanelsWriteFunctionsArgumentsAndParentCounts()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Ui.Run(() =>
                {
                    // Base offset of the first Logic row; the Logic offsets below are relative to
                    // it.
                    const int Logic = 0x1800;
                    Ui.Select(Mi, "Logic");
                    // Each section's first row is marked valid before its panels are used.
                    Ui.Edit(Mi, Ui.Grid(Mi, "Logic"), Ui.Col(Mi, "Logic", "Prawidłowa"), 0, "Prawidłowa");
                    Enter(Mi, "Logic", "Warunki", 0);
                    Ui.Choose(Flow(Mi, "LogicConditions").Cells[0][0], "Czujnik naruszony");
                    // One condition chosen: the byte at +40 becomes 3 and the byte at +17 becomes
                    // 1, the same 1 the Warunki column shows below.
                    Assert.Equal(3, At(Mi, Logic + 40));
                    Assert.Equal(1, At(Mi, Logic + 17));
                    // After entering the cell again, the combo must still show the stored choice.
                    Enter(Mi, "Logic", "Warunki", 0);
                    Assert.Equal("Czujnik naruszony", Flow(Mi, "LogicConditions").Cells[0][0].Combo.Text);
                    Assert.Equal("1", Ui.Grid(Mi, "Logic")[Ui.Col(Mi, "Logic", "Warunki"), 0].Value.ToString());

                    Enter(Mi, "Logic", "Tryb", 0);
                    Ui.Click(Ui.Field<Field>(Mi, "LogicModeField").Grids[0], 0, 0);
                    Assert.Equal(0x01, At(Mi, Logic + 24));
                    Enter(Mi, "Logic", "Czas", 0);
                    Field Time = Ui.Field<Field>(Mi, "LogicTimeField");
                    Ui.Click(Time.Grids[0], 0, 0);
                    // Picking the first time option shows the field's second grid and keeps the
                    // third hidden.
                    Assert.True(Time.Grids[1].Visible);
                    Assert.False(Time.Grids[2].Visible);
                    Assert.Equal(0x01, At(Mi, Logic + 25));
                    Enter(Mi, "Logic", "Tablica Prawdy", 0);
                    // Cell (1,1) of the truth table sets byte +30 to 0x20.
                    Ui.Click(Ui.Field<Field>(Mi, "LogicTruthTableField").Grids[0], 1, 1);
                    Assert.Equal(0x20, At(Mi, Logic + 30));

                    const int Sequence = 0x1E00;
                    Ui.Select(Mi, "Sequence");
                    Ui.Edit(Mi, Ui.Grid(Mi, "Sequence"), Ui.Col(Mi, "Sequence", "Prawidłowa"), 0, "Prawidłowa");
                    Enter(Mi, "Sequence", "Akcje", 0);
                    Ui.Choose(Flow(Mi, "SequenceActions").Cells[0][0], "Uruchom sekwencję");
                    // Choosing the action writes 0x01 and 2 at +24 and +25, 1 at +27 and 1 at +17.
                    Assert.Equal(new byte[] { 0x01, 2 }, new[] { At(Mi, Sequence + 24), At(Mi, Sequence + 25) });
                    Assert.Equal(1, At(Mi, Sequence + 24 + 3));
                    Assert.Equal(1, At(Mi, Sequence + 17));
                    Enter(Mi, "Sequence", "Oczekiwanie", 0);
                    // The wait cell starts on Czekaj; typing 5 in its second cell writes 1, 5 and
                    // 0xFF at +88 to +90.
                    Assert.Equal("Czekaj", Flow(Mi, "SequenceTimes").Cells[0][0].Combo.Text);
                    Ui.Type(Flow(Mi, "SequenceTimes").Cells[0][1], "5");
                    Assert.Equal(new byte[] { 1, 5, 0xFF }, new[] { At(Mi, Sequence + 88), At(Mi, Sequence + 89), At(Mi, Sequence + 90) });

                    Ui.Select(Mi, "ComplexState");
                    Ui.Edit(Mi, Ui.Grid(Mi, "ComplexState"), Ui.Col(Mi, "ComplexState", "Prawidłowa"), 0, "Prawidłowa");
                    Enter(Mi, "ComplexState", "Warunki", 0);
                    Ui.Choose(Flow(Mi, "ComplexStateConditions").Cells[0][0], "Czujnik naruszony");
                    // ComplexState's first row starts at 0x2200; one condition writes 2 at +24 and
                    // 1 at +17.
                    Assert.Equal(new byte[] { 2, 1 }, new[] { At(Mi, 0x2200 + 24), At(Mi, 0x2200 + 17) });

                    const int Alarm = 0x1000;
                    Ui.Select(Mi, "Alarm");
                    Enter(Mi, "Alarm", "Stany", 0);
                    FlowSection States = Flow(Mi, "AlarmStates");
                    Ui.Choose(States.Cells[0][0], "Czekaj");
                    Ui.Choose(States.Cells[1][0], "Przejdź do stanu");
                    // After Przejdź do stanu, the second cell offers states 1 and 2 plus -.
                    Assert.Equal(new[] { "1", "2", "-" }, States.Cells[1][1].Combo.Items.Cast<string>());
                    Ui.Choose(States.Cells[1][1], "1");
                    // Picking 1 stores 0 at +53, so the listed numbers are one more than the
                    // stored value. +32 and +48 get 2 and 3, and +31 gets 2 with two rows filled.
                    Assert.Equal(new byte[] { 2, 3, 0 }, new[] { At(Mi, Alarm + 32), At(Mi, Alarm + 48), At(Mi, Alarm + 48 + 5) });
                    Assert.Equal(2, At(Mi, Alarm + 31));

                    Ui.Select(Mi, "Remote");
                    Ui.Choose(Flow(Mi, "Remote").Cells[1][0], "Uruchom sekwencję");
                    // Remote's panel is used right after selecting the section, with no Enter; row
                    // 1's action writes 2, 1 and 0 at 0x5010 to 0x5012.
                    Assert.Equal(new byte[] { 2, 1, 0 }, new[] { At(Mi, 0x5010), At(Mi, 0x5011), At(Mi, 0x5012) });
                });
            }
            finally { Ui.Close(Mi); }
        }

        /// <summary>
        /// Polls until a form of type T is open and returns it; used after posting a step that
        /// shows a modal dialog.
        /// </summary>
        static T Dialog<T>() where T : Form
        {
            Form Found = null;
            Ui.WaitFor(() => (Found = Ui.Dialog(f => f is T)) != null);
            return (T)Found;
        }

        [Fact]
        public void ScheduleRowKeepsItsOwnChecksumDateAndTime()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                // Schedule rows are 32 bytes from 0x5200, so row 1 starts at 0x5220; the next test
                // reads row 2 at 0x5240.
                const int Row1 = 0x5200 + 32;
                Cell[] Cells = Ui.Run(() =>
                {
                    Ui.Select(Mi, "Schedule");
                    Ui.Choose(Flow(Mi, "Schedule").Cells[1][0], "Uzbrój partycję");
                    return Flow(Mi, "Schedule").Cells[1].ToArray();
                });
                // Choosing an action fills the row's first five bytes with these values.
                Assert.Equal(new byte[] { 0xA5, 0x96, 0x69, 0x5A, 1 }, Ui.Bytes(Mi, Row1, 5));

                // Posted because OnEnter opens the calendar as a modal dialog. OnEnter and
                // OnValidated are raised by name so the cell's own handlers run.
                Ui.Post(() => Ui.Raise(Cells[1].Box, "OnEnter", EventArgs.Empty));
                MonthCalendarDialog Calendar = Dialog<MonthCalendarDialog>();
                Ui.Run(() => { Calendar.Calendar.SetDate(new DateTime(2027, 3, 5)); Calendar.DialogResult = DialogResult.OK; });
                // The box shows the picked date with two-digit day and month; the bytes are
                // checked only after OnValidated has been raised.
                Ui.WaitFor(() => Cells[1].Box.Text == "05.03.2027");
                Ui.Run(() => Ui.Raise(Cells[1].Box, "OnValidated", EventArgs.Empty));
                Ui.Post(() => Ui.Raise(Cells[2].Box, "OnEnter", EventArgs.Empty));
                TimeDialog Clock = Dialog<TimeDialog>();
                Ui.Run(() => { Clock.Picker.Value = new DateTime(2027, 3, 5, 7, 45, 0); Clock.DialogResult = DialogResult.OK; });
                Ui.WaitFor(() => Cells[2].Box.Text == "07:45");
                Ui.Run(() => Ui.Raise(Cells[2].Box, "OnValidated", EventArgs.Empty));
                // Year, month, day, hour and minute; the year is kept as its last two digits, so
                // 2027 gives 27.
                Assert.Equal(new byte[] { 27, 3, 5, 7, 45 }, Ui.Bytes(Mi, Row1 + 5, 5));

                Ui.Run(() =>
                {
                    // Leaving the section and coming back refills the panel: row 0 stays -, and
                    // the date reads back without leading zeros, as 5.3.2027.
                    Ui.Select(Mi, "Remote");
                    Ui.Select(Mi, "Schedule");
                    Assert.Equal("-", Flow(Mi, "Schedule").Cells[0][0].Combo.Text);
                    Assert.Equal("Uzbrój partycję", Flow(Mi, "Schedule").Cells[1][0].Combo.Text);
                    Assert.Equal("5.3.2027", Flow(Mi, "Schedule").Cells[1][1].Box.Text);
                });
            }
            finally { Ui.Close(Mi); }
        }

        [Fact]
        public void OutOfOrderRowsAreRefusedAndAnUnpickedDateIsLeftAlone()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Cell Date = Ui.Run(() =>
                {
                    Ui.Select(Mi, "Logic");
                    // Enters row 1 of the Akcje column; the checks below read offsets from 0x1800
                    // + 176 for this row.
                    Enter(Mi, "Logic", "Akcje", 1);
                    FlowSection Actions = Flow(Mi, "LogicActions");
                    // An action in the second cell before the first is filled is refused: the
                    // combo goes back to - and nothing is written.
                    Ui.Choose(Actions.Cells[1][0], "Uzbrój partycję");
                    Assert.Equal("-", Actions.Cells[1][0].Combo.Text);
                    Assert.Equal(0, At(Mi, 0x1800 + 176 + 104 + 16));
                    Ui.Choose(Actions.Cells[0][0], "Uzbrój partycję");
                    Ui.Choose(Actions.Cells[1][0], "Uzbrój partycję");
                    // Clearing the first row while the second is filled is refused too, and the
                    // byte at 0x1800 + 176 + 18 ends at 2, matching the two filled rows.
                    Ui.Choose(Actions.Cells[0][0], "-");
                    Assert.Equal("Uzbrój partycję", Actions.Cells[0][0].Combo.Text);
                    Assert.Equal(2, At(Mi, 0x1800 + 176 + 18));

                    Ui.Select(Mi, "Schedule");
                    Ui.Choose(Flow(Mi, "Schedule").Cells[2][0], "Rozbrój partycję");
                    return Flow(Mi, "Schedule").Cells[2][1];
                });
                // An untouched date shows each 0xFF byte as 255, with the year as 2000 + 255 =
                // 2255.
                Assert.Equal("255.255.2255", Date.Box.Text);
                Ui.Post(() => Ui.Raise(Date.Box, "OnEnter", EventArgs.Empty));
                MonthCalendarDialog Calendar = Dialog<MonthCalendarDialog>();
                // Cancelling the calendar and then validating leaves row 2's three date bytes at
                // 0xFF.
                Ui.Run(() => Calendar.DialogResult = DialogResult.Cancel);
                Ui.WaitFor(() => !Calendar.Visible);
                Ui.Run(() => Ui.Raise(Date.Box, "OnValidated", EventArgs.Empty));
                Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, Ui.Bytes(Mi, 0x5200 + 64 + 5, 3));
            }
            finally { Ui.Close(Mi); }
        }
    }
}
