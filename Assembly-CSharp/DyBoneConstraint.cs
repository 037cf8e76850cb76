/// <summary>
/// Enums for a frozen axis, or none, and five constraint kinds: structural, shear and bending.
/// </summary>
public enum FreezeAxis
{
    None,
    X,
    Y,
    Z
}

public enum ConstraintType
{
    Structural_Vertical,    // 结构化垂直走向的约束
    Structural_Horizontal,  // 结构化水平走向的约束
    Shear,                  // 剪切相关的约束
    Bending_Vertical,       // 弯曲垂直走向的约束
    Bending_Horizontal,     // 弯曲水平走向的约束
}
