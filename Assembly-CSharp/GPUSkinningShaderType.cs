/*
 * Lists the shader variants that GPU-skinned characters can be drawn with.
 */
using UnityEngine;

public enum GPUSkinningShaderType
{
    Unlit,
    StandardSpecular,
    StandardMetallic,
    RampToonOutline,
    AlphaBlended,
    UnlitSprite,
    UnlitSpriteTransparent
}
