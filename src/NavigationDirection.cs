/// <summary>
/// Which way a next/previous match search moves through the visible items.
/// </summary>
public enum NavigationDirection
{
    Next,
    Previous
}
