using System;

namespace WindowsApplication1
{
    public delegate void TextDelegate(string text);
    /// <summary>
    /// Inside this namespace the name Delegate refers to this type, not System.Delegate.
    /// </summary>
    public delegate void Delegate();
    public delegate void FormSwitchHandler(bool Enable);
    public delegate int VarToIHandler(string Section, string Name);
    public delegate void RearrangeRowHandler(FlowSection Section, int RowIndex, int FunctionIndex, bool ClearRow);
    public delegate void UpdateFromDataGridViewCellHandler(System.Windows.Forms.DataGridViewTextBoxCell TBC);
    public delegate int IntHandler(string text);
    public delegate void PrintHexHandler(int offset, int size);
    public delegate void TimeHandler(int SystemTime);
    public delegate byte GetExpanderTypeFromGroupHandler(byte GroupNumber);
    public delegate byte[] StringToByteHandler(string Input, int Size);
	public delegate void SetTextCallback(string text);
	public delegate void SetEnableCallback();
	public delegate void SetClockCallback(object sender, System.Timers.ElapsedEventArgs e);
    /// <summary>
    /// Used by History.FlashToDays to turn size bytes of source, starting at offset, into text.
    /// </summary>
    public delegate string CStringReadHandler(byte[] source, int offset, int size);

	public enum TrMode
    {
        Download, //System informuje FixPlay jakie dane ma przesłać
        Upload //FixPlay informuje System jakie dane zostaną przesłane
    }
    enum Consts : int
    {
        FlashSize = 524288, //Rozmiar pamięci flash
        /// <summary>
        /// Of the 1032 bytes in a packet, 1024 are data; the other 8 are not data.
        /// </summary>
        PacketSize = 1032, //Rozmiar paczki z danymi
        PacketDataSize = 1024, //Rozmiar danych w paczce
        AckSize = 1, //Rozmiar potwierdzenia
        /// <summary>
        /// All timeouts are in milliseconds.
        /// </summary>
        FromPacketTimeout = 1000, //1000ms - Timeout na odebranie paczki od FixPlay
        ToPacketTimeout = 1000, //1000ms - Timeout na odebranie paczki od System
        TestTimeout = 500, //500ms - Timeout na odebranie odpowiedzi od System na test
        /// <summary>
        /// Upper limit on retransmissions of a single data packet.
        /// </summary>
        TimesRetransmittedMax = 4, //Maksymalna Ilość Retransmisji paczek danych
        /// <summary>
        /// 524288 / 1024 = 512 packets cover the whole flash.
        /// </summary>
        PacketNumberMax = FlashSize / PacketDataSize //Maksymalny możłwy numer paczki
    }
    enum Mode : byte //Jakie polecenie powinny odczytać buffery w procedurze od System
    {
        Ignore, //Ogólne (Buffer {Namber-3]-[Namber] zawierająca koło fortuny [L]0xAA-[H]0x55)
        Test, //Test (Buffer[1] zawierający 'T's)
        Command, //Polecenie (Buffer[0] zawierający polecenie)
        Download, //Polecenie z Pobieraniem (Buffery 0-1024 zawierające dane)
        Upload, //Polecenie z Wysyłaniem (Buffery 0-1024 zawierające Dane, Buffer [Namber-2]-[Namber-1] Numer Paczki, Buffer [Namber] Błąd CRC)
        Exit, //Wyjście z trybu PC
        Version //Numer Wersji - Buffer 0-[Namber]
    }
    enum Commands : byte
    {
        Test = 0x41, //'A' //System używa tego polecenia by sprawdzić czy FixPlay jest podłączony
        Download = 0x42, //'B' //System requests FixPlay to accept packets
        Upload = 0x43, //'C' //System is sending packets to FixPlay
        ToAckSuccess = 0x44, //'D' //Last packet was o.k, ready to receive new one
        ToAckRepeat = 0x45, //'E' //Last packet was bad, please repeat packet
        TestAnswer = 0x46, //'F' //System odpowiada że jest podłączony
        FromAckCommand = 0x47, //'G' //Ack we need to issue new command
        FromAckSuccess = 0x48, //'H' //Ack we are ready to receive new packet
        FromAckRepeat = 0x49, //'I' //Ack we had an error, please repeat last packet
        ExitPCMode = 0x50, //'P' //Wyjście z trybu PC
        ExitPCAck = 0x51, //'Q' //Potwierdzenie wyjścia z trybu PC
        Version = 0x52, //'R' //Numer wersji
        ExitPCSync = 0x53, //'S'
        ExpScan = 0x54, //'T' //Scan Expander 'SystemScanExps'
        ExpScanPCMode = 0x55, //'U' //Test Presence 'SystemScanExpsPC'
    }

    /// <summary>
    /// Marked Serializable so .NET serializers can write it out; both date and time are kept as
    /// strings.
    /// </summary>
    [Serializable]
    struct HistoryDownloadDate
    {
        public string Date, Time;
    }
}
