// The managed wrapper over the native Toker: main (Module1.cs) hands it a file and takes its tokens.
using System;
using System.Text;

internal class Bridge : IDisposable
{
  private unsafe Toker* toker;

  public unsafe Bridge()
  {
    toker = Module1.tokerConstruct((Toker*)Module1.@new((uint)sizeof(Toker)));
  }

  // Returns whether the file opened.
  public unsafe bool fileToTokenize(string path)
  {
    std.basic_string name;
    fixed (byte* text = Encoding.Default.GetBytes(path + "\0"))
    {
      Module1.stringConstruct(&name, (sbyte*)text);
    }
    bool opened = Module1.tokerAttach(toker, &name);
    Module1.stringDestruct(&name);
    return opened;
  }

  // Returns the next token; an empty one at end of file.
  public unsafe string getTok()
  {
    std.basic_string token;
    Module1.tokerGetTok(toker, &token);
    string text = new string(Module1.stringCStr(&token));
    Module1.stringDestruct(&token);
    return text;
  }

  unsafe void IDisposable.Dispose()
  {
    Module1.tokerDestroy(toker, 1);
  }
}
