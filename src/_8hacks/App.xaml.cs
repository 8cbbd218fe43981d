/*
 * Hooks up the Costura assembly loader when the WPF application object is built.
 */
using System.Windows;

namespace _8hacks
{
    public partial class App : Application
    {
        public App()
        {
            Costura.AssemblyLoader.Attach();
        }
    }
}
