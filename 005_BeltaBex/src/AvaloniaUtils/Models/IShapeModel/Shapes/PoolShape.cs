/*
 * Places a pool model picture on the drawing canvas at its real-world size. Redraw or RedrawAsync
 * loads the project's Top.png and the pool's width and length once, then CalculateGeoData converts
 * meters to pixels from the canvas's geographic bounding box, sizes the image, reapplies rotation
 * and positions it from GeoPosition. The fields _width, _length and _scale are shared state: the
 * loader sets the first two, SetScale sets the third, and all three feed the size calculation. Hit
 * testing, corner listing and dragging all map between canvas and local coordinates with the same
 * position-and-rotation transform.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Skia;
using Avalonia.Threading;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.AvaloniaUtils.Models.Project;
using BeltaBex.Services.GeoImage.Model;
using BeltaBex.Services.PoolData;
using SkiaSharp;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;

public class PoolShape:ControlsBase
{
	private readonly IPoolDataService _poolDataService;

	/// <summary>
	/// Pool dimensions in meters, filled by LoadPoolImageAndInfo. They stay 0 until a load
	/// succeeds.
	/// </summary>
	private double _width;
	private double _length;
	/// <summary>
	/// Extra size multiplier, set only through SetScale. It defaults to 0, which makes the computed
	/// image size 0 until SetScale is called.
	/// </summary>
	private double _scale;

	/// <summary>
	/// When no id is given, a fresh Guid is assigned, so every unsaved pool gets its own identity.
	/// </summary>
	public PoolShape(Guid? id = null)
	{
		_poolDataService = Ioc.Default.GetRequiredService<IPoolDataService>();

		if (id == null)
		{
			SetId(Guid.NewGuid());
		}
		else
		{
			SetId((Guid)id);
		}

		ViewVisibility = [];

		InitNewShape();
	}

	private void InitNewShape()
	{
		ShapeName = nameof(Shape.Pool);
		Name = "Pool";
		ZIndex = 2;

		// The image starts at 1×1 with no source. Redraw fills the source in later and replaces
		// the size with the computed pixel size.
		var image = new Image()
		{
			Name = Name,
			Width = 1,
			Height = 1,
			Stretch = Stretch.Fill,
			ZIndex = ZIndex,
		};

		CurrentControl = image;

		UpdateShape();
	}

	/// <summary>
	/// Returns null, and leaves the size fields unchanged, when the image file or a matching pool
	/// record is missing.
	/// </summary>
	private async Task<Bitmap?> LoadPoolImageAndInfo()
	{
		var poolImageFilepath = Path.Combine(ProjectManager!.CurrentProject.FolderPath!, "Top.png");

		if (!File.Exists(poolImageFilepath))
		{
			MyLogger.Log(LogLevel.Error, $"Error while loading the pool model image file. The image filepath '{poolImageFilepath}' not found!");
			return null;
		}

		//Load default geo data
		if (_poolDataService.PoolData != null)
		{
			var pools = _poolDataService.PoolData;
			// An export named "designer" keeps its own width and length. Any other name is
			// replaced by the service entry whose name matches case-insensitively, using the
			// current culture.
			var eldanixExport = await ProjectManager.CurrentProject.ReadEldanixExportFile();
			if (eldanixExport != null && eldanixExport.Name != "designer")
			{
				eldanixExport = pools.FirstOrDefault(data => data.Name.Equals(eldanixExport.Name, StringComparison.CurrentCultureIgnoreCase));
			}

			if (eldanixExport == null)
			{
				MyLogger.Log(LogLevel.Error, "Error while loading the pool model info. The export file or its pool model was not found!");
				return null;
			}

			// The dimensions are taken from the chosen record as given. Negative values are only
			// logged below and are still used for sizing.
			_width = (double)eldanixExport.Width!;
			_length = (double)eldanixExport.Length!;

			if (_width < 0 || _length < 0)
			{
				MyLogger.Log(LogLevel.Error, $"Loaded pool model info from pool data service for pool model '{eldanixExport.Name}' has invalid width/length");
			}
		}

		//Load the pool model image from file
		var bitmap = new Bitmap(poolImageFilepath);

		return bitmap;
	}

	protected override void UpdateShape()
	{
	}

	/// <summary>
	/// The first call, while the image has no source, loads the bitmap and dimensions inside a
	/// lambda run on the UI thread. Later calls only recompute the geometry.
	/// </summary>
	public override void Redraw()
	{
		var poolImage = CurrentControl as Image;
		if (poolImage is null)
		{
			return;
		}

		if (ProjectManager == null)
		{
			return;
		}

		if (poolImage.Source == null)
		{
			Dispatcher.UIThread.Invoke(async () =>
			{
				var bitmap = await LoadPoolImageAndInfo();
				if (bitmap != null)
				{
					poolImage.Source = bitmap;
					//Calculate the pool model image geo data (like width, height, geo position) and update the image position/size on canvas
					CalculateGeoData();
				}
			});
		}
		else
		{
			//Calculate the pool model image geo data (like width, height, geo position) and update the image position/size on canvas
			CalculateGeoData();
		}
	}
	/// <summary>
	/// Does the same steps as Redraw, but awaits the load directly on the caller's context.
	/// </summary>
	public async Task RedrawAsync()
	{
		var poolImage = CurrentControl as Image;
		if (poolImage is null)
		{
			return;
		}

		if (ProjectManager == null)
		{
			return;
		}

		if (poolImage.Source == null)
		{
			var bitmap = await LoadPoolImageAndInfo();
			if (bitmap != null)
			{
				poolImage.Source = bitmap;
				//Calculate the pool model image geo data (like width, height, geo position) and update the image position/size on canvas
				CalculateGeoData();
			}
		}
		else
		{
			//Calculate the pool model image geo data (like width, height, geo position) and update the image position/size on canvas
			CalculateGeoData();
		}
	}

	/// <summary>
	/// Needs the loaded dimensions, DrawingCanvas bounds, the project's current geo position and a
	/// set scale. Nothing is applied if the control is not an Image.
	/// </summary>
	private void CalculateGeoData()
	{
		var poolImage = CurrentControl as Image;
		if (poolImage is null)
		{
			return;
		}

		MyLogger.Log(LogLevel.Information, "Calculating geo data for pool model '" + Name + "'");

		var geoImageModel = new GeoImageModel();
		// The bounding box array is read as x1, y1, x2, y2 below, and the coordinates are passed
		// to VincentyDistance in the order y, x.
		var bbox = geoImageModel.ComputeBBox(false, GeoScaleFactor,
			ProjectManager!.CurrentProject.CurrentGeoPosition!.ToArray());

		var x1 = bbox["BoundingBox"][0];
		var y1 = bbox["BoundingBox"][1];
		var x2 = bbox["BoundingBox"][2];
		var y2 = bbox["BoundingBox"][3];

		MyLogger.Log(LogLevel.Information, $"Geo offset X: {x1}, Y: {y1}, X2: {x2}, Y2: {y2}");

		//Distance in meters width
		var canvasWidth = ComputeDistance.VincentyDistance(y1, x1, y1, x2);

		MyLogger.Log(LogLevel.Information, $"Canvas width in meters: {canvasWidth}");

		// Pixels per meter horizontally. For example, an 800 px wide canvas covering 40 m gives 20
		// px/m.
		var ratioX = DrawingCanvas!.Bounds.Width / canvasWidth;
		MyLogger.Log(LogLevel.Information, $"Pixels per meter width: {ratioX}");

		//Distance in meters height
		var canvasHeight = ComputeDistance.VincentyDistance(y1, x1, y2, x1);

		MyLogger.Log(LogLevel.Information, $"Canvas height in meters: {canvasHeight}");

		var ratioY = DrawingCanvas.Bounds.Height / canvasHeight;
		MyLogger.Log(LogLevel.Information, $"Pixels per meter height: {ratioY}");

		// Pool width maps to image height and pool length maps to image width. With ratioX 20, a
		// length of 10 m and scale 1, the image is 200 px wide.
		var height = _width * ratioY * _scale;
		MyLogger.Log(LogLevel.Information, $"Height: {height}");

		var width = _length * ratioX * _scale;
		MyLogger.Log(LogLevel.Information, $"Width: {width}");

		poolImage.Width = width;
		poolImage.Height = height;

		//Trigger measuring first for getting actual "DesiredSize" values
		CurrentControl.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));

		MyLogger.Log(LogLevel.Information, $"Control's bounds: {CurrentControl.Bounds}");

		//Set new rotation matrix
		var transformMatrix = Matrix.Identity;

		var rotationMatrix = Matrix.CreateRotation(0);
		MyLogger.Log(LogLevel.Information, $"Rotation matrix: {rotationMatrix}");
		var translationMatrix = Matrix.CreateTranslation(-CurrentControl.DesiredSize.Width / 2,
			-CurrentControl.DesiredSize.Height / 2);
		MyLogger.Log(LogLevel.Information, $"Translation matrix: {translationMatrix}");

		transformMatrix *= rotationMatrix;
		MyLogger.Log(LogLevel.Information, $"Multiplied rotation matrix: {transformMatrix}");
		transformMatrix *= translationMatrix;
		MyLogger.Log(LogLevel.Information, $"Multiplied translation matrix: {transformMatrix}");

		// Reapplies the stored angle so the render transform picks up the newly measured size.
		SetRotation(GetRotation());

		if (GeoPosition != null)
		{
			MyLogger.Log(LogLevel.Information, $"Geo position: {GeoPosition.Values}");

			// Canvas Left/Top is set to the converted point, and the render transform's half-size
			// shift puts the image centre there.
			var pt = ConvertGeoMeterToCanvasPointXy(GeoPosition);
			Avalonia.Controls.Canvas.SetLeft(poolImage, pt.X);
			Avalonia.Controls.Canvas.SetTop(poolImage, pt.Y);
			Position = pt;

			MyLogger.Log(LogLevel.Information, $"New position: {Position}");
		}
	}

	/// <summary>
	/// Maps the mouse into the shape's local frame with the inverted position-and-rotation
	/// transform, then tests it against a rectangle centred on the origin. A hit always means
	/// moving the whole shape, never resizing.
	/// </summary>
	public override bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape, out bool resizingShape)
	{
		closestPoint = new Point();
		movingEntireShape = false;
		resizingShape = false;

		// The mode is set to moving before any check, so it changes even when the click misses.
		CurrentInteractionMode = InteractionMode.MovingShape;

		if (CurrentControl == null)
		{
			return false;
		}

		var transformMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation);

		var rectangle = new SKRect(
			(float)-CurrentControl.Bounds.Width / 2,
			(float)-CurrentControl.Bounds.Height / 2,
			(float)CurrentControl.Bounds.Width / 2,
			(float)CurrentControl.Bounds.Height / 2);

		var isInside = rectangle.Contains(transformMatrix.Invert().MapPoint(currentMousePosition.ToSKPoint()));
		if (!isInside)
		{
			return false;
		}
		CanvasControl?.SetCursor(StandardCursorType.SizeAll);
		movingEntireShape = true;
		return true;
	}

	/// <summary>
	/// Returns the corners in the order top-left, top-right, bottom-left, bottom-right, mapped from
	/// the local frame to canvas coordinates. The list is empty when there is no control.
	/// </summary>
	public override List<Point> GetListOfShapePoints()
	{
		//Return 4 corner points
		if (CurrentControl == null)
		{
			return [];
		}

		var transformMatrix = CreateTransformationMatrix(Position.ToSKPoint(), Rotation);

		var points = new List<Point>();
		points.Add(new Point(-CurrentControl.DesiredSize.Width / 2, -CurrentControl.DesiredSize.Height / 2));
		points.Add(new Point(CurrentControl.DesiredSize.Width / 2, -CurrentControl.DesiredSize.Height / 2));
		points.Add(new Point(-CurrentControl.DesiredSize.Width / 2, CurrentControl.DesiredSize.Height / 2));
		points.Add(new Point(CurrentControl.DesiredSize.Width / 2, CurrentControl.DesiredSize.Height / 2));

		return points.Select(p => transformMatrix.MapPoint(p.ToSKPoint())).Select(p => new Point(p.X, p.Y)).ToList();
	}

	public override void SetRotation(double angle)
	{
		if (CurrentControl == null)
		{
			return;
		}
		// Rotation keeps only the whole-degree part, so 45.7 is stored as 45, while the matrix
		// below is built from the full angle given.
		Rotation = Math.Truncate(angle);

		//Set new rotation matrix
		var transformMatrix = Matrix.Identity;

		// Degrees are converted to radians. The rotation is combined with a shift of minus half
		// the measured size, so at 0° the image centre sits on its Left/Top point.
		var rotationMatrix = Matrix.CreateRotation(angle * Math.PI / 180);
		var translationMatrix = Matrix.CreateTranslation(-CurrentControl.DesiredSize.Width / 2,
			-CurrentControl.DesiredSize.Height / 2);

		transformMatrix *= rotationMatrix;
		transformMatrix *= translationMatrix;

		CurrentControl.RenderTransform = new MatrixTransform(transformMatrix);
		CurrentControl.InvalidateVisual();
	}

	public void SetScale(double scale)
	{
		// Only stores the value. The new size takes effect on the next Redraw.
		_scale = scale;
	}

	public double GetScale()
	{
		return _scale;
	}

	public override ShapeDto ConvertToDTO()
	{
		return new ShapeDto()
		{
			ShapeName = ShapeName,
			Name = Name,
			ViewVisibility = ViewVisibility,
			GeoPosition = GeoPosition,
			Rotation = Rotation,
			Scale =_scale,
		};
	}

	/// <summary>
	/// Moves the shape only if every corner stays on the canvas. The corners are brought back to
	/// the local frame using a transform built from the current position alone, then placed around
	/// the mouse position and checked.
	/// </summary>
	protected override void MoveControlWithinCanvas(Point currentMousePosition)
	{
		if (CurrentControl == null)
		{
			return;
		}

		var transformMatrix = CreateTransformationMatrix(GetPosition().ToSKPoint());

		//Get current shape points in local axix system (shape rectangle in 0, 0)
		var currentShapePoints = GetListOfShapePoints().Select(p => transformMatrix.Invert().MapPoint(p.ToSKPoint()))
			.Select(p => new Point(p.X, p.Y)).ToList();

		//Check if there are points is outside the canvas
		var transformMatrix2 = CreateTransformationMatrix(currentMousePosition.ToSKPoint());

		if (currentShapePoints
			.Select(p => transformMatrix2.MapPoint(p.ToSKPoint())).Select(p => new Point(p.X, p.Y))
			.ToList()
			.Any(point => !CheckPointWithinCanvas(point)))
		{
			return;
		}

		// If any corner would leave the canvas, the method has already returned, so the position
		// stays unchanged.
		SetPosition(currentMousePosition);
	}
}
