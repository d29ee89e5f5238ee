using System;

namespace MidaRo.Business.Data.LocalData
{
    /// <summary>
    /// A tune kept in the local database: the columns the tune list shows and searches, and the
    /// tune file itself in TuneData.
    /// </summary>
    public partial class LocalTune
    {
        public LocalTune()
        {
        }

        public int ID { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }

        public string Platform { get; set; }

        public string ModelCode { get; set; }

        public string Author { get; set; }

        public bool IsLocked { get; set; }

        public int Version { get; set; }

        public DateTime CreatedOn { get; set; }

        public DateTime LastModifiedOn { get; set; }

        public byte[] TuneData { get; set; }
    }
}
