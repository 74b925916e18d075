/*
 * Shows help.txt, read from the working directory with the system's default ANSI code page, in the
 * read-only box whenever the page's grid loads, and opens MANUA.pdf with its associated program
 * when PDF Help is clicked.
 */
using System.Text;
using System.IO;
using System.Windows;
using System.Windows.Controls;
namespace ChargeMaster
{
    /// <summary>
    /// Help.xaml 的交互逻辑
    /// </summary>
    public partial class Help : Page
    {
        private MainWindow parentWindow;
        public MainWindow ParentWindow
        {
            get { return parentWindow; }
            set { parentWindow = value; }
        }
        public Help()
        {
            InitializeComponent();
        }
        public void ShowText()
        {
        }
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // FileMode.Open throws if help.txt is not in the current directory.
            FileStream fs1 = new FileStream("help.txt", FileMode.Open, FileAccess.Read);   
            using (StreamReader sr = new StreamReader(fs1, Encoding.Default))
            {
                textBoxHelp.Text = sr.ReadToEnd();
            }
        }
        private void PDFHELP_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("MANUA.pdf");
        }
    }
}
