/*
 * Main runs every argument through Parse, including the first one again, and compares each
 * resulting BWVersion with the parsed first argument.
 */
using System;
using BWUtilEx;

// Parses the versions given on the command line ("name:a.b.c.d" or "a.b.c.d"), prints them and
// compares each with the first.
class Program
{
    static BWVersion Parse(string arg)
    {
        int colon = arg.IndexOf(':');
        var v = new BWVersion(colon < 0 ? arg : arg.Substring(colon + 1));
        if (colon > 0) v.Name = arg.Substring(0, colon);
        return v;
    }

    static int Main(string[] args)
    {
        if (args.Length == 0) { Console.WriteLine("usage: BWUtilExExample [name:]a.b.c.d ..."); return 1; }
        BWVersion first = Parse(args[0]);
        foreach (string arg in args)
        {
            BWVersion v = Parse(arg);
            v.ReleaseDate = first.ReleaseDate;
            int cmp = v.CompareTo(first);
            // Any result other than the three named constants is printed as EQUALS.
            string rel = cmp == BWVersion.INCOMPATIBLE ? "INCOMPATIBLE" : cmp == BWVersion.LOWER_THAN ? "LOWER_THAN"
                       : cmp == BWVersion.GREATER_THAN ? "GREATER_THAN" : "EQUALS";
            Console.WriteLine("{0,-16} {1}  vs {2}: {3}", arg, v.LongVersionString, args[0], rel);
        }
        return 0;
    }
}
