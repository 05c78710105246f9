using System;
using System.Collections.Generic;

namespace WindowsApplication1
{
    /// <summary>
    /// Static holder for the history area read from device flash. Ptr, Size, Units and all offsets
    /// must be set before FlashToDays runs. YearOff, MonthOff, DayOff and EntriesOff are relative
    /// to a block. HourOff through TextOff are relative to an entry.
    /// </summary>
    public static class History
    {
        /// <summary>
        /// Delegat pozwalający na wyświetlanie informacji o postępach w działaniu procedury
        /// </summary>
        public static TextDelegate print;
        public static TextDelegate println;


        /// <summary>
        /// Delegat do metody wyciągającej zmienne z sekcji pliku konfiguracyjnego
        /// </summary>
        public static CStringReadHandler CStringRead;

        /// <summary>
        /// Zmienna publiczna przechowująca zawartość flash'a urządzenia
        /// </summary>
        public static byte[] Flash;

        /// <summary>
        /// Wskaźnik bazowy wyznaczający miejsce od którego zaczyna się obszar pamięci flash dla bloków historii
        /// </summary>
        public static int Ptr;

        /// <summary>
        /// Rozmiar pojedynczego bloku historii w bajtach
        /// </summary>
        public static int Size;

        /// <summary>
        /// Całkowita liczba bloków historii
        /// </summary>
        public static int Units;

        /// <summary>
        /// Offset pola roku
        /// </summary>
        public static int YearOff;

        /// <summary>
        /// Offset pola miesiąca
        /// </summary>
        public static int MonthOff;

        /// <summary>
        /// Offset pola dnia
        /// </summary>
        public static int DayOff;

        /// <summary>
        /// Offset początku pierwszego wpisu w dniu
        /// </summary>
        public static int EntriesOff;

        /// <summary>
        /// Offset pola godziny
        /// </summary>
        public static int HourOff;

        /// <summary>
        /// Offset pola minut
        /// </summary>
        public static int MinuteOff;

        /// <summary>
        /// Offset pola sekund
        /// </summary>
        public static int SecondOff;

        /// <summary>
        /// Offset pola komendy
        /// </summary>
        public static int CommandOff;

        /// <summary>
        /// Offset pola priorytetu
        /// </summary>
        public static int PriorityOff;

        /// <summary>
        /// Offset tekstu
        /// </summary>
        public static int TextOff;

        /// <summary>
        /// Numer zawierający indeks bloku historii w którym jesteśmy aktualnie
        /// </summary>
        static int Current;

        /// <summary>
        /// Ilość bloków z danymi do przetworzenia
        /// </summary>
        static int Remaining;


        /// <summary>
        /// Wyszukuje stosownie do wskaźnika bazowego gdzie zaczyna się historia (Populacja 1) i ile
        /// nastepnych bloków zawiera dane (Populacja 2)
        /// </summary>
        static void FindBeginning()
        {
            // Block 0's first byte is the reference. The first block whose first byte differs from
            // it marks the boundary where history either wraps or ends.
            byte refbyte = Flash[Ptr]; //Początkowa wartość z bazowego wskaźnika
            for (int l = 0; l < Units; l++) //Sprawdź wszystkie bloki
            {
                int ptr = Ptr + l * Size; //Wyznacz wskaźnik bloku
                if (Flash[ptr] != refbyte) //Jeżeli wartość w tym bloku jest inna niż w bazowym
                {
                    // 0xFF in any date field means the differing block was never written. History
                    // has not wrapped, so it starts at block 0 and only the l blocks before this
                    // one hold data.
                    if (Flash[ptr + YearOff] == 0xFF || Flash[ptr + MonthOff] == 0xFF || Flash[ptr + DayOff] == 0xFF) //Sprawdź pola miesiąca, dnia, i roku
                    {
                        Current = 0; //Aktualny blok jest 1 blokiem
                        Remaining = l; //W buforze znajduje się tyle bloków do przerobienia
                    }
                    else
                    {
                        // The differing block is written, so the ring has wrapped and this block
                        // is the oldest. All Units blocks are read, starting here.
                        Current = l; //Ten blok jest pierwszym blokiem
                        Remaining = Units; //Do przetworzenia wszystkie bloki
                    }
                    return; //Zakończ wyszukiwanie
                }
            }
            //Ta wartość jest taka sama we wszystkich blokach, może znaczyć to że wszystkie zawierają
            //albo `0` albo `FF`.
            if (Flash[Ptr + YearOff] == 0xFF || Flash[Ptr + MonthOff] == 0xFF || Flash[Ptr + DayOff] == 0xFF) //Sprawdź pola miesiąca, dnia, i roku
            {
                // Reached only when every block shares the first byte. Erased date fields in block
                // 0 mean there is no history at all. Otherwise all blocks are full and reading
                // starts at block 0.
                Current = 0; //Aktualny blok jest 1 blokiem
                Remaining = 0; //Nie ma wstępnych danych do przetworzenia
            }
            else
            {
                Current = 0; //Aktualny blok jest 1 blokiem
                Remaining = Units; //Do przetworzenia wszystkie bloki
            }
        }
        
        /// <summary>
        /// Przetwarza zawartość flash'a urządzenia na wartości czytelne dla operatora i inne metody
        /// </summary>
        public static void FlashToDays()
        {
            // FindBeginning must run first because it sets Current and Remaining for this loop.
            // Days is cleared on every call, so repeated calls never duplicate days.
            FindBeginning(); //Znajdź przedział bloków do przetworzenia

            Days.Clear(); //Wyczyść listę aktualnych wartości
            for (int l = 0; l < Remaining; l++) //Przetwórz wszystkie bloki które nie były puste
            {
                try
                {
                    //Pierwszy krok, wyciągnij pojedynczy dzień
                    int ptr = Ptr + Current * Size; //Offset bloku na którym pracujemy

                    // The date setters throw on out-of-range values, so the catch below drops the
                    // whole block before the Day is added.
                    Day tday = new Day(); //Objekt wyniku
                    tday.Year = Flash[ptr + YearOff]; //Roku
                    tday.Month = Flash[ptr + MonthOff]; //Miesiąca
                    tday.DayOfMonth = Flash[ptr + DayOff]; //Dnia

                    // Consecutive blocks with the same date merge into one Day, so one day can
                    // span several blocks. Only the directly preceding Day is compared, so a
                    // repeated date after a different one starts a new Day.
                    bool AddPair;
                    if (l == 0 || Days.Count == 0)
                        AddPair = true;
                    else
                        if (Days[Days.Count - 1].Year == tday.Year && Days[Days.Count - 1].Month == tday.Month && Days[Days.Count - 1].DayOfMonth == tday.DayOfMonth) AddPair = false;
                        else AddPair = true;

                    if (AddPair)
                    {
                        Days.Add(tday);
                    }

                    // Day is a class, so entries added to activeday go straight into the Day held
                    // in Days, including a Day created by an earlier block.
                    Day activeday = Days[Days.Count-1];

                    //Drugi krok, przetwórz wpisy
                    for (int e = EntriesOff; ; )
                    {
                        //Dodaj wpis, sprawdzaj czy długość mieści się w granicach wartości zakresu i czy zgadzają się dwie wartości określające jego rozmiar
                        Entry tentry = new Entry(); //Objekt wyniku
                        // Each entry starts with its total length in bytes, and the same value is
                        // repeated in its last byte. 0xFF here means no further entries in this
                        // block.
                        int ls = Flash[ptr + e]; //Rozmiar
                        if (ls == 0xFF) break; //Flash[ptr + e] == 0xFF - brak wpisu, koniec listy

                        if (ls < 9 || ls > 240) //Rozmiar poza granicami dozwolonymi
                        {
                            println("HISTORIA: Błędna długość wpisu historii. " + "Blok: " + Current.ToString() + ", Index: " + e.ToString());
                            throw new Exception();
                        }

                        if (ls != Flash[ptr + e + ls - 1]) //Rozmiary nie zgadzają się z granicowymi wartościami
                        {
                            println("HISTORIA: We wpisie historii nie zgadzają się długości wpisu. "+"Blok: " + Current.ToString() + ", Index: " + e.ToString());
                            throw new Exception();
                        }

                        // After this check e + ls never exceeds Size, so e either reaches Size
                        // exactly or stays below it.
                        if (ls > Size - e) //Nie mieścimy się w obszarze
                        {
                            println("HISTORIA: Wpis historii jest dłuższy niż pozwala na to rozmiar bloku. "+ "Blok: " + Current.ToString()+", Index: "+e.ToString());
                            throw new Exception();
                        }

                        tentry.Hour = Flash[ptr + e + HourOff]; //Godziny
                        tentry.Minute = Flash[ptr + e + MinuteOff]; //Minuty
                        tentry.Second = Flash[ptr + e + SecondOff]; //Sekundy
                        tentry.Command = Flash[ptr + e + CommandOff]; //Kod komendy
                        tentry.Priority = Flash[ptr + e + PriorityOff]; //Priorytet
                        // The text runs from TextOff up to, but not including, the trailing length
                        // byte. Example: ls = 20 and TextOff = 8 give 11 text bytes at e+8..e+18,
                        // with the length repeated at e+19.
                        int size = ls - TextOff - 1; //Rozmiar tekstu
                        tentry.Text = CStringRead(Flash, ptr + e + TextOff, size); //Tekst komunikatu
                        // Entry is a struct, so the list receives a copy of tentry.
                        activeday.Entries.Add(tentry);

                        e += ls; //Wskaż na następny wpis
                        // A block filled exactly to Size has no 0xFF terminator, so the loop stops
                        // here rather than reading past the block.
                        if (e == Size)
                        {
                            break;
                        }
                    }
                }
                catch
                {
                    // Any exception in the block lands here, whether from a setter or a length
                    // check. Entries already added to a Day before the failure stay in it. println
                    // is called here and in the setters, so it must be assigned before FlashToDays
                    // runs.
                    println("HISTORIA: Błąd podczas dodawania dnia z bloku nr " + Current.ToString() + ". Blok został pominięty.");
                }

                //Sprawdź pole koniec - jeżeli koniec to koniec, jeżeli nie to kontynuuj dalej w pętli
                if (Current == Units - 1) Current = 0; //Wróc na początek jąk osiągnięto koniec bloków
                else Current++;

                // After advancing, and wrapping from the last block to block 0, reading stops
                // early if the next block has an erased date field, even when Remaining is not
                // used up.
                int ptr2 = Ptr + Current * Size;
                if (Flash[ptr2 + YearOff] == 0xFF || Flash[ptr2 + MonthOff] == 0xFF || Flash[ptr2 + DayOff] == 0xFF) //Sprawdź pola miesiąca, dnia, i roku
                    return;
            }
        }

        /// <summary>
        /// Filled by FlashToDays in read order, starting from the oldest block.
        /// </summary>
        public static List<Day> Days = new List<Day>();
        public class Day
        {
            byte year;
            byte month;
            byte dayofmonth;

            /// <summary>
            /// Rok
            /// </summary>
            public byte Year
            {
                get { return year; }
                set 
                {
                    // Two-digit year; ToString prints it as 20YY.
                    if (value >= 0 && value <= 99)
                        year = value;
                    else
                    {
                        println("HISTORIA: Nieprawidłowe pole roku o wartości: " + value.ToString());
                        throw new Exception();
                    }
                }
            }

            /// <summary>
            /// Miesiąc
            /// </summary>
            public byte Month
            {
                get { return month; }
                set 
                {
                    if (value >= 1 && value <= 12)
                        month = value;
                    else
                    {
                        println("HISTORIA: Nieprawidłowe pole miesiąca o wartości: " + value.ToString());
                        throw new Exception();
                    }
                }
            }

            /// <summary>
            /// Dzień
            /// </summary>
            public byte DayOfMonth
            {
                get { return dayofmonth; }
                set 
                {
                    if (value >= 1 && value <= 31)
                        dayofmonth = value;
                    else
                    {
                        println("HISTORIA: Nieprawidłowe pole dnia o wartości: " + value.ToString());
                        throw new Exception();
                    }
                }
            }

            public List<Entry> Entries = new List<Entry>();

            /// <summary>
            /// Entries with priority 0, 1 and 2 are shown only when Critical, Normal and Detail are
            /// set, respectively. Each shown entry goes on its own line below the day header.
            /// </summary>
            public string Print(bool Critical, bool Normal, bool Detail)
            {                
                string text = "Dzień " + this.ToString();

                bool EntryEnabled;
                foreach (Entry e in this.Entries)
	            {
                    EntryEnabled = true;
                    switch (e.Priority)
		            {
                        case 0:
                            if (!Critical) EntryEnabled = false;
                            break;
                        case 1:
                            if (!Normal) EntryEnabled = false;
                            break;
                        case 2:
                            if (!Detail) EntryEnabled = false;
                            break;
		            }
                    if (EntryEnabled)
                    {
                        text += "\r\n";
                        text += e.ToString();
                    }
	            }
                return text;
            }

            public override string ToString()
            {
                string monthname = "";
                switch (this.Month)
                {
                    case 1: monthname = "stycznia"; break;
                    case 2: monthname = "lutego"; break;
                    case 3: monthname = "marca"; break;
                    case 4: monthname = "kwietnia"; break;
                    case 5: monthname = "maja"; break;
                    case 6: monthname = "czerwca"; break;
                    case 7: monthname = "lipca"; break;
                    case 8: monthname = "sierpnia"; break;
                    case 9: monthname = "września"; break;
                    case 10: monthname = "października"; break;
                    case 11: monthname = "listopada"; break;
                    case 12: monthname = "grudnia"; break;
                }
                // Example: DayOfMonth 5, Month 5 and Year 7 give "5 maja 2007", because PadLeft
                // turns 7 into "07".
                string ret = this.DayOfMonth + " " + monthname + " 20" + this.Year.ToString().PadLeft(2, '0');
                return ret;
            }
        }

        public struct Entry
        {
            byte hour;
            byte minute;
            byte second;
            short command;
            byte priority;
            string text;

            /// <summary>
            /// Godzina
            /// </summary>
            public byte Hour
            {
                get { return hour; }
                set 
                {
                    if (value <= 23)
                        hour = value;
                    else
                    {
                        println("HISTORIA: Nieprawidłowe pole godziny o wartości: " + value.ToString());
                        throw new Exception();
                    }
                }
            }

            /// <summary>
            /// Minuta
            /// </summary>
            public byte Minute
            {
                get { return minute; }
                set
                {
                    // Minute and Second both accept values from 0 to 60.
                    if (value <= 60)
                        minute = value;
                    else
                    {
                        println("HISTORIA: Nieprawidłowe pole minuty o wartości: " + value.ToString());
                        throw new Exception();
                    }
                }
            }

            /// <summary>
            /// Sekunda
            /// </summary>
            public byte Second
            {
                get { return second; }
                set
                {
                    if (value <= 60)
                        second = value;
                    else
                    {
                        println("HISTORIA: Nieprawidłowe pole sekundy o wartości: " + value.ToString());
                        throw new Exception();
                    }
                }
            }

            /// <summary>
            /// Komenda
            /// </summary>
            public short Command
            {
                get { return command; }
                set {
                    command = value;
                }
            }

            /// <summary>
            /// Priorytet
            /// </summary>
            public byte Priority
            {
                get { return priority; }
                set
                {
                    // The range 0..2 matches the three filters in Day.Print.
                    if (value >= 0 && value <= 2)
                        priority = value;
                    else
                    {
                        println("HISTORIA: Nieprawidłowe pole priorytetu o wartości: " + value.ToString());
                        throw new Exception();
                    }
                }
            }

            /// <summary>
            /// Tekst
            /// </summary>
            public string Text
            {
                get { return text; }
                set
                {
                    text = value;
                }
            }

            public override string ToString()
            {
                string ret = "";
                ret += this.Hour.ToString().PadLeft(2, '0') + ":" + this.Minute.ToString().PadLeft(2, '0') + ":" + this.Second.ToString().PadLeft(2, '0');
                // Text must not be null here, and a default Entry has no text.
                char[] ctext = this.Text.ToCharArray();
                ret += " ";
                // ISpc is the width of "HH:MM:SS ", which is 9 characters. Continuation lines of a
                // multi-line text therefore line up under the first text character.
                int ISpc = ret.Length;
                for (int l = 0; l < ctext.Length; l++)
                {
                    // A 0x0A byte in the text starts a new line. It is replaced with CRLF followed
                    // by ISpc spaces.
                    if ((byte)ctext[l] == 0x0A)
                        ret += "\r\n" + new string(' ', ISpc);
                    else
                        ret += ctext[l];
                }
                return ret;
            }
        }
    }
}
