using System;

/// <summary>
/// Marks members the profiling tools leave out.
/// </summary>
[AttributeUsage(AttributeTargets.All)]
public class DoNotProfilerAttribute : Attribute
{
}
