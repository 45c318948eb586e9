/*
 * Lets a shape set the canvas cursor, with an optional nullable override flag.
 */
using Avalonia.Input;

namespace BeltaBex.Interfaces
{
    public interface ICanvasControl
    {
        void SetCursor(StandardCursorType cursor, bool? overrideCursor = null);
    }
}
