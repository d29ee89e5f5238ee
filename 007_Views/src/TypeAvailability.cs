/*
 * The static constructor checks once whether the named DesignerProperties type resolves, and
 * caches the answer.
 */
using System;

internal static class TypeAvailability
{
    private static readonly bool typeAvailable;
    static TypeAvailability()
    {
        try
        {
            // Because throwOnError is false, a missing type gives null, and other load failures
            // fall to the catch.
            typeAvailable = Type.GetType("System.ComponentModel.DesignerProperties, System.Windows, Version=4.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e", false) != null;
        }
        catch
        {
            typeAvailable = false;
        }
    }

    public static bool IsTypeAvailable()
    {
        return typeAvailable;
    }
}
