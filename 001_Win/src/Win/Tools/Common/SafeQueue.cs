using System.Collections.Concurrent;

namespace Tools
{
    /// <summary>  
    /// 线程安全队列
    /// </summary>  
    public class SafeQueue<T> : ConcurrentQueue<T>
    {
    }
}
