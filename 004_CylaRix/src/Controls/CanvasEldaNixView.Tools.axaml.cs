/*
 * Handles the canvas toolbar and side-panel controls. Toggle buttons choose a drawing mode or
 * start an action, and sliders and combo boxes change the geo scale, the magnet size and the size,
 * thickness, transparency, font size or colour of the selected shape. Most handlers act on state
 * shared across the partial class: _currentShape, _shapeList, the Current*Mode properties and the
 * view model. After changing a shape they usually redraw it, refresh its point indicators and call
 * SaveCanvasShapeIntoProject. A geo scale change moves GeoScaleFactor into every shape and into
 * UpdateCanvasBackgroundImage, which in geo map mode may start an async map download, and
 * exporting renders DrawingCanvas to a PNG named after the current view.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Notifications;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using Avalonia.VisualTree;
using Microsoft.IdentityModel.Tokens;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Interface;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;
using BeltaBex.Helpers;
using BeltaBex.Models.LorveRelImage;
using BeltaBex.Services.GeoImage;
using CylaRix.Localization;

namespace CylaRix.Controls;

public partial class CanvasEldaNixView : UserControl
{
    /// <summary>
    /// Toggle Button Drawing
    /// this method is called when a toggle button is clicked
    /// it will set the current drawing mode to the selected shape
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void ToggleButton_IsCheckedChanged(object sender, RoutedEventArgs e)
    {
        // Only ToggleButtons whose IsChecked is true or false are handled; a null (indeterminate)
        // state returns at once.
        if (sender is not ToggleButton { IsChecked: not null } toggleButton)
        {
            return;
        }

        if (toggleButton.IsChecked.Value)
        {
            // The other tool buttons are unchecked before this tool's mode is set, so the mode
            // chosen below is the last one written.
            UncheckAllToggleButtonExcept(toggleButton.Name);
            // With no geo position in the project, the button stays checked but no mode is set;
            // only the warning is shown.
            if (!ProjectManager.CurrentProject.CurrentGeoPosition.Any())
            {
                NotificationHelper.ShowNotification("Parcelle",
                    locale.Notification_DPView_Warning_NoAddressSelected, NotificationType.Warning);
                return;
            }


            // Clears the selection and resets interaction and shape modes so the new tool starts
            // from a neutral state. CurrentDrawingMode is then set per tag below.
            UnselectCurrentShape();
            CurrentInteractionMode = InteractionMode.None;
            CurrentShapeMode = ShapeMode.None;

            // The Tag string picks the action, and a null or unknown tag does nothing beyond the
            // reset above. Some tags set a drawing mode, two add a shape at once, two only fill
            // the details panel, and "TaskCompleted" exports the canvas.
            switch (toggleButton.Tag as string)
            {
                case "ZoneCouverture":
                    AddShape_ZoneCouverture();
                    break;

                case "PoolShape":
                    AddSwimmingPool();
                    break;

                case "ShapeLine":
                    // In the DP3 view the line tool uses its own mode and no existing line is
                    // selected.
                    if (_canvasEldaNixViewModel.CurrentView is "DP3")
                    {
                        CurrentDrawingMode = DrawingMode.LineDp3;
                        break;
                    }

                    CurrentDrawingMode = DrawingMode.Line;
                    // The last LineShape in _shapeList, or null when there is none, is passed to
                    // SetSelectedShape; the rectangle, surface and point-of-view cases below
                    // follow the same pattern.
                    SetSelectedShape(_shapeList.Where(s => s is LineShape).LastOrDefault());
                    break;

                case "ShapeRectangle":
                    CurrentDrawingMode = DrawingMode.Rectangle;
                    SetSelectedShape(_shapeList.Where(s => s is RectangleShape).LastOrDefault());
                    break;

                case "RoseDesVentsShape":
                    UpdateShapeDetailsPanel(toggleButton.Tag as string);
                    break;

                case "ShapeSurface":
                    CurrentDrawingMode = DrawingMode.Polygon;
                    SetSelectedShape(_shapeList.Where(s => s is PolygonShape).LastOrDefault());
                    break;

                case "TextBlockShape":
                    UpdateShapeDetailsPanel(toggleButton.Tag as string);
                    break;

                case "ShapeTerrainLimits":
                    CurrentDrawingMode = DrawingMode.TerrainLimits;
                    break;

                case "ShapePOV":
                    CurrentDrawingMode = DrawingMode.PointOfView;
                    SetSelectedShape(_shapeList.Where(s => s is PointOfViewShape).LastOrDefault());
                    break;

                case "TaskCompleted":
                    SaveCanvasIntoImage();
                    break;
            }
        }
        else
        {
            // A shape still in the Started state when its tool is turned off is deleted, so it
            // does not stay half drawn. DeleteShape also saves the project and unchecks every tool
            // button.
            if (CurrentShapeMode is ShapeMode.Started && _currentShape is not null)
            {
                DeleteShape(_currentShape);
            }

            CurrentInteractionMode = InteractionMode.None;
            CurrentShapeMode = ShapeMode.None;
            CurrentDrawingMode = DrawingMode.None;
            UnselectCurrentShape();
            UpdateShapeDetailsPanel(null);
        }

        // When a drawing mode was chosen the details panel is cleared. For the panel-only tags the
        // mode stays None, so the panel filled by UpdateShapeDetailsPanel(tag) is kept.
        if (CurrentDrawingMode is not DrawingMode.None)
        {
            UpdateShapeDetailsPanel(null);
        }
    }

    /// <summary>
    /// The view's footer shape is taken off DrawingCanvas before rendering, and its main element is
    /// added back after the PNG is written.
    /// </summary>
    private void SaveCanvasIntoImage()
    {
        string footerShapeName;
        // The DP6 view names its footer after the selected image; other views, or DP6 with no
        // selected image, use the view name.
        if (IsCurrentDP6() && _canvasEldaNixViewModel.SelectedRentaRaImage is not null)
        {
            footerShapeName = $"Footer-{_canvasEldaNixViewModel.SelectedRentaRaImage?.FooterImageName}";
        }
        else
        {
            footerShapeName = $"Footer-{_canvasEldaNixViewModel.CurrentView}";
        }

        // The footer is matched by type TextBlockShape and exact name, and the first match is
        // used. When none matches, the canvas is rendered as it is.
        var currentFooter = _shapeList.
            Where(s => s is TextBlockShape &&
                 s.Name == footerShapeName)
            .FirstOrDefault();
        if (currentFooter is not null)
        {
            foreach (var txtcontent in currentFooter.GetDrawableTextElements())
            {
                DrawingCanvas.Children.Remove(txtcontent);
            }

            foreach (var pathcontent in currentFooter.GetDrawablePathElements())
            {
                DrawingCanvas.Children.Remove(pathcontent);
            }

            ClearPointIndicators();
            DrawingCanvas.Children.Remove(currentFooter.GetDrawableElement());
        }

        // In the DP6 view the image import button is hidden while the image is rendered and saved,
        // then shown again.
        if (_canvasEldaNixViewModel.CurrentView == "DP6")
        {
            _canvasEldaNixViewModel.IsButtonImportLorveRelImageIsVisible = false;
        }

        // The bitmap size is the canvas size rounded to whole pixels, for example 776 x 594 in
        // LorveRel mode.
        using var renderDoc = new RenderTargetBitmap(
            new PixelSize((int)Math.Round(DrawingCanvas.Width),
                (int)Math.Round(DrawingCanvas.Height)));
        renderDoc.Render(DrawingCanvas);

        // The path is the project folder, a slash and the view name, for example DP6.png.
        // FileMode.Create overwrites any earlier export of the same view.
        using var fs = new FileStream(
            $"{ProjectManager.CurrentProject.FolderPath}/{_canvasEldaNixViewModel.CurrentView}.png",
            FileMode.Create);
        renderDoc.Save(fs);
        if (_canvasEldaNixViewModel.CurrentView == "DP6")
        {
            _canvasEldaNixViewModel.IsButtonImportLorveRelImageIsVisible = true;
        }


        // The footer's main element is added at the end of Children, so it is drawn after the
        // elements already there.
        if (currentFooter is not null)
        {
            DrawingCanvas.Children.Add(currentFooter.GetDrawableElement());
        }

        CurrentDrawingLog = "Canvas saved to image";
    }

    /// <summary>
    /// Looks up a visual descendant named "ToggleButtonShape" plus shapeName and checks it, which
    /// raises its IsCheckedChanged. Nothing happens if no such control exists or it is not a
    /// ToggleButton.
    /// </summary>
    private void CheckShapeToggleButton(string shapeName)
    {
        var toggleButton =
            this.GetVisualDescendants()
                .Where(c =>
                    c.Name == $"ToggleButtonShape{shapeName}")
                .FirstOrDefault();
        if (toggleButton is not null)
        {
            if (toggleButton is ToggleButton btn)
            {
                btn.IsChecked = true;
            }
        }
    }

    /// <summary>
    /// Matches on the exact type ToggleButton, so derived button types are not included.
    /// activeButton is compared with each control's Name.
    /// </summary>
    private void UncheckAllToggleButtonExcept(string activeButton)
    {
        var buttonList =
            this.GetVisualDescendants()
                .Where(c =>
                    c.GetType() == typeof(ToggleButton) && c.Name is not null && c.Name.StartsWith("ToggleButtonShape"))
                .ToList();
        // The list is built with ToList before any IsChecked changes, because setting IsChecked
        // can run handlers while the loop is still going.
        foreach (var buttons in buttonList)
        {
            if (buttons.Name != activeButton)
            {
                if (buttons is ToggleButton btn)
                {
                    btn.IsChecked = false;
                }
            }
        }
    }

    /// <summary>
    /// Reset all the toggle button to uncheck
    /// </summary>
    private void UncheckAllToggleButton()
    {
        // Every ToggleButtonShape button is unchecked, including the active one.
        CurrentDrawingLog = $"Uncheck All Drawing Button";
        var buttonList =
            this.GetVisualDescendants()
                .Where(c =>
                    c.GetType() == typeof(ToggleButton) &&
                    c.Name is not null &&
                    c.Name.StartsWith("ToggleButtonShape"))
                .ToList();
        foreach (var buttons in buttonList)
        {
            if (buttons is ToggleButton btn)
            {
                btn.IsChecked = false;
            }
        }

        // Modes are reset only when no shapes remain. With shapes present, the current
        // interaction, shape and drawing modes are left as they are.
        if (_shapeList.Count < 1)
        {
            CurrentInteractionMode = InteractionMode.None;
            CurrentShapeMode = ShapeMode.None;
            CurrentDrawingMode = DrawingMode.None;
        }
    }

    /// <summary>
    /// The sender is cast straight to ComboBox. SetGeoScale applies the chosen value, then the
    /// resulting GeoScaleFactor is pushed into every shape before the background, the canvas and
    /// the shape points are refreshed.
    /// </summary>
    private void CmbGeoScale_SelectionChanged(object? sender, SelectionChangedEventArgs e)
    {
        var selectedGeoScale = ((ComboBox)sender).SelectedValue as string;
        SetGeoScale(selectedGeoScale);
        foreach (var shape in _shapeList)
        {
            shape.GeoScaleFactor = GeoScaleFactor;
            shape.Redraw();
        }

        UpdateCanvasBackgroundImage();
        RedrawCanvas();
        UpdateShapePoints();

        // The selected shape's center cross is shown again after the redraw.
        if (_currentShape is not null)
        {
            _currentShape.ShowCenterCross();
        }

        CurrentDrawingLog = $"GeoScale set to : {GeoScaleFactor}";
    }

    private void GeoScale_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        if (sender is not Slider slider)
        {
            return;
        }

        // The slider value becomes the factor unchanged. Only the selected shape gets it here;
        // RedrawCanvas below then pushes it into every shape.
        GeoScaleFactor = slider.Value;
        if (_currentShape is not null)
        {
            _currentShape.GeoScaleFactor = GeoScaleFactor;
        }

        UpdateCanvasBackgroundImage();
        RedrawCanvas();
        CurrentDrawingLog = $"GeoScale set to : {GeoScaleFactor}";
    }

    /// <summary>
    /// Redraw all shapes on the canvas
    /// </summary>
    private void RedrawCanvas()
    {
        // The selection indicator is hidden. Point indicators of the selected shape are cleared
        // before the redraw and rebuilt after it, so they match the new scale.
        DrawingCanvas.InvalidateVisual();
        _selectionIndicator.IsVisible = false;
        if (_currentShape is not null)
        {
            ClearPointIndicators();
        }

        foreach (var shape in _shapeList)
        {
            shape.GeoScaleFactor = GeoScaleFactor;
            shape.Redraw();
        }

        if (_currentShape is not null)
        {
            ShowCurrentShapePoints(_currentShape);
        }
    }

    /// <summary>
    /// Hide the current shape and edit panel
    /// </summary>
    private void NoneShape()
    {
        // The reset is posted to the UI thread and not awaited, so it runs after this method
        // returns rather than inline.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            ClearPointIndicators();
            _currentShape = null;
            HideCenterCross();
            InitViewModel();
            UpdateShapeDetailsPanel(null);
        });
    }

    private void UpdateCanvasBackgroundImage()
    {
        // In LorveRel mode the background comes from the project's default image for the view. A
        // LorveRel image is created only when the file exists, the switch is on and this view has
        // no LorveRel image yet; otherwise the background is cleared.
        if(_canvasEldaNixViewModel.InitialCanvasMode == CanvasModes.LORVEREL)
        {
            // An ArgumentException while building the default image path clears the background and
            // ends the method.
            string geoPicturePath;
            try
            {
                geoPicturePath =
                    ImageHelper.GetDefaultRentaRaImagePath(ProjectManager.CurrentProject.FolderPath,
                        _canvasEldaNixViewModel.CurrentView);
            }
            catch (ArgumentException)
            {
                _canvasEldaNixViewModel.UpdateCanvasBackgroundImage(null);
                return;
            }
            // A LorveRel image is created only when all four checks pass. An empty path string
            // fails the first check.
            if (geoPicturePath.Any() && File.Exists(geoPicturePath) && _canvasEldaNixViewModel.IsToggleSwitchImageLorveRelIsChecked &&
                ProjectManager.CurrentProject.LorveRelImageList
                    .Where(item => item.CurrentView == _canvasEldaNixViewModel.CurrentView && item.IsRentaRaImage).ToList()
                    .IsNullOrEmpty()
                )
            {
                _canvasEldaNixViewModel.CreateNewLorveRelImage(geoPicturePath, true);
            }
            else
            {
                _canvasEldaNixViewModel.UpdateCanvasBackgroundImage(null);
            }

            return;
        }
        // Geo map mode: the scale label is built from the truncated factor, for example 500.0
        // gives "1/500", and the same factor appears in the JPEG file name.
        _canvasEldaNixViewModel.SelectedGeoScale = $"1/{(int)GeoScaleFactor}";
        var wmsGeoPicture = System.IO.Path.Combine(ProjectManager.CurrentProject.FolderPath,
            $"{ProjectManager.CurrentProject.Name}_WmsFR_{GeoScaleFactor}.jpg");
        // The background is set to the path even before the file exists. A download starts only
        // when the file is missing and the project has more than one geo position; its task is
        // discarded and not awaited.
        _canvasEldaNixViewModel.UpdateCanvasBackgroundImage(wmsGeoPicture);
        if (!File.Exists(wmsGeoPicture) && ProjectManager.CurrentProject.CurrentGeoPosition.Count > 1)
            _ = SaveGeoPictureAsync(wmsGeoPicture, (int)GeoScaleFactor);
        CurrentDrawingLog = $"Canvas background image set to : {wmsGeoPicture}";
    }

    /// <summary>
    /// Reads the map around the project's position at the scale from the map service (the image
    /// the PDF's DP pages place under the shapes), saves it at the path and shows it if the scale
    /// is still the same.
    /// </summary>
    private async Task SaveGeoPictureAsync(string path, int geoScale)
    {
        // With no selected parcel, properties is null and both code parts below are null.
        var parcel = ProjectManager.CurrentProject.SelectedParcel?.Parcel?.properties;
        using var geoImageService = new GeoImageService();
        // "Satellite" selects one map type value and every other choice selects the other. When
        // the save reports false, the background is left unchanged.
        if (!await geoImageService.SaveGeoImageAsync(path, _canvasEldaNixViewModel.SelectedGeoMapType == "Satellite" ? 2 : 0,
                geoScale, ProjectManager.CurrentProject.CurrentGeoPosition.ToArray(),
                parcel?.departmentcode + parcel?.municipalitycode, new Progress<double>())) return;
        // The image is shown only if the scale has not changed during the download. For example, a
        // download started at 500 while the user moved to 1000 is saved but not displayed.
        if ((int)GeoScaleFactor == geoScale) _canvasEldaNixViewModel.UpdateCanvasBackgroundImage(path);
    }


    /// <summary>
    /// This method updates the magnet threshold value
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void MagnetThreshold_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        if (sender is not Slider)
        {
            return;
        }

        // The slider value is truncated toward zero, so 12.7 gives 12 for both the label and the
        // threshold.
        ButtonMagnet.Content = $"Magnet: {(int)e.NewValue}";
        UpdateMagnetThreshold((int)e.NewValue);
    }


    /// <summary>
    /// This method is called when the canvas layout is updated
    /// if initial canvas mode is lorveRel, it will set the canvas size to 776x594
    /// else it will set the canvas size to 548x594
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void OnCanvasLayoutUpdated(object? sender, EventArgs e)
    {
        // Runs on every layout pass and writes the fixed CanvasModes size for the initial mode
        // into the view model each time.
        if (_canvasEldaNixViewModel.InitialCanvasMode == CanvasModes.LORVEREL)
        {
            _canvasEldaNixViewModel.CanvasSizeWidth = CanvasModes.LORVEREL_WIDTH;
            _canvasEldaNixViewModel.CanvasSizeHeight = CanvasModes.LORVEREL_HEIGHT;
        }

        else
        {
            _canvasEldaNixViewModel.CanvasSizeWidth = CanvasModes.GEOMAP_WIDTH;
            _canvasEldaNixViewModel.CanvasSizeHeight = CanvasModes.GEOMAP_HEIGHT;
        }
    }

    /// <summary>
    /// With no selected shape the click does nothing.
    /// </summary>
    private void ButtonDeleteShape_OnClick(object? sender, RoutedEventArgs e)
    {
        if (_currentShape is null)
        {
            return;
        }

        // Deletion is posted to the UI thread. The lambda reads _currentShape when it runs, not
        // when the button was clicked.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            DeleteShape(_currentShape);
            CurrentDrawingLog = "Shape deleted";
        });
    }


    private void ButtonResetCanvas_OnClick(object? sender, RoutedEventArgs e)
    {
        if (_shapeList.Count > 0)
        {
            // The loop runs over a copy because shapes are removed from _shapeList inside it. Only
            // shapes whose ViewVisibility contains the current view are deleted, and shapes of
            // other views stay.
            var shapeListCopy = new List<IShapes>(_shapeList);
            foreach (var shape in shapeListCopy)
            {
                if (shape.ViewVisibility.Contains(_canvasEldaNixViewModel.CurrentView))
                {
                    _shapeList.Remove(shape);
                    // saveChanges is false so the project is not saved once per shape; a single
                    // save follows the loop.
                    DeleteShape(shape, false);
                }
            }
            shapeListCopy.Clear();
            
        }


        // Runs even when the list was empty, so the project is saved in every case.
        SaveCanvasShapeIntoProject();
        UnselectCurrentShape();
        UpdateMagnetThreshold(MagnetThresholdDefault);

        UncheckAllToggleButton();
        InitViewModel();
        UpdateShapeDetailsPanel(null);
        _currentDrawingLogList?.Clear();
        CurrentDrawingLog = string.Empty;
        _currentDrawingLogList?.Clear();
    }

    /// <summary>
    /// Removes the shape's text, path and main elements from DrawingCanvas, then its children, then
    /// drops it from _shapeList. Selection, view model, tool buttons and details panel are then
    /// reset. saveChanges false lets batch callers save once at the end.
    /// </summary>
    private void DeleteShape(IShapes currentShapeToBeDeleted, bool saveChanges = true)
    {
        foreach (var txtContent in currentShapeToBeDeleted.GetDrawableTextElements())
        {
            DrawingCanvas.Children.Remove(txtContent);
        }

        foreach (var pathContent in currentShapeToBeDeleted.GetDrawablePathElements())
        {
            DrawingCanvas.Children.Remove(pathContent);
        }

        ClearPointIndicators();

        DrawingCanvas.Children.Remove(currentShapeToBeDeleted.GetDrawableElement());
        currentShapeToBeDeleted.CleanChildren();
        _shapeList.Remove(currentShapeToBeDeleted);
        CurrentDrawingLog = "Delete Current Shape";
        _selectionIndicator.IsVisible = false;
        _currentShape = null;
        InitViewModel();
        RefreshCanvas();

        UncheckAllToggleButton();
        UpdateShapeDetailsPanel(null);
        if (saveChanges)
        {
            SaveCanvasShapeIntoProject();
        }
    }


    /// <summary>
    /// This method updates the magnet threshold value
    /// The magnet threshold value is the distance between the mouse
    /// and the shape to snap the mouse to the shape.
    /// and allow the user to move the shape by dragging it.
    /// The magnet threshold value is a shapes base property.
    /// On the canvas, it's should work on every shapes of different types.
    /// </summary>
    /// <param name="value"></param>
    private void UpdateMagnetThreshold(int value)
    {
        // The selection indicator is a square whose side equals the threshold in pixels.
        _magnetThreshold = value;
        _selectionIndicator.Width = _magnetThreshold;
        _selectionIndicator.Height = _magnetThreshold;
        CurrentDrawingLog = $"Magnet Size:{_magnetThreshold}";
        // The new threshold is copied into every shape in the list.
        foreach (var shape in _shapeList.OfType<IShapes>())
        {
            shape.MagnetThreshold = _magnetThreshold;
        }

        // The view-model value is truncated before the comparison, so 12.4 and 12 count as equal
        // and no write-back happens.
        if ((int)_canvasEldaNixViewModel.MagnetThresholdValue != _magnetThreshold)
        {
            _canvasEldaNixViewModel.MagnetThresholdValue = _magnetThreshold;
        }

        // Points are shown again only when no shape is being drawn, point display is on and a
        // shape is selected.
        if (CurrentShapeMode != ShapeMode.None)
        {
            return;
        }

        if (!_isShowShapePointsAreVisible)
        {
            return;
        }

        if (_currentShape is not null)
        {
            ShowCurrentShapePoints(_currentShape);
        }
    }

    private void ZoneDiameter_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        // The slider value is read before the null check, and nothing changes when no shape is
        // selected.
        var currentDiameter = e.NewValue;
        if (_currentShape is null)
        {
            return;
        }

        // Only a ZoneShape reacts; for other shapes a diameter change is ignored.
        if (_currentShape is ZoneShape ellipseShape)
        {
            ellipseShape.Diameter = currentDiameter;
            ellipseShape.Redraw();
            UpdateShapePoints();
            SaveCanvasShapeIntoProject();
            CurrentDrawingLog = $"Zone couverture diameter set to : {currentDiameter}";
        }
    }

    /// <summary>
    /// Only PointOfViewShape and RoseDesVentsShape are resized. Any other selected shape is still
    /// redrawn, saved and logged with the new value.
    /// </summary>
    private void Shape_OnSizeValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        var currentDiameter = e.NewValue;
        if (_currentShape is null)
        {
            return;
        }

        var shape = _currentShape;

        if (shape is PointOfViewShape povShape)
        {
            povShape.SetSize(currentDiameter);
        }

        if (shape is RoseDesVentsShape rdvShape)
        {
            rdvShape.SetSize(currentDiameter);
        }


        shape.Redraw();
        UpdateShapePoints();
        SaveCanvasShapeIntoProject();
        CurrentDrawingLog = $"Shape diameter set to : {currentDiameter}";
    }

    /// <summary>
    /// Runs the same steps as Shape_OnSizeValueChanged: resize the point-of-view or wind-rose
    /// shape, redraw, refresh points and save.
    /// </summary>
    private void RoseDesVentsShape_OnSizeValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        var currentDiameter = e.NewValue;
        if (_currentShape is null)
        {
            return;
        }

        var shape = _currentShape;

        if (shape is PointOfViewShape povShape)
        {
            povShape.SetSize(currentDiameter);
        }

        if (shape is RoseDesVentsShape rdvShape)
        {
            rdvShape.SetSize(currentDiameter);
        }


        shape.Redraw();
        UpdateShapePoints();
        SaveCanvasShapeIntoProject();
        CurrentDrawingLog = $"Shape diameter set to : {currentDiameter}";
    }

    /// <summary>
    /// This method updates the line thickness value  
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void LineThickness_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        if (_currentShape is null)
        {
            return;
        }

        var lineThickness = e.NewValue;
        // The shape keeps the thickness it saves and redraws with; the rendered element follows.
        _currentShape.StrokeThickness = lineThickness;
        // The project is saved before the rendered element changes, because the posted update
        // below runs later.
        SaveCanvasShapeIntoProject();
        // The lambda reads _currentShape when it runs, and only a rendered element of type Shape
        // gets the new thickness.
        Dispatcher.UIThread.InvokeAsync(() =>
        {
            if (_currentShape.GetDrawableElement() is Shape shp)
            {
                shp.StrokeThickness = lineThickness;
                CurrentDrawingLog = $"Line thickness set to {_currentShape.StrokeThickness}";
            }
        });
    }

    private void StrokeTransparency_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        if (_currentShape is null)
        {
            return;
        }

        var strokeTransparency = e.NewValue;

        Dispatcher.UIThread.InvokeAsync(() =>
        {
            byte currentTransparency;
            // The value is clamped to 0..255 and rounded, so 300 gives 255, -5 gives 0 and 127.5
            // gives 128 (Math.Round rounds halves to the even number).
            if (strokeTransparency >= 255)
            {
                currentTransparency = 255;
            }
            else if (strokeTransparency <= 0)
            {
                currentTransparency = 0;
            }
            else
            {
                currentTransparency = (byte)Math.Round(strokeTransparency);
            }

            // The fill becomes pure red with the slider alpha, replacing whatever fill colour the
            // shape had.
            _currentShape.ShapeFillColor = Color.FromArgb(currentTransparency, 255, 0, 0);
            CurrentDrawingLog = $"Stroke transparency set to {_currentShape.ShapeFillColor.A}";
        });
    }


    private void PoolScale_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        if (_currentShape is null)
        {
            return;
        }

        var poolScale = e.NewValue;
        // Only a PoolShape reacts. It is rescaled, redrawn, its points are shown again and the
        // project is saved.
        if (_currentShape is PoolShape poolshape)
        {
            poolshape.SetScale(poolScale);
            poolshape.Redraw();
            ShowCurrentShapePoints(poolshape);
            SaveCanvasShapeIntoProject();
            CurrentDrawingLog = $"Pool scale set to {poolScale}";
        }
    }

    private void UpdateColorShape(IShapes shapes, IBrush newColor)
    {
        // _colorShapeItem picks which colour changes, and None does nothing. Only the rendered
        // elements are changed here, on the UI thread.
        switch (_colorShapeItem)
        {
            case ColorShapeItem.Stroke:
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (shapes.GetDrawableElement() is TextBlock txtBlock)
                    {
                        txtBlock.Foreground = newColor;
                        CurrentDrawingLog = $"TextBlock foreground color set to : {newColor}";
                    }
                    else
                    {
                        // For a Line, the line stroke and both stroke and fill of each path
                        // element take the new colour. Any other Shape gets only its stroke.
                        if (shapes.GetDrawableElement() is Line line)
                        {
                            line.Stroke = newColor;
                            foreach (var shape in shapes.GetDrawablePathElements())
                            {
                                shape.Stroke = newColor;
                                shape.Fill = newColor;
                            }

                            CurrentDrawingLog = $"Line shape  stroke/fill color set to : {newColor}";
                        }
                        else if (shapes.GetDrawableElement() is Shape shape)
                        {
                            shape.Stroke = newColor;
                            CurrentDrawingLog = $"Shape stroke color set to : {newColor}";
                        }
                    }
                });
                break;
            case ColorShapeItem.Fill:
                Dispatcher.UIThread.InvokeAsync(() =>
                {
                    if (shapes.GetDrawableElement() is TextBlock txtBlock)
                    {
                        txtBlock.Background = newColor;
                        CurrentDrawingLog = $"TextBlock background color set to : {newColor}";
                    }
                    else
                    {
                        // A TextBlock takes the colour as its background, any other Shape as its
                        // fill, and other element types are left unchanged.
                        if (shapes.GetDrawableElement() is Shape shape)
                        {
                            shape.Fill = newColor;
                            CurrentDrawingLog = $"Shape fill color set to : {newColor}";
                        }
                    }
                });

                break;
            case ColorShapeItem.None:
                break;
        }
    }

    /// <summary>
    /// Font Size
    /// </summary>
    /// <param name="sender"></param>
    /// <param name="e"></param>
    private void FontSize_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
    {
        if (_currentShape is null)
        {
            return;
        }

        // An unchanged value returns early, so there is no refresh and no project save.
        if (_currentShape.FontSize == e.NewValue)
        {
            return;
        }

        // The new size is stored on the shape, then its points are refreshed and the canvas is
        // invalidated before saving.
        _currentShape.FontSize = e.NewValue;
        UpdateShapePoints();
        DrawingCanvas.InvalidateVisual();
        CurrentDrawingLog = $"Font size set to {_currentShape.FontSize} degrees";
        SaveCanvasShapeIntoProject();
    }
}
