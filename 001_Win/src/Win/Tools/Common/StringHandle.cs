namespace Tools
{
    /// <summary>
    /// Constants only; the class holds no state.
    /// </summary>
    public static class StringHandle
    {
        /// <summary>multipart 分隔符前缀.</summary>
        public const string Boundary = "---------------------------";
    }
}
