/*
 * Writes a Choice into a form marked DynamicChoice and reads one back. The writer stores the slot,
 * the lexicon id, the name shown for unknown values, the allowed values, their display names and a
 * persistent id. The reader uses the first five elements and an optional editable flag at index 6,
 * and reports any failure as false with null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Framework.Serialization;
using selraRen.Model;

namespace selraRen
{
	public static class NotationOfDynamicChoice
	{
		/// <summary>
		/// The reader takes index 0 as the slot, a byte, and index 1 as the lexicon id; the slot is
		/// written as 0.
		/// </summary>
		public static SerializableForm WithChoice(this SerializableForm.StaticExtensionAnchor _, Choice toBeSerialized, ulong persistentId = 0)
		{
			var namesOfValues = toBeSerialized.AllowedChoicesNames();
			var valuesForNames = GetValuesForNames(toBeSerialized, namesOfValues);

			return new SerializableForm(DataMarker.DynamicChoice, new object[] 
			{
				(byte)0,
				toBeSerialized.Id,
				toBeSerialized.DisplayNameForUnknownValue(),
				valuesForNames, 
				namesOfValues, 
				persistentId
			});
		}

		/// <summary>
		/// Values are taken in the same order as the names, so the two arrays pair by index.
		/// </summary>
		private static object[] GetValuesForNames(Choice choice, string[] displayNames)
		{
			var valuesForNames = new object[displayNames.Length];
			for (var i = 0; i < displayNames.Length; ++i)
				valuesForNames[i] = choice.ValueForChoice(displayNames[i]);
			return valuesForNames;
		}

		public static bool ExtractDynamicChoice(this SerializableForm form, out Choice extracted)
		{
			// An empty or missing lexicon id falls back to the slot number as text.
			string GenuineId(byte slotIndex, string explicitId)
				=> !string.IsNullOrEmpty(explicitId) ? explicitId : slotIndex.ToString();

			// Duplicate values make Dictionary.Add throw, which fails the whole read; a null
			// values array gives an empty dictionary.
			Dictionary<object, string> CombineValuesAndTheirNames(object[] values, string[] names)
			{
				var result = new Dictionary<object, string>();
				for (var i = 0; i < values?.Length; ++i)
					result.Add(values[i], names[i]);
				return result;
			}

			// Only a lexicon whose id contains "labels" can be read-only, and only when a seventh
			// element holds false; the writer emits six elements, so its own output reads back as
			// editable.
			bool IsEditable(string lexiconId)
			{
				if (lexiconId?.Contains("labels") != true)
					return true;

				if (form.data.Length < 7)
					return true;

				return (bool)form.data[6];
			}

			try
			{
				if (form.marker != DataMarker.DynamicChoice)
					throw new ArgumentException("wrong marker");

				var slotIndex = (byte)form.data[0];
				var lexiconId = (string)form.data[1];
				var nameForUnknownValue = (string)form.data[2];
				var values = (Object[])form.data[3];
				var names = (string[])form.data[4];

				var isEditable = IsEditable(lexiconId);

				extracted = new Choice(
					CombineValuesAndTheirNames(values, names), 
					nameForUnknownValue,
					GenuineId(slotIndex, lexiconId),
					isEditable
				);
				return true;
			}
			catch
			{
				extracted = null;
				return false;
			}
		}
	}
}
