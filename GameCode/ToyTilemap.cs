/*
 * Groups tilemaps, each tied to a room id, and shows them with a pulsing transparency. On Awake
 * the component caches its Grid, registers itself with ToySystem and disables every child
 * TilemapRenderer; OnDestroy unregisters it. Show(true) activates only entries whose room id is 0
 * or whose room is unlocked in HotelData, and each newly activated tilemap starts an endless fade.
 * Show(false) deactivates every entry and kills its tweens, and the whole object's active state
 * then follows the flag.
 */
using Config;
using GameCode.Data;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Tilemaps;

namespace GameCode
{
    public class ToyTilemap: MonoBehaviour
    {
        [Serializable]
        public class Data
        {
            public int roomId;
            public RoomType roomType;
            public TerrainType terrainType;
            public Tilemap tilemap;

            /// <summary>
            /// Room id 0 is always visible; an id with no room data is hidden.
            /// </summary>
            public bool Visible
            {
                get
                {
                    if (roomId == 0)
                    {
                        return true;
                    }
                    var roomData = HotelData.Data.FindRoomData(roomId);
                    if (roomData == null)
                    {
                        return false;
                    }
                    return roomData.unlocked;
                }
            }

            public void Show(bool show)
            {
                // Skipping an unchanged state keeps a second fade tween from being stacked on an
                // already active map.
                if (tilemap.gameObject.activeSelf == show)
                {
                    return;
                }
                tilemap.gameObject.SetActive(show);
                if (show)
                {
                    FadeTween();
                }
                else
                {
                    tilemap.DOKill(false);
                }
            }
            
            void FadeTween()
            {
                var startColor = tilemap.color;
                // Resets alpha to 0.2 so every fade starts from the same point.
                startColor.a = startAlpha;
                tilemap.color = startColor;

                var tweener = DoFade(tilemap, endAlpha, fadeDuration);
                // A loop count of -1 repeats forever, going 0.2 to 0.6 and back, 1.5 seconds each
                // way.
                tweener.SetLoops(-1, LoopType.Yoyo);
            }
            
            public static TweenerCore<Color, Color, ColorOptions> DoFade(Tilemap sr, float endValue, float duration)
            {
                var t = DOTween.ToAlpha(() => sr.color, x => sr.color = x, endValue, duration);
                // Targeting the tilemap lets tilemap.DOKill in Show find and stop this tween.
                t.SetTarget(sr);
                return t;
            }
        }
        
        public static float startAlpha = 0.2f; // 初始alpha值
        public static float endAlpha = 0.6f;
        public static float fadeDuration = 1.5f; // 渐变时间为1.5秒

        public List<Data> maps;
        [NonSerialized]
        public Grid grid;

        void Awake()
        {
            grid = GetComponent<Grid>();
            ToySystem.Instance.RegisterTilemap(this);
            foreach (var renderer in GetComponentsInChildren<TilemapRenderer>())
            {
                renderer.enabled = false;
            }
        }

        void OnDestroy()
        {
            ToySystem.Instance?.UnRegisterTilemap(this);
        }
        
        void Start()
        {
            Show(false);
        }
        
        public void Show(bool show)
        {
            if (show)
            {
                foreach (var map in maps)
                {
                    // Hidden maps are skipped, so they stay in whatever state they already had.
                    if (map.Visible) 
                        map.Show(true);
                }
            }
            else
            {
                foreach (var map in maps)
                {
                    map.Show(false);
                }
            }
            gameObject.SetActive(show);
        }
    }
}
