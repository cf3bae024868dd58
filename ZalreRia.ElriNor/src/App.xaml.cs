using System.Windows;

namespace ZalreRia.ElriNor
{
    /// <summary>
    /// The application; its resources create the Bootstrapper, which starts the wizard.
    /// </summary>
    public partial class App : Application
    {
    }
}
