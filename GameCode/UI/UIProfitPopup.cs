/*
 * Shows a room's profit or loss notice that slides and fades, stacking under earlier ones. Awake
 * groups the lifetime, position and alpha controllers under one actor. OnEnable places the popup,
 * takes the slot after the newest popup, and registers the actor with the engine, while OnDisable
 * unregisters it. UpdateStatus sets the icon, the Gain or Loss state and the localized text, then
 * marks this popup as the newest.
 */
using Config;
using Core;
using UnityEngine;
using UnityEngine.Localization;
using UnityEngine.UI;

namespace GameCode.UI
{
	public class UIProfitPopup : MonoBehaviour
	{
		public float delay = 0.2f;

		public float endPos = -400f;

		public float space = 1f;

		public Text message;

		public Image icon;

		public LocalizedString gainString;

		public LocalizedString lossString;

		public AnchoredPositionController ap;

		public CanvasGroupAlphaController cga;

		private UIStateHelper _helper;

		private RectTransform _rectTransform;

		public GameObjectActiveController lifeTime;

		private int _index;

		private static UIProfitPopup _last;

		private IActorMaster _actor;

		private void Awake()
		{
			_helper = GetComponent<UIStateHelper>();
			_rectTransform = GetComponent<RectTransform>();
			_actor = new ActorMaster();
			_actor.AddController(lifeTime);
			_actor.AddController(ap);
			_actor.AddController(cga);
		}

		private void OnEnable()
		{
			Vector3 zero = Vector3.zero;
			zero.y += _rectTransform.rect.height / 2f;
			_rectTransform.anchoredPosition = zero;
			lifeTime.GameObject = base.gameObject;
			if ((bool)_last)
			{
				_index = _last._index + 1;
			}
			else
			{
				_index = 0;
			}
			// Each slot adds one popup height plus space: endPos -400, height 100, space 1 and
			// index 2 give a target of -400 + 2 * 101 = -198.
			ap.pos = new Vector2(0f, endPos + (float)_index * (space + _rectTransform.rect.height));
			ClassSingleton<ActorEngine>.instance.RegisterActor(_actor);
		}

		private void OnDisable()
		{
			ClassSingleton<ActorEngine>.instance.UnRegisterActor(_actor);
			if (_last == this)
			{
				_last = null;
			}
		}

		public void UpdateStatus(RoomType roomType, float value)
		{
			UITool.SetRoomIconImage(icon, roomType);
			if (value >= 0f)
			{
				_helper.SetState("Gain");
				UITool.SetLocalizedString(message, gainString, (string t) => string.Format(t, UITool.ToCurrencyString(value), ConfigRoom.FindOfType(roomType).name));
			}
			else
			{
				_helper.SetState("Loss");
				UITool.SetLocalizedString(message, lossString, (string t) => string.Format(t, UITool.ToCurrencyString(value), ConfigRoom.FindOfType(roomType).name));
			}
			_last = this;
		}
	}
}
