// Stand-in for Windows' explorer.exe (absent here): UpdateHelper calls Process.Start("explorer.exe", url)
// to open a web page. This prints the URL and appends it to explorer.log in the working folder.
using System;
using System.IO;

static class Program
{
    static void Main(string[] args)
    {
        var url = string.Join(" ", args);
        Console.WriteLine("explorer: " + url);
        File.AppendAllText("explorer.log", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + url + Environment.NewLine);
    }
}
