/*
 * Sets up log4net so loggers write through UnityAppender into the Unity console. On Android and
 * iOS the root level is raised to Info, so Debug messages are dropped there. GameEngine.Initialize
 * calls this.
 */
using log4net.Repository.Hierarchy;
using log4net.Appender;
using log4net.Layout;
using log4net.Config;
using log4net;
using log4net.Core;

using UnityEngine;

class ConfigureAllLogging
{
    public static void Configure()
    {
        if (Application.platform == RuntimePlatform.Android || Application.platform == RuntimePlatform.IPhonePlayer)
        {
            Hierarchy hierarchy = (Hierarchy)log4net.LogManager.GetRepository();
            hierarchy.Root.Level = Level.Info;
        }

        var pattern = new PatternLayout { ConversionPattern = "%date %-5level %logger - %message%newline" };
        pattern.ActivateOptions();

        UnityAppender u = new UnityAppender() { Layout = new PatternLayout() };
        u.ActivateOptions();
        // BasicConfigurator attaches the appender to the root logger, so every logger from
        // LogManager reaches it.
        BasicConfigurator.Configure(u);
    }
}
