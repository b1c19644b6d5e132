/*
 * Collects an upload folder and a list of .xdat paths, one per line, through the standard folder
 * and file pickers. On OK it copies both check states, the folder and the first 14 lines into
 * public fields. No transfer happens here; the caller acts on those fields.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace XConsole
{
    // All-programs dialog: upload the 14 device programs to a folder and/or
    // download one .xdat file per program line into the device

    public class DlgSetupProgAll : DlgBase
    {
        public bool bUpload;
        public string strUploadFolder = "";
        public bool bDownload;
        /// <summary>
        /// Slot n receives line n of the file box; each slot holds an empty string rather than
        /// null, both before OK and for lines that are absent.
        /// </summary>
        public string[] strDownloadFileList = new string[14];
        private CheckBox checkBoxUpload = new CheckBox();
        private TextBox textBoxFolder = new TextBox();
        private Button buttonBrowse = new Button();
        private CheckBox checkBoxDownload = new CheckBox();
        private TextBox textBoxFiles = new TextBox();
        private Button buttonAdd = new Button();

        public DlgSetupProgAll()
        {
            for (int n = 0; n < strDownloadFileList.Length; n++)
            {
                strDownloadFileList[n] = "";
            }
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            SuspendLayout();
            checkBoxUpload.Text = "Upload all programs to folder";
            checkBoxUpload.SetBounds(8, 8, 300, 21);
            textBoxFolder.SetBounds(8, 32, 340, 21);
            buttonBrowse.Text = "Browse";
            buttonBrowse.SetBounds(356, 31, 75, 23);
            buttonBrowse.Click += new EventHandler(OnBrowseClick);
            checkBoxDownload.Text = "Download files into programs";
            checkBoxDownload.SetBounds(8, 66, 300, 21);
            textBoxFiles.Multiline = true;
            textBoxFiles.ScrollBars = ScrollBars.Both;
            textBoxFiles.WordWrap = false;
            textBoxFiles.SetBounds(8, 90, 340, 200);
            buttonAdd.Text = "Add";
            buttonAdd.SetBounds(356, 89, 75, 23);
            buttonAdd.Click += new EventHandler(OnAddClick);
            buttonOK.Click += new EventHandler(OnOKClick);
            Controls.AddRange(new Control[] { checkBoxUpload, textBoxFolder, buttonBrowse, checkBoxDownload, textBoxFiles, buttonAdd });
            AddButtons("Program Upload / Download", 440, 334);
            ResumeLayout(false);
        }

        private void OnBrowseClick(object sender, EventArgs e)
        {
            FolderBrowserDialog dlg = new FolderBrowserDialog();
            // The picker opens at whatever folder is already typed in the box.
            dlg.SelectedPath = textBoxFolder.Text;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                textBoxFolder.Text = dlg.SelectedPath;
            }
        }

        private void OnAddClick(object sender, EventArgs e)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Multiselect = true;
            dlg.Filter = "Data files (*.xdat)|*.xdat";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                string str = textBoxFiles.Text;
                foreach (string strFile in dlg.FileNames)
                {
                    // A line break is added only when the box already has text that does not end
                    // in a newline. Picking a.xdat and b.xdat into an empty box therefore gives
                    // two lines, with no blank line first.
                    if (str != "" && !str.EndsWith("\n"))
                    {
                        str += "\r\n";
                    }
                    str += strFile;
                }
                textBoxFiles.Text = str;
            }
        }

        private void OnOKClick(object sender, EventArgs e)
        {
            string[] strLines = textBoxFiles.Lines;
            bUpload = checkBoxUpload.Checked;
            strUploadFolder = textBoxFolder.Text;
            bDownload = checkBoxDownload.Checked;
            for (int n = 0; n < strDownloadFileList.Length; n++)
            {
                // Lines map to programs by position: extra lines after the 14th are dropped, and a
                // blank line leaves its program empty while later files keep their own slots.
                strDownloadFileList[n] = n < strLines.Length ? strLines[n].Trim() : "";
            }
        }
    }
}
