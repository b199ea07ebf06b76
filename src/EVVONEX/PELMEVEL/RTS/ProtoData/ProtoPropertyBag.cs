/*
 * Keeps a table of named values, where each value is a tagged entry that is a switch with no
 * value, an integer, a fixed-point real, a localized string, a ProtoId, or one of two string-list
 * kinds. Load first reads the base proto data and then fills the table from the stream. Before
 * Load, the table is empty, so every lookup falls back to null or the default. Every typed getter
 * goes through GetEntry, which rejects empty keys and kind mismatches with a debug assertion. The
 * TryGetValue overloads wrap those getters and leave the caller's value alone on failure. The
 * plural getters scan the whole table and collect every entry of one kind. Booleans have no kind
 * of their own and are read from integer entries.
 */
using System;
using System.IO;
using System.Collections.Generic;
using EVVONEX.Core;
using EVVONEX.Core.Math;
using EVVONEX.Core.Localization;
using EVVONEX.PELMEVEL.RTS.ProtoData;

namespace EVVONEX.PELMEVEL.RTS.ProtoData
{
	/// <summary>
	/// Property bags are primarily meant for extending the game with custom data.
	/// Each property is a KVP of name -> value, as a union of a few common types:
	/// Integer, Real, String, and ProtoId.
	/// 
	/// Lookups are always given a name, using a Get function corresponding to
	/// the desired value type.
	/// </summary>
	[
	//We don't want all of these categories to be just called 'properties'
	//because they are actually meaningful names :D.
	ProtoDataCategoryName("properties"),
	ProtoDataCategoryAlias("god_power_params"),
	ProtoDataCategoryAlias("god_favor_params"),
	ProtoDataCategoryAlias("ui_params"),
	ProtoDataCategoryAlias("economy"),
	ProtoDataCategoryAlias("market_tables"),
	ProtoDataCategoryAlias("camera_params"),
	ProtoDataCategoryAlias("fusion_costs")]	
	public sealed class ProtoPropertyBag : ProtoBase
	{
		/// <summary>
		/// These numeric values go into the stream, so their order fixes the format. Null marks a
		/// presence-only switch with no payload. cMaxCount is matched by no case in the switches
		/// below and would reach the default assertion.
		/// </summary>
		enum EntryKind : uint
		{
			Null = 0,
			Integer,
			Real,
			String,
			ProtoId,

			StringList,
			NonlocalizedStringList,
			cMaxCount
		}
		/// <summary>
		/// A tagged union: only the field that matches Kind carries data, and the other fields keep
		/// their defaults.
		/// </summary>
		struct Entry : IStreamSerializable
		{
			public int Integer;
			public FixedPointNumber Real;
			public ProtoId Id;
			public LocalizedString String;
			public List<LocalizedString> StringList;
			public List<string> NonlocalizedStringList;
			
			public EntryKind Kind;

			#region IStreamSerializable
			public void Save(BinaryWriter writer)
			{
				// Kind is written before the payload so that Load can choose which payload to
				// read.
				writer.Write7BitEncodedUInt32((uint)Kind);
				
				switch(Kind)
				{
					case EntryKind.Null:
					break;
					case EntryKind.Integer:
					writer.Write7BitEncodedInt32(Integer);
					break;
					case EntryKind.Real:
					writer.Write(Real);
					break;
					case EntryKind.String:
					// A null or empty string is replaced with LocalizedString.Uninitialized before
					// it is saved, so Save always runs on a proper value.
					if(LocalizationHelpers.IsNullOrEmpty(String))
						String = LocalizedString.Uninitialized;
					
					String.Save(writer);
					break;
					case EntryKind.ProtoId:
					writer.Write(Id);
					break;
					case EntryKind.StringList:
					writer.WriteList(StringList);
					break;
					case EntryKind.NonlocalizedStringList:
					writer.WriteList(NonlocalizedStringList);
					break;
					default:
					BFDebug.Assert("Unreachable: {0}", Kind.ToString());
					break;
				}
			}
			
			public void Load(BinaryReader reader)
			{
				// Load reads the kind tag first and then only the matching payload, the reverse of
				// Save's layout.
				Kind = (EntryKind)reader.Read7BitEncodedUInt32();
				
				switch(Kind)
				{
					case EntryKind.Null:
					break;
					case EntryKind.Integer:
					Integer = reader.Read7BitEncodedInt32();
					break;
					case EntryKind.Real:
					Real = reader.Read<FixedPointNumber>();
					break;
					case EntryKind.String:
					// On a freshly created Entry, String still holds its default, so it is reset
					// to Uninitialized before the stream data is loaded into it.
					if(LocalizationHelpers.IsNullOrEmpty(String))
						String = LocalizedString.Uninitialized;
					
					String.Load(reader);
					break;
					case EntryKind.ProtoId:
					Id = reader.Read<ProtoId>();
					break;
					case EntryKind.StringList:
					// The lambda supplies a LocalizedString.Uninitialized for each element, which
					// is then filled from the stream. The current StringList is also passed in.
					StringList = reader.ReadList((r) => LocalizedString.Uninitialized, StringList);
					break;
					case EntryKind.NonlocalizedStringList:
					NonlocalizedStringList = reader.ReadList(NonlocalizedStringList);
					break;
					default:
					BFDebug.Assert("Unreachable: {0}", Kind.ToString());
					break;
				}
			}
			#endregion

			public override string ToString()
			{
				switch(Kind)
				{
					case EntryKind.Null:
					return "NULL";
					
					case EntryKind.Integer:
					return Integer.ToString();
					
					case EntryKind.Real:
					return Real.ToString();
					
					case EntryKind.String:
					return (string)String;
					
					case EntryKind.ProtoId:
					return Id.ToString();
					
					case EntryKind.StringList:
					return StringList.ToString();
					
					case EntryKind.NonlocalizedStringList:
					return NonlocalizedStringList.ToString();
					
					default:
					BFDebug.Assert("Unreachable: {0}", Kind.ToString());
					return "INVALID";
				}
			}
		}

		/// <summary>
		/// Maps each property name to its entry. It is empty until Load runs, and it is replaced by
		/// the dictionary that ReadDictionary returns.
		/// </summary>
		Dictionary<string, Entry> mEntries = new Dictionary<string, Entry>();

		public override void Load(BinaryReader reader)
		{
			// The base proto fields come first in the stream, so they must be read before the
			// property table.
			base.Load(reader);
			
			mEntries = reader.ReadDictionary((r) => r.ReadString(), (r) => r.Read<Entry>(), mEntries, null);
		}

		/// <summary>
		/// Shared lookup for every typed getter. It returns true only when the key is non-empty,
		/// present, and stored under the expected kind. An empty key and a kind mismatch both
		/// assert and reset entry to a default Entry, so callers never see stale data.
		/// </summary>
		bool GetEntry(string key, out Entry entry, EntryKind expectedKind, bool isTrying = true)
		{
			if(string.IsNullOrEmpty(key))
			{
				BFDebug.Assert("Tried getting property with a null or empty string from bag {0}", this);
				entry = new Entry();
				return false;
			}
			
			if(!mEntries.TryGetValue(key, out entry))
			{
				// Every getter shown leaves isTrying at its default of true, so a missing key
				// quietly returns false and the caller's default is used.
				if(!isTrying)
				{
					BFDebug.Assert("No property named {0} in bag {1}",
						key, Name);
				}
				return false;
			}
			
			if(entry.Kind != expectedKind)
			{
				BFDebug.Assert("Expected property named {0} in bag {1} as an {2} but got an {3}",
					key, Name, expectedKind, entry.Kind);
				entry = new Entry();
				return false;
			}
			
			return true;
		}
		/// <summary>
		/// Returns true only for a key stored as a Null-kind switch. The same key stored as any
		/// other kind asserts and returns false.
		/// </summary>
		public bool GetSwitch(string key)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.Null))
				return false;
			
			return true;
		}
        /// <summary>
        /// Collects the names of all Null-kind switches, in the dictionary's enumeration order.
        /// </summary>
        public List<string> GetSwitches()
        {
            List<string> rValue = new List<string>();

            var enumer = mEntries.GetEnumerator();
            while(enumer.MoveNext())
            {
                var c = enumer.Current;
                if (c.Value.Kind == EntryKind.Null)
                    rValue.Add(c.Key);
            }

            return rValue;
        }
		/// <summary>
		/// Returns null for an empty key, a missing key, or a non-integer entry, so a caller can
		/// tell "absent" apart from a stored 0.
		/// </summary>
		public int? GetInt(string key)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.Integer))
				return null;
			
			return entry.Integer;
		}
		public int GetInt(string key, int defaultValue)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.Integer))
				return defaultValue;
				
			return entry.Integer;
		}
        /// <summary>
        /// On failure the caller's value is left as it was. For example, with value 5 and a missing
        /// key, value stays 5 and the method returns false.
        /// </summary>
        public bool TryGetValue(string key, ref int value)
        {
            var val = GetInt(key);
            if (val.HasValue)
                value = val.Value;

            return val.HasValue;
        }
        /// <summary>
        /// Copies every Integer entry into a new dictionary. Because the bag's keys are unique, Add
        /// never meets a duplicate.
        /// </summary>
        public Dictionary<string, int> GetInts()
        {
            Dictionary<string, int> rValue = new Dictionary<string, int>();

            var enumer = mEntries.GetEnumerator();
            while (enumer.MoveNext())
            {
                var c = enumer.Current;
                if (c.Value.Kind == EntryKind.Integer)
                    rValue.Add(c.Key, c.Value.Integer);
            }

            return rValue;
        }
		public FixedPointNumber? GetReal(string key)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.Real))
				return null;
				
			return entry.Real;
		}
		public FixedPointNumber GetReal(string key, FixedPointNumber defaultValue)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.Real))
				return defaultValue;
				
			return entry.Real;
		}
        public bool TryGetValue(string key, ref FixedPointNumber value)
        {
            var val = GetReal(key);
            if (val.HasValue)
                value = val.Value;

            return val.HasValue;
        }
        public Dictionary<string, FixedPointNumber> GetReals()
        {
            Dictionary<string, FixedPointNumber> rValue = new Dictionary<string, FixedPointNumber>();

            var enumer = mEntries.GetEnumerator();
            while (enumer.MoveNext())
            {
                var c = enumer.Current;
                if (c.Value.Kind == EntryKind.Real)
                    rValue.Add(c.Key, c.Value.Real);
            }

            return rValue;
        }
		/// <summary>
		/// Returns the stored list itself rather than a copy, so changes made by the caller show up
		/// in the bag.
		/// </summary>
		public List<LocalizedString> GetStringList(string key, List<LocalizedString> defaultValue = null)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.StringList))
				return defaultValue;
				
			return entry.StringList;
		}
		public List<string> GetNonlocalizedStringList(string key, List<string> defaultValue = null)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.NonlocalizedStringList))
				return defaultValue;
				
			return entry.NonlocalizedStringList;
		}
		public string GetString(string key, string defaultValue = null)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.String))
				return defaultValue;
				
			return (string)entry.String;
		}
        public bool TryGetValue(string key, ref string value)
        {
            var val = GetString(key);
            if (val != null)
                value = val;

            return val != null;
        }
        public Dictionary<string, string> GetStrings()
        {
            Dictionary<string, string> rValue = new Dictionary<string, string>();

            var enumer = mEntries.GetEnumerator();
            while (enumer.MoveNext())
            {
                var c = enumer.Current;
                if (c.Value.Kind == EntryKind.String)
                    rValue.Add(c.Key, (string)c.Value.String);
            }

            return rValue;
        }
        /// <summary>
        /// Scans every String-kind entry with ordinal == against value. All other kinds are
        /// skipped, and the cost grows with the size of the bag.
        /// </summary>
        public bool ContainsValue(string value)
        {
            var enumer = mEntries.Values.GetEnumerator();
            while (enumer.MoveNext())
            {
                var c = enumer.Current;
                if (c.Kind != EntryKind.String)
                    continue;

                if ((string)c.String == value)
                    return true;
            }

            return false;
        }
		/// <summary>
		/// A missing key gives ProtoId.Null.
		/// </summary>
		public ProtoId GetProtoId(string key)
		{
			return GetProtoId(key, ProtoId.Null);
		}
		public ProtoId GetProtoId(string key, ProtoId defaultValue)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.ProtoId))
				return defaultValue;
				
			return entry.Id;
		}
        /// <summary>
        /// A stored null ProtoId cannot be told apart from a missing key: both leave value
        /// unchanged and return false.
        /// </summary>
        public bool TryGetValue(string key, ref ProtoId value)
        {
            var val = GetProtoId(key);
            if (val.IsNotNull)
                value = val;

            return val.IsNotNull;
        }
        public Dictionary<string, ProtoId> GetProtoIds()
        {
            Dictionary<string, ProtoId> rValue = new Dictionary<string, ProtoId>();

            var enumer = mEntries.GetEnumerator();
            while (enumer.MoveNext())
            {
                var c = enumer.Current;
                if (c.Value.Kind == EntryKind.ProtoId)
                    rValue.Add(c.Key, c.Value.Id);
            }

            return rValue;
        }
        public bool ContainsValue(ProtoId value)
        {
            var enumer = mEntries.Values.GetEnumerator();
            while (enumer.MoveNext())
            {
                var c = enumer.Current;
                if (c.Kind != EntryKind.ProtoId)
                    continue;

                if (c.Id == value)
                    return true;
            }

            return false;
        }
		/// <summary>
		/// Resolves the stored id to its proto and casts it to TProto. For example, an id that
		/// resolves to a proto of another type asserts, naming both types, and returns null. A
		/// missing key returns null without asserting.
		/// </summary>
		public TProto GetProto<TProto>(string key)
			where TProto : ProtoBase
		{
			var id = GetProtoId(key);
			if(id.IsNull)
				return null;
			
			var proto = id.Proto;
			var result = proto as TProto;
			if(result == null)
			{
				BFDebug.Assert("{0}: Tried getting id {1}'s value as an {2} but it is a {3}",
					Name, key, typeof(TProto), id.ProtoType);
				return null;
			}
			
			return result;
		}
        public bool TryGetValue<TProto>(string key, ref TProto value)
			where TProto : ProtoBase
        {
            var val = GetProto<TProto>(key);
            if (val != null)
                value = val;

            return val != null;
        }
		/// <summary>
		/// Reads an Integer-kind entry, where 0 gives false and any other number, such as 2 or -1,
		/// gives true. A missing key gives null.
		/// </summary>
		public bool? GetBool(string key)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.Integer))
				return null;
			
			return (entry.Integer != 0);
		}
		public bool GetBool(string key, bool defaultValue)
		{
			Entry entry;
			if(!GetEntry(key, out entry, EntryKind.Integer))
				return defaultValue;
				
			return (entry.Integer != 0);
		}
        public bool TryGetValue(string key, ref bool value)
        {
            var val = GetBool(key);
            if (val.HasValue)
                value = val.Value;

            return val.HasValue;
        }
        /// <summary>
        /// Every Integer entry is included, so the result covers the same keys that GetInts
        /// returns.
        /// </summary>
        public Dictionary<string, bool> GetBools()
        {
            Dictionary<string, bool> rValue = new Dictionary<string, bool>();

            var enumer = mEntries.GetEnumerator();
            while (enumer.MoveNext())
            {
                var c = enumer.Current;
                if (c.Value.Kind == EntryKind.Integer)
                    rValue.Add(c.Key, (c.Value.Integer != 0) ? true : false);
            }

            return rValue;
        }
	};
}
