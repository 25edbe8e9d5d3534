/*
 * Scatters a random number of pooled items from a start point and then flies each one to a
 * destination. Each item first drifts outward in a random direction, then curves in to the target
 * while it spins. Explode resets any burst still running. OnFirstContact fires when the first item
 * of the current burst lands, and the object deactivates itself once no pooled item is still
 * active. ImageExploder turns the items into sprite images on an overlay canvas.
 */
using System;
using System.Linq;
using Core;
using DG.Tweening;
using UniRx;
using UnityEngine;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace GameCode.UI
{
    public class Exploder : MonoBehaviour
    {
        public float angle = 360f;
        public Vector2 distance;
        public Vector2Int amount;
        public Vector2 flyTime1 = new Vector2(0.2f, 0.6f);
        public Vector2 flyTime2 = new Vector2(1f, 1.2f);
        public Vector2 rotateSpeed;

        private NewGameObjectPool _pool;
        public Subject<Exploder> OnFirstContact { get; private set; }

        protected virtual void Awake()
        {
            // Capacity is the larger bound of amount, so a burst of any allowed size fits the
            // initial pool.
            _pool = new NewGameObjectPool((null), Mathf.Max(amount.x, amount.y));
        }

        private int GetAmount()
        {
            // The integer Random.Range excludes its upper bound, so amount (3, 6) yields 3, 4 or 5
            // items.
            return UnityEngine.Random.Range(amount.x, amount.y);
        }

        private float GetAngle()
        {
            return UnityEngine.Random.Range(0f, angle);
        }

        private float GetRotateSpeed()
        {
            return UnityEngine.Random.Range(rotateSpeed.x, rotateSpeed.y);
        }

        public void Explode(Vector2 fromPos, Vector2 destPos)
        {
            // Items from an earlier burst stop where they are. DOKill(false) does not run their
            // onComplete, so they never report to the new subject or hide the object.
            foreach (GameObject o in _pool.UsingItems)
            {
                o.transform.DOKill(false);
            }
            
            // A new subject is made on every call, so subscribers must subscribe after Explode to
            // hear this burst. The property is null before the first call.
            OnFirstContact = new Subject<Exploder>();
            
            _pool.RecycleAll();
            bool firstContact = false;
            int am = GetAmount();
            for (int i = 0; i < am; ++i)
            {
                var item = _pool.Spawn();
                item.transform.SetParent(transform, false);
                OnSpawnItem(item.transform);
                item.transform.position = fromPos;
                float a = Mathf.Deg2Rad * GetAngle();
                // Sin gives x and Cos gives y, so 0° points up and angles turn clockwise. With
                // angle 360 any direction is possible, and with 90 only the upper-right quarter.
                Vector2 initPos = new Vector2(Mathf.Sin(a), Mathf.Cos(a)).normalized;
                float dist = UnityEngine.Random.Range(distance.x, distance.y);
                // A relative, linear, incrementally looping 1 s rotation turns the item by
                // GetRotateSpeed degrees each second, for as long as it lives.
                var rotate = item.transform.DOLocalRotate(Quaternion.Euler(0f, 0f, GetRotateSpeed()).eulerAngles,
                        1f).SetRelative().SetLoops(-1, LoopType.Incremental)
                    .SetEase(Ease.Linear);
                Vector2 initMoveOffset = initPos * dist;
                item.transform.DOBlendableLocalMoveBy(initMoveOffset, UnityEngine.Random.Range(flyTime1.x, flyTime1.y))
                    .SetEase(Ease.OutSine);
                // The two blendable moves run together and their offsets add up: initMoveOffset
                // plus (destPos − fromPos − initMoveOffset) equals destPos − fromPos. The outward
                // drift therefore bends the path but does not change where the item ends.
                var tweener = item.transform.DOBlendableLocalMoveBy(destPos - fromPos - initMoveOffset,
                    UnityEngine.Random.Range(flyTime2.x, flyTime2.y)).SetEase(Ease.InSine);
                tweener.onComplete += () =>
                {
                    rotate.Kill(false);
                    item.transform.DOKill(false);
                    _pool.Recycle(item);
                    // firstContact is captured per Explode call, so only the earliest landing of
                    // this burst raises OnFirstContact.
                    if (!firstContact)
                    {
                        firstContact = true;
                        OnFirstContact.OnNext(this);
                    }

                    // Once the last item of the burst is recycled, the whole exploder hides.
                    if (_pool.GetActiveCount() <= 0)
                    {
                        gameObject.SetActive(false);
                    }
                };
            }
        }

        private void OnDestroy()
        {
            _pool.DestroyAll();
        }

        protected virtual void OnSpawnItem(Transform item)
        {
            
        }
    }

    /// <summary>
    /// Each item is given an Image of fixed size showing the atlas sprite named by Name ("coin"
    /// unless it is set).
    /// </summary>
    public class ImageExploder : Exploder
    {
        public string Name { get; set; } = "coin";
        public Vector2 size = new Vector2(40f, 40f);

        protected override void Awake()
        {
            base.Awake();
            var canvas = gameObject.GetOrAddComponent<Canvas>();
            canvas.renderMode = RenderMode.ScreenSpaceOverlay;
            // The overlay canvas with sorting order 10 draws the flying images over ordinary
            // screen-space canvases with lower sorting orders.
            canvas.sortingOrder = 10;
        }

        protected override void OnSpawnItem(Transform item)
        {
            var image = item.gameObject.GetOrAddComponent<Image>();
            image.rectTransform.sizeDelta = size;
            image.preserveAspect = true;
            UITool.SetImageSprite(image, AssetHelper.UIAtlas((Name)));
        }
    }
}
