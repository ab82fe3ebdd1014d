/*
 * Builds the typed additional-field objects for Arxivar, each fixing a numeric field-type code and
 * a className string next to the shared group, name, description and order members of TypedField.
 * Text and number fields both hold their value as a truncated string and use the string DTO class
 * name; date, integer and decimal fields hold native values. The last three classes have no
 * members.
 */
namespace CyroNor.Arxivar.Objects.Document
{
    public class TextField : TypedField
    {
        public string value { get; set; }

        public string displayValue { get; set; }

        public int numMaxChar { get; set; }

        public int numRows { get; set; }

        public bool focus { get; set; }

        public TextField(string _value,
            int _numMaxChar,
            int _groupId,
            string _name,
            string _description,
            int _order)
        {
            displayValue = null;

            // Null or empty becomes string.Empty; longer values are cut to numMaxChar, so
            // "ABCDEFG" with 5 gives "ABCDE", and a limit of 0 gives "".
            value = !string.IsNullOrEmpty(_value) ?
                _value.Length <= _numMaxChar ? _value : _value.Substring(0, _numMaxChar)
                : string.Empty;

            numMaxChar = _numMaxChar;

            numRows = 1;

            additionalFieldType = 0; //TIPO TESTO

            groupId = _groupId;

            name = _name;

            description = _description;

            order = _order;

            className = "AdditionalFieldStringDTO";

            focus = true;
        }
    }

    /// <summary>
    /// Same shape as TextField: the number is kept as text with type code 0 and the string DTO
    /// class name.
    /// </summary>
    public class NumberField : TypedField
    {
        public string value { get; set; }

        public string displayValue { get; set; }

        public int numMaxChar { get; set; }

        public int numRows { get; set; }

        public bool focus { get; set; }

        public NumberField(string _value,
            int _numMaxChar,
            int _groupId,
            string _name,
            string _description,
            int _order)
        {
            displayValue = null;

            // Same truncation as TextField: "123456" with 4 gives "1234".
            value = !string.IsNullOrEmpty(_value) ? 
                _value.Length <= _numMaxChar ? _value : _value.Substring(0, _numMaxChar)
                : string.Empty;

            numMaxChar = _numMaxChar;

            numRows = 1;

            additionalFieldType = 0; //TIPO TESTO

            groupId = _groupId;

            name = _name;

            description = _description;

            order = _order;

            className = "AdditionalFieldStringDTO";

            focus = true;
        }
    }

    /// <summary>
    /// Date field with type code 1; the value is stored as given, with no conversion.
    /// </summary>
    public class DateTimeField : TypedField
    {
        public System.DateTime value { get; set; }

        public DateTimeField(System.DateTime _value,
            int _groupId,
            string _name,
            string _description,
            int _order)
        {
            value = _value;

            additionalFieldType = 1; //TIPO DATA

            groupId = _groupId;

            name = _name;

            description = _description;

            order = _order;

            className = "AdditionalFieldDateTimeDTO";
        }
    }

    /// <summary>
    /// Integer field with type code 2, stored unchanged.
    /// </summary>
    public class IntField : TypedField
    {
        public int value { get; set; }

        public IntField(int _value,
            int _groupId,
            string _name,
            string _description,
            int _order)
        {
            value = _value;

            additionalFieldType = 2; //TIPO INTERO

            groupId = _groupId;

            name = _name;

            description = _description;

            order = _order;

            className = "AdditionalFieldIntDTO";
        }
    }

    public class DecimalField : TypedField
    {
        public decimal value { get; set; }

        public int decimals { get; set; }

        public DecimalField(decimal _value,
            int _groupId,
            int _decimals,
            string _name,
            string _description,
            int _order)
        {
            // decimal.Round defaults to round-half-to-even, so with 2 decimals 2.345 gives 2.34
            // and 2.355 gives 2.36; decimals outside 0 to 28 throw.
            value = decimal.Round(_value, _decimals);

            // Shares code 2 with IntField; only className tells the two apart.
            additionalFieldType = 2; //TIPO INTERO

            groupId = _groupId;

            decimals = _decimals;

            name = _name;

            description = _description;

            order = _order;

            className = "AdditionalFieldDoubleDTO";
        }
    }

    /// <summary>
    /// Association, DependencyField and EnabledAddressBook have no members, so instances carry no
    /// data.
    /// </summary>
    public class Association
    {
        public Association() { }

    }

    public class DependencyField
    {
        public DependencyField() { }
    }

    public class EnabledAddressBook
    {
        public EnabledAddressBook() { }
    }
}
