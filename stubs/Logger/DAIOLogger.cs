// Stand-in for the host program's DataIO.Logger library: a logger per class that hands each line on
// to log4net.
using System.Diagnostics;
using System.Runtime.CompilerServices;
using log4net;

namespace DataIO.Logger {
    public class DAIOLogger {
        private readonly ILog _log;

        public DAIOLogger(ILog log) {
            this._log = log;
            }

        public void Info(string message) {
            this._log.Info(message);
            }

        public void Info(string format, params object[] args) {
            this._log.InfoFormat(format, args);
            }
        }

    public static class DAIOLogManager {
        /// <summary>
        /// a logger named after the class whose code calls this
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static DAIOLogger GetCurrentClassLogger() {
            return new DAIOLogger(LogManager.GetLogger(new StackFrame(1).GetMethod().DeclaringType));
            }
        }
    }
