/*
 * Handles pointer input on the drawing canvas, turning presses, moves and releases into shape
 * creation, point placement, selection, moving and resizing. The handlers share their state
 * through CurrentDrawingMode (the chosen tool), CurrentInteractionMode, CurrentShapeMode (None,
 * Started, Ended), _currentShape, _currentAboveShape and CurrentMouseButton. A two-point shape
 * goes through these steps: the first press creates and registers it, and the release moves it to
 * Started. A second press then places its last point and ends it, and the next release returns the
 * shape mode to None and saves the shapes into the project. While no button is held, a hit test
 * from the topmost shape down can switch between Moving, Resizing and None, and the next press
 * uses that state to select a shape. A toggle handler stores a per-view image switch in the
 * project and adds or removes the matching image.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Avalonia;
using Avalonia.Collections;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;

using BeltaBex.AvaloniaUtils.Models.IShapeModel.Bases;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Interface;
using BeltaBex.AvaloniaUtils.Models.IShapeModel.Shapes;
using BeltaBex.Helpers;
using BeltaBex.Services.ProjectManager;

namespace CylaRix.Controls;

public partial class CanvasEldaNixView : UserControl
{
    #region Canvas View
    /// <summary>
    /// Reads the button state and the canvas-relative position before any mode check, so every
    /// branch below works from this press. The release handler also keeps reading this button state
    /// until it refreshes it.
    /// </summary>
    private void Canvas_PointerPressed(object? sender, PointerPressedEventArgs e)
    {

        // Update mouse display position
        // Capture the button pressed
        CurrentMouseButton = e.GetCurrentPoint(null).Properties;

        // Initialize view start point.
        CurrentMousePosition = e.GetCurrentPoint(DrawingCanvas).Position;

        // In LineDp3 mode a press only records the button and the position; it creates and selects
        // nothing.
        if (CurrentDrawingMode == DrawingMode.LineDp3) return;

        #region Drawing mode none
        // With no tool, no interaction and no shape in progress, a left or right press only
        // deselects the current shape and unchecks the tool toggles, then stops without drawing.
        if ((CurrentDrawingMode == DrawingMode.None)
            && (CurrentInteractionMode == InteractionMode.None)
            && (CurrentShapeMode == ShapeMode.None))
        {

            // capture left clic when drawing none.
            if (CurrentMouseButton.IsLeftButtonPressed)
            {
                if (_currentShape is not null)
                {

                    UnselectCurrentShape();
                    UncheckAllToggleButton();
                }
            }

            // capture right clic when drawing none.
            if (CurrentMouseButton.IsRightButtonPressed)
            {

                if (_currentShape is not null)
                {

                    UnselectCurrentShape();
                    UncheckAllToggleButton();
                }
            }

            return;
        }
        #endregion




        // The is-pattern covers only the two interaction values. So this reads: a tool is chosen,
        // the pointer is idle or hovering, the right button is pressed and no shape is being
        // built. A right click in that state leaves the tool by unchecking the toggles.
        if (CurrentDrawingMode != DrawingMode.None && CurrentInteractionMode is InteractionMode.None
            or InteractionMode.Hovering && CurrentMouseButton.IsRightButtonPressed && CurrentShapeMode == ShapeMode.None)
        {
            UncheckAllToggleButton();
            return;
        }

        // Capture first point shape
        if (CurrentMouseButton.IsLeftButtonPressed && CurrentInteractionMode is InteractionMode.None
            or InteractionMode.Hovering)
        {
            // Switching to Drawing keeps later presses on the same shape out of this block,
            // because it only accepts None or Hovering. Those later presses are handled by the
            // Started branch below.
            CurrentInteractionMode = InteractionMode.Drawing;

            if (CurrentShapeMode == ShapeMode.None)
            {
                // The previous shape stays in _shapeList. Only the reference, its center cross and
                // its point indicators are dropped before the new shape is made.
                if (_currentShape is not null)
                {
                    HideCenterCross();
                    _currentShape = null;
                    // Effacer les anciens cercles violets pour la nouvelle forme
                    ClearPointIndicators();
                }

                // Modes with no case here leave _currentShape null, so the registration block
                // below is skipped.
                switch (CurrentDrawingMode)
                {   
                    case DrawingMode.PointOfView:
                        // Avec ce shape tres special, on doit previousvement capturer le pointer pour le dessin
                        // car il est impossible de le dessiner par mouvement de souris
                        _currentShape = AttachShape(new PointOfViewShape());
                        // This shape takes the press here and once more in the registration block
                        // below. Its shape mode stays None, so the release handler treats it as
                        // complete after one click.
                        _currentShape?.HandlePointerPressed(CurrentMousePosition, CurrentMouseButton);
                        CurrentShapeMode = ShapeMode.None;
                        break;
                    case DrawingMode.Line:
                        _currentShape = AttachShape(new LineShape());
                        break;
                    case DrawingMode.Rectangle:                        
                        _currentShape = AttachShape(new RectangleShape());
                        break;
                    case DrawingMode.Ellipse:
                        _currentShape = AttachShape(new ZoneShape());
                        break;
                    case DrawingMode.TextBlock:
                        _currentShape = AttachShape(new TextBlockShape());
                        // mode pour tb
                        CurrentShapeMode = ShapeMode.Started;
                        // The text block is put straight into Ended. The Started branch below
                        // therefore skips it, and the next release resets the shape mode to None.
                        CurrentShapeMode = ShapeMode.Ended;
                        // Desactivate selection indicator
                        _selectionIndicator.IsVisible = false;
                        break;
                    case DrawingMode.Polygon:
                        _currentShape = AttachShape(new PolyLineShape());
                        break;
                    case DrawingMode.TerrainLimits:
                        // Only one terrain outline may exist. If one is already in the list, the
                        // press cancels the tool, resets interaction to None and creates nothing.
                        var existingTerrainLimits = _shapeList.Where(x => x is TerrainLimitsShape);
                        // L'utilisateur peut tenter de redessiner le schéma de terrain.
                        if (existingTerrainLimits.Any())
                        {
                            CurrentInteractionMode = InteractionMode.None;
                            UnselectCurrentShape();
                            UncheckAllToggleButton();
                            break;
                        }

                        _currentShape = AttachShape(new TerrainLimitsShape());
                        // Unlike the other tools, this one starts in Started, so the same press
                        // also reaches the TerrainLimits branch further down.
                        CurrentShapeMode = ShapeMode.Started;
                        break;
                }

                // Registration: the new shape is made visible in the current view and receives the
                // project manager, the snapping threshold and the scale factor. It is then
                // selected and added to the list, and only after that does it get the press that
                // gives it its first point.
                if (_currentShape != null)
                {
                    // Add the current view to shape ViewVisibility
                    _currentShape.ViewVisibility.Add(_canvasEldaNixViewModel.CurrentView);

                    // Add ProjectManager to shape
                    _currentShape.SetProjectManager(ProjectManager);

                    // Add MagnetTreshold to shape
                    _currentShape.SetMagnetTreshold(_magnetThreshold);

                    // Add the scale factor to shape, for real size display
                    _currentShape.GeoScaleFactor = GeoScaleFactor;

                    SetSelectedShape(_currentShape);
                    _shapeList.Add(_currentShape);
                    _currentShape?.HandlePointerPressed(CurrentMousePosition, CurrentMouseButton);
                    
                    // Forcer l'affichage initial
                    _currentShape.Redraw();

                    // Point-of-view shapes never show the drawing indicator.
                    if (_currentShape is not PointOfViewShape)
                        _selectionIndicator.IsVisible = true;
                }

            }
        }

        #region Shapes Drawing &  modify
        // Reached on later presses, once the release handler has moved the shape to Started.
        // Terrain limits reach it on the very first press.
        if (CurrentMouseButton.IsLeftButtonPressed || CurrentMouseButton.IsRightButtonPressed)
        {
            // Capture third+ left clic for shape drawing (LineShape, RectangleShape, EllipseShape)
            if (CurrentInteractionMode == InteractionMode.Drawing && CurrentShapeMode == ShapeMode.Started)
            {

                switch (CurrentDrawingMode)
                {
                    case DrawingMode.Polygon:
                        if (CurrentMouseButton.IsLeftButtonPressed)
                        {
                            if (_currentShape is null) break;

                            // A left click close to the first point closes the polyline: a new
                            // PolygonShape is built from its points and replaces it. Any other
                            // left click adds another vertex.
                            if(IsNearFirstPointOfPolygon(CurrentMousePosition, _currentShape))
                            {
                                // fin de dessin
                                ShowClosedIndicatorForPolygon(isVisible: false, position: CurrentMousePosition);

                                // creé un nouveau shape et efface l'ancien sur le canvas.
                                PolygonShape polygonShape = AttachShape(new PolygonShape());
                                polygonShape.SetProjectManager(ProjectManager);   // Add ProjectManager to shape
                                polygonShape.SetMagnetTreshold(_magnetThreshold); // Add MagnetTreshold to shape
                                List<Point> myShapePoints = _currentShape.GetListOfShapePoints();
                                myShapePoints.Remove(myShapePoints.Last());
                                polygonShape.AddPoint(myShapePoints);
                                // saveChanges: true is passed on every delete made while drawing. The
                                // replacement polygon is added to the list afterwards, so the old
                                // polyline and the new shape never sit in the list together.
                                DeleteShape(_currentShape, saveChanges: true);
                                // The polygon is made visible in the current view before it joins
                                // the list. Setting Ended lets the next release reset the shape
                                // mode to None, and the return skips the hover-selection check at
                                // the end of this handler.
                                polygonShape.ViewVisibility.Add(_canvasEldaNixViewModel.CurrentView);
                                _shapeList.Add(polygonShape);
                                CurrentShapeMode = ShapeMode.Ended;
                                // Desactivate selection indicator
                                _selectionIndicator.IsVisible = false;
                                SaveCanvasShapeIntoProject();
                                SetSelectedShape(polygonShape);
                                return;
                            }
                            else
                            {
                                _currentShape?.HandlePointerPressed(CurrentMousePosition, CurrentMouseButton);
                            }
                            break;
                        }

                        // A right click forwards the press and ends the polyline. The
                        // null-conditional Count compares false when there is no shape, so nothing
                        // is deleted in that case. Example: if the shape holds one point after the
                        // forwarded press, 1 <= 1 holds and the shape is removed.
                        if (CurrentMouseButton.IsRightButtonPressed)
                        {
                            _currentShape?.HandlePointerPressed(CurrentMousePosition, CurrentMouseButton);
                            CurrentShapeMode = ShapeMode.Ended;

                            // Clear all shape if no more point become available.
                            if(_currentShape?.GetListOfShapePoints().Count <= 1)
                                DeleteShape(_currentShape, saveChanges: true);
                        }

                        // Desactivate selection indicator
                        if (CurrentShapeMode == ShapeMode.Ended) _selectionIndicator.IsVisible = false;

                        break;

                    case DrawingMode.TerrainLimits:
                        // Terlains shapes can be created with any number of points.
                        if (CurrentMouseButton.IsLeftButtonPressed)
                        {
                            if (_currentShape is not null)
                                if (_currentShape.HandlePointerPressed(CurrentMousePosition, CurrentMouseButton))
                                {
                                    CurrentShapeMode = ShapeMode.Ended;
                                    SetSelectedShape(_currentShape);
                                }
                        }

                        // A right click ends the outline, which needs at least three points to be
                        // kept. Example: with two points, 2 < 3 holds and the outline is deleted.
                        if (CurrentMouseButton.IsRightButtonPressed)
                        {
                            _currentShape?.HandlePointerPressed(CurrentMousePosition, CurrentMouseButton);
                            CurrentShapeMode = ShapeMode.Ended;

                            // Clear all shape if no more point become available.
                            if (_currentShape?.GetListOfShapePoints().Count < 3)
                                DeleteShape(_currentShape, saveChanges: true);
                        }

                        // Desactivate selection indicator
                        if (CurrentShapeMode == ShapeMode.Ended) _selectionIndicator.IsVisible = false;

                        break;

                    // All other drawing shapes can be created with just 2 points: 
                    // IDrawingMode.Line, IDrawingMode.Rectangle, IDrawingMode.Ellipse, IDrawingMode.TextBlock, IDrawingMode.Polyline:
                    default:
                        // The second left press on a two-point shape places its last point and
                        // ends it. The Ended check stops a press after completion from adding more
                        // points.
                        if (CurrentMouseButton.IsLeftButtonPressed && CurrentShapeMode != ShapeMode.Ended)
                        {
                            _currentShape?.HandlePointerPressed(CurrentMousePosition, CurrentMouseButton);
                            CurrentShapeMode = ShapeMode.Ended;
                        }
                        else if (CurrentMouseButton.IsRightButtonPressed)
                        {
                            // A right click while building discards the shape and resets both
                            // modes. The shape mode is then not Ended, so no selection runs below.
                            if (_currentShape is null) return;
                            DeleteShape(_currentShape, saveChanges: true);
                            CurrentInteractionMode = InteractionMode.None;
                            CurrentShapeMode = ShapeMode.None;
                        }

                        // Select shape for modifications with sizing thumbs or translation
                        // Default pointer mode is IDrawingMode.None
                        if (CurrentShapeMode == ShapeMode.Ended)
                        {
                            // Selecting the finished shape hands it to the move and size thumbs.
                            // The release that follows resets the shape mode to None.
                            SetSelectedShape(_currentShape);
                            _selectionIndicator.IsVisible = false;
                        }

                        break;
                }
            }
        }
        #endregion

        // Capture moving and sizing of shape
        if (CurrentInteractionMode is InteractionMode.Moving or InteractionMode.Resizing 
            && CurrentMouseButton.IsLeftButtonPressed 
            && _currentAboveShape is not null)
        {
            // Moving or Resizing is set by the hover hit test in MouseCursorChange. A left press
            // in that state selects the shape under the pointer.
            SetSelectedShape(_currentAboveShape);
        }
    }

    private void Canvas_PointerReleased(object? sender, PointerReleasedEventArgs e)
    {
        // The indicator is placed at the position stored before this event, because
        // CurrentMousePosition is only refreshed after this step.
        if (CurrentInteractionMode == InteractionMode.Drawing && _currentShape is not null)
        {
            // point of view has no indicator
            if (_currentShape is not PointOfViewShape)
            {
                SetIndicatorPosition(CurrentMousePosition);
            }            
        }

        // Update mouse display position
        CurrentMousePosition = e.GetCurrentPoint(DrawingCanvas).Position;

        // CurrentMouseButton still holds the state captured at the press. These checks therefore
        // ask which button began the gesture, not what the release reports.
        if (CurrentMouseButton.IsLeftButtonPressed)
        {
            // First release of a new shape. A point-of-view shape stays in None and is complete.
            // Every other tool moves to Started so the next press reaches the Started branch, and
            // the return skips the save while the shape is unfinished.
            if (CurrentInteractionMode == InteractionMode.Drawing && CurrentShapeMode == ShapeMode.None)
            {
                switch (CurrentDrawingMode)
                {
                    case DrawingMode.TextBlock:
                    case DrawingMode.PointOfView:
                        CurrentDrawingLog = "Draw New:" + CurrentDrawingMode;
                        CurrentShapeMode = ShapeMode.None;
                        break;

                    default:
                        CurrentDrawingLog = "Draw New:" + CurrentDrawingMode;
                        CurrentShapeMode = ShapeMode.Started;
                        return;
                }
            }

            // A release after the final point returns the shape mode to None, which lets the save
            // at the end of this handler run.
            if (CurrentInteractionMode == InteractionMode.Drawing && CurrentShapeMode == ShapeMode.Ended)
            { 
                // Desactivate selection indicator
                _selectionIndicator.IsVisible = false;

                // with every drawing shape we can reset shapeMode to None
                CurrentShapeMode = ShapeMode.None;

                if (_selectionIndicator.IsVisible) _selectionIndicator.IsVisible = false;
            }       
        }

        // After a right click ends a shape, polygon drawing keeps the tool toggles checked, while
        // every other mode unchecks them.
        if (CurrentMouseButton.IsRightButtonPressed && CurrentInteractionMode == InteractionMode.Drawing && CurrentShapeMode == ShapeMode.Ended)
        {
            // Desactivate selection indicator
            _selectionIndicator.IsVisible = false;

            if (CurrentDrawingMode == DrawingMode.Polygon)
                CurrentShapeMode = ShapeMode.None;
            else
            {
                CurrentShapeMode = ShapeMode.None;
                UncheckAllToggleButton();
            }
        }

        // Refreshed from the release so the move handler sees the buttons as they are now, which
        // lets the hover hit test resume.
        CurrentMouseButton = e.GetCurrentPoint(null).Properties;
        
        // Saves only when at least one shape exists and none is still being built.
        if (_shapeList.Count > 0 && CurrentShapeMode == ShapeMode.None)
        {
            SaveCanvasShapeIntoProject();
        }
    }

    private void Canvas_PointerMoved(object? sender, PointerEventArgs e)
    {
        // The position is tracked on every move, whatever the mode, so the press and release
        // handlers always see the latest point.
        PointerPoint currentPointerData = e.GetCurrentPoint(DrawingCanvas);
        CurrentMousePosition = currentPointerData.Position;

        // While drawing, None covers the drag between the first press and its release, and Started
        // covers the time between later clicks. Ended is left out, so a finished shape no longer
        // follows the pointer.
        if (CurrentInteractionMode == InteractionMode.Drawing && CurrentShapeMode is ShapeMode.None or ShapeMode.Started)
        {
            // Display selection indicator for drawing.
            if (_currentShape is not PointOfViewShape)
            {
                SetIndicatorPosition(CurrentMousePosition);
            }


            // with Polygon shape, we need to handle all the shape
            if (CurrentDrawingMode == DrawingMode.Polygon)
            {
                if (_currentShape is null)
                    return;

                // A polyline follows the pointer only after its first release has set Started.
                // With more than three points the close test runs here; its result is not used,
                // because the press handler repeats the test to decide on closing.
                if (CurrentShapeMode != ShapeMode.None)
                {
                    // if pointer is nearby the first point of the shape, we highlight it
                    if (_currentShape.GetListOfShapePoints().Count >3)
                    {
                        // detect if the mouse is near the first point of the Polygon shape
                        IsNearFirstPointOfPolygon(CurrentMousePosition, _currentShape);
                    }

                    _currentShape.HandlePointerMoved(CurrentMousePosition);
                    // The drawable is added to the canvas only once; the Contains check stops the
                    // same element from being added twice.
                    if (!DrawingCanvas.Children.Contains(_currentShape.GetDrawableElement()))
                        DrawingCanvas.Children.Add(_currentShape.GetDrawableElement());
                }             
            }
            else
            {
                // Other tools reshape on every move. The shape points and the view model are then
                // refreshed from the shape, so the displayed values follow the drag.
                if (_currentShape is null) return;

                // on mouse move, we get the current shape size from points
                _currentShape.HandlePointerMoved(CurrentMousePosition);

                // Update Shape points each time the current shape is updated with move and size capabilities.
                UpdateShapePoints();
                UpdateViewModelFromShape(_currentShape);
            }

            // with all shapes except polygon, we re-draw with new geometry
            if (!DrawingCanvas.Children.Contains(_currentShape.GetDrawableElement()))
                DrawingCanvas.Children.Add(_currentShape.GetDrawableElement());
        }

        // With no shapes there is nothing to hover, so the cursor and hit-test logic below is
        // skipped.
        if (_shapeList.Count <= 0) return;

        // change mouse cursor when no mouse button is pressed
        if (!CurrentMouseButton.IsLeftButtonPressed && CurrentShapeMode == ShapeMode.None)
        {
            // The line, rectangle, polygon and terrain tools only change the cursor in the DP2
            // view. In other views, for these tools, MouseCursorChange and the Moving or Resizing
            // state it sets do not run at all.
            switch(CurrentDrawingMode)
            {
                case DrawingMode.Line:
                case DrawingMode.LineDp3:
                case DrawingMode.Rectangle:
                case DrawingMode.Polygon:
                case DrawingMode.TerrainLimits:
                    if (_canvasEldaNixViewModel.CurrentView == ViewName.DP2)
                        MouseCursorChange(CurrentMousePosition, new Cursor(StandardCursorType.Cross));
                    break;

                default:
                    MouseCursorChange(CurrentMousePosition, new Cursor(StandardCursorType.Arrow));
                    break;
            }
        }
        else
        {
            // With a button held, a hovered Moving or Resizing state turns pointer moves into
            // drags of _currentShape. Each drag step is followed by the same point and view-model
            // refresh used while drawing.
            if (CurrentInteractionMode is InteractionMode.Moving or InteractionMode.Resizing)
            {
                if (_currentShape != null)
                {
                    _currentShape?.HandlePointerMoved(CurrentMousePosition);
                    
                    // Update Shape points each time the current shape is updates caractheristics
                    UpdateShapePoints();
                    UpdateViewModelFromShape(_currentShape);
                }
            }
        }
    }

    private void HideCenterCross()
    {
        // remove previous center cross before adding the new one.
        var crossesLines = DrawingCanvas.Children.Where(c => c.Name == "verticalCrossLine" || c.Name == "horizontalCrossLine").ToList();
        foreach (var line in crossesLines)
        {
            DrawingCanvas.Children.Remove(line);
        }
    }


    /// <summary>
    /// Change the mouse pointer according to the drawing mode.
    /// </summary>
    private void MouseCursorChange(Point currentMousePosition, Cursor currentCursor)
    {
        bool isCursorKeepIntact = false;

        // Shapes are checked from the highest ZIndex down, so the topmost shape under the pointer
        // is tested first.
        IEnumerable<IShapes?> reversedShapeList = _shapeList.Where(s => s != null).OrderByDescending(s => s.ZIndex).ToList();
        foreach (IShapes? shape in reversedShapeList)
        {
            // Check shape is not null
            if (shape is null)
                continue;

            var shapedrawable = shape.GetDrawableElement();
            
            // Check drawable element has a valid Parent and is visible
            if (shapedrawable.Parent is null || !shapedrawable.IsVisible || !shapedrawable.IsEnabled)
                continue;
                
            // Each missed shape resets the hovered state to None, and the loop stops at the first
            // hit, so a hit on a lower shape overrides misses above it. Example: a miss on a
            // ZIndex 3 shape followed by a move-point hit on a ZIndex 1 shape ends as Moving, with
            // the lower shape hovered.
            shape.IsSelectedPointInShape(currentMousePosition, out Point _, out bool isMovePoint, out bool isSizePoints);
            if (!isMovePoint && !isSizePoints)
            {
                _canvasEldaNixViewModel.AboveShapeName = "None";
                CurrentInteractionMode = InteractionMode.None;
                _currentAboveShape = null;
            }
            else
            {
                isCursorKeepIntact = true;
                _currentAboveShape = shape;
                _canvasEldaNixViewModel.AboveShapeName = shape.ShapeName;

                if (isMovePoint)
                {
                    CurrentInteractionMode = InteractionMode.Moving;
                }

                // A size point wins over a move point: when both are reported, Resizing replaces
                // Moving.
                if (!isSizePoints) break;
                CurrentInteractionMode = InteractionMode.Resizing;
                break;
            }
        }

        // The requested cursor is applied only when no shape was hit. The assignment is posted to
        // the UI thread through the dispatcher.
        if (!isCursorKeepIntact)
            Dispatcher.UIThread.InvokeAsync(() => DrawingCanvas.Cursor = currentCursor);
    }

    /// <summary>
    /// Only updates the debug text in the view model; no drawing state changes.
    /// </summary>
    private void Canvas_PointerExited(object? sender, PointerEventArgs e)
    {
        // Capture Canvas Pointer Exited Event
        _canvasEldaNixViewModel.DebugMouseCanvas = "has Exited";
    }

    private void Canvas_PointerEntered(object? sender, PointerEventArgs e)
    {
        // Capture Canvas Pointer Entered Event
        _canvasEldaNixViewModel.DebugMouseCanvas = "has Entered";
    }
    #endregion

    #region Checkbox, button methods
    private void IsToggleSwitchImageLorveRel_IsCheckedChanged(object? sender, RoutedEventArgs e)
    {
        // The image switch applies only to the DP6 and DP7 views. In any other view the toggle is
        // ignored and nothing is stored.
        if( _canvasEldaNixViewModel.CurrentView != ViewName.DP6 
            && _canvasEldaNixViewModel.CurrentView != ViewName.DP7)
        {
            return;
        }

        // A sender that is not a ToggleButton, or one whose IsChecked is null, is ignored.
        if (sender is not ToggleButton { IsChecked: not null } toggleButton)
        {
            return;
        }

        var isChecked = toggleButton.IsChecked.Value;
        // The key is the current view followed by a fixed suffix. The same string is matched
        // against the image footer names when unchecking.
        var projectKey = _canvasEldaNixViewModel.CurrentView + " Image RentaRa 3D";

        // Update or add the state in the dictionary
        if (ProjectManager.CurrentProject.RentaRaImageToggleSwitchStates.ContainsKey(projectKey))
        {
            ProjectManager.CurrentProject.RentaRaImageToggleSwitchStates[projectKey] = isChecked;
        }
        else
        {
            ProjectManager.CurrentProject.RentaRaImageToggleSwitchStates.Add(projectKey, isChecked);
        }

        // Notify project state changed
        if (isChecked)
        {
            #region SetDefaultRentaRaImage310
            var path = ImageHelper.GetDefaultRentaRaImagePath(ProjectManager.CurrentProject.FolderPath, _canvasEldaNixViewModel.CurrentView);
            // path.Any() is true for a non-empty string. The default image is created only when
            // the path is non-empty and the file exists. Otherwise a project state change is
            // announced, so the stored toggle value is still reported.
            if (path.Any() && System.IO.File.Exists(path))
            {
                _canvasEldaNixViewModel.CreateNewLorveRelImage(path, isDefaultImage: true);
            }
            else
            {
                ProjectManager.NotifyProjectStateChanged();
            }
            #endregion
        }
        else
        {
            #region DeleteRentaRaImage310
            // Find the image model and remove the first match
            var imageToRemove = _canvasEldaNixViewModel.RentaRaImages
                .Where(item => item.FooterImageName == _canvasEldaNixViewModel.CurrentView + " Image RentaRa 3D")
                .ToList();
            // Only the first matching image is removed. With no match, the project state change is
            // still announced for the stored toggle value.
            if (imageToRemove.Any())
                _canvasEldaNixViewModel.DeleteRentaRaImageFromList(imageToRemove.First());
            else
            {
                ProjectManager.NotifyProjectStateChanged();
            }
            #endregion
        }
    }
    #endregion

    #region Utilities methods
    private void UnselectCurrentShape()
    {
        // on efface les indicateurs de cercles
        ClearPointIndicators();

        _currentShape = null;
        HideCenterCross();
        InitViewModel();

        UpdateShapeDetailsPanel(null);
    }
    #endregion
}
