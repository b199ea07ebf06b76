// Stands in for the maker's data tool: turns the readable proto source into the packed data file
// (layout documented on ProtoDatabase), through the core types' own Save and the wire forms in
// Wire.cs. Each proto's values are listed in the source in the order its Load reads them, each
// with its wire type.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using EVVONEX.Core.Collections;
using EVVONEX.Core.Math;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace ProtoDataTool
{
    /// <summary>
    /// Source format, line by line ('#' opening a token starts a comment):
    ///   [category]                      the instances that follow belong to this data category
    ///   = name [deleted] [ungrantable] [values]  a new instance; its ProtoBase header (id,
    ///                                   Deleted, Grantable) is written first
    ///   [globals]                       the values that follow are the ProtoGameGlobals record
    ///   type:value ...                  values, in Load order:
    ///     b bool, i 7-bit int, i32 raw Int32, p positive int, n none-or-positive int, c count,
    ///     byte, f float, s string, so string-or-empty, id nullable id string (for s, so and id
    ///     "-" is empty or null), fpn fixed point, ts TimeSpan in seconds, v Vec2i16 "x,y", f3
    ///     FVector3 "x,y,z", bv32/bv64 set bit indices "1,4" ("-" for none), res RTSResource name,
    ///     ref ProtoId "category/name" ("-" for null), loc localized text ("-" for none), ver
    ///     version number, rcr RuntimeCardReference "cards/card,category/associated,stars";
    ///     rep:N writes the next value N times.
    /// Values holding spaces are quoted: s:"Town Hall".
    /// </summary>
    public static class Packer
    {
        sealed class Instance
        {
            public string Name;
            public bool Deleted;
            public bool Grantable = true;
            public List<string> Tokens = new List<string>();
        }

        sealed class Category
        {
            public string Name;
            public List<Instance> Instances = new List<Instance>();
        }

        public static byte[] Pack(string source)
        {
            var categories = new List<Category>();
            var globals = new List<string>();
            List<string> target = null;
            Category category = null;
            int lineNumber = 0;
            foreach (var rawLine in source.Split('\n'))
            {
                ++lineNumber;
                var tokens = Tokenize(rawLine.TrimEnd('\r'));
                if (tokens.Count == 0)
                {
                    continue;
                }

                if (tokens[0].StartsWith("[") && tokens[0].EndsWith("]"))
                {
                    string name = tokens[0].Substring(1, tokens[0].Length - 2);
                    if (name == "globals")
                    {
                        category = null;
                        target = globals;
                    }
                    else
                    {
                        category = new Category { Name = name };
                        categories.Add(category);
                        target = null;
                    }
                }
                else if (tokens[0] == "=")
                {
                    if (category == null || tokens.Count < 2)
                    {
                        throw new FormatException("line " + lineNumber + ": instance outside a category");
                    }
                    var instance = new Instance { Name = tokens[1] };
                    category.Instances.Add(instance);
                    target = instance.Tokens;
                    for (int i = 2; i < tokens.Count; ++i)
                    {
                        if (tokens[i] == "deleted")
                        {
                            instance.Deleted = true;
                        }
                        else if (tokens[i] == "ungrantable")
                        {
                            instance.Grantable = false;
                        }
                        else
                        {
                            target.Add(tokens[i]);
                        }
                    }
                }
                else
                {
                    if (target == null)
                    {
                        throw new FormatException("line " + lineNumber + ": values outside an instance");
                    }
                    target.AddRange(tokens);
                }
            }

            return Write(categories, globals);
        }

        /// <summary>
        /// Splits on whitespace outside quotes and drops comments.
        /// </summary>
        static List<string> Tokenize(string line)
        {
            var tokens = new List<string>();
            var current = new StringBuilder();
            bool quoted = false;
            bool any = false;
            for (int i = 0; i < line.Length; ++i)
            {
                char ch = line[i];
                if (quoted)
                {
                    if (ch == '\\' && i + 1 < line.Length)
                    {
                        char next = line[++i];
                        current.Append(next == 'n' ? '\n' : next);
                    }
                    else if (ch == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        current.Append(ch);
                    }
                }
                else if (ch == '"')
                {
                    quoted = true;
                    any = true;
                }
                else if (ch == '#' && !any)
                {
                    // A comment starts at a '#' that opens a token; inside one ("s:#FFFFFF") it
                    // is text.
                    break;
                }
                else if (char.IsWhiteSpace(ch))
                {
                    if (any)
                    {
                        tokens.Add(current.ToString());
                        current.Clear();
                        any = false;
                    }
                }
                else
                {
                    current.Append(ch);
                    any = true;
                }
            }
            if (any)
            {
                tokens.Add(current.ToString());
            }
            return tokens;
        }

        static byte[] Write(List<Category> categories, List<string> globals)
        {
            var context = new Context(categories);
            var output = new MemoryStream();
            var writer = new BinaryWriter(output, Encoding.UTF8);
            Wire.Version(writer, Wire.cDataVersion);

            Wire.Int(writer, categories.Count);
            foreach (var category in categories)
            {
                writer.Write(category.Name);
                Wire.Int(writer, category.Instances.Count);
                foreach (var instance in category.Instances)
                {
                    writer.Write(instance.Name);
                }
            }

            foreach (var category in categories)
            {
                foreach (var instance in category.Instances)
                {
                    string owner = category.Name + "/" + instance.Name;
                    WriteBody(writer, body =>
                    {
                        context.WriteId(body, owner);
                        body.Write(instance.Deleted);
                        body.Write(instance.Grantable);
                        context.WriteValues(body, instance.Tokens, owner);
                    });
                }
            }

            WriteBody(writer, body => context.WriteValues(body, globals, "globals"));

            Wire.Int(writer, context.Strings.Count);
            foreach (var pair in context.Strings)
            {
                Wire.Int(writer, pair.Key);
                writer.Write(pair.Value);
            }

            writer.Flush();
            return output.ToArray();
        }

        /// <summary>
        /// Writes a body prefixed by its length in bytes.
        /// </summary>
        static void WriteBody(BinaryWriter writer, Action<BinaryWriter> write)
        {
            var stream = new MemoryStream();
            var body = new BinaryWriter(stream, Encoding.UTF8);
            write(body);
            body.Flush();
            Wire.Int(writer, (int)stream.Length);
            writer.Write(stream.ToArray());
        }

        sealed class Context
        {
            /// <summary>
            /// Database id of each "category/name": (category slot in the header, position in it).
            /// </summary>
            readonly Dictionary<string, KeyValuePair<int, int>> mIds = new Dictionary<string, KeyValuePair<int, int>>();
            public readonly SortedDictionary<int, string> Strings = new SortedDictionary<int, string>();

            public Context(List<Category> categories)
            {
                for (int slot = 0; slot < categories.Count; ++slot)
                {
                    var instances = categories[slot].Instances;
                    for (int i = 0; i < instances.Count; ++i)
                    {
                        mIds[categories[slot].Name + "/" + instances[i].Name] = new KeyValuePair<int, int>(slot, i);
                    }
                }
            }

            /// <summary>
            /// A ProtoId as ProtoId.Save writes it while the database is written: a presence flag,
            /// then ProtoDatabase.SaveDbId's (slot, position).
            /// </summary>
            public void WriteId(BinaryWriter writer, string path)
            {
                if (path == "-")
                {
                    writer.Write(false);
                    return;
                }

                KeyValuePair<int, int> id;
                if (!mIds.TryGetValue(path, out id))
                {
                    throw new FormatException("Unknown proto " + path);
                }
                writer.Write(true);
                Wire.Int(writer, id.Key);
                Wire.Int(writer, id.Value);
            }

            static int Int(string value)
            {
                return int.Parse(value, CultureInfo.InvariantCulture);
            }

            static int Positive(int value)
            {
                if (value < 0)
                {
                    throw new FormatException("Not a positive value: " + value);
                }
                return value;
            }

            static int[] Ints(string value)
            {
                if (value == "-")
                {
                    return new int[0];
                }
                var parts = value.Split(',');
                var result = new int[parts.Length];
                for (int i = 0; i < parts.Length; ++i)
                {
                    result[i] = Int(parts[i]);
                }
                return result;
            }

            static FixedPointNumber Fpn(string value)
            {
                FixedPointNumber result;
                if (!FixedPointNumber.TryParse(value, out result))
                {
                    throw new FormatException("Not a fixed point number: " + value);
                }
                return result;
            }

            public void WriteValues(BinaryWriter writer, List<string> tokens, string owner)
            {
                int repeat = 1;
                foreach (var token in tokens)
                {
                    if (token.StartsWith("rep:"))
                    {
                        repeat = Int(token.Substring(4));
                        continue;
                    }

                    int colon = token.IndexOf(':');
                    if (colon <= 0)
                    {
                        throw new FormatException(owner + ": value without a type: " + token);
                    }
                    string type = token.Substring(0, colon);
                    string value = token.Substring(colon + 1);
                    try
                    {
                        for (; repeat > 0; --repeat)
                        {
                            WriteValue(writer, type, value);
                        }
                        repeat = 1;
                    }
                    catch (Exception e) when (!(e is FormatException))
                    {
                        throw new FormatException(owner + ": bad value " + token, e);
                    }
                }
            }

            void WriteValue(BinaryWriter writer, string type, string value)
            {
                switch (type)
                {
                    case "b": writer.Write(bool.Parse(value)); break;
                    case "i": Wire.Int(writer, Int(value)); break;
                    case "i32": writer.Write(Int(value)); break;
                    case "p": Wire.Int(writer, Positive(Int(value))); break;
                    case "n": Wire.NoneOrPositive(writer, Int(value)); break;
                    case "c": Wire.Int(writer, Positive(Int(value))); break;
                    case "byte": writer.Write(byte.Parse(value, CultureInfo.InvariantCulture)); break;
                    case "f": writer.Write(float.Parse(value, CultureInfo.InvariantCulture)); break;
                    case "s": writer.Write(value == "-" ? string.Empty : value); break;
                    case "so": Wire.StringOrEmpty(writer, value == "-" ? string.Empty : value); break;
                    case "id": Wire.Id(writer, value == "-" ? null : value); break;
                    case "fpn": Fpn(value).Save(writer); break;
                    case "ts": Wire.TimeSpan(writer, TimeSpan.FromSeconds(double.Parse(value, CultureInfo.InvariantCulture))); break;
                    case "v":
                    {
                        var xy = Ints(value);
                        new Vec2i16(xy[0], xy[1]).Save(writer);
                        break;
                    }
                    case "f3":
                    {
                        var parts = value.Split(',');
                        new FVector3(Fpn(parts[0]), Fpn(parts[1]), Fpn(parts[2])).Save(writer);
                        break;
                    }
                    case "bv32":
                    {
                        var bits = new BitVector32();
                        foreach (var bit in Ints(value))
                        {
                            bits[bit] = true;
                        }
                        bits.Save(writer);
                        break;
                    }
                    case "bv64":
                    {
                        var bits = new BitVector64();
                        foreach (var bit in Ints(value))
                        {
                            bits[bit] = true;
                        }
                        bits.Save(writer);
                        break;
                    }
                    case "res": writer.Write((byte)(RTSResource)Enum.Parse(typeof(RTSResource), value)); break;
                    case "ref": WriteId(writer, value); break;
                    case "loc":
                    {
                        int hash = 0;
                        if (value != "-")
                        {
                            hash = Wire.StringId(value);
                            Strings[hash] = value;
                        }
                        Wire.Int(writer, hash);
                        break;
                    }
                    case "ver": Wire.Version(writer, Int(value)); break;
                    case "rcr":
                    {
                        // RuntimeCardReference's own Save layout: version, card, associated proto,
                        // stars.
                        var parts = value.Split(',');
                        writer.Write((ushort)5);
                        WriteId(writer, parts[0]);
                        WriteId(writer, parts[1]);
                        Wire.Int(writer, Positive(Int(parts[2])));
                        break;
                    }
                    default:
                        throw new FormatException("Unknown value type " + type);
                }
            }
        }
    }
}
