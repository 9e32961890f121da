/*
 * Three states a button can be in: normal, hovered or armed.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

public enum ButtonState
{
	normal,
	hover,
	armed
}
