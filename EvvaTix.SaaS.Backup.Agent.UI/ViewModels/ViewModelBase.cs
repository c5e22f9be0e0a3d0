using ReactiveUI;
using System;

namespace EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

/// <summary>
/// Tüm ViewModel'lar için temel sınıf.
/// View lifecycle ile senkron çalışan profesyonel yapı.
/// </summary>
public class ViewModelBase : ReactiveObject, IDisposable
{
    /// <summary>
    /// View ekrana geldiğinde çağrılır.
    /// Polling, timer, event subscribe başlatmak için kullan.
    /// </summary>
    public virtual void Activate()
    {
    }

    /// <summary>
    /// View ekrandan gidince çağrılır.
    /// Polling, timer, event subscribe durdurmak için kullan.
    /// </summary>
    public virtual void Deactivate()
    {
    }

    /// <summary>
    /// ViewModel tamamen kapatılırken çağrılır.
    /// Memory leak aboneliklerini kapatmak için kullan.
    /// </summary>
    public virtual void Dispose()
    {
    }
}
