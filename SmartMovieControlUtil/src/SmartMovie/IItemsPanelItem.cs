namespace SmartMovie
{
    /**
     * Interface defined by children of a ItemsPanel.
     */
    public interface IItemsPanelItem
    {
        ///////////////////////////////////////////////
        // Properties

        /** Gets the selection state of this particular child. */
        bool IsSelected
        {
            // Read-only: a child reports its selection but the panel cannot set it here.
            get;
        }
    }
}
