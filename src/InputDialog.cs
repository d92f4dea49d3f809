/*
 * A small form that asks for one line of text, closes with OK and exposes what was typed through
 * Value.
 */
using System.Windows.Forms;

namespace MELBETIX.Poc;

sealed class InputDialog : Form
{
    private readonly TextBox input = new() { Dock = DockStyle.Top, Width = 300 };
    public string Value => input.Text;

    public InputDialog(string title)
    {
        Width = 360; Height = 130; StartPosition = FormStartPosition.CenterParent; Text = title;
        Controls.Add(new Button { Text = "אישור", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom, Height = 28 });
        Controls.Add(input);
        // The button was added first, so it is Controls[0]; pressing Enter triggers it.
        AcceptButton = (Button)Controls[0];
    }
}
