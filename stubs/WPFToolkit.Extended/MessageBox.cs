// A small stand-in for the Extended WPF Toolkit's MessageBox, with only the member ChargeMaster
// calls. It hands the text on to the standard WPF message box.
using System.Windows;

namespace Xceed.Wpf.Toolkit
{
    public static class MessageBox
    {
        public static MessageBoxResult Show(string messageText)
        {
            return System.Windows.MessageBox.Show(messageText);
        }
    }
}
