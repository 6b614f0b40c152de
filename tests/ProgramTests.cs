/*
 * Tests the SetVersion program end to end by loading its assembly, calling its non-public static
 * Main through reflection, and capturing what it prints. Each test writes a source file under a
 * fresh GUID name in the temp folder, runs Main with that path and a version string, then checks
 * the printed text and the file's new contents.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace SetVersion.Tests
{
  // All tests stay in this one class so that xunit runs them one at a time: each swaps Console.Out.
  public class ProgramTests
  {
    // Runs the program's Main with the given arguments and returns what it printed.
    private static string Run(params string[] args)
    {
      // The flags match only a non-public static Main, so a public Main would make GetMethod
      // return null and the Invoke below fail.
      var main = Assembly.Load("SetVersion").GetType("SetVersion.Program")
        .GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
      var output = new StringWriter();
      // The original writer is kept so the finally block restores it even when Main throws.
      var console = Console.Out;
      Console.SetOut(output);
      // Main takes one string[] parameter, so args is wrapped as the single element of the
      // argument array.
      try { main.Invoke(null, new object[] { args }); }
      finally { Console.SetOut(console); }
      return output.ToString();
    }

    private static string WriteTemp(string extension, string text)
    {
      var path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
      File.WriteAllText(path, text);
      return path;
    }

    [Fact]
    public void PlainVersionRewritesCSharpAttributesOnly()
    {
      var path = WriteTemp(".cs",
        "[assembly: AssemblyTitle(\"Foo\")]\n" +
        "[assembly: AssemblyVersion(\"1.0.0.0\")]\n" +
        "[assembly: AssemblyFileVersion(\"1.0.0.0\")] // build\n" +
        "  [assembly: AssemblyVersion(\"1.0.0.0\")]\n" +
        "// [assembly: AssemblyFileVersion(\"1.0.0.0\")]\n");

      // Empty output means success. Only attributes starting at column zero change, and the
      // trailing "// build" comment is dropped.
      Assert.Equal("", Run(path, "2.0.0.0"));
      Assert.Equal(
        "[assembly: AssemblyTitle(\"Foo\")]\n" +
        "[assembly: AssemblyVersion(\"2.0.0.0\")]\n" +
        "[assembly: AssemblyFileVersion(\"2.0.0.0\")]\n" +
        "  [assembly: AssemblyVersion(\"1.0.0.0\")]\n" +
        "// [assembly: AssemblyFileVersion(\"1.0.0.0\")]\n", File.ReadAllText(path));
    }

    [Fact]
    public void PlainVersionRewritesVisualBasicAttributes()
    {
      var path = WriteTemp(".vb",
        "<Assembly: AssemblyTitle(\"Foo\")>\n" +
        "<Assembly: AssemblyVersion(\"1.0.0.0\")>\n" +
        "<Assembly: AssemblyFileVersion(\"1.0.0.0\")>\n");

      Assert.Equal("", Run(path, "2.0.0.0"));
      Assert.Equal(
        "<Assembly: AssemblyTitle(\"Foo\")>\n" +
        "<Assembly: AssemblyVersion(\"2.0.0.0\")>\n" +
        "<Assembly: AssemblyFileVersion(\"2.0.0.0\")>\n", File.ReadAllText(path));
    }

    [Fact]
    public void WildcardRaisesOnlyTheMarkedParts()
    {
      var path = WriteTemp(".cs",
        "[assembly: AssemblyVersion(\"1.2.3.4\")]\n" +
        "<Assembly: AssemblyFileVersion(\"1.2.9.4\")>\n");

      // Each "*" raises that part by one (3→4, 9→10) and the other parts keep their old values.
      // The angle-bracket line is rewritten even in a .cs file.
      Run(path, "0.0.*.0");
      Assert.Equal(
        "[assembly: AssemblyVersion(\"1.2.4.4\")]\n" +
        "<Assembly: AssemblyFileVersion(\"1.2.10.4\")>\n", File.ReadAllText(path));
    }

    [Fact]
    public void BadArgumentsPrintTheUsage()
    {
      var noArguments = Run();
      Assert.Contains("Invalid usage.", noArguments);
      Assert.Contains("Usage: SetVersion <AssemblyFilePath> <VersionNumber>", noArguments);

      // The path is built but never written, so it names a missing file.
      var missing = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".cs");
      var noFile = Run(missing, "1.0.0.0");
      Assert.Contains("File does not exist at specified location.", noFile);
      Assert.Contains("Usage: SetVersion <AssemblyFilePath> <VersionNumber>", noFile);
    }

    [Fact]
    public void VersionThatCannotBeRaisedLeavesTheFileAsItWas()
    {
      var text = "[assembly: AssemblyVersion(\"1.0.0\")]\r\n[assembly: AssemblyFileVersion(\"1.0.*\")]\r\n";
      var path = WriteTemp(".cs", text);

      // "1.0.*" has a part that cannot be raised. The message is printed and the text, CRLF
      // endings included, stays unchanged.
      Assert.StartsWith("Unable to set version.", Run(path, "*.*.*"));
      Assert.Equal(text, File.ReadAllText(path));
    }
  }
}
