/*
 * XmlSerializer mapping for a CAD database export whose root element is ARTIOSDBDOC. The root
 * holds the units and a list of DESIGN elements. Each design nests a resource with its server, a
 * board, customer and owner parties, a salesperson, a designer and a list of user field entries.
 * Element names are upper case and matched exactly, so an element with a different name is skipped
 * and its property keeps its default value. Design exposes only the first entry, for readers that
 * expect a single design.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace CyroNor.ArtiosCad.Classes
{
    [XmlRoot("ARTIOSDBDOC")]
    public class ArtiosDbDoc
    {
        [XmlElement("UNITS")]
        public string Units { get; set; }

        /// <summary>
        /// XmlElement on a list, with no wrapper, maps each repeated DESIGN element directly under
        /// the root to one entry.
        /// </summary>
        [XmlElement("DESIGN")]
        public List<Design> Designs { get; set; }

        /// <summary>
        /// XmlIgnore keeps this computed property out of serialization. It returns null when the
        /// list is null or empty, so callers must check it before reading fields.
        /// </summary>
        [XmlIgnore]
        public Design Design => Designs?.FirstOrDefault();
    }

    public class Design
    {
        [XmlElement("NAME")]
        public string Name { get; set; }

        /// <summary>
        /// Rev and RevNum are ints, so non-numeric text in either element makes deserialization
        /// throw.
        /// </summary>
        [XmlElement("REV")]
        public int Rev { get; set; }

        [XmlElement("REVNUM")]
        public int RevNum { get; set; }

        [XmlElement("PATH")]
        public string Path { get; set; }

        /// <summary>
        /// XmlSerializer expects XML date format for DateTime elements, so other date layouts in
        /// the file throw during deserialization.
        /// </summary>
        [XmlElement("REVDATE")]
        public System.DateTime RevDate { get; set; }

        [XmlElement("SAVEDATE")]
        public System.DateTime SaveDate { get; set; }

        [XmlElement("DESC")]
        public string Desc { get; set; }

        [XmlElement("SHORTDESC1")]
        public string ShortDesc1 { get; set; }

        [XmlElement("SHORTDESC2")]
        public string ShortDesc2 { get; set; }

        [XmlElement("SHORTDESC3")]
        public string ShortDesc3 { get; set; }

        [XmlElement("AUTH")]
        public string Auth { get; set; }

        [XmlElement("REVDESC")]
        public string RevDesc { get; set; }

        /// <summary>
        /// Dimensions are read as doubles in XML number format, so a decimal comma such as 12,5
        /// fails to parse.
        /// </summary>
        [XmlElement("LENGTH")]
        public double Length { get; set; }

        [XmlElement("WIDTH")]
        public double Width { get; set; }

        [XmlElement("DEPTH")]
        public double Depth { get; set; }

        /// <summary>
        /// GrainDir and Side are kept as raw integers; no enum maps their values here.
        /// </summary>
        [XmlElement("GRAINDIR")]
        public int GrainDir { get; set; }

        [XmlElement("CAL")]
        public double Cal { get; set; }

        [XmlElement("BLANKLEN")]
        public double BlankLen { get; set; }

        [XmlElement("BLANKHEIGHT")]
        public double BlankHeight { get; set; }

        [XmlElement("AREA")]
        public double Area { get; set; }

        [XmlElement("RULELEN")]
        public double RuleLen { get; set; }

        /// <summary>
        /// Nested objects stay null when their element is absent, so chains such as Resource.Server
        /// need null checks.
        /// </summary>
        [XmlElement("RESOURCE")]
        public Resource Resource { get; set; }

        [XmlElement("SIDE")]
        public int Side { get; set; }

        [XmlElement("BOARD")]
        public Board Board { get; set; }

        /// <summary>
        /// Customer and Owner share the Party shape, so the same child element names fill the same
        /// properties for both.
        /// </summary>
        [XmlElement("CUSTOMER")]
        public Party Customer { get; set; }

        [XmlElement("OWNER")]
        public Party Owner { get; set; }

        [XmlElement("SALESPERSON")]
        public SalesPerson SalesPerson { get; set; }

        [XmlElement("DESIGNER")]
        public Designer Designer { get; set; }

        [XmlElement("USERFIELDDATALIST")]
        public UserFieldDataList UserFieldDataList { get; set; }
    }

    /// <summary>
    /// Master, Active and InheritAutoNum are ints rather than bools, so the file's numeric values
    /// are kept as given.
    /// </summary>
    public class Resource
    {
        [XmlElement("ID")]
        public int Id { get; set; }

        [XmlElement("NAME")]
        public string Name { get; set; }

        [XmlElement("RELPATH")]
        public string RelPath { get; set; }

        [XmlElement("PATH")]
        public string Path { get; set; }


        [XmlElement("MASTER")]
        public int Master { get; set; }

        [XmlElement("ACTIVE")]
        public int Active { get; set; }

        [XmlElement("INHERITAUTONUM")]
        public int InheritAutoNum { get; set; }

        [XmlElement("SERVER")]
        public Server Server { get; set; }
    }

    public class Server
    {
        [XmlElement("ID")]
        public int Id { get; set; }

        [XmlElement("NAME")]
        public string Name { get; set; }

        [XmlElement("PATH")]
        public string Path { get; set; }
    }

    /// <summary>
    /// All layer fields are plain strings. The third liner comes split into 3A and 3B, and nothing
    /// here checks that a set of layers is complete.
    /// </summary>
    public class Board
    {
        [XmlElement("ID")]
        public int Id { get; set; }

        [XmlElement("CODE")]
        public string Code { get; set; }

        [XmlElement("DESC")]
        public string Desc { get; set; }

        [XmlElement("FLUTE")]
        public string Flute { get; set; }

        [XmlElement("CAL")]
        public double Cal { get; set; }

        [XmlElement("BASISWEIGHT")]
        public double BasisWeight { get; set; }

        [XmlElement("LINER1")]
        public string Liner1 { get; set; }

        [XmlElement("MEDIUM1")]
        public string Medium1 { get; set; }

        [XmlElement("FLUTE1")]
        public string Flute1 { get; set; }

        [XmlElement("LINER2")]
        public string Liner2 { get; set; }

        [XmlElement("MEDIUM2")]
        public string Medium2 { get; set; }

        [XmlElement("FLUTE2")]
        public string Flute2 { get; set; }

        [XmlElement("LINER3A")]
        public string Liner3A { get; set; }


        [XmlElement("LINER3B")]
        public string Liner3B { get; set; }

        [XmlElement("MEDIUM3")]
        public string Medium3 { get; set; }

        [XmlElement("FLUTE3")]
        public string Flute3 { get; set; }

        [XmlElement("LINER4")]
        public string Liner4 { get; set; }

        [XmlElement("MEDIUM4")]
        public string Medium4 { get; set; }

        [XmlElement("FLUTE4")]
        public string Flute4 { get; set; }

        [XmlElement("LINER5")]
        public string Liner5 { get; set; }
    }

    /// <summary>
    /// Number is a string, so leading zeros or letters in it are preserved.
    /// </summary>
    public class Party
    {
        [XmlElement("WORKSPACE")]
        public int Workspace { get; set; }

        [XmlElement("ID")]
        public int Id { get; set; }

        [XmlElement("PUBID")]
        public int PubId { get; set; }

        [XmlElement("NAME")]
        public string Name { get; set; }

        [XmlElement("NUMBER")]
        public string Number { get; set; }

        [XmlElement("LOCATION")]
        public string Location { get; set; }
    }

    /// <summary>
    /// Adds the two name elements to the inherited Party fields; base and derived fields are all
    /// read from one SALESPERSON element.
    /// </summary>
    public class SalesPerson: Party
    {
        [XmlElement("FIRSTNAME")]
        public string FirstName { get; set; }

        [XmlElement("SHORTNAME")]
        public string ShortName { get; set; }
    }

    /// <summary>
    /// Same shape as SalesPerson but a separate type, so each element maps to its own class.
    /// </summary>
    public class Designer: Party
    {
        [XmlElement("FIRSTNAME")]
        public string FirstName { get; set; }

        [XmlElement("SHORTNAME")]
        public string ShortName { get; set; }
    }

    /// <summary>
    /// Wrapper matching the USERFIELDDATALIST element; its repeated USERFIELDDATA children fill the
    /// list.
    /// </summary>
    public class UserFieldDataList
    {
        [XmlElement("USERFIELDDATA")]
        public List<UserFieldData> UserFieldData { get; set; }
    }

    public class UserFieldData
    {
        [XmlElement("ID")]
        public int Id { get; set; }

        [XmlElement("DESC")]
        public string Desc { get; set; }

        /// <summary>
        /// Value is kept as text whatever the field holds, and any conversion is left to whoever
        /// reads this object.
        /// </summary>
        [XmlElement("VALUE")]
        public string Value { get; set; }
    }
}
