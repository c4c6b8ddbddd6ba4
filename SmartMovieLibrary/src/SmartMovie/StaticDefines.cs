namespace SmartMovie
{
    public static class StaticDefines
    {
        /// <summary>
        /// Face groups made by hand are numbered from here, above the ids face detection gives.
        /// </summary>
        public const int MIN_ADDITION_FACE_GROUP_ID = 10000;
    }
}
