// Replacement of the MiniJSON library (Json.Serialize / Json.Deserialize), written from the game's calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace MiniJSON
{
	// objects -> Dictionary<string,object>, arrays -> List<object>, whole numbers -> long, others -> double
	public static class Json
	{
		public static object Deserialize(string json)
		{
			// A null string throws here, whereas MiniJSON returns null for it; the ':' after a key
			// and the ',' between items are stepped over unchecked, whereas MiniJSON returns null
			// when the ':' is absent.
			int i = 0;
			return parseValue(json, ref i);
		}

		public static string Serialize(object obj)
		{
			StringBuilder sb = new StringBuilder();
			write(sb, obj);
			return sb.ToString();
		}

		static void skipSpace(string s, ref int i)
		{
			while (char.IsWhiteSpace(s[i]))
				++i;
		}

		static object parseValue(string s, ref int i)
		{
			skipSpace(s, ref i);
			char c = s[i];
			if (c == '{')
			{
				Dictionary<string, object> dict = new Dictionary<string, object>();
				++i;
				skipSpace(s, ref i);
				if (s[i] == '}')
				{
					++i;
					return dict;
				}
				while (true)
				{
					skipSpace(s, ref i);
					string key = parseString(s, ref i);
					skipSpace(s, ref i);
					++i;
					dict[key] = parseValue(s, ref i);
					skipSpace(s, ref i);
					if (s[i++] == '}')
						return dict;
				}
			}
			if (c == '[')
			{
				List<object> list = new List<object>();
				++i;
				skipSpace(s, ref i);
				if (s[i] == ']')
				{
					++i;
					return list;
				}
				while (true)
				{
					list.Add(parseValue(s, ref i));
					skipSpace(s, ref i);
					if (s[i++] == ']')
						return list;
				}
			}
			if (c == '"')
				return parseString(s, ref i);

			int start = i;
			while (i < s.Length && (char.IsLetterOrDigit(s[i]) || s[i] == '-' || s[i] == '+' || s[i] == '.'))
				++i;
			string word = s.Substring(start, i - start);
			if (word == "true")
				return true;
			if (word == "false")
				return false;
			if (word == "null")
				return null;
			long n;
			if (long.TryParse(word, NumberStyles.Integer, CultureInfo.InvariantCulture, out n))
				return n;
			return double.Parse(word, CultureInfo.InvariantCulture);
		}

		static string parseString(string s, ref int i)
		{
			StringBuilder sb = new StringBuilder();
			++i;
			while (s[i] != '"')
			{
				char c = s[i++];
				if (c == '\\')
				{
					c = s[i++];
					switch (c)
					{
						case 'b': c = '\b'; break;
						case 'f': c = '\f'; break;
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
						case 'u':
							c = (char)Convert.ToInt32(s.Substring(i, 4), 16);
							i += 4;
							break;
					}
				}
				sb.Append(c);
			}
			++i;
			return sb.ToString();
		}

		static void writeString(StringBuilder sb, string str)
		{
			sb.Append('"');
			foreach (char c in str)
			{
				switch (c)
				{
					case '"': sb.Append("\\\""); break;
					case '\\': sb.Append("\\\\"); break;
					case '\b': sb.Append("\\b"); break;
					case '\f': sb.Append("\\f"); break;
					case '\n': sb.Append("\\n"); break;
					case '\r': sb.Append("\\r"); break;
					case '\t': sb.Append("\\t"); break;
					default:
						if (c < ' ')
							sb.Append("\\u").Append(((int)c).ToString("x4"));
						else
							sb.Append(c);
						break;
				}
			}
			sb.Append('"');
		}

		/// <summary>
		/// Values of types not listed, such as enums or chars, are appended unquoted through
		/// Convert.ToString, whereas MiniJSON writes them as quoted strings.
		/// </summary>
		static void write(StringBuilder sb, object value)
		{
			if (value == null)
				sb.Append("null");
			else if (value is string)
				writeString(sb, (string)value);
			else if (value is bool)
				sb.Append((bool)value ? "true" : "false");
			else if (value is IDictionary)
			{
				sb.Append('{');
				bool bFirst = true;
				foreach (DictionaryEntry e in (IDictionary)value)
				{
					if (!bFirst)
						sb.Append(',');
					bFirst = false;
					writeString(sb, e.Key.ToString());
					sb.Append(':');
					write(sb, e.Value);
				}
				sb.Append('}');
			}
			else if (value is IList)
			{
				sb.Append('[');
				bool bFirst = true;
				foreach (object item in (IList)value)
				{
					if (!bFirst)
						sb.Append(',');
					bFirst = false;
					write(sb, item);
				}
				sb.Append(']');
			}
			else if (value is float || value is double)
				sb.Append(((IFormattable)value).ToString("R", CultureInfo.InvariantCulture));
			else
				sb.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
		}
	}
}

// FBHandler's using names this namespace and calls nothing in it; a namespace is only seen through a type.
namespace Facebook.MiniJSON
{
	static class Json { }
}
