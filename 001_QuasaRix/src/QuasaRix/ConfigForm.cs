/*
 * Shows the shared Config in a property grid and, when Lagre is clicked or Enter is pressed,
 * writes it to AppConst.ConfigFilePath, logs the save and closes.
 */
using System;
using System.Windows.Forms;

namespace Quasarix
{
    /// <summary>
    /// Edits every setting in config.xml and saves it.
    /// </summary>
    public class ConfigForm : Form
    {
        private readonly Config _config;
        internal readonly PropertyGrid _grid = new PropertyGrid { Dock = DockStyle.Fill };
        internal readonly Button _buttonSave = new Button { Text = "Lagre", Dock = DockStyle.Bottom };

        public ConfigForm(Config config)
        {
            _config = config;
            Text = "QuasaRix Config";
            Width = 420;
            Height = 480;
            // The grid edits the passed instance directly, so changes reach the rest of the
            // program even if the form is closed without saving.
            _grid.SelectedObject = config;
            _buttonSave.Click += _buttonSave_Click;
            Controls.Add(_grid);
            Controls.Add(_buttonSave);
            AcceptButton = _buttonSave;
            ActiveControl = _buttonSave;
        }

        private void _buttonSave_Click(object sender, EventArgs e)
        {
            GenericTools.SerializeToXml(_config, AppConst.ConfigFilePath);
            GenericTools.Logger("config.xml saved", AppConst.logfile);
            Close();
        }
    }
}
