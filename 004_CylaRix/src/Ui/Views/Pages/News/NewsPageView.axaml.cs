/*
 * Avalonia user control with no logic beyond loading its markup layout.
 */
using Avalonia.Controls;

namespace CylaRix.Ui.Views.Pages.News
{
    public partial class NewsPageView : UserControl
    {
        public NewsPageView()
        {
            // Builds the controls declared in the paired markup file.
            InitializeComponent();
        }
    }
}
