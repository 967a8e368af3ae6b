// The short example of selraRen: connects to a controller device, reads its schema and its
// application, prints the libraries and the element tree with slot values, and disconnects.
using System;
using System.Linq;
using selraRen;
using selraRen.Model;

if (args.Length < 4)
{
    Console.Error.WriteLine("usage: DeviceClient <host> <port> <user name> <password>");
    return 2;
}

Log.OnNewEntry += (message, level) => Console.WriteLine($"  log [{level}] {message}");

var device = new RemoteDevice(args[0], int.Parse(args[1]));
var handshake = await device.Connect(args[2], args[3]);
Console.WriteLine($"Connect: {handshake}");
if (handshake != RemoteDevice.HandshakeResult.Authorized)
    return 1;

var isRead = await device.ReadSchema() && await device.ReadApplication();
if (isRead)
{
    Console.WriteLine("Libraries:");
    foreach (var library in device.Cache.Schema.Libraries)
        Console.WriteLine($"  {library.Name} {library.Version}{(library.IsDeliveredWithSystem ? " (system)" : "")}");

    void Print(Element element, string indent)
    {
        Console.WriteLine($"{indent}{element.Name} <{element.Prototype?.ClassName}>");
        foreach (var slot in element.Slots)
            Console.WriteLine($"{indent}   {slot}");
        foreach (var child in element.Children)
            Print(child, indent + "  ");
    }

    Console.WriteLine("Application:");
    foreach (var root in device.Cache.Application.Where(element => element.Parent == null))
        Print(root, "  ");
}

// The request thread keeps the process alive until the device is disconnected.
device.Disconnect();
return isRead ? 0 : 1;
