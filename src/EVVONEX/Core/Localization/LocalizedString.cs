/*
 * Wraps display text together with a validity flag that controls how the text is rendered. The
 * text is either looked up by id in a shared static table or carried directly. Ids are the first
 * four bytes of the MD5 of the UTF-8 text. CreateFromRaw registers text under its id, and Load
 * restores only the id, so ToString resolves the text from Table on demand. Instances built by the
 * one-argument constructor are marked invalid; these come from implicit string conversion, the +
 * operators, Format and Invalid. ToString wraps invalid text in !!!…!!! when MarkInvalidStrings is
 * set.
 */
using System.Collections.Generic;
using System.Text;
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Globalization;
using EVVONEX.Core;

namespace EVVONEX.Core.Localization
{
    /// <summary>
    /// LocalizedString
    /// </summary>
    public class LocalizedString : IStreamSerializable
    {
        /// <summary>
        /// This single shared instance is valid, has empty text and id 0.
        /// LocalizationHelpers.IsNullOrEmpty compares against this exact reference.
        /// </summary>
        public static readonly LocalizedString Empty = new LocalizedString(string.Empty, true);

        /// <summary>
        /// When true, ToString shows every invalid instance as "!!!text!!!" so unlocalized text
        /// stands out.
        /// </summary>
        public static bool MarkInvalidStrings = false;

        private const string INVALID = "!!!{0}!!!";
        /// <summary>
        /// Text used when an id has no table entry, e.g. "???123???" for id 123.
        /// </summary>
        public const string MISSING_ID = "???{0}???";

        private int _id;

        /// <summary>
        /// The process-wide id-to-text table shared by every instance. Replacing it through Table
        /// does not refresh _string in instances that already cached their text; UpdateString
        /// re-reads it.
        /// </summary>
        private static Dictionary<int, string> _string_table_ = new Dictionary<int, string>();
        /// <summary>
        /// Memo of text to id, filled only by ComputeHash calls that pass useCache = true.
        /// </summary>
        private static Dictionary<string, int> _hashes = new Dictionary<string, int>();

        private static CultureInfo _currentCultureInfo = null;

        private bool _valid;
        /// <summary>
        /// Null or empty means "resolve from the table by _id" for valid instances. For invalid
        /// instances it is the literal text.
        /// </summary>
        private string _string;

        public LocalizedString()
        {
        }

        /// <summary>
        /// Every path through this constructor yields an invalid instance with id 0. Any later
        /// Format call on it throws.
        /// </summary>
        private LocalizedString(string invalidString_)
        {
            _valid = false;
            _string = invalidString_;
            _id = 0;
        }

        private LocalizedString(string str_, bool valid_)
        {
            _valid = valid_;
            _string = str_;
        }

        /// <summary>
        /// Get a new empty LocalizedString
        /// </summary>
        public static LocalizedString Uninitialized
        {
            get
            {
                // Each call returns a fresh instance, unlike the shared Empty. IsNullOrEmpty's
                // reference check therefore misses it, but its empty text still makes
                // IsNullOrEmpty true.
                return new LocalizedString(string.Empty, true);
            }
        }

        public static Dictionary<int, string> Table
        {
            get
            {
                return _string_table_;
            }
            set
            {
                _string_table_ = value;
            }
        }

        /// <summary>
        /// Builds a formatted instance from a table id. The result is valid only if every argument
        /// is a LocalizedString or a non-bool value that IsNumericValue accepts, so a plain string
        /// argument yields an invalid result.
        /// </summary>
        private static LocalizedString Evaluate(int id_, params object[] params_)
        {
            string loc_str = _string_table_.GetOrDefault(id_, null);

            bool is_valid = true;
            var processed_params = new object[params_.Length];

            for (var i = 0; i < params_.Length; ++i)
            {
                processed_params[i] = params_[i];

                if (processed_params[i] is LocalizedString)
                {
                    continue;
                }

                if (processed_params[i] is bool || !processed_params[i].IsNumericValue())
                {
                    is_valid = false;
                }
            }

            // A table entry equal to the INVALID pattern itself makes the result the arguments'
            // text joined with no separator, instead of formatting.
            if (loc_str == INVALID)
            {
                return new LocalizedString()
                {
                    _string = params_.ToStrings(null).Join(string.Empty),
                    _valid = false,
                };
            }

            if (loc_str != null)
            {
                return new LocalizedString()
                {
                    _string = string.Format(loc_str, params_),
                    _valid = is_valid,
                };
            }

            // With no table entry, the result shows the id as "???id???" but keeps the validity
            // computed from the arguments.
            return new LocalizedString()
            {
                _string = string.Format(MISSING_ID, id_),
                _valid = is_valid,
            };
        }

        public static string Translate(string src)
        {
            var hash = LocalizedString.ComputeHash(src);

            // Hashes the source text the same way CreateFromRaw does, so this only finds text
            // already registered under that id. Otherwise it returns "???hash???".
            return Table.GetOrDefault(hash, null) ?? string.Format(MISSING_ID, hash);
        }

        /// <summary>
        /// Null or empty text returns the shared Empty. Other text is stored in Table under its
        /// hash, and the returned instance is valid with both text and id set.
        /// </summary>
        public static LocalizedString CreateFromRaw(string str)
        {
            if (string.IsNullOrEmpty(str))
            {
                return LocalizedString.Empty;
            }

            int hash = ComputeHash(str);
            // Registering the same text twice is allowed. Two different texts with the same 32-bit
            // hash throw instead of overwriting each other.
            if (Table.ContainsKey(hash) && Table[hash] != str)
            {
                throw new InvalidOperationException("Loc string hash collision");
            }
            Table[hash] = str;

            return new LocalizedString(str)
            {
                _valid = true,
                _id = hash,
            };
        }

        /// <summary>
        /// Null or empty input always hashes to 0.
        /// </summary>
        public static int ComputeHash(string str, bool useCache = false)
        {
            if (string.IsNullOrEmpty(str))
            {
                return 0;
            }

            if (useCache && _hashes.ContainsKey(str))
            {
                return _hashes[str];
            }
            // A new MD5 provider is created on every uncached call.
            MD5CryptoServiceProvider md5_crypto = new MD5CryptoServiceProvider();
            byte[] encoded = UTF8Encoding.UTF8.GetBytes(str);
            byte[] hash = md5_crypto.ComputeHash(encoded);

            // BitConverter reads the first four digest bytes in the platform's byte order to form
            // the id.
            int idResult = BitConverter.ToInt32(hash, 0);
            if (useCache)
            {
                _hashes[str] = idResult;
            }
            return idResult;
        }

        /// <summary>
        /// Returns the internal ID of the string
        /// </summary>
        public int ID
        {
            get
            {
                return _id;
            }
        }

        public static CultureInfo LocaleCultureInfo
        {
            get
            {
                // The current culture is read on the first get and kept. Assigning null makes the
                // next get read it again.
                if (_currentCultureInfo == null)
                {
                    _currentCultureInfo = CultureInfo.CurrentCulture;
                }

                return _currentCultureInfo;
            }

            set
            {
                _currentCultureInfo = value;
            }
        }

        /// <summary>
        /// Formats the value of the current LocalizedString instance using the specified
        /// array of objects.
        /// Note this cannot retain already assigned values, it just overwrites the reference
        /// with a new instance containing the formatted value.
        /// </summary>
        public LocalizedString Format(params object[] params_)
        {
            // Invalid instances throw here, including the results of earlier Format calls and of
            // implicit string conversion.
            if (!_valid)
            {
                throw new InvalidOperationException("!_valid");
            }

            // An instance restored by Load has no text yet, so the text is fetched by id first; an
            // unknown id gives an empty string.
            if (_string == null)
            {
                _string = _string_table_.GetOrDefault(_id, null) ?? string.Empty;
            }
            // Expects one parameter per placeholder index up to the highest one used; an escaped
            // "{{" is skipped.
            int checker = 0;
            // The scan finds the highest placeholder index used. "{0} of {2}" gives 3, and "{{0}}"
            // is skipped as an escaped brace.
            for (int i = 0; i < _string.Length; ++i)
            {
                if (_string[i] != '{')
                    continue;
                if (i + 1 < _string.Length && _string[i + 1] == '{')
                {
                    ++i;
                    continue;
                }
                int index = 0;
                int j = i + 1;
                while (j < _string.Length && _string[j] >= '0' && _string[j] <= '9')
                {
                    index = index * 10 + (_string[j] - '0');
                    ++j;
                }
                // A '{' followed by no digits contributes nothing to the count.
                if (j > i + 1)
                    checker = System.Math.Max(checker, index + 1);
            }
            // If fewer or more arguments are passed than the highest index plus one, the result is
            // an invalid "param mismatch" string rather than an exception from string.Format.
            if (checker != params_.Length)
            {
                return new LocalizedString("param mismatch");
            }
            // The formatted text is wrapped by the one-argument constructor, so the result is
            // invalid-marked.
            return new LocalizedString(string.Format(_string, params_));
        }

        /// <summary>
        /// If the contents table gets updated somehow, this should be called to reset the internal string
        /// </summary>
        public void UpdateString()
        {
            // Overwrites any text previously set directly or by Format with the table entry for
            // _id, or an empty string if there is none.
            _string = _string_table_.GetOrDefault(_id, null) ?? string.Empty;
        }

        /// <summary>
        /// Conversion to the underlying string type.
        /// </summary>
        public override string ToString()
        {
            if (_valid)
            {
                // Valid instances with no cached text look the text up on every call and do not
                // store it.
                if (string.IsNullOrEmpty(_string))
                {
                    return _string_table_.GetOrDefault(_id, null) ?? string.Empty;
                }

                return _string;
            }
            else if (MarkInvalidStrings)
            {
                // For example, invalid text "Hi" renders as "!!!Hi!!!".
                return string.Format(INVALID, _string);
            }
            return _string;
        }

        /// <summary>
        /// Structure-based conversion to uppercase
        /// </summary>
        public string ToUpper()
        {
            if (LocaleCultureInfo != null)
            {
                // The text is upper-cased after ToString, so any !!!…!!! markers are part of the
                // input.
                return ToString().ToUpper(LocaleCultureInfo);
            }
            return ToString().ToUpper();
        }

        /// <summary>
        /// Structure-based conversion to lowercase
        /// </summary>
        public string ToLower()
        {
            if (LocaleCultureInfo != null)
            {
                return ToString().ToLower(LocaleCultureInfo);
            }
            return ToString().ToLower();
        }

        /// <summary>
        /// Addition operator overload
        /// </summary>
        public static LocalizedString operator +(LocalizedString a_, LocalizedString b_)
        {
            // Both null gives the shared Empty. Otherwise a null side is dropped, and the rendered
            // text of the remaining operands is concatenated into an invalid-marked instance.
            if (a_ == null && b_ == null)
            {
                return LocalizedString.Empty;
            }
            else if (a_ == null && b_ != null)
            {
                return new LocalizedString(b_.ToString());
            }
            else if (a_ != null && b_ == null)
            {
                return new LocalizedString(a_.ToString());
            }

            return new LocalizedString(a_.ToString() + b_.ToString());
        }

        /// <summary>
        /// Addition operator overload.
        /// This will combine a potentially mixed-language string
        /// </summary>
        public static LocalizedString operator +(LocalizedString loc_, string str_)
        {
            // A null LocalizedString contributes nothing, so null + "x" gives "x".
            return new LocalizedString(loc_ != null ? loc_.ToString() + str_ : str_);
        }

        /// <summary>
        /// Addition operator overload
        /// This will combine a potentially mixed-language string
        /// </summary>
        public static LocalizedString operator +(string str_, LocalizedString loc_)
        {
            return new LocalizedString(loc_ != null ? str_ + loc_.ToString() : str_);
        }

        /// <summary>
        /// String operator overload
        /// </summary>
        public static implicit operator string(LocalizedString loc_)
        {
            // A null instance converts to a null string rather than an empty one.
            return loc_ != null ? loc_.ToString() : null;
        }

        /// <summary>
        /// String operator overload
        /// </summary>
        public static implicit operator LocalizedString(string str_)
        {
            // Raw strings become invalid-marked instances. They show markers under
            // MarkInvalidStrings and cannot be passed to Format.
            return new LocalizedString(str_);
        }

        /// <summary>
        /// Create a LocalizedString that is marked as invalid
        /// </summary>
        public static LocalizedString Invalid(string string_)
        {
            return new LocalizedString(string_);
        }

        /// <summary>
        /// Join a list of LocalizedString using a delimiter string token
        /// </summary>
        public static LocalizedString Join(List<LocalizedString> strings_, string delimiter_ = "\n")
        {
            // A null list gives the shared Empty, while an empty list gives a new valid instance
            // with empty text.
            if (strings_ == null)
            {
                return Empty;
            }

            if (delimiter_.IsNullOrEmpty())
            {
                throw new ArgumentNullException("delimiter_");
            }

            // The delimiter must be whitespace only: "\n" and " " pass, while ", " is rejected
            // because Trim leaves ",".
            if (delimiter_.Trim().Length > 0)
            {
                throw new ArgumentException("delimiter_ can only contain whitespace characters");
            }

            List<string> string_list = new List<string>(strings_.Count);
            bool valid = true;

            for (var i = 0; i < strings_.Count; ++i)
            {
                string_list.Add(strings_[i].ToString());
                // The joined result is valid only if every element is valid.
                valid = valid && strings_[i]._valid;
            }

            // List<string>.Join here is an extension method, not string.Join.
            return new LocalizedString(string_list.Join(delimiter_))
            {
                _valid = valid,
            };
        }

        public void Save(System.IO.BinaryWriter writer)
        {
        }

        /// <summary>
        /// Reads only the id and marks the instance valid. The text stays unset, so ToString and
        /// Format resolve it from Table when they are called.
        /// </summary>
        public void Load(System.IO.BinaryReader reader)
        {
            _id = reader.Read7BitEncodedInt32();
            _valid = true;
        }

        public static string FormatNumber(int num, bool allowSpaces = true)
        {
            // Outside fr-FR the allowSpaces flag has no effect.
            if (!allowSpaces && LocaleCultureInfo.Name == "fr-FR") // French allows no spaces, not just <, which muddles the meaning.
            {
                return num.ToString();
            }
            // "##,#0" groups digits with the culture's separator, so 1234567 becomes "1,234,567"
            // in en-US and 0 still prints "0".
            return num.ToString("##,#0", LocaleCultureInfo);
        }

        public static string CleanupForProcessing(string str)
        {
            // The order of replacements matters. "\r\n" is converted first so a CRLF becomes a
            // single <br>. "\n\n    " collapses to "\n" before "\n    " turns a wrapped, indented
            // line into a space. Remaining newlines and literal backslash-n pairs become <br>. For
            // example, "a\n    b\n\n    c" becomes "a b<br>c".
            return str.Trim(new[] { '\'', '\"', '\n', }).Replace("''", "'").Replace("\r\n", "<br>").Replace("\n\n    ", "\n").Replace("\n    ", " ").Replace("\\n", "<br>").Replace("\n", "<br>");
        }
    }

    public static class LocalizationExtensions
    {
        public static LocalizedString Join(this List<LocalizedString> strings_, string delimiter_ = "\n")
        {
            return LocalizedString.Join(strings_, delimiter_);
        }
    }

    public static class LocalizationHelpers
    {
        /// <summary>
        /// The string cast goes through ToString, so a valid id-only instance whose table entry is
        /// missing or empty also counts as empty.
        /// </summary>
        public static bool IsNullOrEmpty(this LocalizedString this_)
        {
            return this_ == null || this_ == LocalizedString.Empty || ((string)this_) == string.Empty;
        }
    }
}
