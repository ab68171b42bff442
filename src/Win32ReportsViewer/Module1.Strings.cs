/*
 * Works on raw 24-byte string records through pointer offsets. The first field holds either the
 * characters themselves or a heap pointer, and the capacity is kept at offset 20. bp holds 16-bit
 * characters and stays inline while the capacity is below 8. cy holds bytes, keeps its length at
 * offset 16 and stays inline while the capacity is below 16. Grow reallocates bp storage and then
 * the other methods copy, erase or append characters and set the length.
 */
using b;

using std;

using System;

internal partial class Module1
{
    internal static uint jj;
    internal static unsafe HINSTANCE__* jk;

    internal static unsafe ushort* Chars(bp* _Arg)
    {
        // A capacity of 8 or more means the first field is a heap pointer; below that, the
        // record's own bytes hold the characters.
        if (8U <= *(uint*) ((nint) _Arg + 20))
            return *(ushort**) _Arg;
        return (ushort*) _Arg;
    }

    internal static unsafe sbyte* Bytes(cy* _Arg)
    {
        if (16U <= *(uint*) ((nint) _Arg + 20))
            return *(sbyte**) _Arg;
        return (sbyte*) _Arg;
    }

    /// <summary>
    /// Ensures room for _Newsize characters and keeps the old contents and length; callers then
    /// write the characters and set the new length. The method returns true only when _Newsize is
    /// above zero.
    /// </summary>
    internal static unsafe bool Grow(bp* _Arg, uint _Newsize)
    {
        if (MaxSize(_Arg) < _Newsize)
            throw new ArgumentException("string too long");
        var res = *(uint*) ((nint) _Arg + 20);
        if (res < _Newsize)
        {
            // Rounds the request up to 8n-1 characters. When the old capacity is large, it grows
            // by half instead. For example, res 7 and size 18 give 18|7 = 23; 3 is not greater
            // than 7, so 23 is kept. For res 23 and size 30, 30|7 = 31, and 11 > 10, so the result
            // is 23+11 = 34.
            var newres = _Newsize | 7U;
            if (MaxSize(_Arg) < newres)
                newres = _Newsize;
            else if (res / 2 > newres / 3)
                newres = res <= MaxSize(_Arg) - res / 2 ? res + res / 2 : MaxSize(_Arg);
            bt al;
            var oldlen = GetLength(_Arg);
            var ptr = AllocateChars(&al, newres + 1);
            if (0U < oldlen)
                CopyChars(ptr, Chars(_Arg), oldlen);
            // The old buffer is released only if it was on the heap. One extra character is
            // allocated for the terminator.
            if (8U <= res)
                DeallocateChars(&al, *(ushort**) _Arg, res + 1);
            *(ushort**) _Arg = ptr;
            *(int*) ((nint) _Arg + 20) = (int) newres;
            SetLength(_Arg, oldlen);
        }
        else if (_Newsize == 0U)
            SetLength(_Arg, 0U);
        // A request for zero characters that needs no growth empties the string.
        return 0U < _Newsize;
    }

    /// <summary>
    /// Assigns _Count characters from _Ptr to e.
    /// </summary>
    internal static unsafe bp* pi(bp* e, ushort* _Ptr, uint _Count)
    {
        // When the source lies inside e's own buffer, Grow could free it before the copy, so the
        // call goes to the substring form with the offset. For example, Chars+1 and count 3 on
        // "Reader" give "ead".
        if (IsInside(e, _Ptr))
            return pi(e, e, (uint) (_Ptr - Chars(e)), _Count);
        if (Grow(e, _Count))
        {
            CopyChars(Chars(e), _Ptr, _Count);
            SetLength(e, _Count);
        }
        return e;
    }

    internal static unsafe bp* pi(bp* e, bp* _Right, uint _Roff, uint _Count)
    {
        var size = GetLength(_Right);
        if (size < _Roff)
            throw new ArgumentOutOfRangeException(nameof(_Roff), "invalid string position");
        // The count is clipped to the characters left after _Roff.
        var num = size - _Roff < _Count ? size - _Roff : _Count;
        if (e == _Right)
        {
            // For self-assignment, the tail after the kept part is erased first and then the head,
            // with no reallocation. For "Events of Reader 7", offset 10 and count 6, this gives
            // "Events of Reader" and then "Reader".
            px(e, _Roff + num, uint.MaxValue);
            px(e, 0U, _Roff);
        }
        else if (Grow(e, num))
        {
            CopyChars(Chars(e), Chars(_Right) + _Roff, num);
            SetLength(e, num);
        }
        return e;
    }

    internal static unsafe bp* ssasn(bp* e, ushort* pW)
    {
        // A null pointer empties the string: count uint.MaxValue is clipped to the whole length.
        if (pW == null)
            return px(e, 0U, uint.MaxValue);
        return AssignChars(e, pW);
    }

    internal static unsafe bp* ssasn(bp* e, bp* _Right)
    {
        return AssignString(e, _Right);
    }

    internal static unsafe bp* px(bp* e, uint _Off, uint _Count)
    {
        var size = GetLength(e);
        if (size < _Off)
            throw new ArgumentOutOfRangeException(nameof(_Off), "invalid string position");
        // The count is clipped to what lies after _Off. For example, "abcdef" with offset 1 and
        // count 2 moves "def" down to index 1, giving "adef".
        if (size - _Off < _Count)
            _Count = size - _Off;
        if (0U < _Count)
        {
            var chars = Chars(e);
            wmemmove(chars + _Off, chars + _Off + _Count, size - _Off - _Count);
            SetLength(e, size - _Count);
        }
        return e;
    }

    /// <summary>
    /// Appends _Count copies of _Ch after the current characters.
    /// </summary>
    internal static unsafe bp* qk(bp* e, uint _Count, ushort _Ch)
    {
        var size = GetLength(e);
        // Rejects any count that would bring the new length to uint.MaxValue or beyond.
        if (uint.MaxValue - size <= _Count)
            throw new ArgumentException("string too long");
        if (0U < _Count && Grow(e, size + _Count))
        {
            FillAt(e, size, _Count, _Ch);
            SetLength(e, size + _Count);
        }
        return e;
    }

    /// <summary>
    /// Allocates room for _Count 16-bit characters; the second argument is not read.
    /// </summary>
    internal static unsafe ushort* qe(uint _Count, int unused)
    {
        return (ushort*) @new(_Count * 2U);
    }

    /// <summary>
    /// Treats the bs record as a bp. It lengthens the string to nMinLen when it is shorter, never
    /// shortens it, and returns the character buffer.
    /// </summary>
    internal static unsafe ushort* pu(bs* e, int nMinLen)
    {
        if ((int) GetLength((bp*) e) < nMinLen)
            Resize((bp*) e, (uint) nMinLen);
        return Chars((bp*) e);
    }

    /// <summary>
    /// Assigns num = min(_Count, size - _Roff) bytes from _Right at _Roff to e, then sets e's
    /// length and writes a zero terminator.
    /// </summary>
    internal static unsafe cy* sm(cy* e, cy* _Right, uint _Roff, uint _Count)
    {
        var size = GetLength(_Right);
        if (size < _Roff)
            throw new ArgumentOutOfRangeException(nameof(_Roff), "invalid string position");
        var num = size - _Roff < _Count ? size - _Roff : _Count;
        if (MaxSize(e) < num)
            throw new ArgumentException("string too long");
        var res = *(uint*) ((nint) e + 20);
        // A new buffer is needed only for a different source that outgrows e's capacity. A
        // self-assignment never holds more than it already had.
        if (e != _Right && res < num)
        {
            // The capacity is rounded up to 16n-1: for example, 21 bytes give 31, and 32 bytes are
            // allocated with the terminator.
            var newres = num | 15U;
            var ptr = (sbyte*) @new(newres + 1);
            if (16U <= res)
            {
                ey al;
                DeallocateBytes(&al, *(sbyte**) e, res + 1);
            }
            *(sbyte**) e = ptr;
            *(int*) ((nint) e + 20) = (int) newres;
        }
        CopyBytes(Bytes(e), Bytes(_Right) + _Roff, num);
        *(int*) ((nint) e + 16) = (int) num;
        Bytes(e)[num] = 0;
        return e;
    }

    /// <summary>
    /// Copies only the first 4 bytes of the 8-byte iterator record.
    /// </summary>
    internal static unsafe void rk(_Iterator_base12* _Left, _Iterator_base12* _Right)
    {
        *(int*) _Left = *(int*) _Right;
    }
}
