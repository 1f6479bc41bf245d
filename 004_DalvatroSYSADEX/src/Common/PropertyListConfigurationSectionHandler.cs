/*
 * Turns an XML configuration section into a PropertyList by loading it through an
 * XmlPropertySerializer over a new list; PropertyList.GetSection casts the returned object back.
 */
namespace Dalvatro.SYSADEX.Common
{
    using System.Configuration;
    using System.Xml;

    public class PropertyListConfigurationSectionHandler : IConfigurationSectionHandler
    {
        public PropertyListConfigurationSectionHandler()
        {
        }

        public object Create(object parent, object configContext, XmlNode section)
        {
            XmlPropertySerializer props = new XmlPropertySerializer(new PropertyList());
            props.Load(section);
            return props.Properties;
        }
    }
}
