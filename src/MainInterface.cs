/*
 * Moves values between the Flash byte buffer and the form's DataGridView grids. PopulateGrid reads
 * variable indexes from column names of the form "Col<n>". PopulateVariables then decodes each
 * variable's bytes for every row, at SectionPtr + row*SectionSize + Offset, into cell text chosen
 * by the variable's Type. The Populate...FunctionNumbers methods and UpdateFromDataGridViewCell
 * work in the other direction: they set the shared NewValue field and call UpdateFlash with a
 * synthetic cell event, with OffsetValueShow switched off during the call and restored afterwards.
 * The remaining helpers build checkbox field grids, encode strings, read cell bytes, fill combo
 * columns from other grids and write integers or strings into Flash.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Data;
using System.Collections.Generic;
using System.Linq;
using System.Resources;

namespace WindowsApplication1
{
    public partial class MainInterface : Form
    {
    	/// <summary>
    	/// For each given variable index, finds the grid whose Name equals the variable's Section
    	/// and writes the decoded value into column "Col"+index of every row. Variables in the
    	/// AlarmExtra and GroupsExtra sections are skipped before any grid lookup.
    	/// </summary>
    	public void PopulateVariables(List<int> Indexes)
    	{
    		for(int i = 0; i < Indexes.Count; i++)
    		{
    			int VariableIndex = Indexes[i];
    			
    			if(Variables[VariableIndex].Section == "AlarmExtra") continue;
    			if(Variables[VariableIndex].Section == "GroupsExtra") continue;
    			
    			// This unattached grid is used only when no grid in Grids has a Name equal to the
    			// section; otherwise it is replaced by the first match.
    			DataGridView cGrid = new DataGridView();
    			
    			for(int h = 0; h < Grids.Count; h++)
    			{
    				if(Grids[h].Name == Variables[VariableIndex].Section)
    				{
    					cGrid = Grids[h];
    					break;
    				}
    			}
    			// Each grid row k is one record of the section, and record k starts at SectionPtr
    			// + k*SectionSize in Flash.
    			for(int k = 0; k < cGrid.RowCount; k++)
    			{
    				// In these four sections a record counts as empty when its first byte differs
    				// from the byte sum of the rest of the record, or when its second byte is 255.
    				// An empty record gets a blank cell and no further decoding. Example with
    				// SectionSize 4 and bytes after the first of 10, 250, 3: the sum is 263, which
    				// wraps to 7, so the record is shown only if its first byte is 7 and its
    				// second byte is not 255.
    				if(Variables[VariableIndex].Section == "Sensors" || Variables[VariableIndex].Section == "Users"  || Variables[VariableIndex].Section == "Zones" || Variables[VariableIndex].Section == "Partitions")
    				{
    					int Offset = Variables[VariableIndex].SectionPtr + k * Variables[VariableIndex].SectionSize;
    					byte ByteValue = 0;
    					for(int l = 1; l < Variables[VariableIndex].SectionSize; l++)
    					{
    						// Byte addition wraps modulo 256 in the default unchecked context, so
    						// the sum always fits in one byte.
    						ByteValue += Flash[Variables[VariableIndex].SectionPtr + k * Variables[VariableIndex].SectionSize + l];
    					}
    					if(Flash[Offset] != ByteValue || Flash[Offset + 1] == 255)
    					{ cGrid["Col" + VariableIndex.ToString(),k ].Value = "";
    						continue;
    					}
    				}	
    				// Bitfield values copy their Size raw bytes out of Flash, and the cell takes
    				// ByteToHex's text for them.
    				if(Variables[VariableIndex].Type == "bitfield")
    				{
    					int Offset = Variables[VariableIndex].SectionPtr + k * Variables[VariableIndex].SectionSize + Variables[VariableIndex].Offset;
    					byte[] ByteArray = new byte[Variables[VariableIndex].Size];
    					Buffer.BlockCopy(Flash, Offset, ByteArray, 0, ByteArray.Length);
    					cGrid["Col" + VariableIndex.ToString(),k ].Value = ByteToHex(ByteArray);
    					// The inner if has no braces and only applies inside the Logic check. For
    					// these three Logic fields the fixed text "Kliknij..." overwrites the hex
    					// text.
    					if(Variables[VariableIndex].Section == "Logic")	
    					if(Variables[VariableIndex].Name == "Tryb" || Variables[VariableIndex].Name == "Czas" || Variables[VariableIndex].Name == "Tablica Prawdy")
					    {
					    	cGrid["Col" + VariableIndex.ToString(),k ].Value = "Kliknij...";
					    }	
    				}
    				else if(Variables[VariableIndex].Type == "string" || Variables[VariableIndex].Type == "strict")
    				{
    					int Offset = Variables[VariableIndex].SectionPtr + k * Variables[VariableIndex].SectionSize + Variables[VariableIndex].Offset;
    					cGrid["Col" + VariableIndex.ToString(), k].Value = CStringRead(Flash, Offset, Variables[VariableIndex].Size);
    				}
    				else if(Variables[VariableIndex].Type == "combo")
    				{
    					int Offset = Variables[VariableIndex].SectionPtr + k * Variables[VariableIndex].SectionSize + Variables[VariableIndex].Offset;
    					
    				    // For this field the cell shows the Texts entry equal to the stored
    				    // string, or a blank once the last entry has failed to match. With an
    				    // empty Texts list the loop never runs and the cell is left unchanged.
    				    if(Variables[VariableIndex].Section == "Outputs" && Variables[VariableIndex].Name == "Nazwa")
    					{
    						string Text = CStringRead(Flash, Offset, Variables[VariableIndex].Size);
    						for(int l = 0; l < Variables[VariableIndex].Texts.Count; l++)
    						{
    							if(Variables[VariableIndex].Texts[l] == Text)
    							{
    								cGrid["Col" + VariableIndex.ToString(), k].Value =  Variables[VariableIndex].Texts[l];
    								break;
    							}
    							if(l == Variables[VariableIndex].Texts.Count - 1) cGrid["Col" + VariableIndex.ToString(), k].Value =  "";
    						}
    					}
    					else if(Variables[VariableIndex].Section == "Outputs" && Variables[VariableIndex].Name == "Stan")
					    {
					    	// Here Offset alone is used as an absolute Flash index, without
					    	// SectionPtr or the row. Row k reads bit k of that one byte: Texts[1]
					    	// when the bit is set, Texts[0] when it is clear. Example: k = 3 with
					    	// byte 0x08 shows Texts[1].
					    	int tempOffset = Variables[VariableIndex].Offset;
					    	if((Flash[tempOffset] & (1 << k)) != 0)
					    		cGrid["Col" + VariableIndex.ToString(), k].Value = Variables[VariableIndex].Texts[1];
					    	else
					    		cGrid["Col" + VariableIndex.ToString(), k].Value = Variables[VariableIndex].Texts[0];
					    }
    					else
    					{
    						// Reads Size bytes in BitConverter's byte order. Size 3 reads four
    						// bytes and keeps only the low 24 bits: for bytes 01 02 03 FF on a
    						// little-endian machine, 0xFF030201 becomes 0x030201. Any other size
    						// prints a message and leaves Value at 0.
    						uint Value = 0;
    						if(Variables[VariableIndex].Size == 1) Value = Flash[Offset];
    						else if(Variables[VariableIndex].Size == 2) Value = BitConverter.ToUInt16(Flash, Offset);
    						else if(Variables[VariableIndex].Size == 3) {Value = BitConverter.ToUInt32(Flash, Offset); Value &= 0xFFFFFF;}
    						else if(Variables[VariableIndex].Size == 4) Value = BitConverter.ToUInt32(Flash, Offset);
    						else print("Zły rozmiar zmiennej ( "+ Variables[VariableIndex].Size.ToString()+ " )\r\n");
    						
    						// Values and Texts are parallel lists, and the cell shows the text at
    						// the position of the first matching value. When even the last value
    						// does not match, a fallback text is written instead.
    						for(int l = 0; l < Variables[VariableIndex].Values.Count; l++)
    						{
    							if(Variables[VariableIndex].Values[l] == Value)
    							{
    								cGrid["Col" + VariableIndex.ToString(), k].Value = Variables[VariableIndex].Texts[l];
    								break;
    							}
    							if(l == Variables[VariableIndex].Values.Count - 1) 
    							{
    								if(Variables[VariableIndex].Section == "GroupsExtra" && Value == 0)
    									cGrid["Col" + VariableIndex.ToString(), k].Value = "-";
    								else 
    									cGrid["Col" + VariableIndex.ToString(), k].Value = "";
    							}
    						}
    					}
					}
    				else if(Variables[VariableIndex].Type == "uint")
    				{
    					// The usual record address is replaced for Outputs/Rezystancja by Offset +
    					// k*Size, which indexes that field as a flat array with no section
    					// pointer.
    					int Offset = Variables[VariableIndex].SectionPtr + k * Variables[VariableIndex].SectionSize + Variables[VariableIndex].Offset;
    					if(Variables[VariableIndex].Section == "Outputs" && Variables[VariableIndex].Name == "Rezystancja") Offset = Variables[VariableIndex].Offset + k * Variables[VariableIndex].Size;
    					
    					uint Value = 0;
    					
    					if(Variables[VariableIndex].Size == 1) Value = Flash[Offset];
    					else if(Variables[VariableIndex].Size == 2) Value = BitConverter.ToUInt16(Flash, Offset);
    					else if(Variables[VariableIndex].Size == 4) Value = BitConverter.ToUInt32(Flash, Offset);
    					else print("Zły rozmiar zmiennej ( "+ Variables[VariableIndex].Size.ToString()+ " )\r\n");
    					// Stored values are scaled for display: Rezystancja is multiplied by 100
    					// (stored 47 shows 4700), Rok has 2000 added, and Tukans "Adres fizyczny"
    					// is shown minus one (stored 5 shows "4").
    					if(Variables[VariableIndex].Section == "Outputs" && Variables[VariableIndex].Name == "Rezystancja") Value *= 100;
    					if(Variables[VariableIndex].Section == "Schedule" && Variables[VariableIndex].Name == "Rok") Value += 2000;		
    					if(Variables[VariableIndex].Section == "Tukans" && Variables[VariableIndex].Name == "Adres fizyczny")
    					{
    						cGrid["Col" + VariableIndex.ToString(), k].Value = (Value - 1).ToString();
    					}
    					else
    					{
					    	cGrid["Col" + VariableIndex.ToString(), k].Value = Value.ToString();
    					}
    				}
    			}
    		}
    	}
    	
    	/// <summary>
    	/// Column names are expected as "Col" followed by a variable index. Substring(3) drops the
    	/// prefix, and any column whose name is too short or does not parse is skipped by the empty
    	/// catch.
    	/// </summary>
    	public void PopulateGrid(string GridName)
    	{
    		DataGridView TempGrid = FindGrid(GridName);
    		List<int> Indexes = new List<int>();
    		
    		for(int i = 0; i < TempGrid.Columns.Count; i++)
    		{
    			try{
	    			int Index = int.Parse(TempGrid.Columns[i].Name.Substring(3));
	    			Indexes.Add(Index);
    			}
    			catch
    			{}
    		}
    		
    		// The indexes are passed in column order, so the cells fill column by column.
    		PopulateVariables(Indexes);
    	}
    	
		/// <summary>
		/// For each Logic row, reads the single byte of the Warunki field and then of the Akcje
		/// field and puts it in its cell. Each value is then fed back through UpdateFlash as if
		/// that cell had just been edited.
		/// </summary>
		public void PopulateLogicFunctionNumbers()
		{
			DataGridView DGV = FindGrid("Logic");
			int VarIndex1 = VarToI("Logic","Warunki");
			int VarIndex2 = VarToI("Logic","Akcje");
			Variable Var1 = Variables[VarIndex1];
			Variable Var2 = Variables[VarIndex2];
			string Name1 = "Col" + VarIndex1.ToString();
			string Name2 = "Col" + VarIndex2.ToString();
			
			// The caller's OffsetValueShow is saved, kept false while the loop runs, and restored
			// at the end.
			bool TOffsetValueShow = OffsetValueShow;
			OffsetValueShow = false;
			
			for(int i = 0; i < DGV.RowCount; i++)
			{
				// A single byte is read into an int, so the cell holds a number from 0 to 255.
				int Offset = Flash[Var1.SectionPtr + Var1.SectionSize * i + Var1.Offset];
				DGV[Name1, i].Value = Offset;
				// NewValue is set just before each UpdateFlash call, because the event args carry
				// only the column and the row.
				NewValue = DGV[Name1, i].Value;
		        int Column = DGV.Columns[Name1].Index;
		        UpdateFlash(DGV, new DataGridViewCellEventArgs(Column, i));
		        
		        Offset = Flash[Var2.SectionPtr + Var2.SectionSize * i + Var2.Offset];
				DGV[Name2, i].Value = Offset;
				NewValue = DGV[Name2, i].Value;
		        Column = DGV.Columns[Name2].Index;
		        UpdateFlash(DGV, new DataGridViewCellEventArgs(Column, i));
			}
			
			OffsetValueShow = TOffsetValueShow;
		}
		
		/// <summary>
		/// Same read-then-UpdateFlash cycle as the Logic version, for the single Akcje byte of each
		/// Sequence row.
		/// </summary>
		public void PopulateSequenceFunctionNumbers()
		{
			DataGridView DGV = FindGrid("Sequence");
			int VarIndex = VarToI("Sequence", "Akcje");
			Variable Var = Variables[VarIndex];
			string Name = "Col" + VarIndex.ToString();
			
			bool TOffsetValueShow = OffsetValueShow;
			OffsetValueShow = false;
			
			for(int i = 0; i < DGV.RowCount; i++)
			{
				int Offset = Flash[Var.SectionPtr + Var.SectionSize * i + Var.Offset];
				DGV[Name, i].Value = Offset;
				NewValue = DGV[Name, i].Value;
		        int Column = DGV.Columns[Name].Index;
		        UpdateFlash(DGV, new DataGridViewCellEventArgs(Column, i));
			}
			
			OffsetValueShow = TOffsetValueShow;
		}
		
		/// <summary>
		/// Same cycle for the single Warunki byte of each ComplexState row.
		/// </summary>
		public void PopulateComplexStateFunctionNumbers()
		{
			DataGridView DGV = FindGrid("ComplexState");
			int VarIndex = VarToI("ComplexState", "Warunki");
			Variable Var = Variables[VarIndex];
			string Name = "Col" + VarIndex.ToString();
			
			bool TOffsetValueShow = OffsetValueShow;
			OffsetValueShow = false;
			
			for(int i = 0; i < DGV.RowCount; i++)
			{
				int Offset = Flash[Var.SectionPtr + Var.SectionSize * i + Var.Offset];
				DGV[Name, i].Value = Offset;
				NewValue = DGV[Name, i].Value;
		        int Column = DGV.Columns[Name].Index;
		        UpdateFlash(DGV, new DataGridViewCellEventArgs(Column, i));				
			}
			
			OffsetValueShow = TOffsetValueShow;
		}
		
		/// <summary>
		/// Unlike the other three, the number is not a stored byte. It comes from
		/// FlowSectionFunctionsNumber over AlarmStates, given the record start SectionPtr +
		/// i*SectionSize without the variable's Offset.
		/// </summary>
		public void PopulateAlarmFunctionNumbers()
		{	
			DataGridView DGV = FindGrid("Alarm");
			int VarIndex = VarToI("Alarm", "Stany");
			Variable Var = Variables[VarIndex];
			string Name = "Col" + VarIndex.ToString();
			
			bool TOffsetValueShow = OffsetValueShow;
			OffsetValueShow = false;
			
			for(int i = 0; i < DGV.RowCount; i++)
			{
				int Number = FlowSectionFunctionsNumber(AlarmStates, Var.SectionPtr + i * Var.SectionSize);
				DGV[Name, i].Value = Number;
				NewValue = DGV[Name, i].Value;
		        int Column = DGV.Columns[Name].Index;
		        UpdateFlash(DGV, new DataGridViewCellEventArgs(Column, i));					
			}
			
			OffsetValueShow = TOffsetValueShow;
		}
		
    	/// <summary>
    	/// Commits a text cell's current value: NewValue takes the cell value and UpdateFlash runs
    	/// for that cell's column and row, with OffsetValueShow off during the call.
    	/// </summary>
    	public void UpdateFromDataGridViewCell(DataGridViewTextBoxCell TBC)
    	{
    		DataGridView DGV = TBC.DataGridView;
    		
    		NewValue = TBC.Value;
			bool TOffsetValueShow = OffsetValueShow;
			OffsetValueShow = false;
    		
    		int ColumnIndex = TBC.ColumnIndex;
        	int RowIndex = TBC.RowIndex;
        	
        	UpdateFlash(DGV, new DataGridViewCellEventArgs(ColumnIndex, RowIndex)); 
        	
			OffsetValueShow = TOffsetValueShow;
    	}
    	
    	/// <summary>
    	/// Same as the text-cell overload, for a combo cell's selected value.
    	/// </summary>
    	public void UpdateFromDataGridViewCell(DataGridViewComboBoxCell CBC)
    	{
    		DataGridView DGV = CBC.DataGridView;
    		
    		NewValue = CBC.Value;
			bool TOffsetValueShow = OffsetValueShow;
			OffsetValueShow = false;
    		
    		int ColumnIndex = CBC.ColumnIndex;
        	int RowIndex = CBC.RowIndex;
        	
        	UpdateFlash(DGV, new DataGridViewCellEventArgs(ColumnIndex, RowIndex));
        	
			OffsetValueShow = TOffsetValueShow;
    	}
    	
    	/// <summary>
    	/// Template style for the grids. InitializeFieldGrid gives each grid a Clone of it, so
    	/// per-grid changes do not alter this shared object.
    	/// </summary>
    	private void InitializeDefaultCallaviaCellStyle()
    	{
			this.DefaultCallaviaCellStyle.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
			this.DefaultCallaviaCellStyle.BackColor = System.Drawing.SystemColors.Window;
			this.DefaultCallaviaCellStyle.Font = new System.Drawing.Font("Courier New", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(238)));
			this.DefaultCallaviaCellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.DefaultCallaviaCellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
			this.DefaultCallaviaCellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
			this.DefaultCallaviaCellStyle.WrapMode = System.Windows.Forms.DataGridViewTriState.False;   	    		
    	}
    	
    	/// <summary>
    	/// Builds a grid of ColumnCount checkbox columns with one checkbox per Texts entry, laid
    	/// out row by row. Each cell with text gets a Label placed to the right of its checkbox,
    	/// and a single-column grid laid over the header row shows Text. ColumnCount must be
    	/// nonzero, because it is used as a divisor.
    	/// </summary>
    	private void InitializeFieldGrid(DataGridView Grid, string Text, int ColumnCount, List<string> Texts)
    	{
    		Grid.Margin = new Padding(0, 0, 10, 0);
    		Grid.BackgroundColor = SystemColors.Window;
			Grid.AllowUserToAddRows = false;
			Grid.AllowUserToDeleteRows = false;
			Grid.AllowUserToResizeColumns = false;
			Grid.AllowUserToResizeRows = false;
			Grid.ColumnHeadersHeight = 22;
			Grid.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			Grid.DefaultCellStyle = DefaultCallaviaCellStyle.Clone();
			Grid.DefaultCellStyle.SelectionBackColor = System.Drawing.SystemColors.HighlightText;
			Grid.RowHeadersVisible = false;
			Grid.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			Grid.SelectionMode = DataGridViewSelectionMode.CellSelect;
			
			// Click handling is attached before the columns and rows are created.
			ConnectOnClickUpdateEvent(Grid);
			
			int i = 0;
			for(;i < ColumnCount; i++)	
				AddCheckBoxColumnToGrid(Grid);
			
			// Ceiling division: 10 texts in 4 columns gives 2 rows with remainder 2, so 3 rows.
			int RealRowCount = Texts.Count / ColumnCount;
			if((Texts.Count % ColumnCount) != 0)
				RealRowCount ++;
			
			Grid.RowCount = RealRowCount;
			
			// Pads the unused trailing cells of the last row, walking leftwards from the last
			// column. With 4 columns, 3 rows and 10 texts, 4*3 - 10 = 2, so cells (3,2) and (2,2)
			// get padding.
			for(i = 0; i < (ColumnCount) * RealRowCount - Texts.Count ; i++)
			{
				Grid[(ColumnCount-1) - i, RealRowCount - 1].Style.Padding = new Padding(40);
			}
			
			// The grid is enlarged before layout so that the cell rectangles read through
			// GetCellDisplayRectangle below are not cut to a small client area.
			Grid.Size = new Size(1000,1000);
			int GridWidthPadding = 0;
			// Finds the widest preferred label width among all texts; every column is sized from
			// it.
			for(i = 0; i < Texts.Count; i ++)
			{
				Label L = new Label();
				L.Text = Texts[i];
				GridWidthPadding = Math.Max(L.PreferredWidth, GridWidthPadding);
			}
			
			for(i = 0; i < Texts.Count ; i++)
			{
				int x = i % ColumnCount;
				int y = i / ColumnCount;
				// Type.GetType("Mono.Runtime") is non-null only on Mono. There the reserved
				// checkbox width also includes the label width; otherwise it is 20.
				int CheckBoxWidth = (Type.GetType("Mono.Runtime") == null ? 0 : GridWidthPadding) + 20; //Mono rysuje pole na środku komórki, bez względu na Padding
				
				// The column is widened to fit the label and the checkbox, and right padding of
				// width - 25 keeps the checkbox at the left. Example off Mono with widest text 60:
				// CheckBoxWidth is 20, the column is 85 wide and the right padding is 60.
				Grid.Columns[x].Width = GridWidthPadding + 5 + CheckBoxWidth;
				((DataGridViewCheckBoxCell)Grid[x, y]).Style.Padding = new Padding(0, 0, Grid.Columns[x].Width - (5+20), 0);
				
				// A cell whose text is empty keeps its checkbox but gets no label.
				if(Texts[i] == "") continue;
				
				Label L = new Label();
				L.BackColor = SystemColors.Window;
				L.TextAlign = ContentAlignment.MiddleCenter; 
				L.Text = Texts[i];
				L.Padding = new Padding(0);				
				// The label covers the cell rectangle, inset by 1 px on each side and shifted
				// right past CheckBoxWidth.
				L.Location = new Point(Grid.GetCellDisplayRectangle(x, y, true).X + 1 + CheckBoxWidth, Grid.GetCellDisplayRectangle(x, y, true).Y + 1);	
				L.Size = new Size(Grid.GetCellDisplayRectangle(x, y, true).Width - 2 - CheckBoxWidth, Grid.GetCellDisplayRectangle(x, y, true).Height - 2);
				Grid.Controls.Add(L);
			}
			
			// For any Text other than "Warunki", a 13x13 checkbox over the header toggles all
			// cells through GlobalCheck_CheckStateChanged.
			if(Text != "Warunki")
			{	
				CheckBox GlobalCheck = new CheckBox();
				GlobalCheck.Location = new Point(7, 6);
				GlobalCheck.Size = new Size(13,13);
				Grid.Controls.Add(GlobalCheck);
				GlobalCheck.CheckStateChanged += GlobalCheck_CheckStateChanged;
			}
				
			// Must run before HeaderInfo is built, because HeaderInfo's widths are taken from the
			// resized Grid.Width.
			AdjustGridDimentions(Grid);
			
			// Grid with a single column and no rows, as tall as the header row, laid at (1,1) so
			// that its header shows Text across the grid. It is added after GlobalCheck, so it
			// sits behind it in the z-order.
			DataGridView HeaderInfo = new DataGridView();
			HeaderInfo.RowHeadersVisible = false;
			HeaderInfo.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
			HeaderInfo.Columns.Add("Header", Text);
			HeaderInfo.ColumnHeadersDefaultCellStyle.Alignment = DataGridViewContentAlignment.MiddleCenter;
			HeaderInfo.Columns[0].Width = Grid.Width - 3;
			HeaderInfo.Columns[0].Resizable = DataGridViewTriState.False;
			HeaderInfo.Columns[0].SortMode = DataGridViewColumnSortMode.NotSortable;
			HeaderInfo.ColumnHeadersHeight = Grid.ColumnHeadersHeight;
			HeaderInfo.Location = new Point(1 ,1 );
			HeaderInfo.Height = Grid.ColumnHeadersHeight;
			HeaderInfo.BorderStyle = BorderStyle.None;
			HeaderInfo.Width = Grid.Width - 2;
			
			Grid.Controls.Add(HeaderInfo);
    	}
    	
    	/// <summary>
    	/// Expects the sender's parent to be the field grid, whose Name parses as the logic index,
    	/// and the grid's grandparent to be a Panel. The panel name picks the Field, with
    	/// LogicTruthTableField as the default for any other name. Every bit position of that index
    	/// is set or cleared in the grid, row-major, and in Flash through UpdateFlashFromField.
    	/// </summary>
    	void GlobalCheck_CheckStateChanged(Object sender, System.EventArgs e)
    	{
    		CheckBox Sender = (CheckBox)sender;
			DataGridView Grid = (DataGridView)Sender.Parent;
    		Panel Panel = (Panel)Grid.Parent.Parent;
    		int LogicIndex = int.Parse(Grid.Name);
			Field TempField;
			if(Panel.Name == "LogicMode") 				TempField = LogicModeField;
			else if(Panel.Name == "LogicTime") 			TempField = LogicTimeField;
			else  			TempField = LogicTruthTableField;
			
			bool TOffsetValueShow = OffsetValueShow;
			OffsetValueShow = false;
			
			if(Sender.CheckState == CheckState.Checked){
				for(int j = 0; j < TempField.BitPositions[LogicIndex].Count; j ++)
				{
					Grid[j % Grid.Columns.Count, j / Grid.Columns.Count].Value = CheckState.Checked;
					
					// OffsetValueShow stays false until the last bit and is restored just before
					// that final UpdateFlashFromField, so only the last call runs with the
					// caller's setting.
					if(j == TempField.BitPositions[LogicIndex].Count - 1)	OffsetValueShow = TOffsetValueShow;
					
					UpdateFlashFromField(TempField, LogicIndex, j, true);
				}
			}
			else{
				// The first cell is cleared before the loop, and the loop then sets it to
				// Unchecked along with the rest.
				Grid[0,0].Value = false;
				
				for(int j = 0; j < TempField.BitPositions[LogicIndex].Count; j ++)
				{
					Grid[j % Grid.Columns.Count, j / Grid.Columns.Count].Value = CheckState.Unchecked;
					if(j == TempField.BitPositions[LogicIndex].Count - 1)	OffsetValueShow = TOffsetValueShow;
					
					UpdateFlashFromField(TempField, LogicIndex, j, false);
				}
			}
			// Commits any pending cell edit, and OffsetValueShow is restored again in case the
			// loop never ran.
			Grid.EndEdit();
			OffsetValueShow = TOffsetValueShow;
    	}
    	
    	void AddCheckBoxColumnToGrid(DataGridView Grid)
    	{
			DataGridViewCheckBoxColumn CheckBoxColumn = new DataGridViewCheckBoxColumn();
			CheckBoxColumn.Resizable = DataGridViewTriState.False;
			CheckBoxColumn.SortMode = DataGridViewColumnSortMode.NotSortable;
			Grid.Columns.Add(CheckBoxColumn);
    	}
    	
    	/// <summary>
    	/// Width is 3 plus the column widths, and height is 2 plus the header height plus every row
    	/// height. Example: two columns of 85 give a width of 173.
    	/// </summary>
    	void AdjustGridDimentions(DataGridView Grid)
    	{		
    		int GridWidth = 3;
    		foreach (DataGridViewColumn column in Grid.Columns)
    		{
    			GridWidth += column.Width;
			}
    		Grid.Width = GridWidth;
    		
    		int GridHeight = 2;
    		GridHeight += Grid.ColumnHeadersHeight;
    		
    		foreach (DataGridViewRow row in Grid.Rows)
        	{
    			GridHeight += row.Height;
			}
    		
    		Grid.Height = GridHeight;
    	}
    	
    	/// <summary>
    	/// Returns 0 when Check does not occur in Op. Otherwise the sign is read at position
    	/// Check.Length, so Check is treated as a prefix, and the rest is parsed as an int.
    	/// Example: ("X+12", "X") gives 12 and ("X-3", "X") gives -3. Any sign character other than
    	/// '+' gives a negated result, and a non-numeric rest throws from int.Parse.
    	/// </summary>
    	int Operation(string Op, string Check)
    	{
    		if(Op.Contains(Check) == false) return 0;
    		string OP = Op.Substring(Check.Length, 1);
    		if(OP == "+") return int.Parse(Op.Substring(Check.Length + 1));
    		else return - int.Parse(Op.Substring(Check.Length + 1));
    	}
    	
    	/// <summary>
    	/// Encodes into exactly Size bytes, one per character. The listed letters are mapped
    	/// through the table, any other character is cast to byte and keeps its low 8 bits, extra
    	/// characters are dropped and unused positions become 0. Example with Size 4: "AB" gives 41
    	/// 42 00 00.
    	/// </summary>
    	byte[] StringToByte(string Input, int Size)    	
    	{
    		char[] CharArray = Input.ToCharArray();
    		byte[] ByteArray = new byte[Size];
    		
    		for(int i = 0; i < Size; i++)
 		   {
 		   	if(i < CharArray.Length)
 		   	{
	 		   	switch(CharArray[i])
	 		   	{
	 		   		case 'Ę' : ByteArray[i] = 0xCA; break;
	 		   		case 'ę' : ByteArray[i] = 0xEA; break;
	 		   		case 'Ó' : ByteArray[i] = 0xD3; break;
	 		   		case 'ó' : ByteArray[i] = 0xF3; break;
	 		   		case 'Ż' : ByteArray[i] = 0xAF; break;
	 		   		case 'ż' : ByteArray[i] = 0xBf; break;
	 		   		case 'Ś' : ByteArray[i] = 0x8C; break;
	 		   		case 'ś' : ByteArray[i] = 0x9C; break;
	 		   		case 'Ź' : ByteArray[i] = 0x9F; break;
	 		   		case 'ź' : ByteArray[i] = 0x8F; break;
	 		   		case 'Ą' : ByteArray[i] = 0xA5; break;
	 		   		case 'ą' : ByteArray[i] = 0xB9; break;
	 		   		case 'Ć' : ByteArray[i] = 0xC6; break;
	 		   		case 'ć' : ByteArray[i] = 0xE6; break;
	 		   		case 'Ł' : ByteArray[i] = 0xA3; break;
	 		   		case 'ł' : ByteArray[i] = 0xB3; break;
	 		   		case 'Ń' : ByteArray[i] = 0xD1; break;
	 		   		case 'ń' : ByteArray[i] = 0xF1; break;
	 		   		default : ByteArray[i] = (byte)CharArray[i]; break;
	 		   	}
 		   	}
 		   	else
 		   	{
 		   		ByteArray[i] = 0;
 		   	}
 		   }	
 		   
 		   // Stops at the first nonzero byte. Only when the last index is reached with every byte
 		   // still zero is the whole field overwritten with 0xFF.
 		   for(int i = 0; i < Size; i++)
 		   {
 		   	if(ByteArray[i] != 0) break;
 		   	
 		   	if(i == Size - 1)
 		   	{
 		   		for(int j = 0; j < Size; j++) ByteArray[j] = 0xFF;
 		   	}
 		   }
 		   
 		   return ByteArray;
    	}
    	
    	/// <summary>
    	/// Builds parallel Texts and Values lists for the Sensors "Ekspander" combo column. It
    	/// starts with a fixed entry of value 3. Exp rows of type "Wejść" add a numbered name with
    	/// value 16+row, Tukans rows of type "Centralka lokalna" add their name with their "Adres
    	/// systemowy", and Exp rows of type "Wejścia" add a labelled entry with value 16+row.
    	/// </summary>
    	void FillComboColumnItemsWithSensorExpanders()
    	{
    		DataGridView T1 = FindGrid("Exp");
    		
    		int NameIndex = VarToI("Exp","Nazwa");
    		int TypeIndex = VarToI("Exp", "Typ");
    		
    		List<string> Texts = new List<string>();
    		List<int> Values = new List<int>();
    		
    		Texts.Add("Wejścia wbudowane");
    		Values.Add(3);
    		
    		for(int i = 0; i < T1.RowCount; i++)
    		{
    			if(T1["Col" + TypeIndex.ToString(), i].Value.ToString() == "Wejść")
    			{
    				// The display number is one-based: row 0 is shown as "1. " followed by its
    				// name.
    				Texts.Add((i+1).ToString() + ". " + T1["Col" + NameIndex.ToString(), i].Value.ToString());
    				Values.Add(16 + i);
    			}
    		}
    		
    		DataGridView T2 = FindGrid("Tukans");
    		string[] TukanTypes = { "Centralka lokalna" };
    		
    		int TukanTypeVariableIndex = VarToI("Tukans","Typ");
    		int TukanNameVariableIndex = VarToI("Tukans","Nazwa");
    		int TukanSystemVariableIndex = VarToI("Tukans","Adres systemowy");
    		
    		for(int i = 0; i < T2.RowCount; i++)
    		{
    			string Name = T2["Col" + TukanTypeVariableIndex.ToString(), i].Value.ToString();
    			
    			if(TukanTypes[0] == Name)
    			{
    				Texts.Add(T2["Col" + TukanNameVariableIndex.ToString(), i].Value.ToString());
    				Values.Add(ToInt(T2["Col" + TukanSystemVariableIndex.ToString(), i].Value.ToString()));
    			}
    		}
    		
    		// Add User Exp
    		DataGridView T3 = FindGrid("Exp");
    		// The one-element array is reused to hold the type text for the second Exp pass.
    		TukanTypes[0] = "Wejścia";
    		
    		TypeIndex = VarToI("Exp", "Typ");
    		NameIndex = VarToI("Exp", "Nazwa");
    		
    		for(int i = 0; i < T3.RowCount; i++)
    		{
    			// Row i of Exp maps to address 16+i, so row 2 gives 18.
    			byte PseudAddr = (byte)(16+i);
    			string Name = T3["Col" + TypeIndex.ToString(), i].Value.ToString();
    			
    			if(TukanTypes[0] == Name)
    			{
    				string exName = T3["Col" + NameIndex.ToString(), i].Value.ToString();
    				// The name is appended after a comma only when it is not empty, giving
    				// "Wejścia(18), X" or just "Wejścia(18)".
    				if(exName != null && exName != "") exName = ", " + exName;
    				Texts.Add(Name + "(" + PseudAddr.ToString() + ")" + exName);
    				Values.Add(PseudAddr);
    			}
    		}
    		
    		DataGridView Grid = FindGrid("Sensors");
    		int ExpanderIndex = VarToI("Sensors", "Ekspander");
    		DataGridViewComboBoxColumn CBC = Grid.Columns["Col" + ExpanderIndex.ToString()] as DataGridViewComboBoxColumn;
			FillComboColumnItems(CBC, Texts, Values, true, true);
    	}
    	
    	/// <summary>
    	/// Fills the Partitions "Schemat" combo column with the Alarm rows whose schema name is not
    	/// blank. The text is the name and the value is the row index, so named rows 0 and 2 give
    	/// values 0 and 2.
    	/// </summary>
    	void FillComboColumnItemsWithSchemas()
    	{
    		DataGridView T1 = FindGrid("Alarm");
    		
    		int NameIndex = VarToI("Alarm", "Nazwa Schematu");
    		
    		List<string> Texts = new List<string>();
    		List<int> Values = new List<int>();
    		
    		for(int i = 0; i < T1.RowCount; i++)
    		{
    			if(T1["Col" + NameIndex.ToString(), i].Value.ToString() != "")
    			{
    				Texts.Add(T1["Col" + NameIndex.ToString(), i].Value.ToString());
    				Values.Add(i);
    			}
    		}
    		
    		DataGridView Grid = FindGrid("Partitions");
    		
    		int SchemaIndex = VarToI("Partitions", "Schemat");
    		
    		DataGridViewComboBoxColumn CBC = Grid.Columns["Col" + SchemaIndex.ToString()] as DataGridViewComboBoxColumn;
			
			FillComboColumnItems(CBC, Texts, Values, true, true);
    	}
    	
    	
    	/// <summary>
    	/// Recovers the variable index from the column name ("Col" plus a number) and copies that
    	/// variable's Size bytes for the cell's row out of Flash. The copy is separate from the
    	/// buffer.
    	/// </summary>
    	byte[] GridCellToByte(DataGridViewCell DGVC)
    	{
			DataGridView DGV = DGVC.DataGridView;
			
			int Index = int.Parse(DGV.Columns[DGVC.ColumnIndex].Name.Substring(3));
			int RowNumber = DGVC.RowIndex;
			
			int Offset = Variables[Index].SectionPtr + RowNumber * Variables[Index].SectionSize + Variables[Index].Offset;
			
			byte[] Bytes = new byte[Variables[Index].Size];
			
			for(int i = 0; i < Variables[Index].Size; i++)
			{
				Bytes[i] = Flash[Offset + i];
			}
			
			return Bytes;    		
    	}
    	
    	/// <summary>
    	/// The cast makes overload resolution pick the DataGridViewCell version; without it this
    	/// call would resolve to this same overload and recurse.
    	/// </summary>
    	byte[] GridCellToByte(DataGridViewTextBoxCell DGVC)
    	{
    		return GridCellToByte((DataGridViewCell) DGVC);
    	}
    	
    	/// <summary>
    	/// Returns true when any other Zones row with a non-blank name has this sensor's bit set in
    	/// its "Czujniki" bitmap. The current row and unnamed rows are ignored.
    	/// </summary>
    	bool SensorExists(int SensorNumber, int CurrentRow)
    	{
    		DataGridView DGV = FindGrid("Zones");
    		int SensorsIndex = VarToI("Zones", "Czujniki");
    		int NameIndex = VarToI("Zones", "Nazwa");
    		
    		for(int i = 0; i < DGV.RowCount; i ++)
    		{
    			if(i == CurrentRow) continue;
    			if(DGV["Col" + NameIndex.ToString(), i].Value.ToString() == "") continue;
    			
    				byte[] Bytes = 	GridCellToByte(DGV["Col" + SensorsIndex.ToString(), i]);
    				
    				// Sensor n is bit n%8 of byte n/8. Example: sensor 10 is byte 1, mask 0x04.
    				if(((1 << (SensorNumber % 8)) & Bytes[SensorNumber / 8]) != 0) return true;
    		}
    		
    		return false;
    	}
    	
    	/// <summary>
    	/// Adds the GroupsExtra "Wyjścia" SectionPtr and Offset to the Groups record start for
    	/// GroupNumber, then returns the byte one past that address.
    	/// </summary>
    	byte GetExpanderTypeFromGroup(byte GroupNumber)
    	{
    		int OutputsIndex	 		= VarToI("GroupsExtra", "Wyjścia");
    		
    		int ExtraSectionPtr			= Variables[OutputsIndex].SectionPtr;
    		int ExtraGroupOffset		= Variables[OutputsIndex].Offset;
    		int OutputsOffset 			= ExtraSectionPtr + ExtraGroupOffset;
    		
    		int GroupsIndex				= VarToI("Groups", "Nazwa");
    		
    		OutputsOffset += Variables[GroupsIndex].SectionPtr + GroupNumber * Variables[GroupsIndex].SectionSize;
    		
    		return Flash[OutputsOffset + 1];
    	}
    	
    	/// <summary>
    	/// Looks up the variable by section and name and lets Variable.GetOffset compute the row's
    	/// address.
    	/// </summary>
    	public int GetOffset(string SectionName, string VariableName, int RowNumber)
    	{
    		int Index = VarToI(SectionName, VariableName);
    		return Variables[Index].GetOffset(RowNumber);
    	}
    	
		public void WriteFlash(int Offset, byte ByteValue)
		{
			Flash[Offset] = ByteValue;
		}
		
		/// <summary>
		/// Writes 2 bytes in BitConverter's byte order. On a little-endian machine 0x1234 is stored
		/// as 34 12.
		/// </summary>
		public void WriteFlash(int Offset, ushort UshortValue)
		{
			byte[] Bytes = BitConverter.GetBytes(UshortValue);
			
			Buffer.BlockCopy(Bytes, 0, Flash, Offset, Bytes.Length);
		}
		
		/// <summary>
		/// Writes 4 bytes in BitConverter's byte order.
		/// </summary>
		public void WriteFlash(int Offset, uint UintValue)
		{
			byte[] Bytes = BitConverter.GetBytes(UintValue);
			
			Buffer.BlockCopy(Bytes, 0, Flash, Offset, Bytes.Length);
		}
    	
		/// <summary>
		/// Always writes exactly FieldSize bytes, because StringToByte pads with zeros or fills the
		/// field with 0xFF.
		/// </summary>
		public void WriteFlash(int Offset, string StringValue, int FieldSize)
		{
			byte[] Bytes = StringToByte(StringValue, FieldSize);
			
			Buffer.BlockCopy(Bytes, 0, Flash, Offset, Bytes.Length);
		}

    	/// <summary>
    	/// The position of TypText in the Exp "Typ" texts selects a list in
    	/// ExpanderOutputs.OutsIDs, and each ExpNames row gets the entry at its index. The IDs
    	/// column is sized to 10 + 7 * longest length, so a longest ID of 6 gives 52. Returns true
    	/// only when the width already had that value. It returns false after resizing, or after
    	/// printing an error for an unknown type.
    	/// </summary>
    	public bool FillExpIDs(string TypText)
    	{
    		int TypeNumber = VarToI("Exp", "Typ");
    		
    		if(Variables[TypeNumber].Texts.Contains(TypText))
    		{
    			int TextOffset = Variables[TypeNumber].Texts.IndexOf(TypText);
    			int MaxLen = 0;
    			
    			for(int i = 0; i < ExpNames.RowCount; i++)
    			{
    				ExpNames["IDs", i].Value = ExpanderOutputs.OutsIDs[TextOffset][i];
    				MaxLen = Math.Max(MaxLen, ExpanderOutputs.OutsIDs[TextOffset][i].Length);
    			}
    			
    			if(ExpNames.Columns["IDs"].Width == (10+(7 * MaxLen)))	return true;
    			else ExpNames.Columns["IDs"].Width = 10+(7 * MaxLen);
    			
    		}
    		else
    		{
    			println("Błąd funkcji FillExpIDs");
    		}
    		
    		return false;
    	}

    	/// <summary>
    	/// Same as FillExpIDs, using the Tukans "Typ" texts, TukansOutputs.OutsIDs and the
    	/// TukansNames grid.
    	/// </summary>
    	public bool FillTukansIDs(string TypText)
    	{
    		int TypeNumber = VarToI("Tukans", "Typ");
    		
    		if(Variables[TypeNumber].Texts.Contains(TypText))
    		{
    			int TextOffset = Variables[TypeNumber].Texts.IndexOf(TypText);
    			int MaxLen = 0;
    			
    			for(int i = 0; i < TukansNames.RowCount; i++)
    			{
    				TukansNames["IDs", i].Value = TukansOutputs.OutsIDs[TextOffset][i];
    				MaxLen = Math.Max(MaxLen, TukansOutputs.OutsIDs[TextOffset][i].Length);
    			}
    			
    			if(TukansNames.Columns["IDs"].Width == (10+(7 * MaxLen)))	return true;
    			else TukansNames.Columns["IDs"].Width = 10+(7 * MaxLen);
    		}
    		else
    		{
    			println("Błąd funkcji FillTukansIDs");
    		}
    		return false;
    	}
    	
		/// <summary>
		/// Disposes the designer's components container only on an explicit dispose, then lets the
		/// base Form dispose itself.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null)) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}    	
    }
}
