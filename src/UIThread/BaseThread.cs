using System.Threading;

namespace Web3Tool.UIThread
{
    /// <summary>
    /// 线程基类: start() 在新线程 thread 上执行 run(), 子类在 run() 中按 isRun 循环
    /// </summary>
    public class BaseThread
    {
        /// <summary>
        /// 是否运行中, 置为 false 时子类的循环结束
        /// </summary>
        public bool isRun;
        /// <summary>
        /// 执行 run() 的线程
        /// </summary>
        public Thread thread;
        /// <summary>
        /// 循环间隔(毫秒)
        /// </summary>
        protected int sleepInteral = 1000;

        public BaseThread()
        {
        }

        /// <summary>
        /// 线程执行体, 由子类实现; 基类没有工作, 直接结束
        /// </summary>
        public virtual void run()
        {
            // A subclass that does not override run ends at once, and isRun reads false
            // afterwards.
            isRun = false;
        }

        /// <summary>
        /// 启动线程
        /// </summary>
        public void start()
        {
            // isRun is set before the thread starts, so the subclass loop sees true on its first
            // check.
            isRun = true;
            thread = new Thread(run);
            // A background thread does not keep the process alive when the app exits.
            thread.IsBackground = true;
            thread.Start();
        }
    }
}
