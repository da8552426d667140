/*
 * Dialog that edits four paths. The constructor puts each value into both a public field and its
 * text box, and only the OK handler copies the boxes back into the fields. After Cancel, the
 * fields still hold the values passed in.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Larper64
{
    public partial class PrefrencesWindow : Form
    {
        public string pifPath;

        public string statePath;

        public string savePath;

        public string cartdbPath;

        private IContainer components;

        private Label lblPifPath;

        private TextBox txtPifPath;

        private Label lblStatePath;

        private TextBox txtStatePath;

        private Label lblSavePath;

        private TextBox txtSavePath;

        private Label lblCartdbPath;

        private TextBox txtCartdbPath;

        private Button btnOK;

        private Button btnCancel;

        public PrefrencesWindow(string pifPath, string statePath, string savePath, string cartdbPath)
        {
            this.InitializeComponent();
            // The chained assignment gives the field and the box the same starting value.
            this.pifPath = this.txtPifPath.Text = pifPath;
            this.statePath = this.txtStatePath.Text = statePath;
            this.savePath = this.txtSavePath.Text = savePath;
            this.cartdbPath = this.txtCartdbPath.Text = cartdbPath;
        }

        /// <summary>
        /// The button's DialogResult closes the dialog only after this handler runs, so the fields
        /// are already updated when ShowDialog returns OK.
        /// </summary>
        private void btnOK_Click(object sender, EventArgs e)
        {
            this.pifPath = this.txtPifPath.Text;
            this.statePath = this.txtStatePath.Text;
            this.savePath = this.txtSavePath.Text;
            this.cartdbPath = this.txtCartdbPath.Text;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPifPath = new System.Windows.Forms.Label();
            this.txtPifPath = new System.Windows.Forms.TextBox();
            this.lblStatePath = new System.Windows.Forms.Label();
            this.txtStatePath = new System.Windows.Forms.TextBox();
            this.lblSavePath = new System.Windows.Forms.Label();
            this.txtSavePath = new System.Windows.Forms.TextBox();
            this.lblCartdbPath = new System.Windows.Forms.Label();
            this.txtCartdbPath = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblPifPath
            // 
            this.lblPifPath.AutoSize = true;
            this.lblPifPath.Location = new System.Drawing.Point(12, 15);
            this.lblPifPath.Name = "lblPifPath";
            this.lblPifPath.Size = new System.Drawing.Size(52, 13);
            this.lblPifPath.TabIndex = 0;
            this.lblPifPath.Text = "PIF data:";
            // 
            // txtPifPath
            // 
            this.txtPifPath.Location = new System.Drawing.Point(100, 12);
            this.txtPifPath.Name = "txtPifPath";
            this.txtPifPath.Size = new System.Drawing.Size(360, 20);
            this.txtPifPath.TabIndex = 1;
            // 
            // lblStatePath
            // 
            this.lblStatePath.AutoSize = true;
            this.lblStatePath.Location = new System.Drawing.Point(12, 41);
            this.lblStatePath.Name = "lblStatePath";
            this.lblStatePath.Size = new System.Drawing.Size(73, 13);
            this.lblStatePath.TabIndex = 2;
            this.lblStatePath.Text = "States folder:";
            // 
            // txtStatePath
            // 
            this.txtStatePath.Location = new System.Drawing.Point(100, 38);
            this.txtStatePath.Name = "txtStatePath";
            this.txtStatePath.Size = new System.Drawing.Size(360, 20);
            this.txtStatePath.TabIndex = 3;
            // 
            // lblSavePath
            // 
            this.lblSavePath.AutoSize = true;
            this.lblSavePath.Location = new System.Drawing.Point(12, 67);
            this.lblSavePath.Name = "lblSavePath";
            this.lblSavePath.Size = new System.Drawing.Size(71, 13);
            this.lblSavePath.TabIndex = 4;
            this.lblSavePath.Text = "Saves folder:";
            // 
            // txtSavePath
            // 
            this.txtSavePath.Location = new System.Drawing.Point(100, 64);
            this.txtSavePath.Name = "txtSavePath";
            this.txtSavePath.Size = new System.Drawing.Size(360, 20);
            this.txtSavePath.TabIndex = 5;
            // 
            // lblCartdbPath
            // 
            this.lblCartdbPath.AutoSize = true;
            this.lblCartdbPath.Location = new System.Drawing.Point(12, 93);
            this.lblCartdbPath.Name = "lblCartdbPath";
            this.lblCartdbPath.Size = new System.Drawing.Size(52, 13);
            this.lblCartdbPath.TabIndex = 6;
            this.lblCartdbPath.Text = "Cart DB:";
            // 
            // txtCartdbPath
            // 
            this.txtCartdbPath.Location = new System.Drawing.Point(100, 90);
            this.txtCartdbPath.Name = "txtCartdbPath";
            this.txtCartdbPath.Size = new System.Drawing.Size(360, 20);
            this.txtCartdbPath.TabIndex = 7;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(304, 124);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 8;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(385, 124);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 9;
            this.btnCancel.Text = "Cancel";
            // 
            // PrefrencesWindow
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(472, 159);
            this.Controls.Add(this.lblPifPath);
            this.Controls.Add(this.txtPifPath);
            this.Controls.Add(this.lblStatePath);
            this.Controls.Add(this.txtStatePath);
            this.Controls.Add(this.lblSavePath);
            this.Controls.Add(this.txtSavePath);
            this.Controls.Add(this.lblCartdbPath);
            this.Controls.Add(this.txtCartdbPath);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "PrefrencesWindow";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Preferences";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
