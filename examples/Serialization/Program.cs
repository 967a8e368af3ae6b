// The short example of Framework.Serialization: puts the values given on the command line into one
// form with a nested element that holds their count, writes the form to bytes, reads the bytes back
// and prints what came back.
using System;
using System.Globalization;
using System.Linq;
using Framework.Serialization;

// Each argument is an integer, another number, true/false, or else kept as text.
object Parse(string text)
{
    if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out var integer))
        return integer;
    if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
        return number;
    if (bool.TryParse(text, out var flag))
        return flag;
    return text;
}

void Print(SerializableForm form, string indent)
{
    Console.WriteLine($"{indent}{form.marker}");
    foreach (var value in form.data ?? new object[0])
        Console.WriteLine($"{indent}  {value?.GetType().Name ?? "null"}: {value}");
    foreach (var element in form.elements ?? new SerializableCollection())
        Print(element, indent + "  ");
}

var values = args.Select(Parse).ToArray();
var element = new SerializableForm(DataMarker.ObjectData, new object[] { values.Length });
var form = new SerializableForm(DataMarker.CustomUserData, values, new SerializableCollection(element));

var bytes = form.Serialize();
Console.WriteLine($"{bytes.Length} bytes");
foreach (var read in bytes.Deserialize())
    Print(read, "");
