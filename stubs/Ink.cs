// Replacement for ink's runtime (Ink.Runtime), which no registry here serves. It is not ink's own
// code: a small player that reads ink source text (not compiled JSON) and knows only knots
// (=== name ===), one line of text per Continue, tags after '#', one level of choices
// (* [text]) with a gather (-) where they meet, and diverts (-> knot, -> END, -> DONE).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace Ink.Runtime
{
    public class Choice
    {
        public string text;
        public int index;
        internal int target;
    }

    public class StoryException : Exception
    {
        public StoryException(string message) : base(message) { }
    }

    public class Story
    {
        private enum Kind { Text, Choice, Gather, Divert }

        private class Item
        {
            public Kind kind;
            public string text;
            public List<string> tags = new List<string>();
        }

        private readonly Dictionary<string, List<Item>> _knots = new Dictionary<string, List<Item>>();
        private List<Item> _items;
        private int _pos;
        private bool _inBranch;

        public List<string> currentTags { get; private set; } = new List<string>();
        public List<Choice> currentChoices { get; } = new List<Choice>();
        public bool canContinue => _items != null && _pos < _items.Count && _items[_pos].kind == Kind.Text;

        /// <summary>
        /// The constructor sets no position, so canContinue is false and text before the first knot
        /// never plays until ChoosePathString picks a knot; ink instead starts a new story at its
        /// top.
        /// </summary>
        public Story(string inkSource)
        {
            var items = _knots[""] = new List<Item>();
            foreach (string raw in inkSource.Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("//")) continue;
                Match knot = Regex.Match(line, @"^==+\s*(\w+)");
                if (knot.Success)
                    items = _knots[knot.Groups[1].Value] = new List<Item>();
                else if (line[0] == '*' || line[0] == '+')
                {
                    // * and + are parsed alike, so a * choice taken before is offered again when
                    // its knot is replayed; in ink only + choices come back.
                    string rest = line.TrimStart('*', '+', ' ');
                    string shown = Regex.Replace(rest, @"\[(.*?)\]", "$1");
                    items.Add(new Item { kind = Kind.Choice, text = shown.Split('#', 2)[0].Split("->", 2)[0].Trim() });
                    AddContent(items, Regex.Replace(rest, @"\[.*?\]", ""));
                }
                else if (line[0] == '-' && !line.StartsWith("->"))
                {
                    items.Add(new Item { kind = Kind.Gather });
                    AddContent(items, line.TrimStart('-', ' '));
                }
                else
                    AddContent(items, line);
            }
        }

        private static void AddContent(List<Item> items, string content)
        {
            string[] parts = content.Split('#');
            string[] divert = parts[0].Split("->", 2);
            if (divert[0].Trim().Length > 0)
                items.Add(new Item
                {
                    kind = Kind.Text,
                    text = divert[0].Trim(),
                    tags = parts.Skip(1).Select(t => t.Trim()).Where(t => t.Length > 0).ToList()
                });
            if (divert.Length > 1)
                items.Add(new Item { kind = Kind.Divert, text = divert[1].Trim() });
        }

        public void ChoosePathString(string path)
        {
            if (!_knots.TryGetValue(path, out _items))
                throw new StoryException("Knot not found: " + path);
            _pos = 0;
            _inBranch = false;
            Advance();
        }

        public string Continue()
        {
            if (!canContinue) throw new StoryException("Can not continue: the story is at a choice or its end.");
            Item item = _items[_pos++];
            currentTags = item.tags;
            Advance();
            return item.text + "\n";
        }

        public void ChooseChoiceIndex(int index)
        {
            if (index < 0 || index >= currentChoices.Count) throw new StoryException("No choice " + index);
            _pos = currentChoices[index].target;
            _inBranch = true;
            Advance();
        }

        // Moves on to the next line of text, or stops at a choice (filling currentChoices) or the end.
        private void Advance()
        {
            currentChoices.Clear();
            while (_items != null && _pos < _items.Count)
            {
                Item item = _items[_pos];
                switch (item.kind)
                {
                    case Kind.Text:
                        return;
                    case Kind.Gather:
                        _inBranch = false;
                        _pos++;
                        break;
                    case Kind.Divert:
                        if (item.text == "END" || item.text == "DONE") { _items = null; return; }
                        ChoosePathString(item.text);
                        return;
                    case Kind.Choice when _inBranch:
                        // The end of the chosen branch: go on at the gather.
                        while (_pos < _items.Count && _items[_pos].kind != Kind.Gather) _pos++;
                        break;
                    case Kind.Choice:
                        for (int i = _pos; i < _items.Count && _items[i].kind != Kind.Gather; i++)
                            if (_items[i].kind == Kind.Choice)
                                currentChoices.Add(new Choice { text = _items[i].text, index = currentChoices.Count, target = i + 1 });
                        return;
                }
            }
        }
    }
}
