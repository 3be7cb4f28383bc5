/*
 * Opens a read-only window that lists the saved payment records from AppConst.TransactionFile in
 * fixed-width columns, one line per record. The configured Baxnummer appears in the title, and a
 * record count closes the list.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;

namespace Quasarix
{
    /// <summary>
    /// Shows the report of this month's saved transactions, attempted payments included.
    /// </summary>
    public class Adminmode : Form
    {
        /// <summary>
        /// A monospaced font keeps the padded columns built by Report lined up.
        /// </summary>
        internal readonly TextBox _textBoxReport = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Font = new System.Drawing.Font("Courier New", 9f) };

        public Adminmode(Config config)
        {
            Text = "QuasaRix Admin - " + config.Baxnummer;
            Width = 800;
            Height = 500;
            _textBoxReport.Text = Report(AppConst.TransactionFile);
            Controls.Add(_textBoxReport);
        }

        internal static string Report(string pathToFile)
        {
            List<MyWeblogPayment> payments = new List<MyWeblogPayment>();
            // If the file is missing or cannot be read, the empty list passed in comes back, so
            // the report holds only the header and "0 transaksjoner".
            payments = (List<MyWeblogPayment>)GenericTools.DeSerializeFromXml(payments, pathToFile, true);
            StringBuilder report = new StringBuilder();
            report.AppendLine(string.Format("{0,-20}{1,-16}{2,10}  {3,-10}{4}", "Dato", "Bruker", "Øre", "Status", "Transaksjon"));
            foreach (MyWeblogPayment p in payments)
            {
                // A record not registered shows Forsøk, registered and confirmed shows Utført, and
                // registered but unconfirmed shows Ikke bekreftet.
                string status = p.PaymentRegistrationOk ? (p.MyWeblogConfirmed ? "Utført" : "Ikke bekreftet") : "Forsøk";
                report.AppendLine(string.Format("{0,-20}{1,-16}{2,10}  {3,-10}{4}", p.PaymentDate.ToString(AppConst.DateTimeLogFormat), p.Username, p.Amount, status, p.TransactionId));
            }
            report.AppendLine(string.Format("{0} transaksjoner", payments.Count));
            return report.ToString();
        }
    }
}
