namespace Core
{
    /// <summary>
    /// TKey is covariant, so a key can be read through a base key type.
    /// </summary>
    public interface IDictListEntry<out TKey>
	{
		TKey DictKey { get; }
	}
}
