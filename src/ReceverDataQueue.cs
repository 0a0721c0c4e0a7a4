using System.Collections.Generic;

namespace TeachMidDll
{
    /// <summary>
    /// 接收到的数据队列
    /// 线程安全队列
    /// </summary>
    class ReceverDataQueue
    {

        /// <summary>
        /// Every access goes through lock(obj).
        /// </summary>
        private Queue<string> recQueue = new Queue<string>();

        private ReceverDataQueue()
        {

        }

        /// <summary>
        /// 锁操作
        /// </summary>
        private object obj = new object();


        public static readonly ReceverDataQueue Instance = new ReceverDataQueue();

        /// <summary>
        /// 入队
        /// </summary>
        /// <param name="item"></param>
        public void Add(string item)
        {
            lock (obj)
            {
                recQueue.Enqueue(item);
            }
        }
        /// <summary>
        /// 移除
        /// </summary>
        /// <returns></returns>
        public string Remove()
        {
            lock (obj)
            {
                // Returns null when the queue is empty; Run then waits for its next poll.
                if (recQueue.Count > 0)
                    return recQueue.Dequeue();
                else
                    return null;
            }
        }

    }
}
