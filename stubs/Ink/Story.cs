// Stand-in for Ink.Runtime (the ink narrative runtime): Story, Choice, StoryState, VariablesState over a
// small interpreter of a line-based subset of ink's own syntax, given as text to new Story(...). The format:
//
//   VAR name = value     a global variable: 1, 2.5, "text", true or false (CONST is read as VAR). Anywhere.
//   EXTERNAL ..., INCLUDE ..., lines starting with //, blank lines: ignored. Indentation is free.
//   === knot ===         starts a knot (the closing ='s are optional; names match case-sensitively); getKnots()
//                        lists them in file order. The lines before the first knot are the root, where a new or
//                        reset story starts.
//   text # tag1 # tag2   a line: Continue() returns it trimmed, with "\n", and its tags in currentTags. A line of
//                        tags only passes them on to the next line. In the text, {expr} prints a value and
//                        {expr: a|b} prints a if expr is true, else b (|b optional); a line that comes out empty
//                        is not output. `text -> target` diverts after the line (`{c: -> knot}` too).
//   ~ f("a", 1, x)       runs an expression when reached (a call of a bound function); also ~ x = expr, +=, -=.
//   -> knot              divert. -> END and -> DONE end the story, as does running off the end of a knot.
//   * [text] -> knot     a choice; consecutive choices make a choice point: canContinue turns false once the line
//   + [text]             before it is returned, and currentChoices lists them. `*` is offered until chosen once,
//                        `+` always. `* Hi [there] you` shows "Hi there" and once chosen outputs "Hi you"; `* Hi`
//                        outputs "Hi"; a text all in [ ] outputs nothing; choice texts are taken as written.
//                        `* {expr} [text]` is offered only if expr is true. A choice's body is the lines after it,
//                        up to the next choice of its level or a gather; `* *` (or `**`) nests one level deeper.
//   - text               a gather (`- -` at level 2): ends the choices above it; a body with no divert of its
//                        own carries on there (or after the choices, if there is no gather).
// Expressions: literals, VAR names, calls f(args) of bound functions (an unbound one throws), ( ), not ! and &&
// or || == != < > <= >= + - * / % (+ also joins strings). Bound functions get the arguments converted to their
// parameter types; a call runs when the story reaches it, never ahead. Not supported: stitches, ink functions,
// glue, alternatives, temp variables, labels, multi-line { } blocks.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json;

namespace Ink.Runtime
{
	public class Choice
	{
		public string text { get; set; }
		public int index { get; set; }
	}

	public class VariablesState
	{
		private readonly StoryState m_State;

		internal VariablesState(StoryState state) { m_State = state; }

		/// <summary>Null for an undeclared name; setting one throws, as in ink.</summary>
		public object this[string variableName]
		{
			get => m_State.m_Data.vars.TryGetValue(variableName, out object v) ? v : null;
			set
			{
				if (!m_State.m_Data.vars.ContainsKey(variableName))
					throw new Exception($"ink: can't set undeclared variable '{variableName}'");
				m_State.m_Data.vars[variableName] = value;
			}
		}
	}

	public class StoryState
	{
		internal class Data
		{
			public string knot = "";
			public int pc;
			public bool ended;
			public List<int> choices = new List<int>();
			public Dictionary<string, object> vars = new Dictionary<string, object>();
			public HashSet<string> chosen = new HashSet<string>();
		}

		internal Data m_Data;
		private readonly Dictionary<string, object> m_Initial;

		internal StoryState(Dictionary<string, object> initial) { m_Initial = initial; Reset(); }

		internal void Reset() => m_Data = new Data { vars = new Dictionary<string, object>(m_Initial) };

		/// <summary>Position (knot, instruction, pending choices), variables and once-only choices taken.</summary>
		public string ToJson() => JsonConvert.SerializeObject(m_Data);

		public void LoadJson(string json)
		{
			Data d = JsonConvert.DeserializeObject<Data>(json);
			var vars = new Dictionary<string, object>(m_Initial);
			foreach (var kv in d.vars)
				vars[kv.Key] = kv.Value is long l ? (int)l : kv.Value is double f ? (float)f : kv.Value;
			d.vars = vars;
			m_Data = d;
		}
	}

	public class Story
	{
		private enum Kind { Text, Code, Divert, Goto, Choices }

		private class Op
		{
			public Kind kind;
			public string text;
			public List<string> tags;
			public int target;
			public List<Opt> options;
		}

		private class Opt
		{
			public string display, cond;
			public bool once;
			public int body;
		}

		private static readonly Regex s_Knot = new Regex(@"^={2,}\s*(\w+)\s*=*$");
		private static readonly Regex s_Var = new Regex(@"^(?:VAR|CONST)\s+(\w+)\s*=\s*(.+)$");
		private static readonly Regex s_Assign = new Regex(@"^(\w+)\s*([-+]?=)(?!=)\s*(.*)$");
		private static readonly Regex s_Token = new Regex(@"\s*(""[^""]*""|\d+(?:\.\d+)?|\w+|==|!=|>=|<=|&&|\|\||\S)");
		private static readonly CultureInfo s_Inv = CultureInfo.InvariantCulture;

		private readonly Dictionary<string, List<Op>> m_Knots = new Dictionary<string, List<Op>>();
		private readonly List<string> m_KnotNames = new List<string>();
		private readonly Dictionary<string, object> m_Initial = new Dictionary<string, object>();
		private readonly Dictionary<string, (int argc, Func<object[], object> fn)> m_Funcs = new Dictionary<string, (int, Func<object[], object>)>();

		public StoryState state { get; }
		public VariablesState variablesState { get; }
		public List<string> currentTags { get; private set; } = new List<string>();

		public Story(string json)
		{
			string knot = "";
			var lines = new Dictionary<string, List<string>> { [""] = new List<string>() };
			foreach (string raw in json.Split('\n'))
			{
				string l = raw.Trim();
				Match m;
				if ((m = s_Knot.Match(l)).Success)
				{
					knot = m.Groups[1].Value;
					m_KnotNames.Add(knot);
					lines[knot] = new List<string>();
				}
				else if ((m = s_Var.Match(l)).Success)
					m_Initial[m.Groups[1].Value] = Eval(m.Groups[2].Value);
				else if (!l.StartsWith("EXTERNAL ") && !l.StartsWith("INCLUDE ") && !l.StartsWith("//") && l.Length > 0)
					lines[knot].Add(l);
			}
			foreach (var kv in lines)
			{
				var ops = new List<Op>();
				int i = 0;
				Block(kv.Value, ref i, 0, ops);
				m_Knots[kv.Key] = ops;
			}
			state = new StoryState(m_Initial);
			variablesState = new VariablesState(state);
			Settle();
		}

		/// <summary>Not in ink: the knot names, in file order.</summary>
		public List<string> getKnots() => new List<string>(m_KnotNames);

		private StoryState.Data D => state.m_Data;

		private Op Cur => m_Knots.TryGetValue(D.knot, out List<Op> ops) && D.pc < ops.Count ? ops[D.pc] : null;

		public bool canContinue => !D.ended && D.choices.Count == 0;

		public List<Choice> currentChoices
		{
			get
			{
				if (D.choices.Count == 0)
					return new List<Choice>();
				List<Opt> opts = Cur.options;
				return D.choices.Select((o, n) => new Choice { text = opts[o].display, index = n }).ToList();
			}
		}

		public void ResetState()
		{
			state.Reset();
			Settle();
		}

		public string Continue()
		{
			if (!canContinue)
				throw new Exception("ink: can't continue, the story is at a choice point or has ended");
			currentTags = new List<string>();
			string line = null;
			Settle();
			while (line == null && canContinue)
			{
				Op op = Cur;
				D.pc++;
				if (op.kind == Kind.Code)
					Run(op.text);
				else
				{
					currentTags.AddRange(op.tags);
					string s = Interpolate(op.text), target = null;
					int arrow = s.IndexOf("->", StringComparison.Ordinal);
					if (arrow >= 0)
					{
						target = s.Substring(arrow + 2).Trim();
						s = s.Substring(0, arrow);
					}
					s = s.Trim();
					if (s.Length > 0)
						line = s;
					if (target != null)
						Jump(target);
				}
				Settle();
			}
			return line == null ? "" : line + "\n";
		}

		public void ChooseChoiceIndex(int choiceIdx)
		{
			if (choiceIdx < 0 || choiceIdx >= D.choices.Count)
				throw new Exception($"ink: no choice {choiceIdx} among {D.choices.Count}");
			int o = D.choices[choiceIdx];
			Opt opt = Cur.options[o];
			if (opt.once)
				D.chosen.Add($"{D.knot}:{D.pc}:{o}");
			D.pc = opt.body;
			D.choices.Clear();
			Settle();
		}

		public void ChoosePathString(string path)
		{
			Jump(path);
			Settle();
		}

		public void BindExternalFunction(string funcName, Action act) => Bind(funcName, 0, a => { act(); return null; });
		public void BindExternalFunction(string funcName, Func<object> func) => Bind(funcName, 0, a => func());
		public void BindExternalFunction<T1>(string funcName, Action<T1> act) => Bind(funcName, 1, a => { act(Arg<T1>(a[0])); return null; });
		public void BindExternalFunction<T1>(string funcName, Func<T1, object> func) => Bind(funcName, 1, a => func(Arg<T1>(a[0])));
		public void BindExternalFunction<T1, T2>(string funcName, Action<T1, T2> act) => Bind(funcName, 2, a => { act(Arg<T1>(a[0]), Arg<T2>(a[1])); return null; });
		public void BindExternalFunction<T1, T2, T3>(string funcName, Action<T1, T2, T3> act) => Bind(funcName, 3, a => { act(Arg<T1>(a[0]), Arg<T2>(a[1]), Arg<T3>(a[2])); return null; });

		private void Bind(string name, int argc, Func<object[], object> fn)
		{
			if (m_Funcs.ContainsKey(name))
				throw new Exception($"ink: function '{name}' is already bound");
			m_Funcs[name] = (argc, fn);
		}

		private static T Arg<T>(object v) => v is T t ? t : (T)Convert.ChangeType(v, typeof(T), s_Inv);

		// Parsing: a knot's lines become a list of ops; choice bodies follow their choice point, each ending in a Goto.
		private static void Block(List<string> lines, ref int i, int depth, List<Op> ops)
		{
			while (i < lines.Count)
			{
				int level = Markers(lines[i], '*', '+', out _);
				if (level > 0)
				{
					if (level <= depth)
						return;
					var set = new Op { kind = Kind.Choices, options = new List<Opt>() };
					var ends = new List<Op>();
					ops.Add(set);
					while (i < lines.Count && Markers(lines[i], '*', '+', out string rest) > depth)
					{
						var opt = new Opt { once = lines[i++].TrimStart()[0] == '*', body = ops.Count };
						set.options.Add(opt);
						for (int c; rest.StartsWith("{") && (c = Scan(rest, 1, '}')) > 0; rest = rest.Substring(c + 1).TrimStart())
							opt.cond = (opt.cond == null ? "" : opt.cond + " && ") + "(" + rest.Substring(1, c - 1) + ")";
						string divert = null;
						int arrow = rest.IndexOf("->", StringComparison.Ordinal);
						if (arrow >= 0)
						{
							divert = rest.Substring(arrow + 2).Trim();
							rest = rest.Substring(0, arrow);
						}
						Op after = Line(rest);
						int open = after.text.IndexOf('['), close = after.text.IndexOf(']');
						if (open >= 0 && close > open)
						{
							opt.display = (after.text.Substring(0, close).Remove(open, 1)).Trim();
							after.text = (after.text.Substring(0, open) + after.text.Substring(close + 1)).Replace("  ", " ").Trim();
						}
						else
							opt.display = after.text;
						if (after.text.Length > 0 || after.tags.Count > 0)
							ops.Add(after);
						if (divert != null)
							ops.Add(new Op { kind = Kind.Divert, text = divert });
						Block(lines, ref i, depth + 1, ops);
						var end = new Op { kind = Kind.Goto };
						ops.Add(end);
						ends.Add(end);
					}
					if (i < lines.Count && Markers(lines[i], '-', '-', out string gathered) == depth + 1)
						lines[i] = gathered;
					foreach (Op end in ends)
						end.target = ops.Count;
					continue;
				}
				int gather = Markers(lines[i], '-', '-', out string text);
				if (gather > 0 && gather <= depth)
					return;
				i++;
				if (text.StartsWith("~"))
					ops.Add(new Op { kind = Kind.Code, text = text.Substring(1).Trim() });
				else if (text.StartsWith("->"))
					ops.Add(new Op { kind = Kind.Divert, text = text.Substring(2).Trim() });
				else if (text.Length > 0)
					ops.Add(Line(text));
			}
		}

		private static int Markers(string l, char a, char b, out string rest)
		{
			int n = 0, k = 0;
			for (; k < l.Length; k++)
			{
				char c = l[k];
				if (c == '-' && k + 1 < l.Length && l[k + 1] == '>')
					break;
				if (c == a || c == b)
					n++;
				else if (c != ' ' && c != '\t')
					break;
			}
			rest = l.Substring(k).Trim();
			return n;
		}

		private static Op Line(string l)
		{
			string[] parts = l.Split('#');
			var tags = parts.Skip(1).Select(t => t.Trim()).Where(t => t.Length > 0).ToList();
			return new Op { kind = Kind.Text, text = parts[0].Trim(), tags = tags };
		}

		// Running.
		private void Settle()
		{
			while (!D.ended && D.choices.Count == 0)
			{
				Op op = Cur;
				if (op == null)
					D.ended = true;
				else if (op.kind == Kind.Goto)
					D.pc = op.target;
				else if (op.kind == Kind.Divert)
					Jump(op.text);
				else if (op.kind == Kind.Choices)
				{
					for (int o = 0; o < op.options.Count; o++)
					{
						Opt opt = op.options[o];
						if ((!opt.once || !D.chosen.Contains($"{D.knot}:{D.pc}:{o}")) && (opt.cond == null || Truthy(Eval(opt.cond))))
							D.choices.Add(o);
					}
					D.ended = D.choices.Count == 0;
					return;
				}
				else
					return;
			}
		}

		private void Jump(string target)
		{
			D.choices.Clear();
			if (target == "END" || target == "DONE")
			{
				D.ended = true;
				return;
			}
			if (target.Length == 0 || !m_Knots.ContainsKey(target))
				throw new Exception($"ink: no knot named '{target}'");
			D.knot = target;
			D.pc = 0;
			D.ended = false;
		}

		private void Run(string code)
		{
			Match m = s_Assign.Match(code);
			if (!m.Success)
			{
				Eval(code);
				return;
			}
			string name = m.Groups[1].Value, op = m.Groups[2].Value;
			if (!D.vars.ContainsKey(name))
				throw new Exception($"ink: can't set undeclared variable '{name}'");
			object v = Eval(m.Groups[3].Value);
			D.vars[name] = op == "=" ? v : Apply(op.Substring(0, 1), D.vars[name], v);
		}

		private string Interpolate(string s)
		{
			var sb = new StringBuilder();
			for (int i = 0; i < s.Length; i++)
			{
				int e;
				if (s[i] != '{' || (e = Scan(s, i + 1, '}')) < 0)
				{
					sb.Append(s[i]);
					continue;
				}
				string inner = s.Substring(i + 1, e - i - 1);
				int colon = Scan(inner, 0, ':');
				if (colon < 0)
					sb.Append(Str(Eval(inner)));
				else
				{
					string alts = inner.Substring(colon + 1);
					int bar = Scan(alts, 0, '|');
					bool yes = Truthy(Eval(inner.Substring(0, colon)));
					string pick = yes ? (bar < 0 ? alts : alts.Substring(0, bar)) : (bar < 0 ? "" : alts.Substring(bar + 1));
					sb.Append(Interpolate(pick.Trim()));
				}
				i = e;
			}
			return sb.ToString();
		}

		/// <summary>Index of ch at bracket depth 0 and outside quotes, from index from; -1 if none.</summary>
		private static int Scan(string s, int from, char ch)
		{
			int depth = 0;
			bool quoted = false;
			for (int k = from; k < s.Length; k++)
			{
				char c = s[k];
				if (c == '"')
					quoted = !quoted;
				else if (quoted)
					continue;
				else if (depth == 0 && c == ch)
					return k;
				else if (c == '{' || c == '(')
					depth++;
				else if (c == '}' || c == ')')
					depth--;
			}
			return -1;
		}

		// Expressions: precedence climbing over tokens.
		private object Eval(string expr)
		{
			List<string> t = s_Token.Matches(expr).Select(m => m.Groups[1].Value).ToList();
			int i = 0;
			object v = Binary(t, ref i, 1);
			if (i != t.Count)
				throw new Exception($"ink: can't read expression '{expr}'");
			return v;
		}

		private static int Precedence(string op) => op switch
		{
			"||" or "or" => 1,
			"&&" or "and" => 2,
			"==" or "!=" or "<" or ">" or "<=" or ">=" => 3,
			"+" or "-" => 4,
			"*" or "/" or "%" => 5,
			_ => 0
		};

		private object Binary(List<string> t, ref int i, int min)
		{
			object left = Unary(t, ref i);
			while (i < t.Count && Precedence(t[i]) >= min)
			{
				string op = t[i++];
				left = Apply(op, left, Binary(t, ref i, Precedence(op) + 1));
			}
			return left;
		}

		private object Unary(List<string> t, ref int i)
		{
			if (i >= t.Count)
				throw new Exception("ink: expression ends too early");
			string k = t[i++];
			if (k == "(")
			{
				object v = Binary(t, ref i, 1);
				i++;
				return v;
			}
			if (k == "!" || k == "not")
				return !Truthy(Unary(t, ref i));
			if (k == "-")
				return Apply("-", 0, Unary(t, ref i));
			if (k[0] == '"')
				return k.Substring(1, k.Length - 2);
			if (char.IsDigit(k[0]))
				return k.Contains('.') ? float.Parse(k, s_Inv) : (object)int.Parse(k, s_Inv);
			if (k == "true" || k == "false")
				return k == "true";
			if (i < t.Count && t[i] == "(")
			{
				var args = new List<object>();
				for (i++; i < t.Count && t[i] != ")"; )
				{
					args.Add(Binary(t, ref i, 1));
					if (i < t.Count && t[i] == ",")
						i++;
				}
				i++;
				if (!m_Funcs.TryGetValue(k, out var f))
					throw new Exception($"ink: missing function binding for external '{k}'");
				if (f.argc != args.Count)
					throw new Exception($"ink: '{k}' takes {f.argc} arguments, given {args.Count}");
				return f.fn(args.ToArray());
			}
			if (state != null && D.vars.TryGetValue(k, out object value))
				return value;
			throw new Exception($"ink: unknown variable '{k}'");
		}

		private static object Apply(string op, object a, object b)
		{
			if (op == "||" || op == "or")
				return Truthy(a) || Truthy(b);
			if (op == "&&" || op == "and")
				return Truthy(a) && Truthy(b);
			if (!(a is int || a is float) || !(b is int || b is float))
			{
				switch (op)
				{
					case "+": return Str(a) + Str(b);
					case "==": return Str(a) == Str(b);
					case "!=": return Str(a) != Str(b);
				}
				throw new Exception($"ink: can't apply {op} to '{Str(a)}' and '{Str(b)}'");
			}
			double p = Convert.ToDouble(a), q = Convert.ToDouble(b);
			switch (op)
			{
				case "==": return p == q;
				case "!=": return p != q;
				case "<": return p < q;
				case ">": return p > q;
				case "<=": return p <= q;
				case ">=": return p >= q;
			}
			double r = op switch { "+" => p + q, "-" => p - q, "*" => p * q, "/" => p / q, _ => p % q };
			return a is int && b is int ? (object)(int)r : (float)r;
		}

		private static bool Truthy(object v) => v switch
		{
			null => false,
			bool b => b,
			int n => n != 0,
			float f => f != 0,
			string s => s.Length > 0,
			_ => true
		};

		private static string Str(object v) => v switch
		{
			null => "",
			bool b => b ? "true" : "false",
			float f => f.ToString(s_Inv),
			_ => v.ToString()
		};
	}
}
