/// <summary>
/// Raised by LogbookData.Selected when an item's selection changes.
/// </summary>
public delegate void SelectedChangedDelegate(bool selected);
