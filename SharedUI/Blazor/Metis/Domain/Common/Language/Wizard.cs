using System.Text.Json.Serialization;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Metis.Domain.Common.Language
{
    /// <summary>
    /// The wizard of a method's display configuration: the wizard element of its XmlConfig, with its
    /// steps (each a method, by display key) and the metadata the steps save (values, "SavedStep").
    /// The saved state (api/method/wizardstate) is the same XML with its metadata filled.
    /// </summary>
    public class Wizard
    {
        private XElement _root;
        private List<Step> _steps;
        private WizardMetadata _metadata;

        /// <summary>
        /// The wizard element as XML text.
        /// </summary>
        public string XmlConfig { get; set; }

        [JsonIgnore]
        public XmlManager XmlManager { get; } = new XmlManager();

        [JsonIgnore]
        public List<Step> Steps => _steps ??= Root.Elements("step").Select(e => new Step(e)).ToList();

        [JsonIgnore]
        public WizardMetadata Metadata => _metadata ??= WizardMetadata.Read(Root);

        private XElement Root => _root ??= string.IsNullOrWhiteSpace(XmlConfig) ? new XElement("wizard") : XElement.Parse(XmlConfig);

        /// <summary>
        /// The wizard element of a display configuration (its root or a child of it), else null.
        /// </summary>
        public static Wizard FromDisplayXml(string xml)
        {
            var root = XElement.Parse(xml);
            var element = root.Name.LocalName == "wizard" ? root : root.Element("wizard");
            return element == null ? null : new Wizard { XmlConfig = element.ToString() };
        }

        public string GetAttributeValue(string name, string defaultValue)
        {
            return (string)Root.Attribute(name) ?? defaultValue;
        }

        /// <summary>
        /// The value of a setting of the wizard (a child element such as description).
        /// </summary>
        public string GetParameterValue(string name, string defaultValue)
        {
            var element = Root.Element(name);
            return element == null ? defaultValue : (string)element.Attribute("value") ?? element.Value;
        }

        /// <summary>
        /// The steps the user sees: all but those marked visible="false".
        /// </summary>
        public IEnumerable<Step> GetVisibleSteps()
        {
            return Steps.Where(s => !string.Equals(s.GetAttributeValue("visible", "true"), "false", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Drops a step's xpath condition that is no XPath expression, so it cannot break the wizard.
        /// </summary>
        public void CheckXpathSyntax()
        {
            foreach (var step in Steps)
            {
                var xpath = step.GetAttributeValue("xpath", null);
                if (xpath == null)
                    continue;
                try
                {
                    XPathExpression.Compile(xpath);
                }
                catch (XPathException)
                {
                    Console.WriteLine($"Wizard step {step.Key}: the xpath '{xpath}' is not valid and is ignored.");
                    step.Element.Attribute("xpath")?.Remove();
                }
            }
        }

        /// <summary>
        /// Reads the metadata of the wizard and its steps before they are changed.
        /// </summary>
        public void PreloadMetadata()
        {
            _ = Metadata;
            foreach (var step in Steps)
                _ = step.Metadata;
        }

        public void SetMetadataValue(string key, object value)
        {
            Metadata.GetOrAddControl(key).Value = value?.ToString();
        }

        /// <summary>
        /// Writes the metadata back into the XML: XmlManager.Xml (and XmlConfig) is then the wizard's state.
        /// </summary>
        public void ResetXmlManager()
        {
            Metadata.Write(Root);
            foreach (var step in Steps)
                step.Metadata.Write(step.Element);
            XmlConfig = Root.ToString(SaveOptions.DisableFormatting);
            XmlManager.Xml = XmlConfig;
        }
    }

    /// <summary>
    /// The XML of a wizard's state, as it is sent with a save (wizardState).
    /// </summary>
    public class XmlManager
    {
        public string Xml { get; set; } = "";
    }

    /// <summary>
    /// One step of a wizard: the method of that display key, its name, and what it saved.
    /// </summary>
    public class Step
    {
        private WizardMetadata _metadata;

        public Step(XElement element)
        {
            Element = element;
        }

        internal XElement Element { get; }
        public string Key => (string)Element.Attribute("key");
        public string Name => (string)Element.Attribute("name") ?? Key;
        public WizardMetadata Metadata => _metadata ??= WizardMetadata.Read(Element);

        public string GetAttributeValue(string name, string defaultValue)
        {
            return (string)Element.Attribute(name) ?? defaultValue;
        }

        public void SetMetadataValue(string key, object value)
        {
            Metadata.GetOrAddControl(key).Value = value?.ToString();
        }

        public string GetXml()
        {
            return Element.ToString();
        }
    }

    /// <summary>
    /// The key/value pairs kept under an element's metadata child (control elements).
    /// </summary>
    public class WizardMetadata
    {
        public List<MetadataControl> Controls { get; set; } = new List<MetadataControl>();

        public MetadataControl GetOrAddControl(string key)
        {
            var control = Controls.Find(c => c.Key == key);
            if (control == null)
            {
                control = new MetadataControl { Key = key };
                Controls.Add(control);
            }
            return control;
        }

        internal static WizardMetadata Read(XElement element)
        {
            return new WizardMetadata
            {
                Controls = element.Element("metadata")?.Elements("control")
                    .Select(c => new MetadataControl { Key = (string)c.Attribute("key"), Value = (string)c.Attribute("value") }).ToList()
                    ?? new List<MetadataControl>()
            };
        }

        internal void Write(XElement element)
        {
            element.Element("metadata")?.Remove();
            element.AddFirst(new XElement("metadata", Controls.Select(c => new XElement("control", new XAttribute("key", c.Key), new XAttribute("value", c.Value ?? "")))));
        }
    }

    public class MetadataControl
    {
        public string Key { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// A condition of a setting (for example "contextexists" "contains" a list of xpaths).
    /// </summary>
    public class Condition
    {
        public string Name { get; set; }
        public string Operator { get; set; }
        public string Value { get; set; }
    }

    /// <summary>
    /// The script configuration of a control (XmlConfig): its method elements and other settings.
    /// </summary>
    public class ControlJavaScriptManager : ConfigurationManager
    {
        public static ControlJavaScriptManager LoadXml(string xml)
        {
            var manager = new ControlJavaScriptManager();
            manager.Load(xml);
            return manager;
        }
    }

    /// <summary>
    /// The action configuration of a control (XmlActionInfo): the methods it offers.
    /// </summary>
    public class ActionInfoManager : ConfigurationManager
    {
        public static ActionInfoManager LoadXml(string xml)
        {
            var manager = new ActionInfoManager();
            manager.Load(xml);
            return manager;
        }
    }
}
