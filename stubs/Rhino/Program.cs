// Stand-in for Rhino, the host program: loads the plug-in (.rhp) named on the command line, then runs each
// command name typed on standard input; a command's prompts take the lines that follow.
using System;
using Rhino;
using Rhino.PlugIns;

if (args.Length != 1)
{
    Console.WriteLine("usage: mono Rhino.exe PLUGIN.rhp");
    return 2;
}
if (!PlugIn.LoadPlugIn(args[0], out _)) return 1;
for (string line; (line = Console.ReadLine()) != null;)
{
    if (line.Trim().Length > 0) RhinoApp.RunScript(line.Trim(), true);
}
return 0;
