/*
 * Shows a window with one centred label giving the program name and the running assembly's
 * version.
 */
using System.Reflection;
using System.Windows.Forms;

namespace Quasarix
{
    /// <summary>
    /// The program's name and version.
    /// </summary>
    public class AboutBox : Form
    {
        public AboutBox()
        {
            Text = "Om QuasaRix";
            Controls.Add(new Label
            {
                Dock = DockStyle.Fill,
                TextAlign = System.Drawing.ContentAlignment.MiddleCenter,
                Text = "QuasaRix " + Assembly.GetExecutingAssembly().GetName().Version
            });
        }
    }
}
