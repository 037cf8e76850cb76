/// <summary>
/// A callback with no arguments, such as the one a resource load calls when it is done.
/// </summary>
public delegate void voidDelegate();
