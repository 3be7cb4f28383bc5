namespace Quasarix
{
    partial class TestConsole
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
            this._tetConsoleRichTextBoxMessages = new System.Windows.Forms.RichTextBox();
            this._testConsoleButtonLogIn = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // _tetConsoleRichTextBoxMessages
            // 
            this._tetConsoleRichTextBoxMessages.Location = new System.Drawing.Point(13, 144);
            this._tetConsoleRichTextBoxMessages.Name = "_tetConsoleRichTextBoxMessages";
            this._tetConsoleRichTextBoxMessages.Size = new System.Drawing.Size(484, 190);
            this._tetConsoleRichTextBoxMessages.TabIndex = 0;
            this._tetConsoleRichTextBoxMessages.Text = "";
            // 
            // _testConsoleButtonLogIn
            // 
            this._testConsoleButtonLogIn.Location = new System.Drawing.Point(13, 13);
            this._testConsoleButtonLogIn.Name = "_testConsoleButtonLogIn";
            this._testConsoleButtonLogIn.Size = new System.Drawing.Size(75, 23);
            this._testConsoleButtonLogIn.TabIndex = 1;
            this._testConsoleButtonLogIn.Text = "Log In";
            this._testConsoleButtonLogIn.UseVisualStyleBackColor = true;
            this._testConsoleButtonLogIn.Click += new System.EventHandler(this._testConsoleButtonLogIn_Click);
            // 
            // TestConsole
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(509, 346);
            this.Controls.Add(this._testConsoleButtonLogIn);
            this.Controls.Add(this._tetConsoleRichTextBoxMessages);
            this.Name = "TestConsole";
            this.Text = "TestConsole";
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.RichTextBox _tetConsoleRichTextBoxMessages;
        private System.Windows.Forms.Button _testConsoleButtonLogIn;
    }
}
