namespace Quasarix
{
    partial class LoginForm
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(LoginForm));
            this._buttonOK = new System.Windows.Forms.Button();
            this._textBoxUsername = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this._textBoxPassword = new System.Windows.Forms.TextBox();
            this._buttonAvbryt = new System.Windows.Forms.Button();
            this._backgroundWorkerLogon = new System.ComponentModel.BackgroundWorker();
            this._statusStripLoginForm = new System.Windows.Forms.StatusStrip();
            this._toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this._statusStripLoginForm.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // _buttonOK
            // 
            this._buttonOK.Location = new System.Drawing.Point(115, 108);
            this._buttonOK.Name = "_buttonOK";
            this._buttonOK.Size = new System.Drawing.Size(75, 23);
            this._buttonOK.TabIndex = 2;
            this._buttonOK.Text = "Ok";
            this._buttonOK.UseVisualStyleBackColor = true;
            this._buttonOK.Click += new System.EventHandler(this.button1_Click);
            // 
            // _textBoxUsername
            // 
            this._textBoxUsername.Location = new System.Drawing.Point(6, 43);
            this._textBoxUsername.Name = "_textBoxUsername";
            this._textBoxUsername.Size = new System.Drawing.Size(184, 20);
            this._textBoxUsername.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 27);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(62, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Brukernavn";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 66);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(45, 13);
            this.label2.TabIndex = 4;
            this.label2.Text = "Passord";
            // 
            // _textBoxPassword
            // 
            this._textBoxPassword.Location = new System.Drawing.Point(6, 82);
            this._textBoxPassword.Name = "_textBoxPassword";
            this._textBoxPassword.Size = new System.Drawing.Size(184, 20);
            this._textBoxPassword.TabIndex = 1;
            this._textBoxPassword.UseSystemPasswordChar = true;
            // 
            // _buttonAvbryt
            // 
            this._buttonAvbryt.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this._buttonAvbryt.Location = new System.Drawing.Point(9, 108);
            this._buttonAvbryt.Name = "_buttonAvbryt";
            this._buttonAvbryt.Size = new System.Drawing.Size(75, 23);
            this._buttonAvbryt.TabIndex = 3;
            this._buttonAvbryt.Text = "Avbryt";
            this._buttonAvbryt.UseVisualStyleBackColor = true;
            this._buttonAvbryt.Click += new System.EventHandler(this._buttonAvbryt_Click);
            // 
            // _backgroundWorkerLogon
            // 
            this._backgroundWorkerLogon.WorkerReportsProgress = true;
            this._backgroundWorkerLogon.WorkerSupportsCancellation = true;
            this._backgroundWorkerLogon.DoWork += new System.ComponentModel.DoWorkEventHandler(this._backgroundWorkerLogon_DoWork);
            this._backgroundWorkerLogon.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this._backgroundWorkerLogon_ProgressChanged);
            this._backgroundWorkerLogon.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._backgroundWorkerLogon_RunWorkerCompleted);
            // 
            // _statusStripLoginForm
            // 
            this._statusStripLoginForm.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._toolStripStatusLabel});
            this._statusStripLoginForm.Location = new System.Drawing.Point(0, 170);
            this._statusStripLoginForm.Name = "_statusStripLoginForm";
            this._statusStripLoginForm.Size = new System.Drawing.Size(257, 22);
            this._statusStripLoginForm.TabIndex = 6;
            this._statusStripLoginForm.Text = "statusStrip1";
            // 
            // _toolStripStatusLabel
            // 
            this._toolStripStatusLabel.Name = "_toolStripStatusLabel";
            this._toolStripStatusLabel.Size = new System.Drawing.Size(0, 17);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._buttonAvbryt);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this._buttonOK);
            this.groupBox1.Controls.Add(this._textBoxPassword);
            this.groupBox1.Controls.Add(this._textBoxUsername);
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(230, 145);
            this.groupBox1.TabIndex = 7;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Påloggingsinformasjon";
            // 
            // LoginForm
            // 
            this.AcceptButton = this._buttonOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this._buttonAvbryt;
            this.ClientSize = new System.Drawing.Size(257, 192);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._statusStripLoginForm);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "LoginForm";
            this.Text = "Logg inn";
            this.Load += new System.EventHandler(this.LoginForm_Load);
            this._statusStripLoginForm.ResumeLayout(false);
            this._statusStripLoginForm.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button _buttonOK;
        private System.Windows.Forms.TextBox _textBoxUsername;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox _textBoxPassword;
        private System.Windows.Forms.Button _buttonAvbryt;
        private System.ComponentModel.BackgroundWorker _backgroundWorkerLogon;
        private System.Windows.Forms.StatusStrip _statusStripLoginForm;
        private System.Windows.Forms.ToolStripStatusLabel _toolStripStatusLabel;
        private System.Windows.Forms.GroupBox groupBox1;
    }
}
