// Stand-in for System.Windows.Forms.DataVisualization.Charting (Mono's assembly throws
// NotImplementedException as soon as a ChartArea or Series is added). The chart serializer: saves
// the chart's settings, chart areas, series with their points, legends, titles and annotations
// as XML or in a compact binary form, and loads them into another chart (which the project does
// to draw a restyled print copy).

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;

namespace System.Windows.Forms.DataVisualization.Charting
{
    public class ChartSerializer
    {
        private static readonly byte[] s_byteMagic = Encoding.ASCII.GetBytes("CHB1");
        private static readonly string[] s_strChartProperties =
        {
            "BackColor", "BackSecondaryColor", "BackGradientStyle", "BorderlineColor", "BorderlineWidth", "BorderlineDashStyle"
        };
        private static readonly Dictionary<Type, PropertyInfo[]> s_dictProperties = new Dictionary<Type, PropertyInfo[]>();
        private static readonly Dictionary<Type, object> s_dictDefaults = new Dictionary<Type, object>();

        private readonly Chart m_chart;

        internal ChartSerializer(Chart chart)
        {
            m_chart = chart;
        }

        public SerializationFormat Format { get; set; } = SerializationFormat.Xml;

        /// <summary>
        /// Default and All save everything that differs from the defaults; Data alone saves the
        /// element names and the points, Appearance alone the names and the settings.
        /// </summary>
        public SerializationContents Content { get; set; } = SerializationContents.Default;

        private sealed class Node
        {
            public Node(string name)
            {
                Name = name;
            }

            public string Name;
            public readonly Dictionary<string, string> Attrs = new Dictionary<string, string>();
            public readonly List<Node> Children = new List<Node>();
        }

        /// <summary>
        /// This stub has only the Stream forms of Save and Load. The library's serializer also has
        /// overloads that take a file name, an XmlWriter or XmlReader, or a TextWriter or
        /// TextReader.
        /// </summary>
        public void Save(Stream stream)
        {
            var root = Capture();
            if (Format == SerializationFormat.Binary)
            {
                stream.Write(s_byteMagic, 0, s_byteMagic.Length);
                var writer = new BinaryWriter(stream, Encoding.UTF8);
                WriteBinary(writer, root);
                writer.Flush();
            }
            else
            {
                var bytes = Encoding.UTF8.GetBytes(ToXml(root).ToString(SaveOptions.DisableFormatting));
                stream.Write(bytes, 0, bytes.Length);
            }
        }

        /// <summary>
        /// Replaces the chart's content with what the stream holds, read from its start. Either
        /// form is recognised, whatever Format says.
        /// </summary>
        public void Load(Stream stream)
        {
            if (stream.CanSeek)
            {
                stream.Seek(0, SeekOrigin.Begin);
            }
            var buffer = new MemoryStream();
            stream.CopyTo(buffer);
            var bytes = buffer.ToArray();
            Node root;
            if (bytes.Length >= s_byteMagic.Length && bytes.Take(s_byteMagic.Length).SequenceEqual(s_byteMagic))
            {
                root = ReadBinary(new BinaryReader(new MemoryStream(bytes, s_byteMagic.Length, bytes.Length - s_byteMagic.Length), Encoding.UTF8));
            }
            else
            {
                root = FromXml(XElement.Parse(Encoding.UTF8.GetString(bytes)));
            }
            Apply(root);
        }

        #region Capture and apply

        private bool WithAppearance => (Content & (SerializationContents.Default | SerializationContents.Appearance)) != 0;
        private bool WithData => (Content & (SerializationContents.Default | SerializationContents.Data)) != 0;

        private Node Capture()
        {
            var root = new Node("Chart");
            if (WithAppearance)
            {
                foreach (var name in s_strChartProperties)
                {
                    root.Attrs[name] = ToText(typeof(Chart).GetProperty(name).GetValue(m_chart));
                }
            }
            foreach (var area in m_chart.ChartAreas)
            {
                root.Children.Add(Write("ChartArea", area));
            }
            foreach (var series in m_chart.Series)
            {
                var node = Write("Series", series);
                foreach (var custom in series.m_dictCustom)
                {
                    var child = new Node("CustomProperty");
                    child.Attrs["Name"] = custom.Key;
                    child.Attrs["Value"] = custom.Value ?? string.Empty;
                    node.Children.Add(child);
                }
                if (WithData)
                {
                    foreach (var point in series.Points)
                    {
                        var child = Write("DataPoint", point);
                        child.Attrs["YValues"] = string.Join(";", point.YValues.Select(y => y.ToString("R", CultureInfo.InvariantCulture)));
                        node.Children.Add(child);
                    }
                }
                root.Children.Add(node);
            }
            foreach (var legend in m_chart.Legends)
            {
                root.Children.Add(Write("Legend", legend));
            }
            foreach (var title in m_chart.Titles)
            {
                root.Children.Add(Write("Title", title));
            }
            foreach (var annotation in m_chart.Annotations)
            {
                var node = Write("Annotation", annotation);
                node.Attrs["Type"] = OwnType(annotation.GetType()).Name;
                WriteAxisReference(node, "AxisX", annotation.AxisX);
                WriteAxisReference(node, "AxisY", annotation.AxisY);
                if (annotation.AnchorDataPoint?.m_parent is Series anchorSeries)
                {
                    node.Attrs["AnchorSeries"] = anchorSeries.Name;
                    node.Attrs["AnchorIndex"] = anchorSeries.Points.IndexOf(annotation.AnchorDataPoint).ToString(CultureInfo.InvariantCulture);
                }
                root.Children.Add(node);
            }
            return root;
        }

        private static void WriteAxisReference(Node node, string name, Axis axis)
        {
            if (axis?.Area != null)
            {
                node.Attrs[name + "Area"] = axis.Area.Name;
                node.Attrs[name + "Name"] = axis.m_axisName.ToString();
            }
        }

        /// <summary>
        /// An element's settings that differ from a new element's, and its sub-elements.
        /// Automatic axis limits and intervals stay automatic.
        /// </summary>
        private Node Write(string name, ChartElement element)
        {
            var node = new Node(name);
            var dflt = Default(element.GetType());
            foreach (var property in Properties(element.GetType()))
            {
                if (IsContent(property))
                {
                    node.Children.Add(Write(property.Name, (ChartElement)property.GetValue(element)));
                    continue;
                }
                if (!WithAppearance && property.Name != "Name")
                {
                    continue;
                }
                if (element is Axis axis && ((property.Name == "Minimum" && axis.IsAutoMinimum) ||
                                             (property.Name == "Maximum" && axis.IsAutoMaximum) ||
                                             (property.Name == "Interval" && axis.IsAutoInterval)))
                {
                    continue;
                }
                var value = property.GetValue(element);
                if (!Equals(value, property.GetValue(dflt)))
                {
                    node.Attrs[property.Name] = ToText(value);
                }
            }
            return node;
        }

        private void Apply(Node root)
        {
            // This stub always clears the chart's annotations, series, chart areas, legends and
            // titles before loading. The library's serializer resets the chart only while
            // IsResetWhenLoading is true, which is its default.
            m_chart.Annotations.Clear();
            m_chart.Series.Clear();
            m_chart.ChartAreas.Clear();
            m_chart.Legends.Clear();
            m_chart.Titles.Clear();
            foreach (var attr in root.Attrs)
            {
                if (s_strChartProperties.Contains(attr.Key))
                {
                    var property = typeof(Chart).GetProperty(attr.Key);
                    property.SetValue(m_chart, FromText(property.PropertyType, attr.Value));
                }
            }
            var listAnnotations = new List<(Annotation, Node)>();
            foreach (var node in root.Children)
            {
                switch (node.Name)
                {
                    case "ChartArea":
                        m_chart.ChartAreas.Add(Read(new ChartArea(), node));
                        break;
                    case "Series":
                        var series = Read(new Series(), node);
                        foreach (var child in node.Children)
                        {
                            if (child.Name == "CustomProperty")
                            {
                                series.m_dictCustom[child.Attrs["Name"]] = child.Attrs["Value"];
                            }
                            else if (child.Name == "DataPoint")
                            {
                                var point = Read(new DataPoint(0, null), child);
                                point.YValues = child.Attrs["YValues"].Split(';').Select(y => double.Parse(y, CultureInfo.InvariantCulture)).ToArray();
                                series.Points.Add(point);
                            }
                        }
                        m_chart.Series.Add(series);
                        break;
                    case "Legend":
                        m_chart.Legends.Add(Read(new Legend(), node));
                        break;
                    case "Title":
                        m_chart.Titles.Add(Read(new Title(), node));
                        break;
                    case "Annotation":
                        var type = typeof(Annotation).Assembly.GetType(typeof(Annotation).Namespace + "." + node.Attrs["Type"], true);
                        var annotation = Read((Annotation)Activator.CreateInstance(type), node);
                        m_chart.Annotations.Add(annotation);
                        listAnnotations.Add((annotation, node));
                        break;
                }
            }
            foreach (var (annotation, node) in listAnnotations)
            {
                annotation.AxisX = ReadAxisReference(node, "AxisX");
                annotation.AxisY = ReadAxisReference(node, "AxisY");
                if (node.Attrs.TryGetValue("AnchorSeries", out var strSeries) && m_chart.Series.FindByName(strSeries) is Series series)
                {
                    var index = int.Parse(node.Attrs["AnchorIndex"], CultureInfo.InvariantCulture);
                    annotation.AnchorDataPoint = index >= 0 && index < series.Points.Count ? series.Points[index] : null;
                }
            }
        }

        private Axis ReadAxisReference(Node node, string name)
        {
            if (!node.Attrs.TryGetValue(name + "Area", out var strArea) || !(m_chart.ChartAreas.FindByName(strArea) is ChartArea area))
            {
                return null;
            }
            var axisName = (AxisName)Enum.Parse(typeof(AxisName), node.Attrs[name + "Name"]);
            return axisName == AxisName.X ? area.AxisX : axisName == AxisName.Y ? area.AxisY : area.AxisY2;
        }

        private static T Read<T>(T element, Node node) where T : ChartElement
        {
            var properties = Properties(element.GetType());
            foreach (var attr in node.Attrs)
            {
                var property = properties.FirstOrDefault(p => p.Name == attr.Key && !IsContent(p));
                property?.SetValue(element, FromText(property.PropertyType, attr.Value));
            }
            foreach (var child in node.Children)
            {
                var property = properties.FirstOrDefault(p => p.Name == child.Name && IsContent(p));
                if (property != null)
                {
                    Read((ChartElement)property.GetValue(element), child);
                }
            }
            return element;
        }

        #endregion

        #region Properties and values

        private static Type OwnType(Type type)
        {
            while (type.Assembly != typeof(ChartElement).Assembly)
            {
                type = type.BaseType;
            }
            return type;
        }

        private static object Default(Type type)
        {
            type = OwnType(type);
            lock (s_dictDefaults)
            {
                if (!s_dictDefaults.TryGetValue(type, out var dflt))
                {
                    dflt = type == typeof(DataPoint) ? new DataPoint(0, new double[1]) : Activator.CreateInstance(type, true);
                    s_dictDefaults[type] = dflt;
                }
                return dflt;
            }
        }

        private static bool IsContent(PropertyInfo p)
        {
            return p.GetCustomAttribute<DesignerSerializationVisibilityAttribute>()?.Visibility == DesignerSerializationVisibility.Content;
        }

        private static bool IsSimple(Type t)
        {
            return t.IsEnum || t == typeof(string) || t == typeof(bool) || t == typeof(int) || t == typeof(float) ||
                   t == typeof(double) || t == typeof(Color) || t == typeof(Font);
        }

        /// <summary>
        /// The stand-in's own public properties of an element: sub-elements, and settings of
        /// simple types that can be set. References to other elements are left to the callers.
        /// </summary>
        private static PropertyInfo[] Properties(Type type)
        {
            lock (s_dictProperties)
            {
                if (!s_dictProperties.TryGetValue(type, out var properties))
                {
                    properties = type.GetProperties(BindingFlags.Public | BindingFlags.Instance)
                        .Where(p => p.DeclaringType.Assembly == typeof(ChartElement).Assembly && p.GetIndexParameters().Length == 0 &&
                                    (IsContent(p) || (p.GetSetMethod() != null && IsSimple(p.PropertyType) &&
                                                      p.GetCustomAttribute<DesignerSerializationVisibilityAttribute>()?.Visibility != DesignerSerializationVisibility.Hidden)))
                        .ToArray();
                    s_dictProperties[type] = properties;
                }
                return properties;
            }
        }

        private static string ToText(object value)
        {
            switch (value)
            {
                case null:
                    return string.Empty;
                case string s:
                    return s;
                case double d:
                    return d.ToString("R", CultureInfo.InvariantCulture);
                case float f:
                    return f.ToString("R", CultureInfo.InvariantCulture);
                case Font font:
                    return string.Join(";", font.FontFamily.Name, font.Size.ToString("R", CultureInfo.InvariantCulture), font.Style, font.Unit);
                default:
                    return TypeDescriptor.GetConverter(value.GetType()).ConvertToInvariantString(value);
            }
        }

        private static object FromText(Type type, string text)
        {
            if (type == typeof(string))
            {
                return text;
            }
            if (type == typeof(Font))
            {
                var parts = text.Split(';');
                return new Font(parts[0], float.Parse(parts[1], CultureInfo.InvariantCulture),
                                (FontStyle)Enum.Parse(typeof(FontStyle), parts[2]), (GraphicsUnit)Enum.Parse(typeof(GraphicsUnit), parts[3]));
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, text);
            }
            if (type == typeof(double) || type == typeof(float) || type == typeof(int) || type == typeof(bool))
            {
                return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            }
            return TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);
        }

        #endregion

        #region Forms

        private static XElement ToXml(Node node)
        {
            return new XElement(node.Name,
                                node.Attrs.Select(a => new XAttribute(a.Key, a.Value)),
                                node.Children.Select(ToXml));
        }

        private static Node FromXml(XElement element)
        {
            var node = new Node(element.Name.LocalName);
            foreach (var attr in element.Attributes())
            {
                node.Attrs[attr.Name.LocalName] = attr.Value;
            }
            node.Children.AddRange(element.Elements().Select(FromXml));
            return node;
        }

        private static void WriteBinary(BinaryWriter writer, Node node)
        {
            writer.Write(node.Name);
            writer.Write(node.Attrs.Count);
            foreach (var attr in node.Attrs)
            {
                writer.Write(attr.Key);
                writer.Write(attr.Value);
            }
            writer.Write(node.Children.Count);
            foreach (var child in node.Children)
            {
                WriteBinary(writer, child);
            }
        }

        private static Node ReadBinary(BinaryReader reader)
        {
            var node = new Node(reader.ReadString());
            for (var n = reader.ReadInt32(); n > 0; n--)
            {
                node.Attrs[reader.ReadString()] = reader.ReadString();
            }
            for (var n = reader.ReadInt32(); n > 0; n--)
            {
                node.Children.Add(ReadBinary(reader));
            }
            return node;
        }

        #endregion
    }
}
