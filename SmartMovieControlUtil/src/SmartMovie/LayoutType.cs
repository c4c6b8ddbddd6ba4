namespace SmartMovie
{
    /** Specific types of layout engines that might be attached to an items panel. */
    public enum LayoutType
    {
        /** Do not use a layout engine.  Use a conventional child layout scheme. */
        Default,

        /** Layout objects horizontally. */
        HorizontalStack,

        /** Layout objects vertically. */
        VerticalStack,

        /** Layout objects horizontally and vertically. */
        Wrap,

        /** Layout objects z-ordered on top of each other. */
        Pile,

        /** Create a pile of objects in a random manner. */
        RandomPile
    }


}
