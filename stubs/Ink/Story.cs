// Stand-in for the ink story runtime (Ink.Runtime). It does NOT read compiled ink JSON and does not
// reimplement ink; it runs stories written in this stand-in's own small JSON format:
//
// {
//   "start": "intro",                            optional: knot the story starts in (else it waits for ChoosePathString)
//   "variables": { "gold_spent": 0, "met_guide": false, "name": "x" },    global variables and their initial values
//   "knots": {
//     "intro": {
//       "content": [
//         "A line of text # tag1 # tag2",         a line; text after '#' are the line's tags
//         "You have {GetGold()} gold, {name}.",   {expression} is replaced by its value (variables, external functions)
//         { "text": "Another line", "tags": ["t"] },
//         { "set": { "met_guide": true } },       sets variables to literal values
//         { "call": "SetTextInsertion(\"who\", \"Bob\")", "store": "result" }   evaluates an expression (e.g. an
//       ],                                                                    external function call); "store" is optional
//       "choices": [
//         { "text": "Leave", "divert": "END" },
//         { "text": "Pay", "optionalText": "{Gold:10}", "condition": "GetGold() >= 10 && !met_guide",
//           "divert": "pay", "tags": ["cost"], "id": 7, "choiceId": "intro_pay" }
//       ],
//       "divert": "next_knot"                     optional: where to go when the content ends and there are no choices
//     }
//   }
// }
//
// Continue() returns the next line. When a knot's content is used up, its choices are offered (a choice whose
// condition is false is still offered, with conditionPassed false); with no choices the story follows the knot's
// "divert", and "END", "DONE" or no divert ends it. Choosing a choice goes to its "divert" knot. Expressions know
// int, float, "string", true/false, variables, knot names (their visit count), calls of bound external functions
// and RANDOM(min, max), with ! - * / % + - < > <= >= == != && || (and, or, not). A choice's id defaults to its
// position among all choices of the file (from 1), its choiceId to its text. The state (variables, visit counts,
// position, seed) is saved by state.ToJson() and restored by state.LoadJson().
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Ink.Runtime
{
    public class StoryException : Exception
    {
        public StoryException(string message) : base(message)
        {
        }
    }

    public class Choice
    {
        public string text { get; set; }
        public string optionalText { get; set; }
        public bool conditionPassed { get; set; }
        public int id { get; set; }
        public string choiceId { get; set; }
        public int index { get; set; }
        public List<string> tags { get; set; }
        public string pathStringOnChoice { get; set; }
    }

    public class VariablesState
    {
        private readonly Story _story;

        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        internal VariablesState(Story story)
        {
            _story = story;
        }

        /// <summary>
        /// Null for a variable the story does not declare. Assigning to an undeclared variable throws.
        /// </summary>
        public object this[string variableName]
        {
            get
            {
                return Values.TryGetValue(variableName, out var value) ? value : null;
            }
            set
            {
                if (!Values.ContainsKey(variableName))
                {
                    throw new StoryException("Cannot assign to a variable (" + variableName + ") that hasn't been declared in the story");
                }
                Values[variableName] = InkValue.Normalize(value);
            }
        }
    }

    public class StoryState
    {
        private readonly Story _story;

        internal StoryState(Story story)
        {
            _story = story;
        }

        internal string Knot;
        internal int Index;
        internal bool Ended = true;
        internal readonly Dictionary<string, int> Visits = new Dictionary<string, int>();
        internal int PreviousRandom;

        public int storySeed { get; set; }

        public int currentTurnIndex { get; internal set; }

        public void SetSeed(int seed)
        {
            storySeed = seed;
            PreviousRandom = 0;
        }

        public int VisitCountAtPathString(string pathString)
        {
            return Visits.TryGetValue(pathString, out int count) ? count : 0;
        }

        public string ToJson()
        {
            var variables = new JObject();
            foreach (var pair in _story.variablesState.Values)
            {
                variables[pair.Key] = pair.Value == null ? JValue.CreateNull() : JToken.FromObject(pair.Value);
            }
            var visits = new JObject();
            foreach (var pair in Visits)
            {
                visits[pair.Key] = pair.Value;
            }
            var root = new JObject
            {
                ["variables"] = variables,
                ["visits"] = visits,
                ["knot"] = Knot == null ? JValue.CreateNull() : (JToken)Knot,
                ["index"] = Index,
                ["ended"] = Ended,
                ["turn"] = currentTurnIndex,
                ["seed"] = storySeed,
                ["previousRandom"] = PreviousRandom
            };
            return root.ToString(Formatting.None);
        }

        public void LoadJson(string json)
        {
            var root = InkJson.Parse(json) as JObject;
            if (root == null)
            {
                throw new StoryException("Story state is not a JSON object");
            }
            if (root["variables"] is JObject variables)
            {
                foreach (var prop in variables.Properties())
                {
                    _story.variablesState.Values[prop.Name] = InkValue.FromToken(prop.Value);
                }
            }
            Visits.Clear();
            if (root["visits"] is JObject visits)
            {
                foreach (var prop in visits.Properties())
                {
                    Visits[prop.Name] = prop.Value.Value<int>();
                }
            }
            string knot = root["knot"]?.Type == JTokenType.String ? root["knot"].Value<string>() : null;
            Ended = root["ended"]?.Value<bool>() ?? true;
            if (knot == null || !_story.HasKnot(knot))
            {
                Knot = null;
                Ended = true;
            }
            else
            {
                Knot = knot;
            }
            Index = root["index"]?.Value<int>() ?? 0;
            currentTurnIndex = root["turn"]?.Value<int>() ?? 0;
            storySeed = root["seed"]?.Value<int>() ?? 0;
            PreviousRandom = root["previousRandom"]?.Value<int>() ?? 0;
            _story.OnStateLoaded();
        }
    }

    public class Story
    {
        public delegate object ExternalFunction(object[] args);

        private class LineDef
        {
            public string Text;
            public List<string> Tags = new List<string>();
            public Dictionary<string, object> Sets;
            public string Call;
            public string Store;
            public bool IsText => Text != null;
        }

        private class ChoiceDef
        {
            public string Text;
            public string OptionalText;
            public string Condition;
            public string Divert;
            public List<string> Tags = new List<string>();
            public int Id;
            public string ChoiceId;
        }

        private class KnotDef
        {
            public string Name;
            public List<LineDef> Content = new List<LineDef>();
            public List<ChoiceDef> Choices = new List<ChoiceDef>();
            public string Divert;
        }

        private readonly Dictionary<string, KnotDef> _knots = new Dictionary<string, KnotDef>();
        private readonly Dictionary<string, ExternalFunction> _externals = new Dictionary<string, ExternalFunction>();
        private List<Choice> _currentChoices = new List<Choice>();
        private List<ChoiceDef> _currentChoiceDefs = new List<ChoiceDef>();
        private bool _choicesBuilt;

        public Story(string jsonString)
        {
            variablesState = new VariablesState(this);
            state = new StoryState(this);
            currentTags = new List<string>();

            var root = InkJson.Parse(jsonString) as JObject;
            if (root == null)
            {
                throw new StoryException("Story JSON must be an object");
            }
            if (root["variables"] is JObject variables)
            {
                foreach (var prop in variables.Properties())
                {
                    variablesState.Values[prop.Name] = InkValue.FromToken(prop.Value);
                }
            }
            int nextChoiceId = 1;
            if (root["knots"] is JObject knots)
            {
                foreach (var prop in knots.Properties())
                {
                    _knots[prop.Name] = ParseKnot(prop.Name, prop.Value as JObject, ref nextChoiceId);
                }
            }
            // Every divert must name a knot, as the ink compiler would insist.
            foreach (var knot in _knots.Values)
            {
                CheckTarget(knot.Divert, knot.Name);
                foreach (var choice in knot.Choices)
                {
                    CheckTarget(choice.Divert, knot.Name);
                }
            }
            string start = root["start"]?.Type == JTokenType.String ? root["start"].Value<string>() : null;
            if (start != null)
            {
                CheckTarget(start, "start");
                if (!IsEnd(start))
                {
                    EnterKnot(start);
                    Settle();
                }
            }
        }

        public VariablesState variablesState { get; private set; }

        public StoryState state { get; private set; }

        public string currentText { get; private set; }

        public List<string> currentTags { get; private set; }

        /// <summary>
        /// The choices offered once the content up to them has been continued through; their
        /// conditions are evaluated when they are first asked for.
        /// </summary>
        public List<Choice> currentChoices
        {
            get
            {
                if (!_choicesBuilt && AtChoicePoint)
                {
                    BuildChoices();
                }
                return _currentChoices;
            }
        }

        public bool canContinue => !state.Ended && state.Knot != null && state.Index < _knots[state.Knot].Content.Count;

        public string Continue()
        {
            if (!canContinue)
            {
                throw new StoryException("Can't continue - should check canContinue before calling Continue");
            }
            string text = null;
            var tags = new List<string>();
            while (canContinue)
            {
                var line = _knots[state.Knot].Content[state.Index];
                if (line.IsText)
                {
                    if (text != null)
                    {
                        break;
                    }
                    state.Index++;
                    text = SplitTags(line.Text, tags);
                    text = Interpolate(text);
                    tags.AddRange(line.Tags);
                }
                else
                {
                    state.Index++;
                    Execute(line);
                }
                Settle();
            }
            currentTags = tags;
            currentText = text == null ? string.Empty : text + "\n";
            return currentText;
        }

        public void ChooseChoiceIndex(int choiceIdx)
        {
            var choices = currentChoices;
            // A choice whose condition failed stays in the list here and can be chosen like any
            // other; ink leaves such a choice out, so it cannot be picked.
            if (choiceIdx < 0 || choiceIdx >= choices.Count)
            {
                throw new StoryException("choice out of range");
            }
            var def = _currentChoiceDefs[choiceIdx];
            ClearChoices();
            state.currentTurnIndex++;
            if (IsEnd(def.Divert))
            {
                EndStory();
            }
            else
            {
                EnterKnot(def.Divert);
                Settle();
            }
        }

        /// <summary>
        /// resetCallstack and arguments are ignored, and a path with a dot such as knot.stitch
        /// starts the knot before the dot at its first line; ink runs the named stitch and passes
        /// the arguments to it.
        /// </summary>
        public void ChoosePathString(string path, bool resetCallstack = true, params object[] arguments)
        {
            string knot = ResolvePath(path);
            if (knot == null)
            {
                throw new StoryException("Story path '" + path + "' not found");
            }
            ClearChoices();
            EnterKnot(knot);
            Settle();
        }

        /// <summary>
        /// lookaheadSafe is ignored here; in ink it decides whether the function may be called
        /// while the story evaluates content past the line being returned.
        /// </summary>
        public void BindExternalFunctionGeneral(string funcName, ExternalFunction func, bool lookaheadSafe = true)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            if (_externals.ContainsKey(funcName))
            {
                throw new StoryException("Function '" + funcName + "' has already been bound.");
            }
            _externals[funcName] = func;
        }

        /// <summary>
        /// lookaheadSafe is ignored here too.
        /// </summary>
        public void BindExternalFunction(string funcName, Func<object> func, bool lookaheadSafe = false)
        {
            if (func == null)
            {
                throw new ArgumentNullException(nameof(func));
            }
            BindExternalFunctionGeneral(funcName, args =>
            {
                if (args.Length != 0)
                {
                    throw new StoryException("External function '" + funcName + "' expects no arguments");
                }
                return func();
            }, lookaheadSafe);
        }

        public bool TryUnbindExternalFunction(string funcName)
        {
            return _externals.Remove(funcName);
        }

        internal bool HasKnot(string name)
        {
            return _knots.ContainsKey(name);
        }

        internal void OnStateLoaded()
        {
            ClearChoices();
            if (state.Knot != null && !state.Ended)
            {
                state.Index = Math.Max(0, Math.Min(state.Index, _knots[state.Knot].Content.Count));
                Settle();
            }
        }

        internal object CallFunction(string name, object[] args)
        {
            if (_externals.TryGetValue(name, out var func))
            {
                return InkValue.Normalize(func(args));
            }
            if (name == "RANDOM" && args.Length == 2)
            {
                int min = Convert.ToInt32(args[0], CultureInfo.InvariantCulture);
                int max = Convert.ToInt32(args[1], CultureInfo.InvariantCulture);
                // Seeded from the story seed and the previous roll, so a saved state rolls the same way again.
                var rng = new System.Random(state.storySeed + state.PreviousRandom);
                int next = rng.Next();
                state.PreviousRandom = next;
                return min + (int)(next % ((long)max - min + 1));
            }
            throw new StoryException("Missing function binding for external '" + name + "'");
        }

        internal object ResolveName(string name)
        {
            if (variablesState.Values.TryGetValue(name, out var value))
            {
                return value;
            }
            if (_knots.ContainsKey(name))
            {
                return state.VisitCountAtPathString(name);
            }
            throw new StoryException("Unresolved variable: " + name);
        }

        private bool AtChoicePoint => !state.Ended && state.Knot != null
                                      && state.Index >= _knots[state.Knot].Content.Count
                                      && _knots[state.Knot].Choices.Count > 0;

        private KnotDef ParseKnot(string name, JObject obj, ref int nextChoiceId)
        {
            var knot = new KnotDef { Name = name };
            if (obj == null)
            {
                return knot;
            }
            if (obj["content"] is JArray content)
            {
                foreach (var item in content)
                {
                    knot.Content.Add(ParseLine(name, item));
                }
            }
            if (obj["choices"] is JArray choices)
            {
                foreach (var item in choices)
                {
                    var c = item as JObject;
                    if (c == null)
                    {
                        throw new StoryException("Choice in knot '" + name + "' must be an object");
                    }
                    var def = new ChoiceDef
                    {
                        Text = c["text"]?.Value<string>() ?? string.Empty,
                        OptionalText = c["optionalText"]?.Value<string>() ?? string.Empty,
                        Condition = c["condition"]?.Value<string>(),
                        Divert = c["divert"]?.Value<string>()
                    };
                    def.Id = c["id"] != null ? c["id"].Value<int>() : nextChoiceId;
                    nextChoiceId++;
                    def.ChoiceId = c["choiceId"]?.Value<string>() ?? def.Text;
                    if (c["tags"] is JArray tags)
                    {
                        foreach (var tag in tags)
                        {
                            def.Tags.Add(tag.Value<string>());
                        }
                    }
                    knot.Choices.Add(def);
                }
            }
            knot.Divert = obj["divert"]?.Value<string>();
            return knot;
        }

        private static LineDef ParseLine(string knot, JToken item)
        {
            if (item.Type == JTokenType.String)
            {
                return new LineDef { Text = item.Value<string>() };
            }
            var obj = item as JObject;
            if (obj == null)
            {
                throw new StoryException("Content of knot '" + knot + "' must hold strings or objects");
            }
            var line = new LineDef();
            if (obj["text"] != null)
            {
                line.Text = obj["text"].Value<string>();
                if (obj["tags"] is JArray tags)
                {
                    foreach (var tag in tags)
                    {
                        line.Tags.Add(tag.Value<string>());
                    }
                }
            }
            else if (obj["set"] is JObject sets)
            {
                line.Sets = new Dictionary<string, object>();
                foreach (var prop in sets.Properties())
                {
                    line.Sets[prop.Name] = InkValue.FromToken(prop.Value);
                }
            }
            else if (obj["call"] != null)
            {
                line.Call = obj["call"].Value<string>();
                line.Store = obj["store"]?.Value<string>();
            }
            else
            {
                throw new StoryException("Content item in knot '" + knot + "' needs \"text\", \"set\" or \"call\"");
            }
            return line;
        }

        private void CheckTarget(string target, string from)
        {
            if (!IsEnd(target) && !_knots.ContainsKey(target))
            {
                throw new StoryException("Divert target '" + target + "' (from '" + from + "') not found");
            }
        }

        private static bool IsEnd(string target)
        {
            return string.IsNullOrEmpty(target) || target == "END" || target == "DONE";
        }

        private string ResolvePath(string path)
        {
            if (path == null)
            {
                return null;
            }
            if (_knots.ContainsKey(path))
            {
                return path;
            }
            int dot = path.IndexOf('.');
            if (dot > 0 && _knots.ContainsKey(path.Substring(0, dot)))
            {
                return path.Substring(0, dot);
            }
            return null;
        }

        private void EnterKnot(string name)
        {
            state.Knot = name;
            state.Index = 0;
            state.Ended = false;
            state.Visits[name] = state.VisitCountAtPathString(name) + 1;
        }

        private void EndStory()
        {
            state.Knot = null;
            state.Index = 0;
            state.Ended = true;
        }

        private void ClearChoices()
        {
            _currentChoices = new List<Choice>();
            _currentChoiceDefs = new List<ChoiceDef>();
            _choicesBuilt = false;
        }

        /// <summary>
        /// Follows knot diverts until the position holds content, a choice point, or the end.
        /// </summary>
        private void Settle()
        {
            int guard = 0;
            while (!state.Ended && state.Knot != null)
            {
                var knot = _knots[state.Knot];
                if (state.Index < knot.Content.Count || knot.Choices.Count > 0)
                {
                    return;
                }
                if (IsEnd(knot.Divert))
                {
                    EndStory();
                    return;
                }
                if (++guard > 10000)
                {
                    throw new StoryException("Diverts loop without content from knot '" + knot.Name + "'");
                }
                EnterKnot(knot.Divert);
            }
        }

        private void BuildChoices()
        {
            _choicesBuilt = true;
            var knot = _knots[state.Knot];
            foreach (var def in knot.Choices)
            {
                bool passed = def.Condition == null || InkValue.IsTruthy(InkExpression.Evaluate(def.Condition, this));
                _currentChoiceDefs.Add(def);
                _currentChoices.Add(new Choice
                {
                    text = Interpolate(def.Text),
                    optionalText = Interpolate(def.OptionalText),
                    conditionPassed = passed,
                    id = def.Id,
                    choiceId = def.ChoiceId,
                    index = _currentChoices.Count,
                    tags = new List<string>(def.Tags),
                    pathStringOnChoice = IsEnd(def.Divert) ? "END" : def.Divert
                });
            }
        }

        private void Execute(LineDef line)
        {
            if (line.Sets != null)
            {
                foreach (var pair in line.Sets)
                {
                    variablesState[pair.Key] = pair.Value;
                }
            }
            else if (line.Call != null)
            {
                var result = InkExpression.Evaluate(line.Call, this);
                if (!string.IsNullOrEmpty(line.Store))
                {
                    variablesState[line.Store] = result;
                }
            }
        }

        private static string SplitTags(string raw, List<string> tags)
        {
            // Every '#' starts a tag here; ink keeps an escaped \# as text, but here the backslash
            // stays at the end of the line and what follows still becomes a tag.
            var parts = raw.Split('#');
            for (int i = 1; i < parts.Length; i++)
            {
                var tag = parts[i].Trim();
                if (tag.Length > 0)
                {
                    tags.Add(tag);
                }
            }
            return parts[0].Trim();
        }

        /// <summary>
        /// Replaces each {expression} with its value.
        /// </summary>
        private string Interpolate(string text)
        {
            if (string.IsNullOrEmpty(text) || text.IndexOf('{') < 0)
            {
                return text;
            }
            var sb = new StringBuilder();
            int i = 0;
            while (i < text.Length)
            {
                char ch = text[i];
                if (ch != '{')
                {
                    sb.Append(ch);
                    i++;
                    continue;
                }
                int end = FindClosingBrace(text, i + 1);
                if (end < 0)
                {
                    // An unmatched brace is plain text.
                    sb.Append(text, i, text.Length - i);
                    break;
                }
                string expression = text.Substring(i + 1, end - i - 1);
                sb.Append(InkValue.ToText(InkExpression.Evaluate(expression, this)));
                i = end + 1;
            }
            return sb.ToString();
        }

        private static int FindClosingBrace(string text, int from)
        {
            bool inString = false;
            for (int i = from; i < text.Length; i++)
            {
                char ch = text[i];
                if (inString)
                {
                    if (ch == '\\')
                    {
                        i++;
                    }
                    else if (ch == '"')
                    {
                        inString = false;
                    }
                }
                else if (ch == '"')
                {
                    inString = true;
                }
                else if (ch == '}')
                {
                    return i;
                }
            }
            return -1;
        }
    }

    internal static class InkJson
    {
        public static JToken Parse(string json)
        {
            if (json == null)
            {
                throw new ArgumentNullException(nameof(json));
            }
            using (var reader = new JsonTextReader(new System.IO.StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
            {
                return JToken.ReadFrom(reader);
            }
        }
    }

    /// <summary>
    /// Values as ink holds them: int, float, bool, string (or null).
    /// </summary>
    internal static class InkValue
    {
        public static object Normalize(object value)
        {
            switch (value)
            {
                case null: return null;
                case int _: case float _: case bool _: case string _: return value;
                case long l: return (int)l;
                case short s: return (int)s;
                case byte b: return (int)b;
                case uint ui: return (int)ui;
                case double d: return (float)d;
                case decimal m: return (float)m;
                // Any other type is stored as its ToString text here, whereas ink's runtime
                // rejects a value it cannot wrap instead of converting it.
                default: return value.ToString();
            }
        }

        public static object FromToken(JToken token)
        {
            switch (token.Type)
            {
                case JTokenType.Integer: return token.Value<int>();
                case JTokenType.Float: return token.Value<float>();
                case JTokenType.Boolean: return token.Value<bool>();
                case JTokenType.String: return token.Value<string>();
                case JTokenType.Null: return null;
                default: throw new StoryException("Unsupported value in story JSON: " + token.ToString(Formatting.None));
            }
        }

        public static bool IsTruthy(object value)
        {
            switch (value)
            {
                case null: return false;
                case bool b: return b;
                case int i: return i != 0;
                case float f: return f != 0f;
                case string s: return s.Length > 0;
                default: return true;
            }
        }

        public static string ToText(object value)
        {
            switch (value)
            {
                case null: return string.Empty;
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                default: return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
        }
    }
}
