using System.Globalization;
using System.Xml.Linq;

namespace Metis.Domain.Common.Language
{
    /// <summary>
    /// Reads an XML configuration: each element under the root is a Parameter named after the element.
    /// </summary>
    public interface IConfigurationManager<T>
    {
        T GetParameter(string name);
        List<T> GetParameters(string name);
        string GetParameterValue(string name, string defaultValue);
        TValue GetParameterValue<TValue>(string name);
    }

    public interface IDisplayInfoManager : IConfigurationManager<Parameter>
    {
        Wizard Wizard { get; }
    }

    public class ConfigurationManager : IConfigurationManager<Parameter>
    {
        public List<Parameter> Parameters { get; } = new List<Parameter>();

        protected void Load(string xml)
        {
            var root = XElement.Parse(xml);
            foreach (var element in root.Elements())
            {
                var parameter = new Parameter { Name = element.Name.LocalName, Value = ValueOf(element) };
                parameter.Attributes.AddRange(element.Attributes().Select(a => new Attribute { Name = a.Name.LocalName, Value = a.Value }));
                parameter.Attributes.AddRange(element.Elements().Select(ToAttribute));
                Parameters.Add(parameter);
            }
        }

        private static string ValueOf(XElement element)
        {
            return (string)element.Attribute("value") ?? (element.HasElements ? null : element.Value);
        }

        private static Attribute ToAttribute(XElement element)
        {
            return new Attribute
            {
                Name = element.Name.LocalName,
                Value = ValueOf(element),
                Key = (string)element.Attribute("key"),
                Alias = (string)element.Attribute("alias"),
                DataType = (string)element.Attribute("datatype"),
                Format = (string)element.Attribute("format"),
                Attributes = element.Elements().Select(ToAttribute).ToList()
            };
        }

        public Parameter GetParameter(string name)
        {
            return GetParameters(name).FirstOrDefault();
        }

        public List<Parameter> GetParameters(string name)
        {
            return Parameters.Where(p => string.Equals(p.Name, name, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        public string GetParameterValue(string name, string defaultValue)
        {
            return GetParameter(name)?.Value ?? defaultValue;
        }

        public TValue GetParameterValue<TValue>(string name)
        {
            string value = GetParameterValue(name, null);
            return value == null ? default : (TValue)Convert.ChangeType(value, typeof(TValue), CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// The display configuration of a view (XmlConfig): its title suffix, description and sections.
    /// </summary>
    public class DisplayInfoManager : ConfigurationManager, IDisplayInfoManager
    {
        /// <summary>
        /// Null when the text is no XML.
        /// </summary>
        public static DisplayInfoManager LoadXml(string xml)
        {
            try
            {
                var manager = new DisplayInfoManager();
                manager.Load(xml);
                return manager;
            }
            catch (System.Xml.XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// The wizard the configuration holds (its wizard element), else null.
        /// </summary>
        public Wizard Wizard { get; private set; }

        protected new void Load(string xml)
        {
            base.Load(xml);
            Wizard = Wizard.FromDisplayXml(xml);
        }
    }
}
