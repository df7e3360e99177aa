// Part of the System.Data.OleDb stand-in (no counterpart in System.Data): rewrites the SQL Server
// (and Access-branch) forms the project sends into SQLite, and registers the SQL Server date
// functions as SQLite functions. Only the forms the code uses:
//  [dbo]. prefixes; SELECT [DISTINCT] TOP n / TOP (n) (also in subqueries) -> LIMIT n;
//  DELETE TOP (n) FROM T WHERE c -> DELETE ... WHERE rowid IN (SELECT rowid ... LIMIT n);
//  OFFSET n ROWS FETCH NEXT m ROWS ONLY -> LIMIT m OFFSET n; ISNULL -> IFNULL; LEN -> LENGTH(RTRIM);
//  LEFT/RIGHT/SUBSTRING -> SUBSTR; CHARINDEX -> INSTR; CAST(x AS date|datetime|numeric(p,s)|...)
//  and CONVERT(type, x[, style]); '+' next to a string operand -> '||'; N'..' literals;
//  DATEADD/DATEDIFF/DATEPART(part, ...) with the part passed as text to the registered functions;
//  YEAR/MONTH/DAY/GETDATE registered; Access #date# literals -> 'yyyy-MM-dd HH:mm:ss'; a date-only
//  literal compared with a column -> 'yyyy-MM-dd 00:00:00' (the stored form of midnight); column types in CREATE TABLE / ALTER TABLE ADD
//  (nvarchar(max) -> nvarchar, varbinary(max) -> varbinary, money -> money REAL, text columns COLLATE NOCASE, which
//  compares case-insensitively as SQL Server's default collation does); table-qualified columns
//  in INSERT column lists and UPDATE ... SET targets; each '?' becomes @p1, @p2, ...
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
	internal static class SqlServerToSqlite
	{
		private enum K { Word, Ident, Str, Num, Op, Param }

		private sealed class Tok
		{
			public K Kind;
			public string Text;
			public Tok(K k, string s) { Kind = k; Text = s; }
		}

		private sealed class Node
		{
			public Tok T;
			public List<Node> Kids;
			public bool IsGroup => Kids != null;
		}

		private static readonly ConcurrentDictionary<string, KeyValuePair<string, int>> Cache = new ConcurrentDictionary<string, KeyValuePair<string, int>>();

		public static string Translate(string sSql, out int nMarkers)
		{
			KeyValuePair<string, int> Done;
			if (!Cache.TryGetValue(sSql, out Done))
			{
				int i = 0;
				List<Node> Seq = Xf(Parse(Tokenize(sSql), ref i, false), true);
				int n = 0;
				Done = new KeyValuePair<string, int>(Emit(Seq, true, ref n), n);
				if (Cache.Count < 5000) Cache[sSql] = Done;
			}
			nMarkers = Done.Value;
			return Done.Key;
		}

		// ---- tokens ----

		private static List<Tok> Tokenize(string s)
		{
			var L = new List<Tok>();
			int i = 0, n = s.Length;
			while (i < n)
			{
				char c = s[i];
				if (char.IsWhiteSpace(c)) { i++; continue; }
				if (c == '-' && i + 1 < n && s[i + 1] == '-') { while (i < n && s[i] != '\n') i++; continue; }
				if (c == '/' && i + 1 < n && s[i + 1] == '*') { int e = s.IndexOf("*/", i + 2, StringComparison.Ordinal); i = e < 0 ? n : e + 2; continue; }
				if ((c == 'N' || c == 'n') && i + 1 < n && s[i + 1] == '\'') { i++; c = '\''; }
				if (c == '#' && i + 1 < n && char.IsDigit(s[i + 1]))
				{
					// Access date literal #03/05/2024# or #2024-03-05 10:00:00#
					int e = s.IndexOf('#', i + 1);
					DateTime d;
					if (e > 0 && e - i < 32 && DateTime.TryParse(s.Substring(i + 1, e - i - 1), CultureInfo.InvariantCulture, DateTimeStyles.None, out d))
					{
						L.Add(new Tok(K.Str, "'" + OleDbParameter.FormatDate(d) + "'"));
						i = e + 1;
						continue;
					}
				}
				if (c == '\'' || c == '[' || c == '"')
				{
					char cEnd = c == '[' ? ']' : c;
					int j = i + 1;
					while (j < n)
					{
						if (s[j] == cEnd) { if (j + 1 < n && s[j + 1] == cEnd) { j += 2; continue; } break; }
						j++;
					}
					if (j >= n) throw new FormatException("Unclosed quotation mark in " + s);
					string sTok = s.Substring(i, j - i + 1);
					// '2024-03-05T10:00:00' compares as the stored '2024-03-05 10:00:00'
					if (c == '\'' && sTok.Length >= 18 && sTok[11] == 'T' && char.IsDigit(sTok[1]) && sTok[5] == '-' && sTok[8] == '-' && char.IsDigit(sTok[12])) sTok = sTok.Substring(0, 11) + " " + sTok.Substring(12);
					L.Add(new Tok(c == '\'' ? K.Str : K.Ident, sTok));
					i = j + 1;
					continue;
				}
				if (char.IsDigit(c) || (c == '.' && i + 1 < n && char.IsDigit(s[i + 1])))
				{
					int j = i;
					while (j < n && (char.IsDigit(s[j]) || s[j] == '.')) j++;
					if (j < n && (s[j] == 'e' || s[j] == 'E') && j + 1 < n && (char.IsDigit(s[j + 1]) || s[j + 1] == '-' || s[j + 1] == '+')) { j += 2; while (j < n && char.IsDigit(s[j])) j++; }
					L.Add(new Tok(K.Num, s.Substring(i, j - i)));
					i = j;
					continue;
				}
				if (char.IsLetter(c) || c == '_' || c == '@' || c == '#')
				{
					int j = i;
					while (j < n && (char.IsLetterOrDigit(s[j]) || s[j] == '_' || s[j] == '@' || s[j] == '#' || s[j] == '$')) j++;
					L.Add(new Tok(K.Word, s.Substring(i, j - i)));
					i = j;
					continue;
				}
				if (c == '?') { L.Add(new Tok(K.Param, "?")); i++; continue; }
				string s2 = i + 1 < n ? s.Substring(i, 2) : "";
				if (s2 == "<=" || s2 == ">=" || s2 == "<>" || s2 == "!=" || s2 == "||" || s2 == "==") { L.Add(new Tok(K.Op, s2)); i += 2; continue; }
				L.Add(new Tok(K.Op, c.ToString()));
				i++;
			}
			return L;
		}

		private static List<Node> Parse(List<Tok> T, ref int i, bool bInner)
		{
			var Seq = new List<Node>();
			while (i < T.Count)
			{
				Tok t = T[i++];
				if (t.Kind == K.Op && t.Text == "(") { Seq.Add(new Node { Kids = Parse(T, ref i, true) }); continue; }
				if (t.Kind == K.Op && t.Text == ")")
				{
					if (bInner) return Seq;
					throw new FormatException("Incorrect syntax near ')'.");
				}
				Seq.Add(new Node { T = t });
			}
			if (bInner) throw new FormatException("Incorrect syntax: missing ')'.");
			return Seq;
		}

		private static List<Node> ParseText(string s)
		{
			int i = 0;
			return Parse(Tokenize(s), ref i, false);
		}

		private static string Emit(List<Node> Seq, bool bNumber, ref int n)
		{
			var Sb = new StringBuilder();
			string sPrev = "(";
			foreach (Node N in Seq)
			{
				string s;
				if (N.IsGroup) s = "(" + Emit(N.Kids, bNumber, ref n) + ")";
				else if (N.T.Kind == K.Param && bNumber) s = "@p" + (++n);
				else s = N.T.Text;
				bool bTight = sPrev == "(" || sPrev == "." || s == "." || s == ",";
				if (!bTight) Sb.Append(' ');
				Sb.Append(s);
				sPrev = N.IsGroup ? ")" : s;
			}
			return Sb.ToString();
		}

		private static string Text(List<Node> Seq)
		{
			int n = 0;
			return Emit(Seq, false, ref n);
		}

		private static bool IsWord(List<Node> S, int i, string sWord)
		{
			return i >= 0 && i < S.Count && !S[i].IsGroup && S[i].T.Kind == K.Word && string.Equals(S[i].T.Text, sWord, StringComparison.OrdinalIgnoreCase);
		}

		private static bool IsOp(List<Node> S, int i, string sOp)
		{
			return i >= 0 && i < S.Count && !S[i].IsGroup && S[i].T.Kind == K.Op && S[i].T.Text == sOp;
		}

		private static bool IsName(List<Node> S, int i)
		{
			return i >= 0 && i < S.Count && !S[i].IsGroup && (S[i].T.Kind == K.Word || S[i].T.Kind == K.Ident);
		}

		private static string Upper(Node N) => N.IsGroup ? "" : N.T.Text.ToUpperInvariant();

		private static List<List<Node>> Args(List<Node> Kids)
		{
			var A = new List<List<Node>> { new List<Node>() };
			foreach (Node N in Kids)
			{
				if (!N.IsGroup && N.T.Kind == K.Op && N.T.Text == ",") A.Add(new List<Node>());
				else A[A.Count - 1].Add(N);
			}
			return A;
		}

		// ---- rewriting, inner groups first ----

		private static List<Node> Xf(List<Node> S, bool bTop)
		{
			foreach (Node N in S) if (N.IsGroup) N.Kids = Xf(N.Kids, false);

			// [dbo].X -> X
			for (int i = 0; i + 1 < S.Count; i++)
				if (!S[i].IsGroup && (Upper(S[i]) == "DBO" || Upper(S[i]) == "[DBO]") && IsOp(S, i + 1, ".")) { S.RemoveRange(i, 2); i--; }

			// string concatenation
			for (int i = 0; i < S.Count; i++)
				if (IsOp(S, i, "+") && (IsStringy(S, i - 1, true) || IsStringy(S, i + 1, false))) S[i] = new Node { T = new Tok(K.Op, "||") };

			// functions
			for (int i = 0; i + 1 < S.Count; i++)
			{
				if (S[i].IsGroup || S[i].T.Kind != K.Word || !S[i + 1].IsGroup) continue;
				string sNew = MapFunction(Upper(S[i]), S[i + 1].Kids);
				if (sNew == null) continue;
				List<Node> R = ParseText(sNew);
				S.RemoveRange(i, 2);
				S.InsertRange(i, R);
				i += R.Count - 1;
			}

			// a column compared with a date-only literal: 'yyyy-MM-dd' -> 'yyyy-MM-dd 00:00:00', as
			// SQL Server reads it (a DATE(...) operand keeps the short form)
			for (int i = 0; i < S.Count; i++)
				if (IsDateOnly(S, i) && ((IsCompare(S, i - 1) && IsName(S, i - 2)) || (IsCompare(S, i + 1) && IsName(S, i + 2) && !(i + 3 < S.Count && S[i + 3].IsGroup))
					|| (IsWord(S, i - 1, "BETWEEN") && IsName(S, i - 2)) || (IsWord(S, i - 1, "AND") && IsWord(S, i - 3, "BETWEEN") && IsName(S, i - 4))))
					S[i] = new Node { T = new Tok(K.Str, S[i].T.Text.Insert(11, " 00:00:00")) };

			// SELECT [DISTINCT] TOP n ... -> SELECT [DISTINCT] ... LIMIT n
			for (int i = 0; i < S.Count; i++)
			{
				if (!IsWord(S, i, "SELECT")) continue;
				int j = i + 1;
				if (IsWord(S, j, "DISTINCT") || IsWord(S, j, "ALL")) j++;
				if (!IsWord(S, j, "TOP") || j + 1 >= S.Count) continue;
				Node Limit = S[j + 1];
				S.RemoveRange(j, 2);
				int nEnd = S.Count;
				for (int k = j; k < S.Count; k++) if (IsOp(S, k, ";")) { nEnd = k; break; }
				S.Insert(nEnd, Limit);
				S.Insert(nEnd, new Node { T = new Tok(K.Word, "LIMIT") });
			}

			// OFFSET n ROWS FETCH NEXT m ROWS ONLY -> LIMIT m OFFSET n
			for (int i = 0; i + 7 < S.Count; i++)
				if (IsWord(S, i, "OFFSET") && IsWord(S, i + 3, "FETCH") && IsWord(S, i + 7, "ONLY"))
				{
					Node Off = S[i + 1], Lim = S[i + 5];
					S.RemoveRange(i, 8);
					S.InsertRange(i, new[] { new Node { T = new Tok(K.Word, "LIMIT") }, Lim, new Node { T = new Tok(K.Word, "OFFSET") }, Off });
				}

			if (bTop) Statement(S);
			return S;
		}

		private static bool IsCompare(List<Node> S, int i) => IsOp(S, i, "=") || IsOp(S, i, "<") || IsOp(S, i, ">") || IsOp(S, i, "<=") || IsOp(S, i, ">=") || IsOp(S, i, "<>") || IsOp(S, i, "!=");

		private static bool IsDateOnly(List<Node> S, int i)
		{
			if (i < 0 || i >= S.Count || S[i].IsGroup || S[i].T.Kind != K.Str || S[i].T.Text.Length != 12) return false;
			return DateTime.TryParseExact(S[i].T.Text.Substring(1, 10), "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime d);
		}

		private static readonly HashSet<string> StringFunctions = new HashSet<string> { "LEFT", "RIGHT", "SUBSTRING", "SUBSTR", "LTRIM", "RTRIM", "REPLACE", "UPPER", "LOWER", "CONCAT" };

		// True when the operand at i of a '+' is text: a literal, a string function, a CAST/CONVERT
		// to a character type, or a parenthesised concatenation.
		private static bool IsStringy(List<Node> S, int i, bool bLeft)
		{
			// A '+' becomes '||' only when this finds a textual operand. Between two plain text
			// columns it stays '+', which SQLite evaluates as numeric addition, whereas SQL Server
			// concatenates by type.
			if (i < 0 || i >= S.Count) return false;
			Node N = S[i];
			if (!N.IsGroup && N.T.Kind == K.Str) return true;
			string sFn = null;
			List<Node> Kids = null;
			if (N.IsGroup)
			{
				Kids = N.Kids;
				if (bLeft && i > 0 && !S[i - 1].IsGroup && S[i - 1].T.Kind == K.Word) sFn = Upper(S[i - 1]);
			}
			else if (!bLeft && N.T.Kind == K.Word && i + 1 < S.Count && S[i + 1].IsGroup)
			{
				sFn = Upper(N);
				Kids = S[i + 1].Kids;
			}
			if (Kids == null) return false;
			if (sFn == null)
			{
				foreach (Node C in Kids) if (!C.IsGroup && C.T.Text == "||") return true;
				return Kids.Count == 1 && !Kids[0].IsGroup && Kids[0].T.Kind == K.Str;
			}
			if (StringFunctions.Contains(sFn)) return true;
			if (sFn == "CAST")
			{
				for (int k = Kids.Count - 1; k >= 0; k--)
					if (IsWord(Kids, k, "AS")) return k + 1 < Kids.Count && IsCharType(Upper(Kids[k + 1]));
			}
			if (sFn == "CONVERT") return Kids.Count > 0 && IsCharType(Upper(Kids[0]));
			return false;
		}

		private static bool IsCharType(string sType) => sType.Contains("CHAR") || sType.Contains("TEXT") || sType == "UNIQUEIDENTIFIER" || sType == "SYSNAME";

		private static string MapFunction(string sName, List<Node> Kids)
		{
			List<List<Node>> A;
			switch (sName)
			{
				case "ISNULL":
					return "IFNULL(" + Text(Kids) + ")";
				case "LEN":
					return "LENGTH(RTRIM(" + Text(Kids) + "))";
				case "LEFT":
					A = Args(Kids);
					return A.Count == 2 ? "SUBSTR(" + Text(A[0]) + ", 1, " + Text(A[1]) + ")" : null;
				case "RIGHT":
					A = Args(Kids);
					return A.Count == 2 ? "SUBSTR(" + Text(A[0]) + ", -(" + Text(A[1]) + "))" : null;
				case "SUBSTRING":
					return "SUBSTR(" + Text(Kids) + ")";
				case "CHARINDEX":
					A = Args(Kids);
					return A.Count == 2 ? "INSTR(" + Text(A[1]) + ", " + Text(A[0]) + ")" : null;
				case "CAST":
					for (int k = Kids.Count - 1; k > 0; k--)
						if (IsWord(Kids, k, "AS")) return CastTo(Text(Kids.GetRange(0, k)), Kids.GetRange(k + 1, Kids.Count - k - 1));
					return null;
				case "CONVERT":
					A = Args(Kids);
					if (A.Count < 2 || A[0].Count == 0) return null;
					if (A.Count == 3 && IsCharType(Upper(A[0][0])) && A[0].Count == 2 && A[0][1].IsGroup && A[0][1].Kids.Count == 1 && A[0][1].Kids[0].T.Kind == K.Num)
						return "SUBSTR(CAST(" + Text(A[1]) + " AS TEXT), 1, " + A[0][1].Kids[0].T.Text + ")";
					return CastTo(Text(A[1]), A[0]);
				case "DATEADD":
				case "DATEDIFF":
				case "DATEPART":
					A = Args(Kids);
					if (A.Count < 2 || A[0].Count != 1 || A[0][0].IsGroup || A[0][0].T.Kind != K.Word) return null;
					var Sb = new StringBuilder(sName + "('" + A[0][0].T.Text.ToLowerInvariant() + "'");
					for (int k = 1; k < A.Count; k++) Sb.Append(", ").Append(Text(A[k]));
					return Sb.Append(")").ToString();
			}
			return null;
		}

		private static string CastTo(string sExpr, List<Node> Type)
		{
			if (Type.Count == 0) return null;
			string sBase = Upper(Type[0]);
			List<List<Node>> Size = Type.Count > 1 && Type[1].IsGroup ? Args(Type[1].Kids) : null;
			// The length is dropped, so CAST('abcdef' AS varchar(3)) keeps all six characters
			// here, where SQL Server cuts it to 'abc'.
			if (IsCharType(sBase)) return "CAST(" + sExpr + " AS TEXT)";
			if (sBase == "DATE") return "DATE(" + sExpr + ")";
			// SQLite's DATETIME drops fractional seconds, which SQL Server's datetime keeps to
			// about three milliseconds.
			if (sBase == "DATETIME" || sBase == "DATETIME2" || sBase == "SMALLDATETIME") return "DATETIME(" + sExpr + ")";
			// BIT becomes a plain integer cast, so CAST(5 AS bit) gives 5 here, where SQL Server
			// gives 1.
			if (sBase.Contains("INT") || sBase == "BIT") return "CAST(" + sExpr + " AS INTEGER)";
			if (sBase == "FLOAT" || sBase == "REAL") return "CAST(" + sExpr + " AS REAL)";
			if (sBase == "DECIMAL" || sBase == "NUMERIC" || sBase == "MONEY" || sBase == "SMALLMONEY")
			{
				string sScale = sBase.Contains("MONEY") ? "4" : (Size != null && Size.Count == 2 ? Text(Size[1]) : "0");
				if (sScale == "0") return "CAST(ROUND(" + sExpr + ") AS INTEGER)";
				return "ROUND(CAST(" + sExpr + " AS REAL), " + sScale + ")";
			}
			return "CAST(" + sExpr + " AS " + Text(Type) + ")";
		}

		// ---- statement forms ----

		private static void Statement(List<Node> S)
		{
			if (IsWord(S, 0, "CREATE") && IsWord(S, 1, "TABLE"))
			{
				int g = S.FindIndex(N => N.IsGroup);
				if (g < 0) return;
				var Defs = Args(S[g].Kids);
				var Kids = new List<Node>();
				foreach (var D in Defs)
				{
					if (Kids.Count > 0) Kids.Add(new Node { T = new Tok(K.Op, ",") });
					Kids.AddRange(ColumnDef(D));
				}
				S[g].Kids = Kids;
			}
			else if (IsWord(S, 0, "ALTER") && IsWord(S, 1, "TABLE"))
			{
				int a = S.FindIndex(N => !N.IsGroup && N.T.Kind == K.Word && Upper(N) == "ADD");
				if (a < 0) return;
				int c = IsWord(S, a + 1, "COLUMN") ? a + 2 : a + 1;
				List<Node> Def = ColumnDef(S.GetRange(c, S.Count - c));
				S.RemoveRange(c, S.Count - c);
				S.AddRange(Def);
			}
			else if (IsWord(S, 0, "INSERT"))
			{
				int g = S.FindIndex(N => N.IsGroup);
				if (g > 0 && !IsWord(S, g - 1, "VALUES")) StripQualifiers(S[g].Kids, 0, S[g].Kids.Count, true);
			}
			else if (IsWord(S, 0, "UPDATE"))
			{
				int nSet = S.FindIndex(N => !N.IsGroup && N.T.Kind == K.Word && Upper(N) == "SET");
				if (nSet < 0) return;
				int nWhere = S.FindIndex(nSet, N => !N.IsGroup && N.T.Kind == K.Word && Upper(N) == "WHERE");
				StripQualifiers(S, nSet + 1, nWhere < 0 ? S.Count : nWhere, false);
			}
			else if (IsWord(S, 0, "DELETE") && IsWord(S, 1, "TOP") && IsWord(S, 3, "FROM") && IsName(S, 4))
			{
				string sTable = Text(S.GetRange(4, 1));
				string sRest = Text(S.GetRange(5, S.Count - 5));
				string sNew = "DELETE FROM " + sTable + " WHERE rowid IN (SELECT rowid FROM " + sTable + " " + sRest + " LIMIT " + Text(S.GetRange(2, 1)) + ")";
				List<Node> R = ParseText(sNew);
				S.Clear();
				S.AddRange(R);
			}
		}

		// X.Y -> Y for each column of an INSERT list (bAll) or each SET target (after SET or ',').
		private static void StripQualifiers(List<Node> S, int nFrom, int nTo, bool bAll)
		{
			bool bTarget = true;
			for (int i = nFrom; i < nTo && i < S.Count; i++)
			{
				if (IsOp(S, i, ",")) { bTarget = true; continue; }
				if ((bAll || bTarget) && IsName(S, i) && IsOp(S, i + 1, ".") && IsName(S, i + 2))
				{
					S.RemoveRange(i, 2);
					nTo -= 2;
				}
				if (IsOp(S, i, "=")) bTarget = false;
			}
		}

		// [Col] type[(n|max)] ... : (max) goes, money/decimal get REAL affinity ("money REAL"), and
		// text types compare without case.
		private static List<Node> ColumnDef(List<Node> D)
		{
			if (D.Count < 2) return D;
			string sType = Upper(D[1]);
			if (D.Count > 2 && D[2].IsGroup && D[2].Kids.Count == 1 && Upper(D[2].Kids[0]) == "MAX") D.RemoveAt(2);
			// exact numbers keep REAL storage, so whole and fractional values sum alike
			if (sType.Contains("MONEY") || sType == "DECIMAL" || sType == "NUMERIC" || sType == "CURRENCY") D.Insert(2, new Node { T = new Tok(K.Word, "REAL") });
			bool bCollate = D.Exists(N => Upper(N) == "COLLATE");
			if (IsCharType(sType) && !bCollate)
			{
				// SQLite's NOCASE folds only ASCII letters, so accented and other non-ASCII
				// letters still compare by case, unlike SQL Server's case-insensitive collations.
				D.Add(new Node { T = new Tok(K.Word, "COLLATE") });
				D.Add(new Node { T = new Tok(K.Word, "NOCASE") });
			}
			return D;
		}
	}

	// SQL Server's date functions for SQLite. Dates are stored as "yyyy-MM-dd HH:mm:ss[.fff]" text;
	// a number is days after 1900-01-01, as SQL Server reads DATEDIFF(day, 0, x).
	internal static class SqlServerFunctions
	{
		private static bool bRegistered;

		internal static void Register()
		{
			if (bRegistered) return;
			bRegistered = true;
			SqliteFunction.RegisterFunction(typeof(FnDateAdd));
			SqliteFunction.RegisterFunction(typeof(FnDateDiff));
			SqliteFunction.RegisterFunction(typeof(FnDatePart));
			SqliteFunction.RegisterFunction(typeof(FnYear));
			SqliteFunction.RegisterFunction(typeof(FnMonth));
			SqliteFunction.RegisterFunction(typeof(FnDay));
			SqliteFunction.RegisterFunction(typeof(FnGetDate));
		}

		internal static DateTime? ToDate(object v)
		{
			if (v == null || v is DBNull) return null;
			if (v is DateTime) return (DateTime)v;
			if (v is long || v is int || v is double) return new DateTime(1900, 1, 1).AddDays(Convert.ToDouble(v));
			DateTime d;
			if (DateTime.TryParse(Convert.ToString(v, CultureInfo.InvariantCulture), CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)) return d;
			return null;
		}

		private static string Part(object p)
		{
			switch (Convert.ToString(p, CultureInfo.InvariantCulture).ToLowerInvariant())
			{
				case "year": case "yy": case "yyyy": return "year";
				case "quarter": case "qq": case "q": return "quarter";
				case "month": case "mm": case "m": return "month";
				case "dayofyear": case "dy": case "y": return "dayofyear";
				case "day": case "dd": case "d": return "day";
				case "week": case "wk": case "ww": return "week";
				case "weekday": case "dw": case "w": return "weekday";
				case "hour": case "hh": return "hour";
				case "minute": case "mi": case "n": return "minute";
				case "second": case "ss": case "s": return "second";
				case "millisecond": case "ms": return "millisecond";
				case "iso_week": case "isowk": case "isoww": return "iso_week";
			}
			// Parts that SQL Server also accepts, such as microsecond and nanosecond, are rejected
			// here.
			throw new ArgumentException("Invalid date part " + p);
		}

		internal static object DateAdd(object p, object n, object v)
		{
			// An unreadable date string gives null here, where SQL Server raises a conversion
			// error. DATEDIFF and DATEPART below do the same.
			DateTime? D = ToDate(v);
			if (D == null || n == null || n is DBNull) return null;
			int k = (int)Math.Truncate(Convert.ToDouble(n, CultureInfo.InvariantCulture));
			DateTime d = D.Value;
			switch (Part(p))
			{
				case "year": d = d.AddYears(k); break;
				case "quarter": d = d.AddMonths(3 * k); break;
				case "month": d = d.AddMonths(k); break;
				case "week": d = d.AddDays(7 * k); break;
				case "hour": d = d.AddHours(k); break;
				case "minute": d = d.AddMinutes(k); break;
				case "second": d = d.AddSeconds(k); break;
				case "millisecond": d = d.AddMilliseconds(k); break;
				default: d = d.AddDays(k); break;
			}
			// The result is text in the stored date form, not a datetime value as SQL Server
			// returns.
			return OleDbParameter.FormatDate(d);
		}

		private static DateTime WeekStart(DateTime d) => d.Date.AddDays(-(int)d.DayOfWeek);

		internal static object DateDiff(object p, object v1, object v2)
		{
			DateTime? A = ToDate(v1), B = ToDate(v2);
			if (A == null || B == null) return null;
			DateTime a = A.Value, b = B.Value;
			switch (Part(p))
			{
				case "year": return (long)(b.Year - a.Year);
				case "quarter": return (long)((b.Year * 4 + (b.Month - 1) / 3) - (a.Year * 4 + (a.Month - 1) / 3));
				case "month": return (long)((b.Year * 12 + b.Month) - (a.Year * 12 + a.Month));
				case "week": return (long)((WeekStart(b) - WeekStart(a)).Days / 7);
				case "hour": return (long)((b.Date.AddHours(b.Hour) - a.Date.AddHours(a.Hour)).TotalHours);
				case "minute": return (long)Math.Round((Trunc(b, TimeSpan.TicksPerMinute) - Trunc(a, TimeSpan.TicksPerMinute)).TotalMinutes);
				case "second": return (long)Math.Round((Trunc(b, TimeSpan.TicksPerSecond) - Trunc(a, TimeSpan.TicksPerSecond)).TotalSeconds);
				case "millisecond": return (long)(b - a).TotalMilliseconds;
				default: return (long)(b.Date - a.Date).Days;
			}
		}

		private static DateTime Trunc(DateTime d, long nTicks) => new DateTime(d.Ticks - d.Ticks % nTicks);

		internal static object DatePart(object p, object v)
		{
			DateTime? D = ToDate(v);
			if (D == null) return null;
			DateTime d = D.Value;
			switch (Part(p))
			{
				case "year": return (long)d.Year;
				case "quarter": return (long)((d.Month - 1) / 3 + 1);
				case "month": return (long)d.Month;
				case "dayofyear": return (long)d.DayOfYear;
				// Weeks start on Sunday here whatever SET DATEFIRST says, while SQL Server follows
				// that setting, whose us_english default is Sunday. For example, 2024-01-07 is a
				// Sunday and 1 January is a Monday (1), so the week is (7 + 1 - 1) / 7 + 1 = 2.
				case "week": return (long)((d.DayOfYear + (int)new DateTime(d.Year, 1, 1).DayOfWeek - 1) / 7 + 1);
				// Sunday is always 1, as under SQL Server's default DATEFIRST of 7. SQL Server
				// changes this numbering with SET DATEFIRST.
				case "weekday": return (long)((int)d.DayOfWeek + 1);
				case "hour": return (long)d.Hour;
				case "minute": return (long)d.Minute;
				case "second": return (long)d.Second;
				case "millisecond": return (long)d.Millisecond;
				case "iso_week":
					var Cal = CultureInfo.InvariantCulture.Calendar;
					DayOfWeek w = Cal.GetDayOfWeek(d);
					if (w >= DayOfWeek.Monday && w <= DayOfWeek.Wednesday) d = d.AddDays(3);
					return (long)Cal.GetWeekOfYear(d, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
				default: return (long)d.Day;
			}
		}

		[SqliteFunction(Name = "DATEADD", Arguments = 3, FuncType = FunctionType.Scalar)]
		private sealed class FnDateAdd : SqliteFunction { public override object Invoke(object[] a) => DateAdd(a[0], a[1], a[2]); }
		[SqliteFunction(Name = "DATEDIFF", Arguments = 3, FuncType = FunctionType.Scalar)]
		private sealed class FnDateDiff : SqliteFunction { public override object Invoke(object[] a) => DateDiff(a[0], a[1], a[2]); }
		[SqliteFunction(Name = "DATEPART", Arguments = 2, FuncType = FunctionType.Scalar)]
		private sealed class FnDatePart : SqliteFunction { public override object Invoke(object[] a) => DatePart(a[0], a[1]); }
		[SqliteFunction(Name = "YEAR", Arguments = 1, FuncType = FunctionType.Scalar)]
		private sealed class FnYear : SqliteFunction { public override object Invoke(object[] a) => DatePart("year", a[0]); }
		[SqliteFunction(Name = "MONTH", Arguments = 1, FuncType = FunctionType.Scalar)]
		private sealed class FnMonth : SqliteFunction { public override object Invoke(object[] a) => DatePart("month", a[0]); }
		[SqliteFunction(Name = "DAY", Arguments = 1, FuncType = FunctionType.Scalar)]
		private sealed class FnDay : SqliteFunction { public override object Invoke(object[] a) => DatePart("day", a[0]); }
		[SqliteFunction(Name = "GETDATE", Arguments = 0, FuncType = FunctionType.Scalar)]
		private sealed class FnGetDate : SqliteFunction { public override object Invoke(object[] a) => OleDbParameter.FormatDate(DateTime.Now); }
	}
}
