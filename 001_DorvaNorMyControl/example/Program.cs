/*
 * The constructor places the three controls and wires each of the control's four events to a
 * lambda that passes its event name to ShowEvent. ShowEvent rebuilds the whole label from the
 * control's current Text each time, so the label shows the text as it was when the last event
 * fired.
 */
namespace DorvaNor.MyControl.Example
{
    using System;
    using System.Drawing;
    using System.Windows.Forms;

    /// <summary>
    /// One cMyButtonTextbox, a label that shows its Text and the last event it raised, and one
    /// other button so that focus can leave the text field.
    /// </summary>
    public class frmExample : Form
    {
        private cMyButtonTextbox myButtonTextbox;
        private Label label;
        private Button otherButton;

        public frmExample()
        {
            this.myButtonTextbox = new cMyButtonTextbox();
            this.label = new Label();
            this.otherButton = new Button();
            this.myButtonTextbox.Location = new Point(12, 12);
            // The handlers ignore sender and e, so the label reads the Text property itself rather
            // than anything carried by the event.
            this.myButtonTextbox.TextChange += (sender, e) => this.ShowEvent("TextChange");
            this.myButtonTextbox.TextEnter += (sender, e) => this.ShowEvent("TextEnter");
            this.myButtonTextbox.TextLeave += (sender, e) => this.ShowEvent("TextLeave");
            this.myButtonTextbox.ButtonClick += (sender, e) => this.ShowEvent("ButtonClick");
            this.label.AutoSize = true;
            this.label.Location = new Point(12, 44);
            this.otherButton.Location = new Point(12, 72);
            this.otherButton.Text = "OK";
            this.Controls.Add(this.myButtonTextbox);
            this.Controls.Add(this.label);
            this.Controls.Add(this.otherButton);
            this.ClientSize = new Size(360, 110);
            this.Text = "cMyButtonTextbox";
            // An empty name makes the label show the starting text before any event has fired.
            this.ShowEvent("");
        }
        private void ShowEvent(string name)
        {
            this.label.Text = "Text: " + this.myButtonTextbox.Text + "   Event: " + name;
        }
        [STAThread]
        public static void Main()
        {
            Application.Run(new frmExample());
        }
    }
}
