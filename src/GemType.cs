/*
 * Gem kinds numbered 0 to 6, with None at -1 and End at 8.
 */
namespace CS.Rescue.Lib
{
     public enum GemType
     {
         None = -1,
         Black = 0,
         Cyan = 1,
         Red = 2,
         SuperBlue = 3,
         SuperRed = 4,
         SuperPlusBlue = 5,
         SuperPlusRed = 6,
         End = 8,
     };
}
