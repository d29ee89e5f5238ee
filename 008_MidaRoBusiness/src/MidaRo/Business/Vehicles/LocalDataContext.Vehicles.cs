using Microsoft.EntityFrameworkCore;
using MidaRo.Business.Vehicles;

namespace MidaRo.Business.Data.LocalData
{
    public partial class LocalDataContext
    {
        /// <summary>
        /// The vehicles VehicleManager keeps.
        /// </summary>
        public DbSet<Vehicle> Vehicles { get; set; }
    }
}
