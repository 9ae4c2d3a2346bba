/*
 * Declares UnityEvent subclasses carrying a Color or three float values.
 */
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

[System.Serializable]
public class ColorChangedEvent : UnityEvent<Color> { }

public class HSVChangedEvent : UnityEvent<float, float, float> { }
