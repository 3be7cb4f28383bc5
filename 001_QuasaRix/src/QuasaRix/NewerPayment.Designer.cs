using System.ComponentModel;
using System.Windows.Forms;

namespace QuasaRix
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
            this._buttonReceipt = new System.Windows.Forms.Button();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this._BWAppExit = new System.ComponentModel.BackgroundWorker();
            this._menuStripPayment = new System.Windows.Forms.MenuStrip();
            this.filToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.avslutToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hjelpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.omToolStripMenuItem1 = new System.Windows.Forms.ToolStripMenuItem();
            this.leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.beregnBeløpInklToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.gjennomførDagsavslutningToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this._groupboxReceipt = new System.Windows.Forms.GroupBox();
            this._buttonPrint = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this._comboBoxPrinters = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this._textBoxReceiptMailAdress = new System.Windows.Forms.TextBox();
            this._richTextBoxDisclaimer = new System.Windows.Forms.RichTextBox();
            this._groupBoxGebyr = new System.Windows.Forms.GroupBox();
            this._statusStripPayment.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this._menuStripPayment.SuspendLayout();
            this._groupboxReceipt.SuspendLayout();
            this._groupBoxGebyr.SuspendLayout();
            this.SuspendLayout();
            // 
            // _labelSaldoLabel
            // 
            this._labelSaldoLabel.AutoSize = true;
            this._labelSaldoLabel.Location = new System.Drawing.Point(7, 72);
            this._labelSaldoLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelSaldoLabel.Name = "_labelSaldoLabel";
            this._labelSaldoLabel.Size = new System.Drawing.Size(39, 15);
            this._labelSaldoLabel.TabIndex = 0;
            this._labelSaldoLabel.Text = "Saldo:";
            // 
            // _labelSaldoAmount
            // 
            this._labelSaldoAmount.AutoSize = true;
            this._labelSaldoAmount.Location = new System.Drawing.Point(78, 72);
            this._labelSaldoAmount.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelSaldoAmount.Name = "_labelSaldoAmount";
            this._labelSaldoAmount.Size = new System.Drawing.Size(37, 15);
            this._labelSaldoAmount.TabIndex = 1;
            this._labelSaldoAmount.Text = "Beløp";
            // 
            // _labelName
            // 
            this._labelName.AutoSize = true;
            this._labelName.Location = new System.Drawing.Point(78, 48);
            this._labelName.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelName.Name = "_labelName";
            this._labelName.Size = new System.Drawing.Size(35, 15);
            this._labelName.TabIndex = 2;
            this._labelName.Text = "Navn";
            // 
            // _buttonPay
            // 
            this._buttonPay.Location = new System.Drawing.Point(163, 33);
            this._buttonPay.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._buttonPay.Name = "_buttonPay";
            this._buttonPay.Size = new System.Drawing.Size(115, 27);
            this._buttonPay.TabIndex = 1;
            this._buttonPay.Text = "Betal";
            this._buttonPay.UseVisualStyleBackColor = true;
            this._buttonPay.Click += new System.EventHandler(this._buttonPay_Click);
            // 
            // _textBoxAmount
            // 
            this._textBoxAmount.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._textBoxAmount.Location = new System.Drawing.Point(7, 37);
            this._textBoxAmount.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._textBoxAmount.Name = "_textBoxAmount";
            this._textBoxAmount.Size = new System.Drawing.Size(140, 23);
            this._textBoxAmount.TabIndex = 0;
            // 
            // _statusStripPayment
            // 
            this._statusStripPayment.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this._labelToolStripStatusLabelPayment});
            this._statusStripPayment.Location = new System.Drawing.Point(0, 339);
            this._statusStripPayment.Name = "_statusStripPayment";
            this._statusStripPayment.Padding = new System.Windows.Forms.Padding(1, 0, 16, 0);
            this._statusStripPayment.Size = new System.Drawing.Size(314, 22);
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
            this._labelBrukernavn.Location = new System.Drawing.Point(78, 25);
            this._labelBrukernavn.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelBrukernavn.Name = "_labelBrukernavn";
            this._labelBrukernavn.Size = new System.Drawing.Size(69, 15);
            this._labelBrukernavn.TabIndex = 7;
            this._labelBrukernavn.Text = "BrukerNavn";
            // 
            // _labelNavnLabel
            // 
            this._labelNavnLabel.AutoSize = true;
            this._labelNavnLabel.Location = new System.Drawing.Point(7, 48);
            this._labelNavnLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelNavnLabel.Name = "_labelNavnLabel";
            this._labelNavnLabel.Size = new System.Drawing.Size(38, 15);
            this._labelNavnLabel.TabIndex = 8;
            this._labelNavnLabel.Text = "Navn:";
            // 
            // _labelBrukerIdLabel
            // 
            this._labelBrukerIdLabel.AutoSize = true;
            this._labelBrukerIdLabel.Location = new System.Drawing.Point(7, 25);
            this._labelBrukerIdLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelBrukerIdLabel.Name = "_labelBrukerIdLabel";
            this._labelBrukerIdLabel.Size = new System.Drawing.Size(58, 15);
            this._labelBrukerIdLabel.TabIndex = 9;
            this._labelBrukerIdLabel.Text = "Bruker ID:";
            // 
            // _labelPaymentLabel
            // 
            this._labelPaymentLabel.AutoSize = true;
            this._labelPaymentLabel.Location = new System.Drawing.Point(7, 18);
            this._labelPaymentLabel.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this._labelPaymentLabel.Name = "_labelPaymentLabel";
            this._labelPaymentLabel.Size = new System.Drawing.Size(139, 15);
            this._labelPaymentLabel.TabIndex = 10;
            this._labelPaymentLabel.Text = "Ønsket beløp til betaling:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this._labelPaymentLabel);
            this.groupBox1.Controls.Add(this._textBoxAmount);
            this.groupBox1.Controls.Add(this._buttonPay);
            this.groupBox1.Location = new System.Drawing.Point(14, 138);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox1.Size = new System.Drawing.Size(286, 72);
            this.groupBox1.TabIndex = 11;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Betaling";
            // 
            // _buttonReceipt
            // 
            this._buttonReceipt.Location = new System.Drawing.Point(222, 41);
            this._buttonReceipt.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._buttonReceipt.Name = "_buttonReceipt";
            this._buttonReceipt.Size = new System.Drawing.Size(57, 27);
            this._buttonReceipt.TabIndex = 3;
            this._buttonReceipt.Text = "Send";
            this._buttonReceipt.UseVisualStyleBackColor = true;
            this._buttonReceipt.Click += new System.EventHandler(this.button1_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this._labelBrukerIdLabel);
            this.groupBox2.Controls.Add(this._labelNavnLabel);
            this.groupBox2.Controls.Add(this._labelSaldoLabel);
            this.groupBox2.Controls.Add(this._labelBrukernavn);
            this.groupBox2.Controls.Add(this._labelSaldoAmount);
            this.groupBox2.Controls.Add(this._labelName);
            this.groupBox2.Location = new System.Drawing.Point(14, 32);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.groupBox2.Size = new System.Drawing.Size(286, 99);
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
            this._menuStripPayment.Padding = new System.Windows.Forms.Padding(7, 2, 0, 2);
            this._menuStripPayment.Size = new System.Drawing.Size(314, 24);
            this._menuStripPayment.TabIndex = 13;
            this._menuStripPayment.Text = "menuStrip1";
            // 
            // filToolStripMenuItem
            // 
            this.filToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.avslutToolStripMenuItem});
            this.filToolStripMenuItem.Name = "filToolStripMenuItem";
            this.filToolStripMenuItem.Size = new System.Drawing.Size(31, 20);
            this.filToolStripMenuItem.Text = "&Fil";
            // 
            // avslutToolStripMenuItem
            // 
            this.avslutToolStripMenuItem.Name = "avslutToolStripMenuItem";
            this.avslutToolStripMenuItem.Size = new System.Drawing.Size(111, 22);
            this.avslutToolStripMenuItem.Text = "&Avslutt";
            this.avslutToolStripMenuItem.Click += new System.EventHandler(this._avsluTtToolStripMenuItem_Click);
            // 
            // hjelpToolStripMenuItem
            // 
            this.hjelpToolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.omToolStripMenuItem1,
            this.leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem,
            this.beregnBeløpInklToolStripMenuItem,
            this.gjennomførDagsavslutningToolStripMenuItem,
            this.hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem});
            this.hjelpToolStripMenuItem.Name = "hjelpToolStripMenuItem";
            this.hjelpToolStripMenuItem.Size = new System.Drawing.Size(47, 20);
            this.hjelpToolStripMenuItem.Text = "Hjelp";
            // 
            // omToolStripMenuItem1
            // 
            this.omToolStripMenuItem1.Name = "omToolStripMenuItem1";
            this.omToolStripMenuItem1.Size = new System.Drawing.Size(382, 22);
            this.omToolStripMenuItem1.Text = "&Om";
            this.omToolStripMenuItem1.Click += new System.EventHandler(this._omToolStripMenuItem1_Click);
            // 
            // leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem
            // 
            this.leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem.Name = "leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem";
            this.leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem.Size = new System.Drawing.Size(382, 22);
            this.leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem.Text = "Legg til gebyr for kredittkort i valgt beløp";
            this.leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem.Visible = false;
            this.leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem.Click += new System.EventHandler(this.leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem_Click);
            // 
            // beregnBeløpInklToolStripMenuItem
            // 
            this.beregnBeløpInklToolStripMenuItem.Name = "beregnBeløpInklToolStripMenuItem";
            this.beregnBeløpInklToolStripMenuItem.Size = new System.Drawing.Size(382, 22);
            this.beregnBeløpInklToolStripMenuItem.Text = "Beregn beløp  for nullstilling av saldo inkl. kredittkortgebyr";
            this.beregnBeløpInklToolStripMenuItem.Visible = false;
            this.beregnBeløpInklToolStripMenuItem.Click += new System.EventHandler(this.beregnBeløpInklToolStripMenuItem_Click);
            // 
            // gjennomførDagsavslutningToolStripMenuItem
            // 
            this.gjennomførDagsavslutningToolStripMenuItem.Name = "gjennomførDagsavslutningToolStripMenuItem";
            this.gjennomførDagsavslutningToolStripMenuItem.Size = new System.Drawing.Size(382, 22);
            this.gjennomførDagsavslutningToolStripMenuItem.Text = "Gjennomfør dagsavslutning";
            this.gjennomførDagsavslutningToolStripMenuItem.Click += new System.EventHandler(this.dagsavslutningToolStripMenuItem_Click);
            // 
            // hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem
            // 
            this.hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem.Name = "hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem";
            this.hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem.Size = new System.Drawing.Size(382, 22);
            this.hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem.Text = "Hent kvittering for siste betaling fra terminal";
            this.hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem.Click += new System.EventHandler(this.hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem_Click);
            // 
            // _groupboxReceipt
            // 
            this._groupboxReceipt.Controls.Add(this._buttonPrint);
            this._groupboxReceipt.Controls.Add(this.label2);
            this._groupboxReceipt.Controls.Add(this._comboBoxPrinters);
            this._groupboxReceipt.Controls.Add(this.label1);
            this._groupboxReceipt.Controls.Add(this._textBoxReceiptMailAdress);
            this._groupboxReceipt.Controls.Add(this._buttonReceipt);
            this._groupboxReceipt.Enabled = false;
            this._groupboxReceipt.Location = new System.Drawing.Point(14, 219);
            this._groupboxReceipt.Name = "_groupboxReceipt";
            this._groupboxReceipt.Size = new System.Drawing.Size(286, 122);
            this._groupboxReceipt.TabIndex = 14;
            this._groupboxReceipt.TabStop = false;
            this._groupboxReceipt.Text = "Kvittering";
            // 
            // _buttonPrint
            // 
            this._buttonPrint.Location = new System.Drawing.Point(222, 84);
            this._buttonPrint.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._buttonPrint.Name = "_buttonPrint";
            this._buttonPrint.Size = new System.Drawing.Size(57, 27);
            this._buttonPrint.TabIndex = 5;
            this._buttonPrint.Text = "Skriv ut";
            this._buttonPrint.UseVisualStyleBackColor = true;
            this._buttonPrint.Click += new System.EventHandler(this._buttonPrint_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(7, 70);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(152, 15);
            this.label2.TabIndex = 13;
            this.label2.Text = "Skriv ut kvittering til skriver:";
            // 
            // _comboBoxPrinters
            // 
            this._comboBoxPrinters.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this._comboBoxPrinters.FormattingEnabled = true;
            this._comboBoxPrinters.Location = new System.Drawing.Point(6, 88);
            this._comboBoxPrinters.Name = "_comboBoxPrinters";
            this._comboBoxPrinters.Size = new System.Drawing.Size(207, 23);
            this._comboBoxPrinters.TabIndex = 4;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(7, 21);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(178, 15);
            this.label1.TabIndex = 11;
            this.label1.Text = "Send kvittering til e-postadresse:";
            // 
            // _textBoxReceiptMailAdress
            // 
            this._textBoxReceiptMailAdress.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this._textBoxReceiptMailAdress.Location = new System.Drawing.Point(7, 44);
            this._textBoxReceiptMailAdress.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this._textBoxReceiptMailAdress.Name = "_textBoxReceiptMailAdress";
            this._textBoxReceiptMailAdress.Size = new System.Drawing.Size(207, 23);
            this._textBoxReceiptMailAdress.TabIndex = 2;
            // 
            // _richTextBoxDisclaimer
            // 
            this._richTextBoxDisclaimer.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this._richTextBoxDisclaimer.Location = new System.Drawing.Point(7, 22);
            this._richTextBoxDisclaimer.Name = "_richTextBoxDisclaimer";
            this._richTextBoxDisclaimer.ReadOnly = true;
            this._richTextBoxDisclaimer.ScrollBars = System.Windows.Forms.RichTextBoxScrollBars.None;
            this._richTextBoxDisclaimer.Size = new System.Drawing.Size(273, 107);
            this._richTextBoxDisclaimer.TabIndex = 15;
            this._richTextBoxDisclaimer.TabStop = false;
            this._richTextBoxDisclaimer.Text = "";
            // 
            // _groupBoxGebyr
            // 
            this._groupBoxGebyr.Controls.Add(this._richTextBoxDisclaimer);
            this._groupBoxGebyr.Location = new System.Drawing.Point(14, 347);
            this._groupBoxGebyr.Name = "_groupBoxGebyr";
            this._groupBoxGebyr.Size = new System.Drawing.Size(286, 133);
            this._groupBoxGebyr.TabIndex = 16;
            this._groupBoxGebyr.TabStop = false;
            this._groupBoxGebyr.Text = "Gebyr";
            this._groupBoxGebyr.Visible = false;
            // 
            // Payment
            // 
            this.AcceptButton = this._buttonPay;
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(314, 361);
            this.Controls.Add(this._groupBoxGebyr);
            this.Controls.Add(this._groupboxReceipt);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this._statusStripPayment);
            this.Controls.Add(this._menuStripPayment);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MainMenuStrip = this._menuStripPayment;
            this.Margin = new System.Windows.Forms.Padding(4, 3, 4, 3);
            this.MaximizeBox = false;
            this.MaximumSize = new System.Drawing.Size(330, 400);
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(330, 400);
            this.Name = "Payment";
            this.Text = "Quasarix by Galtalin";
            this.Load += new System.EventHandler(this.Payment_Load);
            this._statusStripPayment.ResumeLayout(false);
            this._statusStripPayment.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this._menuStripPayment.ResumeLayout(false);
            this._menuStripPayment.PerformLayout();
            this._groupboxReceipt.ResumeLayout(false);
            this._groupboxReceipt.PerformLayout();
            this._groupBoxGebyr.ResumeLayout(false);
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
        private System.Windows.Forms.Button _buttonReceipt;
        private System.Windows.Forms.GroupBox _groupboxReceipt;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox _textBoxReceiptMailAdress;
        private System.Windows.Forms.ComboBox _comboBoxPrinters;
        private System.Windows.Forms.Button _buttonPrint;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolStripMenuItem gjennomførDagsavslutningToolStripMenuItem;
        private System.Windows.Forms.ToolStripMenuItem hentKvitteringForSisteBetalingFraTerminalToolStripMenuItem;
        private System.Windows.Forms.RichTextBox _richTextBoxDisclaimer;
        private System.Windows.Forms.ToolStripMenuItem beregnBeløpInklToolStripMenuItem;
        private System.Windows.Forms.GroupBox _groupBoxGebyr;
        private System.Windows.Forms.ToolStripMenuItem leggTilGebyrForKredittkortIValgtBeløpToolStripMenuItem;

    }
}
