using System;
using System.IO;
using System.Windows;
using vdrawWpfControlLibrary;

namespace example
{
    /// <summary>
    /// Hosts vdrawControl in a window; a file named on the command line is handed to the control
    /// as a DXF drawing through its Drawing property.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            Application application = new Application();
            vdrawControl control = new vdrawControl();
            Window window = new Window();
            window.Content = control;
            if (args.Length > 0)
            {
                Drawing drawing = new Drawing();
                drawing.ModelData = File.OpenRead(args[0]);
                control.Drawing = drawing;
            }
            application.Run(window);
        }
    }
}
