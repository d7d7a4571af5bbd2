/*
 * Wraps a log4net logger for one type and routes each message by a one-letter level code, with an
 * optional tag prefix. Info, Debug and Error all pass through Log.
 */
using log4net;
using log4net.Config;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Diagnostics;

namespace PritaLia.Common
{
    /// <summary>
    /// 日志类
    /// </summary>
    public class LogUtil
    {
        private ILog _log4net;
        public readonly bool IsOpen = true;
        public LogUtil( Type type)
        {
            _log4net = LogManager.GetLogger(type);

            try
            {
                // Loads log4net.config from the application base directory on each construction;
                // any exception is swallowed so construction still succeeds.
                XmlConfigurator.Configure(new System.IO.FileInfo(AppDomain.CurrentDomain.SetupInformation.ApplicationBase + "log4net.config"));
            }
            catch (Exception)
            {
                
            }
        }
        public void Info(string tag,string msg)
        {
            Log("i",tag, msg);
        }
        public void Debug( string tag,string msg)
        {
            Log("d", tag, msg);
        }
        public void Error(string tag, string msg)
        {
            Log("e", tag, msg);
        }
        public void Log(string type, string tag, string msg)
        {
            if (_log4net == null)
            {
                return;
            }
            if (!IsOpen)
            {
                return;
            }
            // Tag "Net" and message "up" give "Net => up"; a null or empty tag logs the message
            // alone.
            string logContext = (!string.IsNullOrEmpty(tag) ? (tag + " => ") : "") + msg;
            // Only "e" and "d" are matched; any other code goes to Info.
            if (type.Equals("e"))
            {
                _log4net.Error(logContext);
            }else if (type.Equals("d"))
            {
                _log4net.Debug(logContext);
            }
            else
            {
                _log4net.Info(logContext);
            }
        }
    }
}
