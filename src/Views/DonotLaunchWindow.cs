/*
 * Window that shows a fixed message saying the console may not launch, sized to fit that text.
 */
using System.Windows;

namespace VOneAgentConsoleTray.Views
{
    public class DonotLaunchWindow : Window
    {
        public DonotLaunchWindow()
        {
            Content = "The console is not allowed to launch on this computer.";
            SizeToContent = SizeToContent.WidthAndHeight;
        }
    }
}
