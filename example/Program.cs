// Compresses FILE into ARCHIVE, then extracts ARCHIVE into FOLDER, printing what happens.
using System;
using System.Diagnostics;

using DorbeVex.Integration.Ace;

// Needs FILE, ARCHIVE and FOLDER in that order; with fewer arguments it prints the usage line and
// exits with code 1.
if (args.Length < 3)
{
    Console.WriteLine("usage: dotnet run --project example -- FILE ARCHIVE FOLDER");
    return 1;
}

// Sends Trace output to the console, so library log lines appear alongside the progress lines.
Trace.Listeners.Add(new ConsoleTraceListener());

var wrapper = new AceWrapper();
wrapper.Progress += (value, total) => Console.WriteLine($"compress progress {value}/{total}");
wrapper.CompressFile(args[0], args[1]);

var process = new UncompressAceProcess(args[1], args[2]);
process.Starting += (sender, e) => Console.WriteLine("Starting");
process.Progress += (value, total) => Console.WriteLine($"extract progress {value}/{total}");
process.Finished += (sender, e) => Console.WriteLine("Finished");
process.Start();

// Extraction failures show up here in State and ErrorMessage instead of as an exception from
// Start.
Console.WriteLine($"State: {process.State}, ErrorMessage: '{process.ErrorMessage}'");
return 0;
