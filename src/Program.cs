/*
 * Runs the main frame window as the program's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace XConsole
{
    static class Program
    {
        [STAThread]
        static void Main()
        {
            Application.Run(new WndFrame());
        }
    }
}
