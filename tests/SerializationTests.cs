/*
 * Round-trips serializable forms and collections through Serialize and Deserialize. The results
 * are compared with AssertSame, which walks forms, collections and arrays recursively and insists
 * on exact runtime types. EveryValueKind builds one form holding a value of each supported kind
 * plus a two-level element tree, and it feeds both the round trip and the truncation test. The
 * last test pins which data markers count as requests.
 */
using System;
using System.IO;
using System.Linq;
using Framework.Serialization;
using Xunit;

namespace Tests
{
    public class SerializationTests
    {
        /// <summary>
        /// A UTC moment, so the round trip can be checked for its Kind as well as its ticks.
        /// </summary>
        static readonly DateTime Moment = new DateTime(2026, 12, 13, 8, 30, 0, DateTimeKind.Utc);

        /// <summary>
        /// Holds signed and unsigned values past 16 and 32 bits, a NaN, non-ASCII text, a nested
        /// form and collection, and arrays, one of which holds a null.
        /// </summary>
        static SerializableForm EveryValueKind() => new SerializableForm(DataMarker.ObjectData, new object[]
            {
                null, true, (byte)7, (short)-3, (ushort)3, -70000, 70000u, -5000000000L, 5000000000UL, 1.5f, double.NaN,
                "Ünïcødé ✓", Moment, DataMarker.Schedule, typeof(double),
                new SerializableForm(DataMarker.Tag, new object[] { "inner" }),
                new SerializableCollection(new SerializableForm(DataMarker.TagValue)),
                new byte[] { 1, 2, 3 }, new[] { "a", "b" }, new uint[] { 4, 5 }, new object[] { (ushort)6, "x", null },
            },
            new SerializableCollection(new SerializableForm(DataMarker.TreeData, new object[] { 1.25 },
                new SerializableCollection(new SerializableForm(DataMarker.SlotsValuesData, new object[] { "deep" })))));

        /// <summary>Values compare with their exact boxed types; forms and collections compare by content.</summary>
        internal static void AssertSame(object expected, object actual)
        {
            switch (expected)
            {
                case SerializableForm form:
                    var other = Assert.IsType<SerializableForm>(actual);
                    Assert.Equal(form.marker, other.marker);
                    AssertSame(form.data, other.data);
                    // Elements pass through ToArray so that absent collections compare as null
                    // against null and present ones compare element by element.
                    AssertSame(form.elements?.ToArray(), other.elements?.ToArray());
                    break;
                case SerializableCollection forms:
                    AssertSame(forms.ToArray(), Assert.IsType<SerializableCollection>(actual).ToArray());
                    break;
                case null:
                    Assert.Null(actual);
                    break;
                // byte[] and string[] fall through to the default case and must come back as those
                // same array types.
                case Array items when !(items is byte[] || items is string[]):
                    // Value arrays come back as object[]; form lists are the test's own ToArray.
                    Assert.IsType(items is SerializableForm[] ? typeof(SerializableForm[]) : typeof(object[]), actual);
                    var read = (Array)actual;
                    Assert.Equal(items.Length, read.Length);
                    for (int i = 0; i < read.Length; i++)
                        AssertSame(items.GetValue(i), read.GetValue(i));
                    break;
                default:
                    // A boxed value must keep its exact type. Assert.Equal then compares it
                    // through Equals, under which NaN equals NaN.
                    Assert.IsType(expected.GetType(), actual);
                    Assert.Equal(expected, actual);
                    break;
            }
        }

        [Fact]
        public void FormsWithEveryValueKindComeBackEqual()
        {
            var form = EveryValueKind();
            var read = Assert.Single(form.Serialize().Deserialize());
            AssertSame(form, read);
            // DateTime equality ignores Kind, so Kind is checked on its own. Index 12 is Moment.
            Assert.Equal(DateTimeKind.Utc, ((DateTime)read.data[12]).Kind);
        }

        [Fact]
        public void CollectionsKeepOrderAndNulls()
        {
            var forms = new SerializableCollection(new SerializableForm(DataMarker.Response),
                new SerializableForm(DataMarker.ErrorData, new object[] { "e" }, new SerializableCollection()),
                new SerializableForm(DataMarker.TreeData, null, null));
            // The third form has null data and null elements, and both must come back null.
            var read = Deserialization.Deserialize(forms.Serialize());
            AssertSame(forms, read);

            // Filter keeps collection order, not argument order, so Response comes before TreeData
            // although it is asked for second.
            Assert.Equal(new[] { DataMarker.Response, DataMarker.TreeData },
                forms.Filter(DataMarker.TreeData, DataMarker.Response).Select(form => form.marker));
            Assert.Empty(forms.Filter(DataMarker.Tag));
        }

        [Fact]
        public void BytesThatEndEarlyThrow()
        {
            var bytes = EveryValueKind().Serialize();
            // Cuts the bytes after 1 byte, after 5 bytes, at half, and before the last byte. Each
            // cut must throw EndOfStreamException or a type derived from it.
            foreach (var length in new[] { 1, 5, bytes.Length / 2, bytes.Length - 1 })
                Assert.ThrowsAny<EndOfStreamException>(() => bytes.Take(length).ToArray().Deserialize());
        }

        [Fact]
        public void OnlyRequestsAndCommonStructuresMarkARequest()
        {
            // Request markers and the trend-clear structure count as requests. Responses, tree
            // data, slot schemas and custom user data do not.
            Assert.True(DataMarker.ConnectRequest.IsMarkingRequest());
            Assert.True(DataMarker.TrendClearData.IsMarkingRequest());
            Assert.False(DataMarker.Response.IsMarkingRequest());
            Assert.False(DataMarker.TreeData.IsMarkingRequest());
            Assert.False(DataMarker.SlotSchema.IsMarkingRequest());
            Assert.False(DataMarker.CustomUserData.IsMarkingRequest());
        }
    }
}
