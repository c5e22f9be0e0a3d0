/*
 * Runs the main window's navigation. Each page view model is injected once and kept, and
 * NavigateCommand maps a page name to one of them and assigns it to CurrentPage, whose setter
 * deactivates the old page and activates the new one. Construction shows the dashboard first and
 * starts a background update check. That check waits a few seconds and asks the update service. If
 * an update exists, it asks the user before handing over to the update orchestrator. The window
 * asks ShouldMinimizeToTray to decide what closing does.
 */
using System;
using System.Reactive;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;
using Avalonia.Threading;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels
{
    public class MainWindowViewModel : ViewModelBase
    {
        private ViewModelBase _currentPage;
        private readonly DatabaseService _dbService;
        private readonly UpdateService _updateService;
        private readonly UpdateOrchestrator _updateOrchestrator;
        private readonly EvvaTix.SaaS.Backup.Agent.UI.Services.IDialogService _dialogService;

        private readonly DashboardViewModel _dashboardVM;
        private readonly ReportsViewModel _reportsVM;
        private readonly ActiveJobsViewModel _activeJobsVM;
        private readonly PassedJobsViewModel _passedJobsVM;
        private readonly StorageExplorerViewModel _storageExplorerVM;
        private readonly DocumentSetsViewModel _documentSetsVM;
        private readonly DatabaseSetsViewModel _databaseSetsVM;
        private readonly RegistrationViewModel _registrationVM;
        private readonly SettingsViewModel _settingsVM;
        private readonly AboutViewModel _aboutVM;
        private readonly SyncStatusViewModel _syncStatusVM;

        private bool _isBackupRunning;
        public bool IsBackupRunning
        {
            get => _isBackupRunning;
            set => this.RaiseAndSetIfChanged(ref _isBackupRunning, value);
        }

        /// <summary>
        /// The stored settings, read when the title bar binds them (the device name).
        /// </summary>
        public AppSettings Settings => _dbService.GetSettings();

        /// <summary>
        /// Order matters: the old page is deactivated before the swap, and the new page is activated
        /// only after the change is raised. Pages are not disposed: the same instance is shown
        /// again on the next visit. Assigning the same page returns
        /// early, so it is not re-activated.
        /// </summary>
        public ViewModelBase CurrentPage
        {
            get => _currentPage;
            set
            {
                if (_currentPage == value) return;
                
                _currentPage?.Deactivate();
                
                this.RaiseAndSetIfChanged(ref _currentPage, value);
                
                _currentPage?.Activate();
            }
        }

        public ReactiveCommand<string, Unit> NavigateCommand { get; }

        public MainWindowViewModel(
            DatabaseService dbService,
            UpdateService updateService,
            UpdateOrchestrator updateOrchestrator,
            EvvaTix.SaaS.Backup.Agent.UI.Services.IDialogService dialogService,
            DashboardViewModel dashboardVM,
            ReportsViewModel reportsVM,
            ActiveJobsViewModel activeJobsVM,
            PassedJobsViewModel passedJobsVM,
            StorageExplorerViewModel storageExplorerVM,
            DocumentSetsViewModel documentSetsVM,
            DatabaseSetsViewModel databaseSetsVM,
            RegistrationViewModel registrationVM,
            SettingsViewModel settingsVM,
            SyncStatusViewModel syncStatusVM,
            AboutViewModel aboutVM)
        {
            _dbService = dbService;
            _updateService = updateService;
            _updateOrchestrator = updateOrchestrator;
            _dialogService = dialogService;

            _dashboardVM = dashboardVM;
            _reportsVM = reportsVM;
            _activeJobsVM = activeJobsVM;
            _passedJobsVM = passedJobsVM;
            _storageExplorerVM = storageExplorerVM;
            _documentSetsVM = documentSetsVM;
            _databaseSetsVM = databaseSetsVM;
            _registrationVM = registrationVM;
            _settingsVM = settingsVM;
            _aboutVM = aboutVM;
            _syncStatusVM = syncStatusVM;

            // Assigned through the property so that the dashboard's Activate runs. _currentPage is
            // still null here, so no page is deactivated.
            CurrentPage = _dashboardVM;

            // The command parameter is the page name string sent from the view; ExecuteNavigate
            // lists the names it recognises.
            NavigateCommand = ReactiveCommand.Create<string>(ExecuteNavigate);

            // Fire-and-forget: the constructor does not wait for the check. CheckForUpdatesAsync
            // catches its own exceptions, so a failed check never surfaces here.
            _ = StartUpdateCheckAsync();
        }

        private async Task StartUpdateCheckAsync()
        {
            // Delays the check by 3000 ms after construction, then runs it on the UI thread, where
            // the confirm dialog is shown.
            await Task.Delay(3000);
            await Dispatcher.UIThread.InvokeAsync(async () => await CheckForUpdatesAsync());
        }

        private void ExecuteNavigate(string pageName)
        {
            // An unrecognised name resolves to the current page, and the setter's equality check
            // then returns early, so nothing is deactivated or re-activated. For example,
            // "Settings" deactivates the current page and activates _settingsVM, while "Unknown"
            // changes nothing.
            CurrentPage = pageName switch
            {
                "Dashboard" => _dashboardVM,
                "Reports" => _reportsVM,
                "ActiveJobs" => _activeJobsVM,
                "PassedJobs" => _passedJobsVM,
                "StorageExplorer" => _storageExplorerVM,
                "FileSets" => _documentSetsVM,
                "DatabaseSets" => _databaseSetsVM,
                "Registration" => _registrationVM,
                "Settings" => _settingsVM,
                "SyncStatus" => _syncStatusVM,
                "About" => _aboutVM,
                _ => _currentPage
            };
        }

        public bool ShouldMinimizeToTray()
        {
            // A missing settings record counts as minimize-to-tray. Closing exits only when
            // settings exist and MinimizeToTrayOnClose is false.
            var settings = _dbService.GetSettings();
            
            if (settings == null || settings.MinimizeToTrayOnClose) 
            {
                return true;
            }

            return false;
        }

        private async Task CheckForUpdatesAsync()
        {
             try 
             {
                 // A false result from the update service ends the check without any dialog.
                 if (!await _updateService.CheckAsync()) return;

                 await Dispatcher.UIThread.InvokeAsync(async () =>
                 {
                     if (_dialogService == null)
                     {
                         System.Console.WriteLine("Dialog NULL");
                         return;
                     }

                     // The orchestrator runs only if the user confirms this dialog. Declining
                     // returns, and nothing in this view model schedules another check.
                     var confirmed = await _dialogService.ShowConfirmAsync(
                         "Yeni Güncelleme",
                         "Yeni sürüm hazır. Güncellemek ister misiniz?",
                         450, 150, false);

                     if (!confirmed) return;

                     await _updateOrchestrator.ExecuteUpdateAsync();
                 });
             }
             catch (Exception ex)
             {
                 // Any failure in the check, the dialog or the update run is written to the
                 // console and swallowed, so the window keeps running.
                 System.Console.WriteLine($"UPDATE ERROR: {ex}");
             }
        }
    }
}
