namespace Quasarix
{
    partial class Credit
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
            this._buttonCredit = new System.Windows.Forms.Button();
            this._textBoxAmount = new System.Windows.Forms.TextBox();
            this._textBoxMWLid = new System.Windows.Forms.TextBox();
            this._labelMWLid = new System.Windows.Forms.Label();
            this._labelAmount = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // _buttonCredit
            // 
            this._buttonCredit.Location = new System.Drawing.Point(122, 62);
            this._buttonCredit.Name = "_buttonCredit";
            this._buttonCredit.Size = new System.Drawing.Size(75, 23);
            this._buttonCredit.TabIndex = 0;
            this._buttonCredit.Text = "Kreditér";
            this._buttonCredit.UseVisualStyleBackColor = true;
            this._buttonCredit.Click += new System.EventHandler(this._buttonCredit_Click);
            // 
            // _textBoxAmount
            // 
            this._textBoxAmount.Location = new System.Drawing.Point(97, 36);
            this._textBoxAmount.Name = "_textBoxBeløp";
            this._textBoxAmount.Size = new System.Drawing.Size(100, 20);
            this._textBoxAmount.TabIndex = 1;
            // 
            // _textBoxMWLid
            // 
            this._textBoxMWLid.Location = new System.Drawing.Point(97, 10);
            this._textBoxMWLid.Name = "_textBoxMWLid";
            this._textBoxMWLid.Size = new System.Drawing.Size(100, 20);
            this._textBoxMWLid.TabIndex = 2;
            // 
            // _labelMWLid
            // 
            this._labelMWLid.AutoSize = true;
            this._labelMWLid.Location = new System.Drawing.Point(12, 13);
            this._labelMWLid.Name = "_labelMWLid";
            this._labelMWLid.Size = new System.Drawing.Size(79, 13);
            this._labelMWLid.TabIndex = 3;
            this._labelMWLid.Text = "MyWebLog ID:";
            // 
            // _labelAmount
            // 
            this._labelAmount.AutoSize = true;
            this._labelAmount.Location = new System.Drawing.Point(12, 39);
            this._labelAmount.Name = "_labelAmount";
            this._labelAmount.Size = new System.Drawing.Size(34, 13);
            this._labelAmount.TabIndex = 4;
            this._labelAmount.Text = "Beløp";
            // 
            // Credit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(218, 98);
            this.Controls.Add(this._labelAmount);
            this.Controls.Add(this._labelMWLid);
            this.Controls.Add(this._textBoxMWLid);
            this.Controls.Add(this._textBoxAmount);
            this.Controls.Add(this._buttonCredit);
            this.Name = "Admin";
            this.Text = "Manuell kreditering";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button _buttonCredit;
        private System.Windows.Forms.TextBox _textBoxAmount;
        private System.Windows.Forms.TextBox _textBoxMWLid;
        private System.Windows.Forms.Label _labelMWLid;
        private System.Windows.Forms.Label _labelAmount;
    }
}
