/*
 * Object model that XmlSerializer fills from the printers map XML: a PrintersMap root lists
 * Deposit elements by Code, each holding Printer entries described by attributes.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CyroNor.ZEBRA.Printers
{
	[XmlRoot("PrintersMap")]
	public class PrintersMap
	{
		[XmlElement("Deposit")]
		public List<Deposit> Deposits { get; set; }
	}

	public class Deposit
	{
		[XmlAttribute("Code")]
		public string Code { get; set; }

		[XmlElement("Printers")]
		public Printers Printers { get; set; }
	}

	public class Printers
	{
		[XmlElement("Printer")]
		public List<Printer> PrinterList { get; set; }
	}

	public class Printer
	{
		[XmlAttribute("Name")]
		public string Name { get; set; }
		/// <summary>
		/// Location is used as the printer host, reached on TCP port 9100 when probing and
		/// printing.
		/// </summary>
		[XmlAttribute("Location")]
		public string Location { get; set; }
		[XmlAttribute("IsDefault")]
		public bool IsDefault { get; set; }
	}
}
