namespace Quasarix
{
    partial class Payment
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Payment));
            this._labelSaldoLabel = new System.Windows.Forms.Label();
            this._labelSaldoAmount = new System.Windows.Forms.Label();
            this._labelName = new System.Windows.Forms.Label();
            this._buttonPay = new System.Windows.Forms.Button();
            this._textBoxAmount = new System.Windows.Forms.TextBox();
            this._statusStripPayment = new System.Windows.Forms.StatusStrip();
            this._labelToolStripStatusLabelPayment = new System.Windows.Forms.ToolStripStatusLabel();
            this._labelBrukernavn = new System.Windows.Forms.Label();
            this._labelNavnLabel = new System.Windows.Forms.Label();
            this._labelBrukerIdLabel = new System.Windows.Forms.Label();
            this._labelPaymentLabel = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this._BWAppExit = new System.ComponentModel.BackgroundWorker();
            this._menuStripPayment = new System.Windows.Forms.MenuStrip();
            this.filToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.avslutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hjelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.omToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this._statusStripPayment.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this._menuStripPayment.SuspendLayout();
            this.SuspendLayout();
            // 
            // _labelSaldoLabel
            // 
            this._labelSaldoLabel.AutoSize = true;
            this._labelSaldoLabel.Location = new System.Drawing.Point(6, 62);
            this._labelSaldoLabel.Name = "_labelSaldoLabel";
            this._labelSaldoLabel.Size = new System.Drawing.Size(37, 13);
            this._labelSaldoLabel.TabIndex = 0;
            this._labelSaldoLabel.Text = "Saldo:";
            // 
            // _labelSaldoAmount
            // 
            this._labelSaldoAmount.AutoSize = true;
            this._labelSaldoAmount.Location = new System.Drawing.Point(67, 62);
            this._labelSaldoAmount.Name = "_labelSaldoAmount";
            this._labelSaldoAmount.Size = new System.Drawing.Size(34, 13);
            this._labelSaldoAmount.TabIndex = 1;
            this._labelSaldoAmount.Text = "Beløp";
            // 
            // _labelName
            // 
            this._labelName.AutoSize = true;
            this._labelName.Location = new System.Drawing.Point(67, 42);
            this._labelName.Name = "_labelName";
            this._labelName.Size = new System.Drawing.Size(33, 13);
            this._labelName.TabIndex = 2;
            this._labelName.Text = "Navn";
            // 
            // _buttonPay
            // 
            this._buttonPay.Location = new System.Drawing.Point(135, 30);
            this._buttonPay.Name = "_buttonPay";
            this._buttonPay.Size = new System.Drawing.Size(75, 23);
            this._buttonPay.TabIndex = 1;
            this._buttonPay.Text = "Betal";
            this._buttonPay.UseVisualStyleBackColor = true;
            this._buttonPay.Click += new System.EventHandler(this._buttonPay_Click);
            // 
            // _textBoxAmount
            // 
            this._textBoxAmount.Location = new System.Drawing.Point(6, 32);
            this._textBoxAmount.Name = "_textBoxAmount";
            this._textBoxAmount.Size = new System.Drawing.Size(123, 20);
            this._textBoxAmount.TabIndex = 0;
            // 
            // _statusStripPayment
            // 
            this._statusStripPayment.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._labelToolStripStatusLabelPayment});
            this._statusStripPayment.Location = new System.Drawing.Point(0, 198);
            this._statusStripPayment.Name = "_statusStripPayment";
            this._statusStripPayment.Size = new System.Drawing.Size(269, 22);
            this._statusStripPayment.SizingGrip = false;
            this._statusStripPayment.TabIndex = 6;
            this._statusStripPayment.Text = "_statusStripPayment";
            // 
            // _labelToolStripStatusLabelPayment
            // 
            this._labelToolStripStatusLabelPayment.Font = new System.Drawing.Font("Tahoma", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this._labelToolStripStatusLabelPayment.ForeColor = System.Drawing.SystemColors.ControlText;
            this._labelToolStripStatusLabelPayment.Name = "_labelToolStripStatusLabelPayment";
            this._labelToolStripStatusLabelPayment.Size = new System.Drawing.Size(0, 17);
            // 
            // _labelBrukernavn
            // 
            this._labelBrukernavn.AutoSize = true;
            this._labelBrukernavn.Location = new System.Drawing.Point(67, 22);
            this._labelBrukernavn.Name = "_labelBrukernavn";
            this._labelBrukernavn.Size = new System.Drawing.Size(64, 13);
            this._labelBrukernavn.TabIndex = 7;
            this._labelBrukernavn.Text = "BrukerNavn";
            // 
            // _labelNavnLabel
            // 
            this._labelNavnLabel.AutoSize = true;
            this._labelNavnLabel.Location = new System.Drawing.Point(6, 42);
            this._labelNavnLabel.Name = "_labelNavnLabel";
            this._labelNavnLabel.Size = new System.Drawing.Size(36, 13);
            this._labelNavnLabel.TabIndex = 8;
            this._labelNavnLabel.Text = "Navn:";
            // 
            // _labelBrukerIdLabel
            // 
            this._labelBrukerIdLabel.AutoSize = true;
            this._labelBrukerIdLabel.Location = new System.Drawing.Point(6, 22);
            this._labelBrukerIdLabel.Name = "_labelBrukerIdLabel";
            this._labelBrukerIdLabel.Size = new System.Drawing.Size(55, 13);
            this._labelBrukerIdLabel.TabIndex = 9;
            this._labelBrukerIdLabel.Text = "Bruker ID:";
            // 
            // _labelPaymentLabel
            // 
            this._labelPaymentLabel.AutoSize = true;
            this._labelPaymentLabel.Location = new System.Drawing.Point(6, 16);
            this._labelPaymentLabel.Name = "_labelPaymentLabel";
            this._labelPaymentLabel.Size = new System.Drawing.Size(123, 13);
            this._labelPaymentLabel.TabIndex = 10;
            this._labelPaymentLabel.Text = "Ønsket beløp til betaling:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._labelPaymentLabel);
            this.groupBox1.Controls.Add(this._textBoxAmount);
            this.groupBox1.Controls.Add(this._buttonPay);
            this.groupBox1.Location = new System.Drawing.Point(12, 120);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(245, 68);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Betaling";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this._labelBrukerIdLabel);
            this.groupBox2.Controls.Add(this._labelNavnLabel);
            this.groupBox2.Controls.Add(this._labelSaldoLabel);
            this.groupBox2.Controls.Add(this._labelBrukernavn);
            this.groupBox2.Controls.Add(this._labelSaldoAmount);
            this.groupBox2.Controls.Add(this._labelName);
            this.groupBox2.Location = new System.Drawing.Point(12, 28);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(245, 86);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Saldoinformasjon";
            // 
            // _BWAppExit
            // 
            this._BWAppExit.WorkerReportsProgress = true;
            this._BWAppExit.WorkerSupportsCancellation = true;
            this._BWAppExit.DoWork += new System.ComponentModel.DoWorkEventHandler(this._BWAppExit_DoWork);
            this._BWAppExit.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this._BWAppExit_ProgressChanged);
            this._BWAppExit.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this._BWAppExit_RunWorkerCompleted);
            // 
            // _menuStripPayment
            // 
            this._menuStripPayment.BackColor = System.Drawing.SystemColors.Control;
            this._menuStripPayment.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.filToolStripMenuItem,
            this.hjelpToolStripMenuItem});
            this._menuStripPayment.Location = new System.Drawing.Point(0, 0);
            this._menuStripPayment.Name = "_menuStripPayment";
            this._menuStripPayment.Size = new System.Drawing.Size(269, 24);
            this._menuStripPayment.TabIndex = 13;
            this._menuStripPayment.Text = "menuStrip1";
            // 
            // filToolStripMenuItem
            // 
            this.filToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.avslutToolStripMenuItem});
            this.filToolStripMenuItem.Name = "filToolStripMenuItem";
            this.filToolStripMenuItem.Size = new System.Drawing.Size(29, 20);
            this.filToolStripMenuItem.Text = "&Fil";
            // 
            // avslutToolStripMenuItem
            // 
            this.avslutToolStripMenuItem.Name = "avslutToolStripMenuItem";
            this.avslutToolStripMenuItem.Size = new System.Drawing.Size(108, 22);
            this.avslutToolStripMenuItem.Text = "&Avslutt";
            this.avslutToolStripMenuItem.Click += new System.EventHandler(this._avsluTtToolStripMenuItem_Click);
            // 
            // hjelpToolStripMenuItem
            // 
            this.hjelpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.omToolStripMenuItem1});
            this.hjelpToolStripMenuItem.Name = "hjelpToolStripMenuItem";
            this.hjelpToolStripMenuItem.Size = new System.Drawing.Size(43, 20);
            this.hjelpToolStripMenuItem.Text = "&Hjelp";
            // 
            // omToolStripMenuItem1
            // 
            this.omToolStripMenuItem1.Name = "omToolStripMenuItem1";
            this.omToolStripMenuItem1.Size = new System.Drawing.Size(152, 22);
            this.omToolStripMenuItem1.Text = "&Om";
            this.omToolStripMenuItem1.Click += new System.EventHandler(this._omToolStripMenuItem1_Click);
            // 
            // Payment
            // 
            this.AcceptButton = this._buttonPay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(269, 220);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._statusStripPayment);
            this.Controls.Add(this._menuStripPayment);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this._menuStripPayment;
            this.Name = "Payment";
            this.Text = "Quasarix";
            this.Load += new System.EventHandler(this.Payment_Load);
            this._statusStripPayment.ResumeLayout(false);
            this._statusStripPayment.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this._menuStripPayment.ResumeLayout(false);
            this._menuStripPayment.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label _labelSaldoLabel;
        private System.Windows.Forms.Label _labelSaldoAmount;
        private System.Windows.Forms.Label _labelName;
        private System.Windows.Forms.Button _buttonPay;
        private System.Windows.Forms.TextBox _textBoxAmount;
        private System.Windows.Forms.StatusStrip _statusStripPayment;
        private System.Windows.Forms.Label _labelBrukernavn;
        private System.Windows.Forms.Label _labelNavnLabel;
        private System.Windows.Forms.Label _labelBrukerIdLabel;
        private System.Windows.Forms.Label _labelPaymentLabel;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ToolStripStatusLabel _labelToolStripStatusLabelPayment;
        private System.ComponentModel.BackgroundWorker _BWAppExit;
        private System.Windows.Forms.MenuStrip _menuStripPayment;
        private System.Windows.Forms.ToolStripMenuItem filToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem avslutToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hjelpToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem omToolStripMenuItem1;
    }
}
