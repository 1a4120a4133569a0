/*
 * Combines a borderless text box and a flat image button on a white panel that fills the control,
 * making one input field with a side button. The panel holds the text box, anchored on all sides,
 * and the button, docked right. Typed text is copied into a cached string and re-raised as
 * TextChange. Focus entry, focus leave and button clicks are re-raised as TextEnter, TextLeave and
 * ButtonClick, with this control as sender. Most properties pass straight through to the inner
 * text box, button or panel.
 */
namespace DorvaNor.MyControl
{
    using System;
    using System.ComponentModel;
    using System.Drawing;
    using System.Windows.Forms;
    using System.Resources;
    using System.Drawing.Design;

    public class cMyButtonTextbox : UserControl
    {
        private IContainer components = null;

        private Color m_TextForeColor;
        private string m_Text;
        private string m_TextTag;
        private string m_ButtonText;
        private TextBox textBox;
        private Button button;
        private Panel panel1;

        /// <summary>
        /// The outer border is set after InitializeComponent, which frames the panel in a single
        /// line; cBorderStyle sets the panel's own border separately.
        /// </summary>
        public cMyButtonTextbox()
        {
            this.InitializeComponent();
            BorderStyle = BorderStyle.FixedSingle;
        }
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }
        /// <summary>
        /// Control and panel are 255 by 19, and the 24-wide button at x 231 ends exactly at 255
        /// (231 + 24), flush with the right edge.
        /// </summary>
        private void InitializeComponent()
        {
            ComponentResourceManager resources = new ComponentResourceManager(typeof(cMyButtonTextbox));
            this.textBox = new TextBox();
            this.button = new Button();
            this.panel1 = new Panel();
            this.panel1.SuspendLayout();
            base.SuspendLayout();
            this.textBox.Anchor = AnchorStyles.Left | AnchorStyles.Right | AnchorStyles.Top | AnchorStyles.Bottom;
            this.textBox.BackColor = Color.White;
            this.textBox.BorderStyle = BorderStyle.None;
            this.textBox.Location = new Point(2, 3);
            this.textBox.Name = "textBox";
            this.textBox.Size = new Size(223, 14);
            this.textBox.TabIndex = 0;
            this.textBox.TextChanged += new EventHandler(this.textBox_TextChanged);
            this.textBox.Leave += new EventHandler(this.textBox_Leave);
            this.textBox.Enter += new EventHandler(this.textBox_Enter);
            this.button.BackColor = SystemColors.Control;
            this.button.Dock = DockStyle.Right;
            this.button.FlatAppearance.BorderSize = 0;
            this.button.FlatStyle = FlatStyle.Flat;
            this.button.Image = (Image)resources.GetObject("button.Image");
            this.button.Location = new Point(231, 0);
            this.button.Name = "button";
            this.button.Size = new Size(24, 19);
            this.button.TabIndex = 1;
            this.button.UseVisualStyleBackColor = false;
            this.button.Click += new EventHandler(this.button_Click);
            this.panel1.BackColor = Color.White;
            this.panel1.Controls.Add(this.textBox);
            this.panel1.Controls.Add(this.button);
            this.panel1.Dock = DockStyle.Fill;
            this.panel1.Location = new Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new Size(255, 19);
            this.panel1.TabIndex = 2;
            base.AutoScaleDimensions = new SizeF(6f, 12f);
            base.AutoScaleMode = AutoScaleMode.Font;
            base.Controls.Add(this.panel1);
            base.Name = "cMyButtonTextbox";
            base.Size = new Size(255, 19);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            base.ResumeLayout(false);
        }
        /// <summary>
        /// The getter returns the cached color, so it reads as the default Color until first set,
        /// whatever the text box's own fore color is.
        /// </summary>
        public Color TextForeColor
        {
            get
            {
                return this.m_TextForeColor;
            }
            set
            {
                this.m_TextForeColor = value;
                this.textBox.ForeColor = this.m_TextForeColor;
            }
        }
        /// <summary>
        /// Reads return an empty string instead of null. Writing passes the value to the text box,
        /// whose TextChanged event can then run textBox_TextChanged, which recopies the box text
        /// into the cache and raises TextChange.
        /// </summary>
        public string Text
        {
            get
            {
                if (this.m_Text == null)
                {
                    return "";
                }
                return this.m_Text;
            }
            set
            {
                this.m_Text = value;
                this.textBox.Text = this.m_Text;
            }
        }
        /// <summary>
        /// Only stored; nothing in this control reads it.
        /// </summary>
        public string TextTag
        {
            get
            {
                return this.m_TextTag;
            }
            set
            {
                this.m_TextTag = value;
            }
        }
        public string ButtonText
        {
            get
            {
                return this.m_ButtonText;
            }
            set
            {
                this.m_ButtonText = value;
                this.button.Text = this.m_ButtonText;
            }
        }
        public Boolean ReadOnly
        {
            get
            {
                return this.textBox.ReadOnly;
            }
            set
            {
                this.textBox.ReadOnly = value;
            }
        }
        /// <summary>
        /// Colors only the text box; the surrounding panel keeps its white background.
        /// </summary>
        public Color BackColor
        {
            get
            {
                return this.textBox.BackColor;
            }
            set
            {
                this.textBox.BackColor = value;
            }
        }
        /// <summary>
        /// The button is docked right, so its width is taken from the panel's right edge; the
        /// anchored text box is not resized by this.
        /// </summary>
        public int ButtonWidth
        {
            get
            {
                return this.button.Width;
            }
            set
            {
                this.button.Width = value;
            }
        }
        public event EventHandler TextChange;
        public event EventHandler TextEnter;
        public event EventHandler TextLeave;
        public event EventHandler ButtonClick;
        /// <summary>
        /// The cache is refreshed before TextChange is raised, so handlers reading Text see the new
        /// value.
        /// </summary>
        private void textBox_TextChanged(object sender, EventArgs e)
        {
            this.m_Text = this.textBox.Text;
            if (this.TextChange != null)
                this.TextChange(this, e);
        }
        private void button_Click(object sender, EventArgs e)
        {
            if (this.ButtonClick != null)
                this.ButtonClick(this, e);
        }
        private void textBox_Leave(object sender, EventArgs e)
        {
            if (this.TextLeave != null)
                this.TextLeave(this, e);
        }
        private void textBox_Enter(object sender, EventArgs e)
        {
            if (this.TextEnter != null)
                this.TextEnter(this, e);
        }

        public Image ButtonImage
        {
            get
            {
                return this.button.Image;
            }
            set
            {
                this.button.Image = value;
            }
        }
        /// <summary>
        /// Sets the inner panel's border, not the control's own BorderStyle.
        /// </summary>
        public BorderStyle cBorderStyle
        {
            get
            {
                return this.panel1.BorderStyle;
            }
            set
            {
                this.panel1.BorderStyle = value;
            }
        }
    }
}
