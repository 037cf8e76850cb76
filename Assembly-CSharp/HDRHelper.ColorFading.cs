/*
 * Public fade settings: a 0–1 progress slider and a color, black by default.
 */
using System;
using UnityEngine;

public partial class HDRHelper : MonoBehaviour
{
	[Range(0f, 1f)]
    public float cf_fadingprogress;


    public Color cf_fadingColor = Color.black;
}
