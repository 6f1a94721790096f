/// <summary>
/// Single-method contract for asking an object to refresh itself.
/// </summary>
internal interface ICollectionRefresh
{
    void Refresh();
}
