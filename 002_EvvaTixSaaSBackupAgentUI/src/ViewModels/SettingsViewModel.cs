namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

/// <summary>
/// The settings page; its view and behaviour are not written yet.
/// </summary>
public class SettingsViewModel : ViewModelBase
{
}
