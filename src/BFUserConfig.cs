/*
 * Reads debug-channel filter settings from a key=value text file at Assets/user.cfg, resolved
 * against the process working directory. LoadConfigFile feeds each line to ProcessLine, which
 * skips '#' comment lines and lines with no usable '=', then stores the values of the two
 * recognized keys in the public fields.
 */
using UnityEngine;
using System.IO;
using System.Text;

public class BFUserConfig
{
    public string mExcludeDebugChannels;
    public string mIncludeDebugChannels;

    public BFUserConfig()
    {
    }

    public void LoadConfigFile()
    {
        try
        {
            // Encoding.Default decodes with the platform's default code page. If opening or
            // reading fails, the catch below logs the exception and leaves both fields null.
            StreamReader sr = new StreamReader("Assets/user.cfg", Encoding.Default);
            string line = sr.ReadLine();
            while (line != null)
            {
                ProcessLine(line);
                line = sr.ReadLine();
            }
        }
        catch (System.Exception e)
        {
            System.Console.WriteLine("Could not load user.cfg  Add one under Assets if you want to change debug filtering.\n{0}", e);
        }
    }

    private void ProcessLine(string line)
    {
        // Empty lines are not valid.  Lines can't start with # or =.
        if (line[0] == '#')
        {
            return;
        }
        int i = line.IndexOf('=');
        // IndexOf returns -1 when there is no '=' and 0 when '=' is the first character, so both
        // cases are skipped.
        if (i <= 0)
        {
            return;
        }
        // Everything up to the '=' is the key.
        string key = line.Substring(0, i);
        // Everything after the '=' is the string value.
        string value = line.Substring(i + 1);

        // Keys are matched exactly and are not trimmed, so "IncludeDebugChannels =x" matches
        // nothing. Only the first '=' splits the line: "IncludeDebugChannels=a=b" stores "a=b".
        // Unknown keys are ignored, and a repeated key keeps its last value.
        switch (key)
        {
            case "IncludeDebugChannels":
                mIncludeDebugChannels = value;
                break;
            case "ExcludeDebugChannels":
                mExcludeDebugChannels = value;
                break;
        }
    }
}
