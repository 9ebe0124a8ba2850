using System.Windows.Controls;

namespace UOLauncher.Client.Views
{
    /// <summary>
    /// Interaction logic for UpdateView.xaml
    /// </summary>
    public partial class UpdateView : UserControl
    {
        /// <summary>
        /// Has no logic of its own; all behaviour comes from the XAML and its bindings.
        /// </summary>
        public UpdateView()
        {
            InitializeComponent();
        }
    }
}
