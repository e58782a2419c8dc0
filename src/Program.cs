using System;
using System.Windows.Forms;

namespace TestGwd
{
    static class Program
    {
        /// <summary>
        /// The peer's port on localhost: the first command-line argument, or this default.
        /// </summary>
        public static int serverPortNum = 5000;

        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length > 0)
                serverPortNum = int.Parse(args[0]);

            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new Form1());
        }
    }
}
