using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Models.Declarant;
using BeltaBex.Services.ProjectManager;
using System;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;
using Avalonia.Controls.Notifications;
using CylaRix.Events;
using BeltaBex.Helpers;
using CylaRix.Localization;

namespace CylaRix.Ui.ViewModels.Pages.Dp.MenuTop;

[RegisterViewModel(ServiceLifetime.Singleton)]
public partial class DeclarantViewModel : ViewModelBase, IHeaderedViewModel
{
    /// <summary>
    /// Valid email address pattern
    /// </summary>
    private const string EmailRegex = @"^[\w-]+(\.[\w-]+)*@([\w-]+\.)+[a-zA-Z]{2,7}$";

    /// <summary>
    /// Valid email address regex
    /// </summary>
    [GeneratedRegex(EmailRegex)]
    private static partial Regex ValidEmailRegex();

    public string Header => "Déclarant";

    /// <summary>
    /// Project manager service
    /// </summary>
    private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>() ?? throw new InvalidOperationException("Project Manager not found.");

    /// <summary>
    /// Logger service use to write informations to log file
    /// </summary>
    private ILogger<DeclarantViewModel> Logger { get; } = Ioc.Default.GetService<ILogger<DeclarantViewModel>>() ?? throw new InvalidOperationException("ILogger service not found.");

    [ObservableProperty] private bool _isIndividual;
    [ObservableProperty] private bool _isLegalEntity;
    [ObservableProperty] private bool _isIndividualHonorificMr;
    [ObservableProperty] private bool _isLegalEntityHonorificMr;
    [ObservableProperty] private bool _isOtherHonorificMr;
    [ObservableProperty] private bool _isOtherLegalEntity;
    [ObservableProperty] private DateTimeOffset? _declarantBirthDate;
    [ObservableProperty] private DeclarantModel _currentDeclarant = new();
    [ObservableProperty] private string? _declarantEmailAddress = "";
    [ObservableProperty] private string? _otherIndividualEmailAddress = "";
    private bool CanSave { get; set; }

    public void OnInitialized()
    {
        WeakReferenceMessenger.Default.Send(new CurrentPageChanged(locale.Text_Declarant_PageTitle));
        CurrentDeclarant = ProjectManager.CurrentProject.Declarant;
        Logger.LogInformation("Initialized");
    }

    public void OnLoaded()
    {
        Logger.LogInformation("Loaded");
        IsIndividual = CurrentDeclarant.IsIndividual;
        // The model keeps only IsIndividual, so the legal entity choice is always its complement.
        IsLegalEntity = !IsIndividual;
        IsIndividualHonorificMr = CurrentDeclarant.Individual.IsHonorificMr;
        IsLegalEntityHonorificMr = CurrentDeclarant.LegalEntity.IsHonorificMr;
        // The model stores IsOtherIndividual, so the view flag is its inverse and Save inverts it
        // back.
        IsOtherLegalEntity = !CurrentDeclarant.IsOtherIndividual;
        IsOtherHonorificMr = CurrentDeclarant.OtherIndividual.IsHonorificMr;
        DeclarantBirthDate = GetParsedDate(CurrentDeclarant.Individual.BirthDate);
        DeclarantEmailAddress = CurrentDeclarant.Individual.EmailAddress ?? "";
        OtherIndividualEmailAddress = CurrentDeclarant.OtherIndividual.EmailAddress ?? "";
        // The flag is set once the fields are copied from the model, so assigning
        // DeclarantBirthDate above saves none of the previous project's values over this one.
        CanSave = true;
    }

    public void OnUnloaded()
    {
        CanSave = false;
        // Leaving the page puts the title back to the parent declaration page.
        WeakReferenceMessenger.Default.Send(new CurrentPageChanged(locale.Text_DeclarationPrealable));
        Logger.LogInformation("Unloaded");
    }

    /// <summary>
    /// Saves the data when the birth date changes
    /// </summary>
    partial void OnDeclarantBirthDateChanged(DateTimeOffset? value)
    {
        Save();
    }

    /// <summary>
    /// Logs a change made to a specific property in the debug output
    /// </summary>
    /// <param name="change">a collection composed by the property name and the new value of the property</param>
    [RelayCommand]
    private void LogChange(ReadOnlyCollection<object?> change)
    {
        // At index 0 is the property name, at index 1 the new value of the property
        Logger.LogInformation("Field '{Name}' now has the value '{Value}'", change[0], change[1]);
    }

    /// <summary>
    /// Save data informations
    /// </summary>
    [RelayCommand]
    private void Save()
    {
        // Saving is allowed only between OnLoaded and OnUnloaded, so a property change that
        // arrives while the page is not shown never writes into the project.
        if (!CanSave) return;

        CurrentDeclarant.IsIndividual = IsIndividual;
        CurrentDeclarant.IsOtherIndividual = !IsOtherLegalEntity;
        // The date is stored as a short date string in the current culture, and GetParsedDate
        // reads it back with the current culture, so both must agree for the date to reload.
        CurrentDeclarant.Individual.BirthDate = DeclarantBirthDate?.Date.ToShortDateString();
        CurrentDeclarant.Individual.IsHonorificMr = IsIndividualHonorificMr;
        CurrentDeclarant.Individual.EmailAddress = DeclarantEmailAddress;

        CurrentDeclarant.LegalEntity.IsHonorificMr = IsLegalEntityHonorificMr;

        CurrentDeclarant.OtherIndividual.IsHonorificMr = IsOtherHonorificMr;
        CurrentDeclarant.OtherIndividual.EmailAddress = OtherIndividualEmailAddress;
        ProjectManager.CurrentProject.Declarant = CurrentDeclarant;
        ProjectManager.NotifyProjectStateChanged();
    }
    
    [RelayCommand]
    private void ValidateDeclarantEmailAddress()
    {
        ValidateEmailAddress(CurrentDeclarant.Individual.EmailAddress, DeclarantEmailAddress);
    }
    
    [RelayCommand]
    private void ValidateOtherIndividualEmailAddress()
    {
        ValidateEmailAddress(CurrentDeclarant.OtherIndividual.EmailAddress, OtherIndividualEmailAddress);
    }

    private void ValidateEmailAddress(string? oldEmailAddress, string? newEmailAddress)
    {
        // This compares against the address held in the model, which is only updated by a
        // successful Save, so an invalid address is reported again on every validation.
        if (oldEmailAddress == newEmailAddress) return;

        if (string.IsNullOrEmpty(newEmailAddress) || ValidEmailRegex().IsMatch(newEmailAddress))
            Save();
        else
            NotificationHelper.ShowNotification(locale.Word_Error,
                string.Format(locale.Notification_Declarant_Message_Invalid_Email_Address, newEmailAddress),
                NotificationType.Error);
    }
    
    /// <summary>
    /// Parses a date string to <see cref="DateTimeOffset"/>
    /// </summary>
    /// <param name="date">the date string to parse</param>
    /// <returns><see cref="DateTimeOffset"/> object or null if the string cannot be parsed</returns>
    private static DateTimeOffset? GetParsedDate(string? date)
    {
        if (string.IsNullOrEmpty(date)) return null;
        // A string that cannot be parsed gives null, which leaves the date picker empty.
        return !DateTimeOffset.TryParse(date, out DateTimeOffset birthDate) ? null : birthDate;
    }
}
