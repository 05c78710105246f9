/*
 * Wraps a 115200-baud serial port for request/reply exchanges: a caller opens a port, calls Expect
 * with the reply length, then Sends bytes. The receive handler copies that many bytes into
 * SoftwareBuffer and invokes BytesReceived. Every bool method returns true on failure and false on
 * success. NumberOfBytesToRead is shared between Expect and the handler, so Expect must run before
 * the reply arrives.
 */
using System;

namespace WindowsApplication1 {
    public class SerialPortControl {
        private System.IO.Ports.SerialPort SerialPort;
        private int NumberOfBytesToRead;

        public Delegate BytesReceived;
        /// <summary>
        /// If NumberOfBytesToRead exceeds this length, Read throws and the handler's catch drops
        /// the reply silently.
        /// </summary>
        public byte[] SoftwareBuffer = new byte[(int)Consts.PacketSize];

        public SerialPortControl() {
            SerialPort = new System.IO.Ports.SerialPort();
            SerialPort.BaudRate = 115200;
            SerialPort.DataReceived += new System.IO.Ports.SerialDataReceivedEventHandler(SerialPort_DataReceived);
        }

        public bool Open(String PortName) {
            try {
                SerialPort.PortName = PortName;
                SerialPort.Open();
            } catch {
                return true;
            }
            // The open still counts as failed (true) if no exception was thrown but the port is
            // not open.
            if (SerialPort.IsOpen) {
                return false;
            } else return true;
        }

        public void Close() {
            try {
                if (SerialPort.IsOpen) SerialPort.Close();
            } catch {
                
            }
        }

        public bool Send(byte[] BytesToSend) {
            try {
                // Output bytes still queued from an earlier write are dropped before this one.
                SerialPort.DiscardOutBuffer();
                SerialPort.Write(BytesToSend, 0, BytesToSend.Length);
            } catch {
                return true;
            }
            return false;
        }

        public bool Send(byte ByteToSend) {
            try {
                SerialPort.DiscardOutBuffer();
                byte[] b = new byte[1];
                b[0] = ByteToSend;
                SerialPort.Write(b,0,1);
                System.Console.WriteLine("Send " + ByteToSend);
            } catch (Exception a) {
                System.Console.WriteLine(a.Message);
                return true;
                
            }
            return false;
        }

        public bool Expect(int NumberOfBytesExpected) {
            try {
                // Zero makes the handler discard incoming data, and the threshold keeps its old
                // value.
                if (NumberOfBytesExpected == 0) {
                    NumberOfBytesToRead = 0;
                } else {
                    // Stale input is cleared first so leftover bytes are not counted toward the
                    // reply.
                    SerialPort.DiscardInBuffer();
                    SerialPort.ReceivedBytesThreshold = NumberOfBytesExpected;
                    NumberOfBytesToRead = NumberOfBytesExpected;
                }
            } catch {
                return true;
            }
            return false;
        }

        void SerialPort_DataReceived(object sender, System.IO.Ports.SerialDataReceivedEventArgs e) {
            int now = System.Environment.TickCount;
            // This busy-waits up to about 1000 ms. If 8 bytes are expected and only 5 arrive, it
            // returns with those 5 still buffered and BytesReceived is not called.
            while (SerialPort.BytesToRead < NumberOfBytesToRead) {
                if (System.Environment.TickCount - now > 1000) return;
            }
            try {                
                if (NumberOfBytesToRead == 0) {
                    SerialPort.DiscardInBuffer();
                } else {
                    SerialPort.Read(SoftwareBuffer, 0, NumberOfBytesToRead);
                    SerialPort.DiscardInBuffer();
                    // DataReceived runs on a secondary thread, so the delegate is called there
                    // with no arguments.
                    BytesReceived.DynamicInvoke();
                }
            } catch { }
        }
    }
}
