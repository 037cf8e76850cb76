/*
 * Gives this object and its active child renderers one shared sorting order, applied once on
 * Awake.
 */
using UnityEngine;

[ExecuteInEditMode]
public class SceneSortingOrder : MonoBehaviour {

	[SerializeField]
	public int order;
	
	void Awake () {

        Renderer[] renderers = GetComponentsInChildren<Renderer>();
        if (renderers.Length > 0)
        {
            foreach (Renderer re in renderers)
            {
                re.sortingOrder = order;
            }
        }
	}
	
}
