// The phone: dotnet run --project stubs/Device [-- --storage DIR]. It launches the app, prints the
// screen, then reads commands (shared/phone.md), one a line, until quit or the end of input.
using System;
using System.IO;
using Phone;

var storage = args.Length >= 2 && args[0] == "--storage"
    ? args[1]
    : Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".almohaseb3-phone");
using var phone = Handset.Start(storage);
Console.WriteLine(phone.FirstFrame);
if (phone.Screen != phone.FirstFrame)
{
    Console.WriteLine(phone.Screen);
}
string line;
while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
{
    if (Console.IsInputRedirected)
    {
        Console.WriteLine("> " + line);
    }
    Console.WriteLine(phone.Do(line));
}
