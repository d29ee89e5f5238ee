using System.IO;
using MidaRo.Business.Data.TuneCustomizer;

namespace MidaRo.Business.Vehicles
{
    public partial class Vehicle
    {
        /// <summary>
        /// The profile kept with the vehicle, or an empty one for its model when none was saved.
        /// </summary>
        public TuneCustomizerProfile GetTuneCustomizerProfile()
        {
            if (this.TuneCustomizerProfile == null)
                return new TuneCustomizerProfile(this.ModelDefinition);
            using (var stream = new MemoryStream(this.TuneCustomizerProfile))
                return Data.TuneCustomizer.TuneCustomizerProfile.Load(stream, this.ModelDefinition);
        }

        /// <summary>
        /// Keeps the profile with the vehicle; VehicleManager.UpdateVehicle stores it.
        /// </summary>
        public void SaveTuneCustomizerProfile(TuneCustomizerProfile profile)
        {
            using (var stream = new MemoryStream())
            {
                profile.Save(stream);
                this.TuneCustomizerProfile = stream.ToArray();
            }
        }
    }
}
