/*
 * Keeps shape editing, the view model and the project in step for this canvas control. Slider
 * handlers change the selected shape's fill alpha or rotation, move its point markers, repaint,
 * log and then write every shape back to the project through SaveCanvasShapeIntoProject. On load,
 * the view applies the project's stored geo scale and map type for the current view, rebuilds
 * shapes and canvas children from the stored DTOs, loads that view's images and completed flag,
 * then repaints and reads the footer. On unload it detaches its handlers and disposes the media
 * objects. Most steps record what they did in CurrentDrawingLog.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Threading;
using LibVLCSharp.Avalonia;
using LibVLCSharp.Shared;
using Microsoft.IdentityModel.Tokens;
using BeltaBex.AvaloniaUtils;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Interface;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;
using BeltaBex.Helpers;
using BeltaBex.Models.LorveRelImage;
using BeltaBex.Services.ProjectManager;
using Vector = Avalonia.Vector;
using Path = Avalonia.Controls.Shapes.Path;

namespace CylaRix.Controls;

public partial class CanvasEldaNixView : UserControl
{
	#region Method

	/// <summary>
	/// Uses the slider value as an alpha from 0 to 255 and writes it into the selected shape's fill
	/// color, keeping R, G and B. With no shape selected it does nothing.
	/// </summary>
	private void BackgroundTransparency_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
	{
		if (_currentShape == null)
		{
			return;
		}

		var newPercentageOpacity = e.NewValue;
		byte toByteOpacity;
		// Clamps and rounds before the byte cast so the cast never wraps: 300 gives 255, -5 gives
		// 0, and 127.6 rounds to 128.
		if (newPercentageOpacity >= 255)
		{
			toByteOpacity = 255;
		}
		else if (newPercentageOpacity <= 0)
		{
			toByteOpacity = 0;
		}
		else
		{
			toByteOpacity = (byte)Math.Round(newPercentageOpacity);
		}

		// When the slider value equals the current alpha, nothing is rewritten, redrawn, logged or
		// saved.
		if (_currentShape.ShapeFillColor.A == e.NewValue)
		{
			return;
		}

		_currentShape.ShapeFillColor = Color.FromArgb(toByteOpacity, _currentShape.ShapeFillColor.R,
			_currentShape.ShapeFillColor.G, _currentShape.ShapeFillColor.B);

		UpdateShapePoints();
		DrawingCanvas.InvalidateVisual();

		CurrentDrawingLog = $"Background transparency set to {_currentShape.ShapeFillColor.A}";

		// Saving comes last, so the project receives the shape with its new color already applied.
		SaveCanvasShapeIntoProject();
	}

	/// <summary>
	/// Applies the rotation slider to the selected shape. It is skipped when no shape is selected
	/// or the angle is unchanged.
	/// </summary>
	private void Rotation_OnValueChanged(object? sender, RangeBaseValueChangedEventArgs e)
	{
		if (_currentShape == null)
		{
			return;
		}

		if (_currentShape.GetRotation() == e.NewValue)
		{
			return;
		}

		_currentShape.SetRotation(e.NewValue);

		// Rotation moves the shape's points, so the markers are moved onto the new points before
		// the repaint.
		UpdateShapePoints();
		DrawingCanvas.InvalidateVisual();

		CurrentDrawingLog = $"Rotation set to {_currentShape.GetRotation()} degrees";

		SaveCanvasShapeIntoProject();
	}

	/// <summary>
	/// Declared async void, so callers cannot await it and it returns before playback starts.
	/// Without a video view it does nothing.
	/// </summary>
	private async void PlayMedia(string mediaUrl)
	{
		if (_videoViewer == null)
		{
			return;
		}

		// Run media playback in a background thread to ensure UI isn't blocked
		await Task.Run(() =>
		{
			// Two quick calls each run on the thread pool. The lock makes one call stop, replace
			// and start the media before the other begins.
			lock (_mediaPlayer) // Prevent multiple threads from modifying MediaPlayer at the same time
			{
				// Stop if already playing
				if (_mediaPlayer.IsPlaying)
				{
					// Stopping first means the old media is no longer playing when it is disposed
					// just below.
					_mediaPlayer.Stop();
				}

				// Dispose previous Media object
				_currentMedia?.Dispose();

				// Create new Media object
				_currentMedia = new Media(_libVlc, new Uri(mediaUrl));
				_currentMedia.AddOption(":no-audio"); // Disable audio to improve performance

				// Set media source
				_mediaPlayer.Media = _currentMedia;

				// Re-bind MediaPlayer to VideoView BEFORE playing
				_videoViewer.MediaPlayer = _mediaPlayer;

				// Apply marquee settings
				_mediaPlayer.SetMarqueeInt(VideoMarqueeOption.Enable, 1);
				// The marquee overlay is configured on the player before Play is called.
				_mediaPlayer.SetMarqueeInt(VideoMarqueeOption.Size, 96);
				_mediaPlayer.SetMarqueeInt(VideoMarqueeOption.Position, 0);
				_mediaPlayer.SetMarqueeInt(VideoMarqueeOption.Opacity, 255);
				_mediaPlayer.SetMarqueeString(VideoMarqueeOption.Text, "Work In Progress\nSound Disabled");

				// Set marquee color to White (`16777215` in RGB)
				_mediaPlayer.SetMarqueeInt(VideoMarqueeOption.Color, 16777215);

				// ✅ Play the media and let MediaPlayer handle rendering
				_mediaPlayer.Play();
			}
		});
	}

	/// <summary>
	/// Centres the selection indicator on the point by subtracting half its size. For example, a
	/// 10x10 indicator at (100, 50) gets Left 95 and Top 45. A hidden indicator is left where it
	/// is.
	/// </summary>
	private void SetIndicatorPosition(Point position)
	{
		if (!_selectionIndicator.IsVisible)
		{
			return;
		}

		Canvas.SetLeft(_selectionIndicator, position.X - _selectionIndicator.Width / 2);
		Canvas.SetTop(_selectionIndicator, position.Y - _selectionIndicator.Height / 2);
	}

	/// <summary>
	/// Refreshes the drawing canvas by forcing a redraw of all visual elements.
	/// This method ensures that any changes in shape rendering (e.g., selection state,
	/// vertex indicators) are visually applied without requiring external interaction.
	///
	/// It uses Avalonia's Dispatcher to invoke the call on the UI thread, ensuring safe
	/// and timely updates. Additionally, it logs a debug message to provide visibility
	/// into when canvas refreshes are triggered, aiding in debugging and performance tracing.
	/// </summary>
	private void RefreshCanvas()
	{
		// InvokeAsync is not awaited, so the log line below is set before the queued repaint runs.
		Dispatcher.UIThread.InvokeAsync(() => DrawingCanvas.InvalidateVisual());
		CurrentDrawingLog = "Refresh Canvas";
	}

	/// <summary>
	/// Replaces any existing markers with one ellipse per shape point, styled like the selection
	/// indicator and set to ZIndex 1500. Each ellipse is kept in _pointIndicators, where
	/// UpdateShapePoints moves it and ClearPointIndicators removes it. A null shape only clears the
	/// markers.
	/// </summary>
	private void ShowCurrentShapePoints(IShapes? shape)
	{
		// Clear previous indicators
		ClearPointIndicators();

		if (shape == null)
		{
			return;
		}

		foreach (Point point in shape.GetListOfShapePoints())
		{
			Ellipse indicator = new Ellipse
			{
				Fill = _selectionIndicator.Fill,
				Width = _selectionIndicator.Width,
				Height = _selectionIndicator.Height,
				ZIndex = 1500
			};

			DrawingCanvas.Children.Add(indicator);
			Canvas.SetLeft(indicator, point.X - indicator.Width / 2);
			Canvas.SetTop(indicator, point.Y - indicator.Height / 2);
			_pointIndicators.Add(indicator);
		}

		_isShowShapePointsAreVisible = true;
	}

	/// <summary>
	/// Removes only the markers this view added, then empties the list and resets the flag, so a
	/// second call does nothing more.
	/// </summary>
	private void ClearPointIndicators()
	{
		foreach (Control indicator in _pointIndicators)
		{
			DrawingCanvas.Children.Remove(indicator);
		}

		_pointIndicators.Clear();
		_isShowShapePointsAreVisible = false;
	}

	/// <summary>
	/// Copies the shape's editable values into the view model for the detail controls. The switch
	/// takes the first case that matches, in order. The shape count, the details-panel reset and
	/// the magnet threshold apply to every shape.
	/// </summary>
	private void UpdateViewModelFromShape(IShapes shape)
	{
		_canvasEldaNixViewModel.DebugShapeNumber = $"{_shapeList.Count}";
		UpdateShapeDetailsPanel(null);

		switch (shape)
		{
			case PoolShape poolShape:
				// The int cast truncates, so a rotation of 45.9 degrees shows as 45.
				_canvasEldaNixViewModel.RotationValue = (int)poolShape.GetRotation();
				_canvasEldaNixViewModel.PoolScale = poolShape.GetScale();
				break;
			// All TextBlockShape
			case TextBlockShape:
				_canvasEldaNixViewModel.FontSize = shape.FontSize;
				_canvasEldaNixViewModel.Text = shape.Text;
				_canvasEldaNixViewModel.BackgroundTransparency = shape.ShapeFillColor.A;
				_canvasEldaNixViewModel.RotationValue = (int)shape.GetRotation();
				break;
			// All ZoneShape
			case ZoneShape:
				_canvasEldaNixViewModel.Diameter = shape.Diameter;
				_canvasEldaNixViewModel.StrokeThickness = shape.StrokeThickness;
				_canvasEldaNixViewModel.StrokeFillTransparency = shape.ShapeFillColor.A;
				_canvasEldaNixViewModel.ShapeFillColor = shape.ShapeFillColor;
				break;
			// Only LineShape
			case LineShape lineShape:
				_canvasEldaNixViewModel.StrokeThickness = lineShape.StrokeThickness;
				_canvasEldaNixViewModel.IsAutoInfoTextOn = !lineShape.IsAutoInfoTextOn;
				_canvasEldaNixViewModel.InfoText = lineShape.InfoText;
				break;
			// Only PolyLineShape and PolygonShape
			case PolyLineShape or PolygonShape:
				_canvasEldaNixViewModel.StrokeThickness = shape.StrokeThickness;
				_canvasEldaNixViewModel.BackgroundTransparency = shape.ShapeFillColor.A;
				_canvasEldaNixViewModel.ShapeFillColor = shape.ShapeFillColor;
				break;
			// Only RectangleShape
			case RectangleShape rectangleShape:
				_canvasEldaNixViewModel.RotationValue = (int)rectangleShape.GetRotation();
				_canvasEldaNixViewModel.ShapeFillColor = rectangleShape.ShapeFillColor;
				_canvasEldaNixViewModel.BackgroundTransparency = shape.ShapeFillColor.A;
				break;
			// Only TerrainLimitsShape
			case TerrainLimitsShape terrainLimitsShape:
				_canvasEldaNixViewModel.StrokeThickness = terrainLimitsShape.StrokeThickness;
				_canvasEldaNixViewModel.ShapeStrokeColor = terrainLimitsShape.ShapeStrokeColor;
				break;
			// Only PointOfViewShape
			case PointOfViewShape pointOfViewShape:
				_canvasEldaNixViewModel.ShapeSize = pointOfViewShape.GetSize();
				_canvasEldaNixViewModel.RotationValue = (int)pointOfViewShape.GetRotation();
				break;
			// Only RoseDesVentsShape
			case RoseDesVentsShape roseDesVentsShape:
				_canvasEldaNixViewModel.ShapeSizeRoseDesVents = roseDesVentsShape.GetSize();
				_canvasEldaNixViewModel.BackgroundTransparency = roseDesVentsShape.ShapeFillColor.A;
				break;
		}

		// Magnet threshold
		_canvasEldaNixViewModel.MagnetThresholdValue = shape.MagnetThreshold;
	}

	/// <summary>
	/// Returns true when the mouse is within _magnetThreshold of the shape's first point, using
	/// straight-line distance, and shows or hides the closing marker to match. For example, with a
	/// threshold of 10, a first point at (0,0) and the mouse at (6,8), the distance is exactly 10
	/// and counts as near. An empty point list returns false and leaves the marker untouched.
	/// </summary>
	private bool IsNearFirstPointOfPolygon(Point currentMousePosition, IShapes shape)
	{
		if (shape.GetListOfShapePoints().Count < 1)
		{
			return false;
		}

		Point firstPoint = shape.GetListOfShapePoints().First();
		bool isVisible = Math.Sqrt(Math.Pow(currentMousePosition.X - firstPoint.X, 2) +
		                           Math.Pow(currentMousePosition.Y - firstPoint.Y, 2)) <= _magnetThreshold;

		ShowClosedIndicatorForPolygon(isVisible, firstPoint);

		return isVisible;
	}

	/// <summary>
	/// Centres the closed marker on the point when it is shown. When it is hidden, its position is
	/// left unchanged.
	/// </summary>
	private void ShowClosedIndicatorForPolygon(bool isVisible, Point position)
	{
		if (isVisible)
		{
			Canvas.SetLeft(_closedIndicator, position.X - _closedIndicator.Width / 2);
			Canvas.SetTop(_closedIndicator, position.Y - _closedIndicator.Height / 2);
			_closedIndicator.IsVisible = true;
		}
		else
		{
			_closedIndicator.IsVisible = false;
		}
	}

	/// <summary>
	/// Moves the existing markers onto the shape's current points by index. It neither creates nor
	/// removes markers, so when the counts differ the loop stops at the shorter list.
	/// </summary>
	private void UpdateShapePoints()
	{
		if (_currentShape == null)
		{
			return;
		}

		// Update the position of the point indicators based on the new points
		List<Point> updatedPoints = _currentShape.GetListOfShapePoints();
		for (int i = 0; i < updatedPoints.Count && i < _pointIndicators.Count; i++)
		{
			Canvas.SetLeft(_pointIndicators[i], updatedPoints[i].X - _pointIndicators[i].Width / 2);
			Canvas.SetTop(_pointIndicators[i], updatedPoints[i].Y - _pointIndicators[i].Height / 2);
		}

		CurrentDrawingLog = "Shape edit points updated";
	}

	private bool IsCurrentDP6()
	{
		return _canvasEldaNixViewModel.CurrentView == "DP6";
	}

	/// <summary>
	/// Keeps a rolling window of 12 entries: adding the 13th drops the oldest. All entries, each
	/// ending in a newline, are then joined into the debug text.
	/// </summary>
	private void UpdateCurrentDrawingLog()
	{
		_currentDrawingLogList.Add(CurrentDrawingLog + "\n");
		if (_currentDrawingLogList.Count > 12)
		{
			_currentDrawingLogList.RemoveAt(0);
		}

		string logText = _currentDrawingLogList.Aggregate(string.Empty, (current, logItem) => current + logItem);
		_canvasEldaNixViewModel.DebugLogText = logText;
	}

	private void OnInteractionModeChanged()
	{
		_canvasEldaNixViewModel.DebugInteractionMode = _currentInteractionMode.ToString();
		CurrentDrawingLog = "Interactive Mode : " + _currentInteractionMode;
	}

	private void OnDrawingModeChanged()
	{
		_canvasEldaNixViewModel.DebugDrawingMode = _currentDrawingMode.ToString();
		CurrentDrawingLog = "Drawing Mode : " + _currentDrawingMode;
	}

	private void OnShapeModeChanged()
	{
		_canvasEldaNixViewModel.DebugShapeMode = _currentShapeMode.ToString();
		CurrentDrawingLog = "Shape Mode : " + _currentShapeMode;

		if (CurrentShapeMode == ShapeMode.Ended)
		{
			_canvasEldaNixViewModel.DebugShapeNumber = $"{_shapeList.Count}";
		}
	}

	private void UpdateCurrentMousePosition()
	{
		if (ProjectManager == null)
		{
			return;
		}

		// Coordinates are shown with no decimals, so (12.6, 40.2) appears as X:13/Y:40.
		_canvasEldaNixViewModel.DebugMousePosition = $"X:{_currentMousePosition.X:F0}/Y:{_currentMousePosition.Y:F0}";
	}

	private void UpdateCurrentMouseButton()
	{
		_canvasEldaNixViewModel.IsMouseLClicked = CurrentMouseButton.IsLeftButtonPressed;
		_canvasEldaNixViewModel.IsMouseRClicked = CurrentMouseButton.IsRightButtonPressed;
	}

	/// <summary>
	/// The scale and map type are set first. The view model is then notified, the background,
	/// shapes, images and completed flag are loaded, and only after that is the canvas repainted
	/// and the footer read from the loaded shapes. A scale stored in the project for this view
	/// takes priority over InitialGeoScale, which takes priority over the view model's current
	/// scale.
	/// </summary>
	private void CanvasEldaNixView_Loaded(object? sender, RoutedEventArgs e)
	{
		if (ProjectManager.CurrentProject.ViewGeoScales != null &&
		    ProjectManager.CurrentProject.ViewGeoScales.ContainsKey(_canvasEldaNixViewModel.CurrentView))
		{
			int geoScale = ProjectManager.CurrentProject.ViewGeoScales[_canvasEldaNixViewModel.CurrentView];
			SetGeoScale($"1/{geoScale}");
		}
		else
		{
			// Pages other than DP1 give no initial scale: the view model's scale is used.
			SetGeoScale(InitialGeoScale ?? $"1/{_canvasEldaNixViewModel.CurrentGeoScale}");
		}

		if (ProjectManager.CurrentProject.ViewGeoMapTypes != null &&
		    ProjectManager.CurrentProject.ViewGeoMapTypes.ContainsKey(_canvasEldaNixViewModel.CurrentView))
		{
			string currentView = _canvasEldaNixViewModel.CurrentView;
			string geoMapType = ProjectManager.CurrentProject.ViewGeoMapTypes[currentView];
			_canvasEldaNixViewModel.SetGeoMapType(geoMapType);
		}
		else
		{
			// Without a stored map type, CurrentGeoMapType is used as a 1-based index into
			// GeoMapTypes, so a value of 1 selects the first entry.
			_canvasEldaNixViewModel.SetGeoMapType(
				_canvasEldaNixViewModel.GeoMapTypes[_canvasEldaNixViewModel.CurrentGeoMapType - 1]);
		}

		_canvasEldaNixViewModel.OnNavigatedTo(null);
		UpdateCanvasBackgroundImage();
		LoadShapeFromProjectIntoCanvas();
		LoadLorveRelImagesFromProject();
		LoadTermineButtonStatus();

		if (IsCurrentDP6() || _canvasEldaNixViewModel.CurrentView == "DP7" || _canvasEldaNixViewModel.CurrentView == "DP8")
		{
			UpdateShapeDetailsPanel("TextBlockShape");
		}

		RefreshCanvas();
		RedrawCanvas();
		RefreshFooter();

		// On DP1 the first ZoneShape, if there is one, is selected automatically.
		if (_canvasEldaNixViewModel.CurrentView == "DP1")
		{
			IShapes? ellipseShape = _shapeList.FirstOrDefault(s => s is ZoneShape);
			if (ellipseShape != null)
			{
				SetSelectedShape(ellipseShape);
			}
		}
	}

	/// <summary>
	/// Expects the form "1/N" and stores N as GeoScaleFactor, so "1/500" gives 500. A value with no
	/// slash, or with a non-number after it, throws.
	/// </summary>
	private void SetGeoScale(string value)
	{
		_canvasEldaNixViewModel.SetGeoScale(value);
		GeoScaleFactor = int.Parse(value.Split("/")[1]);
	}

	/// <summary>
	/// Finds the footer text block by name. On DP6 the name comes from the selected image;
	/// elsewhere it comes from the view, for example "Footer-DP1". With no shapes, or on DP6 with
	/// no selected image, it returns and leaves FooterText as it was. A missing footer shape clears
	/// the text, and a found one has its element disabled.
	/// </summary>
	private void RefreshFooter()
	{
		if (_shapeList.Count == 0)
		{
			return;
		}

		string footerShapeName;
		if (IsCurrentDP6())
		{
			if (_canvasEldaNixViewModel.SelectedRentaRaImage == null)
			{
				return;
			}

			footerShapeName = $"Footer-{_canvasEldaNixViewModel.SelectedRentaRaImage.FooterImageName}";
		}
		else
		{
			footerShapeName = $"Footer-{_canvasEldaNixViewModel.CurrentView}";
		}

		IShapes? footerShape = _shapeList.FirstOrDefault(s => s is TextBlockShape && s.Name == footerShapeName);
		if (footerShape == null)
		{
			_canvasEldaNixViewModel.FooterText = string.Empty;
			return;
		}

		footerShape.GetDrawableElement().IsEnabled = false;
		_canvasEldaNixViewModel.FooterText = footerShape.Text;
		CurrentDrawingLog = "Footer text set to : " + footerShape.Text;
	}

	/// <summary>
	/// Removes this control's event subscriptions so the pointer and layout handlers stop running
	/// once the view is unloaded. It also disposes the current media and the player.
	/// </summary>
	private void CanvasEldaNixView_Unloaded(object? sender, EventArgs e)
	{
		_canvasEldaNixViewModel.OnNavigatedFrom();

		Loaded -= CanvasEldaNixView_Loaded;
		Unloaded -= CanvasEldaNixView_Unloaded;
		LayoutUpdated -= OnCanvasLayoutUpdated;

		DrawingCanvas.PointerPressed -= Canvas_PointerPressed;
		DrawingCanvas.PointerMoved -= Canvas_PointerMoved;
		DrawingCanvas.PointerReleased -= Canvas_PointerReleased;
		DrawingCanvas.PointerExited -= Canvas_PointerExited;
		DrawingCanvas.PointerEntered -= Canvas_PointerEntered;

		_currentMedia?.Dispose();
		_mediaPlayer.Dispose();
	}

	/// <summary>
	/// Rebuilds _shapeList from the project DTOs and adds each shape's path elements to the canvas
	/// unless they are already there, so a reload does not duplicate them. On DP6, every canvas
	/// child after the first two is removed first. DTOs that convert to null are skipped.
	/// </summary>
	private void LoadShapeFromProjectIntoCanvas()
	{
		List<ShapeDto>? shapeDtoList = ProjectManager.CurrentProject.ShapeList;
		_shapeList.Clear();

		if (IsCurrentDP6())
		{
			DrawingCanvas.Children.RemoveRange(2, DrawingCanvas.Children.Count - 2);
		}

		if (shapeDtoList == null)
		{
			return;
		}

		foreach (ShapeDto shapeDto in shapeDtoList)
		{
			IShapes? shape = ConvertFromDto(shapeDto);
			if (shape == null)
			{
				continue;
			}

			_shapeList.Add(shape);

			foreach (Path pathElement in shape.GetDrawablePathElements()
				         .Where(pathElement => !DrawingCanvas.Children.Contains(pathElement)))
			{
				DrawingCanvas.Children.Add(pathElement);
			}

			// A shape is shown when its visibility list names the current view, is empty, or on
			// DP6 names the selected image's footer name. Otherwise it is hidden and no repaint is
			// queued for it.
			if (shapeDto.ViewVisibility.Contains(_canvasEldaNixViewModel.CurrentView) ||
			    !shapeDto.ViewVisibility.Any() ||
			    (IsCurrentDP6() && _canvasEldaNixViewModel.SelectedRentaRaImage != null &&
			     shapeDto.ViewVisibility.Contains(_canvasEldaNixViewModel.SelectedRentaRaImage.FooterImageName)))
			{
				shape.SetVisibility(true);
			}
			else
			{
				shape.SetVisibility(false);
				continue;
			}

			RefreshCanvas();
		}
	}

	/// <summary>
	/// Builds the view model's image list for the current view, in effect ordered by Id, decoding
	/// each bitmap from its file path. When any images exist, the first one is selected.
	/// </summary>
	private void LoadLorveRelImagesFromProject()
	{
		string currentView = _canvasEldaNixViewModel.CurrentView;
		List<RentaRaImageDTO> rentaRaImageList = ProjectManager.CurrentProject.LorveRelImageList
			.Where(rentaraImage => rentaraImage != null)
			.Where(rentaraImage => rentaraImage.CurrentView == currentView)
			.OrderBy(rentaraImage => rentaraImage.CurrentView)
			.ThenBy(rentaraImage => rentaraImage.Id)
			.ToList();

		_canvasEldaNixViewModel.RentaRaImages = new ObservableCollection<RentaRaImageModel>();
		foreach (RentaRaImageDTO rentaRaImage in rentaRaImageList)
		{
			Bitmap footerImage = ImageHelper.MagickImageToAvaloniaBitmap(rentaRaImage.ImageFilePath);
			_canvasEldaNixViewModel.RentaRaImages.Add(new RentaRaImageModel
			{
				Id = rentaRaImage.Id,
				CurrentView = rentaRaImage.CurrentView,
				FooterImageName = rentaRaImage.ImageName,
				FooterImage = footerImage,
				ImageFilepath = rentaRaImage.ImageFilePath,
				IsRentaRaImage = rentaRaImage.IsRentaRaImage
			});
		}

		if (!_canvasEldaNixViewModel.RentaRaImages.IsNullOrEmpty())
		{
			_canvasEldaNixViewModel.SelectedRentaRaImage = _canvasEldaNixViewModel.RentaRaImages[0];
		}
	}

	/// <summary>
	/// The completed check box is ticked only when the project holds an entry for this view set to
	/// true. A missing entry leaves it unticked.
	/// </summary>
	private void LoadTermineButtonStatus()
	{
		if (ProjectManager == null)
		{
			return;
		}

		if (_canvasEldaNixViewModel.CurrentView == null)
		{
			return;
		}

		string currentView = _canvasEldaNixViewModel.CurrentView;
		bool isCompleted = ProjectManager.CurrentProject.CompletedViewStatuses.ContainsKey(currentView) &&
		                   ProjectManager.CurrentProject.CompletedViewStatuses[currentView];
		chkCompleted.IsChecked = isCompleted;
	}

	/// <summary>
	/// Replaces the project's whole shape list with a fresh DTO conversion of every shape, then
	/// notifies the project manager. Every edit therefore saves all shapes, not only the changed
	/// one.
	/// </summary>
	private void SaveCanvasShapeIntoProject()
	{
		List<ShapeDto> shapeDtoList = _shapeList.Select(ConvertToDto).ToList();
		ProjectManager.CurrentProject.ShapeList = shapeDtoList;
		ProjectManager.NotifyProjectStateChanged();
	}

	#endregion
}
