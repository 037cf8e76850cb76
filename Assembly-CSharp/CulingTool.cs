/*
 * Sets per-layer cull distances on the main camera for five named layers and reapplies them
 * whenever any public distance changes, for example when edited in the Inspector at run time.
 * Start snapshots the values and applies them once; Update compares against the snapshot each
 * frame and rebuilds the array only when a value differs.
 */
using UnityEngine;

public class CulingTool : MonoBehaviour
{
    /// <summary>
    /// Last applied values; Update compares against these to detect a change.
    /// </summary>
    private float last_build;

    private float last_sceneitem;

    private float last_plants;

    private float last_terrain;

	private float last_mountain;

    public float building_cut = 120f;

    public float sceneItem_cut = 80f;

    public float plants_cut = 70f;

    public float Terrain_cut = 300f;

	public float Mountain_cut = 300f;
	
    private void Start()
    {
            last_build = building_cut;
            last_sceneitem = sceneItem_cut;
            last_plants = plants_cut;
            last_terrain = Terrain_cut;
			last_mountain = Mountain_cut;
            DoChangeCull();
    }

    private void DoChangeCull()
    {
        Camera main = Camera.main;
        int buildingLayer = LayerMask.NameToLayer("Building");
        int sceneItemLayer = LayerMask.NameToLayer("SeneItem");
        int plantsLayer = LayerMask.NameToLayer("Plants");
        int terrainLayer = LayerMask.NameToLayer("Terrain");
		int mountainLayer = LayerMask.NameToLayer("Mountain");
        // One entry per Unity layer. A layer whose name is not found gets -1 from NameToLayer and
        // is skipped, leaving its entry at 0, which makes the camera use its far clip plane for
        // that layer.
        float[] distances = new float[32];
        if (buildingLayer >= 0)
        {
            distances[buildingLayer] = building_cut;
        }
        if (sceneItemLayer >= 0)
        {
            distances[sceneItemLayer] = sceneItem_cut;
        }
        if (plantsLayer >= 0)
        {
            distances[plantsLayer] = plants_cut;
        }
        if (terrainLayer >= 0)
        {
            distances[terrainLayer] = Terrain_cut;
        }
		if(mountainLayer >=0)
		{
			distances[mountainLayer] = Mountain_cut;
		}
        main.layerCullDistances = distances;
    }

    private void Update()
    {
        bool changed = false;
        if (building_cut != last_build || sceneItem_cut != last_sceneitem || plants_cut != last_plants || Terrain_cut != last_terrain || Mountain_cut != last_mountain)
        {
            changed = true;
            last_build = building_cut;
            last_sceneitem = sceneItem_cut;
            last_plants = plants_cut;
            last_terrain = Terrain_cut;
            last_mountain = Mountain_cut;
        }
        if (changed)
        {
            DoChangeCull();
        }
    }
}
