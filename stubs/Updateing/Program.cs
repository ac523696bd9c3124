// Stand-in for the updater Updateing.exe (not in these files): UpdateHelper.updateFromZip starts it with
//   -k "Platform" -m "from|to" -v "version" -e "Platform.exe updatingcount=N" -p "..." -i "update ini"
// when files could not be replaced. This moves every file under "from" into "to", writes -v into the
// ini's [update] version and updatetime, and exits; it does not restart -e.
using System;
using System.IO;
using Selnevio.Common.Resources;

static class Program
{
    static int Main(string[] args)
    {
        string arg(string name)
        {
            var i = Array.IndexOf(args, name);
            return i >= 0 && i + 1 < args.Length ? args[i + 1].Trim() : null;
        }
        var move = arg("-m")?.Split('|');
        if (move == null || move.Length != 2) return 1;
        string from = move[0].Trim(), to = move[1].Trim();
        foreach (var file in Directory.GetFiles(from, "*", SearchOption.AllDirectories))
        {
            var target = Path.Combine(to, file.GetRelativePath(from, StringComparison.Ordinal));
            Directory.CreateDirectory(Path.GetDirectoryName(target));
            if (File.Exists(target)) File.Delete(target);
            File.Move(file, target);
            Console.WriteLine("Updateing: " + target);
        }
        Directory.Delete(from, true);
        if (arg("-i") != null && arg("-v") != null)
        {
            var ini = new IniClass(arg("-i"));
            ini.IniWriteValue("update", "version", arg("-v"));
            ini.IniWriteValue("update", "updatetime", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
        }
        return 0;
    }
}
