/*
 * log4net appender that renders each event with its layout and sends it to the Unity console by
 * severity. Error and above become errors, Warn becomes warnings, and everything else becomes
 * plain logs.
 */
using log4net.Core;
using log4net.Appender;
using log4net.Layout;
using UnityEngine;

class UnityAppender : AppenderSkeleton
{
    protected override void Append(LoggingEvent loggingEvent)
    {
        var txt = base.RenderLoggingEvent(loggingEvent);
        if (Level.Compare(loggingEvent.Level, Level.Error) >= 0)
        {
            UnityEngine.Debug.LogError(txt);
        }
        else if (Level.Compare(loggingEvent.Level, Level.Warn) >= 0)
        {
            UnityEngine.Debug.LogWarning(txt);
        }
        else
        {
            UnityEngine.Debug.Log(txt);
        }
    }
}
