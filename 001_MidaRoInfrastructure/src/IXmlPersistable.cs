using System.Xml.Linq;

namespace MidaRo.Infrastructure;

/// <summary>
/// An object that writes its state into an XML element and reads it back from one.
/// </summary>
public interface IXmlPersistable
{
    void LoadFromXml(XElement element);

    void SaveToXml(XElement element);
}
