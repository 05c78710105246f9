/*
 * Drives the editor through its tables and picker grids, then checks the bytes each committed edit
 * leaves in the image and the messages logged for rejected input. Each test creates a
 * MainInterface, passes all its steps to Ui.Run as one lambda, and calls Ui.Close in finally, so
 * the editor is closed even when an assertion fails. Addresses are written as the base plus the
 * row times the record size plus the field offset. Records whose first byte is a checksum are
 * compared with the Checksum helper.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace CallaviaEditor.Tests
{
    /// <summary>
    /// Editing the image: a value put into a cell or control and committed as the program's own events do,
    /// then the bytes read back from the image (offsets from src/Resources/FlashMap.xml and Variables.xml).
    /// </summary>
    public class EditingTests
    {
        /// <summary>
        /// Adds bytes 1 to Size-1 of the record into one byte, wrapping past 255. The tests expect
        /// the record's first byte to equal this sum.
        /// </summary>
        static byte Checksum(MainInterface Mi, int Record, int Size)
        {
            byte Sum = 0;
            for (int i = 1; i < Size; i++) Sum += Ui.Flash(Mi)[Record + i];
            return Sum;
        }

        [Fact]
        public void TableCellsWriteTheirBytesAndKasujErasesTheRow()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Ui.Run(() =>
                {
                    Ui.Select(Mi, "Zones");
                    DataGridView Zones = Ui.Grid(Mi, "Zones");
                    // Zone records are 32 bytes from 0x600, so row 1 is at 0x620 and its name
                    // starts at offset 3. The two Polish letters take one byte each, so the name
                    // plus its terminating zero fills five bytes.
                    Ui.Edit(Mi, Zones, Ui.Col(Mi, "Zones", "Nazwa"), 1, "Łąka");
                    Assert.Equal(new byte[] { 0xA3, 0xB9, (byte)'k', (byte)'a', 0 }, Ui.Bytes(Mi, 0x620 + 3, 5));
                    // Naming the row is expected to set bytes 1 and 2 to 1, and the checksum in
                    // byte 0 must then cover them.
                    Assert.Equal(new byte[] { 1, 1 }, Ui.Bytes(Mi, 0x620 + 1, 2));
                    Assert.Equal(Checksum(Mi, 0x620, 32), Ui.Flash(Mi)[0x620]);
                    Assert.Equal(new byte[4], Ui.Bytes(Mi, 0x620 + 20, 4));
                    // After the grid is refilled from the image, the stored bytes must read back
                    // as the same name.
                    Ui.Call(Mi, "PopulateGrid", "Zones");
                    Assert.Equal("Łąka", Zones[Ui.Col(Mi, "Zones", "Nazwa"), 1].Value);

                    // Column 1 is the delete button. A click on its row 1 cell must erase the
                    // whole 32-byte record to 0xFF and blank the name cell.
                    Ui.Raise(Zones, "OnCellContentClick", new DataGridViewCellEventArgs(1, 1));
                    Assert.All(Ui.Bytes(Mi, 0x620, 32), b => Assert.Equal(0xFF, b));
                    Assert.Equal("", Zones[Ui.Col(Mi, "Zones", "Nazwa"), 1].Value);

                    Ui.Select(Mi, "Logic");
                    Ui.Edit(Mi, Ui.Grid(Mi, "Logic"), Ui.Col(Mi, "Logic", "Prawidłowa"), 2, "Prawidłowa");
                    // Logic records are 176 bytes from 0x1800, so row 2's field at offset 20 is at
                    // 0x1974. Marking the row valid must write these four bytes there.
                    Assert.Equal(new byte[] { 0x65, 0xA9, 0x69, 0x5A }, Ui.Bytes(Mi, 0x1800 + 2 * 176 + 20, 4));

                    Ui.Select(Mi, "Battery");
                    Ui.Edit(Mi, Ui.Grid(Mi, "Battery"), Ui.Col(Mi, "Battery", "Pojemność"), 0, "1200");
                    // 1200 is 0x04B0, stored low byte first.
                    Assert.Equal(new byte[] { 0xB0, 0x04 }, Ui.Bytes(Mi, 0x20, 2));
                });
            }
            finally { Ui.Close(Mi); }
        }

        [Fact]
        public void WrongTableInputGetsTheProgramsMessage()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Ui.Run(() =>
                {
                    Ui.Select(Mi, "Users");
                    DataGridView Users = Ui.Grid(Mi, "Users");
                    // "12a4" breaks the digits-only rule and "12" the four-character minimum. Both
                    // password fields must therefore keep the 1234 they already held.
                    Ui.Edit(Mi, Users, Ui.Col(Mi, "Users", "Pierwsze Hasło"), 0, "12a4");
                    Ui.Edit(Mi, Users, Ui.Col(Mi, "Users", "Drugie Hasło"), 0, "12");
                    Assert.Equal(Encoding.ASCII.GetBytes("1234\0"), Ui.Bytes(Mi, 0x100 + 21, 5));
                    Assert.Equal(Encoding.ASCII.GetBytes("1234\0"), Ui.Bytes(Mi, 0x100 + 32, 5));

                    Ui.Select(Mi, "Battery");
                    DataGridView Battery = Ui.Grid(Mi, "Battery");
                    Ui.Edit(Mi, Battery, Ui.Col(Mi, "Battery", "Pojemność"), 0, "dużo");
                    // A non-number is expected to store 0. 70000 does not fit in two bytes and is
                    // expected to store 0xFFFF.
                    Assert.Equal(new byte[] { 0, 0 }, Ui.Bytes(Mi, 0x20, 2));
                    Ui.Edit(Mi, Battery, Ui.Col(Mi, "Battery", "Pojemność"), 0, "70000");
                    Assert.Equal(new byte[] { 0xFF, 0xFF }, Ui.Bytes(Mi, 0x20, 2));

                    Ui.Select(Mi, "Display");
                    DataGridView Display = Ui.Grid(Mi, "Display");
                    // Address 3 on row 0 is expected to be stored as 2. The same address on row 1
                    // is refused as a duplicate, so that row's byte at 0x5600 + 20 + 17 stays
                    // 0xFF.
                    Ui.Edit(Mi, Display, Ui.Col(Mi, "Display", "Adres"), 0, "3");
                    Ui.Edit(Mi, Display, Ui.Col(Mi, "Display", "Adres"), 1, "3");
                    Assert.Equal(new byte[] { 2 }, Ui.Bytes(Mi, 0x5600 + 17, 1));
                    Assert.Equal(new byte[] { 0xFF }, Ui.Bytes(Mi, 0x5600 + 20 + 17, 1));
                });
                // The log is read after all the steps have run. Assert.True is given the log as
                // its message, so a failure prints it.
                string Log = Ui.Log(Mi);
                Assert.Contains("W polu należy wprowadzać tylko cyfry", Log);
                Assert.Contains("Pole nie może być krótsze niż 4 znaków.", Log);
                Assert.True(Log.Contains("Wpisana wartość nie jest dodatnią liczbą całkowitą"), Log);
                Assert.Contains("Nie można nadać dwóch takich samych adresów", Log);
            }
            finally { Ui.Close(Mi); }
        }

        /// <summary>
        /// Finds the Variables entry at the index VarToI returns for this section and column name.
        /// It then uses that entry's ExtraIndex to pick a panel from ExtraPanels and returns the
        /// panel's first control as a grid.
        /// </summary>
        static DataGridView Picker(MainInterface Mi, string Section, string Name)
        {
            List<Variable> Variables = Ui.Field<List<Variable>>(Mi, "Variables");
            return (DataGridView)Ui.Field<List<Panel>>(Mi, "ExtraPanels")[Variables[(int)Ui.Call(Mi, "VarToI", Section, Name)].ExtraIndex].Controls[0];
        }

        [Fact]
        public void BitfieldPickersWriteTheTickedBitAndShowItAgain()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Ui.Run(() =>
                {
                    Ui.Select(Mi, "Sensors");
                    DataGridView Sensors = Ui.Grid(Mi, "Sensors");
                    // Only row 0 becomes an intrusion sensor, and the zone picker below must list
                    // that sensor alone, leaving out the technical one.
                    Ui.Edit(Mi, Sensors, Ui.Col(Mi, "Sensors", "Nazwa"), 0, "Drzwi");
                    Ui.Edit(Mi, Sensors, Ui.Col(Mi, "Sensors", "Typ"), 0, "Włamaniowy");
                    Ui.Edit(Mi, Sensors, Ui.Col(Mi, "Sensors", "Nazwa"), 1, "Zalanie");
                    Ui.Edit(Mi, Sensors, Ui.Col(Mi, "Sensors", "Typ"), 1, "Techniczny");
                    Ui.Select(Mi, "Zones");
                    DataGridView Zones = Ui.Grid(Mi, "Zones");
                    Ui.Edit(Mi, Zones, Ui.Col(Mi, "Zones", "Nazwa"), 0, "Parter");
                    Zones.CurrentCell = Zones[Ui.Col(Mi, "Zones", "Czujniki"), 0];
                    DataGridView ZoneSensors = Picker(Mi, "Zones", "Czujniki");
                    Assert.Equal(1, ZoneSensors.RowCount);
                    Assert.Equal("Drzwi", ZoneSensors[1, 0].Value);
                    // Ticking column 2 for sensor 0 must set 0x80, the top bit of the first byte
                    // of the zone's four-byte field at offset 20, and must update the checksum.
                    Ui.Click(ZoneSensors, 2, 0);
                    Assert.Equal(new byte[] { 0x80, 0, 0, 0 }, Ui.Bytes(Mi, 0x600 + 20, 4));
                    Assert.Equal(Checksum(Mi, 0x600, 32), Ui.Flash(Mi)[0x600]);
                    // Moving the current cell away and back refills the picker, so the tick has to
                    // come back from the stored bit.
                    Zones.CurrentCell = Zones[Ui.Col(Mi, "Zones", "Nazwa"), 0];
                    Zones.CurrentCell = Zones[Ui.Col(Mi, "Zones", "Czujniki"), 0];
                    Assert.Equal(true, ZoneSensors[2, 0].Value);

                    Ui.Select(Mi, "Users");
                    DataGridView Users = Ui.Grid(Mi, "Users");
                    Ui.Edit(Mi, Users, Ui.Col(Mi, "Users", "Nazwa"), 2, "Jan");
                    Ui.Edit(Mi, Users, Ui.Col(Mi, "Users", "Typ"), 2, "User");
                    Ui.Select(Mi, "Partitions");
                    DataGridView Partitions = Ui.Grid(Mi, "Partitions");
                    Ui.Edit(Mi, Partitions, Ui.Col(Mi, "Partitions", "Nazwa"), 0, "Dom");
                    Partitions.CurrentCell = Partitions[Ui.Col(Mi, "Partitions", "Użytkownicy"), 0];
                    DataGridView PartitionUsers = Picker(Mi, "Partitions", "Użytkownicy");
                    Assert.Equal(new[] { "Jan" }, Enumerable.Range(0, PartitionUsers.RowCount).Select(r => PartitionUsers[1, r].Value));
                    // Byte 24 of the partition record must start as 0x60. The click clears 0x20,
                    // the bit for user row 2 in the top-bit-first order used for the sensors
                    // above, which leaves 0x40.
                    Assert.Equal(0x60, Ui.Flash(Mi)[0x400 + 24]);
                    Ui.Click(PartitionUsers, 2, 0);
                    Assert.Equal(0x40, Ui.Flash(Mi)[0x400 + 24]);
                    Partitions.CurrentCell = Partitions[Ui.Col(Mi, "Partitions", "Nazwa"), 0];
                    Partitions.CurrentCell = Partitions[Ui.Col(Mi, "Partitions", "Użytkownicy"), 0];
                    Assert.Equal(false, PartitionUsers[2, 0].Value);

                    Ui.Select(Mi, "Users");
                    DataGridView UserPartitions = Picker(Mi, "Users", "Partycje Uzbrajanie");
                    Users.CurrentCell = Users[Ui.Col(Mi, "Users", "Partycje Uzbrajanie"), 0];
                    // Row 0's picker must be disabled and row 2's, the row given type User,
                    // enabled.
                    Assert.False(UserPartitions.Enabled);
                    Users.CurrentCell = Users[Ui.Col(Mi, "Users", "Partycje Uzbrajanie"), 2];
                    Assert.True(UserPartitions.Enabled);
                    Assert.Equal("Dom", UserPartitions[1, 0].Value);
                    Ui.Click(UserPartitions, 2, 0);
                    // User records are 64 bytes from 0x100, so row 2 is at 0x180 and its two-byte
                    // partition field is at 0x1AD. Ticking partition 0 sets the top bit of the
                    // second byte, and a second click clears it.
                    Assert.Equal(new byte[] { 0x00, 0x80 }, Ui.Bytes(Mi, 0x100 + 2 * 64 + 45, 2));
                    Assert.Equal(Checksum(Mi, 0x180, 64), Ui.Flash(Mi)[0x180]);
                    Ui.Click(UserPartitions, 2, 0);
                    Assert.Equal(new byte[] { 0x00, 0x00 }, Ui.Bytes(Mi, 0x100 + 2 * 64 + 45, 2));
                    Assert.Equal(false, UserPartitions[2, 0].Value);
                });
            }
            finally { Ui.Close(Mi); }
        }
    }
}
