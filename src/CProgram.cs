/*
 * Detects another running copy of a program through a named system mutex. The constructor tries to
 * create and own the mutex under the given name, and HasOneInstance becomes true when that name
 * already exists. Dispose releases and closes the owned mutex, so the name stays taken until
 * Dispose runs or the process ends.
 */
using System;
using System.Threading;

namespace SystemCore
{
    /// <summary>
    /// 程式相關小幫手。
    /// </summary>
    public class CProgram : IDisposable
    {
        #region private, protected

        /// <summary>
        /// 具同步處理能力。
        /// </summary>
        private Mutex mutex = null;

        #endregion private, protected

        #region public

        /// <summary>
        /// 取得是否已有同名之執行個體存在。
        /// </summary>
        public bool HasOneInstance { get; private set; }

        /// <summary>
        /// 取得程式名稱。
        /// </summary>
        public string InstanceName { get; private set; } = string.Empty;

        #endregion public

        #region 建構

        /// <summary>
        /// 建構具有同步處理能力。
        /// </summary>
        /// <param name="instanceName">指定程式名稱。</param>
        public CProgram(string instanceName)
        {
            // An empty name leaves the mutex null and HasOneInstance false, so the caller sees no
            // other instance.
            if (string.IsNullOrEmpty(instanceName))
            {
                CLog.Error("Invalid instanceName for CProgram().");
                return;
            }
            InstanceName = instanceName;

            try
            {
                bool createNew = false;

                // Ownership goes to the calling thread only when createNew comes back true;
                // otherwise the handle is closed at once.
                mutex = new Mutex(true, InstanceName, out createNew);
                if (createNew)
                {
                    CLog.Info("Create {0} instance.", InstanceName);
                }
                else
                {
                    mutex.Close();
                    mutex = null;
                    HasOneInstance = true;
                    CLog.Notice("Exist {0} instance.", InstanceName);
                }
            }
            catch (Exception e)
            {
                CLog.Error("Creat {0} instance failed.", e, InstanceName);
            }
        }

        #endregion 建構

        #region IDisposable

        /// <summary>
        /// 釋放所有資源。
        /// </summary>
        public virtual void Dispose()
        {
            try
            {
                if (mutex != null)
                {
                    if (!HasOneInstance)
                    {
                        // ReleaseMutex must run on the thread that ran the constructor; on another
                        // thread it throws, and Close is skipped.
                        mutex.ReleaseMutex();
                    }
                    mutex.Close();
                    mutex = null;
                    CLog.Info("Dispose {0} instance.", this.InstanceName);
                }
            }
            catch (Exception e)
            {
                CLog.Error("Dispose {0} instance failed.", e, this.InstanceName);
            }
            // State is reset after the try, so a second Dispose finds mutex null and only clears
            // these values.
            InstanceName = string.Empty;
            HasOneInstance = false;
        }

        #endregion IDisposable
    }
}
