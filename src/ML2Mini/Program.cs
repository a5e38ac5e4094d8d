using System;
using System.Windows.Forms;
namespace dLseSsxfxfOgK2YjRN
{
    internal static class Program
    {
        [STAThread]
        private static void Main()
        {
            iauHWbzeSsokH1NVRc.kLqdtcHT6C5YErk4iA.kLjw4iIsCLsZtxc4lksN0j();
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            DiagnosticLogger.HostController.B9QT6uWzcbGOV();
            Application.Run(new ML2Mini.ML2Mini());
        }

        static Program()
        {
            InitializeEnvironment();
        }

        internal static void InitializeEnvironment()
        {
            iauHWbzeSsokH1NVRc.kLqdtcHT6C5YErk4iA.kLjw4iIsCLsZtxc4lksN0j();
        }
    }
}
