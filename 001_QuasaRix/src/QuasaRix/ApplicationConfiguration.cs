namespace QuasaRix {
    internal static class ApplicationConfiguration {
        /// <summary>
        ///  Den anbefalte måten å starte opp applikasjonen.
        /// </summary>
        public static void Initialize() {
            // These settings must be applied before the first form or control is created.
            System.Windows.Forms.Application.EnableVisualStyles();
            System.Windows.Forms.Application.SetCompatibleTextRenderingDefault(false);
            // Per https://aka.ms/applicationconfiguration.
        }
    }
}
