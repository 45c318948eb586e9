/*
 * Drives the PDF export page: it lets the user pick which sections of the current project go into
 * the generated PDF, then runs the export. On load it announces its page title through the default
 * messenger and preselects each section whose view the project marks as completed. Each section
 * toggle raises change notices so the generate command turns itself on or off. Running the command
 * shows a start notice, hands a snapshot of the toggles to the PDF generator, shows a finish
 * notice and opens the project folder in the system file manager.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.DependencyInjection;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using Avalonia.Controls.Notifications;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using BeltaBex.Models.PdfProcessing;
using BeltaBex.Services.PdfProcessing;
using BeltaBex.Services.ProjectManager;
using CylaRix.Events;
using BeltaBex.Helpers;
using CylaRix.Localization;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;

namespace CylaRix.Ui.ViewModels.Pages.Dp.MenuTop
{
    [RegisterViewModel(ServiceLifetime.Singleton)]
    public partial class GeneratePdfViewModel : ViewModelBase
    {
        #region Private properties
        /// <summary>
        /// Services are resolved from Ioc.Default when the instance is built, and a missing
        /// registration throws InvalidOperationException, so the container must be set up before
        /// this view model is first requested.
        /// </summary>
        private ILogger<GeneratePdfViewModel> Logger { get; } = Ioc.Default.GetService<ILogger<GeneratePdfViewModel>>() ?? throw new InvalidOperationException("ILogger service not found.");
        private IProjectManager ProjectManager { get; } = Ioc.Default.GetService<IProjectManager>() ?? throw new InvalidOperationException("Project Manager not found.");
        private IPdfGenerator PdfGeneratorService { get; } = Ioc.Default.GetService<IPdfGenerator>() ?? throw new InvalidOperationException("PdfFill service not found.");
        #endregion

        #region Partial methods
        public void OnLoaded()
        {
            // Any recipient registered for CurrentPageChanged on the default messenger receives
            // this page's localized title.
            WeakReferenceMessenger.Default.Send(new CurrentPageChanged(locale.Text_GeneratePdf_PageTitle));
            Logger.LogInformation("Loaded");

            // Preselect tabs corresponding to completed views.
            IDictionary<string, bool> viewsCompleted = ProjectManager.CurrentProject.CompletedViewStatuses;
            // The ContainsKey guard gives false for a view with no recorded status instead of
            // throwing KeyNotFoundException. For example, a dictionary holding only {"DP1": true}
            // turns on ShouldPrintDp1 and turns off all the other section flags. The flags are
            // overwritten on every load, but ShouldPrintSingleDocument is never touched here, so
            // it keeps its last value between visits.
            ShouldPrintFirstPage = viewsCompleted.ContainsKey("FirstPage") && viewsCompleted["FirstPage"];
            ShouldPrintCerfa = viewsCompleted.ContainsKey("Declarant") && viewsCompleted["Declarant"];
            ShouldPrintDp1 = viewsCompleted.ContainsKey("DP1") && viewsCompleted["DP1"];
            ShouldPrintDp2 = viewsCompleted.ContainsKey("DP2") && viewsCompleted["DP2"];
            ShouldPrintDp3 = viewsCompleted.ContainsKey("DP3") && viewsCompleted["DP3"];
            ShouldPrintDp6 = viewsCompleted.ContainsKey("DP6") && viewsCompleted["DP6"];
            ShouldPrintDp7 = viewsCompleted.ContainsKey("DP7") && viewsCompleted["DP7"];
            ShouldPrintDp8 = viewsCompleted.ContainsKey("DP8") && viewsCompleted["DP8"];
            ShouldPrintDescriptiveNotice = viewsCompleted.ContainsKey("Notice") && viewsCompleted["Notice"];
        }

        public void OnUnloaded()
        {
            // Sends a different localized title when the page is left.
            WeakReferenceMessenger.Default.Send(new CurrentPageChanged(locale.Text_DeclarationPrealable));
            Logger.LogInformation("Unloaded");
        }
        #endregion

        #region PDF properties and methods

        /// <summary>
        /// Each section flag generates a public property whose setter raises a change notice for
        /// CanGeneratePdf and re-checks GeneratePdfCommand's CanExecute. That is how the button
        /// follows the checkboxes.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintFirstPage = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintCerfa = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintDp1 = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintDp2 = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintDp3 = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintDp6 = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintDp7 = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintDp8 = false;

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintDescriptiveNotice = false;

        /// <summary>
        /// Defaults to true and sends the same notices as the section flags, but it plays no part
        /// in CanGeneratePdf.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(CanGeneratePdf))]
        [NotifyCanExecuteChangedFor(nameof(GeneratePdfCommand))]
        private bool _shouldPrintSingleDocument = true;

        /// <summary>
        /// True when at least one section is selected. With every section off, the command is
        /// disabled whatever ShouldPrintSingleDocument holds.
        /// </summary>
        private bool CanGeneratePdf
        {
            get { return ShouldPrintFirstPage || ShouldPrintCerfa ||
                    ShouldPrintDp1 || ShouldPrintDp2 || ShouldPrintDp3 || ShouldPrintDp6 || 
                    ShouldPrintDp7 || ShouldPrintDp8 || ShouldPrintDescriptiveNotice; }
        }

        /// <summary>
        /// Generates an async GeneratePdfCommand. With the toolkit's default settings it also
        /// reports itself unable to execute while a previous run is still in progress.
        /// </summary>
        [RelayCommand(CanExecute = nameof(CanGeneratePdf))]
        private async Task GeneratePdf()
        {
            NotificationHelper.ShowNotification(
                locale.Notification_GeneratePdf_Title_ExportPdf,
                locale.Notification_GeneratePdf_Message_ExportStarted,
                NotificationType.Information);

            // The settings copy the flag values at the moment of the call, so toggles changed
            // during the await do not affect this export. If the generator throws, the finish
            // notice and the folder opening below are skipped.
            await PdfGeneratorService.GeneratePdf(new PdfGenerationSettings()
            {
                ShouldPrintFirstPage = ShouldPrintFirstPage,
                ShouldPrintCerfa = ShouldPrintCerfa,
                ShouldPrintDp1 = ShouldPrintDp1,
                ShouldPrintDp2 = ShouldPrintDp2,
                ShouldPrintDp3 = ShouldPrintDp3,
                ShouldPrintDp6 = ShouldPrintDp6,
                ShouldPrintDp7 = ShouldPrintDp7,
                ShouldPrintDp8 = ShouldPrintDp8,
                ShouldPrintDescriptiveNotice = ShouldPrintDescriptiveNotice,
                ShouldPrintSingleDocument = ShouldPrintSingleDocument,
            });

            NotificationHelper.ShowNotification(
                locale.Notification_GeneratePdf_Title_ExportPdf,
                locale.Notification_GeneratePdf_Message_ExportFinished,
                NotificationType.Information);

            // Runs only after the generator task has completed.
            OpenProjectExplorer();
        }

        #endregion


        // Open the project folder in the system explorer.
        private void OpenProjectExplorer()
        {
            // The null-conditional lets a missing current project fall through to the warning
            // branch, just like an empty folder path does.
            string? folderPath = ProjectManager.CurrentProject?.FolderPath;
            if (!string.IsNullOrEmpty(folderPath))
            {
                Logger.LogInformation("Opening Explorer at {Folder}", folderPath);

                // UseShellExecute makes the operating system shell open the folder path with its
                // default handler. Without it, Process.Start would try to run the path as an
                // executable.
                Process.Start(new ProcessStartInfo
                {
                    FileName = folderPath,
                    UseShellExecute = true
                });
            }
            else
            {
                // Nothing is opened in this case, and the export itself has already finished by
                // this point.
                Logger.LogWarning("Cannot open explorer. No home project folder defined.");
            }
        }
    }
}
