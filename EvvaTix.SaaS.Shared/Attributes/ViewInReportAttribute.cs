namespace EvvaTix.SaaS.Shared.Attributes;

/// <summary>
/// Marks a DTO member as a report column with its caption, width, default sort and position.
/// </summary>
public class ViewInReportAttribute : Attribute
{
    public ViewInReportAttribute(string displayName, int columnWidth = 0, bool isDefaultSort = false, int order = 0)
    {
        DisplayName = displayName;
        ColumnWidth = columnWidth;
        IsDefaultSort = isDefaultSort;
        Order = order;
    }

    public string DisplayName { get; set; }
    public int ColumnWidth { get; }
    public bool IsDefaultSort { get; }
    public int Order { get; set; }
    public bool IsVisible { get; set; } = true;
}
