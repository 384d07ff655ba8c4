// Stand-in installer named by the stand-in update feed (feed.json): no release server or real
// installer exists here. It only records that the update job started it.
using System;
using System.IO;

class Setup
{
    static void Main()
    {
        var line = $"{DateTime.Now:s} instalador (stand-in) iniciado: {typeof(Setup).Assembly.Location}";
        Console.WriteLine(line);
        File.AppendAllText(Path.Combine(Path.GetTempPath(), "OCRNotesTray-Setup.log"), line + Environment.NewLine);
    }
}
