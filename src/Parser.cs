using System;
using System.Collections.Generic;

namespace Parse_
{
	/// <summary>
	/// Answers text queries such as "LevelManager Score Act1 Stage2": the query is split into
	/// tokens, token 0 picks the registered Parsable by its ParseId, and that Parsable reads the rest
	/// of the tokens through ParseTokenCount and ParseTokenHash while it parses.
	/// </summary>
	public static class Parser
	{
		private static readonly Dictionary<string, Parsable> s_parsables = new Dictionary<string, Parsable>();
		private static string[] s_tokens = new string[0];

		public static void RegisterParsable(Parsable parsable)
		{
			s_parsables[parsable.ParseId] = parsable;
		}

		public static string[] PreParseTokens(string query)
		{
			return (query ?? string.Empty).Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
		}

		public static object Parse(string query)
		{
			return ParseFromTokens(PreParseTokens(query));
		}

		public static object[] Parse(string[] queries)
		{
			return Array.ConvertAll(queries, query => Parse(query));
		}

		public static object ParseFromTokens(string[] tokens)
		{
			Parsable parsable;
			if (tokens.Length == 0 || !s_parsables.TryGetValue(tokens[0], out parsable))
			{
				return "Unknown query: " + string.Join(" ", tokens);
			}
			s_tokens = tokens;
			object result = parsable.Parse();
			return result ?? parsable.ParseId + " error: " + parsable.ParseError();
		}

		public static int ParseTokenCount()
		{
			return s_tokens.Length;
		}

		public static int ParseTokenHash(int index)
		{
			return index < s_tokens.Length ? s_tokens[index].GetHashCode() : 0;
		}
	}
}
