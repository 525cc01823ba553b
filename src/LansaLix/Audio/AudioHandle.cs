/*
 * Integer handle wrapper; a default instance holds 0, not INVALID_HANDLE (-1).
 */
namespace LansaLix.Audio
{
    public struct AudioHandle
    {
        public int Handle;
        public static int INVALID_HANDLE = -1;
    }
}
