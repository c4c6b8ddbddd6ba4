namespace SmartMovie
{
    /** Different states a scrolled panel may be associated with. */
    public enum ScrollState
    {
        /** No scrolling or zooming state.  Don't expect messages. */
        None,

        /** The start of a new scroll action. */
        ScrollingStart,

        /** A continuing scroll change. */
        Scrolling,

        /** The end of the scroll action. */
        ScrollingEnd,

        /** The start of a new zoom action. */
        ZoomingStart,

        /** A continuing zoom change. */
        Zooming,

        /** The end of the zoom action. */
        ZoomingEnd
    }

}
