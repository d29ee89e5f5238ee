using System.ComponentModel.DataAnnotations.Schema;
using MidaRo.Business.Data.Tunes;

namespace MidaRo.Business.Data.LocalData
{
    /// <summary>
    /// The tune file behind a stored tune: TuneData holds its bytes, the columns a copy of what
    /// the list shows and searches.
    /// </summary>
    public partial class LocalTune
    {
        private XmlTune xmlTune;

        /// <summary>
        /// A tune from the bytes of a tune file; its columns are filled from the file.
        /// </summary>
        public LocalTune(byte[] tuneData)
        {
            this.TuneData = tuneData;
            this.SynchronizeXmlToDB(false);
        }

        /// <summary>
        /// Read from TuneData on first use; a tune without data gets a new file with the
        /// tune's columns (its platform and model).
        /// </summary>
        [NotMapped]
        public XmlTune XmlTune
        {
            get
            {
                if (this.xmlTune == null)
                {
                    this.xmlTune = this.TuneData != null
                        ? XmlTune.FromBytes(this.TuneData)
                        : new XmlTune { Name = this.Name, Description = this.Description, Platform = this.Platform, ModelCode = this.ModelCode, Author = this.Author };
                }
                return this.xmlTune;
            }
        }

        /// <summary>
        /// Copies the tune file's fields into the columns; with saveTuneData the file itself is
        /// written into TuneData too. The version column holds the file's version in millionths.
        /// </summary>
        public void SynchronizeXmlToDB(bool saveTuneData)
        {
            XmlTune tune = this.XmlTune;
            this.Name = tune.Name;
            this.Description = tune.Description;
            this.Author = tune.Author;
            this.Platform = tune.Platform;
            this.ModelCode = tune.ModelCode;
            this.Version = (int)(tune.Version * 1000000m);
            this.CreatedOn = tune.CreatedOn;
            this.LastModifiedOn = tune.LastModifiedOn;
            if (saveTuneData)
                this.TuneData = tune.ToBytes();
        }
    }
}
