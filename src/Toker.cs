// Toker's own members beside its helpers in Module1.cs: the constructor, attach, the advance,
// getTok and the destructor, and the vector and iterator helpers that those helpers call.
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;

internal partial class Module1
{
  internal static unsafe Toker* tokerConstruct(Toker* self)
  {
    std.allocator allocator;
    *(int*)self = 0;
    *(sbyte*)((nint)self + 5) = 0;
    *(sbyte*)((nint)self + 6) = 0;
    *(sbyte*)((nint)self + 7) = 0;
    // Each of these characters is a token of its own. A newline is one too, so callers see line ends.
    fixed (byte* singleCharTokens = Encoding.ASCII.GetBytes("(){}[];\n\0"))
    {
      // The token set is copied into the string at offset 8, so the temporary byte array can be
      // released once the fixed block ends.
      stringConstruct((std.basic_string*)((nint)self + 8), (sbyte*)singleCharTokens);
    }
    allocBaseConstruct((std._Container_base_aux_alloc_empty*)((nint)self + 40), &allocator);
    // The vector at offset 40 starts empty, with no element storage.
    vectorAllocate((std.vector*)((nint)self + 40), 0);
    // Single quotes open quotes too, so a char literal such as '"' is one token.
    *(byte*)((nint)self + 69) = 1;
    *(sbyte*)((nint)self + 70) = 0;
    *(sbyte*)((nint)self + 80) = 0;
    // The same pointer is returned, so Bridge can construct in place on the block from @new and
    // keep the result.
    return self;
  }

  [return: MarshalAs(UnmanagedType.U1)]
  internal static unsafe bool tokerAttach(Toker* self, std.basic_string* name)
  {
    // A stream that is already open is closed and freed first, so one Toker can be attached to
    // several files in turn.
    if (*(int*)self != 0)
    {
      fileDestruct((std.basic_ifstream*)*(int*)self);
      delete((void*)*(int*)self);
    }
    std.basic_ifstream* stream = (std.basic_ifstream*)@new((uint)sizeof(std.basic_ifstream));
    // Mode 1 opens for input, protection 64 shares the file with others, and flag 1 constructs the
    // virtual base.
    *(int*)self = (int)fileConstruct(stream, stringCStr(name), 1, 64, 1);
    // One advance fills the lookahead at offset 7, which lets the first tokerGetTok find a
    // character. Offsets 5 and 6 keep the zeros set by the constructor.
    tokerAdvance(self);
    // The stream state is checked after that first read, not right after opening.
    return iosGood((std.ios_base*)*(int*)self);
  }

  /// <summary>
  /// The three characters form a window that slides by one. With input "ab", attach leaves 'a' at
  /// offset 7; the next advance moves 'a' to offset 6 and reads 'b' into offset 7.
  /// </summary>
  internal static unsafe void tokerAdvance(Toker* self)
  {
    *(sbyte*)((nint)self + 5) = *(sbyte*)((nint)self + 6);
    *(sbyte*)((nint)self + 6) = *(sbyte*)((nint)self + 7);
    *(sbyte*)((nint)self + 7) = (sbyte)tokerGet(self);
  }

  /// <summary>
  /// Each call builds a new string in result, and the caller must destroy it (Bridge.getTok does).
  /// Offset 7 holds the next unread character and offset 6 the one just read, so the code appends
  /// from offset 7, advances, and then tests offset 6, which is the character it just appended.
  /// </summary>
  internal static unsafe std.basic_string* tokerGetTok(Toker* self, std.basic_string* result)
  {
    std.basic_string._Has_debug_it hasDebugIt;
    stringConstruct(result, *hasDebugItConstruct(&hasDebugIt, true));
    // Whitespace is skipped before the end-of-file test, so trailing blanks give an empty token
    // rather than a blank one.
    tokerSkipWhiteSpace(self);
    // At end of file the token stays empty.
    if (tokerIsFileEnd(self))
    {
      return result;
    }
    stringAppend(result, *(sbyte*)((nint)self + 7));
    tokerAdvance(self);
    if (tokerIsSingleCharToken(self, *(sbyte*)((nint)self + 6)))
    {
      return result;
    }
    // End of file also ends a comment or a quote.
    if (tokerIsBeginComment(self))
    {
      while (!tokerIsEndComment(self) && !tokerIsFileEnd(self))
      {
        stringAppend(result, *(sbyte*)((nint)self + 7));
        tokerAdvance(self);
      }
      // A block comment keeps its closing slash. A line comment leaves its newline to the next token.
      if (*(byte*)((nint)self + 70) == 0 && !tokerIsFileEnd(self))
      {
        stringAppend(result, *(sbyte*)((nint)self + 7));
        tokerAdvance(self);
      }
    }
    else if (tokerIsBeginQuote(self))
    {
      while (!tokerIsEndQuote(self) && !tokerIsFileEnd(self))
      {
        stringAppend(result, *(sbyte*)((nint)self + 7));
        tokerAdvance(self);
      }
      // The closing quote is appended only when the file has not ended, so "x \"open" ends as the
      // token "\"open".
      if (!tokerIsFileEnd(self))
      {
        stringAppend(result, *(sbyte*)((nint)self + 7));
        tokerAdvance(self);
      }
    }
    else
    {
      // Plain text grows until a token end. The tests show "x==-y" splitting into "x", "==-" and
      // "y".
      while (!tokerIsTokenEnd(self))
      {
        stringAppend(result, *(sbyte*)((nint)self + 7));
        tokerAdvance(self);
      }
    }
    return result;
  }

  /// <summary>
  /// The stream is released the same way as in tokerAttach, and then the vector and the string are
  /// released in the reverse order of their construction.
  /// </summary>
  internal static unsafe void tokerDestruct(Toker* self)
  {
    if (*(int*)self != 0)
    {
      fileDestruct((std.basic_ifstream*)*(int*)self);
      delete((void*)*(int*)self);
    }
    vectorTidy((std.vector*)((nint)self + 40));
    vectorValDestruct((std._Vector_val*)((nint)self + 40));
    stringDestruct((std.basic_string*)((nint)self + 8));
  }

  /// <summary>
  /// The word at offset 8 is the first element, so index counts bytes from there. It must be below
  /// the size.
  /// </summary>
  internal static unsafe sbyte* vectorAt(std.vector* self, uint index)
  {
    return (sbyte*)(*(int*)((nint)self + 8) + (int)index);
  }

  internal static unsafe sbyte* vectorBack(std.vector* self)
  {
    // The word at offset 12 points one past the last element, so the back is one byte before it.
    // This needs a non-empty vector.
    return (sbyte*)(*(int*)((nint)self + 12) - 1);
  }

  internal static unsafe void vectorPopBack(std.vector* self)
  {
    // On an empty vector nothing happens. Otherwise the last byte is destroyed and the end moves
    // back by one.
    if (!vectorEmpty(self))
    {
      vectorDestroy(self, vectorBack(self), (sbyte*)*(int*)((nint)self + 12));
      *(int*)((nint)self + 12) = *(int*)((nint)self + 12) - 1;
    }
  }

  internal static unsafe void iteratorBaseAdopt(std._Iterator_base* self, std._Iterator_base* _Right)
  {
    *(int*)self = *(int*)_Right;
  }

  internal static unsafe void iteratorBaseOrphan(std._Iterator_base* self)
  {
    *(int*)self = 0;
  }

  /// <summary>
  /// The owning container is stored at offset 0 and the element pointer at offset 8, the same word
  /// that constIteratorDereference and constIteratorAdd use.
  /// </summary>
  internal static unsafe std._Vector_const_iterator* constIteratorConstruct(std._Vector_const_iterator* self, sbyte* _Ptr, std._Container_base_secure* _Pvector)
  {
    ranitConstruct((std._Ranit*)self);
    *(int*)self = (int)_Pvector;
    *(int*)((nint)self + 8) = (int)_Ptr;
    return self;
  }

  internal static unsafe std._Vector_const_iterator* constIteratorConstruct(std._Vector_const_iterator* self, std._Vector_const_iterator* other)
  {
    ranitConstruct((std._Ranit*)self, (std._Ranit*)other);
    *(int*)((nint)self + 8) = *(int*)((nint)other + 8);
    return self;
  }

  internal static void vectorLengthError()
  {
    throw new SEHException("vector<T> too long");
  }

  internal static unsafe sbyte* constIteratorDereference(std._Vector_const_iterator* self)
  {
    return (sbyte*)*(int*)((nint)self + 8);
  }

  internal static unsafe std._Vector_const_iterator* constIteratorAdd(std._Vector_const_iterator* self, int _Off)
  {
    *(int*)((nint)self + 8) = *(int*)((nint)self + 8) + _Off;
    return self;
  }

  internal static unsafe void constIteratorCheckCompatible(std._Vector_const_iterator* self, std._Vector_const_iterator* _Right)
  {
    // The assertion runs only in debug builds. Both iterators must name the same non-null
    // container.
    Debug.Assert(*(int*)self != 0 && *(int*)self == *(int*)_Right, "vector iterators incompatible");
  }

  internal static unsafe void destroyRange(sbyte* _First, sbyte* _Last, std.allocator* _Al)
  {
    // Overload selection on the category from pointerCategory picks the destroy routine.
    destroyRange(_First, _Last, _Al, pointerCategory(&_First, &_Last));
  }

  internal static unsafe void uninitializedFill(sbyte* _First, uint _Count, sbyte* _Val, std.allocator* _Al)
  {
    std._Range_checked_iterator_tag checkedTag;
    uninitializedFill(_First, _Count, _Val, _Al, pointerCategory(&_First, &_First), checkedTag);
  }

  internal static unsafe sbyte* uninitializedMove(sbyte* _First, sbyte* _Last, sbyte* _Dest, std.allocator* _Al)
  {
    std._Range_checked_iterator_tag checkedTag;
    return uninitializedMove(_First, _Last, _Dest, _Al, moveCategory(&_Dest), checkedTag);
  }

  internal static unsafe void fillCount(sbyte* _First, uint _Count, sbyte* _Val)
  {
    std._Range_checked_iterator_tag checkedTag;
    fillCount(_First, _Count, _Val, checkedTag);
  }

  /// <summary>
  /// The copy goes byte by byte and returns one past the last byte written. Copying three bytes to
  /// D returns D+3, and an empty range returns _Dest unchanged.
  /// </summary>
  internal static unsafe sbyte* uninitializedCopy(sbyte* _First, sbyte* _Last, sbyte* _Dest, std.allocator* _Al)
  {
    while (_First != _Last)
    {
      *_Dest = *_First;
      _First++;
      _Dest++;
    }
    return _Dest;
  }
}
