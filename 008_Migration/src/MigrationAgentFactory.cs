using System;
using Microsoft.Extensions.Logging;

namespace Migration
{
    public class MigrationAgentFactory : IValueConverter
    {
        private readonly ILoggerFactory _loggerFactory;
        private readonly IScheduledJob _session;

        public MigrationAgentFactory(ILoggerFactory logger, IScheduledJob session)
        {
            _loggerFactory = logger;
            _session = session;
        }

        /// <summary>
        /// Creates an agent for logging
        /// </summary>
        /// <param name="runbook">The runbook whose id is used as tenant id</param>
        /// <param name="target">The operation the agent logs for</param>
        /// <param name="taskIdentifier">Name of the task being run</param>
        /// <returns></returns>
        public ILoggingContext CreateAgent(Runbook runbook, DomainJoinTarget? target, string? taskIdentifier)
        {
            return new MigrationAgent2(_loggerFactory, _session, new Guid?(runbook.Id), target, taskIdentifier);
        }

        /// <summary>
        /// Create an agent for logging
        /// </summary>
        /// <param name="tenantId">The tenant id for the task</param>
        /// <param name="target">The operation the agent logs for</param>
        /// <param name="taskIdentifier">Name of the task being run</param>
        /// <returns></returns>
        public ILoggingContext CreateAgent(Guid? tenantId, DomainJoinTarget? target, string? taskIdentifier)
        {
            return new MigrationAgent2(_loggerFactory, _session, tenantId, target, taskIdentifier);
        }

    }
}
