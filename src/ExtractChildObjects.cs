/*
 * Holds a main object and an array of other objects, with no behaviour of its own.
 */
using UnityEngine;

public class ExtractChildObjects : MonoBehaviour {
	public GameObject MainObject;
	public GameObject[] Objects;
}
