/*
 * Exercises opening and closing the port, download, upload, PC mode off, the expander scan and the
 * connection wizard, checking log lines, menu states and the bytes exchanged. EditorOn sets the
 * port list before building the editor, OpenPort waits until the connection test is logged, and
 * Settle lets each answer be handled before the next command. Transfers are followed through the
 * TrDialog that Transfer finds; Status joins its labels, and Finish waits on them before pressing
 * stop. ScriptedPeer plays a fixed answer script on one accepted TCP connection and records every
 * byte it reads, so a test can assert the exact command sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using CallaviaPanel;
using WindowsApplication1;
using Xunit;

namespace CallaviaEditor.Tests
{
    /// <summary>
    /// The serial commands from the menus, against the panel stand-in (or a scripted peer for the error paths),
    /// reached through the SerialPort stand-in that CALLAVIA_PORTS points at a loopback port.
    /// </summary>
    public class SerialTests
    {
        static MainInterface EditorOn(int Port, bool New = true)
        {
            // Set before Ui.Editor because the port combo is filled from it when the editor is
            // built, as the first test checks by reading the combo's default.
            Environment.SetEnvironmentVariable("CALLAVIA_PORTS", "127.0.0.1:" + Port);
            return Ui.Editor(New);
        }

        static void OpenPort(MainInterface Mi)
        {
            Ui.Run(() => Ui.Menu(Mi, "OpenPortItem").PerformClick());
            // This log line appears once the peer has answered the test command sent on opening.
            Ui.WaitFor(() => Ui.Log(Mi).Contains("Łączność z centralą funkcjonuje prawidłowo"));
            Settle();
        }

        /// <summary>Each answer is logged before the protocol returns to idle; a user is never faster than this.</summary>
        static void Settle()
        {
            Thread.Sleep(300);
        }

        static TrDialog Transfer()
        {
            Form Dialog = null;
            Ui.WaitFor(() => (Dialog = Ui.Dialog(f => f is TrDialog)) != null);
            return (TrDialog)Dialog;
        }

        static string Status(TrDialog Dialog)
        {
            // Title and status joined with " / ", so Finish can match the title with StartsWith
            // and the error test the status with EndsWith.
            return Ui.Run(() => Ui.Field<Label>(Dialog, "TrTitleLab").Text + " / " + Ui.Field<Label>(Dialog, "TrStatusLab").Text);
        }

        static void Finish(TrDialog Dialog, string Title)
        {
            // Waits up to 30000 ms. On timeout the exception is replaced by one carrying the last
            // status and progress value, to show where the transfer stopped.
            try { Ui.WaitFor(() => Status(Dialog).StartsWith(Title), 30000); }
            catch (Exception) { throw new Exception(Status(Dialog) + " " + Ui.Run(() => Ui.Field<ProgressBar>(Dialog, "TrProBar").Value)); }
            // The stop button then closes the dialog, which is waited on before the test goes on.
            Ui.Run(() => Ui.Field<Button>(Dialog, "TrStopBtn").PerformClick());
            Ui.WaitFor(() => !Dialog.Visible);
        }

        [Fact]
        public void OpeningThePortTestsTheConnectionAndClosingEndsIt()
        {
            PanelStandIn Panel = new PanelStandIn(0, null);
            Panel.Start();
            // Binding to port 0 gets a free port; stopping the listener leaves nothing there, so
            // connecting to it is refused.
            TcpListener Closed = new TcpListener(IPAddress.Loopback, 0);
            Closed.Start();
            string Refused = "127.0.0.1:" + ((IPEndPoint)Closed.LocalEndpoint).Port;
            Closed.Stop();
            Environment.SetEnvironmentVariable("CALLAVIA_PORTS", "127.0.0.1:" + Panel.Port + "," + Refused);
            MainInterface Mi = Ui.Editor();
            try
            {
                ToolStripComboBox Ports = Ui.Field<ToolStripComboBox>(Mi, "PortNameCombo");
                // The first CALLAVIA_PORTS entry is selected by default.
                Assert.Equal("127.0.0.1:" + Panel.Port, Ui.Run(() => Ports.Text));
                Ui.Run(() => { Ports.SelectedIndex = 1; Ui.Menu(Mi, "OpenPortItem").PerformClick(); });
                Assert.Contains("Port " + Refused + " nie może być otwarty.", Ui.Log(Mi));
                // A failed open leaves the port closed, the open item available and download
                // disabled; closing the port later restores the same state.
                Assert.True(Ui.Run(() => !Mi.isPortOpen() && Ui.Menu(Mi, "OpenPortItem").Available && !Ui.Menu(Mi, "DownloadItem").Enabled));
                Ui.Run(() => Ports.SelectedIndex = 0);
                OpenPort(Mi);
                Assert.Contains("Port 127.0.0.1:" + Panel.Port + " otwarty prawidłowo.", Ui.Log(Mi));
                Assert.True(Ui.Run(() => Ui.Menu(Mi, "PCModeOffItem").Enabled));
                Assert.True(Ui.Run(() => Ui.Menu(Mi, "ClosePortItem").Available));
                Assert.True(Ui.Run(() => Ui.Menu(Mi, "UploadItem").Enabled));
                Ui.Run(() => Ui.Menu(Mi, "ClosePortItem").PerformClick());
                Assert.True(Ui.Run(() => !Mi.isPortOpen() && Ui.Menu(Mi, "OpenPortItem").Available && !Ui.Menu(Mi, "DownloadItem").Enabled));
            }
            finally { Ui.Close(Mi); Panel.Stop(); }
        }

        [Fact]
        public void SilentPanelGivesTheConnectionError()
        {
            // The listener queues the connection but never reads or answers, so the connection
            // test gets no reply.
            TcpListener Silent = new TcpListener(IPAddress.Loopback, 0);
            Silent.Start();
            MainInterface Mi = EditorOn(((IPEndPoint)Silent.LocalEndpoint).Port, false);
            try
            {
                Ui.Run(() => Ui.Menu(Mi, "OpenPortItem").PerformClick());
                Ui.WaitFor(() => Ui.Log(Mi).Contains("Połączenie z centralą nie funkcjonuje"));
                Assert.False(Ui.Run(() => Ui.Menu(Mi, "PCModeOffItem").Enabled));
            }
            finally { Ui.Close(Mi); Silent.Stop(); }
        }

        [Fact]
        public void DownloadOpensTheEditorOnThePanelImageAndVersion()
        {
            PanelStandIn Panel = new PanelStandIn(0, null);
            Panel.Version = "Callavia 2.5.17";
            // Seeded with 7 so the image is the same on every run.
            new Random(7).NextBytes(Panel.Image);
            Panel.Start();
            MainInterface Mi = EditorOn(Panel.Port, false);
            try
            {
                OpenPort(Mi);
                Ui.Run(() => Ui.Menu(Mi, "DownloadItem").PerformClick());
                Finish(Transfer(), "Pamięć została pobrana prawidłowo");
                Ui.WaitFor(() => Ui.Log(Mi).Contains("Callavia 2.5.17"));
                byte[] Expected = (byte[])Panel.Image.Clone();
                // The editor's copy differs from the panel's only at 0x10, which holds 1 after a
                // download.
                Expected[0x10] = 1;
                Assert.Equal(Expected, Ui.Flash(Mi));
                Assert.Contains("Pobrałeś ustawienia z centrali o wersji:", Ui.Log(Mi));
                Assert.True(Ui.Run(() => Ui.Field<TreeView>(Mi, "TV").Visible && Mi.Enabled));
            }
            finally { Ui.Close(Mi); Panel.Stop(); }
        }

        [Fact]
        public void UploadPutsTheEditedImageOnThePanel()
        {
            // Given a file path, the panel also keeps the received image there, which is checked
            // after the upload.
            PanelStandIn Panel = new PanelStandIn(0, Path.GetTempFileName());
            Panel.Start();
            MainInterface Mi = EditorOn(Panel.Port);
            try
            {
                // An edited byte that must arrive on the panel.
                Ui.Run(() => Ui.Flash(Mi)[0x4567] = 0x42);
                OpenPort(Mi);
                Ui.Post(() => Ui.Menu(Mi, "UploadItem").PerformClick());
                // Upload asks for confirmation first; OK starts the transfer.
                Assert.StartsWith("Wysłanie obrazu pamięci do centrali", Ui.Answer(DialogResult.OK));
                Finish(Transfer(), "Pamięć została wysłana prawidłowo");
                Assert.Equal(Ui.Flash(Mi), Panel.Image);
                Assert.Equal(Panel.Image, File.ReadAllBytes(Panel.ImageFile));
            }
            finally { Ui.Close(Mi); Panel.Stop(); File.Delete(Panel.ImageFile); }
        }

        /// <summary>A peer that answers each byte by a script and records what it received.</summary>
        class ScriptedPeer
        {
            /// <summary>
            /// Port 0 picks a free loopback port, read back through Port.
            /// </summary>
            public TcpListener Listener = new TcpListener(IPAddress.Loopback, 0);
            public List<byte> Received = new List<byte>();

            public ScriptedPeer(Action<NetworkStream, ScriptedPeer> Script)
            {
                Listener.Start();
                // Only one client is accepted. The script runs on it on a background thread, which
                // does not keep the process alive, and any exception, such as the connection
                // closing when the editor shuts, ends the script quietly.
                Thread Worker = new Thread(() =>
                {
                    try
                    {
                        using (TcpClient Client = Listener.AcceptTcpClient())
                            Script(Client.GetStream(), this);
                    }
                    catch (Exception) { }
                });
                Worker.IsBackground = true;
                Worker.Start();
            }

            public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

            public byte[] Read(NetworkStream Stream, int Count)
            {
                byte[] Bytes = new byte[Count];
                // NetworkStream.Read may return fewer bytes than asked, so it loops until Count
                // bytes have arrived.
                for (int Got = 0; Got < Count; )
                    Got += Stream.Read(Bytes, Got, Count - Got);
                // Locked because the test thread reads Received while the script appends to it.
                lock (Received) Received.AddRange(Bytes);
                return Bytes;
            }
        }

        [Fact]
        public void PCModeOffAndExpanderScanSendTheCommandOfEachAnswer()
        {
            ScriptedPeer Peer = new ScriptedPeer((Stream, Self) =>
            {
                while (true)
                {
                    byte Command = Self.Read(Stream, 1)[0];
                    // A is answered with F, which OpenPort accepts as a working link; every other
                    // byte gets Q.
                    Stream.WriteByte(Command == 'A' ? (byte)'F' : (byte)'Q');
                }
            });
            MainInterface Mi = EditorOn(Peer.Port);
            try
            {
                OpenPort(Mi);
                Ui.Post(() => Ui.Menu(Mi, "PCModeOffItem").PerformClick());
                // OK sends S, and the log then reports PC mode off; the item stays disabled until
                // the next test command.
                Ui.Answer(DialogResult.OK);
                Ui.WaitFor(() => Ui.Log(Mi).Contains("Tryb połączenia z komputerem został pomyślnie wyłączony na centrali."));
                Settle();
                Assert.False(Ui.Run(() => Ui.Menu(Mi, "PCModeOffItem").Enabled));
                // TestItem sends A again, and the F answer re-enables PC mode off.
                Ui.Run(() => Ui.Menu(Mi, "TestItem").PerformClick());
                Ui.WaitFor(() => Ui.Run(() => Ui.Menu(Mi, "PCModeOffItem").Enabled));
                Settle();
                Ui.Post(() => Ui.Menu(Mi, "PCModeOffItem").PerformClick());
                // Cancel sends P and also leaves the item disabled.
                Ui.Answer(DialogResult.Cancel);
                Ui.WaitFor(() => !Ui.Menu(Mi, "PCModeOffItem").Enabled);
                Settle();

                Ui.Post(() => Ui.Menu(Mi, "ExpScanItem").PerformClick());
                // The expander scan asks this question first; OK sends U and Cancel sends T.
                Assert.StartsWith("Czy centrala ma automatycznie wejść w tryb komunikacji z PC", Ui.Answer(DialogResult.OK));
                Ui.WaitFor(() => { lock (Peer.Received) return Peer.Received.Contains((byte)'U'); });
                Settle();
                Ui.Post(() => Ui.Menu(Mi, "ExpScanItem").PerformClick());
                Ui.Answer(DialogResult.Cancel);
                Ui.WaitFor(() => { lock (Peer.Received) return Peer.Received.Contains((byte)'T'); });
                lock (Peer.Received)
                    Assert.Equal("ASAPUT", new string(Peer.Received.Select(b => (char)b).ToArray()));
            }
            finally { Ui.Close(Mi); Peer.Listener.Stop(); }
        }

        [Fact]
        public void WizardOpensDownloadsAndClosesInStepWithTheMenu()
        {
            PanelStandIn Panel = new PanelStandIn(0, null);
            Panel.Start();
            MainInterface Mi = EditorOn(Panel.Port, false);
            try
            {
                // Posted so the test thread can keep going while the wizard is open.
                Ui.Post(() => Ui.Field<ToolStripMenuItem>(Mi, "ConnectionWizard").PerformClick());
                ConnectionWizard Wizard = null;
                Ui.WaitFor(() => (Wizard = (ConnectionWizard)Ui.Dialog(f => f is ConnectionWizard)) != null);
                // Download stays disabled until the wizard has opened the port.
                Assert.False(Ui.Run(() => Wizard.DownloadButton.Enabled));
                Ui.Run(() => Wizard.OpenPortButton.PerformClick());
                Ui.WaitFor(() => Ui.Log(Mi).Contains("Łączność z centralą funkcjonuje prawidłowo"));
                Settle();
                // The wizard and the menu agree: close is offered in both, and open is disabled in
                // the wizard.
                Assert.True(Ui.Run(() => Ui.Menu(Mi, "ClosePortItem").Available && Wizard.ClosePortButton.Enabled && !Wizard.OpenPortButton.Enabled));
                Ui.Run(() => Wizard.DownloadButton.PerformClick());
                Finish(Transfer(), "Pamięć została pobrana prawidłowo");
                Ui.WaitFor(() => Ui.Log(Mi).Contains("Callavia 1.0"));
                Ui.Run(() => Wizard.ClosePortButton.PerformClick());
                Assert.True(Ui.Run(() => !Mi.isPortOpen() && Ui.Menu(Mi, "OpenPortItem").Available && Wizard.OpenPortButton.Enabled));
                Ui.Run(() => Wizard.Close());
                Ui.Run(() => Ui.Menu(Mi, "OpenPortItem").PerformClick());
                // Opening again from the menu logs the success line a second time, so splitting
                // the log on it gives 3 parts.
                Ui.WaitFor(() => Ui.Log(Mi).Split(new[] { "funkcjonuje prawidłowo" }, StringSplitOptions.None).Length == 3);
            }
            finally { Ui.Close(Mi); Panel.Stop(); }
        }

        /// <summary>
        /// Builds one packet with the number, 1024 bytes of Fill and a CRC. Compute is given 1028,
        /// the four number bytes plus the 1024 data bytes. XOR with 1 flips the lowest CRC bit when
        /// BadCrc is set.
        /// </summary>
        static byte[] Packet(uint Number, byte Fill, bool BadCrc)
        {
            _Packet P = new _Packet();
            P.Nr = Number;
            for (int i = 0; i < 1024; i++) P.Data[i] = Fill;
            P.Crc = Crc32.Compute(Raw.Serialize(P), 1028) ^ (BadCrc ? 1u : 0u);
            return Raw.Serialize(P);
        }

        [Fact]
        public void BadCrcIsAskedAgainAndTheFifthFailureEndsInTheErrorState()
        {
            ScriptedPeer Peer = new ScriptedPeer((Stream, Self) =>
            {
                // A is answered with F, then R with a version packet filled with 0x41.
                Self.Read(Stream, 1); Stream.WriteByte((byte)'F');
                Self.Read(Stream, 1); byte[] Version = Packet(0, 0x41, false); Stream.Write(Version, 0, Version.Length);
                Self.Read(Stream, 1);                       // 'D' po wersji
                // B and the eight bytes after it, then the first packet with a bad CRC.
                Self.Read(Stream, 9);                       // 'B' + 8 bajtów
                byte[] Bad = Packet(0, 0x55, true);
                Stream.Write(Bad, 0, Bad.Length);
                // Every later one-byte request, E in the expected sequence, gets the same bad
                // packet back.
                while (true) { Self.Read(Stream, 1); Stream.Write(Bad, 0, Bad.Length); }
            });
            MainInterface Mi = EditorOn(Peer.Port, false);
            try
            {
                OpenPort(Mi);
                Ui.Run(() => Ui.Menu(Mi, "DownloadItem").PerformClick());
                TrDialog Dialog = Transfer();
                Ui.WaitFor(() => Status(Dialog).EndsWith("Wystąpił błąd transmisji"));
                Thread.Sleep(300);
                lock (Peer.Received)
                    Assert.Equal(new byte[] { (byte)'A', (byte)'R', (byte)'D', (byte)'B', 0, 0, 0, 0x81, 0, 0, 8, 0, (byte)'E', (byte)'E', (byte)'E', (byte)'E' }, Peer.Received);
                Ui.Run(() => Ui.Field<Button>(Dialog, "TrStopBtn").PerformClick());
                // The failed download leaves the tree hidden.
                Assert.False(Ui.Run(() => Ui.Field<TreeView>(Mi, "TV").Visible));
            }
            finally { Ui.Close(Mi); Peer.Listener.Stop(); }
        }

        [Fact]
        public void RepeatAnswerMakesTheUploadSendTheSamePacketAgain()
        {
            List<byte[]> Packets = new List<byte[]>();
            ScriptedPeer Peer = new ScriptedPeer((Stream, Self) =>
            {
                Self.Read(Stream, 1); Stream.WriteByte((byte)'F');
                // The upload starts with a nine-byte command answered with G; then 513 packets of
                // 1032 bytes are read.
                Self.Read(Stream, 9); Stream.WriteByte((byte)'G');
                for (int i = 0; i < 513; i++)
                {
                    byte[] P = Self.Read(Stream, 1032);
                    lock (Packets) Packets.Add(P);
                    Stream.WriteByte(i == 0 ? (byte)'I' : (byte)'H');
                }
            });
            MainInterface Mi = EditorOn(Peer.Port);
            try
            {
                OpenPort(Mi);
                Ui.Post(() => Ui.Menu(Mi, "UploadItem").PerformClick());
                Ui.Answer(DialogResult.OK);
                Finish(Transfer(), "Pamięć została wysłana prawidłowo");
                lock (Packets)
                {
                    // 512 packets of 1024 bytes carry the 524288-byte image, plus the one repeat.
                    // Packet numbers start at 0 in the first four bytes, so the third packet is
                    // number 1.
                    Assert.Equal(513, Packets.Count);
                    Assert.Equal(Packets[0], Packets[1]);
                    Assert.Equal(1u, BitConverter.ToUInt32(Packets[2], 0));
                }
            }
            finally { Ui.Close(Mi); Peer.Listener.Stop(); }
        }
    }
}
