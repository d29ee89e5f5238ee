namespace Views
{
    /// <summary>
    /// Names in the tune editor's saved docking layout: each pane's entry holds its tag under this
    /// element.
    /// </summary>
    internal static class LayoutSerializationSettings
    {
        public const string TagName = "Tag";
    }
}
