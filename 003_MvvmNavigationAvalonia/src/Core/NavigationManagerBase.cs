using System;
using System.Collections.Generic;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using MvvmNavigation.Avalonia.Abstractions;

namespace MvvmNavigation.Avalonia.Core;

/// <summary>
///     Base class for all implementations of INavigationManager
/// </summary>
public abstract class NavigationManagerBase : ObservableObject, INavigationManager
{
    #region Field
    
    /// <summary>
    /// Null until the first successful navigation; ClearView leaves it unchanged.
    /// </summary>
    private string _current = null;
    
    private IViewInteractionStrategy _viewInteractionStrategy = null;
    private IDataStorage _dataStorage = null;
    
    private object _frameControl;

    #endregion
    
    /// <summary>
    ///     Initialization
    /// </summary>
    /// <param name="viewInteractionStrategy">Implementation of a view interaction strategy</param>
    /// <param name="dataStorage">Implementation of a data storage</param>
    protected void Initialize(
        IViewInteractionStrategy viewInteractionStrategy,
        IDataStorage dataStorage)
    {
        // Must run before any other member, since every member dereferences these fields.
        _viewInteractionStrategy =
            viewInteractionStrategy
            ?? throw new ArgumentNullException(nameof(viewInteractionStrategy));

        _dataStorage =
            dataStorage ?? throw new ArgumentNullException(nameof(dataStorage));
    }

    /// <summary>
    ///     Sets the frame that be used when navigating
    /// </summary>
    /// <param name="frameControl">A frame control</param>
    /// <exception cref="ArgumentNullException">The frame cannot be null</exception>
    protected void SetTargetContentControl(object frameControl)
    {
        _frameControl = frameControl
                        ?? throw new ArgumentNullException(nameof(frameControl));
    }
    
    #region Property

    /// <summary>
    ///     Get or set current view's key
    /// </summary>
    public string Current
    {
        get => _current;
        set => SetProperty(ref _current, value);
    }
    
    #endregion
    #region INavigationManager related

    /// <summary>
    ///     Occurs when a navigation event is raised, including
    ///     forward and backward navigation operations.
    /// </summary>
    public event EventHandler<NavigationEventArgs> Navigated;

    /// <summary>
    ///     Determines whether current navigation state of an
    ///     INavigationManager can support navigating by the
    ///     specified navigation key.
    /// </summary>
    /// <param name="navigationKey">The specified navigation key</param>
    /// <returns>True if current navigation state of an
    /// INavigationManager can support navigating by the
    /// specified navigation key; otherwise, false.</returns>
    public bool CanNavigate(string navigationKey)
    {
        // Throws ArgumentNullException on a null key with the default storage rather than
        // returning false.
        return _dataStorage.IsExist(navigationKey);
    }

    /// <summary>
    ///     Clears current view in the interface (ContentControl.Content = null)
    /// </summary>
    public void ClearView() =>
        InvokeInDispatcher(
            () =>
            {
                _viewInteractionStrategy.SetContent(_frameControl, null);
            });


    /// <summary>
    ///     Navigates to an element through registered key.
    /// </summary>
    /// <param name="navigationKey">
    ///     The specified navigation key used when
    ///     registering navigation.
    /// </param>
    /// <param name="arg">
    ///     The value of the second parameter is the value
    ///     passed during the navigation process, which is
    ///     sent to the ViewModel of the navigated View.
    /// </param>
    /// <exception>
    ///     The ViewModel of the navigated View must implement
    ///     the INavigatedToAware interface and receive this parameter
    ///     as a parameter of the INavigatedToAware.OnNavigatedTo method
    /// </exception>
    /// <exception cref="ArgumentNullException">The key cannot be null</exception>
    /// <exception cref="InvalidOperationException">The key has not been registered</exception>
    public void Navigate(
        string navigationKey,
        object arg = null)
    {
        if (navigationKey == null)
            throw new ArgumentNullException(nameof(navigationKey));

        // Checked outside the dispatcher so a bad key fails on the calling thread before the old
        // page is told it is being left.
        if (!CanNavigate(navigationKey))
            throw new InvalidOperationException($"Key Is Not Registered {navigationKey}");

        InvokeInDispatcher(
            () =>
            {
                // Runs before the new view replaces the content, while the old view and its
                // DataContext are still reachable.
                InvokeNavigatedFrom();

                // The view model is created first so the view can get its DataContext before being
                // shown.
                object viewModel = GetViewModel(navigationKey);
                object view = CreateView(navigationKey, viewModel);
                _viewInteractionStrategy.SetContent(_frameControl, view);
                // Set after the content changes, so PropertyChanged listeners see the new page
                // already in place.
                Current = navigationKey;

                // Runs after the view is shown, so the view model can update bindings that are
                // already live.
                InvokeNavigatedTo(viewModel, arg);

                NavigationEventArgs e = new(
                    view,
                    viewModel,
                    navigationKey,
                    arg);

                // Raised last, after both lifecycle calls; an exception in any earlier step skips
                // it.
                RaiseNavigated(e);
            });
    }

    #endregion

    #region Navigate related

    /// <summary>
    ///     Registers a ViewModel type and View type, ViewModel name as the key used when navigating
    /// </summary>
    /// <param name="viewModelToViewTypeMap">A map of registration dictionaries</param>
    /// <exception cref="InvalidOperationException">Can't register two different types of pages with the same key</exception>
    public void RegisterFromMapping(
        Dictionary<Type, Type> viewModelToViewTypeMap)
    {
        // The key is the view model's simple type name, so two view model types with the same name
        // in different namespaces collide and the second throws.
        foreach (var pair in viewModelToViewTypeMap)
        {
            // The view model comes from the Ioc.Default container and must be registered there;
            // the view needs a public parameterless constructor.
            Register(
                pair.Key.Name,
                () =>
                    Ioc.Default.GetService(pair.Key)
                    ?? throw new InvalidOperationException(),
                () => Activator.CreateInstance(pair.Value));
        }
    }

    /// <summary>
    ///     Registers the delegate method to obtain View and ViewModel instances
    /// </summary>
    /// <param name="navigationKey">The key to register</param>
    /// <param name="getView">The delegate method to obtain View instances</param>
    /// <param name="getViewModel">The delegate method to obtain ViewModel instances</param>
    /// <exception cref="ArgumentNullException">
    ///     Navigating key and delegate methods
    ///     cannot be null
    /// </exception>
    /// <exception cref="InvalidOperationException">
    ///     Duplicate navigation keys are not
    ///     allowed
    /// </exception>
    private void Register(
        string navigationKey,
        Func<object> getViewModel,
        Func<object> getView)
    {
        if (navigationKey == null)
            throw new ArgumentNullException(nameof(navigationKey));
        if (getViewModel == null)
            throw new ArgumentNullException(nameof(getViewModel));
        if (getView == null)
            throw new ArgumentNullException(nameof(getView));

        // A key can be registered only once; re-registering throws instead of replacing the
        // factories.
        if (_dataStorage.IsExist(navigationKey))
            throw new InvalidOperationException("Can Not Register Key Twice");

        NavigationData navigationData = new(getViewModel, getView);

        _dataStorage.Add(navigationKey, navigationData);
    }

    /// <summary>
    ///     Create a given View instance (including bindings to ViewModel)
    ///     through the registered navigation key
    /// </summary>
    /// <param name="navigationKey">Navigation key</param>
    /// <param name="viewModel">The ViewModel instance to bind</param>
    /// <returns>View instance</returns>
    private object CreateView(string navigationKey, object viewModel)
    {
        NavigationData navigationData = _dataStorage.Get(navigationKey);
        object view = navigationData.ViewFunc.Invoke();

        // A factory may return null; the null view is still set as content, which empties the
        // frame.
        if (view != null)
            _viewInteractionStrategy.SetDataContext(view, viewModel);

        return view;
    }

    /// <summary>
    ///     Parses the ViewModel instance through the registered navigation key
    /// </summary>
    /// <param name="navigationKey">Navigation key</param>
    /// <returns>ViewModel instance</returns>
    private object GetViewModel(string navigationKey)
    {
        NavigationData navigationData = _dataStorage.Get(navigationKey);
        return navigationData.ViewModelFunc.Invoke();
    }
    /// <summary>
    /// Every change to the frame goes through here so it runs on the UI thread whatever thread
    /// calls Navigate.
    /// </summary>
    private void InvokeInDispatcher(Action action) =>
        _viewInteractionStrategy.InvokeInUiThread(_frameControl, action);
    #endregion

    #region ViewModel's method call

    /// <summary>
    ///     Call the OnNavigatingFrom method of INavigatingFromAware in the ViewModel
    ///     of the current page.
    /// </summary>
    private void InvokeNavigatedFrom()
    {
        // This is the current view taken from the frame.
        var view = _viewInteractionStrategy.GetContent(_frameControl);
        if (view == null) return;

        // This is the view's DataContext, which is the previous page's view model.
        var viewModel = _viewInteractionStrategy.GetDataContext(view);
        if (viewModel is not INavigatingFromAware cViewModel) return;

        cViewModel.OnNavigatingFrom();
    }

    /// <summary>
    ///     Calls the OnNavigatedTo method in the ViewModel of the INavigatedToAware page
    /// </summary>
    /// <param name="viewModel">The ViewModel of the navigated View</param>
    /// <param name="arg">Navigation Parameters</param>
    private static void InvokeNavigatedTo(object viewModel, object arg)
    {
        // Skipped for view models that do not implement INavigatedToAware, so arg is then dropped.
        if (viewModel is not INavigatedToAware cViewModel) return;

        cViewModel.OnNavigatedTo(arg);
    }

    #endregion
    
    #region Event Action

    private void RaiseNavigated(NavigationEventArgs e)
    {
        // Handlers run synchronously on the UI thread inside the dispatched action.
        Navigated?.Invoke(this, e);
    }

    #endregion
}
