using System;
using System.Linq;

namespace selraRen.Model
{
	/// <summary>
	/// Data structure that manages NEE entries 
	/// as they are read and written in SelraRen .iF files
	/// </summary>
	public class NeeAttribute {
		/// <summary>
		/// The data associated with this attribute
		/// </summary>
		private readonly WriteableAttribute data;

		/// <summary>
		/// Name of the attribute
		/// </summary>
		public string Name
		{
			get 
			{
				return data.name;
			}
		}

		/// <summary>
		/// Return the attribute's value as an object
		/// </summary>
		public object ValueObject
		{
			get
			{
				return data.value;
			}
		}

		/// <summary>
		/// What type the value of this attribute is
		/// </summary>
		public Type ValueType
		{
			get 
			{
				// Throws NullReferenceException when the value is null; ValueObject and Value<T>
				// do not.
				return data.value.GetType();
			}
		}

		/// <summary>
		/// Return this attribute's value as a strong type
		/// </summary>
		/// <typeparam name="T">The type to coerce the value into</typeparam>
		public T Value<T>() {
			// A null value or one of another type yields default(T) instead of throwing, so
			// callers cannot tell a missing value from a real default such as 0 or false.
			if (!(data.value is T)) {
				return default(T);
			}

			return (T)data.value;
		}

		/// <summary>
		/// Construct an attribute instance from raw data
		/// </summary>
		public NeeAttribute(WriteableAttribute withData) {
			this.data = withData;
		}

		/// <summary>
		/// Produce a string representation of this attribute
		/// </summary>
		public override string ToString()
		{
			// A null value prints as empty parentheses, e.g. "Width()".
			return string.Format("{0}({1})", Name, ValueObject);
		}
	}
}
