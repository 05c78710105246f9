// Stand-in for System.IO.Ports.SerialPort, compiled into the program only when it is not built on Windows.
// Mono on Linux raises no DataReceived, cannot set ReceivedBytesThreshold and cannot open a pseudo-terminal,
// so this class carries the bytes over TCP to the panel stand-in (stubs/Panel). Port names are "host:port"
// endpoints read from the CALLAVIA_PORTS environment variable (comma separated). Only the members the
// program calls are here.
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Threading;

namespace System.IO.Ports
{
    public delegate void SerialDataReceivedEventHandler(object sender, SerialDataReceivedEventArgs e);

    public class SerialDataReceivedEventArgs : EventArgs
    {
    }

    public class SerialPort
    {
        public event SerialDataReceivedEventHandler DataReceived;
        public int BaudRate { get; set; }
        public string PortName { get; set; }
        public int ReceivedBytesThreshold { get; set; }

        TcpClient Client;
        NetworkStream Stream;
        readonly List<byte> InBuffer = new List<byte>();

        public SerialPort()
        {
            BaudRate = 9600;
            ReceivedBytesThreshold = 1;
        }

        /// <summary>
        /// The real GetPortNames lists the machine's serial ports. This one returns the comma- or
        /// semicolon-separated entries of CALLAVIA_PORTS, or none when that variable is unset.
        /// </summary>
        public static string[] GetPortNames()
        {
            string Setting = Environment.GetEnvironmentVariable("CALLAVIA_PORTS");
            if (string.IsNullOrEmpty(Setting))
                return new string[0];
            return Setting.Split(new char[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool IsOpen
        {
            get { return Client != null; }
        }

        public int BytesToRead
        {
            get { lock (InBuffer) return InBuffer.Count; }
        }

        public void Open()
        {
            if (IsOpen)
                throw new InvalidOperationException("Port jest już otwarty.");
            int Colon = (PortName ?? "").LastIndexOf(':');
            if (Colon <= 0)
                throw new IOException("Nieznany port " + PortName);
            TcpClient NewClient = new TcpClient();
            NewClient.NoDelay = true;
            NewClient.Connect(PortName.Substring(0, Colon), int.Parse(PortName.Substring(Colon + 1)));
            Client = NewClient;
            Stream = NewClient.GetStream();
            Thread Reader = new Thread(ReadLoop);
            Reader.IsBackground = true;
            Reader.Start(Stream);
        }

        public void Close()
        {
            TcpClient Old = Client;
            Client = null;
            Stream = null;
            if (Old != null)
                Old.Close();
            DiscardInBuffer();
        }

        public void Write(byte[] Buffer, int Offset, int Count)
        {
            if (!IsOpen)
                throw new InvalidOperationException("Port jest zamknięty.");
            Stream.Write(Buffer, Offset, Count);
        }

        /// <summary>
        /// This stub returns at once, possibly with 0 bytes, and does not check that the port is
        /// open. The real Read blocks until data arrives or ReadTimeout expires, and it throws on a
        /// closed port.
        /// </summary>
        public int Read(byte[] Buffer, int Offset, int Count)
        {
            lock (InBuffer)
            {
                int Taken = Math.Min(Count, InBuffer.Count);
                InBuffer.CopyTo(0, Buffer, Offset, Taken);
                InBuffer.RemoveRange(0, Taken);
                return Taken;
            }
        }

        public void DiscardInBuffer()
        {
            lock (InBuffer) InBuffer.Clear();
        }

        /// <summary>
        /// This method is empty here, unlike the real one, which discards bytes not yet sent.
        /// </summary>
        public void DiscardOutBuffer()
        {
        }

        void ReadLoop(object State)
        {
            NetworkStream From = (NetworkStream)State;
            byte[] Chunk = new byte[4096];
            try
            {
                int Count;
                while ((Count = From.Read(Chunk, 0, Chunk.Length)) > 0)
                {
                    lock (InBuffer)
                        for (int i = 0; i < Count; i++)
                            InBuffer.Add(Chunk[i]);
                    SerialDataReceivedEventHandler Handler = DataReceived;
                    if (Handler != null && BytesToRead >= ReceivedBytesThreshold)
                        Handler(this, new SerialDataReceivedEventArgs());
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
