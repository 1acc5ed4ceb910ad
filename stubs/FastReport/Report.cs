// Stand-in for FastReport.Report (FastReport .NET report engine): loads a .frx template, takes the
// registered data and shows the report's texts with their [Source.Member] expressions filled in.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml.Linq;

namespace FastReport
{
    public class Report : IDisposable
    {
        private XDocument _template;
        private readonly Dictionary<string, IEnumerable> _data = new Dictionary<string, IEnumerable>();

        /// <summary>Loads a report template (.frx, XML).</summary>
        public void Load(Stream stream)
        {
            _template = XDocument.Load(stream);
        }

        /// <summary>Registers a data source under a name the template's expressions use.</summary>
        public void RegisterData(IEnumerable data, string name)
        {
            _data[name] = data;
        }

        /// <summary>The report as text: each text object of the template with its expressions filled in.</summary>
        public string Prepare()
        {
            if (_template == null)
            {
                throw new InvalidOperationException("No report template loaded");
            }

            var text = new StringBuilder();
            foreach (var attribute in _template.Descendants().Select(e => e.Attribute("Text")).Where(a => a != null))
            {
                text.AppendLine(Regex.Replace(attribute.Value, @"\[([^\[\]]+)\]", m => Evaluate(m.Groups[1].Value)));
            }
            return text.ToString();
        }

        /// <summary>Prepares the report and shows it in a preview window.</summary>
        public void Show()
        {
            var preview = new Form { Text = "Report", Width = 800, Height = 600 };
            preview.Controls.Add(new TextBox
            {
                Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Dock = DockStyle.Fill, Text = Prepare()
            });
            preview.ShowDialog();
        }

        private string Evaluate(string expression)
        {
            var path = expression.Split('.');
            IEnumerable source;
            if (!_data.TryGetValue(path[0], out source))
            {
                return "[" + expression + "]";
            }

            object value = source.Cast<object>().FirstOrDefault();
            foreach (var member in path.Skip(1))
            {
                if (value == null) break;
                var property = value.GetType().GetProperty(member);
                value = property == null ? null : property.GetValue(value, null);
            }
            return Convert.ToString(value);
        }

        public void Dispose()
        {
            _template = null;
            _data.Clear();
        }
    }
}
