using System;

internal static class TypeAvailability
{
    private static readonly bool isInDesignMode;
    static TypeAvailability()
    {
        try
        {
            // Passing false makes GetType return null instead of throwing when the type is
            // missing. The catch turns any other load failure into false. The result is computed
            // once per process.
            bool b = Type.GetType("System.ComponentModel.DesignerProperties, System.Windows, Version=4.0.0.0, Culture=neutral, PublicKeyToken=7cec85d7bea7798e", false) != null;
            isInDesignMode = b;
            return;
        }
        catch
        {
            bool b = false;
            isInDesignMode = b;
            return;
        }
    }

    public static bool IsTypeAvailable()
    {
        bool b = isInDesignMode;
        return b;
    }
}
