/*
 * Names EtherNet/IP data types by their numeric type codes, with the decimal value noted beside
 * most of them.
 */
namespace Obdenix.Runtime
{
    public enum EthernetIpDataType
    {
        Custom = 0x0000, 
        Bool = 0x00C1, //193
        Lint = 0x00C5, //197
        Dint = 0x00C4, //196
        Int = 0x00C3, //195
        Sint = 0x00C2, //194
        Lreal = 0x00cb,    //203
        Real = 0x00CA,     //202
        String2 = 0x0FCE,   //4046
        /// <summary>
        /// String is the String2 code 0x0FCE with the 0x8000 bit also set.
        /// </summary>
        String = 0x8FCE,    //36814
        UDT = 0x8934,
    }
}
