/*
 * Each test places a new cMyButtonTextbox on its own Form and checks one behaviour: Text and
 * TextChange, ButtonClick, TextEnter and TextLeave, settings passed inward, or the button image.
 * The helpers assume that the control's first child is a panel, with the TextBox at index 0 and
 * the Button at index 1.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using DorvaNor.MyControl;
using Xunit;

// Windows Forms and the shared account.xml both want one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ControlTests
{
    // The control as a form holds it; its inner parts are found the way Windows Forms lays them out.
    private static cMyButtonTextbox OnForm(Form form)
    {
        cMyButtonTextbox control = new cMyButtonTextbox();
        form.Controls.Add(control);
        return control;
    }
    /// <summary>
    /// If that layout changes, these lookups throw an index or cast exception, and every test using
    /// them fails before its assertions.
    /// </summary>
    private static Control Panel(cMyButtonTextbox c) { return c.Controls[0]; }
    private static TextBox Box(cMyButtonTextbox c) { return (TextBox)Panel(c).Controls[0]; }
    private static Button Button(cMyButtonTextbox c) { return (Button)Panel(c).Controls[1]; }

    [Fact]
    public void Text_IsEmptyUntilSet_AndAssigningOrTypingRaisesTextChange()
    {
        using (Form form = new Form())
        {
            cMyButtonTextbox c = OnForm(form);
            Assert.Equal("", c.Text);
            string seen = null;
            c.TextChange += (s, e) => seen = c.Text;
            c.Text = "assigned";
            Assert.Equal("assigned", seen);
            Assert.Equal("assigned", Box(c).Text);
            // Setting the inner box directly stands in for typing; the control must mirror the
            // change in its own Text and raise TextChange, just as it does for assignment.
            Box(c).Text = "typed";
            Assert.Equal("typed", seen);
            Assert.Equal("typed", c.Text);
        }
    }

    [Fact]
    public void ClickOnButton_RaisesButtonClick()
    {
        using (Form form = new Form())
        {
            cMyButtonTextbox c = OnForm(form);
            int clicks = 0;
            c.ButtonClick += (s, e) => clicks++;
            // Button.PerformClick does nothing unless the button can be selected, which needs the
            // form to be visible.
            form.Show();
            Button(c).PerformClick();
            Assert.Equal(1, clicks);
        }
    }

    [Fact]
    public void FocusIntoAndOutOfTextField_RaisesTextEnterAndTextLeave()
    {
        using (Form form = new Form())
        {
            cMyButtonTextbox c = OnForm(form);
            Button other = new Button();
            other.Top = 40;
            form.Controls.Add(other);
            form.Show();
            // Focus is parked on the other button before the handlers attach, so focus moves
            // caused by showing the form are not counted; each DoEvents lets the focus messages
            // run before the next step.
            other.Focus();
            Application.DoEvents();
            string events = "";
            c.TextEnter += (s, e) => events += "Enter ";
            c.TextLeave += (s, e) => events += "Leave ";
            Box(c).Focus();
            Application.DoEvents();
            other.Focus();
            Application.DoEvents();
            Assert.Equal("Enter Leave ", events);
        }
    }

    [Fact]
    public void Settings_ReachTheInnerParts()
    {
        using (Form form = new Form())
        {
            cMyButtonTextbox c = OnForm(form);
            c.BackColor = Color.Yellow;
            c.cBorderStyle = BorderStyle.Fixed3D;
            c.ButtonWidth = 40;
            c.TextForeColor = Color.Red;
            c.ButtonText = "...";
            c.ReadOnly = true;
            Assert.Equal(Color.Yellow, Box(c).BackColor);
            // Only the text box takes BackColor and the panel stays white; cBorderStyle goes to
            // the inner panel, while the control's own BorderStyle stays FixedSingle.
            Assert.Equal(Color.White, Panel(c).BackColor);
            Assert.Equal(BorderStyle.Fixed3D, ((Panel)Panel(c)).BorderStyle);
            Assert.Equal(BorderStyle.FixedSingle, c.BorderStyle);
            Assert.Equal(40, Button(c).Width);
            Assert.Equal(Color.Red, Box(c).ForeColor);
            Assert.Equal("...", Button(c).Text);
            Assert.True(Box(c).ReadOnly);
        }
    }

    [Fact]
    public void ButtonImage_ComesFromTheResource()
    {
        using (Form form = new Form())
        {
            cMyButtonTextbox c = OnForm(form);
            Assert.NotNull(Button(c).Image);
            Assert.Equal(new Size(16, 16), Button(c).Image.Size);
            Assert.Same(Button(c).Image, c.ButtonImage);
        }
    }
}
