/*
 * Checks the expansion card table and its side panels, the TUKAN module settings, the output
 * groups and the output option check boxes. Each edit is made through the events the program
 * handles, and the test then reads back the bytes it leaves and the messages logged for rejected
 * input. A single test covers these in order because later steps depend on earlier ones: the
 * output named on card 0 is what the group step offers, and card 4's address is refused because
 * card 3 already holds it.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace CallaviaEditor.Tests
{
    /// <summary>Expander cards, TUKAN modules, output groups and output options, edited in their panels.</summary>
    public class ExpanderTests
    {
        static object Panel(MainInterface Mi, string Name)
        {
            // Returns a MainInterface field by name; the caller casts it to the panel class it
            // expects.
            return Ui.Field<object>(Mi, Name);
        }

        /// <summary>
        /// Imitates focus leaving a box. Validated is raised only if Validating did not cancel,
        /// which keeps a rejected value out of the image. Both events are raised directly, so the
        /// box's CausesValidation setting plays no part.
        /// </summary>
        static void Leave(TextBox Box, string Text)
        {
            Box.Text = Text;
            CancelEventArgs Check = new CancelEventArgs();
            Ui.Raise(Box, "OnValidating", Check);
            if (!Check.Cancel) Ui.Raise(Box, "OnValidated", EventArgs.Empty);
        }

        [Fact]
        public void CardsModulesAndGroupsWriteTheirSettings()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Ui.Run(() =>
                {
                    const int Exp = 0x3000;
                    Ui.Select(Mi, "Exp");
                    DataGridView Cards = Ui.Grid(Mi, "Exp");
                    string Type = Ui.Col(Mi, "Exp", "Typ");
                    Ui.Edit(Mi, Cards, Ui.Col(Mi, "Exp", "Nazwa"), 0, "Karta A");
                    Ui.Edit(Mi, Cards, Type, 0, "Wyjścia sterowane");
                    MyDataGridView Names = Ui.Field<MyDataGridView>(Mi, "ExpNames");
                    // A card with controlled outputs must list eight outputs, starting with WY1.
                    Assert.Equal(8, Names.RowCount);
                    Assert.Equal("WY1", Names["IDs", 0].Value);
                    Ui.Edit(Mi, Names, "Names", 0, "Brama");
                    // Output names go at 0x3800. Byte 18 of card 0's record at 0x3000 then counts
                    // one named output, which the IOs column shows as 1 / 8.
                    Assert.Equal(new byte[] { (byte)'B', (byte)'r', (byte)'a', (byte)'m', (byte)'a', 0 }, Ui.Bytes(Mi, 0x3800, 6));
                    Assert.Equal(1, Ui.Flash(Mi)[Exp + 18]);
                    Assert.Equal("1 / 8", Cards["IOsColumn", 0].Value);

                    Ui.Edit(Mi, Cards, Type, 1, "GSMv2");
                    ExpGSM Gsm = (ExpGSM)Panel(Mi, "ExpGSM");
                    Assert.True(Gsm.Panel.Visible);
                    // A PIN containing a letter is refused with the four-digit message, so 0x5404
                    // stays 0xFF. A valid PIN is written as text followed by a zero.
                    Leave(Gsm.PIN, "12a4");
                    Assert.Equal(0xFF, Ui.Flash(Mi)[0x5400 + 4]);
                    Leave(Gsm.PIN, "4321");
                    Assert.Equal(new byte[] { (byte)'4', (byte)'3', (byte)'2', (byte)'1', 0 }, Ui.Bytes(Mi, 0x5400 + 4, 5));

                    Ui.Edit(Mi, Cards, Type, 2, "Karta sieci LAN");
                    ExpLAN Lan = (ExpLAN)Panel(Mi, "ExpLAN");
                    Ui.Raise(Lan.Active, "OnClick", EventArgs.Empty);
                    // Secured and StaticIP are each clicked twice, so both end as they started,
                    // and the eight bytes from 0x5504 must be zero.
                    foreach (CheckBox Box in new[] { Lan.Secured, Lan.StaticIP, Lan.Secured, Lan.StaticIP })
                        Ui.Raise(Box, "OnClick", EventArgs.Empty);
                    Assert.Equal(new byte[8], Ui.Bytes(Mi, 0x5500 + 4, 8));
                    Leave(Lan.IP, "192.168.1.10");
                    Leave(Lan.RSAd, "0102" + new string('0', 60));
                    Assert.Equal(new byte[] { 0x5A, 0x5A, 0xA5, 0xA5 }, Ui.Bytes(Mi, 0x5500, 4));
                    Assert.Equal(new byte[] { 10, 1, 168, 192 }, Ui.Bytes(Mi, 0x5500 + 12, 4));
                    // The 64 hex digits give 32 bytes starting at offset 24, stored last byte
                    // first. The leading 01 02 therefore end up as 02 01 at offsets 54 and 55.
                    Assert.Equal(new byte[] { 0x02, 0x01 }, Ui.Bytes(Mi, 0x5500 + 24 + 30, 2));

                    Ui.Edit(Mi, Cards, Type, 3, "Karta magistrali TUKAN");
                    Ui.Edit(Mi, Cards, Type, 4, "Karta magistrali TUKAN");
                    ExpTUKAN Tukan = (ExpTUKAN)Panel(Mi, "ExpTUKAN");
                    Cards.CurrentCell = Cards[Type, 3];
                    Leave(Tukan.NetAddr, "0.0.0.5");
                    Assert.Equal(new byte[] { 5, 0, 0, 0 }, Ui.Bytes(Mi, Exp + 3 * 64 + 28, 4));
                    Ui.Select(Mi, "Tukans");
                    Ui.Select(Mi, "Exp");
                    Cards.CurrentCell = Cards[Type, 4];
                    Leave(Tukan.NetAddr, "0.0.0.5");
                    // Card 4 is given the same address, which is refused because card 3 has it, so
                    // the field stays 0xFF.
                    Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF, 0xFF }, Ui.Bytes(Mi, Exp + 4 * 64 + 28, 4));

                    const int Module = 0x22B00 + 41;
                    Ui.Select(Mi, "Tukans");
                    DataGridView Modules = Ui.Grid(Mi, "Tukans");
                    Ui.Edit(Mi, Modules, Ui.Col(Mi, "Tukans", "Typ"), 0, "Rolety 1x");
                    Modules.CurrentCell = Modules["IOsColumn", 0];
                    // The test takes the settings section under key 13 for the blinds type chosen
                    // above, and below it takes key 14 for the thermostat.
                    FlowSection Blinds = Ui.Field<System.Collections.Generic.Dictionary<int, FlowSection>>(Mi, "TukansIOsSettings")[13];
                    Ui.Choose(Blinds.Cells[0][0], "Aktywne");
                    Ui.Type(Blinds.Cells[0][1], "Roleta");
                    Ui.Type(Blinds.Cells[0][2], "30");
                    // Activating the row and typing a name and a time must write these four bytes
                    // at Module and 6 at Module + 20.
                    Assert.Equal(new byte[] { 0x01, 0xFF, 1, (byte)'R' }, Ui.Bytes(Mi, Module, 4));
                    Assert.Equal(6, Ui.Flash(Mi)[Module + 20]);
                    // Text that is not a number is refused: the box goes back to 30 and the stored
                    // byte stays 6.
                    Ui.Type(Blinds.Cells[0][2], "abc");
                    Assert.True(Blinds.Cells[0][2].Box.Text == "30" && Ui.Flash(Mi)[Module + 20] == 6);
                    Ui.Edit(Mi, Modules, Ui.Col(Mi, "Tukans", "Typ"), 1, "Termostat");
                    Modules.CurrentCell = Modules["IOsColumn", 1];
                    FlowSection Thermostat = Ui.Field<System.Collections.Generic.Dictionary<int, FlowSection>>(Mi, "TukansIOsSettings")[14];
                    Ui.Choose(Thermostat.Cells[0][0], "Aktywne");
                    string Shown = Thermostat.Cells[0][2].Box.Text;
                    // Empty input is also refused, and the box shows its earlier text again.
                    Ui.Type(Thermostat.Cells[0][2], "");
                    Assert.Equal(Shown, Thermostat.Cells[0][2].Box.Text);

                    const int Group = 0x2400;
                    Ui.Select(Mi, "Groups");
                    DataGridView Groups = Ui.Grid(Mi, "Groups");
                    foreach (int Row in new[] { 0, 1 })
                    {
                        Ui.Edit(Mi, Groups, Ui.Col(Mi, "Groups", "Prawidłowa"), Row, "Prawidłowa");
                        Ui.Edit(Mi, Groups, Ui.Col(Mi, "Groups", "Typ"), Row, "Wyjścia");
                    }
                    Groups.CurrentCell = Groups[7, 0];
                    DataGridView Outputs = Ui.Grid(Mi, "GroupsExtra");
                    string Output = Ui.Col(Mi, "GroupsExtra", "Wyjścia");
                    Assert.Contains("1. Karta A, Wyjścia sterowane, Brama", ((DataGridViewComboBoxColumn)Outputs.Columns[Output]).Items.Cast<string>());
                    Ui.Edit(Mi, Outputs, Output, 0, "1. Karta A, Wyjścia sterowane, Brama");
                    // Choosing card 0's Brama output writes 10 03 00 at offset 28 of group 0's
                    // record, and the group shows 1 of 32 outputs used.
                    Assert.Equal(new byte[] { 0x10, 3, 0 }, Ui.Bytes(Mi, Group + 28, 3));
                    Assert.Equal("1 / 32", Groups[7, 0].Value);
                    Outputs.CurrentCell = Outputs[Output, 1];
                    Outputs.BeginEdit(false);
                    // Once row 0 has taken the output, row 1 of the same list no longer offers it.
                    Assert.DoesNotContain("1. Karta A, Wyjścia sterowane, Brama", ((ComboBox)Outputs.EditingControl).Items.Cast<string>());
                    Outputs.CancelEdit();

                    Groups.CurrentCell = Groups[7, 1];
                    // Changing group 0 to another type frees its output: the three bytes go back
                    // to 0xFF and the count to 0 / 32.
                    Ui.Edit(Mi, Groups, Ui.Col(Mi, "Groups", "Typ"), 0, "Rolety");
                    Assert.Equal(new byte[] { 0xFF, 0xFF, 0xFF }, Ui.Bytes(Mi, Group + 28, 3));
                    Assert.Equal("0 / 32", Groups[7, 0].Value);

                    Ui.Select(Mi, "Outputs");
                    ExpOutputs Options = (ExpOutputs)Panel(Mi, "ExpOutputs");
                    // Option 2 of output 1 must start ticked. Each click then leaves one bit
                    // cleared: 0xFD, bit 1 of the first byte, for that option, and 0xFE, bit 0 of
                    // the second byte, for option 1 of output 2.
                    Assert.True(Options.Panel.Visible && Options.chb2_out1.Checked);
                    Ui.Raise(Options.chb2_out1, "OnClick", EventArgs.Empty);
                    Ui.Raise(Options.chb1_out2, "OnClick", EventArgs.Empty);
                    Assert.Equal(new byte[] { 0xFD, 0xFE }, Ui.Bytes(Mi, 0x68, 2));
                });
                string Log = Ui.Log(Mi);
                Assert.Contains("Błąd wprowadzania kodu PIN - kod PIN składa się z czterech cyfr", Log);
                Assert.Contains("inna karta TUKAN ma już przydzielony taki adres", Log);
                Assert.Contains("Wpisana wartość nie jest dodatnią liczbą całkowitą", Log);
                Assert.Contains("Wpisana wartość nie jest liczbą", Log);
            }
            finally { Ui.Close(Mi); }
        }
    }
}
