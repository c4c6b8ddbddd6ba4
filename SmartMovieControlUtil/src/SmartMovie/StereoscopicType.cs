/*
 * Stereoscopic layouts of Anaglyph, SBS, TAB, Field and MultiStream kinds, each paired with a
 * CrossEyed variant; None is 0.
 */
namespace SmartMovie
{
    public enum StereoscopicType
    {
        None,
        Anaglyph,
        Anaglyph_CrossEyed,
        SBS_100,
        SBS_100_CrossEyed,
        SBS_50,
        SBS_50_CrossEyed,
        TAB_100,
        TAB_100_CrossEyed,
        TAB_50,
        TAB_50_CrossEyed,
        Field_50,
        Field_50_CrossEyed,
        MultiStream,
        MultiStream_CrossEyed,
    }
}
