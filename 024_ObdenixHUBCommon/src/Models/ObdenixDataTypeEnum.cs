/*
 * Three data kinds, String, Number and Boolean, implicitly numbered 0 to 2.
 */
namespace Obdenix.HUB.Common.Models;

public enum ObdenixDatatypeEnum
{
    String, Number, Boolean
}
