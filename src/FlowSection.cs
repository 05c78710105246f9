using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WindowsApplication1
{
    /// <summary>
    /// Sekcja przepływowa (wiersze z funkcją i jej argumentami) zbudowana z mapy FlashMap.xml
    /// </summary>
    public class FlowSection
    {
        public string Name;
        public int Ptr;                     //aktualny wskaźnik sekcji (przesuwany o wiersz sekcji nadrzędnej)
        public int Size;                    //rozmiar wiersza
        public int InitialPtr;              //wskaźnik z mapy
        public int ClearOffset;             //obszar czyszczony przy zmianie funkcji
        public int ClearSize;
        public int Units;
        public bool Visibility = true;      //false gdy mapa zawiera Invisible
        public bool Static = false;

        public FlowLayoutPanel Panel = new FlowLayoutPanel();
        public List<FlowLayoutPanel> Rows = new List<FlowLayoutPanel>();
        public List<List<Cell>> Cells = new List<List<Cell>>();         //Cells[wiersz][0] to combo funkcji
        public List<List<Variable>> Vars = new List<List<Variable>>();  //argumenty każdej funkcji
    }

    /// <summary>
    /// Wiersz sekcji przepływowej
    /// </summary>
    public class My2FlowLayoutPanel : FlowLayoutPanel
    {
    }

    /// <summary>
    /// Panel pól bitowych logiki (Tryb, Czas, Tablica Prawdy)
    /// </summary>
    public class MyFlowLayoutPanel : FlowLayoutPanel
    {
        /// <summary>
        /// Static, so one print/println pair is shared by every panel of this type.
        /// </summary>
        public static TextDelegate print;
        public static TextDelegate println;
    }

    /// <summary>
    /// Tabela nazw wejść/wyjść ekspanderów i modułów TUKAN
    /// </summary>
    public class MyDataGridView : DataGridView
    {
    }

    /// <summary>
    /// Kolumna "Kasuj" - przycisk usuwający wiersz (obsługa w FlashEraseRow)
    /// </summary>
    public class DataGridViewImageButtonDeleteColumn : DataGridViewButtonColumn
    {
        /// <summary>
        /// UseColumnTextForButtonValue makes every row's button show "X", whatever the cell value.
        /// The column keeps a fixed 40 px width.
        /// </summary>
        public DataGridViewImageButtonDeleteColumn()
        {
            Text = "X";
            UseColumnTextForButtonValue = true;
            Width = 40;
            Resizable = DataGridViewTriState.False;
        }
    }
}
