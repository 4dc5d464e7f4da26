/*
 * Wraps one Thread with a cooperative run flag: Start sets the flag and launches the delegate,
 * Stop clears it, and Join clears it and waits for the thread to end. The thread body is expected
 * to poll IsRunning and return once it reads false. Abort is the forced path, and Join calls it
 * when the wait itself throws. Start first joins any previous thread, so a restart waits for the
 * old one.
 */
using System;
using System.Threading;

//功能：线程操作代码，用于线程的启动、停止和状态获取等操作。

namespace SystemCore
{
    //线程操作类：用于线程的启动、停止和状态获取等操作。
    public class CThread : IDisposable
    {
        //线程的名称。
        private string threadName = string.Empty;

        //线程的操作对象。
        private Thread thread = null;

        //线程的运行标记：由启动和停止操作修改，volatile关键字确保其他线程读取到最新值。
        private volatile bool threadRunning = false;

        //释放线程操作对象。
        public virtual void Dispose()
        {
            // Blocks until the thread body sees IsRunning false and returns.
            Join();
        }

        //获取线程的名称。
        public string Name
        {
            get { return threadName; }
        }

        //返回线程是否正在运行。
        public bool IsRunning
        {
            get { return threadRunning; }
        }

        //返回线程是否已经启动。
        public bool IsAlive
        {
            get { return thread != null && thread.IsAlive; }
        }

        //获取线程状态。
        public ThreadState ThreadState
        {
            get
            {
                if (thread != null)
                {
                    return thread.ThreadState;
                }
                else
                {
                    return ThreadState.Unstarted;
                }
            }
        }

        //获取线程启动后的唯一标识。
        public int ManagedThreadId
        {
            get
            {
                if (thread != null)
                {
                    return thread.ManagedThreadId;
                }
                else
                {
                    return -1;
                }
            }
        }

        //开始线程。
        private bool Start(ThreadStart onStart, ParameterizedThreadStart onParameterizedStart, object parameter, string name, bool isBackground, int maxStackSize)
        {
            // Any earlier thread is stopped and waited for before the fields are reused.
            Join();

            threadName = name == null ? string.Empty : name;

            // A negative size becomes 0, which lets Thread choose its default stack size.
            maxStackSize = Math.Max(0, maxStackSize);

            // Set before the thread starts, so the body reads true from its first poll of
            // IsRunning.
            threadRunning = true;

            try
            {
                if (onStart != null)
                {
                    thread = new Thread(onStart, maxStackSize);//无参数的线程。
                }
                else
                {
                    thread = new Thread(onParameterizedStart, maxStackSize);//有参数的线程。
                }

                thread.Name = threadName;//线程的名称。
                thread.IsBackground = isBackground;//线程的后台标记：不会影响程序的前台退出。

                if (onStart != null)
                {
                    thread.Start();//线程的无参数启动。

                    CLog.Info("Start thread {0}.", threadName);
                }
                else
                {
                    thread.Start(parameter);//线程的有参数启动。

                    CLog.Info("Start thread {0} by {1}.", threadName, parameter);
                }
            }
            catch (Exception e)
            {
                if (onStart != null)
                {
                    CLog.Error("Start thread {0} failed.", e, threadName);
                }
                else
                {
                    CLog.Error("Start thread {0} failed by {1}.", e, threadName, parameter);
                }

                // Join clears both the flag and the thread field, so a failed start returns false
                // below.
                Join();
            }

            return IsRunning;
        }

        //开始无参数线程。
        public bool Start(ThreadStart onStart, string name = "", bool isBackground = true, int maxStackSize = 0)
        {
            if (onStart == null)
            {
                CLog.Error("Invalid onStart for start thread {0}.", threadName);
                return false;
            }

            return Start(onStart, null, null, name, isBackground, maxStackSize);
        }

        //开始有参数线程。
        public bool Start(ParameterizedThreadStart onStart, object parameter, string name = "", bool isBackground = true, int maxStackSize = 0)
        {
            if (onStart == null)
            {
                CLog.Error("Invalid onStart for start thread {0} by parameter={1}.", threadName, parameter);
                return false;
            }
            return Start(null, onStart, parameter, name, isBackground, maxStackSize);
        }

        //停止线程（只有将线程自身的运行状态置为false才真正意义上的停止了线程）。
        public void Stop()
        {
            // Only clears the flag; the thread keeps running until its own code checks IsRunning.
            threadRunning = false;
        }

        //等待线程汇入，即自然结束。
        public void Join()
        {
            //指示线程结束运行。
            Stop();

            if (thread == null)
            {
                return;
            }

            try
            {
                if (thread.IsAlive)
                {
                    // Waits with no timeout, so a body that never polls IsRunning blocks the
                    // caller here.
                    thread.Join();

                    CLog.Info("Join thread {0}.", threadName);
                }
            }
            catch (Exception e)
            {
                CLog.Error("Join thread {0} failed.", e, threadName);

                //强行销毁线程。
                Abort();
            }

            // Dropped after a wait that succeeded or failed, and after Abort.
            thread = null;
        }

        //强行停止线程。
        public void Abort()
        {
            Stop();

            if (thread == null)
            {
                return;
            }

            try
            {
                if (thread.IsAlive)
                {
                    // Failures of Thread.Abort are logged, and the field is cleared afterwards
                    // anyway.
                    thread.Abort();

                    CLog.Info("Abort thread {0}.", threadName);
                }
            }
            catch (Exception e)
            {
                CLog.Error("Abort thread {0} failed.", e, threadName);
            }

            thread = null;
        }
    }
}
