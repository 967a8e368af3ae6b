namespace PEUtilities
{
    /// <summary>
    /// A referenced type by its full name, as listed in the TypeRef table.
    /// </summary>
    public class TypeReference
    {
        public string Name { get; set; }

        public TypeReference(string name)
        {
            Name = name;
        }
    }
}
