/*
 * An about dialog that shows a fixed notice, an image and a version label, which outside code may
 * fill through the public VersionLabel field. The constructor centres the form on its parent and
 * then builds the controls. The site button passes a web address to the shell, and the OK button
 * closes the form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace WindowsApplication1 {
    public class Help : Form {
        private System.Windows.Forms.Button HelpOk;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button HelpSite;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.PictureBox HelpPictureBox;
        /// <summary>
        /// Public so a caller can set the version text after construction; until then it shows "-".
        /// </summary>
        public System.Windows.Forms.Label VersionLabel;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing) {
            if(disposing && (components != null)) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.HelpOk = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.HelpSite = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.HelpPictureBox = new System.Windows.Forms.PictureBox();
            this.VersionLabel = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.HelpPictureBox)).BeginInit();
            this.SuspendLayout();
            // HelpOk
            this.HelpOk.Location = new System.Drawing.Point(267, 138);
            this.HelpOk.Name = "HelpOk";
            this.HelpOk.Size = new System.Drawing.Size(86, 27);
            this.HelpOk.TabIndex = 0;
            this.HelpOk.Text = "OK";
            this.HelpOk.UseVisualStyleBackColor = true;
            this.HelpOk.Click += new System.EventHandler(this.HelpOk_Click);
            // label1
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(285, 13);
            this.label1.TabIndex = 1;
            this.label1.Text = "Copyright (C) 2008, Dallenia Engineering, Wrocław, Poland";
            // HelpSite
            this.HelpSite.Location = new System.Drawing.Point(164, 138);
            this.HelpSite.Name = "HelpSite";
            this.HelpSite.Size = new System.Drawing.Size(86, 27);
            this.HelpSite.TabIndex = 2;
            this.HelpSite.Text = "Strona Dallenia";
            this.HelpSite.UseVisualStyleBackColor = true;
            this.HelpSite.Click += new System.EventHandler(this.HelpSite_Click);
            // label2
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(161, 64);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(192, 52);
            this.label2.TabIndex = 4;
            this.label2.Text = "Aplikacja ta jest własnością firmy\r\nDallenia Engineering z siedzibą\r\nwe Wrocławiu" +
                " przy ul. Przykładowej 1. \r\nWszelkie prawa zastrzeżone.";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // HelpPictureBox
            this.HelpPictureBox.Image = global::WindowsApplication1.GlobalResources.Display_128x128;
            this.HelpPictureBox.Location = new System.Drawing.Point(15, 37);
            this.HelpPictureBox.Name = "HelpPictureBox";
            this.HelpPictureBox.Size = new System.Drawing.Size(128, 128);
            this.HelpPictureBox.TabIndex = 5;
            this.HelpPictureBox.TabStop = false;
            // VersionLabel
            this.VersionLabel.AutoSize = true;
            this.VersionLabel.Location = new System.Drawing.Point(161, 37);
            this.VersionLabel.Name = "VersionLabel";
            this.VersionLabel.Size = new System.Drawing.Size(10, 13);
            this.VersionLabel.TabIndex = 6;
            this.VersionLabel.Text = "-";
            // Help
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(365, 177);
            this.Controls.Add(this.VersionLabel);
            this.Controls.Add(this.HelpPictureBox);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.HelpSite);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.HelpOk);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Help";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.Text = "Edytor pamięci flash systemu Callavia";
            ((System.ComponentModel.ISupportInitialize)(this.HelpPictureBox)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }
        #endregion

        private System.ComponentModel.IContainer components = null;

        public Help() {
            StartPosition = FormStartPosition.CenterParent;
            InitializeComponent();
        }

        private void HelpSite_Click(object sender, EventArgs e) {
            String sProcess = "http://www.dallenia.example/";
            try {
                // Passing a URL lets the shell open it. Any exception is caught and ignored, so
                // the dialog stays open.
                System.Diagnostics.Process.Start(sProcess);
            }
            catch
            {

            }
        }
        private void HelpOk_Click(object sender, EventArgs e) {
            // Close ends a modal ShowDialog call for the caller.
            Close();
        }
    }
}
