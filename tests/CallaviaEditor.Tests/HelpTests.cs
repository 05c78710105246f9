/*
 * Checks the Help and About menu items: a missing help PDF is reported in a message box, and the
 * About form shows the application version in its label.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using WindowsApplication1;
using Xunit;

namespace CallaviaEditor.Tests
{
    public class HelpTests
    {
        [Fact]
        public void MissingHelpFileIsReported()
        {
            // The test holds only when the PDF is absent from the working directory, so this is
            // asserted first.
            Assert.False(File.Exists("Pomoc Edytora Systemu Callavia.pdf"));
            MainInterface Mi = Ui.Editor(false);
            try
            {
                // Posted because the message box is modal; Ui.Answer closes it with OK and returns
                // its text.
                Ui.Post(() => Ui.Menu(Mi, "HelpItem").PerformClick());
                Assert.Equal("Plik pomocy nie został znaleziony, upewnij się, że jest w katalogu z aplikacją.", Ui.Answer(DialogResult.OK));
            }
            finally { Ui.Close(Mi); }
        }

        [Fact]
        public void AboutShowsTheApplicationVersion()
        {
            MainInterface Mi = Ui.Editor(false);
            try
            {
                Ui.Post(() => Ui.Menu(Mi, "AboutItem").PerformClick());
                Form About = null;
                Ui.WaitFor(() => (About = Ui.Dialog(f => f is WindowsApplication1.Help)) != null);
                Assert.Equal("Wersja aplikacji 1.01", Ui.Run(() => ((WindowsApplication1.Help)About).VersionLabel.Text));
                Ui.Run(() => About.Close());
            }
            finally { Ui.Close(Mi); }
        }
    }
}
