/*
 * Exposes one shared instance of this RecentItemsList subclass, built lazily and thread-safely on
 * the first GetInstance call.
 */
using System;
using System.Text;

public sealed class SingletonValue : RecentItemsList
{
    protected SingletonValue(string name) : base(name, 10)
    {
    }

    static readonly Lazy<SingletonValue> _lazy = new Lazy<SingletonValue>(() => new SingletonValue(ResourceStringLoader.GetString(401122080)));
    public static SingletonValue GetInstance()
    {
        return _lazy.Value;
    }
}
