/*
 * Maps a Parameter XML element whose Name and Option attributes become ParameterName and
 * OptionValue.
 */
using System.Xml.Serialization;

namespace CPLink.ParameterModel
{
    [XmlType("Parameter")]
    public class ParameterData
    {
        [XmlAttribute("Name")]
        public string ParameterName { get; set; }

        [XmlAttribute("Option")]
        public string OptionValue { get; set; }
    }
}
