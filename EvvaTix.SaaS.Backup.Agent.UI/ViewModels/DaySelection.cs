/*
 * Holds one weekday's name and checked state for the weekly schedule, notifying bindings and an
 * optional callback.
 */
using System;
using ReactiveUI;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

/// <summary>
/// Haftalik yedeklerde gun secimi icin kullanilir.
/// </summary>
public class DaySelection : ViewModelBase
{
    private bool _isSelected;

    public string DayName { get; set; } = "";

    public Action? OnChanged { get; set; }

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            this.RaiseAndSetIfChanged(ref _isSelected, value);
            // The callback runs on every assignment, even when the value is unchanged, because it
            // sits outside the change check.
            OnChanged?.Invoke();
        }
    }
}
