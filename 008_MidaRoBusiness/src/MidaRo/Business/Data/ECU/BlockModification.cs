/*
 * An immutable title and description pair that ModelDefinition builds from each blockModification
 * element.
 */
namespace MidaRo.Business.Data.ECU
{
    public class BlockModification
    {
        public BlockModification(string title, string description)
        {
            this.Title = title;
            this.Description = description;
        }

        public string Title { get; private set; }

        public string Description { get; private set; }

        /// <summary>
        /// Returns the title alone, leaving the description out.
        /// </summary>
        public override string ToString()
        {
            return this.Title;
        }
    }
}
