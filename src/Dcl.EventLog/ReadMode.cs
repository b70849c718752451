/*
 * Read direction; the numeric values 0 and 1 are set explicitly.
 */
namespace DRAVEVIO.Robotics.Dcl
{
    internal enum ReadMode
    {
        Forward = 0,
        Backward = 1
    };
}
