/*
 * Lists installed J2534 drivers by reading one J2534InterfaceDescription from each subkey of the
 * PassThruSupport.04.04 key under LocalMachine. If that key is absent, an empty list is returned.
 */
using Microsoft.Win32;
using System.Collections.Generic;

namespace MidaRo.VehicleInterfaceWrappers.J2534
{
    public class J2534Enumerator : IVehicleInterfaceEnumerator
    {
        public IEnumerable<IVehicleInterfaceDescription> EnumerateInterfaces()        
        {
            List<J2534InterfaceDescription> list = new List<J2534InterfaceDescription>();
            RegistryKey registryKey = Registry.LocalMachine.OpenSubKey("Software\\PassThruSupport.04.04");
            if (registryKey == null)            
            {
                return list; }
            try            
            {
                string[] subKeyNames = registryKey.GetSubKeyNames();
                for (int i = 0; i < subKeyNames.Length; i++)                
                {
                    string name = subKeyNames[i];
                    // Each subkey is closed right after its description is built, even if the
                    // constructor throws.
                    RegistryKey subKey = registryKey.OpenSubKey(name);
                    try                
                    {
                        list.Add(new J2534InterfaceDescription(subKey));
                    }
                    finally                
                    {
                        subKey.Close();
                    }
                }
            }
            finally            
            {
                registryKey.Close();
            }
            return list;
        }
        public static IEnumerable<J2534InterfaceDescription> GetAllInterfaces()        
        {
            // The cast succeeds because EnumerateInterfaces returns a List of
            // J2534InterfaceDescription.
            return (IEnumerable<J2534InterfaceDescription>)new J2534Enumerator().EnumerateInterfaces();
        }
    }
}
