/*
 * Turns pointer events into per-frame flags read by MiniGameCore: a click with its world position,
 * a drag step with its screen delta, or a drag release. Event callbacks set the flags and
 * LateUpdate clears them, so readers see each one only during the frame it happened. Horizontal
 * movement since the press must exceed minDragX before a drag counts, and a click that follows
 * such a drag is ignored.
 */
using Core;
using UnityEngine;
using UnityEngine.EventSystems;

namespace MiniGame
{
	public class MiniGameInputController : Singleton < MiniGameInputController > , IPointerClickHandler , IPointerDownHandler , IPointerUpHandler , IDragHandler , IBeginDragHandler , IEndDragHandler
	{
		[ SerializeField ]
		private float minDragX = .05f;

		public bool    IsClicked         { get; private set; }
		public bool    IsDragReleased    { get; private set; }
		public bool    IsDragging        { get; private set; }
		public Vector2 DeltaPos          { get; private set; }
		public Vector2 ClickWorldPos     { get; private set; }
		public float   Scale  {  private get;  set; }
		public Vector2 Offset   { private get;  set; }
		public Vector2 ScreenSize   { private get;  set; }
		public Vector2 WorldSize   { private get;  set; }

		private float _dragX;

		protected override void OnAwake ( ) { }

		public void OnPointerClick ( PointerEventData eventData )
		{
			if ( _dragX > minDragX ) return;
			IsClicked = true;
			// Removes the render area's scale and offset, normalizes by ScreenSize, then scales by
			// WorldSize and centers on 0. In a 5.625 by 10 world, the normalized point (0.5, 0.5)
			// maps to (0, 0) and (1, 1) maps to (2.8125, 5).
			Vector2 pos  = ( eventData.position / Scale - Offset ) / ScreenSize;
			Vector2 wpos = WorldSize * pos;
			ClickWorldPos = wpos - WorldSize * .5f;
		}

		public void OnPointerDown ( PointerEventData eventData ) { _dragX = 0; }

		public void OnPointerUp ( PointerEventData eventData ) { }

		public void OnDrag ( PointerEventData eventData )
		{
			// Absolute deltas are summed, so moving back and forth still counts toward the drag
			// threshold.
			_dragX += Mathf.Abs ( eventData.delta.x );
			if ( _dragX > minDragX )
			{
				DeltaPos   = eventData.delta;
				IsDragging = true;
			}
		}

		public void OnBeginDrag ( PointerEventData eventData )
		{
			_dragX = 0;
		}

		public void OnEndDrag ( PointerEventData eventData )
		{
			if ( _dragX > minDragX )
			{
				IsDragging     = false;
				IsDragReleased = true;
			}
		}

		private void LateUpdate ( )
		{
			IsClicked      = false;
			IsDragging     = false;
			IsDragReleased = false;
			DeltaPos       = Vector2.zero;
		}
	}
}
