// Stand-in for the IsoSorting asset's IsoSpriteSortingManager: each update it orders the registered sorters by position, lower y in front.
using System.Collections.Generic;
using System.Linq;
using Core;
using IsoSorting;

/// <summary>
/// Sorters register while enabled (RegisterSprite/UnregisterSprite work before the manager exists). OnUpdate gives the
/// registered sorters that are neither ignored nor attached to another one a sorting order per sorting layer: 0 for the
/// highest y, counting up as y goes down, so a lower sorter is drawn in front. In the global namespace, as IsoSpriteSorting.
/// </summary>
public class IsoSpriteSortingManager : ClassSingleton<IsoSpriteSortingManager>, IGameLooper
{
    private static readonly List<IsoSpriteSorting> s_Sprites = new List<IsoSpriteSorting>();

    public bool IsUpdate => true;

    public bool IsFixedUpdate => false;

    public bool IsLateUpdate => false;

    public static void RegisterSprite(IsoSpriteSorting sprite)
    {
        if (!s_Sprites.Contains(sprite)) s_Sprites.Add(sprite);
    }

    public static void UnregisterSprite(IsoSpriteSorting sprite) => s_Sprites.Remove(sprite);

    public void OnUpdate(float deltaTime)
    {
        s_Sprites.RemoveAll(s => !s);
        var sorted = s_Sprites.Where(s => !s.ignoreSort && !s.IsAttached).OrderBy(s => s, IsoSortingComparer.Instance);
        var nextOrder = new Dictionary<int, int>();
        foreach (var sprite in sorted)
        {
            var layer = sprite.SortingLayerId;
            nextOrder.TryGetValue(layer, out var order);
            nextOrder[layer] = order + 1;
            sprite.RendererSortingOrder = order;
        }
    }

    public void OnFixedUpdate(float deltaTime)
    {
    }

    public void OnLateUpdate(float deltaTime)
    {
    }
}

namespace IsoSorting
{
    /// <summary>The drawing order of two sorters: the higher one (greater y) first, so it is drawn behind.</summary>
    public sealed class IsoSortingComparer : IComparer<IsoSpriteSorting>
    {
        public static readonly IsoSortingComparer Instance = new IsoSortingComparer();

        public int Compare(IsoSpriteSorting a, IsoSpriteSorting b) => b.SortingPosition.y.CompareTo(a.SortingPosition.y);
    }
}
