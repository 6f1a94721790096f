using System;
using System.Runtime.InteropServices;

namespace PermissionsReporter.Utility;

/// <summary>
/// The POINT structure defines the x- and y- coordinates of a point.
/// </summary>
/// <remarks>https://learn.microsoft.com/en-us/dotnet/framework/interop/marshaling-data-with-platform-invoke </remarks>
[StructLayout(LayoutKind.Sequential)]
[Serializable]
public struct POINT
{
    /// <summary>
    /// Sequential int fields give the native two-int point layout used in interop.
    /// </summary>
    private int _x;
    private int _y;

    /// <summary>
    /// Initializes a point with the given coordinates.
    /// </summary>
    public POINT(int x, int y)
    {
        _x = x;
        _y = y;
    }

    public int GetX() { return _x; }
    public void SetX(int value) { _x = value; }
    public int GetY() { return _y; }
    public void SetY(int value) { _y = value; }

    /// <summary>
    /// Falls back to the base comparison for non-POINT objects, which then returns false.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is POINT)
        {
            POINT point = (POINT)obj;
            return point._x == this._x && point._y == this._y;
        }
        else
            return base.Equals(obj);
    }

    /// <summary>
    /// Combines the same fields Equals compares, so equal points hash alike.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(_x, _y);
    }

    /// <summary>
    /// Determines whether the specified <see cref="POINT" />
    /// are logically equal.
    /// </summary>
    /// <param name="a">The first value to compare.</param>
    /// <param name="b">The second value to compare.</param>
    /// <returns>
    /// <b>true</b> if <paramref name="a" /> and <paramref name="b" /> are logically equal;
    /// otherwise, <b>false</b>.
    /// </returns>
    public static bool operator ==(POINT a, POINT b)
    {
        return a._x == b._x
            && a._y == b._y;
    }

    /// <summary>
    /// Determines whether the specified <see cref="POINT" />
    /// are logically unequal.
    /// </summary>
    /// <param name="a">The first value to compare.</param>
    /// <param name="b">The second value to compare.</param>
    /// <returns>
    /// <b>true</b> if <paramref name="a" /> and <paramref name="b" /> are logically unequal;
    /// otherwise, <b>false</b>.
    /// </returns>
    public static bool operator !=(POINT a, POINT b)
        => !(a == b);
}


/// <summary>
/// Sequential left, top, right, bottom ints match the native rectangle layout; do not reorder the
/// fields.
/// </summary>
[StructLayout(LayoutKind.Sequential)]
[Serializable]
public struct RECT
{
    private int _left;
    private int _top;
    private int _right;
    private int _bottom;

    public RECT(int left, int top, int right, int bottom)
    {
        _left = left;
        _top = top;
        _right = right;
        _bottom = bottom;
    }

    /// <summary>
    /// All four edges must match; field order in the comparison does not matter.
    /// </summary>
    public override bool Equals(object? obj)
    {
        if (obj is RECT)
        {
            RECT objRect = (RECT)obj;
            return objRect._bottom == _bottom &&
                   objRect._left == _left &&
                   objRect._right == _right &&
                   objRect._top == _top;
        }
        else
            return base.Equals(obj);
    }

    /// <summary>
    /// Hash combines the same four fields Equals uses, keeping the equality/hash contract.
    /// </summary>
    public override int GetHashCode()
    {
        return HashCode.Combine(_bottom, _left, _right, _top);
    }
    /// <summary>
    /// Operator compares the same fields as Equals.
    /// </summary>
    public static bool operator ==(RECT a, RECT b)
    {
        return
            a._bottom == b._bottom
            && a._left == b._left
            && a._right == b._right
            && a._top == b._top;
    }
    public static bool operator !=(RECT a, RECT b)
        => !(a == b);

    public int GetLeft() { return _left; }
    public void SetLeft(int value) { _left = value; }
    public int GetTop() { return _top; }
    public void SetTop(int value) { _top = value; }
    public int GetRight() { return _right; }
    public void SetRight(int value) { _right = value; }
    public int GetBottom() { return _bottom; }
    public void SetBottom(int value) { _bottom = value; }
}
