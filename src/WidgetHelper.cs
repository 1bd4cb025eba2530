/*
 * A plain holder of object and widget arrays, a tag and an index.
 */
using System;
using UnityEngine;

public class WidgetHelper : MonoBehaviour
{
	public GameObject[] Objects;
	public UIWidget[] Widgets;
	public System.Object Tag;
	public Int32 Index;
}
