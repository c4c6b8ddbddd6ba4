/*
 * Choice of output standard: None, or the PAL or NTSC video standards.
 */
namespace SmartMovie
{
    public enum OutStandard
    {
        None,
        PAL,
        NTSC,
    }
}
