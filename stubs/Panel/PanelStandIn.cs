// Stand-in for the Callavia control panel (the device), for machines that have none.
// Listens on a loopback TCP port, keeps a real 524288-byte flash image (loaded from and saved to a file,
// else all 0xFF) and a version text, and answers the protocol of ProtocolCallavia / Commands:
// 'A' -> 'F'; 'R' -> version packet; 'B'+8 bytes -> packets 0..511 (next on 'D', again on 'E');
// 'C'+8 bytes -> 'G', then 512 packets, each answered 'H' (number and CRC right) or 'I';
// 'P' / 'S' / 'T' / 'U' -> 'Q'.
// Usage: mono CallaviaPanel.exe PORT [IMAGE_FILE] [VERSION_TEXT]
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WindowsApplication1;

namespace CallaviaPanel
{
    public class PanelStandIn
    {
        public byte[] Image = new byte[524288];
        public string Version = "Callavia 1.0";
        public string ImageFile;
        public int Port { get { return ((IPEndPoint)Listener.LocalEndpoint).Port; } }

        TcpListener Listener;

        public PanelStandIn(int Port, string ImageFile)
        {
            this.ImageFile = ImageFile;
            for (int i = 0; i < Image.Length; i++) Image[i] = 0xFF;
            if (ImageFile != null && File.Exists(ImageFile))
            {
                byte[] Stored = File.ReadAllBytes(ImageFile);
                Buffer.BlockCopy(Stored, 0, Image, 0, Math.Min(Stored.Length, Image.Length));
            }
            Listener = new TcpListener(IPAddress.Loopback, Port);
        }

        public void Start()
        {
            Listener.Start();
            Thread Acceptor = new Thread(AcceptLoop);
            Acceptor.IsBackground = true;
            Acceptor.Start();
        }

        public void Stop()
        {
            Listener.Stop();
        }

        void AcceptLoop()
        {
            try
            {
                while (true)
                {
                    TcpClient Client = Listener.AcceptTcpClient();
                    Client.NoDelay = true;
                    Thread Worker = new Thread(() => Serve(Client));
                    Worker.IsBackground = true;
                    Worker.Start();
                }
            }
            catch (SocketException)
            {
            }
        }

        void Serve(TcpClient Client)
        {
            using (Client)
            using (NetworkStream Stream = Client.GetStream())
            {
                try
                {
                    byte[] Last = null;     //ostatnio wysłana paczka (powtarzana na 'E')
                    int Next = -1;          //numer następnej paczki pobierania, -1 gdy brak pobierania
                    int Command;
                    while ((Command = Stream.ReadByte()) >= 0)
                    {
                        switch ((char)Command)
                        {
                            case 'A':
                                Stream.WriteByte((byte)'F');
                                break;
                            case 'R':
                                byte[] Text = new byte[1024];
                                byte[] VersionBytes = Encoding.ASCII.GetBytes(Version);
                                Buffer.BlockCopy(VersionBytes, 0, Text, 0, Math.Min(VersionBytes.Length, 1023));
                                Last = MakePacket(0, Text, 0);
                                Next = -1;
                                Stream.Write(Last, 0, Last.Length);
                                break;
                            case 'B':
                                ReadExactly(Stream, 8);
                                Last = MakePacket(0, Image, 0);
                                Next = 1;
                                Stream.Write(Last, 0, Last.Length);
                                break;
                            case 'D':
                                if (Next > 0 && Next < 512)
                                {
                                    Last = MakePacket((uint)Next, Image, Next * 1024);
                                    Next++;
                                    Stream.Write(Last, 0, Last.Length);
                                }
                                else
                                    Next = -1;
                                break;
                            case 'E':
                                if (Last != null)
                                    Stream.Write(Last, 0, Last.Length);
                                break;
                            case 'C':
                                ReadExactly(Stream, 8);
                                Stream.WriteByte((byte)'G');
                                Receive(Stream);
                                break;
                            case 'P':
                            case 'S':
                            case 'T':
                            case 'U':
                                Stream.WriteByte((byte)'Q');
                                break;
                        }
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        void Receive(NetworkStream Stream)
        {
            byte[] Received = new byte[Image.Length];
            for (int Number = 0; Number < 512; )
            {
                byte[] Raw = ReadExactly(Stream, 1032);
                _Packet Packet = (_Packet)WindowsApplication1.Raw.Deserialize(Raw, typeof(_Packet));
                if (Packet.Nr == Number && Packet.Crc == Crc32.Compute(Raw, 1028))
                {
                    Buffer.BlockCopy(Packet.Data, 0, Received, Number * 1024, 1024);
                    Number++;
                    Stream.WriteByte((byte)'H');
                }
                else
                    Stream.WriteByte((byte)'I');
            }
            Image = Received;
            if (ImageFile != null)
                File.WriteAllBytes(ImageFile, Image);
        }

        static byte[] MakePacket(uint Number, byte[] Source, int Offset)
        {
            _Packet Packet = new _Packet();
            Packet.Nr = Number;
            Buffer.BlockCopy(Source, Offset, Packet.Data, 0, 1024);
            byte[] Bytes = WindowsApplication1.Raw.Serialize(Packet);
            Packet.Crc = Crc32.Compute(Bytes, 1028);
            return WindowsApplication1.Raw.Serialize(Packet);
        }

        static byte[] ReadExactly(NetworkStream Stream, int Count)
        {
            byte[] Bytes = new byte[Count];
            for (int Got = 0; Got < Count; )
            {
                int Read = Stream.Read(Bytes, Got, Count - Got);
                if (Read <= 0)
                    throw new IOException("Połączenie zamknięte");
                Got += Read;
            }
            return Bytes;
        }

        static void Main(string[] Args)
        {
            if (Args.Length < 1)
            {
                Console.WriteLine("Użycie: CallaviaPanel PORT [PLIK_OBRAZU] [WERSJA]");
                return;
            }
            PanelStandIn Panel = new PanelStandIn(int.Parse(Args[0]), Args.Length > 1 ? Args[1] : null);
            if (Args.Length > 2)
                Panel.Version = Args[2];
            Panel.Start();
            Console.WriteLine("Centrala (zastępcza) nasłuchuje na 127.0.0.1:" + Panel.Port);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
