using System;
using System.Collections.Generic;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class TokerTests
{
  private static List<string> Tokenize(string text)
  {
    string path = Path.GetTempFileName();
    File.WriteAllText(path, text);
    var tokens = new List<string>();
    using (var bridge = new Bridge())
    {
      Assert.True(bridge.fileToTokenize(path));
      for (string token = bridge.getTok(); token != ""; token = bridge.getTok())
      {
        tokens.Add(token);
      }
    }
    File.Delete(path);
    return tokens;
  }

  [Fact]
  public void MainPrintsTheTokensOfTokenizerHBesideTheWorkingFolder()
  {
    string root = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
    Directory.CreateDirectory(Path.Combine(root, "Tokenizer"));
    Directory.CreateDirectory(Path.Combine(root, "run"));
    File.WriteAllText(Path.Combine(root, "Tokenizer", "Tokenizer.h"),
      "// note\nint f(char c) { return c == '\"' ? 1 : 0; }\n/* block */ std::string s = \"a \\\"q\\\" b\";\n");
    string folder = Environment.CurrentDirectory;
    TextWriter console = Console.Out;
    var output = new StringWriter();
    try
    {
      Environment.CurrentDirectory = Path.Combine(root, "run");
      Console.SetOut(output);
      Assert.Equal(0, Module1.main(new string[0]));
    }
    finally
    {
      Console.SetOut(console);
      Environment.CurrentDirectory = folder;
      Directory.Delete(root, true);
    }
    string[] expected = { "// note", "int", "f", "(", "char", "c", ")", "{", "return", "c", "==", "'\"'", "?", "1", ":",
      "0", ";", "}", "/* block */", "std", "::", "string", "s", "=", "\"a \\\"q\\\" b\"", ";" };
    Assert.Equal("\n  " + string.Join("\n  ", expected), output.ToString());
  }

  [Theory]
  // Comments: a block comment keeps its closing, a line comment leaves its newline as a token.
  [InlineData("/* a * b */ // c d\nx", new[] { "/* a * b */", "// c d", "\n", "x" })]
  // Quotes: an escaped quote stays inside, an escaped backslash lets the quote close; single quotes too.
  [InlineData("\"a \\\"q\\\" b\" \"x\\\\\" 'y' '\"'", new[] { "\"a \\\"q\\\" b\"", "\"x\\\\\"", "'y'", "'\"'" })]
  // Single-character tokens stand alone, newlines are tokens, and tokens end where identifiers start or stop.
  [InlineData("f(a);\n{[b]}  x==-y", new[] { "f", "(", "a", ")", ";", "\n", "{", "[", "b", "]", "}", "x", "==-", "y" })]
  // End of file ends a token, a quote and a comment.
  [InlineData("abc", new[] { "abc" })]
  [InlineData("x \"open", new[] { "x", "\"open" })]
  [InlineData("x /* open", new[] { "x", "/* open" })]
  public void TokensFollowTheRules(string text, string[] expected)
  {
    Assert.Equal(expected, Tokenize(text));
  }

  [Fact]
  public void AMissingFileDoesNotOpenAndYieldsNoToken()
  {
    using (var bridge = new Bridge())
    {
      Assert.False(bridge.fileToTokenize(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName())));
      Assert.Equal("", bridge.getTok());
    }
  }
}
