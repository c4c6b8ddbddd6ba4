namespace SmartMovie
{
    /** Information on reason for ActivationChanged event.  @see marker.MarkerContainer.ActivationChanged event */
    public enum ActivationChangeInfo
    {
        /** There was no information on the reason for the change. */
        None,

        /** Change was a result of keyboard navigation change. */
        KeyboardNavigation,

        /** Change was a result of direct mouse interaction. */
        Click
    }


}
