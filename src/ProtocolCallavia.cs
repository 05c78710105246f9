/*
 * Moves a device's flash image over a serial port in numbered, CRC-checked packets and shows
 * progress in a modal dialog. ProtocolCallavia is a state machine. Each command sets
 * TransmissionMode, tells the port how many bytes to expect, starts a timeout timer and sends.
 * BytesReceived then judges the reply by the current mode, and TimeElapsed handles a missing
 * reply. TrDialog receives progress, timeout and completion calls from other threads and marshals
 * them onto its UI thread. When it closes, it calls back into the protocol through static
 * delegates.
 */
using System;
using System.Text;
namespace WindowsApplication1
{
	public class TrDialog : System.Windows.Forms.Form
	{

		/// <summary>
		/// maxticks becomes the progress bar maximum, so one PerformStep per packet fills it.
		/// averagingtotaltime is the speed-averaging window, in TickCount milliseconds.
		/// </summary>
		public TrDialog(TrMode mode, int maxticks, int averagingtotaltime)
		{
			
			this.Mode = mode;
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
			this.AveragingTotalTime = averagingtotaltime;
			//This call is required by the Windows Form Designer.
			InitializeComponent();
			
			//Add any initialization after the InitializeComponent() call
			TrProBar.Maximum = maxticks;
			
			// Upload hides the close box and stop button, so the dialog can't be closed until
			// TimeoutOccured or TransmissionCompleted shows them again.
			switch (this.Mode) {
				
				case TrMode.Download:
					TrTitleLab.Text = "Pobieranie pamięci flash z centrali systemu Callavia";
					TrStatusLab.Text = "Prędkość pobierania: ";
					TrSpeedLab.Text = "0 KB/s";	
					TrPicture.Image = global::WindowsApplication1.GlobalResources.TrDownload;
					break;
				case TrMode.Upload:
					TrTitleLab.Text = "Wysyłanie pamięci flash na centralę systemu Callavia";
					TrStatusLab.Text = "Prędkość wysyłania: ";
					TrSpeedLab.Text = "0 KB/s";
					TrPicture.Image = global::WindowsApplication1.GlobalResources.TrUpload;
					this.ControlBox = false;
					TrStopBtn.Visible = false;
					break;
			}
		}

		/// <summary>
		/// Sets the baseline for the first speed interval. Without it the first interval is
		/// measured from 0, exceeds the window and resets the average.
		/// </summary>
		public void InitializeTime(int SystemTime)
		{
			if (InvokeRequired) {
				TimeHandler d = new TimeHandler(InitializeTime);
				this.Invoke(d, new object[] { SystemTime });
			}
			else {
				LastTime = SystemTime;
			}
		}


		/// <summary>
		/// Keeps a packets-per-ms rate over the last AveragingTotalTime ms; AveragingTime is how
		/// many ms of history it covers. With a 1000 ms window starting from zero, a packet after
		/// 10 ms gives Packets 0, Sum 1, AveragingTime 10 and speed 0.1. The next, 10 ms later,
		/// gives Packets 10, Sum 2, AveragingTime 20 and speed 0.1, shown as 102.4 KB/s.
		/// </summary>
		public void ProgressRealized(int SystemTime)
		{
			int Time;
			int Packets;
			float Sum;
			
			if (InvokeRequired) {
				TimeHandler d = new TimeHandler(ProgressRealized);
				this.Invoke(d, new object[] { SystemTime });
			}
			else {
				
				Time = (SystemTime - LastTime);
				// A zero interval becomes 1, so Packets + Time can't be zero below.
				if (Time == 0)
					Time++;
				LastTime = SystemTime;
				TrProBar.PerformStep();

				// A gap longer than the window discards history; the rate restarts as one packet
				// over that gap.
				if (Time > AveragingTotalTime) {
					AveragingTime = AveragingTotalTime;
					AverageSpeed = 1f / Time;
				}
				else {

					// History is trimmed so history plus the new interval stays within the window;
					// once it is full, a 10 ms interval keeps 990 ms of the old rate.
					if (AveragingTime + Time < AveragingTotalTime)
						Packets = AveragingTime;
					else
						Packets = AveragingTotalTime - Time;

					Sum = Packets * AverageSpeed + 1f;

					AveragingTime = Packets + Time;
					AverageSpeed = Sum / AveragingTime;
				}
				TrSpeedLab.Text = string.Format("{0:0.##}", AverageSpeed * 1024) + " KB/s";

			}
		}

		/// <summary>
		/// DisablePCModeOff is a static delegate; if it is unassigned, this throws
		/// NullReferenceException.
		/// </summary>
		public void TimeoutOccured()
		{
			if (InvokeRequired) {
				Delegate d = new Delegate(TimeoutOccured);
				this.Invoke(d);
			}
			else {
				DisablePCModeOff();

				this.ControlBox = true;
				TrStopBtn.Visible = true;
				TrTitleLab.Text = "Upewnij się, że centrala jest podłączona poprawnie,\r\ncentrala jest w trybie połączenia z komputerem oraz\r\notwarty jest prawidłowy port COM";
				TrStatusLab.Text = "Wystąpił błąd transmisji";
				TrSpeedLab.Text = "";
				TrStopBtn.Text = "OK";
				TrPicture.Image = global::WindowsApplication1.GlobalResources.TrTimeout;
			}
		}

		public void TransmissionCompleted()
		{
			if (InvokeRequired) {
				Delegate d = new Delegate(TransmissionCompleted);
				this.Invoke(d);
			}
			else {

				// Only a completed download sets DownloadComplete, which makes closing raise
				// FlashReceived.
				if (Mode == TrMode.Download) {
					this.ControlBox = true;
					TrStopBtn.Visible = true;
					TrTitleLab.Text = "Pamięć została pobrana prawidłowo";
					TrStatusLab.Text = "Transmisja zakończona";
					TrSpeedLab.Text = "";
					TrStopBtn.Text = "OK";
					DownloadComplete = true;
				}
				else {
					this.ControlBox = true;
					TrStopBtn.Visible = true;
					TrTitleLab.Text = "Pamięć została wysłana prawidłowo";
					TrStatusLab.Text = "Transmisja zakończona";
					TrSpeedLab.Text = "";
					TrStopBtn.Text = "OK";
				}

			}
		}

		/// <summary>
		/// Shared by all dialogs. The ProtocolCallavia constructor assigns EndOfTransmission; the
		/// caller must assign the rest before a dialog closes or times out.
		/// </summary>
		public static Delegate EndOfTransmission;
		public static Delegate FlashReceived;
		public static FormSwitchHandler FormSwitch;
		public static Delegate DisablePCModeOff;

		TrMode Mode;
		int AveragingTotalTime = 0;
		int LastTime = 0;
		int AveragingTime = 0;
		float AverageSpeed = 0f;
		bool DownloadComplete = false;

		private System.Windows.Forms.ProgressBar TrProBar;
		private System.Windows.Forms.Button TrStopBtn;
		private System.Windows.Forms.Label TrTitleLab;
		private System.Windows.Forms.Label TrStatusLab;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.Label TrSpeedLab;
		private System.Windows.Forms.PictureBox TrPicture;



		private System.ComponentModel.IContainer components = null;

		private void TrStopBtn_Click(object sender, System.EventArgs e)
		{
			Close();
		}

		/// <summary>
		/// Runs however the dialog closes, including Stop mid-transfer. EndOfTransmission then
		/// aborts the exchange, and FormSwitch(true) undoes the FormSwitch(false) made when the
		/// dialog was shown.
		/// </summary>
		private void TransmissionDialog_FormClosed(object sender, System.Windows.Forms.FormClosedEventArgs e)
		{
			EndOfTransmission();
			FormSwitch(true);

			if (DownloadComplete) {
				FlashReceived();
			}
		}

		protected override void Dispose(bool disposing)
		{

			if (disposing & (components != null))
				components.Dispose();

			base.Dispose(disposing);

		}

		/// <summary>
		/// TrProBar.Step is 1, so each PerformStep advances one packet.
		/// </summary>
		private void InitializeComponent()
		{
			this.TrProBar = new System.Windows.Forms.ProgressBar();
			this.TrStopBtn = new System.Windows.Forms.Button();
			this.TrTitleLab = new System.Windows.Forms.Label();
			this.TrStatusLab = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.TrSpeedLab = new System.Windows.Forms.Label();
			this.TrPicture = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.TrPicture)).BeginInit();
			this.SuspendLayout();
			// 
			// TrProBar
			// 
			this.TrProBar.Location = new System.Drawing.Point(12, 66);
			this.TrProBar.Name = "TrProBar";
			this.TrProBar.Size = new System.Drawing.Size(304, 23);
			this.TrProBar.Step = 1;
			this.TrProBar.TabIndex = 0;
			// 
			// TrStopBtn
			// 
			this.TrStopBtn.Location = new System.Drawing.Point(231, 95);
			this.TrStopBtn.Name = "TrStopBtn";
			this.TrStopBtn.Size = new System.Drawing.Size(85, 27);
			this.TrStopBtn.TabIndex = 3;
			this.TrStopBtn.Text = "Zatrzymaj";
			this.TrStopBtn.UseVisualStyleBackColor = true;
			this.TrStopBtn.Click += new System.EventHandler(this.TrStopBtn_Click);
			// 
			// TrTitleLab
			// 
			this.TrTitleLab.AutoSize = true;
			this.TrTitleLab.Location = new System.Drawing.Point(67, 9);
			this.TrTitleLab.Name = "TrTitleLab";
			this.TrTitleLab.Size = new System.Drawing.Size(235, 13);
			this.TrTitleLab.TabIndex = 4;
			this.TrTitleLab.Text = "Pobieranie pamięci flash z centrali systemu Callavia";
			// 
			// TrStatusLab
			// 
			this.TrStatusLab.AutoSize = true;
			this.TrStatusLab.Location = new System.Drawing.Point(12, 99);
			this.TrStatusLab.Name = "TrStatusLab";
			this.TrStatusLab.Size = new System.Drawing.Size(35, 13);
			this.TrStatusLab.TabIndex = 5;
			this.TrStatusLab.Text = "label1";
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(147, 66);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(0, 13);
			this.label1.TabIndex = 6;
			// 
			// TrSpeedLab
			// 
			this.TrSpeedLab.AutoSize = true;
			this.TrSpeedLab.Location = new System.Drawing.Point(132, 99);
			this.TrSpeedLab.Name = "TrSpeedLab";
			this.TrSpeedLab.Size = new System.Drawing.Size(36, 13);
			this.TrSpeedLab.TabIndex = 7;
			this.TrSpeedLab.Text = "speed";
			// 
			// TrPicture
			// 
			this.TrPicture.Location = new System.Drawing.Point(12, 7);
			this.TrPicture.Name = "TrPicture";
			this.TrPicture.Size = new System.Drawing.Size(49, 49);
			this.TrPicture.TabIndex = 8;
			this.TrPicture.TabStop = false;
			// 
			// TrDialog
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(324, 124);
			this.Controls.Add(this.TrPicture);
			this.Controls.Add(this.TrSpeedLab);
			this.Controls.Add(this.label1);
			this.Controls.Add(this.TrStatusLab);
			this.Controls.Add(this.TrTitleLab);
			this.Controls.Add(this.TrStopBtn);
			this.Controls.Add(this.TrProBar);
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "TrDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.Text = "Transmisja danych";
			this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.TransmissionDialog_FormClosed);
			((System.ComponentModel.ISupportInitialize)(this.TrPicture)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
	}



	/// <summary>
	/// TimeElapsed runs on a thread-pool thread, because the timer has no SynchronizingObject. It
	/// shares mode, counters and buffers with the other methods without locking.
	/// </summary>
	class ProtocolCallavia
	{
		public System.Windows.Forms.Form Owner;
		public event EventHandler FlashReceivedEvent;

		System.Timers.Timer TimeoutTimer = new System.Timers.Timer();
		SerialPortControl Port = new SerialPortControl();
		TrDialog Dialog;
		_Packet Packet = new _Packet();

		/// <summary>
		/// Packet n occupies offset n * PacketDataSize on both download and upload.
		/// </summary>
		public byte[] FlashBuffer = new byte[(int)Consts.FlashSize];
		public Mode TransmissionMode = Mode.Ignore;

		int PacketNumber = 0;
		int SendTime = 0;
		int TimesRetransmitted = 0;
		/// <summary>
		/// The caller sets this before ExitPCMode, so an acknowledged exit also closes the port and
		/// form. A failed exit clears it.
		/// </summary>
		public bool FormClosing = false;

		public byte[] CallaviaVersionBuffer = new byte[(int)Consts.PacketDataSize];


		public TextDelegate print;
		public TextDelegate println;
		public Delegate EnablePCModeOff;
		public Delegate DisablePCModeOff;
		public Delegate FormClose;
		public Delegate EnableButtons;
		public FormSwitchHandler FormSwitch;

		//====================================================================
		public ProtocolCallavia()
		{
			// Binds the dialog's static hook, so the most recently constructed instance is the one
			// that dialogs end.
			TrDialog.EndOfTransmission = EndOfTransmission;
			TimeoutTimer.Elapsed += TimeElapsed;
			TimeoutTimer.Stop();
			Port.BytesReceived = BytesReceived;
		}

		//====================================================================
		public bool OpenPort(string PortName)
		{
			return Port.Open(PortName);
		}

		/// <summary>
		/// Clearing the timer and expectation first keeps a late timeout or reply from acting on a
		/// closed port.
		/// </summary>
		public void ClosePort()
		{
			TimeoutTimer.Stop();
			Port.Expect(0);
			TransmissionMode = Mode.Ignore;
			Port.Close();
		}

		//====================================================================
		public void Test()
		{
			Port.Expect(1);
			TransmissionMode = Mode.Test;
			TimeoutTimer.Interval = (int)Consts.TestTimeout;
			TimeoutTimer.Start();
			SendTime = Environment.TickCount;
			Port.Send((byte)Commands.Test);
		}

		/// <summary>
		/// Download has two steps. First the Version command fetches one packet into
		/// CallaviaVersionBuffer; BytesReceived then sends the Download command and switches to
		/// Mode.Download.
		/// </summary>
		public void DownloadFlash()
		{
			TimesRetransmitted = 0;
			PacketNumber = 0;
			TransmissionMode = Mode.Version;
			Port.Expect((int)Consts.PacketSize);
			TimeoutTimer.Interval = 1000;
			SendTime = Environment.TickCount;

			Dialog = new TrDialog(TrMode.Download, (int)Consts.PacketNumberMax, 1000);
			// ShowDialog blocks, so a helper thread shows it; this method goes on to send while
			// the dialog is up.
			System.Threading.Thread d = new System.Threading.Thread(ShowTransmissionDialog);
			d.Start();
			TimeoutTimer.Start();
			Port.Send((byte)Commands.Version);
		}

		/// <summary>
		/// Packet 0 goes out only after the one-byte acknowledgement awaited in Mode.Command.
		/// </summary>
		public void UploadFlash()
		{
			TimesRetransmitted = 0;
			Port.Expect(1);
			TransmissionMode = Mode.Command;
			PacketNumber = 0;

			Dialog = new TrDialog(TrMode.Upload, (int)Consts.PacketNumberMax, 1000);
			System.Threading.Thread d = new System.Threading.Thread(ShowTransmissionDialog);
			d.Start();
			byte[] buf = new byte[9] { (byte)Commands.Upload, 0x00, 0x00, 0x00, 0x81, 0x00, 0x00, 0x08, 0x00 };
			Port.Send(buf);
			TimeoutTimer.Interval = 1000;
			TimeoutTimer.Start();
			SendTime = Environment.TickCount;
		}

		/// <summary>
		/// ExitPCMode and ExpScanMode both use Mode.Exit, so each succeeds only on ExitPCAck within
		/// 500 ms.
		/// </summary>
		public void ExitPCMode(bool sync)
		{
			Port.Expect(1);
			TransmissionMode = Mode.Exit;
			TimeoutTimer.Interval = 500;
			TimeoutTimer.Start();
			SendTime = Environment.TickCount;
			if (sync)
				Port.Send((byte)Commands.ExitPCSync);
			else
				Port.Send((byte)Commands.ExitPCMode);
		}

		public void ExpScanMode(bool PCMode)
		{
			Port.Expect(1);
			TransmissionMode = Mode.Exit;
			TimeoutTimer.Interval = 500;
			TimeoutTimer.Start();
			SendTime = Environment.TickCount;
			if (PCMode)
				Port.Send((byte)Commands.ExpScanPCMode);
			else
				Port.Send((byte)Commands.ExpScan);
		}

		//====================================================================
		void ShowTransmissionDialog()
		{
			// The helper thread waits in Owner.Invoke until the modal dialog closes.
			if (Owner.InvokeRequired) {
				Delegate d = ShowTransmissionDialog;
				Owner.Invoke(d);
			}
			else {
				FormSwitch(false);
				Dialog.InitializeTime(Environment.TickCount);
				Dialog.ShowDialog(Owner);
			}
		}

		void UploadPacket()
		{
			Packet.Nr = (uint)PacketNumber;
			// The CRC covers Nr in BitConverter's machine byte order followed by the data: the
			// bytes that precede Crc in the packed frame.
			System.Buffer.BlockCopy(FlashBuffer, PacketNumber * (int)Consts.PacketDataSize, Packet.Data, 0, (int)Consts.PacketDataSize);

			byte[] CrcBuffer = new byte[4 + Packet.Data.Length];
			System.Buffer.BlockCopy(BitConverter.GetBytes(Packet.Nr), 0, CrcBuffer, 0, 4);
			System.Buffer.BlockCopy(Packet.Data, 0, CrcBuffer, 4, Packet.Data.Length);

			Packet.Crc = Crc32.Compute(CrcBuffer);

			Port.Send(Raw.Serialize(Packet));
		}

		void BytesReceived()
		{
			// Each branch that waits again restarts the timer.
			TimeoutTimer.Stop();

			switch (TransmissionMode) {

				case Mode.Test:
					if (Port.SoftwareBuffer[0] == (byte)Commands.TestAnswer) {
						println("Łączność z centralą funkcjonuje prawidłowo");
						EnablePCModeOff();
					}
					else {
						println("Przyszedł błędny znak odpowiedzi na zapytanie komputera. Sprawdź, czy otwarty jest prawidłowy port, centrala jest połączona kablem z komputerem oraz czy centrala jest w trybie połączenia z komputerem");
						DisablePCModeOff();
					}
					EndOfTransmission();
					break;


				case Mode.Command:
					if (Port.SoftwareBuffer[0] == (byte)Commands.FromAckCommand) {
						this.TransmissionMode = Mode.Upload;
						TimeoutTimer.Start();
						SendTime = Environment.TickCount;
						UploadPacket();
					}
					else {
						Dialog.TimeoutOccured();
						EndOfTransmission();
					}
					break;
				case Mode.Download:
					Packet = (_Packet)Raw.Deserialize(Port.SoftwareBuffer, typeof(_Packet));

					// A frame counts only if its number is the expected one and Crc matches the
					// CRC of the first 1028 received bytes.
					if (Packet.Nr == PacketNumber && Packet.Crc == Crc32.Compute(Port.SoftwareBuffer, 1028)) {
						Dialog.ProgressRealized(Environment.TickCount);
						Buffer.BlockCopy(Packet.Data, 0, FlashBuffer, PacketNumber * (int)Consts.PacketDataSize, (int)Consts.PacketDataSize);
						TimesRetransmitted = 0;
						Port.Send((byte)Commands.ToAckSuccess);
						if (++PacketNumber < (int)Consts.PacketNumberMax) {
							TimeoutTimer.Start();
							SendTime = Environment.TickCount;
						}
						else {
							EndOfTransmission();
							EnablePCModeOff();
							Dialog.TransmissionCompleted();
						}
					}
					else {
						// Post-increment: with a maximum of 3, failures at counts 0, 1 and 2 each
						// request a repeat, and a fourth consecutive failure aborts.
						if (TimesRetransmitted++ < (int)Consts.TimesRetransmittedMax) {
							TimeoutTimer.Start();
							SendTime = Environment.TickCount;
							Port.Send((byte)Commands.ToAckRepeat);

						}
						else {
							Dialog.TimeoutOccured();
							EndOfTransmission();
						}
					}

					break;
				case Mode.Upload:
					switch (Port.SoftwareBuffer[0]) {
						case (byte)Commands.FromAckSuccess:
							// The acknowledgement confirms the packet just sent; advancing
							// PacketNumber selects the next block.
							if (++PacketNumber < (int)Consts.PacketNumberMax) {
								Dialog.ProgressRealized(Environment.TickCount);
								TimesRetransmitted = 0;
								TimeoutTimer.Start();
								SendTime = Environment.TickCount;
								UploadPacket();
							}
							else {
								EndOfTransmission();
								EnablePCModeOff();
								Dialog.TransmissionCompleted();
							}
							break;
						case (byte)Commands.FromAckRepeat:
							// The same packet is resent at most three times in a row; the count
							// resets after a success.
							if (TimesRetransmitted++ < 3) {
								TimeoutTimer.Start();
								SendTime = Environment.TickCount;
								UploadPacket();
							}
							else {
								Dialog.TimeoutOccured();
								EndOfTransmission();
							}
							break;
						default:
							Dialog.TimeoutOccured();
							EndOfTransmission();
							break;
					}
					break;
				case Mode.Exit:
					if (Port.SoftwareBuffer[0] == (byte)Commands.ExitPCAck) {
						println("Tryb połączenia z komputerem został pomyślnie wyłączony na centrali.");
						DisablePCModeOff();
						EndOfTransmission();
						if (FormClosing) {
							ClosePort();
							FormClose();
						}
					}
					else {
						println("Tryb połączenia z komputerem nie został przerwany z powodu błędu w komunikacji. Sprawdź, czy otwarty jest prawidłowy port, centrala jest połączona kablem z komputerem oraz czy centrala jest w trybie połączenia z komputerem");
						DisablePCModeOff();
						FormClosing = false;
					}
					EndOfTransmission();
					break;
				case Mode.Version:
					Packet = (_Packet)Raw.Deserialize(Port.SoftwareBuffer, typeof(_Packet));
					// Only the CRC is checked here. PacketNumber is 0, so the data lands at the
					// start of CallaviaVersionBuffer.
					if (Packet.Crc == Crc32.Compute(Port.SoftwareBuffer, 1028)) {
						Buffer.BlockCopy(Packet.Data, 0, CallaviaVersionBuffer, PacketNumber * (int)Consts.PacketDataSize, (int)Consts.PacketDataSize);
						TimesRetransmitted = 0;
						Port.Send((byte)Commands.ToAckSuccess);
						// EndOfTransmission resets everything to idle, so the lines below rebuild
						// the state for the download step.
						EndOfTransmission();
						TimesRetransmitted = 0;
						PacketNumber = 0;
						TransmissionMode = Mode.Download;
						Port.Expect((int)Consts.PacketSize);
						TimeoutTimer.Interval = 1000;
						TimeoutTimer.Start();
						SendTime = Environment.TickCount;
						byte[] buf = new byte[9] { (byte)Commands.Download, 0x00, 0x00, 0x00, 0x81, 0x00, 0x00, 0x08, 0x00 };
						Port.Send(buf);
					}
					else {
						if (TimesRetransmitted++ < (int)Consts.TimesRetransmittedMax) {
							TimeoutTimer.Start();
							SendTime = Environment.TickCount;
							Port.Send((byte)Commands.ToAckRepeat);
						}
						else {
							Dialog.TimeoutOccured();
							EndOfTransmission();
						}
					}
					break;
			}
		}

		/// <summary>
		/// Raises the event on the subscriber's thread when the subscriber implements
		/// ISynchronizeInvoke; handler exceptions are swallowed.
		/// </summary>
		protected virtual void OnFlashReceivedEvent(EventArgs e)
		{
			EventHandler handler = FlashReceivedEvent;
			if (handler == null)
				return;
			System.ComponentModel.ISynchronizeInvoke s = handler.Target as System.ComponentModel.ISynchronizeInvoke;
			try {
				if ((s != null) && s.InvokeRequired) {
					s.Invoke(handler, new Object[] {
                        this,
                        e});
				}
				else {
					handler(this, e);
				}
			}
			catch {
			}
		}

		/// <summary>
		/// Mode.Ignore matches no case in BytesReceived, so stray bytes are dropped.
		/// </summary>
		public void EndOfTransmission()
		{
			EnableButtons();
			TimeoutTimer.Stop();
			Port.Expect(0);
			TransmissionMode = Mode.Ignore;
		}

		/// <summary>
		/// The timer auto-resets, so it is stopped first to keep it from firing again.
		/// </summary>
		void TimeElapsed(System.Object sender, System.Timers.ElapsedEventArgs e)
		{

			TimeoutTimer.Stop();

			switch (TransmissionMode) {

				case Mode.Test:
					println("Połączenie z centralą nie funkcjonuje.Sprawdź, czy otwarty jest prawidłowy port, centrala jest połączona kablem z komputeremoraz czy centrala jest w trybie połączenia z komputerem");
					DisablePCModeOff();
					EndOfTransmission();
					break;
				case Mode.Command:
					Dialog.TimeoutOccured();
					EndOfTransmission();
					break;
				case Mode.Download:
					Dialog.TimeoutOccured();
					EndOfTransmission();
					break;
				case Mode.Upload:
					Dialog.TimeoutOccured();
					EndOfTransmission();
					break;
				case Mode.Exit:
					println("Tryb połączenia z komputerem nie został przerwany z powodu błędu w komunikacji.Sprawdź, czy otwarty jest prawidłowy port, centrala jest połączona kablem z komputeremoraz czy centrala jest w trybie połączenia z komputerem");
					DisablePCModeOff();
					FormClosing = false;
					EndOfTransmission();
					break;
				case Mode.Version:
					Dialog.TimeoutOccured();
					EndOfTransmission();
					break;
				default:
					EndOfTransmission();
					DisablePCModeOff();
					break;
			}

		}
		/// <summary>
		/// Milliseconds since the last send.
		/// </summary>
		public string PingString()
		{
			return "Ping = " + (Environment.TickCount - SendTime).ToString();
		}

	}

	/// <summary>
	/// Sequential layout, Pack = 1 and a ByValArray fix the marshalled frame as Nr, inline Data of
	/// PacketDataSize bytes, then Crc, with no padding.
	/// </summary>
	[Serializable(), System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, Pack = 1)]
	public class _Packet
	{
		public uint Nr;

		[System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.ByValArray, SizeConst = (int)Consts.PacketDataSize)]
		public byte[] Data;
		public UInt32 Crc;

		public _Packet()
		{
			Data = new byte[(int)Consts.PacketDataSize];
		}
	}

	/// <summary>
	/// Table-driven CRC with polynomial 0x04C11DB7, processed most significant bit first, starting
	/// from 0 with no final inversion.
	/// </summary>
	public static class Crc32
	{

		static uint key;
		static uint[] table;

		/// <summary>
		/// table[i] is the CRC of byte i alone. For i = 1, the bit reaches bit 31 after seven
		/// shifts; the eighth shifts it out and XORs in the key, so table[1] = 0x04C11DB7.
		/// </summary>
		static Crc32()
		{
			key = 0x04C11DB7;
			table = new uint[256];
			for (uint i = 0; i < 256; i++) {
				uint val = i << 24;
				for (int j = 0; j < 8; j++) {
					bool shouldXor = (0 != (val & 0x80000000));
					val <<= 1;
					if (shouldXor)
						val ^= key;
				}
				table[i] = val;
			}
		}

		/// <summary>
		/// The running value's top byte XOR the input byte indexes the table. For a single byte b
		/// the result is table[b], and an empty array gives 0.
		/// </summary>
		public static UInt32 Compute(byte[] bytes)
		{
			uint val = 0;
			for (int i = 0; i < bytes.Length; i++) {
				uint temp = (val >> 24);
				temp ^= bytes[i];
				val = (val << 8) ^ table[temp];
			}
			return val;
		}

		public static UInt32 Compute(byte[] bytes, int number_of_bytes_to_process)
		{
			// A count larger than the array returns 0 without reading any bytes.
			if (number_of_bytes_to_process > bytes.Length)
				return 0;
			uint val = 0;
			for (int i = 0; i < number_of_bytes_to_process; i++) {
				uint temp = (val >> 24);
				temp ^= bytes[i];
				val = (val << 8) ^ table[temp];
			}
			return val;
		}
	}
}
