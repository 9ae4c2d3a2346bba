// Stand-in for Unity's UnityEngine.Windows.Speech: matching spoken words against an SRGS grammar and reading its semantics.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace UnityEngine.Windows.Speech
{
    /// <summary>
    /// An SRGS grammar (rule, item with repeat, one-of, ruleref with #id or special NULL/VOID/
    /// GARBAGE, tag, words). Words compare without case or punctuation. Tags are semantics/1.0
    /// statements: out="V"; gives the rule's value, out.K="V"; or out.K=rules.R; (rules.latest())
    /// a property K. The meanings of a phrase are the root rule's properties; when it sets none,
    /// each rule it references gives one, named after the rule, with the rule's value (its out, or
    /// else the words it matched).
    /// </summary>
    class SrgsGrammar
    {
        /// <summary>Semantic state of one rule while matching; copied, never changed, so alternatives stay apart.</summary>
        class Sem
        {
            public string Out;
            public List<(string key, string value)> Props = new List<(string, string)>();
            public List<(string rule, string value)> Rules = new List<(string, string)>();

            Sem Copy() => new Sem { Out = Out, Props = new List<(string, string)>(Props), Rules = new List<(string, string)>(Rules) };

            string RuleValue(string expr)
            {
                expr = expr.Trim();
                if (expr.StartsWith("\"") || expr.StartsWith("'"))
                    return expr.Trim('"', '\'');
                if (expr == "rules.latest()")
                    return Rules.Count > 0 ? Rules[Rules.Count - 1].value : null;
                if (expr.StartsWith("rules."))
                {
                    string name = expr.Substring(6);
                    return Rules.LastOrDefault(r => r.rule == name).value;
                }
                // Unlike SISR, which evaluates the right-hand side as ECMAScript, this stub keeps
                // any other expression as its literal text, so out.K=1+1; gives the string 1+1. A
                // semicolon inside a quoted value also splits the statement at the Split in Apply.
                return expr;
            }

            public Sem Apply(string tag)
            {
                var s = Copy();
                foreach (string statement in tag.Split(';'))
                {
                    int eq = statement.IndexOf('=');
                    if (eq < 0)
                        continue;
                    string target = statement.Substring(0, eq).Trim(), value = s.RuleValue(statement.Substring(eq + 1));
                    if (target == "out")
                        s.Out = value;
                    else if (target.StartsWith("out."))
                        s.Props.Add((target.Substring(4), value));
                }
                return s;
            }

            public Sem WithRule(string rule, string value, Sem inner)
            {
                var s = Copy();
                s.Rules.Add((rule, value));
                s.Props.AddRange(inner.Props);
                return s;
            }
        }

        readonly Dictionary<string, XElement> rules;
        readonly string root;
        string[] words;

        SrgsGrammar(XElement grammar)
        {
            rules = grammar.Elements().Where(e => e.Name.LocalName == "rule")
                .GroupBy(e => (string)e.Attribute("id")).ToDictionary(g => g.Key, g => g.First());
            root = (string)grammar.Attribute("root") ?? rules.Keys.FirstOrDefault();
        }

        public static SrgsGrammar Load(string path) => new SrgsGrammar(XDocument.Load(path).Root);

        static string[] Words(string text) =>
            Regex.Split(text.ToLowerInvariant(), @"[^\p{L}\p{N}]+").Where(w => w.Length > 0).ToArray();

        /// <summary>The meanings of the first reading that takes up the whole text, or null when none does.</summary>
        public SemanticMeaning[] Match(string text)
        {
            words = Words(text);
            if (root == null || words.Length == 0)
                return null;
            foreach (var (end, sem) in MatchRule(root, 0))
            {
                if (end != words.Length)
                    continue;
                var pairs = sem.Props.Count > 0 ? sem.Props : sem.Rules.Select(r => (key: r.rule, r.value)).ToList();
                return pairs.Where(p => p.value != null).GroupBy(p => p.key)
                    .Select(g => new SemanticMeaning { key = g.Key, values = g.Select(p => p.value).ToArray() }).ToArray();
            }
            return null;
        }

        IEnumerable<(int, Sem)> MatchRule(string id, int pos)
        {
            if (!rules.TryGetValue(id, out XElement rule))
                return Enumerable.Empty<(int, Sem)>();
            return Sequence(rule.Nodes().ToList(), 0, pos, new Sem());
        }

        IEnumerable<(int, Sem)> Sequence(List<XNode> nodes, int index, int pos, Sem sem)
        {
            if (index == nodes.Count)
            {
                yield return (pos, sem);
                yield break;
            }
            foreach (var (p, s) in Node(nodes[index], pos, sem))
                foreach (var r in Sequence(nodes, index + 1, p, s))
                    yield return r;
        }

        IEnumerable<(int, Sem)> Node(XNode node, int pos, Sem sem)
        {
            if (node is XText t)
            {
                string[] w = Words(t.Value);
                if (pos + w.Length <= words.Length && w.Select((x, i) => x == words[pos + i]).All(b => b))
                    yield return (pos + w.Length, sem);
                yield break;
            }
            if (!(node is XElement e))
                yield break;
            switch (e.Name.LocalName)
            {
                case "tag":
                    yield return (pos, sem.Apply(e.Value));
                    break;
                case "one-of":
                    foreach (var item in e.Elements())
                        foreach (var r in Node(item, pos, sem))
                            yield return r;
                    break;
                case "ruleref":
                    foreach (var r in RuleRef(e, pos, sem))
                        yield return r;
                    break;
                case "item":
                    Repeat((string)e.Attribute("repeat"), out int min, out int max);
                    foreach (var r in Repeated(e.Nodes().ToList(), min, max, 0, pos, sem))
                        yield return r;
                    break;
                // Any other element is matched as a plain sequence of its contents. An SRGS
                // example element inside a rule is therefore required as spoken words here,
                // whereas the standard treats it only as documentation.
                default:
                    foreach (var r in Sequence(e.Nodes().ToList(), 0, pos, sem))
                        yield return r;
                    break;
            }
        }

        IEnumerable<(int, Sem)> RuleRef(XElement e, int pos, Sem sem)
        {
            switch ((string)e.Attribute("special"))
            {
                case "NULL":
                    yield return (pos, sem);
                    yield break;
                case "VOID":
                    yield break;
                case "GARBAGE":
                    for (int p = pos; p <= words.Length; p++)
                        yield return (p, sem);
                    yield break;
            }
            // Only a local #id reference is looked up. A uri naming another grammar file keeps its
            // file part after TrimStart, finds no rule and never matches, where SRGS would load
            // that grammar.
            string id = ((string)e.Attribute("uri") ?? "").TrimStart('#');
            foreach (var (p, inner) in MatchRule(id, pos))
                yield return (p, sem.WithRule(id, inner.Out ?? string.Join(" ", words.Skip(pos).Take(p - pos)), inner));
        }

        IEnumerable<(int, Sem)> Repeated(List<XNode> nodes, int min, int max, int count, int pos, Sem sem)
        {
            if (count >= min)
                yield return (pos, sem);
            if (count >= max)
                yield break;
            foreach (var (p, s) in Sequence(nodes, 0, pos, sem))
            {
                if (p == pos && count >= min)
                    continue;
                foreach (var r in Repeated(nodes, min, max, count + 1, p, s))
                    yield return r;
            }
        }

        /// <summary>repeat="n", "m-n" or "m-"; none is exactly once.</summary>
        void Repeat(string repeat, out int min, out int max)
        {
            min = max = 1;
            if (string.IsNullOrEmpty(repeat))
                return;
            string[] parts = repeat.Split('-');
            min = int.Parse(parts[0]);
            max = parts.Length == 1 ? min : parts[1].Length == 0 ? words.Length + 1 : int.Parse(parts[1]);
        }
    }
}
