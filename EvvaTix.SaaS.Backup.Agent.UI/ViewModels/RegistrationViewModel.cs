/*
 * Backs the device registration form. It keeps one AppSettings record read from DatabaseService
 * and exposes its fields as bindable properties. Every setter except IsBusy, IsApiVerified and
 * StatusMessage copies its value into that shared record, and LoadSettingsToUI copies the other
 * way, from the record into the backing fields. The record is read on construction and again in
 * OnViewAppeared, and a device id is ensured each time. The public IP is fetched on construction
 * only. The record is then sent to IAgentIdentityService.RegisterAsync or saved back through
 * DatabaseService, and both commands are disabled while IsBusy is true.
 */
using Avalonia.Threading;
using EvvaTix.SaaS.Backup.Agent.Core.Abstractions;
using EvvaTix.SaaS.Backup.Agent.Core.Services;
using EvvaTix.SaaS.Backup.Agent.UI.Services;
using EvvaTix.SaaS.Backup.Shared.Models;
using ReactiveUI;
using System;
using System.Net.Http;
using System.Reactive;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels
{
    public class RegistrationViewModel : ViewModelBase
    {
        private readonly IDialogService _dialogService;
        private readonly DatabaseService _dbService;
        private readonly IAgentIdentityService _identity;

        /// <summary>
        /// Feeds the can-execute of both commands. CheckConnectivityAndFetchIpAsync and both
        /// command handlers set it to true and clear it in their finally blocks.
        /// </summary>
        private bool _isBusy;
        public bool IsBusy { get => _isBusy; set => this.RaiseAndSetIfChanged(ref _isBusy, value); }

        /// <summary>
        /// Unlike the form fields below, this setter does not write into _currentSettings.
        /// LoadSettingsToUI replaces the field with _currentSettings.IsApiVerified on every reload.
        /// </summary>
        private bool _isApiVerified;
        public bool IsApiVerified { get => _isApiVerified; set => this.RaiseAndSetIfChanged(ref _isApiVerified, value); }
        #region Properties

        private string _tenantId = string.Empty;
        /// <summary>
        /// Each form property follows the same pattern: RaiseAndSetIfChanged updates the field and
        /// notifies the view, then the value is written into _currentSettings. The write into the
        /// record happens even when the value is unchanged and no notification was raised.
        /// </summary>
        public string TenantId
        {
            get => _tenantId;
            set
            {
                this.RaiseAndSetIfChanged(ref _tenantId, value);
                if (_currentSettings != null) _currentSettings.TenantId = value;
            }
        }
        private string _tenantIdentifier = string.Empty;
        public string TenantIdentifier
        {
            get => _tenantIdentifier;
            set
            {
                this.RaiseAndSetIfChanged(ref _tenantIdentifier, value);
                if (_currentSettings != null) _currentSettings.TenantIdentifier = value;
            }
        }

        /// <summary>
        /// Guid.Empty is the "not entered" state, and IsLocalValid rejects it before anything else
        /// is checked.
        /// </summary>
        private Guid _apiKey = Guid.Empty;
        public Guid ApiKey
        {
            get => _apiKey;
            set
            {
                this.RaiseAndSetIfChanged(ref _apiKey, value);
                if (_currentSettings != null) _currentSettings.ApiKey = value;
            }
        }

        private string _deviceId = string.Empty;
        public string DeviceId
        {
            get => _deviceId;
            set
            {
                this.RaiseAndSetIfChanged(ref _deviceId, value);
                if (_currentSettings != null) _currentSettings.DeviceId = value;
            }
        }

        /// <summary>
        /// Holds either the trimmed text returned by the IP service or the literal "Bağlantı Yok"
        /// set when the check fails. ExecuteRegisterSaaSAsync compares against that same literal,
        /// so the two strings must be changed together.
        /// </summary>
        private string _deviceIpAddress = string.Empty;
        public string DeviceIpAddress
        {
            get => _deviceIpAddress;
            set
            {
                this.RaiseAndSetIfChanged(ref _deviceIpAddress, value);
                if (_currentSettings != null) _currentSettings.DeviceIpAddress = value;
            }
        }
        private string _deviceFriendlyName = string.Empty;
        public string DeviceFriendlyName
        {
            get => _deviceFriendlyName;
            set
            {
                this.RaiseAndSetIfChanged(ref _deviceFriendlyName, value);
                if (_currentSettings != null) _currentSettings.DeviceFriendlyName = value;
            }
        }

        private string _userEmail = string.Empty;
        public string UserEmail
        {
            get => _userEmail;
            set
            {
                this.RaiseAndSetIfChanged(ref _userEmail, value);
                if (_currentSettings != null) _currentSettings.UserEmail = value;
            }
        }

        private string _userPhone = string.Empty;
        public string UserPhone
        {
            get => _userPhone;
            set
            {
                this.RaiseAndSetIfChanged(ref _userPhone, value);
                if (_currentSettings != null) _currentSettings.UserPhone = value;
            }
        }

        private string _userFullName = string.Empty;
        public string UserFullName
        {
            get => _userFullName;
            set
            {
                this.RaiseAndSetIfChanged(ref _userFullName, value);
                if (_currentSettings != null) _currentSettings.UserFullName = value;
            }
        }

        /// <summary>
        /// Backs StatusMessage, which is declared further down. LoadSettingsToUI never reloads it,
        /// so a message survives a reload.
        /// </summary>
        private string _statusMessage = string.Empty;
        private string _agentToken = string.Empty;
        public string AgentToken
        {
            get => _agentToken;
            set
            {
                this.RaiseAndSetIfChanged(ref _agentToken, value);
                if (_currentSettings != null) _currentSettings.AgentToken = value;
            }
        }

        private string _appVersion = string.Empty;
        /// <summary>
        /// Maps to AppSettings.ApplicationVersion, not to a property named AppVersion.
        /// </summary>
        public string AppVersion
        {
            get => _appVersion;
            set
            {
                this.RaiseAndSetIfChanged(ref _appVersion, value);
                if (_currentSettings != null) _currentSettings.ApplicationVersion = value;
            }

            
        }



        #endregion




        #region Settings & Security Properties
        /// <summary>
        /// No range check is made on the retention and password values. Any int the view binds is
        /// copied into the record and saved as it is.
        /// </summary>
        private int _defaultFileRetentionDays;
        public int DefaultFileRetentionDays
        {
            get => _defaultFileRetentionDays;
            set
            {
                this.RaiseAndSetIfChanged(ref _defaultFileRetentionDays, value);
                if (_currentSettings != null) _currentSettings.DefaultFileRetentionDays = value;
            }
        }

        private int _defaultDatabaseRetentionDays;
        public int DefaultDatabaseRetentionDays
        {
            get => _defaultDatabaseRetentionDays;
            set
            {
                this.RaiseAndSetIfChanged(ref _defaultDatabaseRetentionDays, value);
                if (_currentSettings != null) _currentSettings.DefaultDatabaseRetentionDays = value;
            }
        }

        private bool _enforceStrongPassword;
        public bool EnforceStrongPassword
        {
            get => _enforceStrongPassword;
            set
            {
                this.RaiseAndSetIfChanged(ref _enforceStrongPassword, value);
                if (_currentSettings != null) _currentSettings.EnforceStrongPassword = value;
            }
        }

        private int _minPasswordLength;
        public int MinPasswordLength
        {
            get => _minPasswordLength;
            set
            {
                this.RaiseAndSetIfChanged(ref _minPasswordLength, value);
                if (_currentSettings != null) _currentSettings.MinPasswordLength = value;
            }
        }

        private int _passwordExpiryDays;
        public int PasswordExpiryDays
        {
            get => _passwordExpiryDays;
            set
            {
                this.RaiseAndSetIfChanged(ref _passwordExpiryDays, value);
                if (_currentSettings != null) _currentSettings.PasswordExpiryDays = value;
            }
        }

        public string StatusMessage { get => _statusMessage; set => this.RaiseAndSetIfChanged(ref _statusMessage, value); }

        #endregion

        #region Commands
        public ReactiveCommand<Unit, Unit> RegisterSaaSCommand { get; }
        public ReactiveCommand<Unit, Unit> UpdateLocalSettingsCommand { get; }
        #endregion
        /// <summary>
        /// Assigned in the constructor and again each time the view appears; never null.
        /// </summary>
        private AppSettings _currentSettings;
        /// <summary>
        /// The record must be assigned before InitializeViewModel, which reads it.
        /// InitializeViewModel runs synchronously until its HTTP await, so by the time it returns
        /// the fields are loaded, DeviceId is ensured and IsBusy is true. WhenAnyValue emits the
        /// current IsBusy when the commands subscribe, so both commands start disabled while the IP
        /// check runs.
        /// </summary>
        public RegistrationViewModel(IDialogService dialogService, DatabaseService databaseService, IAgentIdentityService identity)
        {
            _dialogService = dialogService;
            _dbService = databaseService;
            _identity = identity;

            // ⚠️ ÖNCELİKLE DEĞİŞKENLERİ DOLDUR
            _currentSettings = _dbService.GetSettings() ?? new AppSettings();

            // Sonra UI ve Identity (IP/MachineID) yüklemelerini tetikle
            InitializeViewModel();

            var canExecuteSaaS = this.WhenAnyValue(x => x.IsBusy, busy => !busy);
            var canExecuteLocal = this.WhenAnyValue(x => x.IsBusy, busy => !busy);

            RegisterSaaSCommand = ReactiveCommand.CreateFromTask(ExecuteRegisterSaaSAsync, canExecuteSaaS);
            UpdateLocalSettingsCommand = ReactiveCommand.CreateFromTask(ExecuteUpdateLocalSettingsAsync, canExecuteLocal);
        }
        /// <summary>
        /// Started from the constructor without being awaited. Only the IP fetch runs after the
        /// constructor has returned.
        /// </summary>
        private async void InitializeViewModel()
        {
            // The stored record first, so a device keeps its id and name; only a new device gets
            // an id (its name defaults to the machine name).
            LoadSettingsToUI();
            DeviceId = GetOrCreateDeviceId();
            await CheckConnectivityAndFetchIpAsync();
        }

        /// <summary>
        /// Writes the backing fields directly so the setters neither copy each value back into
        /// _currentSettings nor raise one notification per field. The notifications are raised
        /// together at the end. StatusMessage is not reloaded here.
        /// </summary>
        private void LoadSettingsToUI()
        {
            _tenantId = _currentSettings.TenantId;
            _tenantIdentifier = _currentSettings.TenantIdentifier;
            _apiKey = _currentSettings.ApiKey;
            _deviceId = _currentSettings.DeviceId;
            _deviceIpAddress = _currentSettings.DeviceIpAddress;
            _deviceFriendlyName = _currentSettings.DeviceFriendlyName;
            _userFullName = _currentSettings.UserFullName;
            _userEmail = _currentSettings.UserEmail;
            _userPhone = _currentSettings.UserPhone;
            _agentToken = _currentSettings.AgentToken;
            _appVersion = _currentSettings.ApplicationVersion;
            _isApiVerified = _currentSettings.IsApiVerified;

            _defaultFileRetentionDays = _currentSettings.DefaultFileRetentionDays;
            _defaultDatabaseRetentionDays = _currentSettings.DefaultDatabaseRetentionDays;
            _minPasswordLength = _currentSettings.MinPasswordLength;
            _enforceStrongPassword = _currentSettings.EnforceStrongPassword;
            _passwordExpiryDays = _currentSettings.PasswordExpiryDays;
            NotifyAllProperties();
            // ReactiveUI drops a null property name, so TenantId, DeviceId and DeviceIpAddress,
            // which NotifyAllProperties does not list, are raised here one by one.
            this.RaisePropertyChanged(nameof(TenantId));
            this.RaisePropertyChanged(nameof(DeviceId));
            this.RaisePropertyChanged(nameof(DeviceIpAddress));
        }

        /// <summary>
        /// Checks run in a fixed order: key, device name, full name, email, phone. The first
        /// failure writes its own StatusMessage and returns false, so only one problem is reported
        /// at a time. Both regexes are built on every call.
        /// </summary>
        private bool IsLocalValid()
        {
            var emailRegex = new Regex(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
            // Example: "5321234567" matches, while "05321234567" fails because it has 11 digits
            // and starts with 0.
            var phoneRegex = new Regex(@"^5[0-9]{9}$"); // 5 ile başlamalı, 10 hane

            // Spaces, hyphens and parentheses are stripped, so "(532) 123-45-67" becomes
            // "5321234567". A null UserPhone gives a null cleanPhone, which the IsNullOrWhiteSpace
            // check below rejects.
            string cleanPhone = UserPhone?.Replace(" ", "").Replace("-", "").Replace("(", "").Replace(")", "");

            if (ApiKey == Guid.Empty)
            {
                StatusMessage = "⚠️ Bulut Servis anahtarını girmelisiniz !";
                return false;
            }
            if (string.IsNullOrWhiteSpace(DeviceFriendlyName))
            { StatusMessage = "⚠️ Cihaz adı gerekli!"; return false; }

            if (string.IsNullOrWhiteSpace(UserFullName))
            { StatusMessage = "⚠️ kullanıcının adı ve soyadını giriniz!"; return false; }

            if (string.IsNullOrWhiteSpace(UserEmail) || !emailRegex.IsMatch(UserEmail))
            { StatusMessage = "⚠️ Geçerli bir e-posta giriniz!"; return false; }

            if (string.IsNullOrWhiteSpace(cleanPhone) ||
               !phoneRegex.IsMatch(cleanPhone))
            {
                StatusMessage = "⚠️ Telefon numarasını başında 0 olmadan 10 hane giriniz (5xx...)"; return false;
            }

            return true;
        }
        public void OnViewAppeared()
        {
            // Formu her açtığında en son durumu çek
            var settings = _dbService.GetSettings();
            // When the database returns null, the form keeps its current values and its current
            // record object.
            if (settings != null)
            {
                // The Settings page stores the address, key and verification while this form is
                // away, so the form takes the stored record again; only the IP address that the
                // connectivity check fetched is kept.
                var ip = DeviceIpAddress;
                _currentSettings = settings;
                LoadSettingsToUI();
                // Runs after LoadSettingsToUI so it sees the stored id. An empty stored id is
                // replaced by a new one, and the setter writes it into the new record.
                DeviceId = GetOrCreateDeviceId();
                // The setter also writes the kept address into the newly loaded record.
                DeviceIpAddress = ip;
            }
        }
        private string GetOrCreateDeviceId()
        {
           

            // Reads the DeviceId property, so it must run after the fields are loaded. Format "N"
            // gives 32 hex digits with no hyphens, and ToUpper makes the letters A–F upper case.
            return string.IsNullOrEmpty(DeviceId) ? Guid.NewGuid().ToString("N").ToUpper() : DeviceId;
        }

        private async Task CheckConnectivityAndFetchIpAsync()
        {
            IsBusy = true;
            StatusMessage = "🌐 İnternet bağlantısı kontrol ediliyor...";

            try
            {
                // The 5-second timeout bounds how long IsBusy keeps the commands disabled. The
                // service returns the public IP as plain text, which is trimmed before use.
                // CHRONO_PUBLIC_IP_URL replaces the service's address (e.g. with a local stand-in).
                using var client = new HttpClient { Timeout = TimeSpan.FromSeconds(5) };
                // The environment variable is read on every call; when it is unset, the ipify
                // address is used.
                var ip = await client.GetStringAsync(Environment.GetEnvironmentVariable("CHRONO_PUBLIC_IP_URL") ?? "https://api.ipify.org");

                DeviceIpAddress = ip.Trim();
                StatusMessage = "✅ Bağlantı başarılı.";
            }
            catch (Exception) // DnsNotResolved, HttpRequestException vb.
            {
                // Any exception, including the timeout, lands here and writes the sentinel text
                // that ExecuteRegisterSaaSAsync checks for.
                DeviceIpAddress = "Bağlantı Yok";
                StatusMessage = "❌ İnternet bağlantısı bulunamadı! Kayıt yapılamaz.";
                IsApiVerified = false; // Onayı iptal et
            }
            finally
            {
                IsBusy = false;
            }
        }
        private async Task ExecuteRegisterSaaSAsync()
        {
            // This guard runs before validation and before IsBusy is set. With no address, or with
            // the failure sentinel, the command ends immediately with only a status message.
            if (DeviceIpAddress == "Bağlantı Yok" || string.IsNullOrEmpty(DeviceIpAddress))
            {
                StatusMessage = "❌ Hata: İnternet bağlantısı olmadan kayıt yapılamaz!";
                return;
            }
            // IsLocalValid has already written the reason for the failure to StatusMessage.
            if (!IsLocalValid()) return;

            IsBusy = true;
            StatusMessage = "🌐 SaaS kaydı yapılıyor, lütfen bekleyin...";

            try
            {
                // 1. Arayüzdeki verileri modele yansıt
                SyncViewModelToSettings();

                // 2. Backend'e kayıt isteği gönder
                var (success, token, error) = await _identity.RegisterAsync(_currentSettings);

                if (success)
                {
                    // Başarıyla kayıt olundu ve Token alındı
                    AgentToken = token;
                    IsApiVerified = true;
                    // Reloads every backing field from the record, including IsApiVerified, which
                    // is taken from the record's own flag.
                    LoadSettingsToUI();
                    StatusMessage = "✅ Cihaz başarıyla buluta kaydedildi!";
                }
                else
                {
                    // Backend'den "Yetkisiz" veya "Hata" döndü
                    StatusMessage = $"⚠️ {error}";

                    // The dialog text repeats the error and adds the local time in HH:mm:ss
                    // format.
                    var message = new StringBuilder();
                    message.AppendLine("❌ Kayıt İşlemi Tamamlanamadı");
                    message.AppendLine("--------------------------------");
                    message.AppendLine($"• Hata: {error}");
                    message.AppendLine($"• Zaman: {DateTime.Now:HH:mm:ss}");
                    message.AppendLine("");
                    message.AppendLine("Lütfen internet bağlantınızı kontrol edip tekrar deneyin.");

                    // Hatayı haber penceresiyle göster
                    await _dialogService.ShowInfoAsync("Kayıt İşlemi", message.ToString(), 450, 200);
                }
            }
            catch (Exception ex)
            {
                StatusMessage = $"❌ Beklenmedik Hata: {ex.Message}";
                // Both the status line and the error dialog show only the exception message.
                await _dialogService.ShowErrorAsync("Kayıt İşlemi", ex.Message, 450, 150);
            }
            finally { LoadSettingsToUI(); Dispatcher.UIThread.Post(() => { IsBusy = false; }); }
        }
             

        private async Task ExecuteUpdateLocalSettingsAsync()
        {
            IsBusy = true;
            StatusMessage = "💾 Yerel ayarlar güncelleniyor...";

            try
            {
                SyncViewModelToSettings();
                // Writes the in-memory record to the database. The connectivity result and any
                // token are part of that record, so they are saved too.
                _dbService.SaveSettings(_currentSettings);
                StatusMessage = "✅ Ayarlar (Retention vb.) başarıyla mühürlendi.";
                // The delay keeps IsBusy true for 800 ms, so both commands stay disabled briefly
                // after a save. The success message remains shown afterwards.
                await Task.Delay(800);
            }
            catch (Exception ex)
            {
                // A failed save leaves the in-memory record as it was after
                // SyncViewModelToSettings; nothing is rolled back.
                StatusMessage = $"❌ Güncelleme Hatası: {ex.Message}";
            }
            finally
            {
                IsBusy = false;
                // Reloads from the in-memory record, not from the database.
                LoadSettingsToUI();
            }
        }

        private void SyncViewModelToSettings()
        {
            // If there is no record, nothing is copied and the caller goes on with whatever
            // _currentSettings holds.
            if (_currentSettings == null) return;
            _currentSettings.TenantId = TenantId;
            _currentSettings.TenantIdentifier = TenantIdentifier;
            _currentSettings.ApiKey = ApiKey;
            _currentSettings.DeviceFriendlyName = DeviceFriendlyName;
            _currentSettings.UserFullName = UserFullName;
            _currentSettings.UserEmail = UserEmail;
            _currentSettings.UserPhone = UserPhone;
            _currentSettings.DefaultFileRetentionDays = DefaultFileRetentionDays;
            _currentSettings.DefaultDatabaseRetentionDays = DefaultDatabaseRetentionDays;
            _currentSettings.PasswordExpiryDays = PasswordExpiryDays;
            _currentSettings.MinPasswordLength = MinPasswordLength;
            _currentSettings.EnforceStrongPassword = EnforceStrongPassword;
            _currentSettings.ApplicationVersion = AppVersion;
        }
        /// <summary>
        /// Raises one notification per listed property after LoadSettingsToUI has written the
        /// fields directly. IsBusy and StatusMessage are not in the list because a reload never
        /// changes them.
        /// </summary>
        private void NotifyAllProperties()
        {
            this.RaisePropertyChanged(nameof(TenantIdentifier));
            this.RaisePropertyChanged(nameof(ApiKey));
            this.RaisePropertyChanged(nameof(DeviceFriendlyName));
            this.RaisePropertyChanged(nameof(UserFullName));
            this.RaisePropertyChanged(nameof(UserEmail));
            this.RaisePropertyChanged(nameof(UserPhone));
            this.RaisePropertyChanged(nameof(MinPasswordLength));
            this.RaisePropertyChanged(nameof(DefaultFileRetentionDays));
            this.RaisePropertyChanged(nameof(DefaultDatabaseRetentionDays));
            this.RaisePropertyChanged(nameof(EnforceStrongPassword));
            this.RaisePropertyChanged(nameof(PasswordExpiryDays));
            this.RaisePropertyChanged(nameof(IsApiVerified));
            this.RaisePropertyChanged(nameof(AgentToken));
            this.RaisePropertyChanged(nameof(AppVersion));
        }
    }
}
