using System;
using System.Windows.Forms;

namespace XConsole
{
    // OEM import: loads a data file saved by the partner edition of this program
    // (same XData layout as .xdat) into one device

    public class Oem
    {
        Doc doc;

        public Oem(Doc _doc)
        {
            doc = _doc;
        }

        public bool AtlasImport(int nDev)
        {
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.Title = "Import Partner Data File";
            dlg.Filter = "Data files (*.xdat)|*.xdat|All files (*.*)|*.*";
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                return doc.XmlDatOpen(nDev, false, dlg.FileName);
            }
            return false;
        }
    }
}
