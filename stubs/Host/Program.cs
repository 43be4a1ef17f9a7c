// Stands in for Android (the device and MAUI's Android platform): the phone's screen and touch on a console.
using System.Collections.Concurrent;
using WeltaTix.Host;

HostApp.Start();
Console.WriteLine(HostApp.Render());

// Lines are read on their own thread, so the app's timers keep running while the user thinks.
var lines = new BlockingCollection<string>();
new Thread(() =>
{
    while (Console.ReadLine() is { } line) lines.Add(line);
    lines.CompleteAdding();
}) { IsBackground = true }.Start();

while (true)
{
    string line;
    while (!lines.TryTake(out line, 10))
    {
        if (lines.IsCompleted) return;
        Loop.Main.RunOnce();
    }
    if (string.IsNullOrWhiteSpace(line) || line.TrimStart().StartsWith('#')) continue;
    Console.WriteLine("> " + line);
    if (line.Trim() == "quit") return;
    Console.WriteLine(HostApp.Do(line));
}
