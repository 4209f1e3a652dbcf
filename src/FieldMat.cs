/*
 * Numbered material codes for field cells, running 0 to 16 without gaps, from Wall through
 * terrain, gem, trap and team-colored areas.
 */
namespace CS.Rescue.Lib
{
     public enum FieldMat
     {
         Wall = 0,
         Obstacle = 1, 
         BlackGem = 2,
         RedGem = 3,
         TrapIn = 4,
         TrapOut = 5,
         SpecialZone = 6,
         UnloadingBay = 7,
         Base = 8,
         Road = 9,
         Blue = 10,
         LightBlue = 11,
         Red = 12,
         LightRed = 13,
         ObjectBox = 14,
         SwampLand = 15,
         WhiteFrame = 16,
     };
}
