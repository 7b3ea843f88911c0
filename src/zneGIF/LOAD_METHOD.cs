/*
 * Enumerates frame-loading methods, implicitly numbered zero through two.
 */
namespace zneGIF
{
    public enum LOAD_METHOD
    {
        NO_FRAME_AT_FIRST = 0,
        ONE_FRAME_AT_FIRST,
        ALL_FRAME_AT_FIRST,
    }
}
