/*
 * Checks that the logging configuration file shipped as TelreFen.dll.config sends both Debug and
 * Info lines to the path given in the LogFilePath global property. The test sets that property
 * before configuring, logs through a fresh repository, and shuts it down before reading the file
 * back.
 */
using System;
using System.IO;
using log4net;
using log4net.Config;
using log4net.Repository;
using Xunit;

namespace TelreFen.Tests
{
    public class LoggingTests
    {
        [Fact]
        public void AppConfigWritesEveryLevelToTheLogFilePath()
        {
            string logDir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            string logFileName = Path.Combine(logDir, "TelreFen.log");
            // As MainWindow.InitializeLogging does, with the configuration file that TelreFen ships.
            GlobalContext.Properties["LogFilePath"] = logFileName;
            // A uniquely named repository keeps this configuration apart from the default
            // repository and from other tests.
            ILoggerRepository repository = LogManager.CreateRepository(Guid.NewGuid().ToString());
            XmlConfigurator.Configure(repository, new FileInfo(Path.Combine(AppContext.BaseDirectory, "TelreFen.dll.config")));

            ILog log = LogManager.GetLogger(repository.Name, "TelreFen.MainWindow");
            log.Debug("Debug line.");
            log.Info("UI window loaded.");
            // Shutdown closes the appenders, so the lines are flushed and the file is released
            // before it is read and deleted.
            repository.Shutdown();

            string logText = File.ReadAllText(logFileName);
            // Deleting before asserting removes the temporary directory even when an assertion
            // fails.
            Directory.Delete(logDir, true);
            Assert.Contains("DEBUG TelreFen.MainWindow - Debug line.", logText);
            // The expected text assumes the level is padded to five characters, so INFO is
            // followed by two spaces.
            Assert.Contains("INFO  TelreFen.MainWindow - UI window loaded.", logText);
        }
    }
}
