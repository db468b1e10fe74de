// Stand-in for libplctag.DataTypes: the mapper types name the PLC data type of a tag.
namespace libplctag.DataTypes
{
    public class BoolPlcMapper { }
    public class SintPlcMapper { }
    public class IntPlcMapper { }
    public class DintPlcMapper { }
    public class LintPlcMapper { }
    public class RealPlcMapper { }
    public class LrealPlcMapper { }
    public class StringPlcMapper { }
    public class TagInfoPlcMapper { }

    public class TagInfo
    {
        public ushort Type { get; set; }
        public string Name { get; set; }
        public uint[] Dimensions { get; set; }
    }
}
