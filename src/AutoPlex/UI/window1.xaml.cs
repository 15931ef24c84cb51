using System.Windows;
using System.Windows.Controls;

namespace AutoPlex.UI
{
    /// <summary>
    /// Window1.xaml에 대한 상호 작용 논리
    /// </summary>
    public partial class Window1 : Window
    {
        /// <summary>
        /// Code-behind only loads its XAML; it holds no other logic.
        /// </summary>
        public Window1()
        {
            InitializeComponent();
        }
    }
}
