// Stand-in for Unity's UI components (UnityEngine.UI): values and events are kept, nothing is drawn.
using System;
using System.Collections.Generic;
using UnityEngine.Events;

namespace UnityEngine.UI;

[RequireComponent(typeof(RectTransform))]
public class Graphic : MonoBehaviour
{
    public Color color = Color.white;
}

public class Text : Graphic
{
    public string text = "";
}

public class Image : Graphic
{
    public Sprite sprite;
    public float fillAmount = 1f;
}

[RequireComponent(typeof(RectTransform))]
public class Selectable : MonoBehaviour { }

/// <summary>A button; onClick.Invoke() presses it.</summary>
public class Button : Selectable
{
    public UnityEvent onClick = new UnityEvent();
}

/// <summary>A check box; a new isOn raises onValueChanged.</summary>
public class Toggle : Selectable
{
    [SerializeField] bool _isOn;
    public ToggleEvent onValueChanged = new ToggleEvent();
    public bool isOn { get => _isOn; set { if (_isOn == value) return; _isOn = value; onValueChanged.Invoke(value); } }
    public class ToggleEvent : UnityEvent<bool> { }
}

public class InputField : Selectable
{
    public string text = "";
}

/// <summary>A slider.</summary>
public class Slider : Selectable
{
    [SerializeField] float _value;
    public float value { get => _value; set => _value = value; }
}

/// <summary>A choice among options; a new value (clamped to the options) raises onValueChanged.</summary>
public class Dropdown : Selectable
{
    [SerializeField] int _value;
    public List<OptionData> options = new List<OptionData>();
    public DropdownEvent onValueChanged = new DropdownEvent();

    public int value
    {
        get => _value;
        set
        {
            if (options.Count == 0 || _value == Mathf.Clamp(value, 0, options.Count - 1)) return;
            _value = Mathf.Clamp(value, 0, options.Count - 1);
            onValueChanged.Invoke(_value);
        }
    }

    [Serializable]
    public class OptionData
    {
        public string text;
        public OptionData(string text) { this.text = text; }
    }

    public class DropdownEvent : UnityEvent<int> { }
}

public static class LayoutRebuilder
{
    public static void MarkLayoutForRebuild(RectTransform rect) { }
}
