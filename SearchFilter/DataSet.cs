/*
 * Named container for the entity list that the search filter loads from JSON and saves back to it.
 */
using System.Collections.Generic;

namespace SearchFilter
{
    internal class DataSet
    {
        public string name;
        public List<Entity> entities;

        public DataSet()
        {
            entities = new List<Entity>();
        }
    }
}
