/*
 * Creates time values: a default one, one from a double, one from another implementation, or the
 * special zero, unassigned, plus-infinity and minus-infinity values.
 */
namespace SmartMovie
{
    public interface IMTimeFactory
    {
        IMTimeImplementation Create();
        IMTimeImplementation Create(double time);
        IMTimeImplementation Create(IMTimeImplementation implementation);
        IMTimeImplementation CreateZero();
        IMTimeImplementation CreateUnassigned();
        IMTimeImplementation CreatePInfinity();
        IMTimeImplementation CreateMInfinity();
    }
}
