/*
 * Tests the converters' argument handling: the attribute parser on doc2pdf and shared options,
 * Transform.Util.handleOption on real files in a temp folder, the help text, and doc2pdf's
 * CleanInput. Parallel runs are turned off for the assembly, and the handleOption test resets the
 * static Util.logFile when it ends.
 */
using System.IO;
using CommandLine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ParserTests
{
    /// <summary>
    /// TextWriter.Null drops the parser's help and error text; only the returned success flag is
    /// checked.
    /// </summary>
    static bool Parse(object options, params string[] args)
    {
        return new CommandLineParser(new CommandLineParserSettings(TextWriter.Null)).ParseArguments(args, options);
    }

    [Fact]
    public void Doc2pdf_options_take_short_attached_and_switch_forms()
    {
        var opt = new doc2pdf.CommandLineOptions();
        // Covers a separate value, a value attached to its letter ("-t120"), a switch with no
        // value, and two leftover arguments that go to Items.
        Assert.True(Parse(opt, "-l", "x.log", "-t120", "-v", "-f", "pdf", "a.doc", "b.pdf"));
        Assert.Equal("x.log", opt.logFile);
        Assert.Equal(120, opt.timeout);
        Assert.True(opt.verbose);
        Assert.Equal("pdf", opt.format);
        Assert.Equal(new[] { "a.doc", "b.pdf" }, opt.Items);
    }

    [Fact]
    public void HandleOption_takes_long_forms_finds_the_source_and_keeps_the_timeout_at_least_15()
    {
        string dir = Files.NewFolder();
        string source = Path.Combine(dir, "a.ppt"), log = Path.Combine(dir, "run.log");
        // An empty file is enough to give the source path an existing file.
        File.WriteAllText(source, "");
        var ops = Transform.Util.handleOption(new[] { "--log=" + log, "--timeout", "120", source, "b.pdf" }, "heading", "ppt", "ppt2pdf");
        Assert.Equal(120, ops.timeout);
        Assert.True(File.Exists(log));
        Assert.Equal(source, ops.source);
        Assert.False(ops.isDirectory);
        Assert.Equal("b.pdf", ops.output);

        // A timeout of 5 is raised to 15, and a folder given alone also becomes the output.
        ops = Transform.Util.handleOption(new[] { "-t", "5", dir }, "heading", "ppt", "ppt2pdf");
        Assert.Equal(15, ops.timeout);
        Assert.True(ops.isDirectory);
        Assert.Equal(dir, ops.output);
        // Clears the static log path so later tests don't write to this run's log.
        Transform.Util.logFile = "";
    }

    [Fact]
    public void Help_writes_the_usage_with_every_option_and_stops()
    {
        var writer = new StringWriter();
        var ops = new Transform.CommandLineOptions { headingInfo = "  xls2pdf", toolName = "xls2pdf", formatExtension = "xls" };
        // --help makes parsing fail even after a valid -v.
        Assert.False(new CommandLineParser(new CommandLineParserSettings(writer)).ParseArguments(new[] { "-v", "--help" }, ops));
        Assert.True(ops.showHelp);
        Assert.StartsWith("  xls2pdf", writer.ToString());
        Assert.Contains("使用方式: xls2pdf -l C:\\xls2pdf.log", writer.ToString());
        foreach (string option in new[] { "-p, --printer", "-l, --log", "-t, --timeout", "-v, --verbose", "-f, --format", "-h, --help" })
            Assert.Contains(option, writer.ToString());
    }

    [Fact]
    public void CleanInput_removes_the_characters_outside_its_list()
    {
        // Only | and " go; the space, brackets and dot stay.
        Assert.Equal("a b[1].doc", doc2pdf.Util.CleanInput("a| b[1]\".doc"));
    }

    /// <summary>
    /// Two leftover files pass in the doc2pdf options test, so three fail.
    /// </summary>
    [Theory]
    [InlineData("-x")]
    [InlineData("-t")]
    [InlineData("-t", "abc")]
    [InlineData("-vx")]
    [InlineData("a", "b", "c")]
    public void An_unknown_option_a_missing_value_a_bad_number_or_too_many_files_fail(params string[] args)
    {
        Assert.False(Parse(new doc2pdf.CommandLineOptions(), args));
    }
}
