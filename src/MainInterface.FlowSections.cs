/*
 * Part of the main form that saves the flash image and history to disk, writes log text from any
 * thread, handles closing while PC communication mode is active, and builds the editable "flow
 * sections" over the Flash byte array from XML definitions. InitializeFlowSection or
 * InitializeStaticFlowSection reads a section node, creates one row per unit holding a number
 * label and a function combo, and collects one Variable list per function item through
 * AddFunctionArgs. PopulateFlowSection later moves the section to its final address and rebuilds
 * each row's argument cells through RearrangeRow, which picks the Variable list by the combo's
 * selected index. Section.Rows, Section.Cells and Section.Vars are index-aligned lists, so rows,
 * cells and function definitions must be added in matching order. InitializeCell hands Cell this
 * form's helpers and shared tables, including Flash and Variables.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Timers;
using System.Windows.Forms;
using System.Xml;
using System.Text.RegularExpressions;
using Microsoft.Win32;

namespace WindowsApplication1
{
	public partial class MainInterface: System.Windows.Forms.Form {

		#region File methods
		/// <summary>
		/// Writes the raw Flash bytes and then serializes HistoryDownloadDate with BinaryFormatter
		/// onto the same stream. BinaryWriter.Write(byte[]) writes no length prefix, so a reader
		/// must already know the flash size, read that many bytes, and only then deserialize the
		/// date.
		/// </summary>
		private void saveFileDialog1_FileOk(object sender, System.ComponentModel.CancelEventArgs e) {
			// FileMode.Create truncates an existing file; this runs outside the try, so a failure
			// to open the file is not reported through print.
			System.IO.FileStream SaveFileStream = new System.IO.FileStream(saveFileDialog1.FileName, System.IO.FileMode.Create);
			System.IO.BinaryWriter SaveFileWriter = new System.IO.BinaryWriter(SaveFileStream);
			System.Runtime.Serialization.Formatters.Binary.BinaryFormatter BF = new System.Runtime.Serialization.Formatters.Binary.BinaryFormatter();

			try {
				SaveFileWriter.Write(Flash);
				BF.Serialize(SaveFileStream, HistoryDownloadDate);
				print("PC: Callavia prawidłowo zapisane. \r\n");
			}
			catch {
				print("PC: Błąd podczas zapisu pliku. \r\n");
			}
			finally {
				SaveFileWriter.Close();
				SaveFileStream.Close();
			}

		}
		#endregion

		#region History File methods
		/// <summary>
		/// Picks the save format from the text after the last dot: "log.rtf" gives "rtf" and
		/// RichText. The match is case-sensitive, so "LOG.TXT" reaches the default branch, and a
		/// name with no dot makes LastIndexOf return -1 and Substring(0) return the whole name;
		/// both throw and are reported as a save error.
		/// </summary>
		private void saveFileDialog1_History(object sender, System.ComponentModel.CancelEventArgs e) {
			// The file is created before the extension is checked, so a rejected extension still
			// leaves an empty file behind.
			System.IO.FileStream SaveFileStream = new System.IO.FileStream(saveFileDialog1.FileName, System.IO.FileMode.Create);
			try {

				int Ext = saveFileDialog1.FileName.LastIndexOf('.');
				string Extension = saveFileDialog1.FileName.Substring(Ext + 1);
				switch (Extension) {
					case "txt":
						HistoryTextBox.SaveFile(SaveFileStream, RichTextBoxStreamType.PlainText);
						break;
					case "rtf":
						HistoryTextBox.SaveFile(SaveFileStream, RichTextBoxStreamType.RichText);
						break;
					default:
					throw new Exception();
				}
				
				print("PC: Historia prawidłowo zapisana. \r\n");
			}
			catch {
				print("PC: Błąd podczas zapisu historii. \r\n");
			}
			finally {
				SaveFileStream.Close();
			}
		}
		#endregion

		#region Output routines
		/// <summary>
		/// When called off the UI thread, it re-invokes itself through SetTextCallback on the
		/// form's thread; Invoke blocks until the text has been appended, and on that second call
		/// InvokeRequired is false.
		/// </summary>
		public void print(string text) {
			if (this.TextBox.InvokeRequired) {
				SetTextCallback d = new SetTextCallback(print);
				this.Invoke(d, new object[] { text });
			}
			else {
				TextBox.AppendText(text);
			}
		}

		/// <summary>
		/// Same thread marshalling as print, with CRLF appended to the text.
		/// </summary>
		private void println(string text) {
			if (this.TextBox.InvokeRequired) {
				SetTextCallback d = new SetTextCallback(println);
				this.Invoke(d, new object[] { text });
			}
			else {
				TextBox.AppendText(text + "\r\n");
			}
		}

		/// <summary>
		/// Logs size bytes of Flash starting at offset, but only while OffsetValueShow is set.
		/// Offset 16 with bytes 0x0A and 0xFF prints "Offset: 16 Value: 0x 0A FF": the offset is
		/// decimal and each byte is two uppercase hex digits.
		/// </summary>
		private void printhex(int offset, int size) {
			if (OffsetValueShow) {
				string Value = "0x";
				for (int i = 0; i < size; i++)
					Value = Value + " " + Flash[offset + i].ToString("X").PadLeft(2, '0');
				print("Offset: " + offset.ToString() + " Value: " + Value + "\r\n");
			}
		}

		private void FlashEditor_Load(object sender, EventArgs e) {
			this.Icon = GlobalResources.Callavia;
		}

		/// <summary>
		/// The first prompt is skipped when ExitImmediately or Protocol.FormClosing is set;
		/// answering No cancels the close.
		/// </summary>
		private void FlashEditorClosing(object sender, System.Windows.Forms.FormClosingEventArgs e) {
			if (!ExitImmediately && !Protocol.FormClosing) {
				if (System.Windows.Forms.MessageBox.Show("Plik z pamięcią jest otwarty, czy chcesz wyjść?",
													 "Edytor pamięci Callavia", MessageBoxButtons.YesNo, MessageBoxIcon.Warning)
					== DialogResult.No) {
					e.Cancel = true;
					return;
				}
			}

			// While PC mode is on and the user agrees to leave it, both answers to the second
			// prompt set Protocol.FormClosing, cancel this close and leave closing to ExitPCMode.
			// If the close comes again with FormClosing set, both prompts are skipped and the else
			// branch calls ClosePort. Answering No to leaving PC mode lets the close continue with
			// no Protocol call.
			if (PCModeOffItem.Enabled && !Protocol.FormClosing) {
				//port is open, PC mode is on
				DialogResult d = System.Windows.Forms.MessageBox.Show("Czy chcesz spowodować wyjście centrali z trybu komunikacji z PC?",
											   "Edytor pamięci Callavia", MessageBoxButtons.YesNo, MessageBoxIcon.Information);
				if (d == DialogResult.Yes) {
					// The OK or Cancel answer becomes ExitPCMode's boolean argument.
					DialogResult x = System.Windows.Forms.MessageBox.Show("Wgrać ustawienia na urządzenia peryferyjne po wysłaniu obrazu?",
															 "Edytor pamięci Callavia", MessageBoxButtons.OKCancel, MessageBoxIcon.Warning);
					if (x == DialogResult.OK) {
						Protocol.FormClosing = true; //pozwala uniknac rekursji
						e.Cancel = true;
						//close port and exit at that routine
						Protocol.ExitPCMode(true);
					}
					else {
						Protocol.FormClosing = true;
						e.Cancel = true;
						//close port and exit at that routine
						Protocol.ExitPCMode(false);
					}
				}
			}
			else {
				Protocol.ClosePort();
			}
		}

		private void SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e) {
			System.Windows.Forms.SplitContainer split = (System.Windows.Forms.SplitContainer)sender;
			// Invalidate forces the split container to repaint after its splitter moves.
			split.Invalidate();
		}

		private void ClearBtn_Click(object sender, EventArgs e) {
			TextBox.Clear();
		}

		private void HexViewCheckBox_CheckedChanged(object sender, EventArgs e) {
			// OffsetValueShow is the flag that gates printhex output.
			if (HexViewCheckBox.Checked) OffsetValueShow = true;
			else OffsetValueShow = false;
		}

		//remove ugly dotted line
		private void menuStrip1_MenuActivate(object sender, EventArgs e) {
			ClearBtn.Focus();
		}
		#endregion

		#region Program-UI interaction
		/// <summary>
		/// Enables or disables the whole form, marshalled to the UI thread the same way print is.
		/// </summary>
		private void FormSwitch(bool Enable) {
			if (this.InvokeRequired) {
				FormSwitchHandler d = new FormSwitchHandler(FormSwitch);
				this.Invoke(d, new object[] { Enable });
			}
			else {
				if (Enable) this.Enabled = true;
				else this.Enabled = false;
			}
		}

		/// <summary>
		/// Marshals Close to the UI thread; closing raises FormClosing, so FlashEditorClosing and
		/// its prompts still run.
		/// </summary>
		private void FormClose() {
			if (this.InvokeRequired) {
				Delegate d = new Delegate(FormClose);
				this.Invoke(d, new object[] { });
			}
			else {
				this.Close();
			}
		}

		private void ConnectionWizard_Click(object sender, EventArgs e) {
			// A new wizard replaces WizardWindow on each click and is shown modally.
			WizardWindow = new ConnectionWizard();
			WizardWindow.ShowDialog();
		}
		#endregion

		#region XML Cells initialization
		/// <summary>
		/// Assigns members on the Cell type itself, so every Cell shares these delegates and
		/// tables. Flash and Variables are passed as references: if this form later assigns a new
		/// array or list to those fields, Cell keeps the old one until this runs again.
		/// </summary>
		private void InitializeCell() {
			Cell.print = new TextDelegate(print);
			Cell.println = new TextDelegate(println);
			Cell.printhex = new PrintHexHandler(printhex);
			Cell.ToInt = new IntHandler(ToInt);
			Cell.CStringRead = new CStringReadHandler(CStringRead);
			Cell.RearrangeRow = new RearrangeRowHandler(RearrangeRow);
			Cell.VarToI = new VarToIHandler(VarToI);
			Cell.GetExpanderTypeFromGroup = new GetExpanderTypeFromGroupHandler(GetExpanderTypeFromGroup);
			Cell.Variables = Variables;
			Cell.Flash = Flash;
			Cell.UpdateFromDataGridViewCell = new UpdateFromDataGridViewCellHandler(UpdateFromDataGridViewCell);
			Cell.ExpStates4ConditionsTexts = ExpStates4ConditionsTexts;
			Cell.ExpStates4ActionsTexts = ExpStates4ActionsTexts;
			Cell.ExpStates4ConditionsValues = ExpStates4ConditionsValues;
			Cell.ExpStates4ActionsValues = ExpStates4ActionsValues;
			Cell.TukansStates4ConditionsTexts = TukansStates4ConditionsTexts;
			Cell.TukansStates4ConditionsValues = TukansStates4ConditionsValues;
			Cell.TukansStates4ActionsTexts = TukansStates4ActionsTexts;
			Cell.TukansStates4ActionsValues = TukansStates4ActionsValues;
			Cell.StringToByte = new StringToByteHandler(StringToByte);
			MyFlowLayoutPanel.print = new TextDelegate(print);
			MyFlowLayoutPanel.println = new TextDelegate(println);
		}
		#endregion

		#region Flash map build
		/// <summary>
		/// Reads a section's layout from its XML node: Ptr is its start in Flash, Size is the byte
		/// length of one row, and ClearOffset/ClearSize give the bytes RearrangeRow resets. Ptr is
		/// also kept as InitialPtr because PopulateFlowSection moves Ptr and recomputes it from
		/// InitialPtr. Invisible and Static are presence markers; their text is ignored.
		/// </summary>
		void InitializeFlowSection(FlowSection Section, XmlNode Node) {

			Section.Name = Node.LocalName;
			Section.Ptr = ToInt(Node["Ptr"].InnerText);
			Section.Size = ToInt(Node["Size"].InnerText);

			Section.InitialPtr = ToInt(Node["Ptr"].InnerText);
			Section.ClearOffset = ToInt(Node["Function"]["ClearOffset"].InnerText);
			Section.ClearSize = ToInt(Node["Function"]["ClearSize"].InnerText);
			if (Node["Function"]["Invisible"] != null) {
				Section.Visibility = false;
			}
			if (Node["Function"]["Static"] != null) {
				Section.Static = true;
			}

			// For Remote, DataOffset is stored so RearrangeRow can write the chosen function's
			// data size into each row.
			if (Section.Name == "Remote") RemoteDataOffset = ToInt(Node["Function"]["DataOffset"].InnerText);
			InitializeFlowPanel(Section.Panel);
			// For TukansIOsSettings, it scans "Function", "Function1", "Function2"… up to Units
			// for the first node whose id is 21. It creates one row per item of that node rather
			// than one per unit, adds an argument list per item, and stops. InitializeFlowRow
			// still reads its combo definition from the unsuffixed "Function" node.
			if (Section.Name == "TukansIOsSettings") {
				// Diagnostic output; the index check keeps the lookup inside TukansSettings.Cells.
				if (unittukansios >= 0 && unittukansios < TukansSettings.Cells.Count) println("Value = " + TukansSettings.Cells[unittukansios][3]);
				println("InitializeFlowSection for TukansIOsSettigsLights");
				for (int g = 0; g < ToInt(Node["Units"].InnerText); g++) {
					string III = "";
					if (g > 0) III += g;
					if (ToInt(Node["Function" + III]["id"].InnerText) == 21) {
						for (int i = 0; i < Node["Function" + III]["Items"].ChildNodes.Count; i++)
							InitializeFlowRow(Section, i, Node);
						for (int i = 0; i < Node["Function" + III]["Items"].ChildNodes.Count; i++) {
							AddFunctionArgs(Section, Node["Function" + III]["Items"].ChildNodes[i]["Args"]);
						}
						break;
					}
				}
			}
			else {
				// One row per unit, then one Variable list per function item, so Section.Vars[k]
				// describes combo item k. For Remote, each item's DataSize is added to
				// RemoteFunctionSizes at the same index k.
				for (int i = 0; i < ToInt(Node["Units"].InnerText); i++)
					InitializeFlowRow(Section, i, Node); //tworzone gotowe wiersze z komorkami 
				for (int i = 0; i < Node["Function"]["Items"].ChildNodes.Count; i++) {
					AddFunctionArgs(Section, Node["Function"]["Items"].ChildNodes[i]["Args"]);
					if (Section.Name == "Remote") RemoteFunctionSizes.Add(ToInt(Node["Function"]["Items"].ChildNodes[i]["DataSize"].InnerText));
				}
			}
		}

		/// <summary>
		/// Same header parsing as InitializeFlowSection, but Units is stored on the section and
		/// drives the row count, with no Remote or TukansIOsSettings handling.
		/// </summary>
		void InitializeStaticFlowSection(FlowSection Section, System.Xml.XmlNode Node) {
			Section.Name = Node.LocalName;
			Section.Ptr = ToInt(Node["Ptr"].InnerText);
			Section.Units = ToInt(Node["Units"].InnerText);
			Section.Size = ToInt(Node["Size"].InnerText);

			Section.InitialPtr = ToInt(Node["Ptr"].InnerText);
			Section.ClearOffset = ToInt(Node["Function"]["ClearOffset"].InnerText);
			Section.ClearSize = ToInt(Node["Function"]["ClearSize"].InnerText);
			if (Node["Function"]["Invisible"] != null) {
				Section.Visibility = false;
			}
			if (Node["Function"]["Static"] != null) {
				Section.Static = true;
			}

			InitializeFlowPanel(Section.Panel);
			for (int i = 0; i < Section.Units; i++)
				InitializeFlowRow(Section, i, Node);
			for (int i = 0; i < Node["Function"]["Items"].ChildNodes.Count; i++) {
				AddFunctionArgs(Section, Node["Function"]["Items"].ChildNodes[i]["Args"]);
			}
		}

		/// <summary>
		/// Stacks rows top-down without wrapping, so each row keeps its own width and the panel
		/// scrolls when rows are wider or taller than it.
		/// </summary>
		private void InitializeFlowPanel(System.Windows.Forms.FlowLayoutPanel FlowPanel) {
			FlowPanel.Dock = System.Windows.Forms.DockStyle.Fill;
			FlowPanel.BorderStyle = System.Windows.Forms.BorderStyle.Fixed3D;
			FlowPanel.AutoScroll = true;
			FlowPanel.Scroll += new System.Windows.Forms.ScrollEventHandler(FlowPanel_Scroll);
			FlowPanel.FlowDirection = System.Windows.Forms.FlowDirection.TopDown;
			FlowPanel.WrapContents = false;
			FlowPanel.BackColor = System.Drawing.SystemColors.AppWorkspace;
		}

		/// <summary>
		/// Keeps the latest vertical position in VerticalScrollValue and applies each new scroll
		/// value to the panel directly.
		/// </summary>
		private void FlowPanel_Scroll(object sender, System.Windows.Forms.ScrollEventArgs e) {
			System.Windows.Forms.FlowLayoutPanel current = (System.Windows.Forms.FlowLayoutPanel)sender;

			if (e.ScrollOrientation == System.Windows.Forms.ScrollOrientation.VerticalScroll) {
				VerticalScrollValue = e.NewValue;
				current.VerticalScroll.Value = e.NewValue;
			}
			else if (e.ScrollOrientation == System.Windows.Forms.ScrollOrientation.HorizontalScroll)
				current.HorizontalScroll.Value = e.NewValue;
		}

		/// <summary>
		/// Adds one row to both Section.Rows and Section.Cells in the same call, which keeps
		/// Rows[i] and Cells[i] pointing at the same row. The row starts at width 0 and grows by
		/// each child's width, because wrapping is off.
		/// </summary>
		void InitializeFlowRow(FlowSection Section, int RowNumber, XmlNode Node) {
			My2FlowLayoutPanel Row = new My2FlowLayoutPanel();
			Row.Margin = new System.Windows.Forms.Padding(0);
			Row.Height = 36;
			Row.WrapContents = false;
			Row.Width = 0;
			Section.Panel.Controls.Add(Row);
			Section.Rows.Add(Row); //Rows[iRow][iColumn]

			System.Windows.Forms.Panel RowLabelPanel = new System.Windows.Forms.Panel();
			RowLabelPanel.Margin = new Padding(0);
			RowLabelPanel.BorderStyle = BorderStyle.FixedSingle;
			RowLabelPanel.Height = 36;
			RowLabelPanel.Width = 30;

			RowLabelPanel.BackColor = SystemColors.Control;

			System.Windows.Forms.Label RowLabel = new System.Windows.Forms.Label();
			Font f = RowLabel.Font;
			// The row number label uses a font 1.2 times the default size.
			RowLabel.Font = new Font(f.FontFamily, f.Size * 1.2f);
			RowLabel.Text = (RowNumber + 1).ToString();
			RowLabel.TextAlign = ContentAlignment.MiddleCenter;
			RowLabel.Dock = DockStyle.Fill;
			RowLabelPanel.Controls.Add(RowLabel);

			Row.Controls.Add(RowLabelPanel);
			Row.Width += RowLabelPanel.Width;

			if (Section.Name == "Remote") {
				RowLabel.Text = RowNumber.ToString(); //remote row first field ('empty cell') is numbered 0...
				if (RowNumber == 0) Row.Visible = false; //Remote row 0 should be hidden.
			}

			//combo is always assumed to be first variable everyhwere
			int offset = Section.Ptr + RowNumber * Section.Size + ToInt(Node["Function"]["Offset"].InnerText);
			int size = ToInt(Node["Function"]["Size"].InnerText);
			string text = Node["Function"]["Text"].InnerText;
			// RearrangeRow uses this combo's SelectedIndex as the index into Section.Vars, so the
			// items here must keep the order in which AddFunctionArgs added the argument lists.
			Cell cmb = new Cell(Section, "Function", "combo", offset, size, false, RowNumber, text);
			cmb.FillCombo(Node["Function"]["Items"]);
			AddToRow(Row, cmb);
			List<Cell> list = new List<Cell>();
			list.Add(cmb);
			Section.Cells.Add(list); //first cell of the row is the Function combo

		}

		/// <summary>
		/// Moves the section to InitialPtr + MasterSectionRowOffset and shifts only each row's
		/// combo cell, because argument cells are rebuilt from the new Ptr. Example: InitialPtr
		/// 200, current Ptr 260 and master offset 40 give Offset -20, so every combo offset drops
		/// by 20 and Ptr becomes 240. A null Name marks a section that was never initialized.
		/// </summary>
		private void PopulateFlowSection(FlowSection Section, int MasterSectionRowOffset) {
			int Offset = 0;
			if (Section.Name == null) return;

			Offset = Section.InitialPtr + MasterSectionRowOffset - Section.Ptr; //difference between the new and the old pointer

			for (int i = 0; i < Section.Cells.Count; i++) {
				Section.Cells[i][0].Offset += Offset; //Offset update as calculated difference
			}
			Section.Ptr = Section.InitialPtr + MasterSectionRowOffset;



			// The section's row count is stored in the matching ExtraParentCell's Value.
			if (Section.Name == "LogicConditions" || Section.Name == "LogicActions")
				LogicExtraParentCell.Value = Section.Cells.Count;
			if (Section.Name == "SequenceActions") {
				SequenceActionsExtraParentCell.Value = Section.Cells.Count;
				SequenceTimesExtraParentCell.Value = Section.Cells.Count;
			}
			// Rows at or beyond SequenceTimesExtraParentCell's value get their function byte set
			// to 0xFF, and lower rows holding 0xFF are set to 1. With value 3 and five rows, rows
			// 3 and 4 become 0xFF. In this method that value is set only by the SequenceActions
			// branch, so populating SequenceActions first makes the two counts agree.
			if (Section.Name == "SequenceTimes") {
				println("PopulateFlowSection: SequenceTimes");
				for (int i = 0; i < Section.Cells.Count; i++) {
					if (i >= ToInt(SequenceTimesExtraParentCell.Value.ToString()))
						Flash[Section.Cells[i][0].Offset] = 0xFF;
					else {
						if (Flash[Section.Cells[i][0].Offset] == 0xFF) Flash[Section.Cells[i][0].Offset] = 1;
					}
				}
			}
			if (Section.Name == "ComplexStateConditions")
				ComplexStateExtraParentCell.Value = Section.Cells.Count;
			// Matches any section whose name contains "TIO".
			if (Section.Name.Contains("TIO"))
				TukansIOsSettingsExtraParentCell.Value = Section.Cells.Count;


			for (int i = 0; i < Section.Cells.Count; i++) {

				int x = 0;
				FlowLayoutPanel Row = Section.Rows[i];

				// Removes every control after the label and combo, along with its trailing cell,
				// and adds up their widths. The end j is fixed at the starting count: with a
				// label, a combo and three argument cells, j is 5 and three are removed.
				for (int j = Row.Controls.Count, k = 2; k < j; k++) { //Piersza komórka w wierszu to number. wcześniej rysowana i nie jest potrzebna. druga komórka funckji jest rysowana
					x += Section.Cells[i][Section.Cells[i].Count - 1].Pan.Width;
					Row.Controls.RemoveAt(Row.Controls.Count - 1);
					Section.Cells[i].RemoveAt(Section.Cells[i].Count - 1);
				}
				if (Section.Name == "LogicConditions") {
					Section.Cells[i][0].Populate();
				}
				else if (Section.Name == "LogicActions") {
					Section.Cells[i][0].Populate();
				}
				else {
					Section.Cells[i][0].Populate();
				}
				// In an invisible section the combo is hidden and forced to item 0.
				if (Section.Visibility == false) {
					Section.Cells[i][0].Pan.Visible = false;
					Section.Cells[i][0].Combo.SelectedIndex = 0;
				}
				// Shrinks the row by the total width of the removed cells.
				Row.Width -= x;
				try {
					int ix = 0;
					ix = Section.Cells[i][0].Combo.SelectedIndex;
					// ClearRow is false here, so no Flash bytes are reset; argument cells are
					// recreated from the data already in Flash. A SelectedIndex of -1 would throw
					// on Section.Vars[-1], and the catch absorbs it.
					RearrangeRow(Section, i, ix, false);
				}
				catch {
					//nothing, flash editor not loaded yet
				}
			}
			// Assumes the AlarmStates section has at least one row.
			if (Section.Name == "AlarmStates") {
				Section.Cells[0][0].UpdateAlarmExits();
			}

		}

		/// <summary>
		/// Applies the same relocation as PopulateFlowSection, then counts rows whose function
		/// bytes are neither all 0xFF nor all 0x00. With a 2-byte function field, FF FF and 00 00
		/// are skipped and 01 FF is counted.
		/// </summary>
		int FlowSectionFunctionsNumber(FlowSection Section, int MasterSectionRowOffset) {
			int Offset = Section.InitialPtr + MasterSectionRowOffset - Section.Ptr;

			Section.Ptr = Section.InitialPtr + MasterSectionRowOffset;

			for (int i = 0; i < Section.Cells.Count; i++) {
				Section.Cells[i][0].Offset += Offset; //Offset update as calculated difference
			}

			int FunctionsNumber = 0, d;
			for (int i = 0; i < Section.Cells.Count; i++) {
				bool AllBytes00 = false; //all bytes 0x00
				bool AllBytesFF = false; //all bytes 0xFF
				// AllBytesFF becomes true only if the loop reaches the last byte without meeting a
				// non-0xFF byte. With Size 0 neither loop runs, both flags stay false, and the row
				// is counted.
				for (d = 0; d < Section.Cells[i][0].Size; d++) {
					if (Flash[Section.Cells[i][0].Offset + d] == 0xFF) {
						if (d == Section.Cells[i][0].Size - 1) AllBytesFF = true;
						continue;
					}
					else {
						break;
					}
				}
				for (d = 0; d < Section.Cells[i][0].Size; d++) {
					if (Flash[Section.Cells[i][0].Offset + d] == 0x00) {
						if (d == Section.Cells[i][0].Size - 1) AllBytes00 = true;
						continue;
					}
					else {
						break;
					}
				}
				if (AllBytes00 == true || AllBytesFF == true) {
					continue;
				}
				else {
					FunctionsNumber += 1;
				}
			}
			return FunctionsNumber;
		}

		/// <summary>
		/// Builds one Variable list from an Args node and appends it to Section.Vars. A nested
		/// child named Function recurses over that function's items first, so their lists land in
		/// Section.Vars before the list of the Args node that contains them.
		/// </summary>
		private void AddFunctionArgs(FlowSection Section, XmlNode Node) {
			List<Variable> list = new List<Variable>();

			for (int i = 0; i < Node.ChildNodes.Count; i++) {
				if (Node.ChildNodes[i].Name == "Function") {
					for (int j = 0; j < Node["Function"]["Items"].ChildNodes.Count; j++) {
						AddFunctionArgs(Section, Node["Function"]["Items"].ChildNodes[j]["Args"]);
					}
				}
				else {
					Variable Var = new Variable();
					Var.Name = Node.ChildNodes[i]["Name"].InnerText;
					Var.Text = Node.ChildNodes[i]["Text"].InnerText;
					Var.Offset = ToInt(Node.ChildNodes[i]["Offset"].InnerText);
					Var.Size = ToInt(Node.ChildNodes[i]["Size"].InnerText);
					// NoEOL is set only when the element exists and its text is exactly "true".
					if (Node.ChildNodes[i]["NoEOL"] != null && Node.ChildNodes[i]["NoEOL"].InnerText == "true")
						Var.NoEOL = true;
					else
						Var.NoEOL = false;

					Var.Type = Node.ChildNodes[i]["Type"].InnerText;

					if (Var.Type == "string") {
						if (Node.ChildNodes[i]["Min"].InnerText == "default") Var.Min = 0;
						else Var.Min = (uint)ToInt(Node.ChildNodes[i]["Min"].InnerText);
						// A "default" Max for a string is Size - 1, so Size 16 gives 15.
						if (Node.ChildNodes[i]["Max"].InnerText == "default") Var.Max = (uint)(Var.Size - 1);
						else Var.Max = (uint)ToInt(Node.ChildNodes[i]["Max"].InnerText);
					}


					if (Var.Type == "uint") {
						if (Node.ChildNodes[i]["Min"].InnerText.Equals("default")) Var.Min = 0;
						else Var.Min = (uint)ToInt(Node.ChildNodes[i]["Min"].InnerText);

						// A "default" Max is the largest value that fits in Size bytes: Size 2
						// shifts 0xFFFFFFFF right by 16 to give 65535, Size 1 gives 255, and Size
						// 4 shifts by 0.
						if (Node.ChildNodes[i]["Max"].InnerText.Equals("default")) {
							uint num = UInt32.MaxValue;
							Var.Max = num >> ((4 - Var.Size) * 8);
						} else
							Var.Max = (uint)ToInt(Node.ChildNodes[i]["Max"].InnerText);

						// Only uint variables go into Variables, which InitializeCell also hands
						// to Cell.
						Variables.Add(Var); //add the variable to the static set, so it can be found later
					}

					if (Var.Type == "combo") {
						// Texts and Values are filled in parallel, so index k of one matches index
						// k of the other.
						for (int j = 0; j < Node.ChildNodes[i]["Items"].ChildNodes.Count; j++) {
							Var.Texts.Add(Node.ChildNodes[i]["Items"].ChildNodes[j]["Text"].InnerText);
							Var.Values.Add(ToUint(Node.ChildNodes[i]["Items"].ChildNodes[j]["Value"].InnerText));
						}
					}

					list.Add(Var);

				}
			}
			Section.Vars.Add(list);
		}

		private void AddToRow(FlowLayoutPanel Row, Cell Cell) {
			// The row widens by each added panel because it does not wrap.
			Row.Controls.Add(Cell.Pan);
			Row.Width += Cell.Pan.Width;
		}


		/// <summary>
		/// Creates the argument cells for function FunctionIndex in row RowIndex, each at Ptr +
		/// RowIndex * Size + the variable's offset. With ClearRow set, it first removes the old
		/// argument cells and resets the row's clear area and section-specific bytes in Flash.
		/// </summary>
		private void RearrangeRow(FlowSection Section, int RowIndex, int FunctionIndex, bool ClearRow) { //Populate for all but function	
			int x = 0;
			FlowLayoutPanel Row = Section.Rows[RowIndex];

			if (ClearRow) {
				for (int j = Row.Controls.Count, i = 2; i < j; i++) { //Piersza komórka w wierszu to number. wcześniej rysowana i nie jest potrzebna. druga komórka funckji jest rysowana
					x += Section.Cells[RowIndex][Section.Cells[RowIndex].Count - 1].Pan.Width;
					Row.Controls.RemoveAt(Row.Controls.Count - 1);
					Section.Cells[RowIndex].RemoveAt(Section.Cells[RowIndex].Count - 1);
				}
				for (int i = 0; i < Section.ClearSize; i++) {
					// AlarmStates skips byte 3 of the clear area, leaving it unchanged.
					if (Section.Name == "AlarmStates" && i == 3) continue; //is BP Input
					Flash[Section.Ptr + RowIndex * Section.Size + Section.ClearOffset + i] = 0xFF;
				}
				if (Section.Name == "Remote") {
					int Index = Section.Ptr + RowIndex * Section.Size + RemoteDataOffset;
					// Writes the chosen function's data size as a 16-bit value in BitConverter's
					// machine byte order at RemoteDataOffset in the row.
					byte[] b = BitConverter.GetBytes((ushort)RemoteFunctionSizes[FunctionIndex]);
					Buffer.BlockCopy(b, 0, Flash, Index, b.Length);
				}
				if (Section.Vars[FunctionIndex].Count > 0) {
					if (Section.Name != "AlarmStates" && Section.Vars[FunctionIndex][0].Name == "DTMF Number") { //not in alarmstates exits  and is dtmf numbers
						int Index = Section.Ptr + RowIndex * Section.Size;
						Flash[Index + 2] = 0; //dtmf settings
						Flash[Index + 3] = 2; //variable length. 2 is '? ' char value.
					}
					// The test uses the combo's code for the chosen item, Values[FunctionIndex],
					// not the item's position.
					if (Section.Name == "AlarmStates" && Section.Cells[RowIndex][0].Values[FunctionIndex] == 8) { //rule: entry or function on buzzer
						int Index = Section.Ptr + RowIndex * Section.Size;
						Flash[Index + 2] = 0x0F;
					}
					if (Section.Name == "AlarmStates" && Section.Cells[RowIndex][0].Values[FunctionIndex] == 7) { //wake up output siren list clean
						int Index = Section.Ptr + RowIndex * Section.Size;
						// Zeroes bytes 8 to 15 of the row.
						for (int i = 8; i < 16; i++)
							Flash[Index + i] = 0;
					}
				}
			}

			for (int i = 0; i < Section.Vars[FunctionIndex].Count; i++) {
				Variable Var = Section.Vars[FunctionIndex][i];
				string Type = Var.Type;
				int offset = Section.Ptr + RowIndex * Section.Size + Var.Offset;
				int size = Var.Size;
				// Var.NoEOL is passed as the cell's newline argument.
				bool newline = Var.NoEOL;
				string text = Var.Name;
				string Text = Var.Text;
				Cell cell = new Cell(Section, text, Type, offset, size, newline, RowIndex, Text);
				// Only string and uint cells receive range limits.
				if (Type == "string" || Type == "uint") {
					cell.Min = Var.Min;
					cell.Max = Var.Max;
				}
				if (Type == "combo") {
					// Partition lists depend on the section: LogicConditions stores row indexes,
					// while LogicActions, SequenceActions and Schedule store bit masks. In other
					// sections a Partition combo is left unfilled here.
					if (Var.Name == "Partition") {
						if (Section.Name == "LogicConditions") FillCellComboWithPartitions(cell);
						else if (Section.Name == "LogicActions" || Section.Name == "SequenceActions" || Section.Name == "Schedule") FillCellComboWithPartitionsBitPos(cell);
					}
					else {
						// The string arrays choose which IO types FillCellComboWithTukansIOs
						// lists; ExpOut passes null for that argument.
						if (Var.Name == "Therm Number") FillCellComboWithTukansIOs(cell, new string[] { "Termostat", "WPD" }, false);
						else if (Var.Name == "Button") FillCellComboWithTukansIOs(cell, new string[] { "Przyciski" }, false);
						else if (Var.Name == "Button2") FillCellComboWithTukansIOs(cell, new string[] { "4ButtonDiodes" }, false);
						else if (Var.Name == "Sequence") FillCellComboWithSequences(cell);
						else if (Var.Name == "ComplexState") FillCellComboWithComplexStates(cell);
						else if (Var.Name == "ExpOut2") {
							if (Section.Name == "AlarmStates") {
								FillCellComboWithTukansIOs(cell, new string[] { "4AlarmStates" }, true);
							}
							else {
								FillCellComboWithTukansIOs(cell, new string[] { "Rolety 1x", "Rolety 4x", "Wyjścia przekaźnikowe 1x", "Wyjścia przekaźnikowe 2x", "Wyjścia przekaźnikowe 8x", "Oświetlenie 1x", "Oświetlenie 2x", "Oświetlenie 8x", "Oświetlenie 1x (ze ściemniaczem)", "Oświetlenie 2x (ze ściemniaczem)", "Oświetlenie 3x (ze ściemniaczem)", "Termostat", "WPD" }, true);
							}
						}
						else if (Var.Name == "ExpOut") {
							FillCellComboWithTukansIOs(cell, null, true);
						}
						else if (Var.Name == "Sensor Number") FillCellComboWithSensors(cell);
						else if (Var.Name == "Group Number") FillCellComboWithGroups(cell);
						else if (Var.Name == "DTMF Number") FillCellComboWithDTMF(cell);
						else if (Var.Name == "ISD Number") FillCellComboWithISD(cell);
						else if (Var.Name == "SMS Number") FillCellComboWithSMS(cell);
						else if (Var.Name == "User Number") FillCellComboWithUsers(cell);
						else if (Var.Name == "CCTV Outputs") cell.FillCombo(ExpanderOutputs.CCTV);
						else if (Var.Name == "AlarmExit") FillCellComboWithExits(cell);
						else cell.FillCombo(Var);

					}
				}
				AddToRow(Row, cell);
				Section.Cells[RowIndex].Add(cell);
			}
			// Populate runs only after all cells are added, and index i + 1 skips the combo at
			// position 0. This assumes the row held only its combo before this loop.
			for (int i = 0; i < Section.Vars[FunctionIndex].Count; i++)
				Section.Cells[RowIndex][i + 1].Populate();
			// x is nonzero only when ClearRow removed cells.
			Row.Width -= x;
		}

		/// <summary>
		/// Lists the non-empty partition names from the "Nazwa" column and uses the grid row index
		/// as the value, so gaps keep their numbers: rows "A", "" and "C" give values 0 and 2.
		/// </summary>
		private void FillCellComboWithPartitions(Cell Cell) {
			Cell.Combo.Items.Clear();
			Cell.Texts.Clear();
			Cell.Values.Clear();
			int MaxLen = 0;

			DataGridView Partitions = FindGrid("Partitions");

			for (int i = 0; i < Partitions.RowCount; i++) {
				DataGridViewTextBoxCell c = ((DataGridViewTextBoxCell)Partitions["Col" + VarToI("Partitions", "Nazwa"), i]);
				if (c.Value.ToString() != "") {
					Cell.Combo.Items.Add(c.Value.ToString());
					Cell.Texts.Add(c.Value.ToString());
					Cell.Values.Add(i);
					MaxLen = Math.Max(MaxLen, c.Value.ToString().Length);
				}
			}
			// Width fits the longer of the widest item or the label: MaxLen 10 and a 9-character
			// label give max(95, 64) = 95.
			Cell.Pan.Width = Math.Max(25 + (7 * MaxLen), 10 + (6 * Cell.Lab.Text.Length));
		}

		private void FillCellComboWithPartitionsBitPos(Cell Cell) {
			Cell.Combo.Items.Clear();
			Cell.Texts.Clear();
			Cell.Values.Clear();
			int MaxLen = 0;

			DataGridView Partitions = FindGrid("Partitions");
			// Index 0 always carries mask 0 for the "-" entry.
			Cell.Combo.Items.Add("-"); //first element sets no bit
			Cell.Texts.Add("-");
			Cell.Values.Add(0);
			for (int i = 0; i < Partitions.RowCount; i++) {
				DataGridViewTextBoxCell c = ((DataGridViewTextBoxCell)Partitions["Col" + VarToI("Partitions", "Nazwa"), i]);
				if (c.Value.ToString() != "") {
					Cell.Combo.Items.Add(c.Value.ToString());
					Cell.Texts.Add(c.Value.ToString());
					// Each partition becomes one bit counted from the top of a 16-bit mask: row 0
					// gives 0x8000 and row 3 gives 0x1000.
					Cell.Values.Add(0x8000 >> (i));
					MaxLen = Math.Max(MaxLen, c.Value.ToString().Length);
				}
			}
			Cell.Pan.Width = Math.Max(25 + (7 * MaxLen), 10 + (6 * Cell.Lab.Text.Length));
		}

		/// <summary>
		/// Same pattern as FillCellComboWithPartitions, taking non-empty names from TukansNames'
		/// "Names" column and using row indexes as values.
		/// </summary>
		private void FillCellComboWithThermometers(Cell Cell) {
			Cell.Combo.Items.Clear();
			Cell.Texts.Clear();
			Cell.Values.Clear();
			int MaxLen = 0;
			for (int i = 0; i < TukansNames.RowCount; i++) {
				if (TukansNames["Names", i].Value.ToString() != "") {
					Cell.Combo.Items.Add(TukansNames["Names", i].Value.ToString());
					Cell.Texts.Add(TukansNames["Names", i].Value.ToString());
					Cell.Values.Add(i);
					MaxLen = Math.Max(MaxLen, TukansNames["Names", i].Value.ToString().Length);
				}
			}
			Cell.Pan.Width = Math.Max(25 + (7 * MaxLen), 10 + (6 * Cell.Lab.Text.Length));
		}
		#endregion

	}//end MainInterface.cs

}
