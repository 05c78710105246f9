/*
 * Builds history blocks directly in the flash image and checks how the editor reads them into days
 * and entries. Day fills one block after Ptr with 0xFF and writes its header. Entry writes one
 * entry and returns where the next one starts, so calls chain. The first test rebuilds the editor
 * with EnableEditor and checks the tree, colours, filter, jump and saving. The second calls
 * History.FlashToDays on a bare image and checks the messages it prints for each broken block.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace CallaviaEditor.Tests
{
    public class HistoryTests
    {
        /// <summary>
        /// History blocks start at 0x10000 and are 0x400 (1024) bytes each; block n starts at Ptr +
        /// n * Size.
        /// </summary>
        const int Ptr = 0x10000, Size = 0x400;

        /// <summary>Writes one entry [len][h][m][s][cmd][0][priority][text][len] as the map's History node lays it out.</summary>
        static int Entry(byte[] Flash, int At, byte Priority, string Text)
        {
            byte[] Chars = Encoding.ASCII.GetBytes(Text);
            // Seven header bytes, the text and a trailing length byte: Uzbrojenie (10 characters)
            // gives 18, written at At and at At + 17.
            int Length = 7 + Chars.Length + 1;
            Flash[At] = (byte)Length;
            // Hour, minute and second 12, 30 and 5, shown in the text box as 12:30:05 before the
            // entry's text.
            Flash[At + 1] = 12; Flash[At + 2] = 30; Flash[At + 3] = 5; Flash[At + 4] = 1; Flash[At + 5] = 0;
            Flash[At + 6] = Priority;
            Buffer.BlockCopy(Chars, 0, Flash, At + 7, Chars.Length);
            Flash[At + Length - 1] = (byte)Length;
            return At + Length;
        }

        static void Day(byte[] Flash, int Block, byte Day)
        {
            // The 0xFF fill leaves the rest of the block empty; the tests place entries from 4
            // bytes in.
            for (int i = 0; i < Size; i++) Flash[Ptr + Block * Size + i] = 0xFF;
            // Header bytes 26 and 12 read back as 2026 and grudnia (month 12), followed by the
            // day.
            Flash[Ptr + Block * Size] = 26; Flash[Ptr + Block * Size + 1] = 12; Flash[Ptr + Block * Size + 2] = Day;
        }

        [Fact]
        public void HistoryShowsDaysInColoursFiltersJumpsAndSaves()
        {
            string Txt = Path.GetTempFileName() + ".txt", Rtf = Path.GetTempFileName() + ".rtf";
            MainInterface Mi = Ui.Editor();
            try
            {
                Ui.Run(() =>
                {
                    byte[] Flash = Ui.Flash(Mi);
                    Day(Flash, 0, 10);
                    int At = Entry(Flash, Ptr + 4, 0, "Alarm w strefie 1");
                    At = Entry(Flash, At, 1, "Uzbrojenie");
                    Entry(Flash, At, 2, "Test linii");
                    Day(Flash, 1, 11);
                    Entry(Flash, Ptr + Size + 4, 1, "Rozbrojenie");
                    // EnableEditor is called after writing so the history views are built from the
                    // edited image.
                    Ui.Call(Mi, "EnableEditor");
                    Ui.Select(Mi, "History");

                    RichTextBox Box = Ui.Field<RichTextBox>(Mi, "HistoryTextBox");
                    TreeNode Root = Ui.Field<TreeView>(Mi, "HistoryTree").Nodes["Historia"];
                    Assert.Equal(new[] { "10 grudnia 2026", "11 grudnia 2026" }, new[] { Root.Nodes[0].Text, Root.Nodes[1].Text });
                    Assert.Contains("12:30:05 Uzbrojenie", Box.Text);
                    // Priority picks the colour: 0 red, 1 goldenrod, 2 yellow-green.
                    foreach (var Coloured in new Dictionary<string, Color> { { "Alarm w strefie 1", Color.Red }, { "Uzbrojenie", Color.Goldenrod }, { "Test linii", Color.YellowGreen } })
                    {
                        Box.Select(Box.Text.IndexOf(Coloured.Key), Coloured.Key.Length);
                        Assert.Equal(Coloured.Value.ToArgb(), Box.SelectionColor.ToArgb());
                    }
                    Box.Select(0, 0);

                    CheckedListBox Filter = Ui.Field<CheckedListBox>(Mi, "FilterList");
                    // Unchecking filter 0 hides the priority 0 entry while the priority 2 entry
                    // stays; SelectedIndex is set after each check change, before the text is
                    // read.
                    Filter.SetItemChecked(0, false);
                    Filter.SelectedIndex = 0;
                    Assert.DoesNotContain("Alarm w strefie 1", Box.Text);
                    Assert.Contains("Test linii", Box.Text);
                    Filter.SetItemChecked(0, true);
                    Filter.SelectedIndex = 1;
                    Assert.Contains("Alarm w strefie 1", Box.Text);

                    Ui.Field<TreeView>(Mi, "HistoryTree").SelectedNode = Root.Nodes[1];
                    // Selecting a day in the tree moves the caret to that day's heading.
                    Assert.Equal(Box.Text.IndexOf("Dzień 11 grudnia 2026"), Box.SelectionStart);

                    SaveFileDialog Dialog = Ui.Field<SaveFileDialog>(Mi, "saveFileDialog1");
                    Dialog.FileName = Txt;
                    // The same handler saves plain text or RTF, chosen here by the file extension.
                    Ui.Call(Mi, "saveFileDialog1_History", null, new System.ComponentModel.CancelEventArgs());
                    Dialog.FileName = Rtf;
                    Ui.Call(Mi, "saveFileDialog1_History", null, new System.ComponentModel.CancelEventArgs());
                });
                Assert.Contains("11 grudnia 2026", File.ReadAllText(Txt));
                Assert.Contains("Rozbrojenie", File.ReadAllText(Txt));
                Assert.StartsWith("{\\rtf", File.ReadAllText(Rtf));
                Assert.Contains("Rozbrojenie", File.ReadAllText(Rtf));
            }
            finally { Ui.Close(Mi); File.Delete(Txt); File.Delete(Rtf); }
        }

        [Fact]
        public void BrokenBlocksAreSkippedWithTheirReason()
        {
            MainInterface Mi = Ui.Editor(false);
            StringBuilder Log = new StringBuilder();
            // History.println is swapped for a collector and restored in finally, so later code
            // gets the normal output back.
            TextDelegate Println = History.println;
            try
            {
                History.println = Line => Log.AppendLine(Line);
                byte[] Flash = new byte[524288];
                for (int i = 0; i < Flash.Length; i++) Flash[i] = 0xFF;
                // History is given its own bare image through the static Flash, not the editor's
                // image.
                History.Flash = Flash;

                Day(Flash, 0, 1);                               // dwie różne długości wpisu
                // Zly wpis is 16 bytes long, so its trailing length is at Ptr + 4 + 15; setting it
                // to 99 makes the two lengths differ.
                Entry(Flash, Ptr + 4, 0, "Zly wpis");
                Flash[Ptr + 4 + 15] = 99;
                Day(Flash, 1, 2);                               // wpis dłuższy niż blok
                int At = Ptr + Size + 4;
                // Four 240-byte entries (7 + 232 + 1) fill block 1 from offset 4 to 964.
                for (int i = 0; i < 4; i++) At = Entry(Flash, At, 1, new string('x', 232));
                Day(Flash, 2, 3);                               // miesiąc 13
                Flash[Ptr + 2 * Size + 1] = 13;
                Day(Flash, 3, 4);                               // dzień poprawny
                Entry(Flash, Ptr + 3 * Size + 4, 2, "Dobry wpis");
                // A fifth entry of length 100 at offset 964 would end at 1064, past the 1024-byte
                // block.
                Flash[At] = 100; Flash[At + 99] = 100;

                // FlashToDays walks the blocks and prints a reason for each one it skips.
                History.FlashToDays();

                string Text = Log.ToString();
                Assert.Contains("We wpisie historii nie zgadzają się długości wpisu. Blok: 0", Text);
                Assert.Contains("Wpis historii jest dłuższy niż pozwala na to rozmiar bloku. Blok: 1", Text);
                Assert.Contains("Nieprawidłowe pole miesiąca o wartości: 13", Text);
                Assert.Contains("Blok został pominięty", Text);
                // Block 3 is the sound one and gives the last day.
                History.Day Last = History.Days[History.Days.Count - 1];
                Assert.Equal("4 grudnia 2026", Last.ToString());
                Assert.Equal("Dobry wpis", Last.Entries[0].Text);
            }
            finally
            {
                History.println = Println;
                Ui.Close(Mi);
            }
        }
    }
}
