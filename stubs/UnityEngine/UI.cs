// Stand-in for the Unity engine: UnityEngine.UI components, UnityEvent, EventSystems (state only, no layout or drawing).
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.Events
{
	/// <summary>
	/// Unlike Unity's Button, which handles pointer clicks and invokes onClick on a click, this
	/// stub has no click handler, so onClick fires only when something invokes it directly.
	/// </summary>
	public delegate void UnityAction();
	public delegate void UnityAction<T0>(T0 arg0);

	// Listeners are copied by Instantiate (they stand in for the listeners wired in the editor).
	[Serializable]
	public class UnityEvent
	{
		[SerializeField] List<UnityAction> calls = new List<UnityAction>();
		public void AddListener(UnityAction call) => (calls ??= new List<UnityAction>()).Add(call);
		public void RemoveListener(UnityAction call) => calls?.Remove(call);
		public void RemoveAllListeners() => calls?.Clear();
		public void Invoke() { if (calls != null) foreach (var c in calls.ToArray()) c(); }
	}

	[Serializable]
	public class UnityEvent<T0>
	{
		[SerializeField] List<UnityAction<T0>> calls = new List<UnityAction<T0>>();
		public void AddListener(UnityAction<T0> call) => (calls ??= new List<UnityAction<T0>>()).Add(call);
		public void RemoveListener(UnityAction<T0> call) => calls?.Remove(call);
		public void RemoveAllListeners() => calls?.Clear();
		public void Invoke(T0 arg) { if (calls != null) foreach (var c in calls.ToArray()) c(arg); }
	}
}

namespace UnityEngine.EventSystems
{
	public class UIBehaviour : MonoBehaviour { }
	public class PointerEventData { public Vector2 position; public GameObject pointerPress; }
	public interface IEventSystemHandler { }
	public interface IPointerClickHandler : IEventSystemHandler { void OnPointerClick(PointerEventData eventData); }
	public interface IPointerDownHandler : IEventSystemHandler { void OnPointerDown(PointerEventData eventData); }
	public interface IPointerUpHandler : IEventSystemHandler { void OnPointerUp(PointerEventData eventData); }
}

namespace UnityEngine
{
	public enum TextAnchor { UpperLeft, UpperCenter, UpperRight, MiddleLeft, MiddleCenter, MiddleRight, LowerLeft, LowerCenter, LowerRight }
}

namespace UnityEngine.UI
{
	using UnityEngine.EventSystems;

	public class Graphic : UIBehaviour { public Color color = Color.white; public bool raycastTarget = true; }
	public class MaskableGraphic : Graphic { }

	public class Text : MaskableGraphic
	{
		public string text = "";
		public int fontSize = 14;
		public TextAnchor alignment;
	}

	public class Image : MaskableGraphic
	{
		public enum Type { Simple, Sliced, Tiled, Filled }
		public Sprite sprite;
		public Type type;
		/// <summary>
		/// Unity's Image clamps fillAmount to the range 0 to 1 in its setter; this plain field
		/// keeps any value assigned to it.
		/// </summary>
		public float fillAmount = 1f;
		public bool preserveAspect;
	}


	public class Selectable : UIBehaviour { public bool interactable = true; public Graphic targetGraphic; }

	public class Button : Selectable
	{
		[Serializable] public class ButtonClickedEvent : UnityEvent { }
		public ButtonClickedEvent onClick = new ButtonClickedEvent();
	}

	public class Toggle : Selectable
	{
		[Serializable] public class ToggleEvent : UnityEvent<bool> { }
		public ToggleEvent onValueChanged = new ToggleEvent();
		[SerializeField] bool m_IsOn;
		public bool isOn { get => m_IsOn; set { if (m_IsOn == value) return; m_IsOn = value; onValueChanged.Invoke(value); } }
	}

	public class Slider : Selectable
	{
		[Serializable] public class SliderEvent : UnityEvent<float> { }
		public SliderEvent onValueChanged = new SliderEvent();
		/// <summary>
		/// Setting minValue or maxValue here does not re-clamp the stored value, which Unity's
		/// Slider setters do.
		/// </summary>
		public float minValue = 0f, maxValue = 1f;
		[SerializeField] float m_Value;
		public float value
		{
			get => m_Value;
			set
			{
				float v = Mathf.Clamp(value, minValue, maxValue);
								if (v == m_Value) return;
				m_Value = v; onValueChanged.Invoke(v);
			}
		}
	}

	public class InputField : Selectable
	{
		[Serializable] public class OnChangeEvent : UnityEvent<string> { }
		public OnChangeEvent onValueChanged = new OnChangeEvent();
		public Graphic placeholder;
		[SerializeField] string m_Text = "";
		public string text { get => m_Text; set { value ??= ""; if (value == m_Text) return; m_Text = value; onValueChanged.Invoke(value); } }
	}


	public abstract class LayoutGroup : UIBehaviour { public TextAnchor childAlignment; }

	public class GridLayoutGroup : LayoutGroup
	{
		public enum Corner { UpperLeft, UpperRight, LowerLeft, LowerRight }
		public enum Axis { Horizontal, Vertical }
		public enum Constraint { Flexible, FixedColumnCount, FixedRowCount }
		public Corner startCorner;
		public Axis startAxis;
		public Vector2 cellSize = new Vector2(100, 100);
		public Vector2 spacing;
		public Constraint constraint;
		public int constraintCount = 2;
	}

}
