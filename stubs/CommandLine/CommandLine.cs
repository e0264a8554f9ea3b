// Replacement for the CommandLine parser's 1.x API (CommandLineParser 1.x), which no registry serves:
// only the members the three programs call, written from their callers.
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CommandLine
{
    public interface ICommandLineParser
    {
        bool ParseArguments(string[] args, object options);
    }

    public class CommandLineParserSettings
    {
        public CommandLineParserSettings(TextWriter helpWriter)
        {
            HelpWriter = helpWriter;
        }
        public TextWriter HelpWriter { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string shortName, string longName)
        {
            ShortName = shortName;
            LongName = longName;
        }
        public string ShortName { get; }
        public string LongName { get; }
        public string HelpText { get; set; } = "";
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : OptionAttribute
    {
        public HelpOptionAttribute(string shortName, string longName) : base(shortName, longName) { }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class ValueListAttribute : Attribute
    {
        public ValueListAttribute(Type concreteType)
        {
            ConcreteType = concreteType;
        }
        public Type ConcreteType { get; }
        public int MaximumElements { get; set; } = -1;
    }

    public class CommandLineParser : ICommandLineParser
    {
        readonly CommandLineParserSettings _settings;

        public CommandLineParser(CommandLineParserSettings settings)
        {
            _settings = settings;
        }

        public bool ParseArguments(string[] args, object options)
        {
            Type type = options.GetType();
            MethodInfo help = type.GetMethods().FirstOrDefault(m => m.IsDefined(typeof(HelpOptionAttribute)));
            FieldInfo listField = type.GetFields().FirstOrDefault(f => f.IsDefined(typeof(ValueListAttribute)));
            ValueListAttribute valueList = listField?.GetCustomAttribute<ValueListAttribute>();
            IList items = valueList == null ? null : (IList)Activator.CreateInstance(valueList.ConcreteType);

            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i];
                if (arg.Length < 2 || arg[0] != '-')
                {
                    if (items == null) return false;
                    items.Add(arg);
                    continue;
                }
                bool isLong = arg.StartsWith("--");
                string name = isLong ? arg.Substring(2) : arg.Substring(1, 1);
                string value = isLong ? null : (arg.Length > 2 ? arg.Substring(2) : null);
                if (isLong && name.Contains("="))
                {
                    value = name.Substring(name.IndexOf('=') + 1);
                    name = name.Substring(0, name.IndexOf('='));
                }
                Func<OptionAttribute, bool> named = o => o != null && (isLong ? o.LongName : o.ShortName) == name;

                if (help != null && named(help.GetCustomAttribute<HelpOptionAttribute>()))
                {
                    _settings.HelpWriter.Write(help.Invoke(options, null));
                    return false;
                }
                FieldInfo field = type.GetFields().FirstOrDefault(f => named(f.GetCustomAttribute<OptionAttribute>()));
                if (field == null) return false;
                if (field.FieldType == typeof(bool))
                {
                    if (value != null) return false;
                    field.SetValue(options, true);
                    continue;
                }
                if (value == null)
                {
                    if (++i >= args.Length) return false;
                    value = args[i];
                }
                // Only int and string fields take values here, and a field of another type is
                // handed the raw string, which SetValue rejects; the library instead converts a
                // value to the option field's type.
                if (field.FieldType == typeof(int))
                {
                    if (!int.TryParse(value, out int number)) return false;
                    field.SetValue(options, number);
                }
                else
                    field.SetValue(options, value);
            }
            if (items != null)
            {
                if (valueList.MaximumElements >= 0 && items.Count > valueList.MaximumElements) return false;
                listField.SetValue(options, items);
            }
            return true;
        }
    }
}

namespace CommandLine.Text
{
    public class HeadingInfo
    {
        readonly string _programName;
        readonly string _version;

        public HeadingInfo(string programName, string version)
        {
            _programName = programName;
            _version = version;
        }

        public override string ToString()
        {
            return _version == "" ? _programName : _programName + " " + _version;
        }

        public static implicit operator string(HeadingInfo info)
        {
            return info.ToString();
        }
    }

    public class HelpText
    {
        readonly StringBuilder _text = new StringBuilder();

        public HelpText(string heading)
        {
            _text.AppendLine(heading);
        }

        public bool AdditionalNewLineAfterOption { get; set; }

        public void AddPreOptionsLine(string line)
        {
            _text.AppendLine(line);
        }

        public void AddOptions(object options)
        {
            Type type = options.GetType();
            var attributes = type.GetFields().Select(f => f.GetCustomAttribute<OptionAttribute>())
                .Concat(type.GetMethods().Select(m => m.GetCustomAttribute<HelpOptionAttribute>()))
                .Where(o => o != null);
            _text.AppendLine();
            foreach (OptionAttribute o in attributes)
            {
                _text.AppendLine(("  -" + o.ShortName + ", --" + o.LongName).PadRight(20) + o.HelpText);
                if (AdditionalNewLineAfterOption) _text.AppendLine();
            }
        }

        public override string ToString()
        {
            return _text.ToString();
        }

        public static implicit operator string(HelpText help)
        {
            return help.ToString();
        }
    }
}
