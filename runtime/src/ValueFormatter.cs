/*
 * Renders runtime items as display text and loads resources by name. Describe and DescribeNested
 * dispatch on the item's runtime type, and the list and map formatters call DescribeNested for
 * each child, so nesting recurses to any depth. Strings inside collections are quoted, while a
 * top-level string is not.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows.Forms;
using System.Linq.Expressions;
using System.Resources;
using System.Drawing;
using Newtonsoft.Json;

namespace till.runtime
{
    /// <summary>
    ///     Usable static methods from the runtime for formatting values and loading resources.
    /// </summary>
    public class ValueFormatter
    {
        /// <summary>
        /// The result is at most 15 characters. A 20-character text keeps its first 13 characters
        /// plus '..', and null becomes 'NULL'.
        /// </summary>
        internal static string Truncate(string text) => text == null ? "NULL" :
            text.Length <= 15 ? text : text.Remove(13) + "..";

        internal static string Describe(Item item)
        {
            // Default items, and items that are not a scalar, list or map, describe as an empty
            // string.
            if (item.IsDefault) return "";
            {
                if (item is Scalar scalar) return FormatScalar(scalar, false);
                else if (item is GroupItem group) return FormatList(group);
                else if (item is MapValue map) return FormatMap(map);
                else return "";
            }
        }

        internal static string DescribeNested(Item item)
        {
            if (item is Scalar scalar) return FormatScalar(scalar);
            else if (item is GroupItem group) return FormatList(group);
            else if (item is MapValue map) return FormatMap(map);
            else return "";
        }

        internal static string FormatScalar(Scalar value, bool quote = true)
        {
            string text = ScalarFactory.ScalarToText(value);

            if (quote && ScalarFactory.IsStringScalar(value)) text = "'" + text + "'";

            return text;
        }

        internal static string FormatList(GroupItem list)
        {
            StringBuilder builder = new StringBuilder("[ ");
            List<Item> children = list.Children;

            int count = children.Count, position = 0;
            foreach (Item child in children)
            {
                builder.Append(DescribeNested(child));
                // A list of a and b renders as '[ a, b ]', and an empty list as '[ ]'.
                builder.Append((++position >= count) ? " " : ", ");
            }

            builder.Append("]");
            return builder.ToString();
        }

        internal static string FormatMap(MapValue map)
        {
            StringBuilder builder = new StringBuilder("{");
            // Each member goes on its own line as 'key: value', indented by two spaces, and a
            // final line holds '}'.
            builder.AppendLine();

            foreach (KeyValuePair<string, Item> member in map.Members)
            {
                builder.Append("  ");
                builder.Append(member.Key);
                builder.Append(": ");
                builder.AppendLine(DescribeNested(member.Value));
            }

            builder.Append("}");
            return builder.ToString();
        }

        internal static string FormatNamedMap(MapValue map)
        {
            StringBuilder builder = new StringBuilder();
            // Single-line form: a map m holding x=1 and y=2 renders as 'm: { x 1, y 2 }'. The name
            // prefix is omitted when the name has no text.
            builder.Append(StringHelper.HasText(map.Name) ? map.Name + ": " : "");

            builder.Append("{ ");
            int count = map.Members.Count, position = 0;
            foreach (KeyValuePair<string, Item> member in map.Members)
            {
                builder.Append(member.Key);
                builder.Append(" ");
                builder.Append(DescribeNested(member.Value));
                builder.Append((++position >= count) ? " " : ", ");
            }
            builder.Append("}");
            return builder.ToString();
        }

        /// <summary>
        ///   Returns the specified icon resource by it's string reference.
        /// </summary>
        public static Icon LoadIcon(string name) => ScriptHost.Resources.GetObject(name) as Icon;
        /// <summary>
        ///   Returns the specified image resource by it's string reference.
        /// </summary>
        public static Image LoadImage(string name)
        {
            object resource = ScriptHost.Resources.GetObject(name);
            // A resource stored as a stream is decoded into an Image; any other resource type
            // yields null.
            if (resource is Image img) return img;
            else if (resource is Stream stream) return Image.FromStream(stream);
            else return null;
        }

        /// <summary>
        /// LeadingSpace matches the whitespace before the first non-space character. TokenPattern
        /// matches either a run starting with '≡' or '!' up to a following newline, or a
        /// single-quoted span.
        /// </summary>
        internal static Regex LeadingSpace = new Regex("\\s*(?=\\S)"), TokenPattern = new Regex(@"((\≡|!).*(?=\n)|'[^']*')");
    }
}
