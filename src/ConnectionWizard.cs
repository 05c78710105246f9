/*
 * Builds a small fixed dialog for two steps: choose a serial port and open or close it, then
 * download settings, upload settings or scan for expansion cards. Every action is done by public
 * members of the main window reached through Program.mi, and the dialog only passes on the chosen
 * port name and keeps its own controls in step. After a successful open, or after any close, the
 * main window's matching button method is called as well, so both windows show the same port
 * state.
 */
using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace WindowsApplication1
{
    /// <summary>
    /// Kreator połączenia: wybór portu, otwarcie/zamknięcie, pobranie i wysłanie ustawień, wyszukanie kart rozszerzeń.
    /// Działa przez publiczne metody okna głównego (Program.mi), przyciski podążają za stanem portu.
    /// </summary>
    public class ConnectionWizard : Form
    {
        public ComboBox PortNameCombo = new ComboBox();
        public Button OpenPortButton = new Button();
        public Button ClosePortButton = new Button();
        public Button DownloadButton = new Button();
        public Button UploadButton = new Button();
        public Button ExpScanButton = new Button();

        public ConnectionWizard()
        {
            Text = "Kreator połączenia";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(300, 226);

            Label PortLabel = new Label();
            PortLabel.Text = "1. Wybierz port szeregowy i otwórz go:";
            PortLabel.Location = new Point(12, 12);
            PortLabel.AutoSize = true;
            Controls.Add(PortLabel);

            PortNameCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            // Port names are read only once, here, so a port that appears later is listed only in
            // a newly built dialog. With no ports found, nothing is selected and the combo text
            // stays empty.
            PortNameCombo.Items.AddRange(SerialPort.GetPortNames());
            if (PortNameCombo.Items.Count > 0)
                PortNameCombo.SelectedIndex = 0;
            PortNameCombo.Location = new Point(12, 36);
            PortNameCombo.Width = 276;
            Controls.Add(PortNameCombo);

            AddButton(OpenPortButton, "Otwórz port", 12, 64, OpenPortButton_Click);
            AddButton(ClosePortButton, "Zamknij port", 156, 64, ClosePortButton_Click);

            Label CommandLabel = new Label();
            CommandLabel.Text = "2. Wybierz polecenie:";
            CommandLabel.Location = new Point(12, 104);
            CommandLabel.AutoSize = true;
            Controls.Add(CommandLabel);

            AddButton(DownloadButton, "Pobierz ustawienia", 12, 128, DownloadButton_Click);
            AddButton(UploadButton, "Wyślij ustawienia", 156, 128, UploadButton_Click);
            AddButton(ExpScanButton, "Wyszukaj karty rozszerzeń", 12, 164, ExpScanButton_Click);
            // AddButton makes every button 132 px wide. This one is widened afterwards to span
            // both columns: 12 + 276 = 288, which matches the combo's right edge.
            ExpScanButton.Width = 276;

            // The starting state follows the main window, so a dialog opened while the port is
            // already open shows it locked and does not offer a second open.
            if (Program.mi.isPortOpen())
                OpenPort_DisableEnableLocalButtons();
            else
                ClosePort_DisableEnableLocalButtons();
        }

        void AddButton(Button Btn, string Text, int X, int Y, EventHandler Click)
        {
            Btn.Text = Text;
            Btn.Location = new Point(X, Y);
            Btn.Size = new Size(132, 27);
            Btn.Click += Click;
            Controls.Add(Btn);
        }

        public void OpenPort_DisableEnableLocalButtons()
        {
            // Shows the port the main window holds, which can differ from the combo's first entry
            // when the dialog opens on a port that is already open.
            PortNameCombo.Text = Program.mi.PortName;
            PortNameCombo.Enabled = false;
            OpenPortButton.Enabled = false;
            ClosePortButton.Enabled = true;
            DownloadButton.Enabled = true;
            UploadButton.Enabled = true;
            ExpScanButton.Enabled = true;
        }

        public void ClosePort_DisableEnableLocalButtons()
        {
            PortNameCombo.Enabled = true;
            OpenPortButton.Enabled = true;
            ClosePortButton.Enabled = false;
            DownloadButton.Enabled = false;
            UploadButton.Enabled = false;
            ExpScanButton.Enabled = false;
        }

        void OpenPortButton_Click(object sender, EventArgs e)
        {
            Program.mi.PortName = PortNameCombo.Text;
            Program.mi.OpenPort();
            // If the main window could not open the port, both windows keep their closed-state
            // controls and the user can pick another port.
            if (!Program.mi.isPortOpen())
                return;
            Program.mi.OpenPort_DisableEnableLocalButtons();
            OpenPort_DisableEnableLocalButtons();
        }

        void ClosePortButton_Click(object sender, EventArgs e)
        {
            // There is no open check here, so a click always switches both windows to the closed
            // state.
            Program.mi.ClosePort();
            Program.mi.ClosePort_DisableEnableLocalButtons();
            ClosePort_DisableEnableLocalButtons();
        }

        void DownloadButton_Click(object sender, EventArgs e)
        {
            // Each of the three commands passes the wizard's own button as sender to the main
            // window's menu handler.
            Program.mi.DownloadItem_Click(sender, e);
        }

        void UploadButton_Click(object sender, EventArgs e)
        {
            Program.mi.UploadItem_Click(sender, e);
        }

        void ExpScanButton_Click(object sender, EventArgs e)
        {
            Program.mi.ExpScanItem_Click(sender, e);
        }
    }
}
