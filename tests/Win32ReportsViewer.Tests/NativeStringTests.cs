/*
 * Tests the native string helpers on records kept on the stack. Each test builds an empty record,
 * fills it through Module1 and checks the text and length. It also checks whether the characters
 * sit inside the record or on the heap. Each test ends with Tidy to release the record.
 */
using System;
using System.Text;

using b;

using Xunit;

public unsafe class NativeStringTests
{
    /// <summary>
    /// Reads exactly GetLength characters, so the result does not depend on a terminator.
    /// </summary>
    private static string Text(bp* s) => new string((char*) Module1.Chars(s), 0, (int) Module1.GetLength(s));

    /// <summary>
    /// The string is inline when Chars returns the record's own address.
    /// </summary>
    private static bool IsInline(bp* s) => Module1.Chars(s) == (ushort*) s;

    /// <summary>
    /// "Reader" has 6 characters and fits in the 7-character inline space. "Events of Reader 7" has
    /// 18 and moves to the heap.
    /// </summary>
    [Fact]
    public void MarshalStringFillsANativeWideStringInlineOrOnTheHeap()
    {
        bp s;
        Module1.ConstructEmpty(&s);
        Module1.MarshalString("Reader", &s);
        Assert.Equal(6u, Module1.GetLength(&s));
        Assert.Equal("Reader", Text(&s));
        Assert.True(IsInline(&s));
        Module1.MarshalString("Events of Reader 7", &s);
        Assert.Equal(18u, Module1.GetLength(&s));
        Assert.Equal("Events of Reader 7", Text(&s));
        Assert.False(IsInline(&s));
        Module1.Tidy(&s);
    }

    /// <summary>
    /// Resize pads with the fill character and crosses from inline to heap at 12 characters. FillAt
    /// overwrites 4 characters from index 3. Shrinking to 3 writes a zero at index 3.
    /// </summary>
    [Fact]
    public void ResizeAndFillGrowAndShrinkAcrossTheInlineLimit()
    {
        bp s;
        Module1.ConstructEmpty(&s);
        Module1.Resize(&s, 5, 'a');
        Assert.Equal("aaaaa", Text(&s));
        Assert.True(IsInline(&s));
        Module1.Resize(&s, 12, 'b');
        Assert.Equal("aaaaabbbbbbb", Text(&s));
        Assert.False(IsInline(&s));
        Module1.FillAt(&s, 3, 4, 'c');
        Assert.Equal("aaaccccbbbbb", Text(&s));
        Module1.Resize(&s, 3);
        Assert.Equal("aaa", Text(&s));
        Assert.Equal(0, Module1.Chars(&s)[3]);
        Module1.Tidy(&s);
    }

    /// <summary>
    /// MoveAssign passes on the heap pointer itself, not a copy, and leaves the source empty and
    /// inline.
    /// </summary>
    [Fact]
    public void MoveAssignTakesTheHeapBufferAndLeavesTheSourceEmpty()
    {
        bp from, to;
        Module1.ConstructEmpty(&from);
        Module1.ConstructEmpty(&to);
        Module1.MarshalString("Events of Reader 7", &from);
        Module1.MarshalString("x", &to);
        var buffer = Module1.Chars(&from);
        Module1.MoveAssign(&to, &from);
        Assert.Equal("Events of Reader 7", Text(&to));
        Assert.True(buffer == Module1.Chars(&to));
        Assert.Equal("", Text(&from));
        Assert.True(IsInline(&from));
        Module1.Tidy(&to);
        Module1.Tidy(&from);
    }

    /// <summary>
    /// Covers both self-assignment paths in pi: the substring form and a pointer into the string's
    /// own buffer.
    /// </summary>
    [Fact]
    public void APartOfAStringAssignedToItself()
    {
        bp s;
        Module1.ConstructEmpty(&s);
        Module1.MarshalString("Events of Reader 7", &s);
        Module1.pi(&s, &s, 10, 6);
        Assert.Equal("Reader", Text(&s));
        Module1.pi(&s, Module1.Chars(&s) + 1, 3);
        Assert.Equal("ead", Text(&s));
        Module1.Tidy(&s);
    }

    /// <summary>
    /// Builds a heap byte string by hand: pointer at 0, capacity 21 at offset 20 and length 21 at
    /// offset 16. The 22 bytes copied include the terminator. Because 21 is at least 16, Bytes
    /// follows the pointer.
    /// </summary>
    [Fact]
    public void NarrowCopyConstructCopiesAHeapString()
    {
        cy from, to;
        var bytes = Encoding.ASCII.GetBytes("Token Reader device 7\0");
        *(sbyte**) &from = (sbyte*) Module1.@new((uint) bytes.Length);
        *(int*) ((nint) (&from) + 20) = bytes.Length - 1;
        *(int*) ((nint) (&from) + 16) = bytes.Length - 1;
        fixed (byte* source = bytes)
            Module1.CopyBytes(*(sbyte**) &from, (sbyte*) source, (uint) bytes.Length);
        Module1.CopyConstruct(&to, &from);
        Assert.Equal(21u, Module1.GetLength(&to));
        Assert.Equal("Token Reader device 7", new string(*(sbyte**) &to));
        Module1.Tidy(&to);
        Module1.Tidy(&from);
    }

    /// <summary>
    /// Offset 4 is past length 3, so both calls throw. LoadString with a null table returns false.
    /// All three must leave "abc" unchanged.
    /// </summary>
    [Fact]
    public void AnOffsetPastTheLengthOrAMissingStringTableLeavesTheStringAsItWas()
    {
        bp s, t;
        Module1.ConstructEmpty(&s);
        Module1.ConstructEmpty(&t);
        Module1.MarshalString("abc", &s);
        var ps = &s;
        var pt = &t;
        Assert.Throws<ArgumentOutOfRangeException>(() => Module1.px(ps, 4, 1));
        Assert.Throws<ArgumentOutOfRangeException>(() => Module1.pi(pt, ps, 4, 1));
        Assert.False(Module1.LoadString((bs*) ps, 1, null));
        Assert.Equal("abc", Text(&s));
        Module1.Tidy(&s);
    }
}
