/*
 * Modal registration dialog that takes a name and a key. OK calls Store, which saves both through
 * Settings only when the name is not blank and Registration accepts the key; otherwise a warning
 * is shown, and either way the dialog then closes. Skip just closes, and Order starts the default
 * browser on an order page. The Naam and Code properties read and write the two text boxes.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Diagnostics;

namespace FractalGenerator
{
    public class FormSignUp : System.Windows.Forms.Form
    {
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.Label lblKey;
        private System.Windows.Forms.TextBox txtNaam;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button btnOrder;
        private System.Windows.Forms.TextBox txtCode;
        private System.Windows.Forms.PictureBox pictureBox1;
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.Container components = null;

        public FormSignUp(int language)
        {
            InitializeComponent();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The key box accepts at most 14 typed characters. OK and Skip carry the OK and Cancel
        /// dialog results.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FractalGenerator.FormSignUp));
            this.txtNaam = new System.Windows.Forms.TextBox();
            this.txtCode = new System.Windows.Forms.TextBox();
            this.lblName = new System.Windows.Forms.Label();
            this.lblKey = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label5 = new System.Windows.Forms.Label();
            this.btnOrder = new System.Windows.Forms.Button();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // txtNaam
            // 
            this.txtNaam.Location = new System.Drawing.Point(212, 224);
            this.txtNaam.Name = "txtNaam";
            this.txtNaam.Size = new System.Drawing.Size(196, 20);
            this.txtNaam.TabIndex = 1;
            // 
            // txtCode
            // 
            this.txtCode.Location = new System.Drawing.Point(212, 256);
            this.txtCode.MaxLength = 14;
            this.txtCode.Name = "txtCode";
            this.txtCode.Size = new System.Drawing.Size(196, 20);
            this.txtCode.TabIndex = 2;
            // 
            // lblName
            // 
            this.lblName.AutoSize = true;
            this.lblName.Location = new System.Drawing.Point(168, 228);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(35, 13);
            this.lblName.TabIndex = 11;
            this.lblName.Text = "Name";
            // 
            // lblKey
            // 
            this.lblKey.AutoSize = true;
            this.lblKey.Location = new System.Drawing.Point(168, 260);
            this.lblKey.Name = "lblKey";
            this.lblKey.Size = new System.Drawing.Size(25, 13);
            this.lblKey.TabIndex = 12;
            this.lblKey.Text = "Key";
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOK.Location = new System.Drawing.Point(68, 296);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(84, 23);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // label3
            // 
            this.label3.Location = new System.Drawing.Point(168, 48);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(244, 44);
            this.label3.TabIndex = 9;
            this.label3.Text = "Fill in your name and registration key as it is sent to your mailbox. Then press " +
                "the OK button.";
            // 
            // label4
            // 
            this.label4.Location = new System.Drawing.Point(168, 8);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(244, 28);
            this.label4.TabIndex = 8;
            this.label4.Text = "Fill in this registration form only one time.";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnCancel.Location = new System.Drawing.Point(168, 296);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(84, 23);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "Skip";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // label5
            // 
            this.label5.Location = new System.Drawing.Point(168, 108);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(244, 44);
            this.label5.TabIndex = 10;
            this.label5.Text = "Press the Skip button to register later. Press the Order button to order the prod" +
                "uct online.";
            // 
            // btnOrder
            // 
            this.btnOrder.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.btnOrder.Location = new System.Drawing.Point(268, 296);
            this.btnOrder.Name = "btnOrder";
            this.btnOrder.Size = new System.Drawing.Size(84, 23);
            this.btnOrder.TabIndex = 7;
            this.btnOrder.Text = "Order";
            this.btnOrder.Click += new System.EventHandler(this.btnOrder_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(8, 8);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(150, 267);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.AutoSize;
            this.pictureBox1.TabIndex = 49;
            this.pictureBox1.TabStop = false;
            // 
            // FormSignUp
            // 
            this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
            this.ClientSize = new System.Drawing.Size(422, 334);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.btnOrder);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.lblKey);
            this.Controls.Add(this.lblName);
            this.Controls.Add(this.txtCode);
            this.Controls.Add(this.txtNaam);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "FormSignUp";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Registration";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Close runs even after the warning, so an invalid entry still dismisses the dialog.
        /// </summary>
        void btnOK_Click(object sender, System.EventArgs e)
        {
            if (!Store())
            {
                MessageBox.Show(this, "The registration is not valid.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
            Close();
        }

        /// <summary>
        /// Stores the name and key when the name is not empty and the key is valid.
        /// </summary>
        internal bool Store()
        {
            // A whitespace-only name counts as empty, and because of short-circuiting the key is
            // then never validated.
            if (Naam.Trim() == "" || !new Registration().ValidRegKey(Code))
            {
                return false;
            }
            // The name is saved as typed, surrounding spaces included.
            Settings.SetString(Settings.KEY_REGISTRATIONNAME, Naam);
            Settings.SetString(Settings.KEY_REGISTRATIONKEY, Code);
            return true;
        }

        void btnCancel_Click(object sender, System.EventArgs e)
        {
            Close();
        }

        void btnOrder_Click(object sender, System.EventArgs e)
        {
            Process p = new Process();
            // The browser path comes from Util.GetDefaultBrowser and the order page is passed as
            // its argument; the process is started and not tracked.
            p.StartInfo.FileName = Util.GetDefaultBrowser();
            p.StartInfo.Arguments = "http://www.shop.example/order_eng.htm";
            p.Start();
        }

        #region Accessoren

        /// <summary>
        /// Setting Naam or Code before the dialog is shown pre-fills its text box.
        /// </summary>
        public string Naam
        {
            get { return txtNaam.Text; }
            set { txtNaam.Text = value; }
        }

        public string Code
        {
            get { return txtCode.Text; }
            set { txtCode.Text = value; }
        }

        #endregion
    } // Class
}
