using System;
using System.Windows.Forms;
using Agilent.SA.ExternalApp;

namespace Agilent.SA.ExternalApp
{
    /// <summary>
    /// Summary description for Program.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// Main is empty; the mode runs only through ExternalApplication inside the instrument.
        /// </summary>
        [STAThread]
        static void Main()
        {
        }
    }
}
