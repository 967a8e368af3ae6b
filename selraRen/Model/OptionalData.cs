/*
 * Holds an untyped bag of optional objects that callers query and replace by type. Type tests use
 * is, so a query for a base type also returns derived objects.
 */
using System.Collections.Generic;
using System.Linq;


namespace selraRen.Model
{
    public class OptionalData
    {
        public T[] All<T>() where T : class => optionals.Where(optional => optional is T).Select(optional => optional as T).ToArray();


        public bool First<T>(out T found) where T : class
        {
            found = optionals.FirstOrDefault(optional => optional is T) as T;
            return found != null;
        }


        readonly List<object> optionals = new List<object>();

        /// <summary>
        /// The given list itself becomes the backing store, so changes made through either
        /// reference are seen by both.
        /// </summary>
        public OptionalData(List<object> values) => optionals = values ?? new List<object>();
        
        
        internal void Replace (OptionalData freshData)
        {
            optionals.Clear();
            optionals.AddRange(freshData.optionals);
        }

        internal void AddAnother<T>(T newData) where T : class => optionals.Add(newData);

        internal void Remove<T>() where T : class
        {
            // Removes one matching object per pass until First finds none, so every object of type
            // T is removed.
            while (true)
            {
                T encounter = First<T>(out T found) ? found : null;
                if (encounter == null)
                {
                    break;
                }

                optionals.Remove(encounter);
            }
        }

        public void SetOneAndOnly<T> (T newData) where T : class
        {
            Remove<T>();
            optionals.Add(newData);

        }
    }
}
