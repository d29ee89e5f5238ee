// Stand-in for Telerik UI for WPF (not served): the persistence framework. PersistenceManager saves
// an object through the custom property provider registered for its type (ServiceProvider) and
// restores it from the same stream: each custom property's value, serialized with the binary
// formatter (values must be serializable). Only the types and members the program uses are here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using Telerik.Windows.Persistence.Services;

namespace Telerik.Windows.Persistence.Services
{
    public interface IPersistenceProvider
    {
    }

    public interface ICustomPropertyProvider : IPersistenceProvider
    {
        CustomPropertyInfo[] GetCustomProperties();

        void InitializeObject(object context);

        object InitializeValue(CustomPropertyInfo customPropertyInfo, object context);

        object ProvideValue(CustomPropertyInfo customPropertyInfo, object context);

        void RestoreValue(CustomPropertyInfo customPropertyInfo, object context, object value);
    }

    public class CustomPropertyInfo
    {
        public CustomPropertyInfo(string name, Type propertyType)
        {
            Name = name;
            PropertyType = propertyType;
        }

        public string Name { get; }

        public Type PropertyType { get; }
    }

    public static class ServiceProvider
    {
        private static readonly Dictionary<Type, IPersistenceProvider> providers = new Dictionary<Type, IPersistenceProvider>();

        public static void RegisterPersistenceProvider<T>(Type type, T provider) where T : IPersistenceProvider
        {
            lock (providers)
                providers[type] = provider;
        }

        /// <summary>The provider registered for the type or its nearest base type, or null.</summary>
        internal static ICustomPropertyProvider GetCustomPropertyProvider(Type type)
        {
            lock (providers)
            {
                for (; type != null; type = type.BaseType)
                {
                    if (providers.TryGetValue(type, out IPersistenceProvider provider) && provider is ICustomPropertyProvider custom)
                        return custom;
                }
            }
            return null;
        }
    }
}

namespace Telerik.Windows.Persistence
{
    public class PersistenceManager
    {
        public Stream Save(object obj)
        {
            var values = new Dictionary<string, object>();
            ICustomPropertyProvider provider = ServiceProvider.GetCustomPropertyProvider(obj.GetType());
            if (provider != null)
            {
                foreach (CustomPropertyInfo property in provider.GetCustomProperties())
                    values[property.Name] = provider.ProvideValue(property, obj);
            }
            var stream = new MemoryStream();
            new BinaryFormatter().Serialize(stream, values);
            stream.Position = 0;
            return stream;
        }

        public void Load(object obj, Stream stream)
        {
            var values = (Dictionary<string, object>)new BinaryFormatter().Deserialize(stream);
            ICustomPropertyProvider provider = ServiceProvider.GetCustomPropertyProvider(obj.GetType());
            if (provider == null)
                return;
            provider.InitializeObject(obj);
            foreach (CustomPropertyInfo property in provider.GetCustomProperties())
            {
                if (values.TryGetValue(property.Name, out object value) && value != null)
                    provider.RestoreValue(property, obj, value);
            }
        }
    }
}
