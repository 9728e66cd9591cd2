using System.Windows.Controls;

namespace TelreFen.Controls
{
    /// <summary>
    /// Interaction logic for LoadingSpinner.xaml
    /// </summary>
    public partial class LoadingSpinner : UserControl
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="LoadingSpinner"/> class.
        /// </summary>
        public LoadingSpinner()
        {
            InitializeComponent();
        }
    }
}
