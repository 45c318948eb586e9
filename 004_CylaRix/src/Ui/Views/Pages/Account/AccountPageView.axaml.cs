/*
 * Forwards this view's Loaded and Unloaded events to an AccountPageViewModel held in DataContext,
 * and does nothing when DataContext is another type.
 */
using System;
using Avalonia.Controls;
using Avalonia.Interactivity;
using CylaRix.Ui.ViewModels.Pages.Account;

namespace CylaRix.Ui.Views.Pages.Account;

/// <summary>
/// 表示一个账户页视图 [UserControl]。
/// </summary>
public partial class AccountPageView : UserControl
{

    /// <summary>
    /// 初始化 AccountPageView 类的新实例。
    /// </summary>
    public AccountPageView()
    {
        this.InitializeComponent();

        this.Loaded += this.OnAccountPageViewLoaded;
        this.Unloaded += this.OnAccountPageViewUnloaded;
    }

    private void OnAccountPageViewLoaded(object? sender, RoutedEventArgs e)
    {
        // DataContext is read when the event fires, so a view model assigned after construction is
        // still used.
        if (this.DataContext is not AccountPageViewModel viewModel) return;
        viewModel.OnAccountPageViewModelLoaded();
    }

    private void OnAccountPageViewUnloaded(object? sender, EventArgs e)
    {
        if (this.DataContext is not AccountPageViewModel viewModel) return;
        viewModel.OnAccountPageViewModelUnloaded();
        // Handlers are detached only after the view model is notified, so a later reload of this
        // instance does not call it again.
        this.Loaded -= this.OnAccountPageViewLoaded;
        this.Unloaded -= this.OnAccountPageViewUnloaded;
    }

}
