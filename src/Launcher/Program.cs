/*
 * Starts the Windows Forms app. Visual styles and text rendering are set before any form exists,
 * then startup initialisation runs, then the packager form runs on this single-threaded apartment
 * thread until it closes.
 */
using System;
using System.Windows.Forms;

namespace Launcher
{
    static class Program
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        [System.STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.SetCompatibleTextRenderingDefault(false);

            AppStartup.Bootstrap.Initialize();

            Application.Run(new PluginPackager.PluginPackagerForm());
        }
    }
}
