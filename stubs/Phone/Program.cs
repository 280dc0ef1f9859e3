// Stands in for the app's platform start on a phone (an iOS head's AppDelegate), then reads one command a
// line and prints what the phone shows after it (Phone.cs).
using System;
using System.IO;
using StandIn;

string Arg(string name) => Array.IndexOf(args, name) is var i && i >= 0 && i + 1 < args.Length ? args[i + 1] : null;

var phone = new Phone();
Console.Write(phone.Start(Arg("--api") ?? "http://127.0.0.1:5080/",
    Arg("--props") ?? Path.Combine(AppContext.BaseDirectory, "phone.props"), Arg("--store")));
string line;
while (!phone.Closed && (line = Console.ReadLine()) != null)
{
    if (Console.IsInputRedirected) Console.WriteLine("> " + line);   // so a piped session reads as a transcript
    Console.Write(phone.Do(line));
}
if (!phone.Closed)
    Console.Write(phone.Do("quit"));
