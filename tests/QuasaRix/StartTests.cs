/*
 * Runs the built program end to end through ProgramRunner, each test in a fresh home folder, and
 * checks the exit code and what the program wrote to config.xml and log.txt. The constructor takes
 * ProgramFixture only so that the collection's servers are running and AppConst.myWebLogServiceUrl
 * is set before ProgramRunner reads it. The steps name window titles and button texts as patterns,
 * so they must match the program's own texts.
 */
using Xunit;

namespace ProgramTests
{
    [Collection("program")]
    public class StartTests
    {
        public StartTests(ProgramFixture fixture)
        {
        }

        [Fact]
        public void FirstStartWritesADefaultConfigAndAsksForTheBaxnummer()
        {
            ProgramRunner program = new ProgramRunner();

            // On a first start the steps confirm a box, save the config form, accept the message
            // that the Baxnummer is not configured, save again and then cancel the login.
            int exit = program.Run("", 120,
                "wait_window Verifiser", "press ^OK$",
                "wait_window 'QuasaRix Config'", "press ^Lagre$",
                "wait_window 'Baxnummer ikke konfigurert'", "press ^OK$",
                "wait_window 'QuasaRix Config'", "press ^Lagre$",
                "wait_window 'Logg inn'", "press ^Avbryt$");

            // On failure, program.Output shows the script's output, including any "no window" line
            // from a failed step, which ends the run with 99.
            Assert.True(exit == 0, program.Output);
            Assert.Contains("<Baxnummer>000000</Baxnummer>", program.Read("config.xml"));
            Assert.Contains("<TerminalType>Point</TerminalType>", program.Read("config.xml"));
            Assert.Contains("Cancel clicked", program.Read("log.txt"));
        }

        [Fact]
        public void ConfigWordOpensTheConfigFormAndEnds()
        {
            ProgramRunner program = new ProgramRunner();
            program.WriteConfig("123456", "Point");

            // With -config the program should save the config and end without starting the login
            // form.
            int exit = program.Run("-config", 60, "wait_window 'QuasaRix Config'", "press ^Lagre$");

            Assert.True(exit == 0, program.Output);
            Assert.Contains("config.xml saved", program.Read("log.txt"));
            Assert.DoesNotContain("Starting login form", program.Read("log.txt"));
        }

        [Fact]
        public void UnknownTerminalTypeEndsWith199()
        {
            ProgramRunner program = new ProgramRunner();
            program.WriteConfig("123456", "Telefon");

            // An unrecognized TerminalType is expected to show a box and end the program with exit
            // code 199.
            int exit = program.Run("", 60, "wait_window 'Ukjent terminaltype'", "press ^OK$");

            Assert.True(exit == 199, program.Output);
        }

        [Fact]
        public void KioskModeLogsInAndFilAvsluttQuits()
        {
            ProgramRunner program = new ProgramRunner();
            program.WriteConfig("123456", "Point");

            // The two clicks are offsets within the main window, expected to open the menu and
            // choose its quit item, so they depend on that window's layout.
            int exit = program.Run("kioskmode 404-airtest TEST_PASSWORD_PLACEHOLDER", 60,
                "wait_window '^Quasarix$'", "click 28 33", "click 76 58");

            Assert.True(exit == 0, program.Output);
            Assert.Contains("Login to MyWebLog accepted", program.Read("log.txt"));
            Assert.Contains("Quitting application", program.Read("log.txt"));
        }

        [Fact]
        public void TestModeFillsTheTestUserAndThePaymentFormClosesWhenIdle()
        {
            ProgramRunner program = new ProgramRunner();
            program.WriteConfig("123456", "Point");

            // Only login is pressed; once wait_window finds the main window, the program must
            // close by itself through inactivity within 240 s.
            int exit = program.Run("-testmode", 240, "wait_window 'Logg inn'", "press ^OK$", "wait_window '^Quasarix$'");

            Assert.True(exit == 0, program.Output);
            Assert.Contains("User 404-airtest (Test Flyger) successfully logged on", program.Read("log.txt"));
            Assert.Contains("Application closing due to inactivity", program.Read("log.txt"));
        }
    }
}
