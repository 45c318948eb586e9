/*
 * Declares what every drawable canvas shape exposes. It covers styling and visibility flags, a
 * screen position and an optional geographic position, pointer-input handlers, and accessors for
 * its Avalonia path and text elements. It also covers conversion to a ShapeDto. A shape receives
 * its Canvas, IProjectManager and ICanvasControl through separate setter methods rather than as
 * properties.
 */
using BeltaBex.AvaloniaUtils.Models.IShapeModel.DTO;
using BeltaBex.Services.ProjectManager;
using System.Collections.Generic;
using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls.Shapes;
using Path = Avalonia.Controls.Shapes.Path;
using Avalonia.Input;
using Avalonia.Media;
using Avalonia.Controls;
using BeltaBex.Interfaces;
using DynamicData;

namespace BeltaBex.AvaloniaUtils.Models.IShapeModel.Interface
{
    public interface IShapes
    {
        AvaloniaList<double>? StrokeDashArray { get; set; }
        Avalonia.Media.Color ShapeStrokeColor { get; set; }
        Avalonia.Media.Color ShapeFillColor { get; set; }
        bool IsFillColorIsVisible { get; set; }
        bool IsShapeMeasurementIsVisible { get; set; }
        bool IsShapeRotationIsVisible { get; set; }
        bool IsShapeStrokeDashArrayIsVisible { get; set; }
        bool IsShapeStrokeThicknessIsVisible { get; set; }
        bool IsShapeTextIsVisible { get; set; }
        double GeoScaleFactor { get; set; }
        Avalonia.Point Position { get; set; }
        double StrokeThickness { get; set; }

        int MagnetThreshold { get; set; }
        string ShapeName { get; set; }
        string Name { get; set; }
        List<string> ViewVisibility { get; set; }
        string StrokeThicknessName { get; set; }
        double Diameter { get; set; }
        double FontSize { get; set; }
        string Text { get; set; }
        int ZIndex { get; set; }
        double Rotation { get; set; }
        /// <summary>
        /// Nullable here, while GetGeoPosition returns a non-nullable dictionary of the same
        /// string-to-double form.
        /// </summary>
        Dictionary<string, double>? GeoPosition { get; set; }

        /// <summary>
        /// The identifier is reachable only through this get/set pair; no Id property is declared.
        /// </summary>
        System.Guid GetId();
        void SetId(System.Guid id);
        void AttachToCanvas(Canvas canvasControl);
        bool HandlePointerPressed(Point currentMousePosition, PointerPointProperties mouseProperties);
        void HandlePointerMoved(Point currentMousePosition);
        /// <summary>
        /// Besides the boolean result, the out parameters give a closest point and two flags
        /// separating a whole-shape move from a resize.
        /// </summary>
        bool IsSelectedPointInShape(Point currentMousePosition, out Point closestPoint, out bool movingEntireShape, out bool resizingShape);
        Control GetDrawableElement();
        IEnumerable<TextBlock> GetDrawableTextElements();
        List<Path> GetDrawablePathElements();
        void AddOrUpdateTextInfos();

        void CleanChildren();
        List<Point> GetListOfShapePoints();

        void SetRotation(double angle);
        void SetPosition(Point position);
        void SetGeoPosition(Dictionary<string, double> geoPosition);
        Dictionary<string, double> GetGeoPosition();
        /// <summary>
        /// Both take a whole list: screen points here, and geographic points as one
        /// string-to-double dictionary each below.
        /// </summary>
        void AddPoint(List<Point> points);
        void AddGeoPoint(List<Dictionary<string, double>> points);
        void Redraw();
        double GetRotation();

        Point GetPosition();

        void SetVisibility(bool isVisible);
        void SetMagnetTreshold(int treshold);
        void SetProjectManager(IProjectManager projectManager);

        void ShowCenterCross();
        ShapeDto ConvertToDTO();

        void SetCanvasControl(ICanvasControl canvasControl);
    }
}
