/*
 * Serializable settings for a room item's level variants. Each level lists object settings, and
 * each has a placer that stores a position either relative to the owning RoomItem or in world
 * space, plus optional preset overrides. ItemLevelSetting.Init must run before a placer converts
 * positions, because it assigns the Item whose transform the conversion uses.
 */
using System;
using GameCode.AI;
using GameCode.AI.Tasks;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace GameCode
{
    [Serializable]
    public class RoomItemPlacer
    {
        public bool local = true;
        public Vector3 position;
        public bool mirror;
        public bool useDir;
        public Direction.Type dir;

        public RoomItem Item { get; set; }

        /// <summary>
        /// When local, position is already local; otherwise it is converted through the item
        /// transform. Either way the Vector2 result drops z.
        /// </summary>
        public Vector2 LocalPosition => local ? position : Item.transform.InverseTransformPoint(position);

        public Vector2 Position => local ? Item.transform.TransformPoint(position) : position;

        public bool fullAssetPath; //使用全路径资源
    }

    public class RoomItemState
    {
        public TableState tableState;
        /// <summary>
        /// payload is untyped, so readers must know what was stored.
        /// </summary>
        public object payload;
    }

    [Serializable]
    public class ItemLevelSetting
    {
        public int level;
        public ItemObjectSetting[] objects;

        public RoomItemPreset presetOverride;
        public PresetOverrideInfo presetOverrideInfo;

        public float focusSizeOverride;

        /// <summary>
        /// This is safe even on an empty array, because Objects always yields at least one element.
        /// </summary>
        public ItemObjectSetting DefaultObject => Objects[0];

        //至少有一个object，用于默认设置
        public ItemObjectSetting[] Objects
        {
            get
            {
                // In play mode the fallback is stored, so later calls return the same instance.
                // Outside play mode a new array is returned on each call and the serialized field
                // is left unchanged.
                if (objects == null || objects.Length == 0)
                {
                    var os = new[] { new ItemObjectSetting() };
                    if (Application.isPlaying)
                        objects = os;
                    else
                    {
                        return os;
                    }
                }

                return objects;
            }
        }

        public void Init(RoomItem item)
        {
            foreach (var o in Objects)
            {
                o.placer.Item = item;
            }
        }
    }

    [Serializable]
    public class ItemObjectSetting
    {
        public GameObject Current { get; set; }

        public RoomItemPlacer placer = new RoomItemPlacer();

        public RoomItem.IsoSortingInfo iso = new RoomItem.IsoSortingInfo();
    }

    [Serializable]
    public class PresetOverrideInfo
    {
        public RoomItemPreset preset;

        public bool overrideAllByOne = true;

        public bool overrideDir = true;
        public bool overrideEnter = true;
        public bool overridePlace = true;
    }
}
