/*
 * Asset holding two parallel arrays of shader names and paths.
 */
using System;
using UnityEngine;

[Serializable]
public class ShaderEXConfig : ScriptableObject
{
	[SerializeField]
	public string[] shaderNames;

	[SerializeField]
	public string[] shaderPaths;
}
