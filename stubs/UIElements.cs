// Stand-in for Unity's UI Toolkit (namespace UnityEngine.UIElements): the elements that the game's
// UXML holds, built from the UXML file, and printed as text lines by the engine stand-in's loop.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace UnityEngine.UIElements
{
    public enum DisplayStyle { Flex, None }

    public class StyleColor
    {
        public StyleColor(Color color) => value = color;

        public Color value { get; }
    }

    public class Style
    {
        public DisplayStyle display { get; set; }
        public StyleColor color { get; set; }
    }

    public class ClickEvent { }

    public class PointerEnterEvent { }

    public class VisualElement
    {
        internal readonly List<VisualElement> children = new();
        private readonly List<Delegate> callbacks = new();

        public string name { get; set; }
        public Style style { get; } = new();
        public bool enabledSelf { get; private set; } = true;

        /// <summary>The first element of type T with that name, depth first, from this element down.</summary>
        public T Q<T>(string name) where T : VisualElement => All().OfType<T>().FirstOrDefault(element => element.name == name);

        /// <summary>
        /// Sets only this element's flag; in Unity, disabling a parent also disables its children,
        /// but here a button under a disabled parent stays clickable.
        /// </summary>
        public void SetEnabled(bool value) => enabledSelf = value;

        public void RegisterCallback<TEvent>(Action<TEvent> callback) => callbacks.Add(callback);

        internal void Send<TEvent>(TEvent evt)
        {
            foreach (Action<TEvent> callback in callbacks.OfType<Action<TEvent>>().ToList()) Engine.Guard(() => callback(evt));
        }

        internal IEnumerable<VisualElement> All() => children.SelectMany(child => child.All()).Prepend(this);

        /// <summary>What is displayed: display None hides an element and all below it.</summary>
        internal IEnumerable<VisualElement> Shown() => style.display == DisplayStyle.None ? Enumerable.Empty<VisualElement>() : children.SelectMany(child => child.Shown()).Prepend(this);

        internal void Render(StringBuilder screen, int depth)
        {
            if (style.display == DisplayStyle.None) return;
            foreach (string line in (Line() ?? "").Split('\n').Where(line => line.Length > 0)) screen.Append(' ', 2 * depth).AppendLine(line);
            foreach (VisualElement child in children) child.Render(screen, depth + 1);
        }

        internal virtual string Line() => name;
    }

    public class TextElement : VisualElement
    {
        public string text { get; set; }
    }

    public class Label : TextElement
    {
        internal override string Line() => style.color == null ? text : $"{text} ({style.color.value})";
    }

    public class Button : TextElement
    {
        internal override string Line() => $"[{name}] {text}" + (enabledSelf ? "" : " (disabled)");
    }

    public class Column
    {
        public string title { get; set; }
        public Action<VisualElement, int> bindCell { get; set; }
    }

    public class MultiColumnListView : VisualElement
    {
        private readonly List<string> rows = new();

        public List<Column> columns { get; } = new();
        public IList itemsSource { get; set; }
        /// <summary>
        /// Setting this only stores the index; Unity's list view would also raise its
        /// selection-changed events.
        /// </summary>
        public int selectedIndex { get; set; } = -1;
        public object selectedItem => selectedIndex < 0 ? null : itemsSource[selectedIndex];

        /// <summary>Binds a Label a cell, through each column's bindCell.</summary>
        public void Rebuild()
        {
            rows.Clear();
            for (int index = 0; index < itemsSource.Count; index++)
            {
                rows.Add($"  {index}: " + string.Join(" | ", columns.Select(column =>
                {
                    // Each cell is a new Label; Unity builds cells with the column's makeCell,
                    // which this Column lacks.
                    var cell = new Label();
                    column.bindCell(cell, index);
                    return cell.text;
                })));
            }
        }

        internal override string Line() => string.Join(" | ", columns.Select(column => column.title)) + string.Concat(rows.Select(row => "\n" + row));
    }

    public class VisualTreeAsset : Object
    {
        private readonly XElement uxml;

        public VisualTreeAsset(string text) => uxml = XElement.Parse(text);

        public VisualElement Instantiate() => Build(uxml);

        private static VisualElement Build(XElement xml)
        {
            VisualElement element = xml.Name.LocalName switch
            {
                "Label" => new Label(),
                "Button" => new Button(),
                "MultiColumnListView" => new MultiColumnListView(),
                _ => new VisualElement()
            };
            element.name = (string)xml.Attribute("name");
            if (element is TextElement textElement) textElement.text = (string)xml.Attribute("text");
            foreach (XElement child in xml.Elements())
            {
                if (child.Name.LocalName == "Columns") ((MultiColumnListView)element).columns.AddRange(child.Elements().Select(column => new Column { title = (string)column.Attribute("title") }));
                else element.children.Add(Build(child));
            }
            return element;
        }
    }

    public class UIDocument : Component
    {
        private VisualElement root;

        public VisualTreeAsset visualTreeAsset { get; set; }
        public VisualElement rootVisualElement => root ??= visualTreeAsset?.Instantiate();
    }
}
