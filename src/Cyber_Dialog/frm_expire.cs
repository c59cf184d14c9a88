/*
 * Shows a fixed-size modal notice with a message, a read-only serial box filled from the
 * constructor, and an OK button that closes it with DialogResult.OK.
 */
using System.Drawing;
using System.Windows.Forms;

namespace NorleLio.NET.CleanToolWin.NorlelioPHP.Cyber_Dialog
{
    /// <summary>
    /// Tells the user that the usage period has ended and shows the client serial so that it can be quoted.
    /// </summary>
    public class frm_expire : Form
    {
        private Label lblMessage;
        private TextBox txtSn;
        private Button btnOK;

        public frm_expire(string sn)
        {
            InitializeComponent();
            // This is set after InitializeComponent because txtSn exists only once that call
            // creates it.
            this.txtSn.Text = sn;
        }

        private void InitializeComponent()
        {
            this.lblMessage = new System.Windows.Forms.Label();
            this.txtSn = new System.Windows.Forms.TextBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();

            this.lblMessage.Location = new System.Drawing.Point(24, 20);
            this.lblMessage.Name = "lblMessage";
            this.lblMessage.Size = new System.Drawing.Size(360, 40);
            this.lblMessage.Text = "软件使用期限已结束，请联系作者并提供下面的序列号。";

            // 序列号只读，可复制
            this.txtSn.Location = new System.Drawing.Point(24, 64);
            this.txtSn.Name = "txtSn";
            this.txtSn.ReadOnly = true;
            this.txtSn.Size = new System.Drawing.Size(360, 23);

            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(284, 104);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 32);
            this.btnOK.Text = "确定";
            this.btnOK.UseVisualStyleBackColor = true;

            this.AcceptButton = this.btnOK;
            this.ClientSize = new System.Drawing.Size(408, 152);
            this.Controls.Add(this.lblMessage);
            this.Controls.Add(this.txtSn);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frm_expire";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "使用期限结束";
            this.BackColor = Color.FromArgb(229, 241, 251);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
