namespace Core
{
    /// <summary>
    /// TKey is covariant, so a key can be read through a base key type.
    /// </summary>
    public interface IDictListEntry<out TKey>
	{
		TKey DictKey { get; }
	}

    /// <summary>
    /// An entry keyed by int, the key that DictList&lt;TValue&gt; uses.
    /// </summary>
    public interface IDictListEntry : IDictListEntry<int>
    {
    }
}
