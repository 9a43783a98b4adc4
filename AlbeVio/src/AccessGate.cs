namespace AlbeVio
{
    /// <summary>
    /// Stand-in for the accessor of this library's encoded string table, which is not part of
    /// this source. It decodes nothing: each call returns a marker naming the id, such as
    /// "hidden:122", so the code that asks for a hidden string runs and fails as it handles
    /// failure.
    /// </summary>
    public static class AccessGate
    {
        public static class Strings
        {
            public static string lELFS242Y(int id)
            {
                return "hidden:" + id;
            }
        }
    }
}
