/*
 * Models a node of the storage explorer tree for data binding. Folders hold child nodes in an
 * observable collection, and file nodes point to their FileEntry and a version id.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace EvvaTix.SaaS.Backup.Shared.Models;

/// <summary>A file or folder in the storage explorer tree; selection changes are announced.</summary>
public class StorageNode : INotifyPropertyChanged
{
    private bool _isSelected;

    public event PropertyChangedEventHandler? PropertyChanged;

    public string Name { get; set; } = string.Empty;
    public string FullPath { get; set; } = string.Empty;
    public FileEntry? File { get; set; }
    public Guid VersionId { get; set; }
    public long Size { get; set; }
    public bool IsFolder { get; set; }
    public bool HasChildren { get; set; }
    public ObservableCollection<StorageNode> Children { get; set; } = new();
    public string FormattedSize => SizeText.Format(Size);

    public bool IsSelected
    {
        get => _isSelected;
        set
        {
            // Equal values return early, so setting the same selection again raises no event; no
            // other property raises PropertyChanged.
            if (_isSelected == value) return;
            _isSelected = value;
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(IsSelected)));
        }
    }
}
