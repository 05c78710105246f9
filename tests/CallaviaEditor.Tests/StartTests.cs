/*
 * Two xUnit tests check how the editor starts. The first builds it with Plik > Nowy done, then
 * checks the flash tree sections, the two first user rows and the log. The second builds it
 * without that step and reads private members by reflection: variable limits, Operation results,
 * the logic time field layout and VarToI on an unknown name. Controls are touched only inside
 * Ui.Run, and finally closes the port and disposes the form even when an assertion fails.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace CallaviaEditor.Tests
{
    public class StartTests
    {
        [Fact]
        public void NewImageOpensTheFlashTreeWithFactoryUsers()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Ui.Run(() =>
                {
                    TreeView Tv = Ui.Field<TreeView>(Mi, "TV");
                    Assert.True(Tv.Visible);
                    // Ui.Nodes walks the whole tree depth first, so a section passes at any depth.
                    foreach (string Section in new[] { "Users", "Partitions", "Zones", "Sensors", "Alarm", "Outputs", "Logic",
                        "Sequence", "ComplexState", "Groups", "Schedule", "Remote", "Exp", "Tukans", "History" })
                        Assert.Contains(Ui.Nodes(Tv.Nodes), n => n.Name == Section);
                    DataGridView Users = Ui.Grid(Mi, "Users");
                    // Ui.Col builds the column name as "Col" plus VarToI's index, the same index
                    // that picks the variable.
                    Assert.Equal("Serwis", Users[Ui.Col(Mi, "Users", "Nazwa"), 0].Value);
                    Assert.Equal("Admin", Users[Ui.Col(Mi, "Users", "Nazwa"), 1].Value);
                    Assert.Equal("Admin", Users[Ui.Col(Mi, "Users", "Typ"), 1].Value);
                });
                // Ui.Log marshals to the UI thread itself, so it can run after Run returns.
                Assert.Contains("Nowa pamięć została wygenerowana", Ui.Log(Mi));
                Assert.DoesNotContain("Błąd", Ui.Log(Mi));
            }
            finally { Ui.Close(Mi); }
        }
    
        [Fact]
        public void MapRulesTheStartRestsOn()
        {
            // Without Plik > Nowy, the checks rest on the state the constructor alone leaves.
            MainInterface Mi = Ui.Editor(false);
            try
            {
                Ui.Run(() =>
                {
                    List<Variable> Variables = Ui.Field<List<Variable>>(Mi, "Variables");
                    Variable Name = Variables[(int)Ui.Call(Mi, "VarToI", "Users", "Nazwa")];
                    Variable Battery = Variables[(int)Ui.Call(Mi, "VarToI", "Battery", "Pojemność")];
                    Assert.Equal(16u, Name.Max);
                    Assert.Equal(65535u, Battery.Max);
                    Assert.Equal(0u, Battery.Min);

                    Assert.Equal(-2, Ui.Call(Mi, "Operation", "Byte-2", "Byte"));
                    Assert.Equal(0, Ui.Call(Mi, "Operation", "Bit+1", "Byte"));

                    Field Time = Ui.Field<Field>(Mi, "LogicTimeField");
                    Assert.Equal(Enumerable.Range(0, 24).Select(h => h.ToString()), Time.FieldNames[2]);
                    // Hour 10, for example, gives bit 10 % 8 = 2 in byte 2 + 10 / 8 = 3.
                    Assert.Equal(Enumerable.Range(0, 24).Select(h => h % 8), Time.BitPositions[2]);
                    Assert.Equal(Enumerable.Range(0, 24).Select(h => 2 + h / 8), Time.BytePositions[2]);
                    Assert.Equal(Time.BitPositions[0].Count + 1, Time.Grids.Count);

                    // An unknown name returns 0 and writes a log line instead of throwing.
                    Assert.Equal(0, Ui.Call(Mi, "VarToI", "Users", "Brak"));
                });
                Assert.Contains("Błąd funkcji VarToI, nieznany Variable Users Brak", Ui.Log(Mi));
            }
            finally { Ui.Close(Mi); }
        }
    }
}
