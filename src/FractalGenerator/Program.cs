/*
 * Entry point. It enables visual styles and sets the text-rendering default before any window
 * exists, as WinForms requires, then runs the main form with the command-line arguments until it
 * closes.
 */
using System;
using System.Windows.Forms;

namespace FractalGenerator
{
    static class Program
    {
        /// <summary>
        /// De hoofdingang voor de toepassing.
        /// </summary>
        [STAThread] static void Main(string[] args)
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);
            Application.Run(new FractalForm(args));
        }
    }
}
