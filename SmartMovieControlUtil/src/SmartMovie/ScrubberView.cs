namespace SmartMovie
{
    /** ScrubberView Type.
     * Base 							- Frame Scrubber
	 * -----------------------------------------------
     * Simple							- 
     * OneSideThumb						- Range Scrubber (Standard View for Range Thumb)
     * TwoSideThumb						- 
     * OneSpecialSideThumb				- Frame Scrubber	
     */
    public enum ScrubberView
    {
        /// <summary>
        /// The order gives each value's integer. Append new views rather than reordering.
        /// </summary>
        Base,
        Simple,
        OneSideThumb,
        TwoSideThumb,
        OneSpecialSideThumb
    }
}
