namespace MidaRo.Business.Data.TuneCustomizer
{
    /// <summary>
    /// A ready-made change the tune customizer offers for a model (a modificationPreset of the
    /// definitions file); the description identifies it.
    /// </summary>
    public class ModificationPreset
    {
        public ModificationPreset(string title, string description)
        {
            this.Title = title;
            this.Description = description;
        }

        public string Title { get; private set; }

        public string Description { get; private set; }

        public override string ToString()
        {
            return this.Title;
        }
    }
}
