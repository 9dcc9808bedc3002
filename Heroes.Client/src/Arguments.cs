using System;
using System.Collections.Generic;

/// <summary>
/// The player's command line by name, as Unity players take it: "-login bob -screen-width 1024".
/// A name is an argument starting with '-' (or "--"); the argument after it is its value unless it
/// is a name itself. "-name=value" works too. A name given without a value reads as "", a name not
/// given as null.
/// </summary>
public class Arguments
{
    private readonly Dictionary<string, string> _values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

    public Arguments(string[] args)
    {
        if (args == null)
        {
            return;
        }
        for (int i = 0; i < args.Length; i++)
        {
            string arg = args[i];
            if (string.IsNullOrEmpty(arg) || arg[0] != '-')
            {
                // the program's path, or a value without a name
                continue;
            }
            string name = arg.TrimStart('-');
            string value = string.Empty;
            int equals = name.IndexOf('=');
            if (equals >= 0)
            {
                value = name.Substring(equals + 1);
                name = name.Substring(0, equals);
            }
            else if (i + 1 < args.Length && !args[i + 1].StartsWith("-"))
            {
                value = args[++i];
            }
            _values[name] = value;
        }
    }

    public string this[string name]
    {
        get
        {
            string value;
            return _values.TryGetValue(name, out value) ? value : null;
        }
    }
}
