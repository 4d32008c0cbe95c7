// Part of the stand-in for the Windows Installer managed wrapper (see Installer.cs).
using System;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;

namespace Microsoft.Deployment.WindowsInstaller
{
    /// <summary>
    /// A message's fields: field 0 is the template, fields 1 to FieldCount the data.
    /// </summary>
    public class Record
    {
        private readonly object[] _fields;

        public Record(params object[] fields)
        {
            _fields = fields;
        }

        public int FieldCount => _fields.Length - 1;

        /// <summary>
        /// A field past FieldCount reads as null.
        /// </summary>
        public object this[int field] => field < _fields.Length ? _fields[field] : null;

        /// <summary>
        /// A null field reads as 0.
        /// </summary>
        public int GetInteger(int field)
        {
            return Convert.ToInt32(this[field], CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// The template with each [n] replaced by field n; without a template, "1: v1 2: v2 ...".
        /// </summary>
        public override string ToString()
        {
            var template = this[0] as string;
            if (template == null)
            {
                return string.Join(" ", Enumerable.Range(1, FieldCount).Select(i => i + ": " + this[i]));
            }
            return Regex.Replace(template, @"\[(\d+)\]", m => Convert.ToString(this[int.Parse(m.Groups[1].Value)], CultureInfo.InvariantCulture));
        }
    }
}
