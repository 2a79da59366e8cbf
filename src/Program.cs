/*
 * Starts the Windows Forms message loop with the main form as its only window.
 */
using System;
using System.Windows.Forms;

namespace HyperROM2XML
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            Application.Run(new frmMain());
        }
    }
}
