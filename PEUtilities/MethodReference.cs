namespace PEUtilities
{
    /// <summary>
    /// A referenced method by its full name, as listed in the MethodRef table.
    /// </summary>
    public class MethodReference
    {
        public string Name { get; set; }

        public MethodReference(string name)
        {
            Name = name;
        }
    }
}
