/*
 * Starts the Windows Forms app, keeping one MainInterface in a public static field and running it
 * as the main form.
 */
using System;
using System.Windows.Forms;

namespace WindowsApplication1
{
    static class Program
    {
		static public MainInterface mi;
		/// <summary>
        /// Główny punkt wejścia dla aplikacji.
        /// </summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            // Must run before any window is created, or it throws.
            Application.SetCompatibleTextRenderingDefault(false);
			mi = new MainInterface();
            Application.Run(mi);
        }
    }
}
