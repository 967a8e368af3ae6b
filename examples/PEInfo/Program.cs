// The short example of PEUtilities and LibraryUtilities: reads a .pe library file with PEParser, or
// any other file as a resource package with PRFile, and prints what the file holds.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LibraryUtilities;
using PEUtilities;

if (args.Length < 1)
{
    Console.Error.WriteLine("usage: PEInfo <file.pe | resource package file>");
    return 2;
}

if (Path.GetExtension(args[0]) == ".pe")
{
    var parser = new PEParser(args[0]);
    Console.WriteLine($"valid: {parser.IsValid}");
    if (!parser.IsValid)
        return 1;
    Console.WriteLine($"name: {parser.GetAssemblyName()}");
    Console.WriteLine($"version: {parser.GetAssemblyVersion()}");
    Console.WriteLine("assembly references:");
    foreach (var reference in parser.GetAssemblyReferences())
        Console.WriteLine($"  {reference.Name} {reference.Version}");

    // A type's lists are null when it has no such members.
    void Print(string kind, IEnumerable<string> names)
    {
        if (names != null)
            Console.WriteLine($"    {kind}: {string.Join(", ", names)}");
    }

    Console.WriteLine("type definitions:");
    foreach (var type in parser.GetTypeDefinitions())
    {
        Console.WriteLine($"  {type.Name}");
        Print("virtual methods", type.VirtualMethods?.Select(method => method.Name));
        Print("instance methods", type.InstanceMethods?.Select(method => method.Name));
        Print("static methods", type.StaticMethods?.Select(method => method.Name));
        Print("static fields", type.StaticFields?.Select(field => field.Name));
        Print("instance fields", type.InstanceFields?.Select(field => field.Name));
    }
    return 0;
}

var package = new PRFile(args[0]);
Console.WriteLine($"valid: {package.IsValid}");
if (!package.IsValid)
    return 1;
Console.WriteLine($"name: {package.Name}");
Console.WriteLine($"version: {package.Version}");
Console.WriteLine("resource files:");
foreach (var file in package.ResourceFiles)
    Console.WriteLine($"  {file.Name}: flags {file.FileFlags}, offset {file.Offset}, size {file.Size}");
return 0;
