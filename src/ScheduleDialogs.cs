/*
 * Provides two modal pickers for schedule fields, one for a single date and one for an hour and
 * minute, and each returns the choice as text. Each dialog adds its input control first and then
 * calls the shared AddButtons, which places OK and Cancel below that control and sizes the form
 * around them.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsApplication1
{
    /// <summary>
    /// Okno wyboru daty harmonogramu (pole "Date" w Cell)
    /// </summary>
    public class MonthCalendarDialog : Form
    {
        public MonthCalendar Calendar = new MonthCalendar();

        public string SelectedDateString
        {
            // The result is a dotted day, month and four-digit year. Since only one date can be
            // selected, SelectionStart is the chosen day.
            get { return Calendar.SelectionStart.ToString("dd.MM.yyyy"); }
        }

        public MonthCalendarDialog()
        {
            Text = "Wybierz datę";
            Calendar.MaxSelectionCount = 1;
            Calendar.MinDate = new DateTime(2000, 1, 1);
            Calendar.MaxDate = new DateTime(2255, 12, 31);
            Calendar.Location = new Point(9, 9);
            Controls.Add(Calendar);
            AddButtons(this, Calendar.Bottom + 9);
        }

        /// <summary>
        /// Call this only after the input control has been added, because Controls[0] is read as
        /// that control when the width is worked out. In TimeDialog, with default 75-pixel buttons,
        /// the picker ends at 169 and Cancel at 165, so the client width is 178.
        /// </summary>
        public static void AddButtons(Form Dialog, int Top)
        {
            Button Ok = new Button();
            Ok.Text = "OK";
            Ok.DialogResult = DialogResult.OK;
            Ok.Location = new Point(9, Top);
            Button Cancel = new Button();
            Cancel.Text = "Anuluj";
            Cancel.DialogResult = DialogResult.Cancel;
            Cancel.Location = new Point(Ok.Right + 6, Top);
            Dialog.Controls.Add(Ok);
            Dialog.Controls.Add(Cancel);
            Dialog.AcceptButton = Ok;
            Dialog.CancelButton = Cancel;
            Dialog.ClientSize = new Size(Math.Max(Cancel.Right, Dialog.Controls[0].Right) + 9, Ok.Bottom + 9);
            Dialog.FormBorderStyle = FormBorderStyle.FixedDialog;
            Dialog.MaximizeBox = false;
            Dialog.MinimizeBox = false;
            Dialog.ShowInTaskbar = false;
            Dialog.StartPosition = FormStartPosition.CenterParent;
        }
    }

    /// <summary>
    /// Okno wyboru godziny harmonogramu (pole "Time" w Cell)
    /// </summary>
    public class TimeDialog : Form
    {
        public DateTimePicker Picker = new DateTimePicker();

        public string TimeString
        {
            // Gives the hour on a 24-hour clock and the minutes; the date part of Value is
            // dropped.
            get { return Picker.Value.ToString("HH:mm"); }
        }

        public TimeDialog()
        {
            Text = "Wybierz godzinę";
            Picker.Format = DateTimePickerFormat.Custom;
            Picker.CustomFormat = "HH:mm";
            Picker.ShowUpDown = true;
            Picker.Location = new Point(9, 9);
            Picker.Width = 160;
            Controls.Add(Picker);
            MonthCalendarDialog.AddButtons(this, Picker.Bottom + 9);
        }
    }
}
