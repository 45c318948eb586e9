using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.Shapes;
using Avalonia.Input;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using Avalonia.Interactivity;
using CylaRix;
using CommunityToolkit.Mvvm.ComponentModel;
using Avalonia.Input.TextInput;
using CylaRix.Converters;
using System.Reactive;
using System.Reactive.Linq;
using Avalonia.Threading;

namespace CylaRix.Controls;

/// <summary>
/// Contrôle utilisateur pour la visualisation et l’interaction avec l’image d’une RentaRa 3D
/// </summary>
public partial class CanvasEldaNixView:UserControl
{
    /// <summary>Noms des jetons d'itm</summary>
    public static class ViewName
    {
        /// <summary>Nom du jeton d'itm DP1</summary>
        public const string DP1="DP1";

        /// <summary>Nom du jeton d'itm DP2</summary>
        public const string DP2="DP2";

        /// <summary>Nom du jeton d'itm DP3</summary>
        public const string DP3="DP3";

        /// <summary>Nom du jeton d'itm DP6</summary>
        public const string DP6="DP6";

        /// <summary>Nom du jeton d'itm DP7</summary>
        public const string DP7="DP7";

        /// <summary>Nom du jeton d'itm DP8</summary>
        public const string DP8="DP8";
    }

    /// <summary>État de la forme en cours de traçage sur le canvas</summary>
    private enum ShapeMode
    {
        /// <summary>Forme non démarer</summary>
        None,
        /// <summary>Forme démarée</summary>
        Started,
        /// <summary>Forme terminée</summary>
        Ended
    }

    /// <summary>Outil ouvert, l'outil en cours de traçage sur le canvas</summary>
    private enum DrawingMode
    {
        /// <summary>Outil désactivé</summary>
        None,
        /// <summary>Outil pool</summary>
        Pool,
        /// <summary>Outil ligne</summary>
        Line,
        /// <summary>Outil ligne jusqu'au prochain changement de DP3</summary>
        LineDp3,
        /// <summary>Outil rectangle</summary>
        Rectangle,
        /// <summary>Outil ellipse</summary>
        Ellipse,
        /// <summary>Outil polygone</summary>
        Polygon,
        /// <summary>Outil TextBlock</summary>
        TextBlock,
        /// <summary>Outil affichage des limites de terrain</summary>
        TerrainLimits,
        
        /// <summary>Outil affichage du point de vue</summary>
        PointOfView,
		
		/// <summary>Outil affichage de la rose des vents</summary>
        RoseDesVents,
    }

    /// <summary>Mode d'interaction avec le canvas</summary>
    private enum InteractionMode
    {
        /// <summary>Sans action</summary>
        None,
        /// <summary>Dessiner</summary>
        Drawing,
        /// <summary>Déplacer</summary>
        Moving,
        /// <summary>Redimensionner</summary>
        Resizing,
        /// <summary>Survoler</summary>
        Hovering
    }

    /// <summary>Domaine de couleur</summary>
    private enum ColorShapeItem
    {
        /// <summary>Aucun</summary>
        None,
        /// <summary>Trait</summary>
        Stroke,
        /// <summary>Remplissage</summary>
        Fill
    }

    /// <summary>Noms des modes du canvas et leurs dimensions</summary>
    public static class CanvasModes
    {
        /// <summary>
        /// Name of the map canvas mode. Since this is a public const, its value is copied into
        /// callers at compile time, so other assemblies must be rebuilt after a change.
        /// </summary>
        public const string GEOMAP = "GeoMap";
        /// <summary>
        /// Name of the RentaRa 3D image canvas mode. The same compile-time copy rule applies.
        /// </summary>
        public const string LORVEREL = "LorveRel";
        /// <summary>
        /// Width of the map canvas, paired with GEOMAP_HEIGHT. The canvas is 548 by 594, a
        /// width-to-height ratio of about 0.92.
        /// </summary>
        public const int GEOMAP_WIDTH = 548;
        public const int GEOMAP_HEIGHT = 594;
        /// <summary>
        /// Width of the image canvas, paired with LORVEREL_HEIGHT. It is 776 by 594, a ratio of
        /// about 1.31, and 228 units wider than the map canvas.
        /// </summary>
        public const int LORVEREL_WIDTH = 776;
        /// <summary>
        /// Same as GEOMAP_HEIGHT, so the two modes differ only in width.
        /// </summary>
        public const int LORVEREL_HEIGHT = 594;
    }
}
