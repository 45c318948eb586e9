/*
 * Converts canvas shapes to and from ShapeDto records and handles the toolbar, check box and text
 * box events that create, select and edit shapes on DrawingCanvas. A new shape goes through
 * AttachShape, receives the project manager and magnet threshold, and is tagged in ViewVisibility
 * with the current view (or, on DP6, the selected image's footer name) before it joins _shapeList.
 * Selection lives in _currentShape: SetSelectedShape unselects the previous shape, then syncs the
 * view model and shows the new shape's points. The colour, line and text handlers act on whatever
 * _currentShape holds when they fire. Most edits end with SaveCanvasShapeIntoProject, so the
 * project's stored shapes follow the canvas.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Interface;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;
using BeltaBex.Services;
using BeltaBex.Services.ProjectManager;
using Avalonia.Utilities;
using Avalonia;
using Avalonia.Collections;
using CylaRix.Events;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using Avalonia.Platform;

namespace CylaRix.Controls;

public partial class CanvasEldaNixView : UserControl
{
    /// <summary>
    /// Each listed shape type builds its own DTO through ConvertToDTO. Any other runtime type falls
    /// to the default branch, which copies the common properties by hand. A subclass of a listed
    /// type also matches its parent's case and takes the ConvertToDTO path.
    /// </summary>
    private static ShapeDto ConvertToDto(IShapes shape)
    {
        ShapeDto shapeDto;
        switch (shape)
        {
            case PoolShape:shapeDto = shape.ConvertToDTO(); break;
            case LineShape:shapeDto = shape.ConvertToDTO(); break;
            case PolygonShape:shapeDto = shape.ConvertToDTO(); break;
            case RectangleShape:shapeDto = shape.ConvertToDTO(); break;
            case TerrainLimitsShape:shapeDto = shape.ConvertToDTO(); break;
            case PointOfViewShape:shapeDto = shape.ConvertToDTO(); break;
            case RoseDesVentsShape:shapeDto = shape.ConvertToDTO(); break;
            case TextBlockShape:shapeDto = shape.ConvertToDTO(); break;
            default:
                {
                    shape.GetListOfShapePoints(); // shapes Dico always update
                    var pointList = new List<Dictionary<string, double>>();
                    shapeDto = new ShapeDto
                    {
                        Name = shape.Name,
                        ShapeName = shape.ShapeName,
                        ViewVisibility = shape.ViewVisibility,
                        StrokeThicknessName = shape.StrokeThicknessName,
                        StrokeThickness = shape.StrokeThickness,
                        Position = shape.GetPosition(),
                        GeoPosition = shape.GetGeoPosition(),
                        Rotation = shape.GetRotation(),
                        IsFillColorIsVisible = shape.IsFillColorIsVisible,
                        IsShapeMeasurementIsVisible = shape.IsShapeMeasurementIsVisible,
                        IsShapeRotationIsVisible = shape.IsShapeRotationIsVisible,
                        IsShapeStrokeDashArrayIsVisible = shape.IsShapeStrokeDashArrayIsVisible,
                        IsShapeStrokeThicknessIsVisible = shape.IsShapeStrokeThicknessIsVisible,
                        IsShapeTextIsVisible = shape.IsShapeTextIsVisible,
                        Points = pointList,
                        StrokeDashArray = shape.StrokeDashArray,
                        ShapeStrokeColor = shape.ShapeStrokeColor,
                        ShapeFillColor = shape.ShapeFillColor,
                        Diameter = shape.Diameter,
                        FontSize = shape.FontSize,
                        Text = shape.Text
                    };
                }
                break;
        }

        return shapeDto;
    }

    /// <summary>
    /// Rebuilds a live shape from a DTO. The switch picks the concrete class from ShapeName and
    /// AttachShape wires it up, then the block below copies the stored settings onto it. A null DTO
    /// returns null and an unknown ShapeName throws NotSupportedException, so code that loads saved
    /// data must handle both outcomes.
    /// </summary>
    private IShapes ConvertFromDto(ShapeDto dto)
    {
        IShapes? shape = null;

        if (dto == null)
            return null;

        switch (dto.ShapeName)
        {
            // These keys must match the ShapeName values written by ConvertToDto. "ZoneCouverture"
            // maps to ZoneShape and "Surface" maps to PolygonShape, so the key is not always
            // the class name.
            case "Line":
                // Line carries two extra fields, the auto info-text flag and the info text, which
                // the common copy below does not set.
                shape = AttachShape(new LineShape(dto.Id));
                (shape as LineShape).IsAutoInfoTextOn = dto.IsAutoInfoTextOn;
                (shape as LineShape).InfoText = dto.InfoText;
                break;
            case "ZoneCouverture":
                shape = AttachShape(new ZoneShape(dto.Id));
                break;
            case "Rectangle":
                shape = AttachShape(new RectangleShape(dto.Id));
                break;
            case "TextBlock":
                shape = AttachShape(new TextBlockShape(dto.Id));
                break;
            case "Surface":
                shape = AttachShape(new PolygonShape(dto.Id));
                break;
            case "Polyline":
                shape = AttachShape(new PolyLineShape());
                break;
            case "TerrainLimits":
                shape = AttachShape(new TerrainLimitsShape(dto.Id));
                break;
            case "PointOfView":
                shape = AttachShape(new PointOfViewShape(dto.Id));
                break;
            case "RoseDesVents":
                shape = AttachShape(new RoseDesVentsShape(dto.Id));
                break;
            case "Pool":
                shape = AttachShape(new PoolShape(dto.Id));
                break;
            default:
                throw new NotSupportedException($"Shape type {dto.Name} is not supported");
        }

        // The switch either assigns shape from AttachShape or throws, so this block is reached
        // only for a supported ShapeName.
        if (shape != null)
        {
            shape.SetMagnetTreshold(_magnetThreshold);
            shape.SetProjectManager(ProjectManager);
            shape.ShapeName = dto.ShapeName;
            shape.Name = dto.Name;
            shape.ViewVisibility = dto.ViewVisibility;
            shape.StrokeThicknessName = dto.StrokeThicknessName;
            shape.StrokeThickness = dto.StrokeThickness;
            shape.Rotation = dto.Rotation;
            shape.IsFillColorIsVisible = dto.IsFillColorIsVisible;
            shape.IsShapeMeasurementIsVisible = dto.IsShapeMeasurementIsVisible;
            shape.IsShapeRotationIsVisible = dto.IsShapeRotationIsVisible;
            shape.IsShapeStrokeDashArrayIsVisible = dto.IsShapeStrokeDashArrayIsVisible;
            shape.IsShapeStrokeThicknessIsVisible = dto.IsShapeStrokeThicknessIsVisible;
            shape.IsShapeTextIsVisible = dto.IsShapeTextIsVisible;
            shape.StrokeDashArray = dto.StrokeDashArray;
            shape.ShapeStrokeColor = dto.ShapeStrokeColor;
            shape.ShapeFillColor = dto.ShapeFillColor;
            // The scale factor comes from this view, not from the DTO, so a reloaded shape uses
            // the canvas's current scale.
            shape.GeoScaleFactor = GeoScaleFactor;
            // Shapes saved without a diameter (rectangles, polygons, lines) keep their own size: a
            // zero width would leave them out of the "Terminé" image.
            if (dto.Diameter > 0) shape.Diameter = dto.Diameter;

            shape.Position = dto.Position;
            shape.GeoPosition = dto.GeoPosition;
            shape.FontSize = dto.FontSize;
            shape.Text = dto.Text;
            shape.AddGeoPoint(dto.Points);

            // A ZoneShape's drawable element gets Diameter for both width and height, so its
            // bounds are square; for example, Diameter 400 gives a 400 by 400 element.
            if (shape is ZoneShape ellipseShape)
            {
                var ellipseControl = ellipseShape.GetDrawableElement();
                ellipseControl.Width = ellipseShape.Diameter;
                ellipseControl.Height = ellipseShape.Diameter;
            }

            // These per-type values are set after the common copy: PoolShape takes Scale, while
            // PointOfViewShape and RoseDesVentsShape take Size.
            if (shape is PoolShape poolShape)
            {
                poolShape.SetScale(dto.Scale);
            }

            if (shape is PointOfViewShape pointOfViewShape)
            {
                pointOfViewShape.SetSize(dto.Size);
            }

            if (shape is RoseDesVentsShape roseDesVentsShape)
            {
                roseDesVentsShape.SetSize(dto.Size);
            }
        }

        return shape;
    }

    private void ButtonZoneCouverture_OnClick(object sender, RoutedEventArgs e)
    {
        AddShape_ZoneCouverture();
    }

    /// <summary>
    /// Does nothing unless the project has a current geo position.
    /// </summary>
    private void AddShape_ZoneCouverture()
    {
        if (!ProjectManager.CurrentProject.CurrentGeoPosition.Any())
            return;

        // Only one ZoneShape is kept in _shapeList, so an existing one is selected instead of a
        // second one being created.
        var existingZone = _shapeList.Where(s => s is ZoneShape).FirstOrDefault();
        if (existingZone != null)
        {
            SetSelectedShape(existingZone);
            return;
        }

        CurrentInteractionMode = InteractionMode.None;
        _currentShape = AttachShape(new ZoneShape { Diameter = 400 });
        _currentShape.SetProjectManager(ProjectManager);
        _currentShape.SetMagnetTreshold(_magnetThreshold);
        _currentShape.ViewVisibility.Add(_canvasEldaNixViewModel.CurrentView);
        _shapeList.Add(_currentShape);
        // Index 0 of CurrentGeoPosition is read as longitude and index 1 as latitude, so a stored
        // pair [5.0, 45.0] gives Lat 45.0 and Long 5.0.
        var coordonnee = new Dictionary<string, double>()
        {
            { "Lat", ProjectManager.CurrentProject.CurrentGeoPosition[1] },
            { "Long", ProjectManager.CurrentProject.CurrentGeoPosition[0] }
        };

        _currentShape.SetGeoPosition(coordonnee);
        _currentShape.Redraw();

        // The Contains check keeps the zone's element from being added to Children twice.
        if (!DrawingCanvas.Children.Contains(_currentShape.GetDrawableElement()))
            DrawingCanvas.Children.Add(_currentShape.GetDrawableElement());

        SetSelectedShape(_currentShape);

        // The project is saved after the zone is selected, so the stored shapes include the new
        // zone.
        SaveCanvasShapeIntoProject();
        CurrentDrawingLog = $"New Zone couverture created : {_currentShape}";
    }

    /// <summary>
    /// An existing RoseDesVentsShape is selected whatever the toggle's state. Only a checked toggle
    /// with no rose yet creates one.
    /// </summary>
    private void ButtonRoseDesVents_OnClick(object sender, RoutedEventArgs e)
    {
        var toggleButton = sender as ToggleButton;

        var existingRose = _shapeList.Where(s => s is RoseDesVentsShape).FirstOrDefault();
        if (existingRose != null)
        {
            SetSelectedShape(existingRose);
            return;
        }

        if (!toggleButton.IsChecked.Value)
            return;

        CurrentInteractionMode = InteractionMode.None;
        _currentShape = AttachShape(new RoseDesVentsShape());
        _currentShape.SetProjectManager(ProjectManager);
        _currentShape.SetMagnetTreshold(_magnetThreshold);
        _currentShape.ViewVisibility.Add(_canvasEldaNixViewModel.CurrentView);
        _shapeList.Add(_currentShape);
        UpdateShapeDetailsPanel(null);

        // The rose is placed near the top-right corner, 210 in from the right edge and 10 down, so
        // a canvas 1000 wide puts it at (790, 10), and its size is set to 65.
        _currentShape.SetPosition(new Point(DrawingCanvas.Bounds.Width - 210, 10));
        (_currentShape as RoseDesVentsShape).SetSize(65);
        // Unlike the zone and text creators, this one does not call SetSelectedShape; it only
        // pushes the rose's properties into the view model.
        UpdateViewModelFromShape(_currentShape);

        SaveCanvasShapeIntoProject();
        CurrentDrawingLog = $"New RoseDesVents shape created : {_currentShape}";
    }

    /// <summary>
    /// Adds a free text shape at the centre of the canvas. Empty or whitespace-only text is
    /// ignored. On DP6 an image must be selected, because the text is tied to that image's
    /// footer name rather than to the current view.
    /// </summary>
    private void ButtonNewTextShape_OnClick(object sender, RoutedEventArgs e)
    {
        string textValue = this.txtNewTextBlock.Text;
        if (string.IsNullOrEmpty(textValue)) return;
        // Both checks are needed: the first stops a null text before Trim is called, and the
        // second rejects text made only of spaces.
        if(string.IsNullOrEmpty(textValue.Trim())) return;
        if(IsCurrentDP6() && _canvasEldaNixViewModel.SelectedRentaRaImage == null) return;

        var newTextBlockShape = AttachShape(new TextBlockShape());
        newTextBlockShape.Text = textValue;
        newTextBlockShape.GeoScaleFactor = this.GeoScaleFactor;

        if (IsCurrentDP6())
            newTextBlockShape.ViewVisibility.Add(_canvasEldaNixViewModel.SelectedRentaRaImage.FooterImageName);
        else newTextBlockShape.ViewVisibility.Add(_canvasEldaNixViewModel.CurrentView);

        _shapeList.Add(newTextBlockShape);
        // The element is measured with unlimited space before it is positioned, so its desired
        // size already reflects the new text. It is then placed at the canvas centre, for example
        // (500, 300) on a 1000 by 600 canvas.
        newTextBlockShape.GetDrawableElement()
            .Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

        var point = new Point(DrawingCanvas.Bounds.Width / 2, DrawingCanvas.Bounds.Height / 2);
        newTextBlockShape.SetPosition(point);

        txtNewTextBlock.Text = string.Empty;
        SaveCanvasShapeIntoProject();
        CurrentDrawingLog = $"New TextShape created : {newTextBlockShape}";

        // The canvas is also rendered to an image after the shapes are saved, and the new shape is
        // selected last.
        SaveCanvasIntoImage();
        SetSelectedShape(newTextBlockShape);
    }

    /// <summary>
    /// Passing null only unselects the previous shape. No new shape is assigned to _currentShape in
    /// that case.
    /// </summary>
    private void SetSelectedShape(IShapes shape)
    {
        if (_currentShape != null)
        {
            UnselectCurrentShape();
        }

        if (shape != null)
        {
            // _currentShape is reassigned only after these calls, so any handler they trigger
            // synchronously still reads the earlier value.
            CheckShapeToggleButton(shape.ShapeName);
            // Update ViewModel with the properties of the shape to be selected
            UpdateViewModelFromShape(shape);
            ShowCurrentShapePoints(shape);
            shape.ShowCenterCross();
            _currentShape = shape;
        }

        // The details panel is refreshed with null whether or not a shape was selected.
        UpdateShapeDetailsPanel(null);
    }

    /// <summary>
    /// Changes the text of whichever shape is selected, not only text blocks. Empty text is
    /// ignored, so this box cannot clear a shape's text. The element is measured and laid out
    /// before the shape's points are refreshed and saved.
    /// </summary>
    private void NewTextBlock_OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        var textBox = sender as TextBox;
        if (textBox == null || _currentShape == null)
            return;
        var textValue = textBox.Text;
        if (string.IsNullOrEmpty(textValue)) return;

        _currentShape.Text = textValue;
        _currentShape.GetDrawableElement()
            .Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        _currentShape.GetDrawableElement().UpdateLayout();

        UpdateShapePoints();
        SaveCanvasShapeIntoProject();
        CurrentDrawingLog = $"TextBlock text changed to : " + _currentShape.Text;
    }

    /// <summary>
    /// Each view, or each image on DP6, has at most one footer. The footer is found by the
    /// name "Footer-" followed by that key, and is created the first time text is typed.
    /// </summary>
    private void NewTextFooter_OnTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (sender is not TextBox)
            return;

        if(IsCurrentDP6() && _canvasEldaNixViewModel.SelectedRentaRaImage == null) return;

        string footerShapeName;
        if(IsCurrentDP6())
            footerShapeName = $"Footer-{_canvasEldaNixViewModel.SelectedRentaRaImage.FooterImageName}";
        else footerShapeName = $"Footer-{_canvasEldaNixViewModel.CurrentView}";

        // The footer is found by Name alone; if several text shapes share the name, the first one
        // in _shapeList is used.
        var footerShape = this._shapeList.Where(s => s is TextBlockShape && s.Name == footerShapeName)
            .FirstOrDefault();
        if (footerShape == null)
        {
            // An empty box (as the footer's deletion leaves it) creates no footer.
            if (string.IsNullOrEmpty(this.txtNewTextBlockFooter.Text)) return;
            footerShape = AttachShape(new TextBlockShape());
            footerShape.Text = this.txtNewTextBlockFooter.Text;
            footerShape.Name = footerShapeName;
            footerShape.GeoScaleFactor = GeoScaleFactor;
            this._shapeList.Add(footerShape);
            // A disabled element takes no pointer input, so the footer does not respond to clicks
            // on the canvas the way other shapes do.
            footerShape.GetDrawableElement().IsEnabled = false;

            if (IsCurrentDP6() && _canvasEldaNixViewModel.SelectedRentaRaImage != null)
                footerShape.ViewVisibility.Add(_canvasEldaNixViewModel.SelectedRentaRaImage.FooterImageName);
            else footerShape.ViewVisibility.Add(_canvasEldaNixViewModel.CurrentView);
        }

        // Text is copied on every change, so an existing footer follows the box. An emptied box
        // leaves an existing footer with empty text rather than removing it.
        footerShape.Text = this.txtNewTextBlockFooter.Text;

        footerShape.GetDrawableElement()
            .Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
        var height = footerShape.GetDrawableElement().DesiredSize.Height;

        // The y value is the canvas height minus half the text's measured height. For example, 600
        // − 40/2 = 580, which puts the text's bottom on the canvas's bottom edge if SetPosition
        // places the element's centre.
        var point = new Point(DrawingCanvas.Bounds.Width / 2, DrawingCanvas.Bounds.Height - height / 2);
        footerShape.SetPosition(point);

        SaveCanvasShapeIntoProject();
        CurrentDrawingLog = $"Footer text changed to : " + footerShape.Text;
    }

    /// <summary>
    /// Finds the footer for the current view, or for the selected image on DP6, and removes it.
    /// </summary>
    private void ButtonDeleteFooter_OnClick(object sender, RoutedEventArgs e)
    {
        string footerShapeName;
        if (IsCurrentDP6())
        {
            if (_canvasEldaNixViewModel.SelectedRentaRaImage == null) return;
            footerShapeName = $"Footer-{_canvasEldaNixViewModel.SelectedRentaRaImage.FooterImageName}";
        }
        else footerShapeName = $"Footer-{_canvasEldaNixViewModel.CurrentView}";

        var footerShape = this._shapeList.Where(s => s is TextBlockShape && s.Name == footerShapeName)
            .FirstOrDefault();
        if (footerShape == null)
            return;

        // Deleting, saving and then clearing the box run in that order on the UI thread. Clearing
        // the box raises NewTextFooter_OnTextChanged, which by then finds no footer and, because
        // the box is empty, creates none. Clearing the box first would instead set the existing
        // footer's text to empty.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            DeleteShape(footerShape, true);
            SaveCanvasShapeIntoProject();
            txtNewTextBlockFooter.Text = string.Empty;
            CurrentDrawingLog = "Footer shape deleted";
        });
    }

    private void ButtonComplete_OnClick(object sender, RoutedEventArgs e)
    {
        // Flips the check box, stores the new state for the current view in CompletedViewStatuses,
        // and publishes TermineButtonClickedEvent with the same view and state. A null IsChecked
        // stays null when flipped and is stored as false.
        this.chkCompleted.IsChecked = !this.chkCompleted.IsChecked;
        CurrentDrawingLog = $"Button 'Completed' toggle state set to : {this.chkCompleted.IsChecked}";

        string currentView = _canvasEldaNixViewModel.CurrentView;
        bool state = this.chkCompleted.IsChecked ?? false;
        ProjectManager.CurrentProject.CompletedViewStatuses[currentView] = state;
        _eventAggregator.Publish(new TermineButtonClickedEvent(currentView, state));
    }

    /// <summary>
    /// Acts only when the selected shape is a LineShape. The flag is set to the opposite of the
    /// toggle's state, so a checked toggle turns auto info text off. The line is then redrawn and
    /// saved.
    /// </summary>
    private void IsAutoInfoTextOn_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        if (_currentShape == null)
            return;

        if (_currentShape is LineShape lineShape)
        {
            lineShape.IsAutoInfoTextOn = !(bool)(sender as ToggleButton).IsChecked;
            lineShape.Redraw();
            SaveCanvasShapeIntoProject();
        }
    }

    /// <summary>
    /// Info text is taken from the sending box on every change, empty text included, unlike
    /// NewTextBlock_OnTextChanged, which ignores empty text.
    /// </summary>
    private void LineShape_OnInfoTextChanged(object? sender, TextChangedEventArgs e)
    {
        if (_currentShape == null)
            return;

        if (_currentShape is LineShape lineShape)
        {
            lineShape.InfoText = (sender as TextBox).Text;
            lineShape.Redraw();
            SaveCanvasShapeIntoProject();
        }
    }

    /// <summary>
    /// Only switches the details panel to the text block section; no shape is created here.
    /// </summary>
    private void ButtonTextBlockShape_OnClick(object sender, RoutedEventArgs e)
    {
        UpdateShapeDetailsPanel("TextBlockShape");
        CurrentDrawingLog = "Button 'TextBlock' clicked";
    }

    /// <summary>
    /// Each colour toggle carries its colour in a solid Background brush. A checked toggle copies
    /// that colour's RGB into the fill while keeping the shape's current alpha; for example, a fill
    /// with alpha 128 and a pure red toggle give (128, 255, 0, 0).
    /// </summary>
    private void Shape_OnSelectedColorChanged(object? sender, RoutedEventArgs e)
    {
        var colorToggleButton = sender as ToggleButton;

        if (colorToggleButton == null || colorToggleButton.IsChecked == null)
            return;

        if (_currentShape == null)
            return;

        if (colorToggleButton.Background == null)
            return;

        var color = (colorToggleButton.Background as ISolidColorBrush).Color;

        // The early return compares the whole Color, alpha included. A fill with alpha below 255
        // therefore never matches here, and its RGB is simply written again.
        if (_currentShape.ShapeFillColor == color && (bool)colorToggleButton.IsChecked) // Pas de changement
            return;

        // The unchecked event is marked handled. The toggle is checked again if it holds the view
        // model's current fill colour, so clicking the active colour cannot leave no colour
        // checked.
        if (!(bool)colorToggleButton.IsChecked)
        {
            e.Handled = true;
            var thisColor = (colorToggleButton.Background as ISolidColorBrush).Color;
            var currentColor = _canvasEldaNixViewModel.ShapeFillColor;
            if (thisColor == currentColor)
                colorToggleButton.IsChecked = true;
        }
        else
        {
            _currentShape.ShapeFillColor =
                new Color(_currentShape.ShapeFillColor.A, color.R, color.G, color.B);
            CurrentDrawingLog = $"Shape fill color set to : {color}";
            SaveCanvasShapeIntoProject();
            if (_canvasEldaNixViewModel != null)
                _canvasEldaNixViewModel.ShapeFillColor = color;
        }
    }

    /// <summary>
    /// Does the same for the stroke as Shape_OnSelectedColorChanged does for the fill. It keeps the
    /// stroke's alpha, re-checks a toggle holding the view model's current stroke colour, and
    /// updates the view model's ShapeStrokeColor after saving.
    /// </summary>
    private void Shape_OnSelectedStrokeColorChanged(object? sender, RoutedEventArgs e)
    {
        var colorToggleButton = sender as ToggleButton;

        if (colorToggleButton == null || colorToggleButton.IsChecked == null)
            return;

        if (_currentShape == null)
            return;

        if (colorToggleButton.Background == null)
            return;

        var color = (colorToggleButton.Background as ISolidColorBrush).Color;

        if (_currentShape.ShapeStrokeColor == color && (bool)colorToggleButton.IsChecked) // Pas de changement
            return;

        if (!(bool)colorToggleButton.IsChecked)
        {
            e.Handled = true;
            var thisColor = (colorToggleButton.Background as ISolidColorBrush).Color;
            var currentColor = _canvasEldaNixViewModel.ShapeStrokeColor;
            if (thisColor == currentColor)
                colorToggleButton.IsChecked = true;
        }
        else
        {
            _currentShape.ShapeStrokeColor =
                new Color(_currentShape.ShapeStrokeColor.A, color.R, color.G, color.B);
            CurrentDrawingLog = $"Shape fill color set to : {color}";
            SaveCanvasShapeIntoProject();
            if (_canvasEldaNixViewModel != null)
                _canvasEldaNixViewModel.ShapeStrokeColor = color;
        }
    }
}
