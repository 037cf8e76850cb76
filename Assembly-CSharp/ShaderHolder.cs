/*
 * Asset that stores a single shader name as text.
 */
using UnityEngine;

public class ShaderHolder : ScriptableObject
{
	public string ShaderName;
}
