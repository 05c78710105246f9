/*
 * Implements the main editor window for a memory image held in the byte array Flash, which the
 * Variable class reads and writes through a shared static reference. The image comes from a
 * freshly generated default, from a .bin file followed by a serialized download date, or from a
 * serial download that ProtocolCallavia delivers through FlashReceived, and each of these paths
 * ends in EnableEditor. Menu handlers drive the port and the transfer commands, disabling buttons
 * while a transfer runs; protocol callbacks check InvokeRequired and re-run on the GUI thread.
 * Cell-enter handlers for the logic, TUKAN, complex-state, sequence and schedule grids choose a
 * side panel and fill it from the record under the entered row.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;
using System.IO;
using System.Threading;
using System.IO.Ports;
using System.Xml;
using System.Diagnostics;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;

namespace WindowsApplication1
{
	public partial class MainInterface : System.Windows.Forms.Form
	{

		#region Interfaces and globals

		System.ComponentModel.IContainer components = null;

		#region extras declaration

		ExpInputs ExpInputs = new ExpInputs();
		ExpGSM ExpGSM = new ExpGSM();
		ExpLAN ExpLAN = new ExpLAN();
		ExpTUKAN ExpTUKAN = new ExpTUKAN();
		Dictionary<int, string> ExpTukanTokens = new Dictionary<int, string>();

		ExpOutputs ExpOutputs = new ExpOutputs();

		#endregion

		int VerticalScrollValue = 0;
		/// <summary>
		/// Editors for the logic mode, time and truth table, each passed to PopulateField when the
		/// matching logic column is entered.
		/// </summary>
		private Field LogicModeField = new Field();
		private Field LogicTimeField = new Field();
		private Field LogicTruthTableField = new Field();
		private DataGridViewCellStyle DefaultCallaviaCellStyle = new DataGridViewCellStyle();

		List<List<string>> ExpStates4ConditionsTexts = new List<List<string>>();
		List<List<int>> ExpStates4ConditionsValues = new List<List<int>>();

		List<List<string>> ExpStates4ActionsTexts = new List<List<string>>();
		List<List<int>> ExpStates4ActionsValues = new List<List<int>>();

		List<List<string>> TukansStates4ConditionsTexts = new List<List<string>>();
		List<List<int>> TukansStates4ConditionsValues = new List<List<int>>();

		List<List<string>> TukansStates4ActionsTexts = new List<List<string>>();
		List<List<int>> TukansStates4ActionsValues = new List<List<int>>();

		List<int> HistoryIndexes = new List<int>();

		TreeView HistoryTree = new TreeView();
		CheckedListBox FilterList = new CheckedListBox();
		MyDataGridView TukansNames = new MyDataGridView();
		MyDataGridView ExpNames = new MyDataGridView();

		RichTextBox HistoryTextBox = new RichTextBox();

		TreeNode CurrentTreeNode = null;
		/// <summary>
		/// While true, New and Close go ahead without asking; CloseCallaviaItem_Click sets it back
		/// to true after wiping the image.
		/// </summary>
		bool ExitImmediately = true;
		/// <summary>
		/// Each cell-enter handler saves this, forces it to false while its panel is filled, then
		/// restores it; handlers that return early never touch it.
		/// </summary>
		bool OffsetValueShow = false;

		object OldValue = new object();
		object NewValue = new object();

		/// <summary>
		/// Row index of the record open in a side panel, one per grid; unitlogic, unitcomplexstate
		/// and unitsequence are set from the entered row before the panel is filled.
		/// </summary>
		int unit = 0;
		int unitalarm = 0;
		int unitexp = 0;
		int unitexpios = 0;
		int unitgroups = 0;
		int unitlogic = 0;
		int unittukans = 0;
		int unittukansios = 0;
		int unitcomplexstate = 0;
		int unitsequence = 0;
		int var = 0;
		int AlarmExtraIndex = 0;

		/// <summary>
		/// Cells whose side panel is open; the enter handlers copy several of them into the static
		/// fields of Cell as well, so the panel code can reach the grid cell it belongs to.
		/// </summary>
		DataGridViewTextBoxCell ExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell AlarmExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell ExpExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell ExpSettingsExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell GroupsExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell LogicExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell TukansExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell TukansIOsSettingsExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell ComplexStateExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell SequenceActionsExtraParentCell = new DataGridViewTextBoxCell();
		DataGridViewTextBoxCell SequenceTimesExtraParentCell = new DataGridViewTextBoxCell();

		/// <summary>
		/// Grid columns named Col{n} refer to Variables[n], which is how the enter handlers turn a
		/// clicked column into a flash variable.
		/// </summary>
		List<Variable> Variables = new List<Variable>();
		List<DataGridView> Grids = new List<DataGridView>();
		List<DataGridView> ExtraGrids = new List<DataGridView>();
		List<Panel> Panels = new List<Panel>();
		/// <summary>
		/// Side panels, found by name through ShowOnlyThisPanel and FindExtraPanel.
		/// </summary>
		List<Panel> ExtraPanels = new List<Panel>();

		#region XMLs

		System.Xml.XmlDocument FlashMap = new XmlDocument();

		#endregion

		System.Timers.Timer Clock = new System.Timers.Timer();

		HistoryDownloadDate HistoryDownloadDate = new HistoryDownloadDate();

		ProtocolCallavia Protocol = new ProtocolCallavia();

		/// <summary>
		/// Working image, allocated once at Consts.FlashSize bytes; loads, resets and wipes all
		/// write into this same array because Variable.Flash holds a reference to it, and a new
		/// array would leave Variable on the old one.
		/// </summary>
		byte[] Flash = new byte[(int)Consts.FlashSize];

		/// <summary>
		/// EnableTransmissionButtons enables Upload only while this is true; closing the image
		/// clears it.
		/// </summary>
		bool FlashValid = false;
		public string ApplicationVersion = "Wersja aplikacji 1.01";
		public string CallaviaVersion = "";
		public string PortName = "";
		public bool PortIsOpened = false;

		FlowSection AlarmStates = new FlowSection();
		FlowSection Remote = new FlowSection();
		FlowSection Schedule = new FlowSection();
		FlowSection ComplexStateConditions = new FlowSection();
		FlowSection LogicConditions = new FlowSection();
		FlowSection TukansSettings = new FlowSection();
		/// <summary>
		/// Keyed by the numeric TUKAN type value looked up in TukansIOSettingsEnter; a type without
		/// an entry gets no panel.
		/// </summary>
		Dictionary<int, FlowSection> TukansIOsSettings = new Dictionary<int, FlowSection>();
		FlowSection LANSettings = new FlowSection();
		FlowSection LogicActions = new FlowSection();
		FlowSection SequenceActions = new FlowSection();
		FlowSection SequenceTimes = new FlowSection();

		public List<int> RemoteFunctionSizes = new List<int>();
		public int RemoteDataOffset = 0;

		#endregion

		#region Start and End

		public MainInterface()
		{

			InitializeComponent();

			// The port list is built from the ports present at start-up, and the first one is
			// preselected when any exist.
			PortNameCombo.Items.Clear();
			PortNameCombo.Items.AddRange(SerialPort.GetPortNames());
			if (PortNameCombo.Items.Count > 0)
				PortNameCombo.SelectedIndex = 0;
			// Shares the reference, not a copy, so every Variable reads and writes this form's
			// image.
			Variable.Flash = Flash;

			// The dialog, protocol and history helpers report back only through these delegates,
			// which send text to print/println and button and form changes to this form's methods.
			TrDialog.FormSwitch = new FormSwitchHandler(FormSwitch);

			TrDialog.FlashReceived = new Delegate(FlashReceived);
			TrDialog.DisablePCModeOff = new Delegate(DisablePCModeOff);

			Protocol.print = new TextDelegate(print);
			Protocol.println = new TextDelegate(println);
			Protocol.EnableButtons = new Delegate(EnableTransmissionButtons);
			Protocol.FormSwitch = new FormSwitchHandler(FormSwitch);
			Protocol.Owner = this;
			Protocol.EnablePCModeOff = new Delegate(EnablePCModeOff);
			Protocol.DisablePCModeOff = new Delegate(DisablePCModeOff);
			Protocol.FormClose = new Delegate(FormClose);

			History.print = new TextDelegate(print);
			History.println = new TextDelegate(println);
			History.CStringRead = new CStringReadHandler(CStringRead);

			InitializeDefaultCallaviaCellStyle();
			InitializeGrids();
			InitializeVariables();
			InitializeEditor();
			InitializeExpExtraGrid();
			InitializeTukansExtraGrid();
			InitializeGroupsExtraGrid();

			this.Select();

		}

		#endregion

		#region Menu callbacks

		#region File

		private void NewCallaviaItem_Click(object sender, EventArgs e)
		{

			// With an image open the user must confirm; Cancel leaves the current image untouched.
			if (!ExitImmediately)
				if (MessageBox.Show("Plik z pamięcią jest otwarty, czy chcesz stworzyć nowy?", "Edytor pamięci Callavia",
						MessageBoxButtons.OKCancel, MessageBoxIcon.Information) ==
								DialogResult.Cancel)
					return;

			int i = 0;

			// Every byte starts at 255; only the bytes written below differ from it.
			for (i = 0; i < (int)Consts.FlashSize; i ++)
				Flash[i] = 255;

			// INVALID UPLOAD!

			Flash[InvalidUploadOffset] = 1;

			// The date stamp is reset to the creation time, as FlashReceived does after a
			// download.
			this.HistoryDownloadDate.Date = DateTime.Now.ToShortDateString();
			this.HistoryDownloadDate.Time = DateTime.Now.ToShortTimeString();

			byte[] Factory =  {0x78, 0x56, 0x34, 0x12, 0xFF, 0xFF, 0xFF, 0xFF};

			// Eight fixed bytes are copied over the start of the image before the named fields are
			// written.
			Buffer.BlockCopy(Factory, 0, Flash, 0, Factory.Length);

			// BATTERY

			WriteFlash(GetOffset("Battery", "Pojemność", 0), (ushort)0);

			// TELEPHONE LINE

			WriteFlash(GetOffset("TelephoneLine", "Tłumienie", 0), (ushort)7);

			// OUTPUTS

			WriteFlash(GetOffset("Outputs", "Stan", 0), (byte)0);

			// USERS

			WriteFlash(GetOffset("Users", "Nazwa", 0), "Serwis", 17);
			// User records 0 and 1 get names, types, both passwords and partition values, user 1
			// with all 16 bits set; the trailing 17 and 11 are the lengths passed to WriteFlash.
			WriteFlash(GetOffset("Users", "Nazwa", 1), "Admin", 17);
			WriteFlash(GetOffset("Users", "Typ", 0), (byte)0);
			WriteFlash(GetOffset("Users", "Typ", 1), (byte)1);
			WriteFlash(GetOffset("Users", "Pierwsze Hasło", 0), "1234", 11);
			WriteFlash(GetOffset("Users", "Pierwsze Hasło", 1), "5678", 11);
			WriteFlash(GetOffset("Users", "Drugie Hasło", 0), "1234", 11);
			WriteFlash(GetOffset("Users", "Drugie Hasło", 1), "5678", 11);
			WriteFlash(GetOffset("Users", "Partycje", 0), (ushort)0);
			WriteFlash(GetOffset("Users", "Partycje", 1), (ushort)0xFFFF);

			for (i = 0; i < 2; i++)
			{
				// Each user record starts at the Nazwa variable's SectionPtr plus i * SectionSize,
				// and its first three bytes are overwritten here.
				Variable User = Variables[VarToI("Users", "Nazwa")];
				int Record = User.SectionPtr + i * User.SectionSize;
				Flash[Record] = 0; Flash[Record + 1] = 3; Flash[Record + 2] = (byte)i;
				// The first byte sums bytes 1 to SectionSize-1 with byte overflow, so it ends as
				// that sum modulo 256: remaining bytes 3, 1, 255 give 259, stored as 3. It is
				// zeroed first so its old value stays out of the sum.
				for (int j = 1; j < User.SectionSize; j++) Flash[Record] += Flash[Record + j];
			}

			// Runs only after all defaults and checksums are in place, since it opens the image
			// for editing.
			EnableEditor();

			print("Nowa pamięć została wygenerowana\r\n");

		}

		private void OpenCallaviaItem_Click(object sender, EventArgs e)
		{

			// FileName is set twice; callavia.bin, the second value, is the one the dialog shows.
			openFileDialog1.FileName = "callavia";
			openFileDialog1.DefaultExt = "bin";
			openFileDialog1.FilterIndex = 1;
			openFileDialog1.Filter = "Plik binarny (*.bin)|*.bin";
			openFileDialog1.FileName = "callavia.bin";

			// The handler is attached only for this modal ShowDialog call and removed right after,
			// so repeated opens don't stack handlers; removing through a new delegate works
			// because delegates compare by target and method.
			openFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);
			openFileDialog1.ShowDialog();
			openFileDialog1.FileOk -= new System.ComponentModel.CancelEventHandler(this.openFileDialog1_FileOk);

		}

		private void CloseCallaviaItem_Click(object sender, EventArgs e)
		{

			// Same confirmation as for a new image; Cancel returns before anything is wiped.
			if (!ExitImmediately)
				if (MessageBox.Show("Plik z pamięcią jest otwarty, czy chcesz go zamknąć?", "Edytor pamięci Callavia",
						MessageBoxButtons.OKCancel, MessageBoxIcon.Information) ==
								DialogResult.Cancel)
				{

					return;

				}

			// Zeroed in place rather than reallocated, so Variable.Flash still refers to it.
			for (int i = 0; i < Flash.Length; i++)
				Flash[i] = 0;

			SaveCallaviaItem.Enabled = false;
			UploadItem.Enabled = false;
			CloseCallaviaItem.Enabled = false;

			FlashValid = false;

			TVSplit.Visible = false;
			TV.Visible = false;

			ExitImmediately = true;

		}

		private void SaveCallaviaItem_Click(object sender, EventArgs e)
		{

			// The FileOk handler is attached and removed around ShowDialog the same way as for
			// opening.
			saveFileDialog1.AddExtension = true;
			saveFileDialog1.FileName = "callavia";
			saveFileDialog1.DefaultExt = "bin";
			saveFileDialog1.FilterIndex = 1;
			saveFileDialog1.Filter = "Plik binarny (*.bin)|*.bin";

			saveFileDialog1.FileOk += new System.ComponentModel.CancelEventHandler(this.saveFileDialog1_FileOk);

			saveFileDialog1.ShowDialog();

			saveFileDialog1.FileOk -= new System.ComponentModel.CancelEventHandler(this.saveFileDialog1_FileOk);

		}

		private void ExitItem_Click(object sender, EventArgs e)
		{

			Close();

		}

		#endregion

		#region Port

		public void OpenPort()
		{

			// A true result from Protocol.OpenPort counts as failure, as does an empty name; on
			// success a test command goes out at once through TestItem_Click.
			if (PortName.Length <= 0 || Protocol.OpenPort(PortName))
				print("Port " + PortName + " nie może być otwarty.\r\n");
			else
			{

				print("Port " + PortName + " otwarty prawidłowo.\r\n");
				PortIsOpened = true;

				TestItem_Click(null, new System.EventArgs());

			}

		}

		public bool isPortOpen()
		{
			return PortIsOpened;
		}

		public void ClosePort()
		{
			Protocol.ClosePort();
			PortIsOpened = false;
		}

		/// <summary>
		/// Puts this form's menu into the open-port state; the wizard window mirrors it through its
		/// own method of the same name.
		/// </summary>
		public void OpenPort_DisableEnableLocalButtons()
		{

			PortNameCombo.Text = PortName;
			OpenPortItem.Visible = false;
			ClosePortItem.Visible = true;
			PortNameCombo.Enabled = false;

			EnableTransmissionButtons();

		}

		public void ClosePort_DisableEnableLocalButtons()
		{

			DisablePCModeOff();

			OpenPortItem.Visible = true;
			ClosePortItem.Visible = false;
			PortNameCombo.Enabled = true;

			// DisableTransmissionButtons turns Stop on, so Stop has to be turned off after it or
			// it would stay enabled with no port.
			DisableTransmissionButtons();
			StopItem.Enabled = false;

		}

		public void OpenPortItem_Click(System.Object sender, System.EventArgs e)
		{

			// The name comes from the combo text, so a typed name is used as well as a listed one;
			// the menus stay unchanged if opening failed.
			PortName = PortNameCombo.Text;
			OpenPort();
			if (!PortIsOpened)
				return;

			OpenPort_DisableEnableLocalButtons();
			// The null-conditional skips the wizard when there is none.
			WizardWindow?.OpenPort_DisableEnableLocalButtons();

		}

		private void ClosePortItem_Click(System.Object sender, System.EventArgs e)
		{

			ClosePort();

			ClosePort_DisableEnableLocalButtons();
			WizardWindow?.ClosePort_DisableEnableLocalButtons();

		}

		#endregion

		#region Commands

		private void TestItem_Click(object sender, EventArgs e)
		{
			// Each command starts the transfer on the protocol side and then disables the transfer
			// buttons; Protocol.EnableButtons calls EnableTransmissionButtons to restore them.
			Protocol.Test();
			DisableTransmissionButtons();
		}

		public void DownloadItem_Click(object sender, EventArgs e)
		{
			Protocol.DownloadFlash();
			DisableTransmissionButtons();
		}

		public void UploadItem_Click(object sender, EventArgs e)
		{

			if (MessageBox.Show("Wysłanie obrazu pamięci do centrali spowoduje usunięcie\r\n" +
								"starych ustawień centrali. Czy jesteś pewien?", "Edytor pamięci Callavia", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
									DialogResult.OK)
			{

				// The current image is copied into Protocol.FlashBuffer before UploadFlash; the
				// Flash array itself is never handed to the protocol.
				Buffer.BlockCopy(Flash, 0, Protocol.FlashBuffer, 0, Flash.Length);

				Protocol.UploadFlash();
				DisableTransmissionButtons();

			}

		}

		private void PCModeOffItem_Click(object sender, EventArgs e)
		{

			// OK passes true to ExitPCMode and Cancel passes false; closing the box also returns
			// Cancel.
			if (MessageBox.Show("Wgrać ustawienia na urządzenia peryferyjne po wysłaniu obrazu?", "Edytor pamięci Callavia", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
								DialogResult.OK)
			{
				Protocol.ExitPCMode(true);
			}
			else
				Protocol.ExitPCMode(false);

		}

		public void ExpScanItem_Click(object sender, EventArgs e)
		{

			// OK asks for automatic PC mode and enables the PC-mode-off item; Cancel asks for none
			// and disables it.
			if (MessageBox.Show("Czy centrala ma automatycznie wejść w tryb komunikacji z PC po wyszukaniu kart rozszerzeń?", "Edytor pamięci Callavia", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning) ==
								DialogResult.OK)
			{
				Protocol.ExpScanMode(true);
				EnablePCModeOff();
			}
			else
			{
				Protocol.ExpScanMode(false);
				DisablePCModeOff();
			}

		}

		private void StopItem_Click(object sender, EventArgs e)
		{

			// Buttons come back before the protocol is told to end the transmission.
			EnableTransmissionButtons();
			Protocol.EndOfTransmission();

		}

		#endregion

		#region Help

		private void HelpItem_Click(object sender, EventArgs e)
		{

			// A relative path, so File.Exists checks it against the current working directory.
			string path = "Pomoc Edytora Systemu Callavia.pdf";

			if (File.Exists(path))
				Process.Start(path);
			else
				MessageBox.Show("Plik pomocy nie został znaleziony, upewnij się, że jest w katalogu z aplikacją.", "Edytor pamięci Callavia",
													System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Stop);

		}

		private void AboutItem_Click(object sender, EventArgs e)
		{

			Help HelpWindow = new Help();

			HelpWindow.VersionLabel.Text = ApplicationVersion;
			HelpWindow.ShowDialog();

		}

		#endregion

		#endregion
		
		#region Functions

		#region Life cycle management

		/// <summary>
		/// Called when a transfer starts: Download, Upload, Test and PC-mode-off are blocked and
		/// only Stop is offered.
		/// </summary>
		private void DisableTransmissionButtons()
		{

			DownloadItem.Enabled = false;
			UploadItem.Enabled = false;
			TestItem.Enabled = false;
			PCModeOffItem.Enabled = false;
			StopItem.Enabled = true;

		}

		private void EnableTransmissionButtons()
		{

			// TextBox serves only as a control owned by the GUI thread; Invoke blocks the caller
			// until the GUI thread has run this method again, and that pass takes the else branch.
			if (TextBox.InvokeRequired)
			{
				// Recursive call in order to make sure that we're running in GUI thread.
				SetEnableCallback _Callback = new SetEnableCallback(EnableTransmissionButtons);
				this.Invoke(_Callback);
			}
			else
			{

				StopItem.Enabled = false;
				DownloadItem.Enabled = true;
				TestItem.Enabled = true;

				// Upload returns only while a valid image is held.
				if (FlashValid)
					UploadItem.Enabled = true;

			}

		}

		private void DisablePCModeOff()
		{

			if (TextBox.InvokeRequired)
			{

				SetEnableCallback _Callback = new SetEnableCallback(DisablePCModeOff);
				this.Invoke(_Callback);

			}
			else
			{
				PCModeOffItem.Enabled = false;
			}

		}

		private void EnablePCModeOff()
		{

			if (TextBox.InvokeRequired)
			{

				SetEnableCallback _Callback = new SetEnableCallback(EnablePCModeOff);
				this.Invoke(_Callback);

			}
			else
			{
				PCModeOffItem.Enabled = true;
			}

		}

		private void FlashReceived()
		{

			// Same GUI-thread check as the button helpers, but using the form's own
			// InvokeRequired.
			if (this.InvokeRequired)
			{

				Delegate _Callback = new Delegate(FlashReceived);
				this.Invoke(_Callback);

			}
			else
			{

				// The downloaded image replaces the working one in place; the marker at
				// InvalidUploadOffset is then set to 1, as in a newly generated image.
				Buffer.BlockCopy(Protocol.FlashBuffer, 0, Flash, 0, Flash.Length);
				Flash[InvalidUploadOffset] = 1;

				this.HistoryDownloadDate.Date = DateTime.Now.ToShortDateString();
				this.HistoryDownloadDate.Time = DateTime.Now.ToShortTimeString();

				print("PC: Flash pobrany w całości, można go zapisać lub modyfikować i wysłać. \r\n");

				// The version is read as a C string from the protocol's version buffer, at most
				// one packet of data long.
				CallaviaVersion = CStringRead(Protocol.CallaviaVersionBuffer, 0, (int)Consts.PacketDataSize);

				println("Pobrałeś ustawienia z centrali o wersji:");
				println(CallaviaVersion);

				EnableEditor();

			}

		}

		/// <summary>
		/// Limits BinaryFormatter to HistoryDownloadDate: any other type name in the file throws
		/// SerializationException, which the load handler's catch turns into an error message.
		/// </summary>
		private sealed class HistoryDownloadDateBinder : SerializationBinder
		{

			public override Type BindToType(string assemblyName, string typeName)
			{

				if (typeName == typeof(HistoryDownloadDate).FullName)
					return typeof(HistoryDownloadDate);

				throw new SerializationException("Nieoczekiwany typ danych w pliku: " + typeName);

			}

		}

		private void openFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e)
		{

			FileStream FileHandle = new FileStream(openFileDialog1.FileName, FileMode.Open);

			// Files shorter than the image are rejected before any read, so such a file never
			// overwrites Flash.
			if (FileHandle.Length < (int)Consts.FlashSize)
			{

				println("Plik ma nieprawidłowy rozmiar");

				FileHandle.Close();

				return;

			}

			BinaryReader Reader = new BinaryReader(FileHandle);
			BinaryFormatter Formatter = new BinaryFormatter();
			Formatter.Binder = new HistoryDownloadDateBinder();

			try
			{

				// The first Flash.Length bytes fill the image and the serialized date must follow
				// in the same stream; if deserialization throws, Flash already holds the file's
				// bytes and only the error message is printed.
				Reader.Read(Flash, 0, Flash.Length);
				HistoryDownloadDate = (HistoryDownloadDate)Formatter.Deserialize(FileHandle);

				print("PC: Callavia prawidłowo odczytane. \r\n");
				
			}

			catch
			{
				print("PC: Błąd podczas odczytu z pliku. \r\n");

			}

			finally
			{

				Reader.Close();
				FileHandle.Close();

			}

			// Runs after the finally block whether the read succeeded or not.
			EnableEditor();

		}

		#endregion

		#region Logic

		private void LogicEnter(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{

			DataGridView CurrentGrid = (DataGridView)sender;

			// Only Col{n} columns past the first two open a panel; any other cell hides the side
			// panel.
			if (CurrentGrid.Columns[e.ColumnIndex].Name.Substring(0, 3) != "Col" ||
				e.ColumnIndex == 0 ||
				e.ColumnIndex == 1)
			{

				DGVSplit.Panel2.Hide();
				return;

			}

			bool TmpShow = OffsetValueShow;
			OffsetValueShow = false;

			// The digits after Col index Variables, so column Col12 maps to Variables[12].
			int v = Int32.Parse(CurrentGrid.Columns[e.ColumnIndex].Name.Substring(3));

            Variable vv = Variables[v];

			unitlogic = e.RowIndex;

			if (Variables[v].Name == "Warunki")
			{

				LogicExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex,e.RowIndex];
				Cell.LogicExtraParentCell = LogicExtraParentCell;

				// Row r's record starts at SectionPtr + r * SectionSize: with SectionPtr 0x1000
				// and size 0x40, row 2 starts at 0x1080.
				PopulateFlowSection(LogicConditions, vv.SectionPtr + unitlogic * vv.SectionSize);
				ShowOnlyThisPanel(ExtraPanels, "LogicConditions");
				ShowExtraTab(null, EventArgs.Empty);

			}
			else
				if (Variables[v].Name == "Akcje")
				{

					LogicExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex,e.RowIndex];
					Cell.LogicExtraParentCell = LogicExtraParentCell;

					PopulateFlowSection(LogicActions, vv.SectionPtr + unitlogic * vv.SectionSize);
					ShowOnlyThisPanel(ExtraPanels, "LogicActions");
					ShowExtraTab(null, EventArgs.Empty);

				}
				else
					if (Variables[v].Name == "Tryb")
					{

						LogicExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex,e.RowIndex];
						
						// Mode uses a single-field editor; the parent cell is set here but, unlike
						// conditions and actions, not copied into Cell.
						PopulateField(LogicModeField);
						ShowOnlyThisPanel(ExtraPanels, "LogicMode");
						ShowExtraTab(null, EventArgs.Empty);

					}
					else
						if (Variables[v].Name == "Czas")
						{

							LogicExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex,e.RowIndex];

									PopulateField(LogicTimeField);
									ShowOnlyThisPanel(ExtraPanels, "LogicTime");
								ShowExtraTab(null, EventArgs.Empty);

						}
						else
							if (Variables[v].Name == "Tablica Prawdy")
							{

						LogicExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex,e.RowIndex];

						PopulateField(LogicTruthTableField);

						// The counts are parsed from this row's Warunki and Akcje cells in the
						// same grid, which must hold integers.
						int condition = VarToI("Logic", "Warunki");
						int action = VarToI("Logic", "Akcje");

						int conditions = int.Parse(CurrentGrid["Col" + condition.ToString(), unitlogic].Value.ToString());
						int actions = int.Parse(CurrentGrid["Col" + action.ToString(), unitlogic].Value.ToString());

						FlowLayoutPanel TruthTableFlowLayout = (FlowLayoutPanel)FindExtraPanel("LogicTruthTable").Controls[0];

						DataGridView ExpTT = (DataGridView)TruthTableFlowLayout.Controls[0];
						DataGridView TukansTT = (DataGridView)TruthTableFlowLayout.Controls[1];

						int j = 0;

						// Conditions fill from the rightmost column, so 3 conditions show the last
						// three ExpTT columns; actions fill from the left.
						for (j = 0; j < ExpTT.Columns.Count; j ++)
							if (j < conditions)
								ExpTT.Columns[ExpTT.Columns.Count - 1 - j].Visible = true;
							else
								ExpTT.Columns[ExpTT.Columns.Count - 1 - j].Visible = false;

						for (j = 0; j < TukansTT.Columns.Count; j ++)
							if (j < actions)
								TukansTT.Columns[j].Visible = true;
							else
								TukansTT.Columns[j].Visible = false;

						// One row per combination of conditions: 3 conditions show rows 0 to 7 in
						// both grids, so each grid needs at least 2^conditions rows.
						for (j = 0; j < ExpTT.Rows.Count; j ++)
							if (j < Math.Pow(2, conditions))
							{
								
								ExpTT.Rows[j].Visible = true;
								TukansTT.Rows[j].Visible = true;

							}
							else
							{
								
								ExpTT.Rows[j].Visible = false;
								TukansTT.Rows[j].Visible = false;

							}

						int w = ExpTT.Columns[0].Width;

						// One column width per item plus 3, never less than 2 columns for
						// conditions or 3 for actions: with w 20 and 4 conditions ExpTT is max(43,
						// 83) = 83.
						ExpTT.Width = Math.Max(w * 2 + 3, (w * conditions) + 3);
						TukansTT.Width = Math.Max(w * 3 + 3, (w * actions) + 3);

						int h = ExpTT.Rows[0].Height;

						// Both heights follow the condition count because the grids show matching
						// rows: 3 conditions and row height 22 give the header height plus 2 plus
						// 176.
						ExpTT.Height = ExpTT.ColumnHeadersHeight + 2 + h * (int)Math.Pow(2, conditions);
						TukansTT.Height = TukansTT.ColumnHeadersHeight + 2 + h * (int)Math.Pow(2, conditions);

						((DataGridView)ExpTT.Controls[ExpTT.Controls.Count - 1]).Width = ExpTT.Width - 2;
						((DataGridView)ExpTT.Controls[ExpTT.Controls.Count - 1]).Columns[0].Width = ExpTT.Width - 3;

						((DataGridView)TukansTT.Controls[TukansTT.Controls.Count - 1]).Width = TukansTT.Width - 2;
						((DataGridView)TukansTT.Controls[TukansTT.Controls.Count - 1]).Columns[0].Width = TukansTT.Width - 3;

						
						ShowOnlyThisPanel(ExtraPanels, "LogicTruthTable");
						ShowExtraTab(null, EventArgs.Empty);

					}
					else
					{
						DGVSplit.Panel2.Hide();
					}

			OffsetValueShow = TmpShow;

		}

		#endregion

		#region TUKANs

		private void TukansIOSettingsEnter(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{

			DataGridView CurrentGrid = (DataGridView)sender;

			if (e.ColumnIndex == 0 || e.ColumnIndex == 1)
			{

				DGVSplit.Panel2.Hide();
				return;

			}

			bool TmpShow = OffsetValueShow;
			OffsetValueShow = false;

			// Only IOsColumn opens a panel, and which one depends on the type chosen in the same
			// row of the Tukans grid.
			if (CurrentGrid.Columns[e.ColumnIndex].Name == "IOsColumn")
			{

				TukansIOsSettingsExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex,e.RowIndex];
				Cell.TukansIOSExtraParentCell = TukansIOsSettingsExtraParentCell;

				DataGridView TukansGrid = FindGrid("Tukans");

				int TukanType = VarToI("Tukans", "Typ");

				string ThisType = TukansGrid["Col" + TukanType.ToString(), e.RowIndex].Value.ToString();

				uint ThisValue = 0;

				// The row's type text is mapped to its value through matching positions in Texts
				// and Values; text with no match leaves 0.
				for (int i = 0; i < Variables[TukanType].Texts.Count; i++)
					if (Variables[TukanType].Texts[i] == ThisType)
					{
						ThisValue = Variables[TukanType].Values[i];
						break;
					}

				// A value of 0 shows no panel and also leaves the side panel as it was, as does a
				// type missing from TukansIOsSettings.
				if (ThisValue != 0)
				{

					FlowSection fs;

					if (TukansIOsSettings.TryGetValue((int)ThisValue, out fs))
					{

						// Each TUKAN row's I/O settings take 0x100 bytes starting at 0x00022B00,
						// so row 2 reads from 0x00022D00.
						PopulateFlowSection(fs, 0x00022B00 + e.RowIndex * 0x100);
						ShowOnlyThisPanel(ExtraPanels, fs.Name);
						ShowExtraTab(null, EventArgs.Empty);

					}

				}

			}
			else
			{
				DGVSplit.Panel2.Hide();
			}

			OffsetValueShow = TmpShow;

		}

		#endregion

		#region Complex State

		private void ComplexStateEnter(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{

			DataGridView CurrentGrid = (DataGridView)sender;

			if (CurrentGrid.Columns[e.ColumnIndex].Name.Substring(0, 3) != "Col" ||
				e.ColumnIndex == 0 ||
				e.ColumnIndex == 1)
			{

				DGVSplit.Panel2.Hide();
				return;

			}

			bool TmpShow = OffsetValueShow;
			OffsetValueShow = false;

			int v = Int32.Parse(CurrentGrid.Columns[e.ColumnIndex].Name.Substring(3));

			Variable vv = Variables[v];

			unitcomplexstate = e.RowIndex;

			// Only Warunki has a panel here; its record offset follows the same SectionPtr + row *
			// SectionSize rule as the logic grid.
			if (Variables[v].Name == "Warunki")
			{

				ComplexStateExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex, e.RowIndex];
				Cell.ComplexStateExtraParentCell = ComplexStateExtraParentCell;

				PopulateFlowSection(ComplexStateConditions, vv.SectionPtr + unitcomplexstate * vv.SectionSize);
				ShowOnlyThisPanel(ExtraPanels, "ComplexStateConditions");
				ShowExtraTab(null, EventArgs.Empty);

			}
			else
			{
				DGVSplit.Panel2.Hide();
			}

			OffsetValueShow = TmpShow;

		}
		
		#endregion

		#region Sequence

		private void SequenceEnter(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{

			DataGridView CurrentGrid = (DataGridView)sender;

			if (CurrentGrid.Columns[e.ColumnIndex].Name.Substring(0, 3) != "Col" ||
				e.ColumnIndex == 0 ||
				e.ColumnIndex == 1)
			{

				DGVSplit.Panel2.Hide();
				return;

			}

			bool TmpShow = OffsetValueShow;
			OffsetValueShow = false;

			int v = Int32.Parse(CurrentGrid.Columns[e.ColumnIndex].Name.Substring(3));

			Variable vv = Variables[v];

			unitsequence = e.RowIndex;

			if (Variables[v].Name == "Akcje")
			{

				// Oczekiwanie must sit directly right of Akcje; whichever of the two is entered,
				// both parent cells are set and copied into Cell.
				SequenceActionsExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex,e.RowIndex];
				Cell.SequenceActionsExtraParentCell = SequenceActionsExtraParentCell;

				SequenceTimesExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex + 1,e.RowIndex];
				Cell.SequenceTimesExtraParentCell = SequenceTimesExtraParentCell;

				PopulateFlowSection(SequenceActions, vv.SectionPtr + unitsequence * vv.SectionSize);
				ShowOnlyThisPanel(ExtraPanels, "SequenceActions");
				ShowExtraTab(null, EventArgs.Empty);

			}
			else
				if (Variables[v].Name == "Oczekiwanie")
				{

					SequenceActionsExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex - 1,e.RowIndex];
					Cell.SequenceActionsExtraParentCell = SequenceActionsExtraParentCell;

					SequenceTimesExtraParentCell = (DataGridViewTextBoxCell)CurrentGrid[e.ColumnIndex,e.RowIndex];
					Cell.SequenceTimesExtraParentCell = SequenceTimesExtraParentCell;

					PopulateFlowSection(SequenceTimes, vv.SectionPtr + unitsequence * vv.SectionSize);
					ShowOnlyThisPanel(ExtraPanels, "SequenceTimes");
					ShowExtraTab(null, EventArgs.Empty);

				}
				else
				{
					DGVSplit.Panel2.Hide();
				}

			OffsetValueShow = TmpShow;

		}

		#endregion

		#region Schedule

		private void ScheduleEnter(System.Object sender, System.Windows.Forms.DataGridViewCellEventArgs e)
		{

			// Every Schedule row is hidden, then only the row with the entered grid's row index is
			// shown, so Schedule needs at least as many rows as that grid.
			for (int i = 0; i < Schedule.Rows.Count; i ++)
				if (Schedule.Rows[i].Visible)
					Schedule.Rows[i].Visible = false;
			
			Schedule.Rows[e.RowIndex].Visible = true;

		}

		#endregion

		#endregion

    }

}
