/*
 * Builds the side panels that hold the settings of the expansion cards and of the output options.
 * ExpPanel creates a hidden panel, 260 pixels wide and docked right, with a bold title. Its
 * AddCheckBox and AddTextBox helpers each place one row below the last by advancing the shared
 * NextTop counter, so the order of calls in a subclass constructor is the order of rows on screen.
 * Each subclass keeps its controls in public fields for other code to read and write; its offset
 * and size fields are not assigned here and start at zero.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsApplication1
{
    /// <summary>
    /// Wspólna budowa paneli ustawień kart rozszerzeń (etykieta + pole w kolejnych wierszach)
    /// </summary>
    public class ExpPanel
    {
        public Panel Panel = new Panel();
        /// <summary>
        /// Y position of the next row. The title sits at 8 and each added row moves it down by 26,
        /// so the first field lands at 34 and the second at 60.
        /// </summary>
        int NextTop = 8;

        public ExpPanel(string Title)
        {
            Panel.Dock = DockStyle.Right;
            Panel.Width = 260;
            Panel.Visible = false;
            Panel.BorderStyle = BorderStyle.Fixed3D;
            Label Header = new Label();
            Header.Text = Title;
            Header.Font = new Font(Header.Font, FontStyle.Bold);
            Header.Location = new Point(8, NextTop);
            Header.AutoSize = true;
            Panel.Controls.Add(Header);
            NextTop += 26;
            // pola ukrytego panelu nie są sprawdzane (Mono przy zamykaniu okna sprawdza także ukryte pola)
            Panel.VisibleChanged += (s, e) =>
            {
                // This loop covers every control on the panel, including the title and the labels.
                // Text boxes are created with CausesValidation off, so fields added while the
                // panel is hidden stay unvalidated until the panel is first shown; at that point
                // this handler turns validation on for all of them, and hiding the panel turns it
                // off again.
                foreach (Control Field in Panel.Controls)
                    Field.CausesValidation = Panel.Visible;
            };
        }

        /// <summary>
        /// The check box spans x 8 to 248 of the 260-pixel panel. It is returned so the subclass
        /// can keep it in a field.
        /// </summary>
        protected CheckBox AddCheckBox(string Text)
        {
            CheckBox Box = new CheckBox();
            Box.Text = Text;
            Box.Location = new Point(8, NextTop);
            Box.Width = 240;
            Panel.Controls.Add(Box);
            NextTop += 26;
            return Box;
        }

        /// <summary>
        /// Adds a 100-pixel label at x 8 and a 140-pixel box at x 110, which ends at 250. Name goes
        /// to the box and Text to the label.
        /// </summary>
        protected TextBox AddTextBox(string Name, string Text)
        {
            Label Lab = new Label();
            Lab.Text = Text;
            // The label sits 3 pixels below the top of the box so that its text lines up with the
            // text inside the box.
            Lab.Location = new Point(8, NextTop + 3);
            Lab.Width = 100;
            TextBox Box = new TextBox();
            Box.Name = Name;
            // The box starts with validation off; the VisibleChanged handler turns it on once the
            // panel is visible.
            Box.CausesValidation = false;
            Box.Location = new Point(110, NextTop);
            Box.Width = 140;
            Panel.Controls.Add(Lab);
            Panel.Controls.Add(Box);
            NextTop += 26;
            return Box;
        }
    }

    /// <summary>
    /// Karta wejść
    /// </summary>
    public class ExpInputs : ExpPanel
    {
        /// <summary>
        /// This panel has only its title row and no fields.
        /// </summary>
        public ExpInputs() : base("Karta wejść")
        {
        }
    }

    /// <summary>
    /// Karta GSMv2 (offsety bezwzględne z węzła GSM mapy)
    /// </summary>
    public class ExpGSM : ExpPanel
    {
        public CheckBox Active;
        public TextBox PIN, APN, User, Pass;
        public int ActiveOffset, PINOffset, PINSize, APNOffset, APNSize, UserOffset, UserSize, PassOffset, PassSize;

        public ExpGSM() : base("Karta GSMv2")
        {
            // The call order fixes the rows: the check box at 34, then PIN, APN, user and password
            // at 60, 86, 112 and 138.
            Active = AddCheckBox("Aktywna");
            PIN = AddTextBox("PIN", "PIN");
            APN = AddTextBox("APN", "APN");
            User = AddTextBox("User", "Użytkownik");
            Pass = AddTextBox("Pass", "Hasło");
        }
    }

    /// <summary>
    /// Karta sieci LAN (offsety bezwzględne z węzła LAN mapy)
    /// </summary>
    public class ExpLAN : ExpPanel
    {
        public CheckBox Active, Secured, StaticIP;
        public TextBox RSAd, RSAe, RSAn, IP, Gateway, Mask;
        public int ActiveOffset, SecuredOffset, StaticIPOffset;
        public int RSAdOffset, RSAdSize, RSAeOffset, RSAeSize, RSAnOffset, RSAnSize;
        public int IPOffset, IPSize, GatewayOffset, GatewaySize, MaskOffset, MaskSize;

        public ExpLAN() : base("Karta sieci LAN")
        {
            Active = AddCheckBox("Aktywna");
            Secured = AddCheckBox("Połączenie szyfrowane");
            RSAd = AddTextBox("RSAd", "Klucz RSA d");
            RSAe = AddTextBox("RSAe", "Klucz RSA e");
            RSAn = AddTextBox("RSAn", "Klucz RSA n");
            // StaticIP comes after the three key boxes, so it appears below them rather than next
            // to the other two check boxes.
            StaticIP = AddCheckBox("Stały adres IP");
            IP = AddTextBox("IP", "Adres IP");
            Gateway = AddTextBox("Gateway", "Brama");
            Mask = AddTextBox("Mask", "Maska");
        }
    }

    /// <summary>
    /// Karta magistrali TUKAN (offsety względem rekordu karty)
    /// </summary>
    public class ExpTUKAN : ExpPanel
    {
        public TextBox NetAddr, MalfTime;
        /// <summary>
        /// TUKANOffset and TUKANSize have no control of their own.
        /// </summary>
        public int TUKANOffset, TUKANSize, NetAddrOffset, NetAddrSize, MalfTimeOffset, MalfTimeSize;

        public ExpTUKAN() : base("Karta magistrali TUKAN")
        {
            NetAddr = AddTextBox("NetAddr", "Adres sieci");
            MalfTime = AddTextBox("MalfTime", "Czas awarii");
        }
    }

    /// <summary>
    /// Opcje wyjść centrali (bity w dwóch bajtach z węzła Outputs mapy)
    /// </summary>
    public class ExpOutputs : ExpPanel
    {
        /// <summary>
        /// The name chbN_outM stands for option N of output M, as the texts below show.
        /// </summary>
        public CheckBox chb1_out1, chb2_out1, chb3_out1, chb4_out1, chb1_out2, chb2_out2, chb3_out2, chb4_out2;
        public int out1_offset, out2_offset;
        public int out1_op1, out1_op2, out1_op3, out1_op4, out2_op1, out2_op2, out2_op3, out2_op4;

        public ExpOutputs() : base("Opcje wyjść")
        {
            // This replaces the Right docking set by the base constructor, so the panel fills its
            // container and the 260-pixel width no longer applies.
            Panel.Dock = DockStyle.Fill;
            chb1_out1 = AddCheckBox("Wyjście 1 - opcja 1");
            chb2_out1 = AddCheckBox("Wyjście 1 - opcja 2");
            chb3_out1 = AddCheckBox("Wyjście 1 - opcja 3");
            chb4_out1 = AddCheckBox("Wyjście 1 - opcja 4");
            chb1_out2 = AddCheckBox("Wyjście 2 - opcja 1");
            chb2_out2 = AddCheckBox("Wyjście 2 - opcja 2");
            chb3_out2 = AddCheckBox("Wyjście 2 - opcja 3");
            chb4_out2 = AddCheckBox("Wyjście 2 - opcja 4");
        }
    }
}
