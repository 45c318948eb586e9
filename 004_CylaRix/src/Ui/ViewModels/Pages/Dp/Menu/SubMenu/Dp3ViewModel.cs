/*
 * Holds the state of a pool cut-plan page: three dimensions, two TN values with longitudinal and
 * transversal copies, visibility flags and three pool images. Tn1 and Tn2 stay in two-way sync
 * with whichever copy pair IsLongitudinal selects, and the bindings are rebuilt each time that
 * flag changes. On navigation to the page, the images and, where a pool data entry matches a file
 * name, the dimensions are loaded from the current project folder. Services are resolved from
 * Ioc.Default when the instance is built, and a missing service throws InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive.Linq;
using Avalonia.Media.Imaging;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Services.PoolData;
using BeltaBex.Services.ProjectManager;
using ReactiveUI;

namespace CylaRix.Ui.ViewModels.Pages.Dp.Menu.SubMenu
{
    [RegisterViewModel(Microsoft.Extensions.DependencyInjection.ServiceLifetime.Singleton)]
    public partial class Dp3ViewModel : ViewModelBase, IHeaderedViewModel
    {
        /// <summary>
        /// The values the view edits; they mirror the active longitudinal or transversal pair.
        /// </summary>
        [ObservableProperty] private decimal _tn1;
        [ObservableProperty] private decimal _tn2;

        [ObservableProperty] private decimal _tn1Longitudinale;
        [ObservableProperty] private decimal _tn2Longitudinale;
        [ObservableProperty] private decimal _tn1Transversale;
        [ObservableProperty] private decimal _tn2Transversale;
        
        [ObservableProperty] private Bitmap? _poolSideImage;
        [ObservableProperty] private Bitmap? _poolFrontImage;
        [ObservableProperty] private Bitmap? _poolTopImage;
        /// <summary>
        /// Disposes the replaced bitmap when a new image or null is assigned, so the caller hands
        /// ownership of each loaded bitmap to these properties.
        /// </summary>
        partial void OnPoolSideImageChanged(Bitmap? oldValue, Bitmap? newValue) => oldValue?.Dispose();
        partial void OnPoolFrontImageChanged(Bitmap? oldValue, Bitmap? newValue) => oldValue?.Dispose();
        partial void OnPoolTopImageChanged(Bitmap? oldValue, Bitmap? newValue) => oldValue?.Dispose();

        /// <summary>
        /// Holds the four bindings of the active pair and is replaced on every change of
        /// IsLongitudinal.
        /// </summary>
        private System.Reactive.Disposables.CompositeDisposable? _tnSubscription;

        private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>()
                                                          ?? throw new InvalidOperationException(
                                                              "IProjectManager service not found.");

        private IPoolDataService PoolDataService { get; } = Ioc.Default.GetService<IPoolDataService>()
                                                            ?? throw new InvalidOperationException(
                                                                "IPoolDataService service not found.");

        public Dp3ViewModel()
        {
            // WhenAnyValue emits the current value on subscribe, so the longitudinal pair is bound
            // at construction because IsLongitudinal starts true.
            this.WhenAnyValue(model => model.IsLongitudinal).Subscribe(BindTn);
        }

        private void BindTn(bool isLongitudinal)
        {
            // Disposing first stops the inactive pair from still following edits to Tn1 and Tn2.
            _tnSubscription?.Dispose();

            if (isLongitudinal)
            {
                // Arguments are evaluated in order, so the stored pair is pushed into Tn1 and Tn2
                // before the reverse bindings start. Reversed, the current Tn values from the
                // other mode would overwrite the stored pair. Generated setters skip equal values,
                // which ends the round trip.
                _tnSubscription = new System.Reactive.Disposables.CompositeDisposable(
                    this.WhenAnyValue(model => model.Tn1Longitudinale).BindTo(this, model => model.Tn1),
                    this.WhenAnyValue(model => model.Tn2Longitudinale).BindTo(this, model => model.Tn2),

                    this.WhenAnyValue(model => model.Tn1).BindTo(this, model => model.Tn1Longitudinale),
                    this.WhenAnyValue(model => model.Tn2).BindTo(this, model => model.Tn2Longitudinale)
                );
            }
            else
            {
                _tnSubscription = new System.Reactive.Disposables.CompositeDisposable(
                    this.WhenAnyValue(model => model.Tn1Transversale).BindTo(this, model => model.Tn1),
                    this.WhenAnyValue(model => model.Tn2Transversale).BindTo(this, model => model.Tn2),

                    this.WhenAnyValue(model => model.Tn1).BindTo(this, model => model.Tn1Transversale),
                    this.WhenAnyValue(model => model.Tn2).BindTo(this, model => model.Tn2Transversale)
                );
            }
        }

        /// <summary>
        /// Defaults that stay in place when no pool data matches or a matching entry leaves a
        /// dimension null.
        /// </summary>
        [ObservableProperty] private decimal _length = 7.25m;
        [ObservableProperty] private decimal _width = 4m;
        [ObservableProperty] private decimal _depth = 1.3m;

        [ObservableProperty] private bool _isLongitudinal = true;

        [ObservableProperty] private bool _isLadderVisible = true;
        [ObservableProperty] private bool _isTnVisible = true;

        /// <summary>
        /// Returns a bitmap from the first "pool*.png" file whose name starts with "pool_" plus the
        /// view, ignoring case. For example, "front" matches "pool_front.png". It returns null when
        /// the folder path is blank or no file matches.
        /// </summary>
        private Bitmap? LoadPoolImage(string targetView)
        {
            targetView = targetView.ToLower();
            string? savedImage = null;
            if (!string.IsNullOrWhiteSpace(ProjectManager.CurrentProject.FolderPath))
            {
                savedImage = Directory.GetFiles(ProjectManager.CurrentProject.FolderPath, "pool*.png")
                                      .FirstOrDefault(file =>
                                          Path.GetFileName(file).StartsWith("pool_" + targetView,
                                              StringComparison
                                                  .CurrentCultureIgnoreCase));
            }

            return savedImage is null
                       ? null
                       : new(savedImage);
        }

        private readonly ILogger<Dp3ViewModel> _myLogger = Ioc.Default.GetService<ILogger<Dp3ViewModel>>()
                                                           ?? throw new InvalidOperationException(
                                                               "ILogger service not found.");

        public void OnNavigatedTo(object? arg = null)
        {
            _myLogger.LogInformation("Loading DP 3 View");
            // Each assignment disposes the previous bitmap, so repeated navigation does not keep
            // old images. A view with no file becomes null.
            PoolFrontImage = LoadPoolImage("front");
            PoolSideImage = LoadPoolImage("side");
            PoolTopImage = LoadPoolImage("top");

            IReadOnlyList<PoolData>? pools = PoolDataService.PoolData;
            // Without pool data or a project folder, the dimensions keep their current values.
            if (pools is not null && !string.IsNullOrWhiteSpace(ProjectManager.CurrentProject.FolderPath))
            {
                // The segments after the second underscore are matched against Name, ignoring
                // case. For example, "pool_top_X_Y.png" gives "X" and "Y.png". The first file with
                // a matching model wins.
                PoolData? data = Directory
                                 .GetFiles(ProjectManager.CurrentProject.FolderPath!)
                                 .Select(Path.GetFileName)
                                 .Where(file => file!.StartsWith("pool"))
                                 .Select(file => file!.Split('_').Skip(2))
                                 .Select(names => pools.FirstOrDefault(data =>
                                                      names.Any(s
                                                                    => s.Equals(data.Name,
                                                                               StringComparison
                                                                                   .CurrentCultureIgnoreCase))))
                                 .FirstOrDefault(data => data is not null);

                if (data is not null)
                {
                    // A null field keeps the current value. For example, a null Length leaves 7.25
                    // or the last loaded length.
                    Length = data.Length ?? Length;
                    Width = data.Width ?? Width;
                    Depth = data.Depth ?? Depth;
                }
                else
                    _myLogger.LogInformation("Corresponding pool data not found");
            }
        }

        /// <summary>
        /// Only logs; the loaded images stay in place until the next navigation replaces them.
        /// </summary>
        public void OnNavigatedFrom() { _myLogger.LogInformation("Unloading DP 3 View"); }

        public string? Header => "DP 3 - PLAN DE COUPE";
    }
}
