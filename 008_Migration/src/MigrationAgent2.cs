/*
 * Sends every log call both to an ILogger and, as a LogEntry, to the scheduled job's SetPayload.
 * Each entry carries the tenant id, target, task identifier and account name that this agent
 * holds. The With methods build a new agent from the same logger factory and job, with one or two
 * of those values changed, so a narrower context is derived and the original is left as it was.
 * SetScope fills the account name; until it runs, LogonName stays null.
 */
using System;
using System.Security.Principal;
using Microsoft.Extensions.Logging;

namespace Migration
{
    public class MigrationAgent2 : ILoggingContext
    {
        #region Attributes 

        private readonly ILoggerFactory _loggerFactory;
        private readonly IScheduledJob _session;
        private readonly Guid? _tenantId;
        private readonly DomainJoinTarget? _target;
        private readonly string? _taskIdentifier;
        private string _securityId;

        internal MigrationAgent2(ILoggerFactory logger, IScheduledJob session, Guid? tenantId, DomainJoinTarget? target, string? taskIdentifier)
        {
            // The logger name falls back in order: task identifier, then the target's display
            // name, then a fixed text. For example, a null identifier with a target set uses that
            // target's display name.
            string? loggerName = taskIdentifier ?? (target.HasValue ? EnumDisplay.ToDisplayName(target.Value) : null) ?? "Migration Agent";
            Logger = logger.CreateLogger(loggerName);
            _loggerFactory = logger;
            _session = session;
            _tenantId = tenantId;
            _target = target;
            _taskIdentifier = taskIdentifier;
        }

        /// <summary>
        /// This constructor leaves the logger factory, tenant, target and task at null, so entries
        /// made here carry no runbook id, phase or action.
        /// </summary>
        public MigrationAgent2(ILogger logger, IScheduledJob session)
        {
            Logger = logger;
            _session = session;
        }
        #endregion

        #region Properties
        public ILogger Logger
        {
            get;
            private set;
        }

        public IScheduledJob Session
        {
            get
            {
                return _session;
            }
        }


        public void LogError(Exception error, string message, params object[] arguments)
        {
            Logger.LogError(error, message, arguments);
            // Only error.Message is added to the payload text, after a CRLF line break; the
            // exception object itself goes only to the logger.
            _session.SetPayload(CreateMessage(RunbookLogSeverity.Error, string.Concat(FormatLogMessage(message, arguments), "\r\n", error.Message)));
        }

        public void LogError(string message, params object[] arguments)
        {
            Logger.LogError(message, arguments);
            _session.SetPayload(CreateMessage(RunbookLogSeverity.Error, FormatLogMessage(message, arguments)));
        }

        public void ReportInfo(string message, params object[] arguments)
        {
            Logger.LogInformation(message, arguments);
            _session.SetPayload(CreateMessage(RunbookLogSeverity.Information, FormatLogMessage(message, arguments)));
        }

        public void LogWarning(string message, params object[] arguments)
        {
            Logger.LogWarning(message, arguments);
            _session.SetPayload(CreateMessage(RunbookLogSeverity.Warning, FormatLogMessage(message, arguments)));
        }

        public void LogWarning(Exception error, string message, params object[] arguments)
        {
            Logger.LogWarning(error, message, arguments);
            _session.SetPayload(CreateMessage(RunbookLogSeverity.Warning, string.Concat(FormatLogMessage(message, arguments), "\r\n", error.Message)));
        }

        /// <summary>
        /// string.Format runs only when arguments are given, so a message with literal braces and
        /// no arguments passes through unchanged instead of throwing a FormatException.
        /// </summary>
        private string FormatLogMessage(string message, object[] arguments)
        {
            if (arguments.Length == 0)
            {
                return message;
            }
            else
            {
                return string.Format(message, arguments);
            }
        }

        public void SetScope(string SecurityId)
        {
            try
            {
                // A null SID, or one that fails to parse or translate, leaves the placeholder
                // label as the logon name.
                if (SecurityId == null)
                {
                    _securityId = LabelText.Label;
                    return;
                }

                SecurityIdentifier SID = new(SecurityId);
                _securityId = SID.Translate(typeof(NTAccount)).ToString();
            }
            catch (Exception)
            {
                _securityId = LabelText.Label;
            }
        }
        #endregion



        public ILoggingContext WithName(string taskIdentifier)
        {
            return new MigrationAgent2(_loggerFactory, _session, _tenantId, _target, taskIdentifier);
        }

        public ILoggingContext WithTenant(Runbook runbook)
        {
            // The runbook's Id replaces the tenant id, while the target and task identifier carry
            // over.
            return new MigrationAgent2(_loggerFactory, _session, new Guid?(runbook.Id), _target, _taskIdentifier);
        }

        public ILoggingContext WithNameAndKind(string taskIdentifier, DomainJoinTarget? target)
        {
            return new MigrationAgent2(_loggerFactory, _session, _tenantId, target, taskIdentifier);
        }


        private LogEntry CreateMessage(RunbookLogSeverity level, string message)
        {
            LogEntry msg = new LogEntry();
            msg.LogonName = _securityId;
            msg.Message = message;
            // The date is local time with its offset, taken when the entry is built rather than
            // when it is delivered.
            msg.MessageDate = DateTimeOffset.Now;
            msg.RunbookId = _tenantId;
            msg.Severity = level;
            msg.Phase = _target;
            msg.Action = _taskIdentifier;
            return msg;
        }
    }
}
