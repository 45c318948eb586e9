using System;
using System.IO;
using Avalonia.Controls;
using Avalonia.Media.Imaging;
using BeltaBex.Helpers;
using BeltaBex.Models.ProjectManager;

namespace CylaRix.Ui.Views.Pages.Dp.MenuTop;

/// <summary>
/// A tile of SelectProjectView's list. Shows the project's thumbnail file when there is one,
/// otherwise the default thumbnail.
/// </summary>
public partial class ProjectView : UserControl
{
    public ProjectView()
    {
        InitializeComponent();
    }

    protected override void OnDataContextChanged(EventArgs e)
    {
        base.OnDataContextChanged(e);
        var thumbnailFile = (DataContext as ProjectModel)?.ProjectThumbnailFile;
        Thumbnail.Source = File.Exists(thumbnailFile)
            ? new Bitmap(thumbnailFile)
            : ImageHelper.LoadBitmapFromResource("avares://CylaRix/Assets/Img/DefaultThumbnail.jpg");
    }
}
