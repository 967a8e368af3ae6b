// The short example of SearchFilter: loads a data set from a JSON file, lists its entities, prints
// the suggestions for each typed input, then learns the first suggestion of the last input and
// prints that input's suggestions again. Learn writes the data set to .\home\unitsData.json.
using System;
using System.Collections.Generic;
using System.IO;

if (args.Length < 2)
{
    Console.Error.WriteLine("usage: SearchFilter <data set.json> <input> [more inputs]");
    return 2;
}

var filter = SearchFilter.SearchFilter.GetFromJsonString(File.ReadAllText(args[0]));
Console.WriteLine("entities:");
foreach (var (displayName, id) in filter.ProvideAllEntitiesDisplayNamesAndIds())
    Console.WriteLine($"  {id}: {displayName}");

List<string> suggestions = null;
for (var i = 1; i < args.Length; i++)
{
    suggestions = filter.Suggestions(args[i]);
    Console.WriteLine($"\"{args[i]}\": {string.Join(", ", suggestions)}");
}

var last = args[^1];
if (suggestions.Count == 0)
    return 0;
filter.Learn(suggestions[0], last);
Console.WriteLine($"learned \"{suggestions[0]}\" for \"{last}\"");
Console.WriteLine($"\"{last}\": {string.Join(", ", filter.Suggestions(last))}");
return 0;
