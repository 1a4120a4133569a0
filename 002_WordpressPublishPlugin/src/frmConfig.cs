/*
 * On Load the three text boxes are filled from the Config/user, Config/password and
 * Config/webAddress nodes. OK opens the file again, writes the three box values into the same
 * nodes, saves and closes, while Cancel only closes. The relative path resolves against the
 * process's working directory. A missing file or node makes the Load or OK handler throw.
 */
namespace WordpressPublishPlugin
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// WordPress账号配置窗口，读取和保存plugins\wordpress\account.xml
    /// </summary>
    public class frmConfig : Form
    {
        private IContainer components = null;

        private Label label1;
        private Label label2;
        private Label label3;
        private TextBox txtUser;
        private TextBox txtPassword;
        private TextBox txtWebAddress;
        private Button cmdOK;
        private Button cmdCancel;

        public frmConfig()
        {
            this.InitializeComponent();
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        private void InitializeComponent()
        {
            this.label1 = new Label();
            this.label2 = new Label();
            this.label3 = new Label();
            this.txtUser = new TextBox();
            this.txtPassword = new TextBox();
            this.txtWebAddress = new TextBox();
            this.cmdOK = new Button();
            this.cmdCancel = new Button();
            base.SuspendLayout();
            this.label1.AutoSize = true;
            this.label1.Location = new Point(12, 18);
            this.label1.Name = "label1";
            this.label1.Text = "用户名：";
            this.label2.AutoSize = true;
            this.label2.Location = new Point(12, 48);
            this.label2.Name = "label2";
            this.label2.Text = "密码：";
            this.label3.AutoSize = true;
            this.label3.Location = new Point(12, 78);
            this.label3.Name = "label3";
            this.label3.Text = "网站地址：";
            this.txtUser.Location = new Point(90, 15);
            this.txtUser.Name = "txtUser";
            this.txtUser.Size = new Size(260, 21);
            this.txtUser.TabIndex = 0;
            this.txtPassword.Location = new Point(90, 45);
            this.txtPassword.Name = "txtPassword";
            this.txtPassword.PasswordChar = '*';
            this.txtPassword.Size = new Size(260, 21);
            this.txtPassword.TabIndex = 1;
            this.txtWebAddress.Location = new Point(90, 75);
            this.txtWebAddress.Name = "txtWebAddress";
            this.txtWebAddress.Size = new Size(260, 21);
            this.txtWebAddress.TabIndex = 2;
            this.cmdOK.Location = new Point(194, 110);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new Size(75, 23);
            this.cmdOK.TabIndex = 3;
            this.cmdOK.Text = "确定";
            this.cmdOK.Click += new EventHandler(this.cmdOK_Click);
            this.cmdCancel.Location = new Point(275, 110);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new Size(75, 23);
            this.cmdCancel.TabIndex = 4;
            this.cmdCancel.Text = "取消";
            this.cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.ClientSize = new Size(362, 145);
            base.Controls.Add(this.label1);
            base.Controls.Add(this.label2);
            base.Controls.Add(this.label3);
            base.Controls.Add(this.txtUser);
            base.Controls.Add(this.txtPassword);
            base.Controls.Add(this.txtWebAddress);
            base.Controls.Add(this.cmdOK);
            base.Controls.Add(this.cmdCancel);
            base.FormBorderStyle = FormBorderStyle.FixedDialog;
            base.MaximizeBox = false;
            base.MinimizeBox = false;
            base.Name = "frmConfig";
            base.StartPosition = FormStartPosition.CenterScreen;
            base.Text = "WordPress账号配置";
            base.Load += new EventHandler(this.frmConfig_Load);
            base.ResumeLayout(false);
            base.PerformLayout();
        }
        private void frmConfig_Load(object sender, EventArgs e)
        {
            cXmlIO x = new cXmlIO("plugins\\wordpress\\account.xml");
            this.txtUser.Text = x.GetNodeValue("Config/user");
            this.txtPassword.Text = x.GetNodeValue("Config/password");
            this.txtWebAddress.Text = x.GetNodeValue("Config/webAddress");
        }
        private void cmdOK_Click(object sender, EventArgs e)
        {
            // Because the file is reloaded here rather than the Load instance being reused, only
            // these three nodes are replaced; anything else in the file at click time is saved
            // back unchanged.
            cXmlIO x = new cXmlIO("plugins\\wordpress\\account.xml");
            x.SetNodeValue("Config/user", this.txtUser.Text);
            x.SetNodeValue("Config/password", this.txtPassword.Text);
            x.SetNodeValue("Config/webAddress", this.txtWebAddress.Text);
            x.Save();
            this.Close();
        }
        private void cmdCancel_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
