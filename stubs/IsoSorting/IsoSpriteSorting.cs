// Stand-in for the IsoSorting asset's IsoSpriteSorting component: a group of renderers that is sorted as one by its position.
using System.Collections.Generic;
using UnityEngine;

// In the global namespace: GameCode files (RoomItem, Seat, ToyPreset, GuideNovice) name it without importing IsoSorting.
/// <summary>
/// Its renderers share one sorting order (RendererSortingOrder). While enabled it is registered with
/// IsoSpriteSortingManager, which sets that order from its position. Sorters attached to it (AttachBy) take its order.
/// </summary>
public class IsoSpriteSorting : MonoBehaviour
{
    public List<Renderer> renderersToSort = new List<Renderer>();
    /// <summary>Left out of the manager's sorting (its order is set by hand).</summary>
    public bool ignoreSort;

    [SerializeField] private int sortingOrder;
    [System.NonSerialized] private List<IsoSpriteSorting> m_Attached = new List<IsoSpriteSorting>();
    [System.NonSerialized] private IsoSpriteSorting m_AttachedTo;
    [System.NonSerialized] private Transform m_ScaleTransform;

    /// <summary>The sorting layer of its renderers (of the first one).</summary>
    public int SortingLayerId
    {
        get
        {
            foreach (var r in renderersToSort)
            {
                if (r) return r.sortingLayerID;
            }
            return 0;
        }
    }

    /// <summary>The sorting order of its renderers and of the sorters attached to it.</summary>
    public int RendererSortingOrder
    {
        get => sortingOrder;
        set
        {
            sortingOrder = value;
            foreach (var r in renderersToSort)
            {
                if (r) r.sortingOrder = value;
            }
            foreach (var attached in m_Attached)
            {
                if (attached) attached.RendererSortingOrder = value;
            }
        }
    }

    /// <summary>Attached to another sorter, whose order it follows.</summary>
    internal bool IsAttached => m_AttachedTo;

    /// <summary>The point it is sorted by.</summary>
    internal Vector3 SortingPosition => transform.position;

    private void Awake()
    {
        if (renderersToSort.Count == 0) renderersToSort.AddRange(GetComponentsInChildren<Renderer>(true));
    }

    private void OnEnable() => IsoSpriteSortingManager.RegisterSprite(this);

    private void OnDisable() => IsoSpriteSortingManager.UnregisterSprite(this);

    /// <summary>Adds the renderer to the group; it takes the group's order.</summary>
    public void AddRenderer(Renderer renderer)
    {
        if (!renderersToSort.Contains(renderer)) renderersToSort.Add(renderer);
        renderer.sortingOrder = sortingOrder;
    }

    public void AddRenderer(Renderer[] renderers)
    {
        foreach (var r in renderers) AddRenderer(r);
    }

    /// <summary>The other sorter follows this one's order until DettachFrom.</summary>
    public void AttachBy(IsoSpriteSorting other)
    {
        if (!m_Attached.Contains(other)) m_Attached.Add(other);
        other.m_AttachedTo = this;
        other.RendererSortingOrder = sortingOrder;
    }

    public void DettachFrom(IsoSpriteSorting other)
    {
        m_Attached.Remove(other);
        if (other.m_AttachedTo == this) other.m_AttachedTo = null;
    }

    /// <summary>The transform whose scale the sorter belongs to (kept; sorting uses the position only).</summary>
    public void SetScaleTransform(Transform scaleTransform) => m_ScaleTransform = scaleTransform;
}
