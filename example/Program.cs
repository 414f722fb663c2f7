using System;
using System.Windows;
using WPF_Forschung_PDF_ComponentOne;

namespace Example
{
    /// <summary>
    /// Shows the control in a window.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main()
        {
            new Application().Run(new Window { Title = "PDF viewer", Content = new UserControl1() });
        }
    }
}
