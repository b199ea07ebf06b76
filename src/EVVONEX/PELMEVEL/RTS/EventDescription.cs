using System;
using System.Collections.Generic;
using System.IO;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Serialization;

namespace EVVONEX.PELMEVEL.RTS
{
    /// <summary>
    /// Stores an in game quest event (e.g. "you reached level 2")
    /// </summary>
    public sealed class EventDescription : IRegisteredSerializable
    {
        /// <summary>
        /// Always four fields once built by the four-field constructor; Matches indexes 0 to 3 and
        /// throws on fewer.
        /// </summary>
        public List<string> Fields = new List<string>(4);


        public EventDescription()
        {
        }


        public EventDescription(string domain, string kingdom = "", string phylum = "", string family = "")
        {
            Fields.Add(domain);
            Fields.Add(kingdom);
            Fields.Add(phylum);
            Fields.Add(family);
        }


        public EventDescription(EventDescription desc)
        {
            Fields = new List<string>(desc.Fields);
        }

        /// <summary>
        /// Returns 0 if the events do not match, 1 if they match for certain and more than 1 if they match and have a quantity value
        /// </summary>
        public int Matches(EventDescription desc)
        {
            // Starts at 1, a plain match; a '#' field can replace it with the number parsed from
            // the other side.
            int dimensionMatches = 1;
            for (int i = 0; i < 4; ++i)
            {
                bool isWildCardNoUnknownNumber = false, isMetKeyWordComparitionFlag = false;
                // An empty field on either side is a wildcard that matches anything in that slot.
                if (string.IsNullOrEmpty(Fields[i]))
                {
                    isWildCardNoUnknownNumber = true;
                }
                else if (Fields[i].Contains("#"))
                {
                    isWildCardNoUnknownNumber = true;

                    //super special clause: (X) will capture the number if found and give it to the next queue entry as it is reset
                    int.TryParse(desc.Fields[i], out dimensionMatches);
                }

                if (string.IsNullOrEmpty(desc.Fields[i]))
                {
                    isWildCardNoUnknownNumber = true;
                }
                else if (desc.Fields[i].Contains("#"))
                {
                    isWildCardNoUnknownNumber = true;

                    //super special clause: (X) will capture the number if found and give it to the next queue entry as it is reset
                    int.TryParse(Fields[i], out dimensionMatches);
                }

                // Comparisons apply only when desc holds the operator and this event holds the
                // value. For example 5 against ">=3" matches. ">=" and "<=" are tested before ">"
                // and "<" so the two-character operators are not cut short.
                if (!isWildCardNoUnknownNumber && !isMetKeyWordComparitionFlag)
                {
                    //HACK: this code was not made to support comparitor symbols in dimension fields
                    //      so I'm tacking in support at the end of this method, removing
                    //      the need to refactor, at the cost of code looseness and duplication
                    if (desc.Fields[i].Contains(">="))
                    {
                        int a, b;
                        // An unparsable value becomes 0, so "abc" against "<1" still matches.
                        int.TryParse(Fields[i], out a);
                        int.TryParse(desc.Fields[i].Substring(2), out b);
                        if (a >= b)
                        {
                            isMetKeyWordComparitionFlag = true;
                        }
                    }
                    else if (desc.Fields[i].Contains(">"))
                    {
                        int a, b;
                        int.TryParse(Fields[i], out a);
                        int.TryParse(desc.Fields[i].Substring(1), out b);
                        if (a > b)
                        {
                            isMetKeyWordComparitionFlag = true;
                        }
                    }
                    else if (desc.Fields[i].Contains("<="))
                    {
                        int a, b;
                        int.TryParse(Fields[i], out a);
                        int.TryParse(desc.Fields[i].Substring(2), out b);
                        if (a <= b)
                        {
                            isMetKeyWordComparitionFlag = true;
                        }
                    }
                    else if (desc.Fields[i].Contains("<"))
                    {
                        int a, b;
                        int.TryParse(Fields[i], out a);
                        int.TryParse(desc.Fields[i].Substring(1), out b);
                        if (a < b)
                        {
                            isMetKeyWordComparitionFlag = true;
                        }
                    }
                    else if (desc.Fields[i].Contains("=="))
                    {
                        int a, b;
                        int.TryParse(Fields[i], out a);
                        int.TryParse(desc.Fields[i].Substring(2), out b);
                        if (a == b)
                        {
                            isMetKeyWordComparitionFlag = true;
                        }
                    }
                    else if (desc.Fields[i].Contains("!="))
                    {
                        int a, b;
                        int.TryParse(Fields[i], out a);
                        int.TryParse(desc.Fields[i].Substring(2), out b);
                        if (a != b)
                        {
                            isMetKeyWordComparitionFlag = true;
                        }
                    }

                }
                if (!isWildCardNoUnknownNumber && !isMetKeyWordComparitionFlag)
                {
                    // Without a wildcard or a met comparison, the fields must be equal ignoring
                    // case; a comparison that failed also ends here and returns 0.
                    if (string.Compare(Fields[i], desc.Fields[i], true) != 0)
                    {
                        return 0;
                    }
                }
            }
            return dimensionMatches;
        }


        private const ushort cVersion = 1;


        public void Save(SerializationTypeRegistry registry, BinaryWriter writer)
        {
            writer.Write(cVersion);
            writer.WriteList(Fields);
        }


        public void Load(SerializationTypeRegistry registry, BinaryReader reader)
        {
            var version = reader.ReadVersion(cVersion);
            if (version >= 1)
            {
                reader.ReadList(Fields);
            }
        }
    }
    
}
