/*
 * Tests the DP drawing canvas, CanvasEldaNixView, hosted by the DP page views in a plain headless
 * window. Each test starts from a new project in the shared IProjectManager, given a geo position
 * and bounding box. Drawing goes through simulated mouse moves and clicks converted from canvas to
 * window coordinates. Results are checked on the canvas's children and in the ShapeList saved in
 * the project's settings JSON. Reopening builds a new page that reads the saved project. Some
 * tests render PNGs, through the view's completion button or CanvasToImageRenderer, and inspect
 * their pixels with Magick.NET.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Headless;
using Avalonia.Headless.XUnit;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.LogicalTree;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.Helpers;
using BeltaBex.Models.ProjectManager;
using BeltaBex.Services.GeoImage.Model;
using BeltaBex.Services.PoolData;
using BeltaBex.Services.ProjectManager;
using CommunityToolkit.Mvvm.DependencyInjection;
using CylaRix.Controls;
using CylaRix.Ui.Views.Pages.Dp.Menu.SubMenu;
using ImageMagick;
using Newtonsoft.Json.Linq;
using Xunit;

namespace CylaRix.Tests;

/// <summary>
/// The DP drawing canvas as the DP pages build it: drawing with the pointer, the project JSON,
/// reopening, "Terminé", the pool from the program's export, and DP6's RentaRa image.
/// </summary>
public class CanvasTests
{
    /// <summary>
    /// A new project with a position (Avignon) and the map information the shapes convert with.
    /// </summary>
    private static ProjectModel NewProject()
    {
        TestServices.Ensure();
        var projectManager = Ioc.Default.GetRequiredService<IProjectManager>();
        projectManager.CreateNewProject("CanvasTest" + Guid.NewGuid().ToString("N")[..8]);
        var project = projectManager.CurrentProject!;
        // Longitude comes first: the pool test below compares index 0 with the saved "Long" value.
        project.CurrentGeoPosition = [4.8055, 43.9493];
        project.GeoInformation = new GeoImageModel().ComputeBBox(true, 500, project.CurrentGeoPosition.ToArray());
        // Saved so that pages opened afterwards find the position and map information in the
        // project.
        projectManager.NotifyProjectStateChanged();
        return project;
    }

    /// <summary>
    /// Reads the settings file from disk, so the assertions check what was saved, not the in-memory
    /// list.
    /// </summary>
    private static List<ShapeDto> ReadShapes(ProjectModel project) =>
        JObject.Parse(File.ReadAllText(project.SettingsFile))["ShapeList"]!.ToObject<List<ShapeDto>>()!;

    private static (Window Window, CanvasEldaNixView Canvas) ShowDp2() => ShowPage(new Dp2View());

    private static (Window Window, CanvasEldaNixView Canvas) ShowPage(Control page)
    {
        var window = new Window { Width = 1400, Height = 900, Content = page };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        // The page's canvas is found among the logical descendants. Single fails when the page
        // holds no canvas or more than one.
        var canvasView = window.GetLogicalDescendants().OfType<CanvasEldaNixView>().Single();
        return (window, canvasView);
    }

    private static Canvas DrawingCanvas(CanvasEldaNixView canvasView) => canvasView.FindControl<Canvas>("DrawingCanvas")!;

    private static void Click(Window window, Canvas drawingCanvas, Point canvasPoint)
    {
        // Headless mouse input uses window coordinates, so canvas points are converted first.
        // Value throws when the canvas is not inside that window.
        var point = drawingCanvas.TranslatePoint(canvasPoint, window)!.Value;
        // The pointer moves onto the point before pressing, as a real pointer would.
        window.MouseMove(point);
        window.MouseDown(point, MouseButton.Left);
        window.MouseUp(point, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();
    }

    private static void Draw(Window window, CanvasEldaNixView canvasView, string toggleName, Point from, Point to)
    {
        canvasView.FindControl<ToggleButton>(toggleName)!.IsChecked = true;
        var drawingCanvas = DrawingCanvas(canvasView);
        // For line and rectangle tools the first click sets the start point, the move updates the
        // shape, and the second click finishes it. For example, the line from (100,100) to
        // (300,200) is stored with exactly those two points.
        Click(window, drawingCanvas, from);
        window.MouseMove(drawingCanvas.TranslatePoint(to, window)!.Value);
        Click(window, drawingCanvas, to);
        // Leave the tool, as a user does before the next one.
        canvasView.FindControl<ToggleButton>(toggleName)!.IsChecked = false;
        Dispatcher.UIThread.RunJobs();
    }

    [AvaloniaFact]
    public void Dp2_LineAndRectangleDrawnWithThePointer_AreSavedAndReopenWhereTheyWere()
    {
        var project = NewProject();
        var (window, canvasView) = ShowDp2();

        Draw(window, canvasView, "ToggleButtonShapeLine", new Point(100, 100), new Point(300, 200));
        Draw(window, canvasView, "ToggleButtonShapeRectangle", new Point(150, 300), new Point(350, 450));

        var shapes = ReadShapes(project);
        // Exactly one Line and one Rectangle must be saved, the line with 2 points and the
        // rectangle with 4 corners.
        var lineDto = Assert.Single(shapes, s => s.ShapeName == "Line");
        Assert.Equal(2, lineDto.Points.Count);
        Assert.Contains("DP2", lineDto.ViewVisibility);
        var rectangleDto = Assert.Single(shapes, s => s.ShapeName == "Rectangle");
        Assert.Equal(4, rectangleDto.Points.Count);

        // Canvas geometry is captured before the window closes, then compared with what the
        // reopened page builds.
        var line = DrawingCanvas(canvasView).Children.OfType<Line>().Single();
        var rectangle = DrawingCanvas(canvasView).Children.OfType<Polygon>().Single(p => p.Name == "Rectangle");
        var linePoints = new[] { line.StartPoint, line.EndPoint };
        var rectanglePoints = rectangle.Points.ToList();
        window.Close();

        // Reopen: a new page reads the project
        var (window2, canvasView2) = ShowDp2();
        var line2 = DrawingCanvas(canvasView2).Children.OfType<Line>().Single();
        var rectangle2 = DrawingCanvas(canvasView2).Children.OfType<Polygon>().Single(p => p.Name == "Rectangle");
        // The drawn points must land where the clicks were, within a pixel, and the reopened page
        // must place them at the same spots.
        AssertNear(new Point(100, 100), linePoints[0]);
        AssertNear(new Point(300, 200), linePoints[1]);
        AssertNear(linePoints[0], line2.StartPoint);
        AssertNear(linePoints[1], line2.EndPoint);
        Assert.Equal(4, rectangle2.Points.Count);
        foreach (var (before, after) in rectanglePoints.Zip(rectangle2.Points))
            AssertNear(before, after);
        window2.Close();
    }

    [AvaloniaFact]
    public void Dp2_Termine_WritesTheViewPngWithTheReopenedShapesAndTheCompletedStatus()
    {
        var project = NewProject();
        var (window, canvasView) = ShowDp2();
        Draw(window, canvasView, "ToggleButtonShapeRectangle", new Point(150, 300), new Point(350, 450));
        // Closing and reopening makes the PNG come from shapes reloaded from the project.
        window.Close();
        (window, canvasView) = ShowDp2();

        canvasView.FindControl<Button>("ButtonComplete")!.RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();

        var png = System.IO.Path.Combine(project.FolderPath, "DP2.png");
        Assert.True(File.Exists(png));
        using var image = new MagickImage(png);
        // The exported view image is 548 pixels wide.
        Assert.Equal(548u, image.Width);
        // The rectangle's left edge (black, 1 px) is in the image, darker than the map beside it.
        using var pixels = image.GetPixels();
        // Red over white: a transparent pixel (no map) counts as white.
        int Red(int x) { var c = pixels.GetPixel(x, 375).ToColor()!; return 255 - c.A * (255 - c.R) / 255; }
        // Columns 145 to 154 on row 375 straddle the rectangle's left edge at x=150, halfway down
        // its 300 to 450 height. Columns 60 to 69 on the same row are background.
        var darkest = Enumerable.Range(145, 10).Min(Red);
        var background = Enumerable.Range(60, 10).Min(Red);
        // The edge must be more than 30 red levels darker than the background.
        Assert.True(darkest < background - 30, $"no rectangle edge in the image ({darkest} vs {background})");
        Assert.True(project.CompletedViewStatuses["DP2"]);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Dp2_Pool_IsSizedFromTheEldanixExportAndPoolData()
    {
        LocalServices.EnsureStarted();
        var project = NewProject();
        await Ioc.Default.GetRequiredService<IPoolDataService>().InitializeAsync();
        // The program's export names a pool model of the pool data sheet (8 m x 4 m); its top view is Top.png.
        File.WriteAllText(System.IO.Path.Combine(project.FolderPath, "os3dexport.json"),
            """{ "Name": "Rectangulaire 8 x 4", "Length": 8, "Width": 4, "Depth": 1.5 }""");
        // An empty 80 by 40 bitmap is enough: the assertions look only at the pool's 2:1
        // proportions.
        new RenderTargetBitmap(new PixelSize(80, 40)).Save(System.IO.Path.Combine(project.FolderPath, "Top.png"));
        var (window, canvasView) = ShowDp2();

        canvasView.FindControl<ToggleButton>("ToggleButtonShapePool")!.IsChecked = true;
        var pool = DrawingCanvas(canvasView).Children.OfType<Image>().Single(i => i.Name == "Pool");
        // The pool image loads asynchronously, so this polls up to 50 times at 20 ms, running UI
        // jobs on each pass.
        for (var i = 0; i < 50 && pool.Source is null; i++)
        {
            await Task.Delay(20);
            Dispatcher.UIThread.RunJobs();
        }

        Assert.NotNull(pool.Source);
        // 8 m by 4 m gives a width-to-height ratio of 2, compared to one decimal place.
        Assert.Equal(2, pool.Width / pool.Height, 1);
        var poolDto = Assert.Single(ReadShapes(project), s => s.ShapeName == "Pool");
        // The saved pool has scale 1, and its longitude matches the project's to 6 decimal places.
        Assert.Equal(1, poolDto.Scale);
        Assert.Equal(project.CurrentGeoPosition[0], poolDto.GeoPosition!["Long"], 6);
        window.Close();
    }

    [AvaloniaFact]
    public async Task Dp1_TextAndZone_KeepTheirColoursOnReopening_AndTheSnapshotShowsTheText()
    {
        var project = NewProject();
        var (window, canvasView) = ShowPage(new Dp1View());
        // DP1 opens at the 1/1500 scale.
        Assert.Equal("1/1500", canvasView.FindControl<ComboBox>("CmbGeoScale")!.SelectedItem);
        canvasView.FindControl<ToggleButton>("ToggleButtonShapeZoneCouverture")!.IsChecked = true;
        canvasView.FindControl<TextBox>("txtNewTextBlock")!.Text = "Terrain Martin";
        // Adds the text typed in the box while the coverage-zone tool is on, the same way the
        // page's "Ajouter le texte" button does.
        canvasView.GetLogicalDescendants().OfType<Button>().Single(b => Equals(b.Content, "Ajouter le texte"))
            .RaiseEvent(new RoutedEventArgs(Button.ClickEvent));
        Dispatcher.UIThread.RunJobs();
        window.Close();
        // Leaving the reopened page (the zone selected on opening) kept its colour too.
        ShowPage(new Dp1View()).Window.Close();

        (window, canvasView) = ShowPage(new Dp1View());
        var zone = DrawingCanvas(canvasView).Children.OfType<Ellipse>().Single(e => e.Name == "Circle");
        // The zone is semi-transparent green, alpha 125, and the text is black.
        Assert.Equal(Color.FromArgb(125, 0, 255, 0), ((ISolidColorBrush)zone.Fill!).Color);
        var text = DrawingCanvas(canvasView).Children.OfType<TextBlock>().Single(t => t.Text == "Terrain Martin");
        Assert.Equal(Colors.Black, ((ISolidColorBrush)text.Foreground!).Color);
        window.Close();

        // The DP1 snapshot as PdfShapesManager.GetPdfShapesForDp1 takes it: dark text pixels on the text's white box.
        var renderer = new CanvasToImageRenderer();
        renderer.SetProjectManager(Ioc.Default.GetRequiredService<IProjectManager>());
        renderer.SetGeoScale(project.ViewGeoScales["DP1"]);
        // Shapes whose name contains "footer", in any letter case, are left out of the snapshot.
        renderer.SetShapelist(project.ShapeList.Where(s => s.ViewVisibility.Contains("DP1") && !s.Name.ToLower().Contains("footer")));
        var snapshot = System.IO.Path.Combine(project.FolderPath, "dp1-snapshot.png");
        await renderer.TakeSnapShot(snapshot);

        var position = Assert.Single(project.ShapeList, s => s.Text == "Terrain Martin").Position;
        using var image = new MagickImage(snapshot);
        using var pixels = image.GetPixels();
        // Counts pixels with red below 100 on an 80-pixel run of the text's row, from 40 left of
        // its X to 39 right of it. More than 5 means text was drawn.
        var dark = Enumerable.Range(-40, 80).Count(dx => pixels.GetPixel((int)position.X + dx, (int)position.Y).ToColor()!.R < 100);
        Assert.True(dark > 5, $"{dark} text pixels");
    }

    [AvaloniaFact]
    public void Dp6_RentaRaRender_IsTheFirstImageAndItsSwitchRemovesIt()
    {
        var project = NewProject();
        // The RentaRa render file exists before the page opens, so opening DP6 picks it up as an
        // image.
        new RenderTargetBitmap(new PixelSize(776, 594)).Save(System.IO.Path.Combine(project.FolderPath, "rentara_DP6.png"));
        var window = new Window { Width = 1400, Height = 900, Content = new Dp6View() };
        window.Show();
        Dispatcher.UIThread.RunJobs();
        var canvasView = window.GetLogicalDescendants().OfType<CanvasEldaNixView>().Single();
        var viewModel = (CanvasEldaNixViewModel)canvasView.DataContext!;

        var image = Assert.Single(project.LorveRelImageList);
        // Exactly one image is registered, for view DP6, with that name and flagged as a RentaRa
        // image. It is also the selected image and sets the canvas background.
        Assert.Equal(("DP6", "DP6 Image RentaRa 3D", true), (image.CurrentView, image.ImageName, image.IsRentaRaImage));
        Assert.Equal(image.Id, viewModel.SelectedRentaRaImage!.Id);
        Assert.NotNull(viewModel.CanvasBackgroundImage);

        // Switching it off removes the image from the project and from the view model. The switch
        // state is recorded as false under the image's name.
        canvasView.FindControl<ToggleSwitch>("ToggleSwitchImageLorveRel")!.IsChecked = false;
        Dispatcher.UIThread.RunJobs();

        Assert.Empty(project.LorveRelImageList);
        Assert.Empty(viewModel.RentaRaImages);
        Assert.False(project.RentaRaImageToggleSwitchStates["DP6 Image RentaRa 3D"]);
        window.Close();
    }

    [AvaloniaFact]
    public void Dp2_SurfaceClosedOnItsFirstVertex_KeepsItsLineThicknessOnReopening()
    {
        var project = NewProject();
        var (window, canvasView) = ShowDp2();
        canvasView.FindControl<ToggleButton>("ToggleButtonShapeSurface")!.IsChecked = true;
        var drawingCanvas = DrawingCanvas(canvasView);
        // Four corners then the first corner again. The fifth click, on the first vertex, closes
        // the surface.
        foreach (var corner in new Point[] { new(100, 100), new(300, 100), new(300, 300), new(100, 300), new(100, 100) })
            Click(window, drawingCanvas, corner);
        // The closed surface is selected: its thickness slider is the one in the surface panel.
        canvasView.FindControl<StackPanel>("shapeDetailsSurface")!.Children.OfType<Slider>().First().Value = 7;
        Dispatcher.UIThread.RunJobs();
        window.Close();

        // The thickness of 7 must be saved in the project and must come back on the reopened
        // polygon.
        Assert.Equal(7, Assert.Single(ReadShapes(project), s => s.ShapeName == "Surface").StrokeThickness);
        (window, canvasView) = ShowDp2();
        Assert.Equal(7, DrawingCanvas(canvasView).Children.OfType<Polygon>().Single(p => p.Name == "Surface").StrokeThickness);
        window.Close();
    }

    private static void AssertNear(Point expected, Point actual)
    {
        Assert.True(Math.Abs(expected.X - actual.X) < 1 && Math.Abs(expected.Y - actual.Y) < 1,
            $"expected {expected}, got {actual}");
    }

    /// <summary>
    /// A new rectangle leaves the map visible under it, and dragging its corner handle resizes it.
    /// </summary>
    [AvaloniaFact]
    public void Dp2_Rectangle_IsTransparentAndResizesFromItsCorner()
    {
        var project = NewProject();
        var (window, canvasView) = ShowDp2();
        Draw(window, canvasView, "ToggleButtonShapeRectangle", new Point(150, 300), new Point(350, 450));
        var drawingCanvas = DrawingCanvas(canvasView);
        var rectangle = drawingCanvas.Children.OfType<Polygon>().Single(p => p.Name == "Rectangle");
        // The rectangle's fill has alpha 0, both on the canvas and in the saved shape.
        Assert.Equal(0, ((ISolidColorBrush)rectangle.Fill!).Color.A);
        Assert.Equal(0, Assert.Single(ReadShapes(project), s => s.ShapeName == "Rectangle").ShapeFillColor.A);

        // With the rectangle tool on, hover the top-left corner, then drag it up and to the left.
        canvasView.FindControl<ToggleButton>("ToggleButtonShapeRectangle")!.IsChecked = true;
        // The corner drag moves the top-left from (150,300) to (100,250) while the opposite corner
        // stays at (350,450).
        var corner = drawingCanvas.TranslatePoint(new Point(150, 300), window)!.Value;
        var target = drawingCanvas.TranslatePoint(new Point(100, 250), window)!.Value;
        window.MouseMove(corner);
        window.MouseDown(corner, MouseButton.Left);
        window.MouseMove(target);
        window.MouseUp(target, MouseButton.Left);
        Dispatcher.UIThread.RunJobs();

        // With the top-left at (100,250) and the opposite corner at (350,450), the remaining
        // corners become (350,250) and (100,450).
        var expected = new[] { new Point(100, 250), new Point(350, 250), new Point(350, 450), new Point(100, 450) };
        // Uses the Polygon captured before the drag, so its points must be updated in place.
        foreach (var (point, actual) in expected.Zip(rectangle.Points))
            AssertNear(point, actual);
        window.Close();
    }

    /// <summary>
    /// A Top.png with no export, or with an export naming a model the pool data lacks, leaves the pool
    /// off the DP2 snapshot instead of stopping it.
    /// </summary>
    [AvaloniaFact]
    public async Task Dp2_PoolWithoutAKnownExport_IsLeftOffTheSnapshot()
    {
        LocalServices.EnsureStarted();
        await Ioc.Default.GetRequiredService<IPoolDataService>().InitializeAsync();
        // Two cases: null writes no export file, and the other export names a model missing from
        // the pool data.
        foreach (var export in new[] { null, """{ "Name": "Inconnu 9 x 9", "Length": 9, "Width": 9, "Depth": 1.5 }""" })
        {
            var project = NewProject();
            // Top.png is written in both cases, so only the export differs.
            if (export != null) File.WriteAllText(System.IO.Path.Combine(project.FolderPath, "os3dexport.json"), export);
            new RenderTargetBitmap(new PixelSize(80, 40)).Save(System.IO.Path.Combine(project.FolderPath, "Top.png"));
            var (window, canvasView) = ShowDp2();
            canvasView.FindControl<ToggleButton>("ToggleButtonShapePool")!.IsChecked = true;
            Dispatcher.UIThread.RunJobs();
            window.Close();

            var renderer = new CanvasToImageRenderer();
            renderer.SetProjectManager(Ioc.Default.GetRequiredService<IProjectManager>());
            renderer.SetGeoScale(project.ViewGeoScales["DP2"]);
            renderer.SetShapelist(project.ShapeList.Where(s => s.ViewVisibility.Contains("DP2")));
            var snapshot = System.IO.Path.Combine(project.FolderPath, "dp2-snapshot.png");
            // The test asserts only that TakeSnapShot completes and writes the file in both cases.
            await renderer.TakeSnapShot(snapshot);
            Assert.True(File.Exists(snapshot));
        }
    }
}
