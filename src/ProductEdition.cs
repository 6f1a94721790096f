/*
 * Provides one shared RecentItemsList, created on the first GetInstance call with a
 * resource-string name and 10 passed to the base.
 */
using System;

public sealed class ProductEdition : RecentItemsList
{
    protected ProductEdition(string name) : base(name, 10)
    {
    }

    private static readonly Lazy<ProductEdition> _lazyInstance =
        new Lazy<ProductEdition>(() => new ProductEdition(ResourceStringLoader.GetString(401128510)));

    public static ProductEdition GetInstance()
    {
        return _lazyInstance.Value;
    }
}
