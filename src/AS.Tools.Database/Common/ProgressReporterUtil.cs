using AS.Tools.Database.Share.Reporting;
using System;
using System.Collections.Generic;

namespace AS.Tools.Database.Common
{
    /// <summary>
    /// Every method accepts null reporting services. Log-line writes then go to the console, while
    /// header writes, trace writes and task calls do nothing.
    /// </summary>
    static class ProgressReporterUtil
    {
        /// <summary>
        /// Quick method for starting a log message
        /// </summary>
        public static IReportingServices WriteHeaderToLog(this IReportingServices reportingServices, string header)
        {
            if (reportingServices != null)
            {
                string translatedHeader = GetTranslation(reportingServices, header);

                // Writes a blank line, the header, then a row of '*' as long as the translated
                // header, e.g. "Tables" gives "******". The header is passed untranslated because
                // WriteLineToLog translates it.
                WriteLineToLog(WriteLineToLog(WriteLineToLog(reportingServices), header), new string('*', translatedHeader.Length));
            }

            return reportingServices;
        }

        /// <summary>
        /// Quick method for starting a log message
        /// </summary>
        public static IReportingServices WriteHeaderToLog(this IReportingServices reportingServices, string format, params object[] args)
        {
            if (reportingServices != null)
            {
                // Here the text is translated and formatted before WriteLineToLog, which passes it
                // through translation again. The underline length follows the formatted text.
                string scenario = String.Format(GetTranslation(reportingServices, format), args);

                WriteLineToLog(WriteLineToLog(WriteLineToLog(reportingServices), scenario), new string('*', scenario.Length));
            }

            return reportingServices;
        }

        /// <summary>
        /// Quick method for writing a new line in the log
        /// </summary>
        public static IReportingServices WriteLineToLog(this IReportingServices reportingServices)
        {
            return WriteLineToLog(reportingServices, String.Empty);
        }

        /// <summary>
        /// Quick method for writing a log message
        /// </summary>
        public static IReportingServices WriteLineToLog(this IReportingServices reportingServices, string message)
        {
            if (reportingServices != null)
            {
                reportingServices.Log(GetTranslation(reportingServices, message));
            }
            else
            {
                // Without reporting services the message is printed untranslated.
                Console.WriteLine(message);
            }

            return reportingServices;
        }

        /// <summary>
        /// Quick method for writing a log message
        /// </summary>
        public static IReportingServices WriteLineToLog(this IReportingServices reportingServices, string format, params object[] args)
        {
            // Translation happens before formatting, so a translated text must keep the same
            // {0}-style placeholders as the key.
            string log = String.Format(GetTranslation(reportingServices, format), args);

            if (reportingServices != null)
            {
                reportingServices.Log(log);
            }
            else
            {
                Console.WriteLine(log);
            }

            return reportingServices;
        }

        /// <summary>
        /// Quick method for writing a new line in the trace log
        /// </summary>
        public static IReportingServices WriteLineToTrace(this IReportingServices reportingServices)
        {
            return WriteLineToTrace(reportingServices, String.Empty);
        }

        /// <summary>
        /// Quick method for writing a trace message
        /// </summary>
        public static IReportingServices WriteLineToTrace(this IReportingServices reportingServices, string message)
        {
            // Trace messages are not translated. They are dropped, not printed, when reporting
            // services are null.
            if (reportingServices != null)
            {
                reportingServices.Trace(message);
            }

            return reportingServices;
        }

        /// <summary>
        /// Sets an alias for the given task.
        /// 
        /// Useful when passing inn a progress reporter that normally points to another id
        /// </summary>
        public static void SetTaskAlias(Guid taskId, Guid aliasId)
        {
            // The alias table is static, so an alias applies to every reporting services instance
            // in the process until removed. Setting it again replaces the earlier alias.
            m_taskAlias[taskId] = aliasId;
        }

        /// <summary>
        /// Clears the alias
        /// </summary>
        public static void RemoveTaskAlias(Guid taskId)
        {
            m_taskAlias.Remove(taskId);
        }

        /// <summary>
        /// Quickmethod for setting the name of a subtask. This method replaces previous name with new name and resets the counters
        /// </summary>
        public static IReportingScenario AddSubTask(this IReportingScenario scenario, Guid taskId, string taskName)
        {
            // Returns the scenario rather than the sub task so calls can chain on it. A null
            // scenario is passed through.
            IReportingTask subScenario = scenario?.CreateSubTaskReporter(taskId);
            if(subScenario != null)
            {
                subScenario.Name = taskName;
            }

            return scenario;
        }

        /// <summary>
        /// Quickmethod for setting the description of a sub task
        /// </summary>
        public static IReportingServices SetTaskDescription(this IReportingServices reportingServices, Guid taskId, string description)
        {
            IReportingTask reporter = GetReporter(reportingServices, taskId);
            if (reporter != null)
            {
                reporter.Description = GetTranslation(reportingServices, description);
            }

            return reportingServices;
        }

        /// <summary>
        /// Quickmethod for setting the description of a sub task
        /// </summary>
        public static IReportingServices SetTaskDescription(this IReportingServices reportingServices, Guid taskId, string format, params object[] args)
        {
            IReportingTask reporter = GetReporter(reportingServices, taskId);
            if (reporter != null)
            {
                reporter.Description = String.Format(GetTranslation(reportingServices, format), args);
            }

            return reportingServices;
        }

        /// <summary>
        /// Quickmethod for setting the maximum value for a sub task
        /// </summary>
        public static IReportingServices SetTaskMaximum(this IReportingServices reportingServices, Guid taskId, int maximum)
        {
            IReportingTask reporter = GetReporter(reportingServices, taskId);
            if (reporter != null)
            {
                reporter.Maximum = maximum;
            }

            return reportingServices;
        }

        /// <summary>
        /// Quickmethod for incrementing a sub task
        /// </summary>
        public static IReportingServices IncrementTaskProgress(this IReportingServices reportingServices, Guid taskId)
        {
            IReportingTask reporter = GetReporter(reportingServices, taskId);
            if (reporter != null)
            {
                reporter.IncrementProgress();
            }

            return reportingServices;
        }

        /// <summary>
        /// Quickmethod for incrementing a sub task
        /// </summary>
        public static IReportingServices IncrementTaskProgress(this IReportingServices reportingServices, Guid taskId, int steps)
        {
            IReportingTask reporter = GetReporter(reportingServices, taskId);
            if (reporter != null)
            {
                reporter.IncrementProgress(steps);
            }

            return reportingServices;
        }

        /// <summary>
        /// Quickmethod for initializing a sub task
        /// </summary>
        public static IReportingServices StartTask(this IReportingServices reportingServices, Guid taskId)
        {
            IReportingTask reporter = GetReporter(reportingServices, taskId);
            if (reporter != null)
            {
                // Starting a task resets its value to 0 before it is shown.
                reporter.Value = 0;
                reporter.Show();
            }
            
            return reportingServices;
        }

        /// <summary>
        /// Quickmethod for completing a sub task
        /// </summary>
        public static IReportingServices CompleteTask(this IReportingServices reportingServices, Guid taskId)
        {
            IReportingTask reporter = GetReporter(reportingServices, taskId);
            if (reporter != null)
            {
                reporter.Complete();
            }

            return reportingServices;
        }

        /// <summary>
        /// Gets a reporter from the reporting services
        /// </summary>
        private static IReportingTask GetReporter(IReportingServices services, Guid taskId)
        {
            if (services != null)
            {
                // Ids without an alias are used as given. An alias is resolved once and not
                // followed further.
                if (!m_taskAlias.TryGetValue(taskId, out Guid alias))
                {
                    alias = taskId;
                }

                return services.GetProgressReporter(alias);
            }

            return null;
        }

        private static readonly Dictionary<Guid, Guid> m_taskAlias = new Dictionary<Guid, Guid>();

        /// <summary>
        /// Gets the translation from the scenario
        /// </summary>
        public static string GetTranslation(this IReportingServices reportingServices, string text)
        {
            string translation = null;
            if(reportingServices != null)
            {
                translation = reportingServices.Translate(text);
            } 

            // Falls back to the original text when there is no translation, and to an empty string
            // for null text, so the result is never null.
            return translation ?? text ?? String.Empty;
        }
    }

}
