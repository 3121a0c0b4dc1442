// Stand-in for the 1.9-era CommandLine parser API (NuGet serves only 2.x, whose API differs):
// the attributes, Parser.Default.ParseArguments(args, options) and the generated help text.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using CommandLine.Text;

namespace CommandLine
{
    [AttributeUsage(AttributeTargets.Property)]
    public class OptionAttribute : Attribute
    {
        public OptionAttribute(string longName)
        {
            LongName = longName;
        }

        public OptionAttribute(char shortName, string longName) : this(longName)
        {
            ShortName = shortName;
        }

        public char? ShortName { get; }
        public string LongName { get; }
        public bool Required { get; set; }
        public object DefaultValue { get; set; }
        public string HelpText { get; set; }

        internal string Names => ShortName.HasValue ? $"-{ShortName}, --{LongName}" : $"--{LongName}";
    }

    [AttributeUsage(AttributeTargets.Method)]
    public class HelpOptionAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class ParserStateAttribute : Attribute
    {
    }

    public class ParsingError
    {
        public ParsingError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public interface IParserState
    {
        IList<ParsingError> Errors { get; }
    }

    public class ParserState : IParserState
    {
        public IList<ParsingError> Errors { get; } = new List<ParsingError>();
    }

    public class Parser
    {
        public static Parser Default { get; } = new Parser();

        internal static IEnumerable<(PropertyInfo Property, OptionAttribute Option)> Options(object options) =>
            options.GetType().GetProperties()
                .Select(p => (p, p.GetCustomAttribute<OptionAttribute>()))
                .Where(o => o.Item2 != null);

        /// <summary>Fills the options' properties; on an error or --help writes the [HelpOption]
        /// method's text to standard error and returns false.</summary>
        public bool ParseArguments(string[] args, object options)
        {
            var known = Options(options).ToList();
            var state = new ParserState();
            var seen = new HashSet<OptionAttribute>();
            bool help = false;
            foreach (var (property, option) in known.Where(o => o.Option.DefaultValue != null))
            {
                property.SetValue(options, option.DefaultValue);
            }
            for (int i = 0; i < args.Length; i++)
            {
                string arg = args[i], value = null;
                (PropertyInfo Property, OptionAttribute Option) match = default;
                if (arg == "--help")
                {
                    help = true;
                    continue;
                }
                if (arg.StartsWith("--"))
                {
                    var name = arg.Substring(2);
                    int eq = name.IndexOf('=');
                    if (eq >= 0)
                    {
                        value = name.Substring(eq + 1);
                        name = name.Substring(0, eq);
                    }
                    match = known.FirstOrDefault(o => o.Option.LongName == name);
                }
                else if (arg.StartsWith("-") && arg.Length > 1)
                {
                    match = known.FirstOrDefault(o => o.Option.ShortName == arg[1]);
                    value = arg.Length > 2 ? arg.Substring(2) : null;
                }
                if (match.Option == null)
                {
                    state.Errors.Add(new ParsingError($"Option '{arg}' is unknown."));
                    continue;
                }
                seen.Add(match.Option);
                var type = match.Property.PropertyType;
                if (type == typeof(bool))
                {
                    match.Property.SetValue(options, true);
                    continue;
                }
                if (value == null && i + 1 < args.Length)
                {
                    value = args[++i];
                }
                try
                {
                    match.Property.SetValue(options, type.IsEnum ? Enum.Parse(type, value, true) : Convert.ChangeType(value, type));
                }
                catch (Exception)
                {
                    state.Errors.Add(new ParsingError($"Option '{match.Option.Names}' has a bad value: '{value}'."));
                }
            }
            foreach (var missing in known.Where(o => o.Option.Required && !seen.Contains(o.Option)))
            {
                state.Errors.Add(new ParsingError($"Option '{missing.Option.Names}' is required."));
            }
            if (!help && state.Errors.Count == 0)
            {
                return true;
            }
            options.GetType().GetProperties().FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null)?.SetValue(options, help ? new ParserState() : state);
            var usage = options.GetType().GetMethods().FirstOrDefault(m => m.GetCustomAttribute<HelpOptionAttribute>() != null);
            if (usage != null)
            {
                Console.Error.WriteLine(usage.Invoke(options, null));
            }
            return false;
        }
    }
}

namespace CommandLine.Text
{
    public delegate void HandleParsingErrorsDelegate(HelpText current);

    public class HelpText
    {
        private readonly List<string> _lines = new List<string>();

        /// <summary>The program's name and version, the errors onError adds, then one line per
        /// option.</summary>
        public static HelpText AutoBuild(object options, HandleParsingErrorsDelegate onError)
        {
            var help = new HelpText();
            var program = (Assembly.GetEntryAssembly() ?? options.GetType().Assembly).GetName();
            help._lines.Add($"{program.Name} {program.Version}");
            help._lines.Add("");
            onError?.Invoke(help);
            foreach (var (_, option) in Parser.Options(options))
            {
                var text = (option.Required ? "Required. " : "") + option.HelpText + (option.DefaultValue != null ? $" (Default: {option.DefaultValue})" : "");
                help._lines.Add($"  {option.Names,-22} {text}");
            }
            help._lines.Add($"  {"--help",-22} Display this help screen.");
            return help;
        }

        public static void DefaultParsingErrorsHandler(object options, HelpText current)
        {
            var state = options.GetType().GetProperties()
                .FirstOrDefault(p => p.GetCustomAttribute<ParserStateAttribute>() != null)?.GetValue(options) as IParserState;
            if (state != null && state.Errors.Count > 0)
            {
                current._lines.Add("ERROR(S):");
                current._lines.AddRange(state.Errors.Select(e => "  " + e.Message));
                current._lines.Add("");
            }
        }

        public override string ToString() => string.Join(Environment.NewLine, _lines);

        public static implicit operator string(HelpText info) => info.ToString();
    }
}
