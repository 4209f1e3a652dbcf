/*
 * Simulation play states numbered 0 to 4, from Stop to TeleMode.
 */
namespace CS.Rescue.Lib
{
     public enum PlayState
     {
         Stop = 0,
         Playing = 1,
         Pause = 2,
         Wating = 3,
         TeleMode = 4,
     };
}
