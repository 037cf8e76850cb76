/*
 * Feeds a time-varying wind vector to the tree material. Every changeWindPerTime seconds it picks
 * a new random target along direct, then eases from the previous value toward it and writes the
 * result to the shader's WindSpeed vector every frame.
 */
using System;
using UnityEngine;

public class TreeWindManager : MonoBehaviour
{
    bool valid;

    public Material mat;

    public Vector2 direct = Vector2.one;
    public float strength = 1f;
    public float changeWindPerTime = 4f;
    private Vector4 lastWindSpeed = Vector4.zero;
    private Vector4 newWindSpeed = Vector4.zero;//初始化代码，基本为0
    float timeSinceLastThing;
    private Vector4 currentWindSpeed;
    System.Random random = new System.Random();
    void Start()
    {
    }

    void Update()
    {
        // Until a material is assigned, one is taken from this object's renderer only if its
        // shader is Scene/SpeedTree; otherwise the frame is skipped and the lookup is retried on
        // the next frame.
        if (mat == null)
        {
            MeshRenderer mr = GetComponent<MeshRenderer>();
            if (mr.sharedMaterial == null)
            {
                return;
            }
            if (mr.sharedMaterial.shader.name != "Scene/SpeedTree")
            {
                return;
            }
            mat = mr.sharedMaterial;
            if (mat == null)
            {
                return;
            }
        }

        // The timer starts at 0, so the first processed frame picks a target immediately, easing
        // from a zero vector.
        timeSinceLastThing -= Time.deltaTime;

        if (timeSinceLastThing <= 0)
        {
            lastWindSpeed = currentWindSpeed;
            float r = (float)random.NextDouble();
            // r in [0,1) maps amp into [-1,1), and cubing favours negative values: r=0.5 gives
            // 0.125*2-1 = -0.75.
            var amp = (float)Math.Pow(r, 3)*2 - 1;
            newWindSpeed = direct * amp * strength;
            timeSinceLastThing = changeWindPerTime;
        }
        // Progress runs from 0 to 1 over each interval: with changeWindPerTime 4 and 1 second
        // left, it is 0.75 before easing.
        currentWindSpeed = Vector4.Lerp(lastWindSpeed, newWindSpeed, Tween.tweenTo((changeWindPerTime - timeSinceLastThing) / changeWindPerTime, TweenType.Sine_EaseInOut));
        mat.SetVector("WindSpeed", currentWindSpeed);
    }
}
