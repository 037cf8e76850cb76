using System.Text;
using UnityEngine;

/// <summary>
/// Names a component's object by its path in the hierarchy, for log lines.
/// </summary>
public static class TransformPathExtension
{
    /// <summary>
    /// The names from the root down to the object, separated by '/'; with withType the
    /// component's type follows in brackets.
    /// </summary>
    public static string PrintTransformPath(this Component component, bool withType)
    {
        if (component == null)
        {
            return "null";
        }
        StringBuilder sb = new StringBuilder();
        for (Transform t = component.transform; t != null; t = t.parent)
        {
            sb.Insert(0, t.name);
            if (t.parent != null)
            {
                sb.Insert(0, '/');
            }
        }
        if (withType)
        {
            sb.Append(" (").Append(component.GetType().Name).Append(')');
        }
        return sb.ToString();
    }
}
