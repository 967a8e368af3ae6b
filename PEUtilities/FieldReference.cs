namespace PEUtilities
{
    /// <summary>
    /// A referenced field by its full name, as listed in the FieldRef table.
    /// </summary>
    public class FieldReference
    {
        public string Name { get; set; }

        public FieldReference(string name)
        {
            Name = name;
        }
    }
}
