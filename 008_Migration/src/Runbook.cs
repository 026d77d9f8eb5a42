using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Migration
{
    public class Runbook
    {
        /// <summary>
        /// The name of the runbook. This will be shown to the user.
        /// </summary>
        [DataName("Name")]
        public string Name { get; set; }

        /// <summary>
        /// Do not allow this runbook to start executing before this time.
        /// </summary>
        public DateTime DoNotStartBefore { get; set; } = DateTime.MinValue;

        /// <summary>
        /// Force make available to all users from a specific date. If null, only make available once the runbook has run at least once.
        /// </summary>
        public DateTime? AvailableFromTime { get; set; } = null;

        /// <summary>
        /// When true, the execution time has already been adjusted to the devices timezone.
        /// </summary>
        public bool IsLocalTime { get; set; } = false;

        /// <summary>
        /// Run these runbooks before this one, but only once. Specified by name allowing for the same runbook to be run multiple times
        /// </summary>
        public List<string> PrerequisiteRunbooks { get; set; }
        
        /// <summary>
        /// Run these runbooks before this one, but only once. Specified by id
        /// </summary>
        public List<Guid> PrerequisiteRunbookIds { get; set; }    
        
        /// <summary>
        /// The message to show when the runbook is about to run (can be customized)
        /// </summary>
        public string AvailableFromNotificationText { get; set; }

        /// <summary>
        /// The status of the runbook
        /// </summary>
        public RunbookStatus Status { get; set; } = RunbookStatus.NotStarted;
        
        /// <summary>
        /// If true, do not notify the user that a runbook is about to run
        /// </summary>
        public bool IsSilent { get; set; } = false;

        /// <summary>
        /// If true, PowerSync wll attempt to notify all logged in users that the runbook is about to be executed
        /// </summary>
        public bool ShowNotificationToAllUsers { get; set; } = false;

        /// <summary>
        /// If false, will not run on Windows Server OSes 
        /// </summary>
        public bool AllowOnServerOS { get; set; } = false;
        
        /// <summary>
        /// Id of the runbook. Useful for scheduled runbooks or when duplicating runbooks
        /// </summary>
        public Guid Id { get; set; }
        
        /// <summary>
        /// When true, a restart will be performed after this runbook has executed
        /// </summary>
        public bool IsRestartRequired { get; set; } = false;

        /// <summary>
        /// When the runbook expects a user to have started it early. Indicates their preference for the runbook to be completed
        /// So if the end user decided to run they may do so at any time. If unspecified then timing is controlled by the 
        /// DoNotStartBefore and AvailableFromTime parameters only.
        /// </summary> 
        public bool UserStartedEarly { get; set; } = false;

        /// <summary>
        /// When true, the runbook runs for users who are not administrators: their profiles are kept, not translated.
        /// </summary>
        public bool NonAdmin { get; set; } = false;

        /// <summary>
        /// True once the permissions phase changed the account of at least one Windows service.
        /// </summary>
        public bool ServicePermissionsUpdated { get; set; } = false;
        
        /// <summary>
        /// If specified then the migration is expected to run on the specified domain, which is
        /// in an AD forest connected by a trust.
        /// </summary>
        [DataName("TargetDomain")]
        public string? TargetDomain { get; set; }

        /// <summary>
        /// Shortname, i.e. netbios name of the target domain.
        /// </summary>
        public string? TargetShortDomainName { get; set; }
        
        /// <summary>
        /// If specified then the target tenant directoryId for Entra
        /// </summary>
        public string? TargetEntraTenantId { get; set; }

        /// <summary>
        /// Simple storage for saving simple data. Available to all phases.
        /// Note: The variables here lose their strong type.
        /// </summary>
        public Dictionary<string, object> SavedSettings { get; set; } = new();

        /// <summary>
        /// The steps of the runbook. Ordered
        /// </summary>
        public List<IRunbookPhase> Phases { get; set; } = new();
        
        /// <summary>
        /// User experience settings
        /// </summary>
        public UserExperienceSettings UserExperience { get; set; }

        /// <summary>
        /// The start date, derived from DoNotStartBefore and IsLocalTime.
        /// </summary>
        [JsonIgnore]
        [DataName("StartDate")]
        public DateTimeOffset StartDate { get => ComputeStartDate(); }

        /// <summary>
        /// A delegate. Is run when the manifest is saved
        /// </summary>
        [JsonIgnore]
        public EventHandler OnSave { get; set; }

        public void NotifySaved()
        {
            if (ApplicationLifecycle.IsStopping)
            {
                return;
            }
            
            OnSave?.Invoke(this, EventArgs.Empty);
        }
        
        /// <summary>
        /// Get a phase of a given type if it exists
        /// </summary>
        public Phase GetPhase<Phase>() where Phase : IRunbookPhase
        {
            return Phases.OfType<Phase>().FirstOrDefault();
        }
        
        /// <summary>
        /// Returns true if all phases are completed, false otherwise
        /// </summary>
        public bool AreAllPhasesCompleted()
        {
            return Phases.All(phase => phase.PhaseStatus == RunbookStatus.Complete);
        }

        /// <summary>
        /// Convert DoNotStartBefore to a DateTimeOffset
        /// </summary>
        public DateTimeOffset ComputeStartDate()
        {
            var date = this.DoNotStartBefore;
            var kind = this.IsLocalTime ? DateTimeKind.Local : DateTimeKind.Utc;
            return new DateTimeOffset(DateTime.SpecifyKind(date, kind));
        }

        /// <summary>
        /// Convert AvailableFromTime to a DateTimeOffset, or null when it is not set
        /// </summary>
        public DateTimeOffset? GetAvailableFromDateTimeOffset()
        {
            if (!this.AvailableFromTime.HasValue)
            {
                return null;
            }

            var kind = this.IsLocalTime ? DateTimeKind.Local : DateTimeKind.Utc;
            return new DateTimeOffset(DateTime.SpecifyKind(this.AvailableFromTime.Value, kind));
        }

        /// <summary>
        /// Indicate that the migration is being executed.
        /// </summary>
        public async Task RunAsync(ISubmitter progressReporter)
        {
            if (this.Status == RunbookStatus.InProgress)
            {
                return;
            }
            
            this.Status = RunbookStatus.InProgress;
            progressReporter.Submit(this, null, RunbookStatus.InProgress, LabelText.Label);
            this.NotifySaved();

            await progressReporter.CheckAsync();
        }
        
        /// <summary>
        /// Returns true if the runbook may run: it is not completed, it is allowed on this system,
        /// and, when it has not started yet, every phase is ready.
        /// </summary>
        public bool CanRun(ILoggingContext context)
        {
            if (PrivilegeHelper.HasPrivilege())
            {
                if (!this.AllowOnServerOS)
                {
                    return false;
                }
            }
            if (this.Status == RunbookStatus.Complete)
            {
                return false;
            }

            if (this.Status == RunbookStatus.NotStarted)
            {
                foreach (var phase in this.Phases)
                {
                    if (!phase.IsReady(context))
                    {
                        return false;
                    }
                }
            }

            return true;
        }
    }
}
