// Stand-in for Lamey.Tools.CommandLine, an outside command-line library that can't be had here: the
// [Switch] attribute that marks a settings property, and the parsing that fills such properties.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Lamey.Tools.CommandLine
{
    /// <summary>Marks a property as set by "-name" (or "/name"): a flag sets it to true, any other switch
    /// takes the next argument as its value.</summary>
    [AttributeUsage(AttributeTargets.Property, AllowMultiple = true)]
    public sealed class SwitchAttribute : Attribute
    {
        public SwitchAttribute(string name, bool isFlag = false)
        {
            Name = name;
            IsFlag = isFlag;
        }

        public string Name { get; private set; }
        public bool IsFlag { get; private set; }
    }

    public static class CommandLineParser
    {
        /// <summary>Sets the [Switch] properties of the settings object from a command line; an unknown
        /// switch, a missing value or one of the wrong type throws ArgumentException.</summary>
        public static void Parse(object settings, string commandLine)
        {
            var switches = settings.GetType().GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .SelectMany(property => property.GetCustomAttributes<SwitchAttribute>().Select(attribute => new { property, attribute }))
                .ToDictionary(entry => entry.attribute.Name, StringComparer.OrdinalIgnoreCase);
            var args = Split(commandLine);

            for (int i = 0; i < args.Count; i++)
            {
                var name = args[i].Length > 1 && (args[i][0] == '-' || args[i][0] == '/') ? args[i].Substring(1) : null;
                if (name == null || !switches.ContainsKey(name))
                {
                    throw new ArgumentException(String.Format("Unknown command-line argument '{0}'.", args[i]));
                }

                var entry = switches[name];
                object value = true;
                if (!entry.attribute.IsFlag)
                {
                    if (++i == args.Count)
                    {
                        throw new ArgumentException(String.Format("The switch '{0}' needs a value.", args[i - 1]));
                    }
                    try
                    {
                        value = TypeDescriptor.GetConverter(entry.property.PropertyType).ConvertFromInvariantString(args[i]);
                    }
                    catch (Exception e)
                    {
                        throw new ArgumentException(String.Format("'{0}' is not a valid value of the switch '{1}'.", args[i], args[i - 1]), e);
                    }
                }
                entry.property.SetValue(settings, value);
            }
        }

        /// <summary>Splits a command line at white space outside double quotes; \" is a literal quote.</summary>
        public static List<string> Split(string commandLine)
        {
            var args = new List<string>();
            var current = new StringBuilder();
            bool quoted = false, any = false;
            foreach (char c in (commandLine ?? "") + " ")
            {
                if (c == '"' && current.Length > 0 && current[current.Length - 1] == '\\')
                {
                    current[current.Length - 1] = '"';
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    any = true;
                }
                else if (Char.IsWhiteSpace(c) && !quoted)
                {
                    if (any || current.Length > 0) args.Add(current.ToString());
                    current.Clear();
                    any = false;
                }
                else
                {
                    current.Append(c);
                }
            }
            return args;
        }
    }
}
