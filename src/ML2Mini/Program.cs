/*
 * Starts the WinForms application: the static constructor readies ResourceStrings before Main
 * runs, Main calls MakeReady again, then opens the ML2Mini form.
 */
using System;
using System.Windows.Forms;
namespace ML2Mini
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            ResourceStrings.StringTable.MakeReady();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new ML2Mini());
        }

        static Program()
        {
            // Runs before Main, so the string table is ready before any form is built.
            InitializeEnvironment();
        }

        internal static void InitializeEnvironment()
        {
            ResourceStrings.StringTable.MakeReady();
        }
    }
}
