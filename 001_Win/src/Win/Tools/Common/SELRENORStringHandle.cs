namespace Tools
{
    public static class SELRENORStringHandle
    {
        /// <summary>multipart 分隔符前缀.</summary>
        public const string Boundary = "---------------------------";
    }
}
