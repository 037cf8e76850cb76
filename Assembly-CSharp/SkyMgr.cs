using UnityEngine;

/// <summary>
/// The game's sky manager: the materials, mesh and sun the camera effects draw the dynamic sky and
/// the sun shafts with, and the sky parameters. Each frame it keeps the solar fraction of the
/// parameters in step with the sun's height (0 lowest, 0.5 horizon, 1 highest).
/// </summary>
public class SkyMgr : MonoBehaviour
{
    public Material lightshaftMat;
    public Material clearlightshaftMat;
    public Material skyMat;
    public Material blitMat;
    public Transform sun;
    public Mesh skyMesh;
    public SKYPARAMSCOLLECTION.SkyParamCollection skyParamCollection;

    void Update()
    {
        if (sun != null && skyParamCollection != null)
        {
            skyParamCollection.timeParam.solarTime = 0.5f - 0.5f * sun.forward.y;
        }
    }
}
