/*
 * Builds runbooks from a context and keeps stored runbooks in step with it. ResolveIdentity copies
 * the context's settings into a new runbook and collects every registered IRunbookPhase service
 * from the container, drops Invalid ones and sorts the rest by PhaseType. IsAuthorized refreshes a
 * stored runbook from the context and rebuilds its phase list against a freshly resolved runbook,
 * reusing stored phase instances, and reports whether anything changed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Extensions.DependencyInjection;

namespace Migration
{
    internal class RuleEvaluator : IIdentityResolver
    {
        private readonly IServiceProvider serviceProvider;
        private readonly IValueConverter converter;

        public RuleEvaluator(IServiceProvider serviceProvider, IValueConverter converter)
        {
            this.serviceProvider = serviceProvider;
            this.converter = converter;
        }

        public Runbook ResolveIdentity(IRunbookContext context)
        {
            var runbook = new Runbook();
            runbook.UserExperience = context.UserExperience;
            var phases = serviceProvider.GetServices<IRunbookPhase>();
            // Phases are sorted by the numeric value of the PhaseType enum, which fixes their
            // order in the runbook.
            runbook.Phases = (from x in phases
                                           where x.PhaseType != DomainJoinTarget.Invalid
                                           orderby x.PhaseType
                                           select x).ToList();
            runbook.Name = context.Name;
            runbook.DoNotStartBefore = context.DoNotStartBefore;
            runbook.AvailableFromTime = context.AvailableFromTime;
            runbook.IsLocalTime = context.IsLocalTime;
            runbook.PrerequisiteRunbooks = context.PrerequisiteRunbooks;
            runbook.PrerequisiteRunbookIds = context.PrerequisiteRunbookIds;
            runbook.AvailableFromNotificationText = context.AvailableFromNotificationText;
            // A newly built runbook always starts as NotStarted, whatever the context holds.
            runbook.Status = RunbookStatus.NotStarted;
            runbook.IsSilent = context.SilentMode;
            runbook.ShowNotificationToAllUsers = context.ShowNotificationToAllUsers;
            runbook.AllowOnServerOS = context.AllowOnServerOS;
            runbook.TargetDomain = context.TargetDomain;
            runbook.TargetShortDomainName = context.TargetShortDomainName;
            runbook.TargetEntraTenantId = context.TargetEntraTenantId;
            runbook.Id = context.Id;

            DomainJoinTarget? target = default;
            target = null;
            var logging = converter.CreateAgent(runbook, target, LabelText.Label);

            foreach (var phase in runbook.Phases)
            {
                // CanRun's result is discarded here, unlike in IsAuthorized.
                var _ = phase.CanRun(context, logging);
            }
            return runbook;
        }

        public bool IsAuthorized(Runbook runbook, IRunbookContext context)
        {
            var hasChanged = false;
            runbook.UserExperience = context.UserExperience;

            // A completed runbook gets only UserExperience updated and reports no change.
            if (runbook.Status == RunbookStatus.Complete) return false;

            runbook.TargetDomain = context.TargetDomain;
            runbook.AllowOnServerOS = context.AllowOnServerOS;
            runbook.TargetEntraTenantId = context.TargetEntraTenantId;
            runbook.IsSilent = context.SilentMode;
            runbook.ShowNotificationToAllUsers = context.ShowNotificationToAllUsers;
            // Only the fresh runbook's phase list is used, as the set of phases currently
            // registered; building it also runs CanRun on each of those phases.
            var fresh = ResolveIdentity(context);
            var current = new List<IRunbookPhase>();

            DomainJoinTarget? target = default;
            target = null;
            var logging = converter.CreateAgent(runbook, target, LabelText.Label);

            foreach (var phase in fresh.Phases)
            {
                // Phases are matched by exact runtime type, so if two stored phases share a type,
                // the first one wins.
                var existing = runbook.Phases.FirstOrDefault(x => x.GetType() == phase.GetType());
                if (existing == null)
                {
                    hasChanged = true;
                    current.Add(phase);
                }
                else
                {
                    // The non-short-circuiting |= still calls CanRun on every matched phase after
                    // a change has already been found.
                    hasChanged |= existing.CanRun(context, logging);
                    current.Add(existing);
                }
            }
            // Stored phases with no fresh counterpart are dropped, and the new list follows the
            // fresh order.
            runbook.Phases = current;

            return hasChanged;
        }
    }
}
