// Stand-in for the outside colour-picker dialog that ColorBlendPicker opens; no registry serves
// the original. Red, green and blue are chosen with three number boxes and shown in a preview.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace AdobeColorPicker
{
    public class frmColorPicker : System.Windows.Forms.Form
    {
        private System.Windows.Forms.NumericUpDown numRed;
        private System.Windows.Forms.NumericUpDown numGreen;
        private System.Windows.Forms.NumericUpDown numBlue;
        private System.Windows.Forms.Panel pnlPreview;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;

        public frmColorPicker(Color color)
        {
            InitializeComponent();
            PrimaryColor = color;
        }

        private void InitializeComponent()
        {
            this.numRed = NewChannel("Red", 8);
            this.numGreen = NewChannel("Green", 40);
            this.numBlue = NewChannel("Blue", 72);
            this.pnlPreview = new System.Windows.Forms.Panel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            // 
            // pnlPreview
            // 
            this.pnlPreview.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.pnlPreview.Location = new System.Drawing.Point(140, 8);
            this.pnlPreview.Name = "pnlPreview";
            this.pnlPreview.Size = new System.Drawing.Size(84, 84);
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(48, 104);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(84, 23);
            this.btnOK.Text = "OK";
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(140, 104);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(84, 23);
            this.btnCancel.Text = "Cancel";
            // 
            // frmColorPicker
            // 
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(232, 136);
            this.Controls.Add(this.pnlPreview);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmColorPicker";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Color";
        }

        private NumericUpDown NewChannel(string name, int top)
        {
            Label label = new Label();
            label.Location = new System.Drawing.Point(8, top + 2);
            label.Size = new System.Drawing.Size(48, 20);
            label.Text = name;
            NumericUpDown num = new NumericUpDown();
            num.Location = new System.Drawing.Point(60, top);
            num.Maximum = 255;
            num.Name = "num" + name;
            num.Size = new System.Drawing.Size(64, 20);
            num.ValueChanged += new System.EventHandler(this.num_ValueChanged);
            this.Controls.Add(label);
            this.Controls.Add(num);
            return num;
        }

        void num_ValueChanged(object sender, System.EventArgs e)
        {
            if (pnlPreview != null)
                pnlPreview.BackColor = PrimaryColor;
        }

        public Color PrimaryColor
        {
            get { return Color.FromArgb((int)numRed.Value, (int)numGreen.Value, (int)numBlue.Value); }
            set
            {
                numRed.Value = value.R;
                numGreen.Value = value.G;
                numBlue.Value = value.B;
                pnlPreview.BackColor = PrimaryColor;
            }
        }

        /// <summary>
        /// The stand-in has English text only.
        /// </summary>
        public int Language
        {
            set { }
        }
    }
}
