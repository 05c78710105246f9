/*
 * Round-trips the editor's image through the save and open handlers, checks that a wrong-sized
 * file is refused, that closing or exiting with an image open asks first, and that the binary
 * preview logs each write. Each test builds a MainInterface through Ui and does most of its UI
 * work inside Ui.Run. Private handlers are called by name after the dialog's FileName is set, so
 * they run without the dialog being shown. Editors are closed and temp files deleted in finally
 * blocks.
 */
using System;
using System.IO;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace CallaviaEditor.Tests
{
    public class FileTests
    {
        [Fact]
        public void SavedImageOpensBackByteForByte()
        {
            string File1 = Path.GetTempFileName();
            MainInterface Mi = Ui.Editor();
            try
            {
                byte[] Saved = null;
                Ui.Run(() =>
                {
                    // Changing one byte before saving means the reopened image must carry an edit,
                    // not just the state a new editor starts with.
                    Ui.Flash(Mi)[0x1234] = 0x5A;
                    Ui.Field<SaveFileDialog>(Mi, "saveFileDialog1").FileName = File1;
                    Ui.Call(Mi, "saveFileDialog1_FileOk", null, new System.ComponentModel.CancelEventArgs());
                    // Cloned after the save, so the later comparison uses the bytes as they stood
                    // when written.
                    Saved = (byte[])Ui.Flash(Mi).Clone();
                });
                // The file is longer than the 524288-byte flash image, and the HistoryDownloadDate
                // comparison below checks that more than the image comes back.
                Assert.True(new FileInfo(File1).Length > 524288);
                // A second, separate editor opens the file, so everything compared must come from
                // the file and not from Mi's state.
                MainInterface Other = Ui.Editor(false);
                try
                {
                    Ui.Run(() =>
                    {
                        Ui.Field<OpenFileDialog>(Other, "openFileDialog1").FileName = File1;
                        Ui.Call(Other, "openFileDialog1_FileOk", null, new System.ComponentModel.CancelEventArgs());
                        Assert.Equal(Saved, Ui.Flash(Other));
                        Assert.Equal(Ui.Field<HistoryDownloadDate>(Mi, "HistoryDownloadDate").Date, Ui.Field<HistoryDownloadDate>(Other, "HistoryDownloadDate").Date);
                        // A successful open shows the tree view; the refused open in the next test
                        // leaves it hidden.
                        Assert.True(Ui.Field<TreeView>(Other, "TV").Visible);
                        Assert.Equal("Serwis", Ui.Grid(Other, "Users")[Ui.Col(Other, "Users", "Nazwa"), 0].Value);
                    });
                    // Ui.Log is read outside Ui.Run, after the handler has finished on the UI
                    // thread.
                    Assert.Contains("PC: Callavia prawidłowo odczytane.", Ui.Log(Other));
                }
                finally { Ui.Close(Other); }
            }
            finally { Ui.Close(Mi); File.Delete(File1); }
        }

        [Fact]
        public void ShortFileIsRefused()
        {
            string File1 = Path.GetTempFileName();
            // 1000 zero bytes, far short of the image size, which the open handler rejects with a
            // size message.
            File.WriteAllBytes(File1, new byte[1000]);
            MainInterface Mi = Ui.Editor(false);
            try
            {
                Ui.Run(() =>
                {
                    Ui.Field<OpenFileDialog>(Mi, "openFileDialog1").FileName = File1;
                    Ui.Call(Mi, "openFileDialog1_FileOk", null, new System.ComponentModel.CancelEventArgs());
                    Assert.False(Ui.Field<TreeView>(Mi, "TV").Visible);
                });
                Assert.Contains("Plik ma nieprawidłowy rozmiar", Ui.Log(Mi));
            }
            finally { Ui.Close(Mi); File.Delete(File1); }
        }

        [Fact]
        public void ClosingWithAnOpenImageAsksNoKeepsTheWindowYesCloses()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Form Box = null;
                // Posted rather than run because the handler blocks on a modal message box. The
                // test thread then waits for that box and answers it through Ui.Answer, which
                // returns the box's text.
                Ui.Post(() => Ui.Call(Mi, "CloseCallaviaItem_Click", null, EventArgs.Empty));
                Ui.WaitFor(() => (Box = Ui.Dialog(f => f.Text == "Edytor pamięci Callavia")) != null);
                // Cancel on close keeps the image; the first byte and the visible tree are checked
                // next to confirm nothing was closed.
                Assert.Equal("Plik z pamięcią jest otwarty, czy chcesz go zamknąć?", Ui.Answer(DialogResult.Cancel));
                Ui.WaitFor(() => !Box.Visible);
                Assert.True(Ui.Run(() => Ui.Flash(Mi)[0] == 0x78 && Ui.Field<TreeView>(Mi, "TV").Visible));
                Ui.Post(() => Ui.Menu(Mi, "ExitItem").PerformClick());
                Ui.WaitFor(() => (Box = Ui.Dialog(f => f.Text == "Edytor pamięci Callavia")) != null);
                // No on exit leaves the main window open and undisposed; Yes on the next exit
                // hides it.
                Assert.Equal("Plik z pamięcią jest otwarty, czy chcesz wyjść?", Ui.Answer(DialogResult.No));
                Ui.WaitFor(() => !Box.Visible);
                Assert.True(Ui.Run(() => Mi.Visible && !Mi.IsDisposed));
                Ui.Post(() => Ui.Menu(Mi, "ExitItem").PerformClick());
                Ui.Answer(DialogResult.Yes);
                Ui.WaitFor(() => !Mi.Visible);
            }
            finally { Ui.Close(Mi); }
        }

        [Fact]
        public void BinaryPreviewLogsEachChangeAndClearEmptiesTheLog()
        {
            MainInterface Mi = Ui.Editor();
            try
            {
                Ui.Run(() =>
                {
                    // With the binary preview on, each write to the image is logged with its
                    // offset and bytes.
                    Ui.Find<CheckBox>(Mi, "HexViewCheckBox").Checked = true;
                    Ui.Select(Mi, "Battery");
                    // 300 is 0x012C; the log shows it low byte first, as 2C 01, at offset 32.
                    Ui.Edit(Mi, Ui.Grid(Mi, "Battery"), Ui.Col(Mi, "Battery", "Pojemność"), 0, "300");
                });
                Assert.Contains("Offset: 32 Value: 0x 2C 01", Ui.Log(Mi));
                Ui.Run(() => Ui.Find<Button>(Mi, "ClearBtn").PerformClick());
                // After ClearBtn the log is the empty string.
                Assert.Equal("", Ui.Log(Mi));
            }
            finally { Ui.Close(Mi); }
        }
    }
}
