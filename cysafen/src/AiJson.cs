using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Text.RegularExpressions;

namespace cysafen
{
	/// <summary>
	/// Hand-rolled replacement for the parts of DataContractJsonSerializer that this
	/// codebase uses (static Serialize / DeserializeObject / DeserializeValue).
	/// It uses only plain string building and reflection.
	///
	/// The writer emits all public fields and properties, DateTime as
	/// "\/Date(ms)\/" (yes, backslash-slash), Guid and Uri as strings, enums as
	/// numbers and an unset char as null; it detects circular references. The
	/// reader accepts single quotes and bare keys, turns "\/Date(ms)\/" strings
	/// back into DateTime, and both sides enforce the recursion limit.
	/// </summary>
	public static class AiJson
	{
		private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		/// <summary>Maximum nesting depth, for writing and reading alike.</summary>
		public const int RecursionLimit = 100;

		#region == Serialize ==
		/// <summary>
		/// Throws ArgumentException past RecursionLimit levels and InvalidOperationException on a
		/// cycle.
		/// </summary>
		public static string Serialize(object o)
		{
			StringBuilder sb = new StringBuilder();
			Write(sb, o, 0, new HashSet<object>(RefEquality.Instance));
			return sb.ToString();
		}

		/// <param name="Path">References currently being serialized, for circular-reference detection.</param>
		private static void Write(StringBuilder sb, object o, int nDepth, HashSet<object> Path)
		{
			// The top-level value is depth 1, and every value counts, scalars included. A value at
			// level 101 throws.
			if (++nDepth > RecursionLimit)
				throw new ArgumentException("RecursionLimit exceeded.");

			if (o == null || o is DBNull)
			{
				sb.Append("null");
				return;
			}

			string s;
			if ((s = o as string) != null)
			{
				Quote(sb, s);
				return;
			}
			if (o is char)
			{
				// An unset char is written as null, every other char as a string.
				if ((char)o == '\0')
					sb.Append("null");
				else
					Quote(sb, o.ToString());
				return;
			}
			if (o is bool)
			{
				sb.Append(((bool)o) ? "true" : "false");
				return;
			}
			if (o is DateTime)
			{
				// \/Date(<ms since epoch>)\/ in UTC; a DateTimeKind.Unspecified one is taken as local.
				DateTime dt = (DateTime)o;
				// An Unspecified value is shifted by the local offset, while a Utc one is written
				// unchanged. For example, 1970-01-01 00:00:01 UTC becomes "\/Date(1000)\/".
				if (dt.Kind == DateTimeKind.Unspecified)
					dt = DateTime.SpecifyKind(dt, DateTimeKind.Local);
				sb.Append("\"\\/Date(")
				  .Append(((dt.ToUniversalTime().Ticks - Epoch.Ticks) / TimeSpan.TicksPerMillisecond)
						  .ToString(CultureInfo.InvariantCulture))
				  .Append(")\\/\"");
				return;
			}
			if (o is Guid)
			{
				Quote(sb, ((Guid)o).ToString());
				return;
			}
			if (o is Uri)
			{
				sb.Append('"').Append(((Uri)o).GetComponents(UriComponents.SerializationInfoString, UriFormat.UriEscaped)).Append('"');
				return;
			}
			if (o is Enum)
			{
				// A long-based enum member of 1L << 40 is rejected below, even though it fits an
				// Int64.
				long l = Convert.ToInt64(o, CultureInfo.InvariantCulture);
				if (l < int.MinValue || l > int.MaxValue)
					throw new InvalidOperationException("The enum value " + l + " does not fit an Int32.");
				sb.Append(l.ToString(CultureInfo.InvariantCulture));
				return;
			}
			if (o is double)
			{
				// "r" gives a string that parses back to the same double. The invariant culture
				// keeps '.' as the decimal point.
				sb.Append(((double)o).ToString("r", CultureInfo.InvariantCulture));
				return;
			}
			if (o is float)
			{
				sb.Append(((float)o).ToString("r", CultureInfo.InvariantCulture));
				return;
			}
			// char and bool were handled above, so only numeric types reach this branch.
			if (o is decimal || o is int || o is long || o is short || o is byte || o is sbyte
				|| o is ushort || o is uint || o is ulong)
			{
				sb.Append(((IFormattable)o).ToString(null, CultureInfo.InvariantCulture));
				return;
			}

			// Compound values from here on - every early return above is non-recursive.
			if (!Path.Add(o))
				throw new InvalidOperationException("A circular reference was detected while serializing an object of type '" + o.GetType() + "'.");
			// The reference leaves Path once its subtree is written. An object shared by two
			// siblings is therefore written twice, and only a reference back up the current chain
			// throws.
			try
			{
				IDictionary asDict = o as IDictionary;
				if (asDict != null)
				{
					Type[] ga = DictionaryTypeArguments(o.GetType());
					// ga is null for a non-generic IDictionary such as Hashtable. Those keys are
					// checked one entry at a time below.
					if (ga != null && ga[0] != typeof(string) && ga[0] != typeof(object))
						throw new ArgumentException("Type '" + o.GetType() + "' is not supported for serialization/deserialization of a dictionary, keys must be strings or objects.");

					sb.Append('{');
					bool bFirst = true;
					foreach (DictionaryEntry de in asDict)
					{
						// An object-keyed dictionary passes the type check, but any non-string key
						// still throws here.
						string sKey = de.Key as string;
						if (sKey == null)
							throw new ArgumentException("Dictionary keys must be strings.");
						if (!bFirst) sb.Append(',');
						bFirst = false;
						Quote(sb, sKey);
						sb.Append(':');
						Write(sb, de.Value, nDepth, Path);
					}
					sb.Append('}');
					return;
				}

				// IDictionary is also IEnumerable, so this branch must follow the dictionary one.
				// Strings returned earlier and never reach it.
				IEnumerable asList = o as IEnumerable;
				if (asList != null)
				{
					sb.Append('[');
					bool bFirst = true;
					foreach (object item in asList)
					{
						if (!bFirst) sb.Append(',');
						bFirst = false;
						Write(sb, item, nDepth, Path);
					}
					sb.Append(']');
					return;
				}

				WriteMembers(sb, o, nDepth, Path);
			}
			finally { Path.Remove(o); }
		}

		/// <summary>IDictionary is not IDictionary(Of TKey, TValue); the first generic one found gives the key and value types.</summary>
		private static Type[] DictionaryTypeArguments(Type t)
		{
			foreach (Type i in t.GetInterfaces())
				if (i.IsGenericType && i.GetGenericTypeDefinition() == typeof(IDictionary<,>))
					return i.GetGenericArguments();
			return null;
		}

		/// <summary>All public instance fields and readable, non-indexed properties.</summary>
		private static void WriteMembers(StringBuilder sb, object o, int nDepth, HashSet<object> Path)
		{
			sb.Append('{');
			bool bFirst = true;
			Type t = o.GetType();
			// Fields come first, then properties. Within each group, reflection gives no
			// guaranteed order.
			foreach (FieldInfo f in t.GetFields(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!bFirst) sb.Append(',');
				bFirst = false;
				Quote(sb, f.Name);
				sb.Append(':');
				Write(sb, f.GetValue(o), nDepth, Path);
			}
			foreach (PropertyInfo p in t.GetProperties(BindingFlags.Public | BindingFlags.Instance))
			{
				if (!p.CanRead || p.GetIndexParameters().Length != 0)
					continue;
				if (!bFirst) sb.Append(',');
				bFirst = false;
				Quote(sb, p.Name);
				sb.Append(':');
				Write(sb, p.GetValue(o, null), nDepth, Path);
			}
			sb.Append('}');
		}

		/// <summary>Escapes control characters, quotes, angle brackets, ampersands, apostrophes, NEL and the line/paragraph separators as \u - safe to inline in a script or an attribute.</summary>
		private static void Quote(StringBuilder sb, string s)
		{
			sb.Append('"');
			foreach (char c in s)
			{
				switch (c)
				{
					case '"':  sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b");  break;
					case '\f': sb.Append("\\f");  break;
					case '\n': sb.Append("\\n");  break;
					case '\r': sb.Append("\\r");  break;
					case '\t': sb.Append("\\t");  break;
					default:
						if (c < ' ' || c == '<' || c == '>' || c == '&' || c == '\'' || c == '\u0085' || c == '\u2028' || c == '\u2029')
							sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}
		#endregion

		#region == Deserialize ==
		/// <summary>Returns a <string, object> dictionary, or null for whitespace-only input; nested objects are dictionaries too, arrays are ArrayLists.</summary>
		public static Dictionary<string, object> DeserializeObject(string sJson)
		{
			object o = Parse(sJson, /*bObjectArrays:*/false);
			if (o == null)
				return null;
			Dictionary<string, object> d = o as Dictionary<string, object>;
			// A top-level array or primitive throws here rather than returning null.
			if (d == null)
				throw new InvalidOperationException("Cannot convert object of type '" + o.GetType() + "' to type '" + typeof(Dictionary<string, object>) + "'");
			return d;
		}

		/// <summary>Any top-level value; arrays come back as object[] rather than ArrayList.</summary>
		public static object DeserializeValue(string sJson)
		{
			return Parse(sJson, /*bObjectArrays:*/true);
		}

		/// <summary>Null for an empty/whitespace input.</summary>
		private static object Parse(string sJson, bool bObjectArrays)
		{
			if (sJson == null)
				throw new ArgumentNullException("sJson");
			Reader r = new Reader(sJson, bObjectArrays);
			r.SkipWhite();
			if (r.AtEnd)
				return null;
			object o = r.ReadValue(0);
			r.SkipWhite();
			// Only one top-level value is allowed, so "{} {}" throws.
			if (!r.AtEnd)
				throw new ArgumentException("Invalid JSON primitive: " + r.Rest() + ".");
			return o;
		}

		private sealed class Reader
		{
			private readonly string S;
			private readonly bool ObjectArrays;
			private int P;

			public Reader(string s, bool bObjectArrays)
			{
				S = s;
				ObjectArrays = bObjectArrays;
			}

			public bool AtEnd { get { return P >= S.Length; } }
			public string Rest()
			{
				return (P < S.Length) ? S.Substring(P) : "";
			}

			public void SkipWhite()
			{
				// char.IsWhiteSpace, not Trim() - \v and \f count in ECMAScript whitespace.
				while (P < S.Length && char.IsWhiteSpace(S[P])) P++;
			}

			private static ArgumentException Bad(string sMessage)
			{
				return new ArgumentException(sMessage);
			}

			public object ReadValue(int nDepth)
			{
				if (++nDepth > RecursionLimit)
					throw Bad("RecursionLimit exceeded.");
				SkipWhite();
				if (AtEnd)
					throw Bad("Unexpected end of JSON.");

				char c = S[P];
				switch (c)
				{
					case '{': return ReadObject(nDepth);
					case '[': return ReadArray(nDepth);
					case '"':
					case '\'':
					{
						// A string - but a "\/Date(ms)\/" wrapper, checked on the raw text, becomes a DateTime.
						int start = P;
						string s = ReadString();
						// This is the raw text between the quotes, with escapes intact. Only a
						// literal \/Date(...)\/ is converted, and "/Date(1)/" stays a string.
						return DateOrString(S.Substring(start + 1, P - start - 2), s);
					}
					default:
						return ReadPrimitive();
				}
			}

			private Dictionary<string, object> ReadObject(int nDepth)
			{
				Dictionary<string, object> d = new Dictionary<string, object>();
				P++;	// {
				SkipWhite();
				if (!AtEnd && S[P] == '}')
				{
					P++;
					return d;
				}
				// With a trailing comma, as in "{a:1,}", the '}' is not a key character, so the
				// parse throws.
				for (;;)
				{
					SkipWhite();
					if (AtEnd)
						throw Bad("Unexpected end of JSON object.");

					// Keys may be quoted with either quote, or bare.
					string sKey;
					if (S[P] == '"' || S[P] == '\'')
					{
						sKey = ReadString();
					}
					else
					{
						int start = P;
						// Bare keys such as a-b.c or x+1 are accepted and stop at the first other
						// character.
						while (P < S.Length && (char.IsLetterOrDigit(S[P]) || S[P] == '_' || S[P] == '+' || S[P] == '-' || S[P] == '.'))
							P++;
						if (P == start)
							throw Bad("Invalid object passed in, ':' or '}' expected.");
						sKey = S.Substring(start, P - start);
					}

					SkipWhite();
					if (AtEnd || S[P] != ':')
						throw Bad("Invalid object passed in, ':' or '}' expected.");
					P++;
					// For a duplicate key, the later value overwrites the earlier one.
					d[sKey] = ReadValue(nDepth);

					SkipWhite();
					if (AtEnd)
						throw Bad("Unexpected end of JSON object.");
					char c = S[P];
					if (c == ',') { P++; continue; }
					if (c == '}') { P++; return d; }
					throw Bad("Invalid object passed in, ':' or '}' expected.");
				}
			}

			private object ReadArray(int nDepth)
			{
				ArrayList a = new ArrayList();
				P++;	// [
				SkipWhite();
				// A trailing comma, as in "[1,]", reads an empty primitive, which fails every
				// parse and throws.
				if (!AtEnd && S[P] == ']')
				{
					P++;
					return Done(a);
				}
				for (;;)
				{
					a.Add(ReadValue(nDepth));
					SkipWhite();
					if (AtEnd)
						throw Bad("Unexpected end of JSON array.");
					char c = S[P];
					if (c == ',') { P++; continue; }
					if (c == ']') { P++; return Done(a); }
					throw Bad("Invalid array passed in, ',' or ']' expected.");
				}
			}

			private object Done(ArrayList L)
			{
				return ObjectArrays ? (object)L.ToArray() : L;
			}

			/// <summary>Escapes up to \u0000..\uffff; a lone surrogate (either half) comes out as U+FFFD rather than leaking an invalid char into the result.</summary>
			private string ReadString()
			{
				// The string ends only at the quote it opened with, so the other quote kind inside
				// is literal text.
				char delim = S[P++];
				StringBuilder sb = new StringBuilder();
				for (;;)
				{
					if (AtEnd)
						throw Bad("Unterminated string passed in.");
					char c = S[P++];
					if (c == delim)
						return ReplaceLoneSurrogates(sb.ToString());
					if (c != '\\')
					{
						sb.Append(c);
						continue;
					}
					if (AtEnd)
						throw Bad("Unterminated string passed in.");
					c = S[P++];
					switch (c)
					{
						case '"':
						case '\'':
						case '/':
						case '\\':
							sb.Append(c);
							continue;
						case 'b':	sb.Append('\b'); continue;
						case 'f':	sb.Append('\f'); continue;
						case 'n':	sb.Append('\n'); continue;
						case 'r':	sb.Append('\r'); continue;
						case 't':	sb.Append('\t'); continue;
						case 'u':
							if (P + 4 > S.Length)
								throw new ArgumentNullException("s");
							sb.Append((char)int.Parse(S.Substring(P, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
							P += 4;
							continue;
					}
					throw Bad("Unrecognized escape sequence.");
				}
			}

			private static string ReplaceLoneSurrogates(string s)
			{
				// The builder is created only at the first lone surrogate, so a string without one
				// is returned as the same instance.
				StringBuilder sb = null;
				for (int i = 0; i < s.Length; i++)
				{
					char c = s[i];
					// A valid high+low pair is copied as one unit and skipped.
					if (char.IsHighSurrogate(c) && i + 1 < s.Length && char.IsLowSurrogate(s[i + 1]))
					{
						if (sb != null)
							sb.Append(c).Append(s[i + 1]);
						i++;
						continue;
					}
					bool bSur = char.IsSurrogate(c);
					if (bSur && sb == null)
						sb = new StringBuilder(s, 0, i, s.Length);
					if (sb != null)
						sb.Append(bSur ? '\uFFFD' : c);
				}
				return (sb == null) ? s : sb.ToString();
			}

			/// <summary>"\/Date(1700000000000)\/", "\/Date(1700000000000+0300)\/", "\/Date(-1)\/" - kept as strings when the number does not fit a Long.</summary>
			private static readonly Regex DateRx = new Regex(
				@"^\\/Date\((-?[0-9]+)([+-][0-9]{4})?\)\\/\z",
				RegexOptions.CultureInvariant);

			private static object DateOrString(string sRaw, string s)
			{
				Match m = DateRx.Match(sRaw);
				long ms;
				// The +hhmm suffix is matched but never applied, so "\/Date(0+0300)\/" is still
				// the epoch in UTC. A millisecond count beyond DateTime's range makes
				// AddMilliseconds throw.
				if (m.Success && long.TryParse(m.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out ms))
					return Epoch.AddMilliseconds(ms);
				return s;
			}

			/// <summary>Number (int, long, decimal or double, first that fits), true/false/null.</summary>
			private object ReadPrimitive()
			{
				int start = P;
				// The token runs up to ',', ']', '}' or whitespace, so an unquoted word like abc
				// throws below.
				while (P < S.Length && S[P] != ',' && S[P] != ']' && S[P] != '}' && !char.IsWhiteSpace(S[P]))
					P++;
				string t = S.Substring(start, P - start);
				if (t.IndexOf('\0') >= 0)
					throw Bad("Invalid JSON primitive: " + t + ".");
				if (t == "null")	return null;
				if (t == "true")	return true;
				if (t == "false")	return false;
				int i;
				long l;
				// "42" gives an int and "3000000000" a long. "1.5" and "99999999999999999999" give
				// a decimal. "1e5" gives the double 100000, because NumberStyles.Number rejects
				// exponents.
				if (t.IndexOf('.') < 0)
				{
					if (int.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out i))
						return i;
					if (long.TryParse(t, NumberStyles.Integer, CultureInfo.InvariantCulture, out l))
						return l;
				}
				// NumberStyles.Number also allows group separators.
				decimal m;
				if (decimal.TryParse(t, NumberStyles.Number, CultureInfo.InvariantCulture, out m))
					return m;
				double d;
				if (double.TryParse(t, NumberStyles.Float, CultureInfo.InvariantCulture, out d))
					return d;
				throw Bad("Invalid JSON primitive: " + t + ".");
			}
		}
		#endregion

		/// <summary>Reference identity, so objects that override Equals cannot trip the circular-reference check.</summary>
		private sealed class RefEquality : IEqualityComparer<object>
		{
			public static readonly RefEquality Instance = new RefEquality();
			/// <summary>
			/// Reference identity keeps a type with an overridden Equals from counting as a cycle.
			/// </summary>
			public bool Equals(object a, object b)   { return a == b; }
			public int GetHashCode(object o)         { return RuntimeHelpers.GetHashCode(o); }
		}
	}
}
