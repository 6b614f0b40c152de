/*
 * Rewrites an assembly info file in place so that its AssemblyVersion and AssemblyFileVersion
 * attribute lines, in either VB or C# syntax, carry a version given on the command line. Main
 * checks the arguments, passes each line through GetVersionedLine, and writes the joined result
 * back over the same file. If the version argument contains "*", GetVersionNumberToUse increments
 * the starred segments of the version already in the line. Otherwise the argument replaces that
 * version outright.
 */
using System;
using System.IO;
using System.Text;

namespace SetVersion
{
  class Program
  {
    static void Main(string[] args)
    {
      string fileName, versionNumber;

      // Bad arguments end the run with exit code 1 before the file is read.
      if (!ArgumentsAreValid(args, out fileName, out versionNumber)) { Environment.ExitCode = 1; return; }

      try
      {
        var lines = File.ReadAllLines(fileName);
        var newFile = new StringBuilder();

        foreach (var line in lines)
        {
          newFile.AppendLine(GetVersionedLine(line, versionNumber));
        }

        // The write happens only after every line is processed, so an exception while parsing
        // leaves the file untouched. AppendLine also ends the last line with a newline.
        File.WriteAllText(fileName, newFile.ToString());
      } catch(Exception ex) {
        Console.WriteLine("Unable to set version.\n" + ex.Message);
        Environment.ExitCode = 1;
      }
    }

    private static bool ArgumentsAreValid(string[] args, out string fileName, out string versionNumber)
    {
      var usageMessage = @"

Usage: SetVersion <AssemblyFilePath> <VersionNumber>
The version number can also be a wildcard pattern, this will cause the wildcard value to be incremented by 1.
";
      usageMessage += "Examples:\n";
      usageMessage += @"SetVersion C:\Projects\Foo\Properties\AssemblyInfo.cs 1.0.0.0" + "\n";
      usageMessage += @"SetVersion C:\Projects\Foo\Properties\AssemblyInfo.cs 0.0.*.0" + "\n";

      bool valid = false;
      string message = "";
      fileName = "";
      versionNumber = "";

      if(args.Length < 2){
        message = "Invalid usage.";
      }
      else
      {
        fileName = args[0];
        versionNumber = args[1];

        if(!File.Exists(fileName)){
          message = "File does not exist at specified location.";
        }
        else{
          valid = true;
        }
      }

      if(!valid) { 
        Console.WriteLine("\n" + message + usageMessage); 
      }

      return valid;
    }

    private static string GetVersionedLine(string line, string versionNumber)
    {
      var newLine = line;

      // Matching is case-sensitive and needs the prefix at column zero, so indented lines pass
      // through unchanged. A matched line is rebuilt whole, which drops any trailing text.
      if(line.StartsWith("<Assembly: AssemblyVersion")) 
      { 
        newLine = String.Format("<Assembly: AssemblyVersion(\"{0}\")>", GetVersionNumberToUse(line, versionNumber));
      }
      else if(line.StartsWith("<Assembly: AssemblyFileVersion")) 
      {
        newLine = String.Format("<Assembly: AssemblyFileVersion(\"{0}\")>", GetVersionNumberToUse(line, versionNumber));
      }
      else if(line.StartsWith("[assembly: AssemblyVersion(")) 
      {
        newLine = String.Format("[assembly: AssemblyVersion(\"{0}\")]", GetVersionNumberToUse(line, versionNumber));
      }
      else if(line.StartsWith("[assembly: AssemblyFileVersion(")) 
      {
        newLine = String.Format("[assembly: AssemblyFileVersion(\"{0}\")]", GetVersionNumberToUse(line, versionNumber));
      }

      return newLine;
    }

    private static string GetVersionNumberToUse(string line, string versionNumber){
      if(!versionNumber.Contains("*")){ return versionNumber; }
      var startIndex = line.IndexOf("Version(", StringComparison.OrdinalIgnoreCase) + 9;  // +9 so we start at the actual value
      var endIndex = line.IndexOf("\"",startIndex+1);
      var oldVersionString = line.Substring(startIndex, endIndex-startIndex);

      var oldVersionSegments = oldVersionString.Split('.');
      var newVersionSegments = versionNumber.Split('.');

      for(int i = 0; i < newVersionSegments.Length && i < oldVersionSegments.Length; i++){
        if(newVersionSegments[i] == "*"){
          // A non-numeric old segment makes int.Parse throw, and Main catches this and reports the
          // failure.
          oldVersionSegments[i] = (int.Parse(oldVersionSegments[i]) + 1).ToString();
        }
      }

      return String.Join(".",oldVersionSegments);
    }

  }
}
