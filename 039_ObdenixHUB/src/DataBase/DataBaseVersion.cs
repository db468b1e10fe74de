using System;
using System.Linq;

namespace Obdenix.HUB.DataBase;

/// <summary>
/// The version of the Hub database schema, as an update script's file name ("1.23.0.0") or the
/// Version table gives it; versions order number by number.
/// </summary>
public class DataBaseVersion : IComparable<DataBaseVersion>
{
    private readonly int[] _numbers;
    private readonly string _text;

    /// <summary>Throws <see cref="ArgumentException"/> for text that is no dotted version.</summary>
    public DataBaseVersion(string version)
    {
        _text = version?.Trim();
        var parts = _text?.Split('.');
        if (parts == null || parts.Length < 2 || parts.Any(p => !int.TryParse(p, out _)))
        {
            throw new ArgumentException($"'{version}' is no database version.", nameof(version));
        }

        _numbers = parts.Select(int.Parse).ToArray();
    }

    public DataBaseVersion(int major, int minor, int build, int revision) : this($"{major}.{minor}.{build}.{revision}")
    {
    }

    public bool SmallerThan(DataBaseVersion other) => CompareTo(other) < 0;

    public int CompareTo(DataBaseVersion other)
    {
        if (other == null)
        {
            return 1;
        }

        for (var i = 0; i < Math.Max(_numbers.Length, other._numbers.Length); i++)
        {
            var compared = (i < _numbers.Length ? _numbers[i] : 0).CompareTo(i < other._numbers.Length ? other._numbers[i] : 0);
            if (compared != 0)
            {
                return compared;
            }
        }

        return 0;
    }

    public override string ToString() => _text;
}
