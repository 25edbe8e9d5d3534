/*
 * Drives named visual states for a UI element. SetState resolves the requested name against the
 * states list, falling back to fallback. It then passes the resolved name to every Changes group
 * and to every IStateChanger on this GameObject. Each group applies, for each enabled kind of
 * change, the entries whose name matches case-insensitively. Each StateChange subclass handles one
 * kind: activation, colour, sprite, position, enabled flag, another helper's state, or
 * RectTransform size and position.
 */
using System;
using System.Collections.Generic;
using Core;
using UnityEngine;
using UnityEngine.UI;

namespace GameCode.UI
{
	public class UIStateHelper : MonoBehaviour
	{
		[Serializable]
		public class UnityEventString : UnityEngine.Events.UnityEvent<string>
		{
		}

		[Serializable]
		public class Target
		{
			public GameObject gameObject;

			public MonoBehaviour component;
		}

		[Serializable]
		public class Changes
		{
			/// <summary>
			/// When false, Change skips its lists and the not-found error, but OnChange still
			/// invokes onChange when changeEvent is set.
			/// </summary>
			public bool active = true;

			public Target[] targets;

			public GameObject gameObject;

			public MonoBehaviour component;

			public bool changeActive;

			public bool changeColor;

			public bool changeEvent;

			public UnityEventString onChange;

			public bool changeSprite;

			public bool changePosition;

			public bool changeEnabled;

			public bool changeState;

			public bool changeRectTransform;

			public List<StateChangeBool> activations = new List<StateChangeBool>();

			public List<StateChangeColor> colors = new List<StateChangeColor>();

			public List<StateChangeSprite> sprites = new List<StateChangeSprite>();

			public List<StateChangePosition> positions = new List<StateChangePosition>();

			public List<StateChangeEnabled> enables = new List<StateChangeEnabled>();

			public List<StateChangeOtherState> states = new List<StateChangeOtherState>();

			public List<StateChangeRectTransformState> rectTransforms = new List<StateChangeRectTransformState>();

			/// <summary>
			/// Every matching entry applies, not only the first, to each target's object and
			/// component and then to this group's own gameObject and component, skipping unset
			/// ones.
			/// </summary>
			public void Change<T>(IList<T> changes, string state) where T : StateChange
			{
				if (!active)
				{
					return;
				}
				bool flag = false;
				foreach (T change in changes)
				{
					if (!change.name.Equals(state, StringComparison.OrdinalIgnoreCase))
					{
						continue;
					}
					foreach (Target target in targets)
					{
						if ((bool)target.gameObject)
						{
							change.Change(target.gameObject);
						}
						if ((bool)target.component)
						{
							change.Change(target.component);
						}
					}
					if ((bool)gameObject)
					{
						change.Change(gameObject);
					}
					if ((bool)component)
					{
						change.Change(component);
					}
					flag = true;
				}
				if (!flag)
				{
					Dbg.ErrorT(this, $"状态未找到: {gameObject},{state}");
				}
			}

			/// <summary>
			/// Kinds run in a fixed order, with the event between sprites and positions; each flag
			/// gates its list, and a set flag whose list has no entry for the state logs the
			/// not-found error.
			/// </summary>
			public void OnChange(string state)
			{
				if (changeActive)
				{
					Change(activations, state);
				}
				if (changeColor)
				{
					Change(colors, state);
				}
				if (changeSprite)
				{
					Change(sprites, state);
				}
				if (changeEvent)
				{
					onChange?.Invoke(state);
				}
				if (changePosition)
				{
					Change(positions, state);
				}
				if (changeEnabled)
				{
					Change(enables, state);
				}
				if (changeState)
				{
					Change(states, state);
				}
				if (changeRectTransform)
				{
					Change(rectTransforms, state);
				}
			}
		}

		/// <summary>
		/// A setting for one state name; a Change form that a subclass does not override does
		/// nothing for that kind of target.
		/// </summary>
		[Serializable]
		public abstract class StateChange
		{
			public string name;

			public virtual void Change(GameObject gameObject)
			{
			}

			public virtual void Change(MonoBehaviour component)
			{
			}
		}

		[Serializable]
		public class StateChangeBool : StateChange
		{
			public bool value;

			public override void Change(GameObject gameObject)
			{
				gameObject.SetActive(value);
			}
		}

		[Serializable]
		public class StateChangeOtherState : StateChange
		{
			public string value;

			/// <summary>
			/// The component is cast to UIStateHelper, so this entry cascades a state only when its
			/// component is a helper; any other component throws InvalidCastException.
			/// </summary>
			public override void Change(MonoBehaviour component)
			{
				((UIStateHelper)component).SetState(value);
			}
		}

		[Serializable]
		public class StateChangeRectTransformState : StateChange
		{
			public bool changeSize;

			public Vector2 size;

			public bool changeAnchoredPosition;

			public Vector2 anchoredPosition;

			public override void Change(GameObject gameObject)
			{
				RectTransform component = gameObject.GetComponent<RectTransform>();
				if (changeSize)
				{
					component.sizeDelta = size;
				}
				if (changeAnchoredPosition)
				{
					component.anchoredPosition = anchoredPosition;
				}
			}
		}

		[Serializable]
		public class StateChangeEnabled : StateChange
		{
			public bool value;

			public override void Change(GameObject gameObject)
			{
			}

			/// <summary>
			/// Only the component form acts, because the GameObject form is empty, so this entry
			/// needs a component set.
			/// </summary>
			public override void Change(MonoBehaviour component)
			{
				((Behaviour)component).enabled = value;
			}
		}

		[Serializable]
		public class StateChangeColor : StateChange
		{
			public Color color = Color.white;

			public override void Change(GameObject gameObject)
			{
				Graphic component = gameObject.GetComponent<Graphic>();
				if (!(component == null))
				{
					component.color = color;
				}
			}

			public override void Change(MonoBehaviour component)
			{
				Graphic graphic = (Graphic)component;
				if (!(graphic == null))
				{
					graphic.color = color;
				}
			}
		}

		[Serializable]
		public class StateChangeSprite : StateChange
		{
			public Sprite sprite;

			public override void Change(GameObject gameObject)
			{
				Image component = gameObject.GetComponent<Image>();
				if (!(component == null))
				{
					component.sprite = sprite;
				}
			}
		}

		[Serializable]
		public class StateChangePosition : StateChange
		{
			public Vector2 position;

			public bool anchoredPosition = true;

			public override void Change(GameObject gameObject)
			{
				if (anchoredPosition)
				{
					gameObject.GetComponent<RectTransform>().anchoredPosition = position;
				}
				else
				{
					gameObject.transform.localPosition = position;
				}
			}
		}

		[SerializeField]
		private string[] states;

		[SerializeField]
		private Changes[] changes;

		private string _currentState;

		[SerializeField]
		private string fallback;

		public bool IsState(string stateName)
		{
			return _currentState == stateName;
		}

		private bool HasState(string stateName)
		{
			string[] array = states;
			foreach (string text in array)
			{
				if (string.Equals(text, stateName, StringComparison.OrdinalIgnoreCase))
				{
					return true;
				}
			}
			return false;
		}

		public void SetState(string state)
		{
			// _currentState holds the requested name, so repeating a name that fell back is still
			// ignored.
			if (_currentState == state)
			{
				return;
			}
			_currentState = state;
			// With states {On, Off} and fallback Off, "Idle" applies Off and "on" applies as "on",
			// matching On entries case-insensitively; an unknown name with no fallback stops after
			// being recorded.
			state = (HasState(state) ? state : ((!string.IsNullOrEmpty(fallback)) ? fallback : null));
			if (state == null)
			{
				return;
			}
			Changes[] array = changes;
			foreach (Changes changes in array)
			{
				changes.OnChange(state);
			}
			// IStateChanger components on this GameObject run after all Changes groups and receive
			// the resolved name.
			IStateChanger[] components = GetComponents<IStateChanger>();
			foreach (IStateChanger obj in components)
			{
				obj.OnChangeState(state);
			}
		}
	}
}
