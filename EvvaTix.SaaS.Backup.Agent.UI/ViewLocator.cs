/*
 * Resolves a view for any ViewModelBase data by swapping "ViewModel" for "View" in its full type
 * name and creating that type.
 */
using System;
using Avalonia.Controls;
using Avalonia.Controls.Templates;
using EvvaTix.SaaS.Backup.Agent.UI.ViewModels;

namespace EvvaTix.SaaS.Backup.Agent.UI;

public class ViewLocator : IDataTemplate
{

    public Control? Build(object? data)
    {
        if (data is null)
            return null;

        // Every occurrence is replaced, namespace included: X.ViewModels.MainViewModel becomes
        // X.Views.MainView.
        var name = data.GetType().FullName!.Replace("ViewModel", "View");
        var type = Type.GetType(name);

        if (type != null)
        {
            return (Control)Activator.CreateInstance(type)!;
        }
        
        return new TextBlock { Text = "Not Found: " + name };
    }

    public bool Match(object? data)
    {
        return data is ViewModelBase;
    }
}
