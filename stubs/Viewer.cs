// Stand-in for the web browser the program starts for "View data file": shows the file's text read-only.
using System;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

public class Viewer : Form
{
    private TextBox textBoxFile;

    public Viewer(string strFile)
    {
        textBoxFile = new TextBox();
        textBoxFile.Multiline = true;
        textBoxFile.ReadOnly = true;
        textBoxFile.WordWrap = false;
        textBoxFile.ScrollBars = ScrollBars.Both;
        textBoxFile.Dock = DockStyle.Fill;
        textBoxFile.Font = new Font(FontFamily.GenericMonospace, 9);
        textBoxFile.Text = String.Join("\r\n", File.ReadAllLines(strFile));
        this.Controls.Add(textBoxFile);
        this.ClientSize = new Size(640, 480);
        this.Text = strFile;
        this.Shown += delegate { textBoxFile.Select(0, 0); };
    }

    [STAThread]
    public static void Main(string[] args)
    {
        // Joins all arguments into one file path, where a browser opens each argument as a
        // separate page.
        Application.Run(new Viewer(String.Join(" ", args)));
    }
}
