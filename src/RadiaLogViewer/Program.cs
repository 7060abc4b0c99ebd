using System;
using System.Windows.Forms;

namespace RadiaLogViewer
{
    static class Program
    {
        /// <summary>
        /// The optional first argument is a log folder to open, or a file whose folder is opened
        /// with the file selected.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new MainForm(args));
        }
    }
}
