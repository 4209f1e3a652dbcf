/*
 * Area kinds as distinct single-bit values, combinable with bitwise OR.
 */
namespace CS.Rescue.Lib
{
     public enum GameAreaType
     {
         ObjectBox = 1,
         Obstacle = 2,
         Trap = 4,
         SpecialZone = 8,
         SwampLand = 16,
         BlindArea = 32,
     };
}
