using System.Collections.Generic;
using MidaRo.Business.Data.ECU;

namespace MidaRo.Business.Platforms
{
    /// <summary>
    /// Every platform of the definitions file, licensed or not (a log of another car may name
    /// any of them).
    /// </summary>
    public class PlatformManager
    {
        private static PlatformManager instance;

        public static PlatformManager Instance
        {
            get { return instance ?? (instance = new PlatformManager()); }
        }

        public IEnumerable<PlatformDefinition> Platforms
        {
            get { return PlatformDefinition.AvailablePlatforms; }
        }
    }
}
