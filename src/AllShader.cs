/*
 * Holds a shader array that is set through the Unity inspector.
 */
using UnityEngine;

public class AllShader : MonoBehaviour {
	public Shader[] shades;
}
