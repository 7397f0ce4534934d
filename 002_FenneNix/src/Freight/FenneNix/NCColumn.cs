namespace FenneNix
{
    // 1/7/2021 WO131565795 Added [NCColumn(ConditionalName)] Attribute for conditional joins based on ConditionalName = Value
    // 4/15/2020 WO70894501 Added [NCColumn(AllowEmptyString)] Attribute
    // 3/2/2018 New [NCColumn()] attribute added. Use with NCReader() to map a 
    //     class object to a DB or File column name outside the class object.
    //      - Handles empty and nulls as NULL in the table. 
    //      - Handles nullable primitive types. 
    //      - Handles enums by converting string to enum.
    public class NCColumn : System.Attribute
    {
        // Constructors
        public NCColumn() { }
        /// <summary>
        /// Leaves ConditionalName null and both flags false. The flags can still be set as named
        /// arguments on the attribute, as in [NCColumn("Code", AllowEmptyString = true)].
        /// </summary>
        public NCColumn(string name) { Name = name; }
        /// <summary>
        /// Sets the column name and the condition column together. AllowEmptyString and
        /// SetEnumToNullIfZero keep their false defaults unless given as named arguments.
        /// </summary>
        public NCColumn(string name, string conditionalName) { this.Name = name; this.ConditionalName = conditionalName; }

        // Mandatory. The column name.
        // If the value is "", no DB lookup is executed, but the data will be 
        // accessible to the calling program.
        public string Name { get; set; }

        // 1/7/2021 NCColumn(ConditionalName) Attribute for conditional joins based on ConditionalName = Value, for example
        // MessageFormat = 'HTML' OR MessageFormat = 'PARTIALHTML'
        public string ConditionalName { get; set; }

        // 4/15/2020 WO70894501 Added [NCColumn(AllowEmptyString)] Attribute
        // AllowEmptyString = true allows empty string as a valid value.
        // The constructor must be declared as 
        // public InvcDetail() { this.foo = "" } in the class.
        // AllowEmptyString == false is the default behavior, which is to NULL the string or eliminate blank.
        public bool AllowEmptyString { get; set; }

        // 4/15/2020 WO70894501 Added [NCColumn(SetEnumToNullIfZero)] Attribute
        // false is the default behavior, which is to instantiate class with 0 for enum.
        public bool SetEnumToNullIfZero { get; set; }
    }
}
